/*
 * Maps a value to an angle centred on 0.5, e.g. 0 gives -15, 0.75 gives 7.5 and 1 gives 15. The
 * parameter string "True" flips the sign.
 */
using System;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    class ThumbRotationConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires value to be a boxed double.
            double rot = ((double)value-0.5)*30;

            if((parameter as string)=="True")
            {
                return 0-rot;
            }
            return rot;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
