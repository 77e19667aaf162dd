/*
 * Shows a WPF Point as "X x Y" text in one-way bindings; any other value gives an empty string and
 * converting back is not supported.
 */
using Weltezo.Screens.Layout;
using System;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
	class PointToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is Point)
			{
				Point p = (Point)value;

				return string.Format("{0} x {1}", p.X, p.Y);
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
