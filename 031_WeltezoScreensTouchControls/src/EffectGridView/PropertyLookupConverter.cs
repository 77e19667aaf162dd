using System;
using System.Linq;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    /// <summary>
    /// A Multibinding converter that returns a ElementPropertyViewModel associated with the effect element and propertyId.
    /// </summary>
    public class PropertyLookupConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns a <see cref="ElementPropertyViewModel"/> for the specified property from the effect element.
        /// </summary>
        /// <param name="values">values[0] is an effect element and and value[1] is a propertyId (string)</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Returns a <see cref="ElementPropertyViewModel"/> for the specified property from the effect element.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the Item of the cell's DataGridRow, and values[1] is the column's
            // PropertyId. Items that are not EffectGridElementViewModel give an empty cell.
            var effectElement = values[0] as EffectGridElementViewModel;
            if (effectElement != null)
                return effectElement.GetProperty((string)values[1]);

            return null;
        }

        /// <summary>
        /// Cells are display-only through this converter.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


}
