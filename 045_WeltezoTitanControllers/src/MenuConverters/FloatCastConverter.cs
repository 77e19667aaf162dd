/*
 * Converts menu values back into float: floats pass through, doubles are narrowed to float
 * precision with System.Convert.ToSingle, Int32 values are converted, and strings are parsed with
 * the invariant culture, so a dot is always the decimal separator. Convert and unmatched input
 * return the value unchanged.
 */
using System;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class FloatCastConverter : MenuPropertyConverter<float>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is float)  return value;

            if(value is double) return System.Convert.ToSingle((double)value);
            
            if(value is Int32) return System.Convert.ToSingle((Int32)value);

            if (value != null && typeof(float).IsAssignableFrom(value.GetType())) {
                return System.Convert.ToSingle(value);
            }

            // float.Parse throws on text that is not a number.
            if (value is string) return float.Parse((string)value, CultureInfo.InvariantCulture);

            return value;
        }
    }
}
