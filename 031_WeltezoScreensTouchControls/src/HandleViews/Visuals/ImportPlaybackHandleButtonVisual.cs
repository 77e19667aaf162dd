/*
 * Draws a playback handle as its base does, then adds the mapping text centred along the bottom.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class ImportPlaybackHandleButtonVisual : PlaybackHandleButtonVisual
	{
		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
			base.RenderContents(foregroundBrush, dc, bounds);

			// The mapping text is skipped when it is null or empty, leaving the base drawing
			// unchanged.
			if (!string.IsNullOrEmpty(ImportPlaybackInfo.MappingDisplay))
			{
				DrawText(dc, ImportPlaybackInfo.MappingDisplay, foregroundBrush, bounds, TextAlignment.Center, NumberFontSize, VerticalAlignment.Bottom);
			}
		}

		protected ImportPlaybackHandleViewModel ImportPlaybackInfo => Info as ImportPlaybackHandleViewModel;
	}
}
