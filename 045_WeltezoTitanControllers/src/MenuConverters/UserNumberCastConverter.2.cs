/*
 * Turns menu input into an AcwUserNumber. Existing ones pass through, an int is wrapped with the
 * AcwUserNumber constructor, floats and strings go through AcwUserNumber.Parse of their text, and
 * other values are returned unchanged.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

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
            if (value is int)
            {
                int? i = value as int?;
                if (!i.HasValue)
                {
                    return null;
                }
                return new AcwUserNumber(i.Value);
            }
            if (value is float)
            {
                // A float takes the same text path as typed input, so 2.5f is parsed from its
                // ToString form.
                return AcwUserNumber.Parse(value.ToString());
            }
            if (value is string)
            {
                return AcwUserNumber.Parse(value.ToString());
            }
            return value;
        }
    }
}
