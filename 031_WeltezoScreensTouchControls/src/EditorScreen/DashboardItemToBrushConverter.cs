using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;
using static Weltezo.Screens.Touch.ViewModels.HandleViewModel;

namespace Weltezo.Screens.Touch.Controls.EditorScreen
{
    /// <summary>
    /// Maps a dashboard item type to a brush. The converter parameter "Background" selects the
    /// background brush; any other parameter, or none, selects the foreground brush.
    /// </summary>
    class DashboardItemToBrushConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only declared members get past this check, so the cast below always sees a defined
            // item type. A null value makes Enum.IsDefined throw ArgumentNullException.
            if (!Enum.IsDefined(typeof(DashboardItem.ItemType), value))
            {
                throw new ArgumentOutOfRangeException("value", "Not an ItemType");
            }

            DashboardItem.ItemType itemType = (DashboardItem.ItemType) value;

            bool isBackground = false;
            String parameterString = parameter as string;
            if (parameterString != null)
            {
                // The comparison is ordinal and case-sensitive, so "background" still selects the
                // foreground brush.
                isBackground = parameterString == "Background";
            }

            switch (itemType)
            {
                case DashboardItem.ItemType.InStreamAB:
                    return isBackground ? Brushes.Purple : Brushes.Thistle;
                case DashboardItem.ItemType.InStreamBlind:
                    return isBackground ? Brushes.Black : Brushes.WhiteSmoke;
                case DashboardItem.ItemType.ModeWarning:
                case DashboardItem.ItemType.TimecodeDescriptorDisabled:
                    // A null background leaves these items with no fill; only their text is
                    // coloured.
                    return isBackground ? null : Brushes.Tomato;
                case DashboardItem.ItemType.ModeAlert:
                    return isBackground ? null : Brushes.Gold;
                case DashboardItem.ItemType.InManualFade:
                    return isBackground ? Brushes.Tomato : Brushes.Black;
                case DashboardItem.ItemType.TimecodeDescriptorEnabled:
                    return isBackground ? null : Brushes.LimeGreen;
                case DashboardItem.ItemType.AssignmentDescriptor:
                // AssignmentDescriptor, and any defined member without its own case, gets gray
                // text and no background.
                default:
                    return isBackground ? null : Brushes.Gray;
            }
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
