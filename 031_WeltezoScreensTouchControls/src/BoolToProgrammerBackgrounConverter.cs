/*
 * Picks a background brush from three bound values. When value 0 is a Brush, a true value 1 gives
 * the programmer brush, and otherwise a true value 2 gives the changing-value brush. Any other
 * case gives transparent. Value 0 only gates the choice and is never returned.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class BoolToProgrammerBackgrounConverter : IMultiValueConverter
    {
        private Brush programmerBrush = Brushes.Transparent;
        /// <summary>
        /// The brush properties are set-only, for setting from XAML resources, and stay transparent
        /// until assigned.
        /// </summary>
        public Brush ProgrammerBrush { set { programmerBrush = value; } }

        private Brush changingValueIndicationBrush = Brushes.Transparent;
        public Brush ChangingValueIndicationBrush { set { changingValueIndicationBrush = value; } }

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value[0] is Brush)
            {
                // Values 1 and 2 are cast straight to bool, so they must be booleans whenever
                // value 0 is a Brush.
                if ((bool)value[1])
                {
                    return programmerBrush;
                }
                else if ((bool)value[2])
                {
                    return changingValueIndicationBrush;
                }
            }

            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
