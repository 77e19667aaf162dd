using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// A panel item with a led colour.
    /// </summary>
    [DataContract]
    public class LedColour : PanelItemValue {
        /// <summary>
        /// Channels are bytes, 0 to 255 each; out-of-range values cannot be stored.
        /// </summary>
        private byte alpha;
        private byte red;
        private byte green;
        private byte blue;
        private byte white;

        /// <summary>
        /// Default constructor
        /// </summary>
        public LedColour() {}

        /// <summary>
        /// Creates a new LedColour. 
        /// </summary>
        /// <param name="panelId">This identifies the panel that the item is a member of.</param>
        /// <param name="itemId">This identifies the item on a panel specified by <paramref name="panelId"/>.</param>
        /// <param name="alpha">This is the alpha to give the item.</param>
        /// <param name="red">This is the red to give the item.</param>
        /// <param name="green">This is the green to give the item.</param>
        /// <param name="blue">This is the blue to give the item.</param>
        public LedColour( int panelId, int itemId, byte alpha, byte red, byte green, byte blue ) : base( panelId, itemId, alpha ) {
            // The base Value is also set to alpha, so code that reads only Value sees the alpha
            // channel.
            this.Alpha = alpha;
            this.Red = red;
            // White is not set by this constructor and stays zero unless assigned afterwards.
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// The alpha channel value
        /// </summary>
        [DataMember]
        public byte Alpha {
            get { return alpha; }
            set { alpha = value; }
        }

        /// <summary>
        /// The red channel value
        /// </summary>
        [DataMember]
        public byte Red {
            get { return red; }
            set { red = value; }
        }

        /// <summary>
        /// The green channel value
        /// </summary>
        [DataMember]
        public byte Green {
            get { return green; }
            set { green = value; }
        }

        /// <summary>
        /// The blue channel value
        /// </summary>
        [DataMember]
        public byte Blue {
            get { return blue; }
            set { blue = value; }
        }

        /// <summary>
        /// The white channel value
        /// </summary>
        [DataMember]
        public byte White {
            get { return white; }
            set { white = value; }
        }
    }
}
