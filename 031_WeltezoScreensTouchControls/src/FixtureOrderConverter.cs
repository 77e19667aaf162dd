/*
 * Turns a zero-based float order index into a one-based display string for WPF binding, showing
 * "X" for -1 or below; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class FixtureOrderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value);
        }

        public static string Convert(object value)
        {
            if (value is float && (float)value <= -1f)
            {
                return "X";
            }
            // The cast truncates toward zero before one is added, so 2.7f gives "3" and -0.5f
            // gives "1".
            return (((int)(float)value) + 1).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
