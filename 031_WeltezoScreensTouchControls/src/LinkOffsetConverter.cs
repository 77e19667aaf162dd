/*
 * Turns a link offset value into display text. A disabled flag and two special offsets become
 * words, percentage offsets are scaled by 100, and all other offsets are shown as seconds. Only
 * one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Weltezo.Titan;

namespace Weltezo.Screens.Touch.Controls {
	public class LinkOffsetConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			Acw.Titan.LinkValue linkOffsetUsage = (Acw.Titan.LinkValue)value;

			if (linkOffsetUsage.Disabled) {
				return "Disabled";
			}

			// These exact offsets are special values and are checked before the type, so they are
			// never shown as numbers.
			if (linkOffsetUsage.Offset == -1.0f) {
				return "Not Set";
			}

			if (linkOffsetUsage.Offset == -2.0f) {
				return "Global";
			}

			// Example: an offset of 0.25 with Percentage type gives "25%", while the same offset
			// as a time gives "0.25s".
			if (linkOffsetUsage.ValueType == Acw.Titan.AcwLinkOffsetType.Percentage) {
				return string.Format("{0}%", linkOffsetUsage.Offset * 100);
			}
			return string.Format("{0}s", linkOffsetUsage.Offset);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
