/*
 * Maps a bool to Visibility: true shows the element, and false collapses it so it takes no layout
 * space.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
