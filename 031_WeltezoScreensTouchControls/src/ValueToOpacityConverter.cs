/*
 * Dims values that show an inherited setting: "= Global" and "= As In" give half opacity (0.5),
 * while any other string, null or non-string gives full opacity.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class ValueToOpacityConverter : IValueConverter
    {
        private static float normalOpacity = 1.0f;
        private static float reducedOpacity = 0.5f;

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string newValue = value as string;
            if (!string.IsNullOrEmpty(newValue))
            {
                if (newValue == "= Global" || newValue == "= As In")
                {
                    // Returned as a double because Opacity is a double; the match is exact and
                    // case-sensitive.
                    return (double)reducedOpacity;
                }
            }
            return (double)normalOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
