/*
 * Turns a set of bound values into a seconds readout with one decimal place. DifferenceConverter
 * reduces the values to a TimeSpan. A zero difference shows values[0] instead, and any result that
 * is not a TimeSpan shows an empty string. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Weltezo.Screens.Touch.Helper.Converter;

namespace Weltezo.Screens.Touch.Controls
{
    class CueTimeRemainingConverter : IMultiValueConverter
	{
        protected static readonly DifferenceConverter DifferenceConverter = new DifferenceConverter();

        #region IMultiValueConverter Members
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            object value = DifferenceConverter.Convert(values, typeof(TimeSpan), null, culture);
            TimeSpan result;
            if (value is TimeSpan)
            {
                result = (TimeSpan)value;
            }
            else
            {
                return string.Empty;
            }

            // For a zero difference, values[0] must itself be a TimeSpan or the cast throws.
            // Example: difference 00:01:30 gives "90.0"; difference zero with values[0] of 5 s
            // gives "5.0".
            TimeSpan valueToDisplay = result == TimeSpan.Zero ? (TimeSpan)values[0] : result;
            return string.Format("{0:f1}", valueToDisplay.TotalSeconds);
        }

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
        #endregion
    }
}
