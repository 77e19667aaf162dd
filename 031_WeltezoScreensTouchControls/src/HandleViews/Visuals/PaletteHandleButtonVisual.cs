/*
 * Draws a palette handle: an icon above the attribute strip, the user number, the palette mode at
 * the top right, the strip coloured by the palette's attribute mask, and the legend.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class PaletteHandleButtonVisual : ContentHandleButtonVisual
	{
		public static Brush PaletteBackgroundBrush;

		protected override Brush BackgroundBrush => PaletteBackgroundBrush;

		/// <summary>
		/// A disabled palette is drawn at 0.6 opacity. An enabled one with Relevant set to false is
		/// drawn at 0.25. Null or true leaves it at full opacity.
		/// </summary>
		protected override void CheckEnabled(DrawingContext dc)
		{
			if (!Info.Enabled)
			{
				dc.PushOpacity(0.6);
			}
			else
			{
				if (PaletteInfo.Relevant.HasValue)
				{
					if (!PaletteInfo.Relevant.Value)
					{
						dc.PushOpacity(0.25);
					}
				}
			}
		}

		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
			// The strip is prepared first so the icon's height can be cut by the scaled strip
			// height, using the same 0.9 vertical factor DrawIpcgbes applies, which keeps the icon
			// above the strip.
			Rect ipcgbesBounds = PrepareIpcgbes(bounds, VisualTreeHelper.GetDpi(this).PixelsPerDip, out double scale, out Point scaleCentre);
			RenderIcon(dc, new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height - (ipcgbesSize.Height * (scale * 0.9))));
			
			RenderUserNumber(foregroundBrush, dc, bounds);

			DrawTopRightText(foregroundBrush, dc, bounds, PaletteInfo.PaletteMode);
			DrawIpcgbes(dc, PaletteInfo.AttributeMask, ipcgbesBounds, scale, scaleCentre);
			RenderLegend(foregroundBrush, dc, bounds);
		}

		protected PaletteHandleViewModel PaletteInfo => Info as PaletteHandleViewModel;
	}
}
