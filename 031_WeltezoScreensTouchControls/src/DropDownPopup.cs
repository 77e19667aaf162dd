/*
 * A popup that places itself through a custom callback. The callback offers two candidates, both
 * at the target's origin: the first with a vertical primary axis and the second with a horizontal
 * one. WPF tries them in that order.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weltezo.Screens.Touch.Controls
{
    public class DropDownPopup : Popup
    {
        public DropDownPopup()
        {
            CustomPopupPlacementCallback = new CustomPopupPlacementCallback(placePopup);
        }

        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement verticalPopupPlacment = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement horizontalPopupPlacment = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal);

            return new CustomPopupPlacement[] { verticalPopupPlacment, horizontalPopupPlacment };
        }
    }
}
