using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter that returns the value of a menu property.
    /// </summary>
    public class MenuPropertyReferenceConverter : Converters.MenuPropertyConverter
    {

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return ((MenuProperty)value).Value;
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }
}
