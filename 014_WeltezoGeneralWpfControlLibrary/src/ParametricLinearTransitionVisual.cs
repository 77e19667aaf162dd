/*
 * Strokes an open polyline made of a floor, a sloped ramp and a ceiling inside the render bounds,
 * with every position a fraction taken from Parameters. RenderCore may inflate the bounds, then
 * runs the three Draw methods on one figure. Assigning Parameters hooks its ParameterChanged
 * event, so each parameter change re-renders.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Defines a visual that renders as a "diagonal-line" shaped transition with the ability to specify
	/// the output (ceiling)
	/// </summary>
	public class ParametricLinearTransitionVisual : TransitionVisual
	{
		public ParametricLinearTransitionVisual(IParametricLinearTransitionVisualParameters param)
		{
			Parameters = param;
		}

		#region Rendering

		protected override void RenderCore(DrawingContext context)
		{
			StreamGeometry geom = new StreamGeometry();
			using (StreamGeometryContext ctxt = geom.Open())
			{
				Rect rect = RenderBounds;
				if (VisualPen != null)
				{
					// in some cases when the area gets too small, it tries to draw a linear visual
					// here we prevent shrinking beyond the pen thickness.
					if (RenderBounds.Width > VisualPen.Thickness && RenderBounds.Height > VisualPen.Thickness)
					{
						if (ShrinkToPen)
						{
							rect.Inflate(InflateLevels.Item1, InflateLevels.Item2);
						}
					}
				}
				// Order matters: DrawTransitionStart calls BeginFigure, and the other two only
				// append LineTo segments to that figure. With bounds 0,0,100,50, Floor 0.2,
				// Ceiling 0.8, TransitionMidPoint 0.5 and TransitionWidth 0.4, the path runs
				// (0,50), (0,40), (30,40), (70,10), (100,10), (100,0).
				DrawTransitionStart(ctxt, rect);
				DrawTransitionCentre(ctxt, rect);
				DrawTransitionEnd(ctxt, rect);

			}
			if (context != null && geom != null && VisualPen != null)
			{
				// Clips to the uninflated RenderBounds so that segments whose x falls past an
				// edge, which the midpoint and width fractions allow, are not drawn outside the
				// visual; Pop removes the clip again.
				context.PushClip(new RectangleGeometry(RenderBounds));
				context.DrawGeometry(null, VisualPen, geom);
				context.Pop();
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Setting Parameters to null goes through the setter, which unhooks
				// ParameterChanged and re-renders if a parameters object was set. The disposed
				// flag makes a repeat call skip this, while base.Dispose still runs every time
				// from finally.
				if (disposing && !disposed)
				{
					disposed = true;
					Parameters = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion


		#region Drawing methods

		private void DrawTransitionStart(StreamGeometryContext context, Rect bounds)
		{
			if (context != null && Parameters != null)
			{
				Point initialLine = new Point(bounds.Left, bounds.Bottom - (bounds.Height * Parameters.Floor));
				Point endLine = new Point(bounds.Width * Parameters.TransitionMidPoint - bounds.Width * Parameters.TransitionWidth / 2 + bounds.Left, initialLine.Y);
				context.BeginFigure(bounds.BottomLeft, false/*fill*/, false/*isClosed*/);
				context.LineTo(initialLine, true, true);
				context.LineTo(endLine, true, true);
			}
		}

		private void DrawTransitionCentre(StreamGeometryContext context, Rect bounds)
		{
			if (context != null && Parameters != null)
			{
				Point startPoint = new Point(bounds.Width * Parameters.TransitionMidPoint - bounds.Width * Parameters.TransitionWidth / 2 + bounds.Left, bounds.Bottom - (bounds.Height * Parameters.Floor));
				Point endPoint = new Point(bounds.Width * Parameters.TransitionMidPoint + bounds.Width * Parameters.TransitionWidth / 2 + bounds.Left, (1 - Parameters.Ceiling) * bounds.Height + bounds.Top);
				// check for special cases when the line crosses over the boundaries
				if (startPoint.X < bounds.Left && endPoint.X > bounds.Left)
				{
					double mtransition;
					double ctransition;
					GeometryExtensions.FindLine(startPoint, endPoint, out mtransition, out ctransition);
					context.LineTo(new Point(bounds.Left, bounds.Bottom), true, true);
					context.LineTo(bounds.Left.PointOnLine(mtransition, ctransition), true, true);
				}
				// A ramp ending past the right edge is cut where it meets that edge, and the path
				// then climbs to the top-right corner. The later LineTo to endPoint lies past that
				// edge, and the clip in RenderCore hides whatever falls outside RenderBounds.
				if (startPoint.X < bounds.Right && endPoint.X > bounds.Right)
				{
					double mtransition;
					double ctransition;
					GeometryExtensions.FindLine(startPoint, endPoint, out mtransition, out ctransition);
					context.LineTo(bounds.Right.PointOnLine(mtransition, ctransition), true, true);
					context.LineTo(bounds.TopRight, true, true);
				}
				context.LineTo(endPoint, true, true);
			}
		}

		private void DrawTransitionEnd(StreamGeometryContext context, Rect bounds)
		{
			if (context != null && Parameters != null)
			{
				Point fadeOutEnd = new Point(bounds.Right, (1 - Parameters.Ceiling) * bounds.Height + bounds.Top);
				context.LineTo(fadeOutEnd, true, true);
				context.LineTo(bounds.TopRight, true, true);
			}
		}

		#endregion

		#region Implementation
		private IParametricLinearTransitionVisualParameters parameters;
		/// <summary>
		/// Gets or sets the <see cref="IParametricLinearTransitionVisualParameters">parameters</see>
		/// that control the rendering characteristics.
		/// </summary>
		public IParametricLinearTransitionVisualParameters Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				// An unchanged instance causes no render. The old object is unhooked first so that
				// it stops triggering renders.
				if (parameters != value)
				{
					if (parameters != null)
					{
						parameters.ParameterChanged -= OnParameterChanged;
					}
					parameters = value;
					if (parameters != null)
					{
						parameters.ParameterChanged += OnParameterChanged;
					}
					Render();
				}
			}
		}
		private void OnParameterChanged(object sender, EventArgs e)
		{
			Render();
		}
		bool disposed = false;
		#endregion
	}
}
