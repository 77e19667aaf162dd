/*
 * Renders a cue list playback button by drawing the shared playback content, then the current
 * cue's description on one line along the bottom edge.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class CueListHandleButtonVisual : PlaybackHandleButtonVisual
    {
        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            this.ipcgbesDrawingBounds = PrepareIpcgbes(bounds, VisualTreeHelper.GetDpi(this).PixelsPerDip, out this.ipcgbesScale, out var ipcgbesOffset);

            // Draw the generic parts of a cue and pool button
            base.RenderContents(foregroundBrush, dc, bounds);

            // Draw the description of the current cue for a cuelist
            var formatText = FormatText(CueListHandleInfo.CurrentCue?.GetDescription() ?? string.Empty
                , GetForegroundBrush(), ipcgbesDrawingBounds.Size, TextAlignment.Center, FontSize);
            // Limited to a single line so long descriptions do not grow upwards over the button.
            formatText.MaxLineCount = 1;
            // The text's bottom sits 2 units above the bottom edge.
            dc.DrawText(formatText, new Point(ipcgbesDrawingBounds.X, bounds.Bottom - formatText.Height - 2));
        }

        protected CueListHandleViewModel CueListHandleInfo
        {
            // Null when Info is not a CueListHandleViewModel.
            get { return Info as CueListHandleViewModel; }
        }
    }
}
