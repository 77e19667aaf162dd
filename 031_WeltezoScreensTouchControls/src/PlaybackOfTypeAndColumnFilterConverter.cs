/*
 * Multi-value converter that returns TrueValue only when two checks pass, and FalseValue
 * otherwise. values[0], a string or an enum, must be non-empty and appear in the parameter's
 * VisibleForTypes list, where an empty list admits any value. If values[1] is non-empty, it must
 * list the parameter's ColumnId. Any parameter that is not a
 * PlaybackOfTypeAndColumnFilterConverterParameter gives FalseValue.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using Weltezo.Titan.Controllers;


namespace Weltezo.Screens.Touch.Controls
{
    class PlaybackOfTypeAndColumnFilterConverter : Weltezo.Screens.Touch.Helper.Converter.MultiTrueEqualityConverter
    {
        /// <summary>
        /// Reads values[0] and values[1] directly, so the binding must supply at least two values.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PlaybackOfTypeAndColumnFilterConverterParameter par = parameter as PlaybackOfTypeAndColumnFilterConverterParameter;
            if (par != null)
            {
                string filterString = par.VisibleForTypes;
                bool Match1 = false;
                bool Match2 = false;
                string matchvalue = string.Empty;

                if (values[0] is string)
                {
                    matchvalue = (string)values[0];
                }
                else if (values[0] is Enum)
                {
                    matchvalue = values[0].ToString();
                }

                // A value that is neither a string nor an enum leaves matchvalue empty, so it
                // fails here whatever the type list says.
                if (string.IsNullOrEmpty(matchvalue))
                {
                    Match1 = false;
                }
                else if (string.IsNullOrEmpty(filterString))
                {
                    Match1 = true;
                }
                else
                {
                    Match1 = Weltezo.Menus.ActionParameter.SplitStringList(filterString, true).Contains(matchvalue);
                }

                filterString = string.Empty;
                if (values[1] is string)
                {
                    filterString = (string)values[1];
                }
                else if (values[1] is Enum)
                {
                    filterString = values[1].ToString();
                }

                // An empty or non-string, non-enum column list puts no restriction on columns;
                // otherwise ColumnId's enum name must be one of its entries.
                if (string.IsNullOrEmpty(filterString))
                {
                    Match2 = true;
                }
                else
                {
                    PlaybackViewColumnIds columnIdvalue = par.ColumnId;
                    Match2 = Weltezo.Menus.ActionParameter.SplitStringList(filterString, true).Contains(columnIdvalue.ToString());
                }

                // Both checks have already been computed, so the non-short-circuit & only combines
                // them.
                if (Match2 & Match1)
                    return TrueValue;
                else
                    return FalseValue;
            }
            return FalseValue;
        }
    }
}
