/*
 * Turns menu input back into an int. Ints pass through, and floats, doubles and other types
 * assignable to int go through Convert.ToInt32. Strings are parsed with the invariant culture, and
 * other values are returned unchanged.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class IntegerCastConverter : MenuPropertyConverter<int>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }
        
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is int)
            {
                return value;
            }
            if (value is float)
            {
                // Convert.ToInt32 rounds to the nearest value with ties to even, so 2.5 gives 2
                // and 3.5 gives 4. Values outside int range throw OverflowException.
                return System.Convert.ToInt32(value);
            }
            if (value is double)
            {
                return System.Convert.ToInt32(value);
            }
            else if (value != null && typeof(int).IsAssignableFrom(value.GetType()))
            {
                return System.Convert.ToInt32(value);
            }
            else if (value is string)
            {
                return int.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture);
            }
            
            return value;
        }
    }
}
