/*
 * Holds one touch report for a panel item: the finger, its X and Y position, and whether it
 * pressed, lifted or dragged.
 */
namespace Weltezo.Acw.UsbExpert {
    public class TouchValue : UsbPanelItem {

        public TouchOperation Operation { get; set; }

        public int FingerId { get; set; }

        public int PositionX { get; set; }

        public int PositionY { get; set; }

        public enum TouchOperation {
            None,
            TouchDown,
            TouchUp,
            Drag
        }
    }
}
