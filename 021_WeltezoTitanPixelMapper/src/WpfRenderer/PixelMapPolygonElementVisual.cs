/*
 * Builds a closed, filled outline with twice CornerPoints vertices, alternating between an outer
 * and an inner radius. The first vertex is at the top and the shape is turned by RotationAngle.
 * Setting RotationAngle or InnerRadiusOffset does not trigger a rerender by itself.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapPolygonElementVisual : PixelMapGeometryVisual
	{
		public int CornerPoints
		{
			get{return cornerPoints;}
			set{
					if (cornerPoints != value)
					{
						cornerPoints = value;
						InvalidateRender();
					}
				}
		}
		int cornerPoints = 3;

		public double RotationAngle { get; set; }
		public double InnerRadiusOffset { get; set; }

		private Size RenderSize = new Size(1,1);

		protected override void RenderCore(DrawingContext dc)
		{
			dc.DrawGeometry(FillBrush, Pen, CreateGeometry());
		}

		StreamGeometry CreateGeometry()
		{
			// Three corners give six vertices 60° apart. CornerPoints 0 leaves the array empty,
			// and points[0] then throws.
			int pointCount = CornerPoints*2;
			float angleStep = 360.0f/pointCount;

			float x1;
			float y1;

			float radius = (float)Math.Min(RenderSize.Width/2 - StrokeThickness/2, RenderSize.Height/2 - StrokeThickness/2);

			// With offset 0, an inner vertex lies on the straight edge between its outer
			// neighbours, giving a plain polygon; a triangle with radius 0.5 gets an inner radius
			// of 0.25.
			float innerRadius = GetCos(angleStep) * radius * (float)(1 - InnerRadiusOffset);
			float angle = (float)this.RotationAngle - 90;

			Point[] points = new Point[pointCount];

			for (int t = 0; t < pointCount; t++)
			{
				float theta = t*angleStep+angle;

				x1 = GetCos(theta) * radius;
				y1 = GetSin(theta) * radius;

				points[t] = new Point(x1, y1);

				Swap(ref radius, ref innerRadius);
			}

			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext ctx = geometry.Open())
			{
				ctx.BeginFigure(points[0], true, true);

					for (int t = 1; t < pointCount; t++)
						ctx.LineTo(points[t], true, true);
			}

			return geometry;
		}
	}
}
