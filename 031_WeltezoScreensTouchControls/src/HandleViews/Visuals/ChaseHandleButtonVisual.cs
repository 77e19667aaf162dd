/*
 * Renders a chase playback button by drawing the shared playback content, then, only while the
 * chase is active, a "current / total" cue counter along the bottom.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class ChaseHandleButtonVisual : PlaybackHandleButtonVisual
    {
        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Runs before the base call and fills the ipcgbes fields that the counter below uses
            // for its width and X position.
            this.ipcgbesDrawingBounds = PrepareIpcgbes(bounds, VisualTreeHelper.GetDpi(this).PixelsPerDip, out this.ipcgbesScale, out var ipcgbesOffset);

            // Draw the generic parts of a cue and pool button
            base.RenderContents(foregroundBrush, dc, bounds);

            if (ChaseHandleInfo.Active)
            {
                // Draw the current/final cue numbering for a chase
                var formatText = FormatText(string.Format($"{ChaseHandleInfo.CurrentCueIndex + 1} / {ChaseHandleInfo.CuesCount}")
                    , GetForegroundBrush(), ipcgbesDrawingBounds.Size, TextAlignment.Center, FontSize);
                formatText.MaxLineCount = 1;
                // Sits 2 units above the bottom edge, starting at the left of the ipcgbes area.
                dc.DrawText(formatText, new Point(ipcgbesDrawingBounds.X, bounds.Bottom - formatText.Height - 2));
            }
        }

        /// <summary>
        /// Null when Info is not a ChaseHandleViewModel.
        /// </summary>
        protected ChaseHandleViewModel ChaseHandleInfo
        {
            get { return Info as ChaseHandleViewModel; }
        }
    }
}
