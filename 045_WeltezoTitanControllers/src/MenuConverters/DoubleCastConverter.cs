/*
 * Converts menu values back into double: doubles pass through, float and Int32 are widened through
 * System.Convert, other types double accepts are converted, and strings are parsed with the
 * invariant culture, so a dot is always the decimal separator. Convert and unmatched input return
 * the value unchanged.
 */
using System;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class DoubleCastConverter : MenuPropertyConverter<double>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is double) return value;

            if(value is float) return System.Convert.ToDouble((float)value);
            
            if(value is Int32) return System.Convert.ToDouble((Int32)value);

            if (value != null && typeof(double).IsAssignableFrom(value.GetType())) {
                return System.Convert.ToDouble(value);
            }

            // double.Parse throws on text that is not a number.
            if (value is string) return double.Parse((string)value, CultureInfo.InvariantCulture);

            return value;
        }
    }
}
