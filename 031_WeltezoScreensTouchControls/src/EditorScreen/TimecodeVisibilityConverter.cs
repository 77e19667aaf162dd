/*
 * Decides whether a timecode element is shown from two bound values: whether a timecode descriptor
 * exists, and the handle view model. A chase handle always hides it. Otherwise it is shown only
 * when there is no descriptor. An unresolved input yields UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.EditorScreen
{
    internal class TimecodeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length != 2)
            {
                throw new ArgumentOutOfRangeException("values");
            }

            // Checked before the chase test, so an unresolved binding returns UnsetValue and the
            // target falls back to its fallback or default value.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            if (values[1] is ChaseHandleViewModel)
            {
                return Visibility.Collapsed;
            }

            // values[0] must be a bool once it is set, or the cast throws.
            bool hasTimecodeDescriptor = (bool)values[0];
            return hasTimecodeDescriptor ? Visibility.Collapsed : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
