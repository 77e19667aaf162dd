/*
 * Draws a pending slot on the highlight background as a centred "+" at 24 points and 70 percent
 * opacity.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class PendingHandleButtonVisual : EmptyHandleButtonVisual
	{
		protected override Brush BackgroundBrush => HighlightBrush;

		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
			dc.PushOpacity(0.7);
			FormattedText plus = FormatText("+", foregroundBrush, bounds.Size, TextAlignment.Center, 24);
			DrawText(dc, plus, bounds, VerticalAlignment.Center);
			dc.Pop();
		}
	}
}
