using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Touch.Helper.Converter
{
    /// <summary>
    /// For content drawn in its own window (WinForms hosts, the visualiser), which WPF cannot
    /// clip or overlay: values[0] is the layout window's visibility and values[1] its properties
    /// mode. The content shows only while the window is fully visible and not showing its properties.
    /// </summary>
    public class LayoutVisibilityToWpfVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = values.Length > 0 && values[0] is LayoutWindow.Visibility layoutVisibility && layoutVisibility == LayoutWindow.Visibility.Visible;
            bool propertiesMode = values.Length > 1 && values[1] is bool mode && mode;
            return visible && !propertiesMode ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
