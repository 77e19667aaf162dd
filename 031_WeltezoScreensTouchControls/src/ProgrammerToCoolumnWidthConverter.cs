/*
 * Chooses a column width from a bool and a cue id: true gives 20 and false gives 60. It also
 * records, in the ObservableCollection<int> passed as the parameter, which cue ids currently have
 * reduced columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    public class ProgrammerToCoolumnWidthConverter : System.Windows.Data.IMultiValueConverter
    {
        private static DataGridLength reducedColumnWidth;
        private static DataGridLength normalColumnWidth;

        static ProgrammerToCoolumnWidthConverter()
        {
            reducedColumnWidth = new DataGridLength(20);
            normalColumnWidth = new DataGridLength(60);
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<int> parameterCollection = parameter as ObservableCollection<int>;
            // If the parameter is not that collection, or the values have other types, the normal
            // width is returned and nothing is recorded.
            if (parameterCollection != null && values[0] is bool && values[1] is int)
            {
                int cueId = (int)values[1];
                if ((bool)values[0])
                {
                    // Add runs on every true conversion without checking Contains, while a false
                    // conversion removes only one occurrence of the id.
                    parameterCollection.Add(cueId);
                    return reducedColumnWidth;
                }
                else if (parameterCollection.Contains(cueId))
                {
                    parameterCollection.Remove(cueId);
                }
            }
            return normalColumnWidth;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
