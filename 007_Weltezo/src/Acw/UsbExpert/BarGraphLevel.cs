using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// A panel item with led level and graph style.
    /// </summary>
    [DataContract]
    public class BarGraphLevel : UsbPanelItem {

        /// <summary>
        /// Creates a new BarGraphLevel. This constructor should be used for deserialization.
        /// </summary>
        public BarGraphLevel() {}

        /// <summary>
        /// Creates a new BarGraphLevel. 
        /// </summary>
        /// <param name="panelId">This identifies the panel that the item is a member of.</param>
        /// <param name="itemId">This identifies the item on a panel specified by <paramref name="panelId"/>.</param>
        public BarGraphLevel( int panelId, int itemId ) : base( panelId, itemId ) {}

        /// <summary>
        /// The bar graph style.
        /// </summary>
        [DataMember]
        public BarGraphStyle Style { get; set; }

        /// <summary>
        /// The led level with range [0, 127].
        /// </summary>
        [DataMember]
        public float Level { get; set; }

    }
}
