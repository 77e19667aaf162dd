/*
 * Converts between double and float for bindings. Convert narrows a boxed double to float,
 * ConvertBack widens a boxed float to double, and any other value, null included, passes through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class FloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                // Narrowing can lose precision, and doubles beyond float range become infinity.
                return System.Convert.ToSingle(value);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is float)
            {
                return System.Convert.ToDouble(value);
            }

            return value;
        }
    }
}
