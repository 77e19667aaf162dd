/*
 * Turns a float overlap into text. Three special values become words, and any other float is
 * printed with invariant culture plus "%", unscaled. Example: 12.5 gives "12.5%". A non-float
 * value is passed through ToString.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls {
	public class OverlapConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Only a boxed float takes this path; double or other numeric types go to ToString.
			if (value is float) {
				if ((float)value == -3.0f) {
					return "Not Set";
				}

				if ((float)value == -2.0f) {
					return "Global";
				}

				if ((float)value == -5.0f) {
					return "Off";
				}

				return string.Format(CultureInfo.InvariantCulture, "{0}%", (float)value);
			}

			return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
