using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {

    /// <summary>
    /// To request screen properties, the applications sends a screen properties message with some of the fields zero.
    /// The UsbDriver then responds with ScreenProperties filled in.
    /// </summary>
    [DataContract]
    public class ScreenProperties : UsbPanelItem  {
        public ScreenProperties() {}

        /// <summary>
        /// Creating a new ScreenProperties object by copying from the source
        /// </summary>
        /// <param name="source">the source that we copy from</param>
        public ScreenProperties( ScreenProperties source ) : base( source ) {
            // Every data member is copied, so a copy serializes the same as its source; a new
            // field must be added here too.
            Index = source.Index;
            Roles = source.Roles;
            Width = source.Width;
            Height = source.Height;
            Brightness = source.Brightness;
            Contrast = source.Contrast;
            LampIntensity = source.LampIntensity;
            LayerCount = source.LayerCount;
        }

        /// <summary>
        /// The index of the screen.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// The roles of the panels, such as menu, programmer, playback.
        /// </summary>
        [DataMember]
        public PanelRoles Roles { get; set; }

        /// <summary>
        /// The screen width in pixels
        /// </summary>
        [DataMember]
        public int Width { get; set; }

        /// <summary>
        /// The screen height in pixels
        /// </summary>
        [DataMember]
        public int Height { get; set; }

        /// <summary>
        /// Backlight brightness between 0.0f and 1.0f
        /// </summary>
        [DataMember]
        public float Brightness { get; set; }

        /// <summary>
        /// Display contrast between 0.0f and 1.0f
        /// </summary>
        [DataMember]
        public float Contrast { get; set; }

        /// <summary>
        /// Strength of backlight between 0.0f and 1.0f
        /// </summary>
        [DataMember]
        public float LampIntensity { get; set; }

        /// <summary>
        /// The number of layers in this screen
        /// </summary>
        [DataMember]
        public int LayerCount { get; set; }

        /// <summary>
        /// Convert the screen properties to a string
        /// </summary>
        /// <returns>Informations about screen properties as string</returns>
        public override string ToString() {
            // Only the index is shown, so two screens on different panels with the same index
            // print the same.
            return string.Format( "Screen {0}", Index );
        }
    }
}
