/*
 * Negates a bool in both directions, so a two-way binding round-trips: true displays as false, and
 * a false written back stores true.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows.Controls;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class InvertBoolConverter : System.Windows.Data.IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so it must be a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
