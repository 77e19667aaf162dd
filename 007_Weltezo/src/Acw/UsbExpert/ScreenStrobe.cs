using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// Information about the backlight strobe for a screen
    /// </summary>
    [DataContract]
    public class ScreenStrobe : UsbPanelItem {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ScreenStrobe() {}

        /// <summary>
        /// Constructor to assign all values
        /// </summary>
        /// <param name="panelId">The panel Id</param>
        /// <param name="itemId">The screen</param>
        /// <param name="state">The strobe state</param>
        public ScreenStrobe( int panelId, int itemId, StrobeStates state ) : base( panelId, itemId ) {
            // The strobe state is the only payload; the panel and screen come from the base item.
            Strobe = state;
        }

        /// <summary>
        /// The strobe state for the screen
        /// </summary>
        [DataMember]
        public StrobeStates Strobe { get; set; }
    }
}
