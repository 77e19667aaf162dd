using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Defines a visual that renders as a diagonal line from the bottom left to the top right
	/// of its render bounds.
	/// </summary>
	public class LinearTransitionVisual : TransitionVisual
	{
		#region Rendering

		protected override void RenderCore(DrawingContext context)
		{
			Rect rect = RenderBounds;
			// When ShrinkToPen is set, the bounds are inflated by InflateLevels before drawing.
			if (ShrinkToPen)
			{
				rect.Inflate(InflateLevels.Item1, InflateLevels.Item2);
			}
			// Without a pen or a context nothing is drawn.
			if (VisualPen != null && context != null)
			{
				context.DrawLine(VisualPen, rect.BottomLeft, rect.TopRight);
			}
		}

		#endregion
	}
}
