/*
 * Draws a spiral band as one closed, filled figure. From the origin it steps outward in
 * sixteenth-turn arcs up to Turns, then returns inward along a second, offset curve to the centre.
 * Turns, ThicknessRatio, Thinning and Exponent are copied from the spiral element, either one at a
 * time by property id or all together on a null notification. Each setter rerenders only when its
 * value changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;
namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapSpiralElementVisual : PixelMapGeometryVisual
	{
		public EffectSpiralElement Spiral { get { return Element as EffectSpiralElement; } }

		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);

			if (e != null)
				switch (e.PropertyId)
				{
					case "Turns":
							Turns = Spiral.Turns;
						break;

					case "Thickness":
							ThicknessRatio = Spiral.Thickness;
						break;
					case "Thining":
							Thinning = Spiral.Thining;
						break;
					case "Exponent":
							Exponent = Spiral.Exponent;
						break;
				}
			else
			{
				Turns = Spiral.Turns;
				ThicknessRatio = Spiral.Thickness;
				Thinning = Spiral.Thining;
				Exponent = Spiral.Exponent;

			}
		}

		private double turns = 4.0;
		public double Turns
		{
			get{return turns;}
			set{
					if (turns != value)
					{
						turns = value;
						InvalidateRender();
					}
				}
		}

		private double thicknessRatio = 0.5;
		public double ThicknessRatio
		{
			get{return thicknessRatio;}
			set{
					if (thicknessRatio != value)
					{
						thicknessRatio = value;
						InvalidateRender();
					}
				}
		}

		private double thining = 1.0;
		public double Thinning
		{
			get{return thining;}
			set{
					if (thining != value)
					{
						thining = value;
						InvalidateRender();
					}
				}
		}

		private double exponent;
		public double Exponent
		{
			get{return exponent;}
			set{
					if (exponent != value)
					{
						exponent = value;
						InvalidateRender();
					}
				}
		}

		protected override void RenderCore(DrawingContext dc)
		{
			StreamGeometry geometry = new StreamGeometry();

			using(StreamGeometryContext ctx = geometry.Open())
			{
				Point point = new Point(0,0);
				ctx.BeginFigure(point, true, true);
				double arcStep = 1.0/16;

				// Outward section of the spiral
				double outset = 0.0;
				double arcStartAngle = 0.0;
				// Min clamps the last step to exactly Turns, and the break ends the loop there;
				// Turns 4.03 steps through 4.0, then 4.03, then stops.
				for (double progress = arcStep; progress <= Turns; progress = Math.Min(progress+arcStep, Turns))
				{
					arcStartAngle = Arc(ctx, arcStartAngle, outset, progress, SweepDirection.Clockwise, arcStep);

					if (progress == Turns)
						break;
				}

				// Inward section of the spiral
				outset = (0.5 - ((Turns - 1.0)/Turns/2))*ThicknessRatio;
				// The inward pass uses outset (0.5 - (Turns-1)/Turns/2)*ThicknessRatio; Turns 4
				// with ratio 0.5 gives 0.0625. Max clamps progress to 0, and the break stops the
				// loop there.
				for (double progress = Turns - arcStep; progress >= 0.0; progress = Math.Max(progress - arcStep, 0.0))
				{
					arcStartAngle = Arc(ctx, arcStartAngle, outset, progress, SweepDirection.Counterclockwise, -arcStep);

					if (progress == 0.0)
						break;
				}
			}

			dc.DrawGeometry(FillBrush, Pen, geometry);
		}

		double Arc(StreamGeometryContext ctx, double arcStartAngle, double outset, double arcPosition, SweepDirection direction, double sectionLength)
		{
			double angle = (arcPosition*360)%360;
			double arcLength = Math.Abs(angle - arcStartAngle);
			// On the inward pass sectionLength is negative, so this is the radius one step further
			// out, where the last arc ended.
			double previousArcRadius = GetRadius(outset, arcPosition - sectionLength);
			double arcRadius = GetRadius(outset, arcPosition);

			Point point = new Point(GetCos(angle)*arcRadius, GetSin(angle)*arcRadius);
			ctx.ArcTo(point, new Size(previousArcRadius, previousArcRadius), arcLength, false, direction, true, true);

			// The returned angle becomes the next call's start angle.
			return angle;
		}

		double GetRadius(double outset, double arcPosition)
		{
			double thin = Thinning < 0 ? 1.0 - arcPosition/Turns : arcPosition/Turns;
			double factor = Math.Abs(Thinning);

			// Exponent 0 gives power 1, so the radius grows linearly with position.
			double shift = Math.Pow(10, Exponent);

			// With outset 0, the end at Turns has radius 0.5 and fills a unit box. Inward, with
			// outset 0.0625 and Thinning 1, the radius is 0.4375 at Turns and 0 at the centre.
			return Math.Pow(Math.Max(0, arcPosition/Turns/2 - outset*((thin - 1)*factor + 1))*2, shift)/2;
		}
	}
}
