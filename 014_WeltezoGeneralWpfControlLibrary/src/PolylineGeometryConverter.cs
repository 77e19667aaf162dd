/*
 * Builds a closed PathGeometry outline from successive bound Points, adding one straight segment
 * per point to a single PathFigure held by the converter. That same geometry object is changed in
 * place and returned on every call, and a point with a negative-infinity coordinate clears its
 * segments.
 */
namespace Weltezo.General.WpfControlLibrary
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Markup;
	using System.Windows.Media;

	public sealed class PolylineGeometryConverter : MarkupExtension, IValueConverter
	{
		private PathGeometry pathGeometry;
		private PathFigure pathFigure;

		public PolylineGeometryConverter()
		{
			this.pathGeometry = new PathGeometry();
			this.pathFigure = new PathFigure();
			this.pathFigure.IsClosed = true;
			this.pathGeometry.Figures.Add(this.pathFigure);
		}

		#region MarkupExtension
		public override object ProvideValue(IServiceProvider serviceProvider) => this;
		#endregion

		#region IValueConverter Members
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Point point = (Point)value;

			if ((point.X != double.NegativeInfinity) && (point.Y != double.NegativeInfinity))
			{
				// The segment is created unstroked, so it adds to the outline without drawing a
				// stroke of its own.
				LineSegment lineSegment = new LineSegment(point, false);

				// The first point also becomes StartPoint, so it serves as both the start and a
				// zero-length first segment.
				if (this.pathFigure.Segments.Count == 0)
					this.pathFigure.StartPoint = point;

				this.pathFigure.Segments.Add(lineSegment);
			}
			else
				this.pathFigure.Segments.Clear();

			return this.pathGeometry;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
		#endregion
	}
}
