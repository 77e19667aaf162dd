/*
 * A Popup that always opens at the origin of its placement target, because its custom placement
 * callback ignores the sizes and offset and returns the point (0,0).
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weltezo.Screens.Layout.Wpf
{
  public class AbsolutePopup : Popup
  {

    public AbsolutePopup()
    {


      this.CustomPopupPlacementCallback = this.placePopup;
    }

    public CustomPopupPlacement[] placePopup(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
    {
      var pt = new Point(0, 0);
      // WPF tries these in order; both use the same point and differ only in the axis it shifts
      // along near a screen edge.
      return new CustomPopupPlacement[] { 
        new CustomPopupPlacement(pt, PopupPrimaryAxis.Vertical), 
        new CustomPopupPlacement(pt, PopupPrimaryAxis.Horizontal) 
      };
    }
  }
}
