/*
 * Coerces menu input into an AcwUserNumber: existing user numbers pass through, ints are wrapped,
 * floats and text go through AcwUserNumber.Parse, and other values are returned unchanged.
 */
using System;
using System.Linq;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class UserNumberCastConverter : MenuPropertyConverter<AcwUserNumber>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwUserNumber)
            {
                return value;
            }
            else if (value is Int32)
            {
                var intValue = value as Int32?;
                if (!intValue.HasValue)
                {
                    return null;
                }
                else
                {
                    return new AcwUserNumber(intValue.Value);
                }
            }
            else if (value is float)
            {
                // Really it was just a int.
                return AcwUserNumber.Parse(value.ToString());
            }
            else if (value is string)
            {
                var valueParts = ((string)value).Split(',');
                // Comma-separated text such as "3,4" yields a lazily evaluated sequence rather
                // than one user number, so parse errors surface only when it is enumerated;
                // UserNumberListCastConverter splits on commas first, so its items take the
                // single-value path.
                if (valueParts.Length > 1)
                {
                    return valueParts.Select((item) => AcwUserNumber.Parse(item));
                }
                return AcwUserNumber.Parse((string)value);
            }
            return value;
        }
    }
}
