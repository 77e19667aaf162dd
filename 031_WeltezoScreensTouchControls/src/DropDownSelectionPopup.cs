/*
 * A popup that opens directly below its placement target, aligned with the target's left edge,
 * through a custom placement callback.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weltezo.Screens.Touch.Controls
{
    public class DropDownSelectionPopup : Popup
    {
        public DropDownSelectionPopup()
        {
            this.CustomPopupPlacementCallback = placePopup;
        }

        public CustomPopupPlacement[] placePopup(
            Size popupSize, Size targetSize, Point offset)
        {
            // The offset is relative to the target's top-left corner, so (0, target height) puts
            // the popup's top-left at the target's bottom-left. Both entries use this point, one
            // with each primary axis, giving WPF alternatives when space on screen runs out.
            Point p = new Point(0, targetSize.Height);
            return new CustomPopupPlacement[]
                {
                    new CustomPopupPlacement(p, PopupPrimaryAxis.Vertical),
                    new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal)
                };
        }
    }
}
