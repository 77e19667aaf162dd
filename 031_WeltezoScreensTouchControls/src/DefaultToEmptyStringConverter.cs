/*
 * Blanks out placeholder values for display: a value whose text is "-1" or "Empty" becomes an
 * empty string, and any other value passes through unchanged.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class DefaultToEmptyStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // ToString is called on the value directly, so a null value must not reach this
            // converter.
            if (value.ToString() == "-1" || value.ToString() == "Empty")
            {
                return "";
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
