using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter that returns the display name of a menu property.
    /// </summary>
    public class MenuPropertyDisplayNameConverter : Converters.MenuPropertyConverter
    {

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return ((MenuProperty)value).DisplayName;
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }
}
