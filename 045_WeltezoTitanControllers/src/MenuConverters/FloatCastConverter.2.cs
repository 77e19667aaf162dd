/*
 * Turns menu input back into a float in the same way. Floats pass through, and doubles and ints go
 * through Convert.ToSingle. Strings are parsed with the invariant culture, other values are
 * returned unchanged, and Convert leaves values as they are.
 */
using System;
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
            if (value is float)
            {
                return value;
            }
            if (value is double)
            {
                // Narrowing a double can lose precision, and doubles beyond float range become
                // infinity.
                return System.Convert.ToSingle(value);
            }
            else if (value is int)
            {
                return System.Convert.ToSingle(value);
            }
            else if (value != null && typeof(float).IsAssignableFrom(value.GetType()))
            {
                return System.Convert.ToSingle(value);
            }
            else if (value is string)
            {
                return float.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture);
            }
            
            return value;
        }
    }
}
