using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// The screen image to to draw on the panel screen.
    /// </summary>
    [DataContract]
    public class ScreenImage : UsbPanelItem {
        public ScreenImage() {}

        /// <summary>
        /// LayerIndex is not set here and stays zero unless assigned, so the image goes to layer
        /// zero by default.
        /// </summary>
        public ScreenImage( int panelId, int itemId, AcwBitmap image ) : base( panelId, itemId ) {
            Image = image;
        }

        /// <summary>
        /// Index of the layer we want to draw to.
        /// </summary>
        [DataMember]
        public int LayerIndex { get; set; }

        /// <summary>
        /// The image.
        /// </summary>
        [DataMember]
        public AcwBitmap Image { get; set; }
    }
}
