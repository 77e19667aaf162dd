/*
 * Draws a content handle with its own static background brush, null until assigned.
 */
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class MasterHandleButtonVisual : ContentHandleButtonVisual
	{
		public static Brush MasterHandleBackgroundBrush;
		
		protected override Brush BackgroundBrush => MasterHandleBackgroundBrush;
	}
}
