/*
 * Subtracts two bound values for a multi-binding. TimeSpans are tried first, and then any
 * non-string convertible values, which are subtracted as doubles.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Helper.Converter
{
    /// <summary>
    /// The first bound value less the second: TimeSpans give a TimeSpan, numbers a number of the
    /// target type. Anything else gives null.
    /// </summary>
    public class DifferenceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array or fewer than two values gives null rather than an error.
            if (values == null || values.Length < 2)
            {
                return null;
            }

            if (values[0] is TimeSpan first && values[1] is TimeSpan second)
            {
                return first - second;
            }

            // Strings are left out even though they are convertible, so text is never parsed as a
            // number. For example, 5 and 2.5 give 2.5.
            if (values[0] is IConvertible && values[1] is IConvertible && !(values[0] is string) && !(values[1] is string))
            {
                double difference = System.Convert.ToDouble(values[0], culture) - System.Convert.ToDouble(values[1], culture);
                // The double is converted to the target type, so an int target rounds: 7.5 less 2
                // gives 5.5, which becomes 6.
                return targetType == null || targetType == typeof(object) ? difference : System.Convert.ChangeType(difference, targetType, culture);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
