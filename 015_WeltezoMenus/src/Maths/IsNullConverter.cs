using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A converter the takes a value that is not a bool and check if it the object is null.
    /// </summary>
    public class IsNullConverter : Converters.MenuPropertyConverter
    {
        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Any non-null value gives false, including a boxed false.
            return value == null;
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }
}
