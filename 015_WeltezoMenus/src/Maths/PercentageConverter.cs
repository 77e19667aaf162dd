/*
 * Scales numbers between fractions and percents. Convert multiplies a float, double or int by 100
 * and can format the result as a string. ConvertBack divides by 100, first parsing strings into
 * the target parameter's value type.
 */
using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter that converts a number to a percentage (float between 0 to 1 to int between 0 and 100).
    /// </summary>
    public class PercentageConverter : Converters.MenuPropertyConverter
    {

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            object retValue;
            if (value is float)
            {
                // The input's numeric type is kept, so 0.25f becomes 25f.
                retValue = (float)value * 100f;
            }
            else if (value is double)
            {
                retValue = ((double)value) * 100d;
            }
            else if (value is int)
            {
                // Ints are scaled as well, so 1 becomes 100.
                retValue = ((int)value) * 100;
            }
            else
            {
                throw new ArgumentException("The PercentageConverter only accepts float, double or int values.");
            }

            // only do the format stuff if there is something to format the string with
            if (String.IsNullOrEmpty((string)parameter) && targetParameter!=null && targetParameter.Parent is MenuProperty)
            {
                // With no explicit format, the owning MenuProperty's FormatString is used; a
                // non-string parameter makes the string cast above throw.
                parameter = ((MenuProperty)targetParameter.Parent).FormatString;
            }
            if(!String.IsNullOrEmpty((string)parameter))
            {
                // The parameter is inserted as a format specifier, so "F0" turns 25f into "25",
                // formatted with the current culture.
                return String.Format("{0:" + parameter + "}", retValue);
            }

            return retValue;
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is float)
            {
                return ((float)value) / 100f;
            }
            else if (value is double)
            {
                return ((double)value) / 100d;
            }
            else if (value is int)
            {
                // Integer division truncates, so 150 becomes 1 and 50 becomes 0.
                return ((int)value) / 100;
            }
            else if (value is string)
            {
                // A missing target parameter, or one whose value type is string, is parsed as
                // float. Otherwise the target's value type picks the parser.
                Type valueType = targetParameter == null ? typeof(float) : (targetParameter.GetValueType() == typeof(string) ? typeof(float) : targetParameter.GetValueType());

                if (valueType == typeof(float))
                {
                    float newValue = 0;
                    // TryParse uses the current culture and leaves 0 on bad input, so unparseable
                    // text returns 0 rather than throwing.
                    float.TryParse((string)value, out newValue);
                    return newValue / 100f;
                }
                else if (valueType == typeof(double) || valueType == typeof(string))
                {
                    double newValue = 0;
                    double.TryParse((string)value, out newValue);
                    return newValue / 100d;
                }
                else if (valueType == typeof(int))
                {
                    int newValue = 0;
                    int.TryParse((string)value, out newValue);
                    // The same truncation applies here, so "250" returns 2.
                    return newValue / 100;
                }
            }

            // Reached for other value types, and for strings whose target type is not float,
            // double or int.
            throw new ArgumentException("The PercentageConverter only accepts float, double or int values.");
        }
    }
}
