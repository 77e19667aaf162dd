using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A converter that checks whether the string form of a value equals the string form of the parameter.
    /// </summary>
    public class EnumAsStringEqualityConverter : Converters.MenuPropertyConverter
    {
        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Throws if value is non-null and parameter is null. Comparison is ordinal and
            // case-sensitive.
            return (value == null && parameter == null) || (value != null && value.ToString().Equals(parameter.ToString()));
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }
}
