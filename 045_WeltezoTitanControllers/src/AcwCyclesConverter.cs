/*
 * Shows a cycle count of zero or less as infinity and maps infinity back to 0, so a stored 0
 * stands for an unlimited count.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class AcwCyclesConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            object output = Double.PositiveInfinity;
            // Double.ToString uses the current culture. Where that culture prints infinity as
            // something other than "∞", the literal "∞" string is shown; otherwise the double
            // itself is returned.
            if (Double.PositiveInfinity.ToString() != "∞") {
                output = "∞";
            }
            if ((double)value <= 0) {
                return output;
            } else {
                return value;
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if ((double)value == Double.PositiveInfinity) {
                return 0d;
            } else {
                return (double)value;
            }
        }
    }
}
