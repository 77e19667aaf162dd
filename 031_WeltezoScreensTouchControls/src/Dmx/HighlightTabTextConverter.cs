using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.Dmx
{
    /// <summary>
    /// Used to highlight 'connecting' nodes.  Context menu items and tabbing.
    /// </summary>
    class HighlightTabTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// values[0] is the view mode; values[1] and values[2] are the nodes to compare. The result
        /// is true only in WirelessNetworkConnections mode when the two nodes are equal by ==.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //  Need 3 parameters for it to work.
            if (values.Length != 3)
            {
                return DependencyProperty.UnsetValue;
            }

            // values[0] must be a TitanNetSettingsViewMode, or there is nothing to convert yet.
            if (!(values[0] is TitanNetSettingsViewMode))
            {
                return DependencyProperty.UnsetValue;
            }
            TitanNetSettingsViewMode viewMode = (TitanNetSettingsViewMode)values[0];

            if (viewMode == TitanNetSettingsViewMode.WirelessNetworkConnections)
            {
                //  Need the 2nd and 3rd values to be objects in order to do a comparison
                if (!(values[1] is TitanNetNodeViewModel) || !(values[2] is TitanNetNodeViewModel))
                {
                    return DependencyProperty.UnsetValue;
                }
                TitanNetNodeViewModel d1 = (TitanNetNodeViewModel)values[1];
                TitanNetNodeViewModel d2 = (TitanNetNodeViewModel)values[2];

                return d1 == d2;
            }
            else
            {
                // No other view mode ever highlights.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
