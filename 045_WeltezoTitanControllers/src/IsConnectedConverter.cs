/*
 * Yields true only for the Chase and CueList wheel views and false for every other view.
 * Converting back throws.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class IsConnectedConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // The value must be a WheelController.WheelViews, or the cast throws.
            WheelController.WheelViews viewType = (WheelController.WheelViews)value;
            return (viewType == WheelController.WheelViews.Chase || viewType == WheelController.WheelViews.CueList);
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new System.NotSupportedException();
        }
    }
}
