using System;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.EditorScreen
{
    /// <summary>
    /// These sizes are shared by a progress panel's layout and its clip. TotalHeight includes
    /// PanelMargin once at the top and once at the bottom.
    /// </summary>
    public class ProgressDimensionInfo
    {
        public double TotalHeight { get; set; }
        public double TextHeight { get; set; }
        public double ProgressWidth { get; set; }
        public double PanelMargin { get; set; }

        public Thickness PanelMarginThickness
        {
            get { return new Thickness(0, this.PanelMargin, 0, this.PanelMargin); }
        }

        public double ProgressBarHeight
        {
            // For example, TotalHeight 40 and PanelMargin 4 give a bar height of 32.
            get { return this.TotalHeight - 2*this.PanelMargin; }
        }

        public double TextOffset
        {
            // This centres the text in the bar: a bar of 32 with TextHeight 20 gives an offset of
            // 6.
            get { return (this.ProgressBarHeight - this.TextHeight)/2; }
        }
    }

    public class ProgressClipConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ProgressDimensionInfo dimensions = parameter as ProgressDimensionInfo;

            if (dimensions == null)
            {
                throw new ArgumentOutOfRangeException("parameter");
            }

            // Unboxing needs a boxed float; a double or int source throws InvalidCastException.
            float progress = (float)value;

            // TextHeight + 2 × TextOffset is the bar height. Progress therefore scales over the
            // bar height, less the text offset, and is clamped at zero. With a bar of 32, offset 6
            // and progress 0.5, the width is 16 − 6 = 10. Any progress below 6/32 gives a width of
            // 0.
            double offsetWidth = dimensions.TextHeight + 2*dimensions.TextOffset;
            double actualWidth = Math.Max(0, progress*offsetWidth - dimensions.TextOffset);
            // ProgressWidth fixes the rect's height; progress only drives its width.
            return new Rect(0, 0, actualWidth, dimensions.ProgressWidth);
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
