/*
 * Draws a page header as the handle's location text only, in a fixed light grey, on one line and
 * sitting on the bottom edge. It replaces the whole base drawing, so no border, background, hit
 * area or disabled dimming is drawn.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class HandlePageHeaderVisual : HandleButtonVisual
	{
		private static Brush ForegroundBrush = new SolidColorBrush(Color.FromArgb(255, 0xDD, 0xDD, 0xDD));
	    
	    protected override Brush GetForegroundBrush()
		{
			return ForegroundBrush;
		}

		protected override void RenderCore(Brush backgroundBrush, Brush foregroundBrush, DrawingContext dc)
		{
			Rect bounds = Rect.Inflate(RenderBounds, -4, -4);
			FormattedText locationText = new FormattedText(Info.Location, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 22, foregroundBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			locationText.Trimming = TextTrimming.None;
			locationText.TextAlignment = TextAlignment.Left;

			locationText.MaxTextWidth = bounds.Width;
			locationText.MaxTextHeight = bounds.Height;
			locationText.MaxLineCount = 1;
			// The text is inset 4 units on each side and drawn so its bottom meets the inset
			// bottom edge.
			dc.DrawText(locationText, new Point(bounds.Left, bounds.Bottom - locationText.Height));
		}
	}
}
