/*
 * Draws a swirl of Arms petal-shaped arms as one closed, filled figure. Each arm curves from the
 * origin out to the rim, runs clockwise along the rim over ThicknessRatio of its sector, and
 * curves back to the origin. BendRatio twists the control points. Arms, ThicknessRatio and
 * BendRatio follow the swirl element on every notification, while RotationAngle and the two radius
 * offsets do not rerender when set.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapSwirlElementVisual : PixelMapGeometryVisual
	{
   public EffectSwirlElement  Swirl { get { return Element as EffectSwirlElement; } }

		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);

			if (Swirl != null)
			{
				Arms = Swirl.Points;
				ThicknessRatio = Swirl.Thickness;
				BendRatio = Swirl.Bend;
			}
		}

		public int Arms
		{
			get{return arms;}
			set{
					if (arms != value)
					{
						// Values below 2 become 2. The clamp comes after the change test, so
						// setting 1 while Arms is 2 still rerenders.
						if (value < 2)
							value = 2;

						arms = value;
						InvalidateRender();
					}
				}
		}

		public double ThicknessRatio
		{
			get{return fillRatio;}
			set{
					if (fillRatio != value)
					{
						fillRatio = value;
						InvalidateRender();
					}
				}
		}

		public double BendRatio
		{
			get{return bendRatio;}
			set{
					if (bendRatio != value)
					{
						bendRatio = value;
						InvalidateRender();
					}
				}
		}

		public double RotationAngle { get; set; }
	
		public double InnerRadiusOffset
		{
			get{return innerRadiusOffset;}
			set{
					if (innerRadiusOffset != value)
					{
						innerRadiusOffset = value;
					}
				}
		}

		int arms = 4;
		double fillRatio = 0.2;
		double bendRatio = 0.2;
		double innerRadiusOffset = 0.4;
		double outerRadiusOffset = 0.6;

		public double OuterRadiusOffset
		{
			get{return outerRadiusOffset;}
			set{
					if (outerRadiusOffset != value)
					{
						outerRadiusOffset = value;
					}
				}
		}
		Size RenderSize = new Size(1,1);

		protected override void RenderCore(DrawingContext dc)
		{
			dc.DrawGeometry(FillBrush, Pen, CreateGeometry());
		}

		StreamGeometry CreateGeometry()
		{
			// Four arms with both ratios at 0.2 give a 90° sector, 18° of rim and an 18° bend.
			double angleStep = 360.0f/Arms;
			double stepFill = angleStep*ThicknessRatio;
			double bendAngle = bendRatio * 90;

			float radius = (float)Math.Min(RenderSize.Width/2 - StrokeThickness/2, RenderSize.Height/2 - StrokeThickness/2);

			double innerRadius = radius*InnerRadiusOffset;
			// The outer control radius rises from OuterRadiusOffset toward the rim as the bend
			// grows: an 18° bend gives 0.6 + 0.309×0.4 ≈ 0.72 of the radius, with the inner
			// control at 0.4.
			double outerRadius = radius*(OuterRadiusOffset + GetSin(Math.Abs(bendAngle))*(1-OuterRadiusOffset));
			Size sweepSize = new Size(0.5,0.5);
			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext contex = geometry.Open())
			{
				Point point = new Point(0,0);
				contex.BeginFigure(point, true, true);

				double theta = RotationAngle;
				for (int rot = 0; rot < Arms; rot++)
				{
					// Near the centre the control points lead the rim point by the full bend, and
					// further out by half the bend, which curves the arm.
					Point control = new Point(GetCos(theta+bendAngle)*innerRadius, GetSin(theta+bendAngle)*innerRadius);
					Point control2 = new Point(GetCos(theta+bendAngle*0.5)*outerRadius, GetSin(theta+bendAngle*0.5)*outerRadius);

					Point end = new Point(GetCos(theta)*radius, GetSin(theta)*radius);
					contex.BezierTo(control, control2, end, true, true);

					end = new Point(GetCos(theta+stepFill)*radius, GetSin(theta+stepFill)*radius);
					contex.ArcTo(end, sweepSize, 0.0, false, SweepDirection.Clockwise, true, true);

					control = new Point(GetCos(theta+bendAngle*0.5+stepFill)*outerRadius, GetSin(theta+bendAngle*0.5+stepFill)*outerRadius);
					control2 = new Point(GetCos(theta+bendAngle+stepFill)*innerRadius, GetSin(theta+bendAngle+stepFill)*innerRadius);
					// Each arm closes back at the origin, so all arms share the centre.
					contex.BezierTo(control, control2, point, true, true);

					theta += angleStep;
				}
			}

			return geometry;
		}
	}
}
