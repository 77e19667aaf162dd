/*
 * One-way converter that turns negative float times into text when a parameter is given: -4
 * becomes "Disabled", -5 becomes "Off", and any other negative becomes "= " plus the parameter.
 * For example, -1 with parameter "Cue" gives "= Cue". Other values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class TimesConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is float floatValue && floatValue < 0 && parameter != null)
            {
                if (floatValue == -4.0f)
                {
                    return "Disabled";
                }
                
                if (floatValue == -5.0f)
                {
                    return "Off";
                }

                return $"= {parameter}";
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since converting back always
            // throws.
            throw new NotImplementedException("ConvertBack is not implemented for TimesConverter");
        }

        #endregion
    }
}
