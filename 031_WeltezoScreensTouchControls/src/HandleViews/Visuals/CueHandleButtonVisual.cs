/*
 * Renders a cue playback button by preparing the ipcgbes layout, drawing the shared playback
 * content, then drawing the ipcgbes from the cue's AttributeMask into the prepared area.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class CueHandleButtonVisual : PlaybackHandleButtonVisual
    {
        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Must come first because it supplies the bounds, scale and offset that DrawIpcgbes
            // uses below.
            this.ipcgbesDrawingBounds = PrepareIpcgbes(bounds, VisualTreeHelper.GetDpi(this).PixelsPerDip, out this.ipcgbesScale, out var ipcgbesOffset);

            // Draw the generic parts of a cue and pool button
            base.RenderContents(foregroundBrush, dc, bounds);

            // Cues also draw the IPCGBes they contain
            DrawIpcgbes(dc, CueHandleInfo.AttributeMask, this.ipcgbesDrawingBounds, ipcgbesScale, ipcgbesOffset);
        }

        /// <summary>
        /// Null when Info is not a PlaybackHandleViewModel.
        /// </summary>
        protected PlaybackHandleViewModel CueHandleInfo
        {
            get { return Info as PlaybackHandleViewModel; }
        }
    }
}
