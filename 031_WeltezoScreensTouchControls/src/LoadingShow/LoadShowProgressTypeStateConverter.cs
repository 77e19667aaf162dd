/*
 * Turns a LoadShowProgressTypeState into one of four settable objects for display, such as an icon
 * or brush per finished state; the conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Screens.Touch.Controls.LoadingShow
{
    public class LoadShowProgressTypeStateConverter : IValueConverter
    {
        public LoadShowProgressTypeStateConverter()
        {
            // Each result starts as null, so a state whose value is never set converts to null.
            NotStartedValue = null;
            FinishedValue = null;
            FinishedWithWarningValue = null;
            FinishedWithErrorValue = null;
        }

        public object NotStartedValue { get; set; }
        public object FinishedValue { get; set; }
        public object FinishedWithWarningValue { get; set; }
        public object FinishedWithErrorValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LoadShowProgressTypeState)
            {
                switch ((LoadShowProgressTypeState)value)
                {
                    case LoadShowProgressTypeState.Finished:
                        return FinishedValue;
                    case LoadShowProgressTypeState.FinishedWithWarning:
                        return FinishedWithWarningValue;
                    
                    case LoadShowProgressTypeState.FinishedWithError:
                        return FinishedWithErrorValue;
                     
                    // Every state other than the three finished ones maps to NotStartedValue; null
                    // or a value of another type gets the same result after the switch.
                    default:
                        return NotStartedValue;
                }
            }
            return NotStartedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back is not supported, so the binding must be one-way.
            throw new NotSupportedException();
        }
    }
}
