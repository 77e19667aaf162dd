/*
 * Shows a float with exactly two decimals in invariant culture and parses edited text back,
 * reading empty text or "." as 0.
 */
using System;
using System.Globalization;

namespace Weltezo.Titan.Controllers
{
    public class RoundedFloatConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            // Example: 2.5 shows as "2.50". The value must be a boxed float, or the cast throws.
            return ((float)value).ToString("0.00", CultureInfo.InvariantCulture);
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (!(value is string)) {
                throw new ArgumentException("This converter only supports string values.");
            }

            if (string.IsNullOrEmpty((string)value)) {
                return 0.0f;
            }
            // If the property is '.' then always reset to 0!
            if (object.Equals(value, ".")) {
                return 0.0f;
            }
            // All typed digits are kept when parsing. Rounding to two places happens only on
            // display.
            return float.Parse(((string)value), CultureInfo.InvariantCulture);
        }
    }
}
