/*
 * Draws a content handle with its own static background brush, null until assigned.
 */
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class MacroHandleButtonVisual : ContentHandleButtonVisual
	{
		public static Brush MacroHandleBackgroundBrush;
		
		protected override Brush BackgroundBrush => MacroHandleBackgroundBrush;
	}
}
