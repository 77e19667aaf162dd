/*
 * Negates a boolean, and ConvertBack applies the same negation, so a round trip returns the
 * original value.
 */
using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A converter the takes a boolean and toggles its value.
    /// </summary>
    public class NotConverter : Converters.MenuPropertyConverter
    {
        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is bool)
            {
                return !((bool)value);
            }
            // Null and non-bool values, including strings such as "true", are rejected rather than
            // coerced.
            throw new ArgumentException("The NotConverter only accepts boolean values.");
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return Convert(value, targetParameter, parameter);
        }
    }
}
