using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    /// <summary>
    /// A class that extends the MenuPropertyConverter for converting Cue properties into a selected string representing the properties columns in a android visual menu system.
    /// </summary>
    public class CuePropertyToColumnConverter : MenuPropertyConverter
    {
        /// <summary>
        /// Converts the specified Cue Property value into a column.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetParameter"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            string columnName = string.Empty;
            // The value has to be both a CueProperties and a defined member. Anything else gives
            // an empty column name.
            if (value is CueProperties && Enum.IsDefined(typeof (CueProperties), value))
            {
                columnName = Enum.GetName(typeof (CueProperties), value);
            }

            // A string parameter is used as a format pattern with the name in slot {0}. For
            // example, "Col{0}" gives "ColName".
            if (parameter is string)
            {
                return string.Format((string)parameter, columnName);
            }

            return columnName;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <param name="targetParameter">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            //We never convert back here.
            return null;
        }        
    }
}
