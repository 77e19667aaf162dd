/*
 * Combines two bound Points into a RectangleGeometry that uses them as opposite corners.
 */
namespace Weltezo.General.WpfControlLibrary
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Markup;
	using System.Windows.Media;

	public sealed class RectangleGeometryConverter : MarkupExtension, IMultiValueConverter
	{
		#region MarkupExtension
		public override object ProvideValue(IServiceProvider serviceProvider) => this;
		#endregion

		#region IMultiValueConverter Members
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects at least two Point values; Rect puts the corners in order, so (4,1) and
			// (1,3) give X=1, Y=1, width 3, height 2.
			return new RectangleGeometry(new Rect((Point)values[0], (Point)values[1]));
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
		#endregion
	}
}
