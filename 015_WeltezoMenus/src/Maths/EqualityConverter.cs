/*
 * Compares a value with the converter parameter and returns a bool. When the parameter is a
 * string, it is first parsed into the value's own type (bool, int, float or double) or matched
 * against an enum member's name. In every other case plain Equals decides.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A converter the takes a value and check if it equals a specified value.
    /// </summary>
    public class EqualityConverter : Converters.MenuPropertyConverter
    {
        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {

            // Only a string parameter is parsed; a parameter of any other type skips straight to
            // the plain comparison.
            if (parameter is string)
            {
                switch (value)
                {
                    case bool _:
                        if (bool.TryParse((string)parameter, out bool result))
                        {
                            // Parameter "true" with value true gives true, because both sides are
                            // now boxed bools.
                            return result.Equals(value);
                        }
                        // A parameter that does not parse leaves the switch, and the final
                        // comparison then sets the raw string against the bool, which gives false.
                        break;
                    case int _:
                        if (int.TryParse((string)parameter, out int result1))
                        {
                            return result1.Equals(value);
                        }
                        break;
                    case float _:
                        // Floats and doubles are parsed with the invariant culture, so "0.5" means
                        // one half whatever the current locale.
                        if (float.TryParse((string)parameter, NumberStyles.Any, CultureInfo.InvariantCulture, out float result2))
                        {
                            return result2.Equals(value);
                        }
                        break;
                    case double _:
                        if (double.TryParse((string)parameter, NumberStyles.Any, CultureInfo.InvariantCulture, out double result3))
                        {
                            return result3.Equals(value);
                        }
                        break;
                    case Enum _:
                        // Enums compare by member name, so parameter "Closed" matches the value
                        // Closed.
                        return value.ToString() == (string)parameter;
                }
            }
            // Two nulls count as equal, and a null value with a non-null parameter gives false.
            return (value == null && parameter == null) || (value != null && value.Equals(parameter));
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public override Type TargetType => typeof(bool);
    }
}
