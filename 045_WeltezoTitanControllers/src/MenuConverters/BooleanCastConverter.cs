/*
 * Converts menu values back into bool: bools pass through, other values whose type bool accepts go
 * through System.Convert.ToBoolean, and strings are parsed. Convert, and any input none of these
 * cases match, hand the value back unchanged.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class BooleanCastConverter : MenuPropertyConverter<bool>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Null passes through. Strings go through bool.Parse, which throws on text other
            // than true or false.
            if (value is bool) return value;

            if (value != null && typeof(bool).IsAssignableFrom(value.GetType())) {
                return System.Convert.ToBoolean(value);
            }

            if (value is string) return bool.Parse((string)value);

            return value;
        }
    }
}
