/*
 * Turns each bound Point into a ControlTemplate whose visual tree is a gray, one-pixel, dashed
 * Polyline through every point received since the last reset. Points accumulate in the converter
 * instance across calls, and a point with a negative-infinity coordinate clears them to start a
 * new line.
 */
namespace Weltezo.General.WpfControlLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Shapes;

	public sealed class PolylineConverter : MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Points gathered across Convert calls; only the negative-infinity sentinel empties it.
		/// </summary>
		private readonly List<Point> points = new List<Point>();

		#region MarkupExtension
		public override object ProvideValue(IServiceProvider serviceProvider) => this;
		#endregion

		#region IValueConverter Members
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Point point = (Point)value;

			// Either coordinate equal to negative infinity means reset: after (1,2) and (3,4),
			// passing (-∞,0) empties the list rather than adding a point.
			if ((point.X != double.NegativeInfinity) && (point.Y != double.NegativeInfinity))
				this.points.Add(point);
			else
				this.points.Clear();

			ControlTemplate controlTemplate = new ControlTemplate(typeof(Control));

			controlTemplate.VisualTree = new FrameworkElementFactory(typeof(Polyline));
			controlTemplate.VisualTree.SetValue(Polyline.StrokeProperty, new SolidColorBrush(Colors.Gray));
			controlTemplate.VisualTree.SetValue(Polyline.StrokeThicknessProperty, 1.0);
			controlTemplate.VisualTree.SetValue(Polyline.StrokeDashArrayProperty, DashStyles.Dash.Dashes);
			controlTemplate.VisualTree.SetValue(Polyline.PointsProperty, new PointCollection(this.points));
			return controlTemplate;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
		#endregion
	}
}
