/*
 * Draws a workspace handle with its own background brush and adds the shortcut mode at the top
 * right.
 */
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class WorkspaceHandleButtonVisual : ContentHandleButtonVisual
	{
		public static Brush WorkspaceHandleBackgroundBrush;
		
		protected override Brush BackgroundBrush => WorkspaceHandleBackgroundBrush;

		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, System.Windows.Rect bounds)
		{
			base.RenderContents(foregroundBrush, dc, bounds);
			
			// Other view model types get only the base content. The shortcut mode is drawn last,
			// so it sits on top.
			if (Info is WorkspaceHandleViewModel vm)
			{
				FormattedText numberText = FormatText(vm.WorkspaceShortcutMode, foregroundBrush, bounds.Size, System.Windows.TextAlignment.Right, NumberFontSize);
				dc.DrawText(numberText, bounds.TopLeft);
			}
		}
	}
}
