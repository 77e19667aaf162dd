/*
 * Turns a WheelController.WheelViews value into a bool for menu binding: true only for the Chase
 * and CueList views, false for any other view. Converting back is not supported.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    public class IsConnectedConverter : MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            // A null value or one that is not a WheelViews throws here rather than returning
            // false.
            var view = (WheelController.WheelViews)value;

            return view == WheelController.WheelViews.Chase || view == WheelController.WheelViews.CueList;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotSupportedException();
        }
    }
}
