/*
 * Draws a playback handle with its own background and active brushes, a faint power symbol for
 * startup playbacks, and the secondary number at the top right before the base content.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class PlaybackHandleButtonVisual : ContentHandleButtonVisual
	{
		public static Brush PlaybackHandleBackgroundBrush;
		public static Brush ActivePlaybackHandleBackgroundBrush;
		public static DrawingImage PowerSymbol;

		protected double ipcgbesScale;
		protected Rect ipcgbesDrawingBounds;
		
		protected override Brush BackgroundBrush => PlaybackHandleBackgroundBrush;

		protected override Brush ActiveBrush => ActivePlaybackHandleBackgroundBrush;

		/// <summary>
		/// Shortens the icon by the strip height times ipcgbesScale times 0.9 to leave room below
		/// it.
		/// </summary>
		protected override void RenderIcon(DrawingContext dc, Rect bounds)
		{
			base.RenderIcon(dc, new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height - (ipcgbesSize.Height * ipcgbesScale * 0.9)));
		}


		/// <summary>
		/// Items drawn first sit underneath, so the power symbol and number lie below the base
		/// content.
		/// </summary>
		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
			if (PlaybackHandleInfo.StartupPlayback)
			{
				dc.PushOpacity(0.3);
				DrawImageUniformFill(dc, PowerSymbol, Rect.Inflate(bounds, -5, -5), HorizontalAlignment.Center);
				dc.Pop();
			}

			FormattedText numberText = FormatText(PlaybackHandleInfo.SecondaryNumberText, foregroundBrush, bounds.Size, TextAlignment.Right, NumberFontSize);
			dc.DrawText(numberText, bounds.TopLeft);

			base.RenderContents(foregroundBrush, dc, bounds);
		}
		

		protected PlaybackHandleViewModel PlaybackHandleInfo => Info as PlaybackHandleViewModel;
	}
}
