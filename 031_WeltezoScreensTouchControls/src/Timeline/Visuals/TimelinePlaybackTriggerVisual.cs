/*
 * Draws a playback trigger on the timeline as a trapezoid profile, with every position shifted by
 * the model's drag offset. The profile runs along the baseline at the bottom of the bounds, ramps
 * up from the delay point to the level at fade-in, stays flat to fade-out and ramps down to the
 * end. RenderTrigger computes these positions once, builds the shape with CreatePlaybackGeometry
 * and hands everything to DrawPlayback, then repeats the shape at half opacity for each configured
 * repeat. DrawPlayback layers the delay band, the shape, sub-position lines, preload markers, an
 * icon or legend, and the selection outline chosen by the wheel view.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using System.Windows;

namespace Weltezo.Screens.Touch.Controls.Timeline.Visuals
{
    class TimelinePlaybackTriggerVisual : TimelineTriggerVisual
    {
        /// <summary>
        /// These are static, so one assignment styles every playback trigger; each stays null until
        /// set.
        /// </summary>
        public static Brush PlaybackTriggerBackgroundBrush;
        public static Brush PlaybackTriggerSelectedBackgroundBrush;
        public static Brush PlaybackTriggerActiveBackgroundBrush;

        protected override void RenderTrigger(System.Windows.Media.Brush backgroundBrush, System.Windows.Media.Brush foregroundBrush, System.Windows.Media.Brush borderBrush, System.Windows.Media.DrawingContext dc)
        {
            //Render the background of the playback
            base.RenderTrigger(backgroundBrush, foregroundBrush, borderBrush, dc);

            Pen borderPen = new Pen(borderBrush, 1.0);
            Pen selectedBorderPen = new Pen(SelectedBorderBrush, 2.0);

            // Every horizontal position is offset by DragOffset, so the whole trigger follows a
            // drag while the model's stored positions are left unchanged.
            double dragOffset = PlaybackModel.DragOffset;

            // Get the positions to draw the individual lines
            double start = PlaybackModel.Position + dragOffset;
            double delayIn = PlaybackModel.DelayInPos + dragOffset;
            double fadeIn = PlaybackModel.FadeInPos + dragOffset;
            double fadeOut = PlaybackModel.FadeOutPos + dragOffset;

            double end = PlaybackModel.EndPos + dragOffset;

            // Level is used directly as the y coordinate of the plateau, so smaller values draw a
            // taller shape.
            double level = PlaybackModel.Level;

            Geometry playbackGeometry = CreatePlaybackGeometry(start, delayIn, fadeIn, fadeOut, end, level);

            DrawPlayback(backgroundBrush, foregroundBrush, borderPen, selectedBorderPen, dc, playbackGeometry, true, PlaybackModel.PreloadEnabled, start, delayIn, fadeIn, fadeOut, end, dragOffset, level);
            //Just draw duplicates of the playback

            if (PlaybackModel.Repeats > 0)
            {
                // Each copy is shifted by the cycle length plus RepeatOffset. With start 100, end
                // 160 and RepeatOffset 20, the copies start at 180 and 260.
                double cycleLength = end - start;

                double offset = PlaybackModel.RepeatOffset + cycleLength;
                Pen repeatPen = new Pen(DefaultBorderBrush, 1.0);

                // This opacity stays pushed for the whole loop and is popped after it, while each
                // copy pushes and pops its own transform.
                dc.PushOpacity(0.5);
                for (int i = 0; i < PlaybackModel.Repeats; i++)
                {
                    dc.PushTransform(new TranslateTransform(offset * (i + 1), 0));

                    // Copies use the default brushes, pass no highlight pen and skip
                    // sub-positions, so only the original shows selection dots and sub-position
                    // lines.
                    DrawPlayback(DefaultBackgroundBrush, DefaultDarkForegroundBrush, repeatPen, null, dc, playbackGeometry, false, PlaybackModel.PreloadEnabled, start, delayIn, fadeIn, fadeOut, end, dragOffset, level);

                    dc.Pop();
                }
                dc.Pop();
            }
        }

        private void DrawPlayback(Brush backgroundBrush, Brush foregroundBrush, Pen borderPen, Pen attributeHighlightPen, DrawingContext dc, Geometry playbackGeometry, bool drawSubPositions, bool drawPreload, double start, double delayIn, double fadeIn, double fadeOut, double end, double dragOffset, double level)
        {
            // A delay longer than 0.001 adds a 40%-opaque band beneath the outline, as tall as the
            // shape, running from start to the earlier of fade-in and fade-out.
            if (delayIn - start > 0.001)
            {
                dc.PushOpacity(0.4);
                dc.DrawRectangle(backgroundBrush, borderPen, new Rect(new Point(start, RenderBounds.Height), new Point(Math.Min(fadeIn, fadeOut), RenderBounds.Height - playbackGeometry.Bounds.Height)));
                dc.Pop();
            }

            dc.DrawGeometry(backgroundBrush, borderPen, playbackGeometry);

            // Draw the sub positions
            if (drawSubPositions)
            {
                // Clipping to the shape cuts each full-height sub-position line down to the part
                // inside the profile.
                dc.PushClip(playbackGeometry);
                Pen subPosPen = new Pen(BorderBrush, 1.0);
                foreach (double offsetSubPosition in PlaybackModel.SubPositions.Select(p => p + dragOffset))
                {
                    Point top = new Point(offsetSubPosition, RenderBounds.Top);
                    Point bottom = new Point(offsetSubPosition, RenderBounds.Bottom);
                    dc.DrawLine(subPosPen, top, bottom);
                }
                dc.Pop();
            }

            if (drawPreload)
            {
                // The preload is drawn as a baseline line from PreloadFade back to start, with
                // 14-unit vertical ticks at PreloadFade and PreloadDelayOut.
                double preloadFade = PlaybackModel.PreloadFade + dragOffset;
                double preloadDelayOut = PlaybackModel.PreloadDelayOut + dragOffset;

                dc.DrawLine(borderPen, new Point(preloadFade, RenderBounds.Height), new Point(start, RenderBounds.Height));
                dc.DrawLine(borderPen, new Point(preloadFade, RenderBounds.Height + 7), new Point(preloadFade, RenderBounds.Height - 7));

                dc.DrawLine(borderPen, new Point(preloadDelayOut, RenderBounds.Height + 7), new Point(preloadDelayOut, RenderBounds.Height - 7));
            }


            if (PlaybackModel.ViewMode != TimelineTrackViewMode.Collapsed)
            {
                // An icon takes precedence over the legend. It is scaled to the full bounds height
                // and centred over the shape; for example, a height of 30 with a 60 by 40 icon
                // gives 45 by 30.
                if (PlaybackModel.IconId > 0 && PlaybackModel.IconSource != null)
                {
                    double scale = RenderBounds.Height / PlaybackModel.IconSource.Height;

                    Size iconSize = new Size(PlaybackModel.IconSource.Width * scale, PlaybackModel.IconSource.Height * scale);

                    Rect iconRect = new Rect(playbackGeometry.Bounds.Left + (playbackGeometry.Bounds.Width - iconSize.Width) / 2, 0, iconSize.Width, iconSize.Height);
                    dc.DrawImage(PlaybackModel.IconSource, iconRect);
                }
                else if (!string.IsNullOrEmpty(PlaybackModel.Legend))
                {
                    var text = new FormattedText(
                        PlaybackModel.Legend,
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Tahoma"),
                        12.0,
                        foregroundBrush,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip
                        );
                    text.Trimming = TextTrimming.None;
                    text.TextAlignment = TextAlignment.Center;

                    // With centre alignment the x is the shape's horizontal centre, and the y
                    // places the middle of the text at the middle of the shape's vertical extent.
                    dc.DrawText(text, new Point(playbackGeometry.Bounds.Left + playbackGeometry.Bounds.Width / 2, RenderBounds.Height - (playbackGeometry.Bounds.Height + text.Height) / 2));
                }
            }


            const double dotRadius = 4;

            // Only the main drawing receives a pen here, and the outline appears only for a
            // selected trigger that is not highlighted; the wheel view decides which attributes
            // get marked.
            if (attributeHighlightPen != null && PlaybackModel.IsSelected && !PlaybackModel.IsHighlighted)
            {

                // Draw back to the start
                switch (PlaybackModel.WheelView)
                {

                    #region Time

                    // Marks the start-to-end span on the baseline, with dots at both ends.
                    case TimelineWheelViews.StartLengthEnd:
                        var startpoint = new Point(start, RenderBounds.Height);
                        var endpoint = new Point(end, RenderBounds.Height);

                        dc.DrawLine(attributeHighlightPen, startpoint, endpoint);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, startpoint, dotRadius, dotRadius);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, endpoint, dotRadius, dotRadius);
                        break;
                    #endregion Time

                    #region Delay And Fade
                    // Marks the two ramps, delay to fade-in and fade-out to end, with dots at the
                    // plateau corners.
                    case TimelineWheelViews.FadeInFadeOutLevel:
                        var delayPoint = new Point(delayIn, RenderBounds.Height);
                        var fadeInPoint = new Point(fadeIn, level);
                        var fadeOutPoint = new Point(fadeOut, level);
                        var endPoint = new Point(end, RenderBounds.Height);

                        dc.DrawLine(attributeHighlightPen, delayPoint, fadeInPoint);
                        dc.DrawLine(attributeHighlightPen, fadeOutPoint, endPoint);

                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, fadeInPoint, dotRadius, dotRadius);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, fadeOutPoint, dotRadius, dotRadius);
                        break;
                    #endregion Delay And Fade

                    #region Delay And Fade Times

                    // Outlines the whole profile and closes it along the baseline back to start,
                    // with dots at start, end and both plateau corners.
                    case TimelineWheelViews.RepeatsOffset:
                        var startPos = new Point(start, RenderBounds.Height);
                        var delayPos = new Point(delayIn, RenderBounds.Height);
                        var fadeInPos = new Point(fadeIn, level);
                        var fadeOutPos = new Point(fadeOut, level);
                        var endPos = new Point(end, RenderBounds.Height);

                        //Outline transition with dots
                        dc.DrawLine(attributeHighlightPen, delayPos, fadeInPos);
                        dc.DrawLine(attributeHighlightPen, fadeInPos, fadeOutPos);
                        dc.DrawLine(attributeHighlightPen, fadeOutPos, endPos);
                        dc.DrawLine(attributeHighlightPen, endPos, startPos);

                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, startPos, dotRadius, dotRadius);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, endPos, dotRadius, dotRadius);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, fadeInPos, dotRadius, dotRadius);
                        dc.DrawEllipse(backgroundBrush, attributeHighlightPen, fadeOutPos, dotRadius, dotRadius);

                        break;
                        #endregion
                }
            }
        }

        /// <summary>
        /// When fade-in lies after fade-out, the plateau collapses to a peak where the rising ramp
        /// is evaluated at fadeOut. For example, height 40, level 10, delayIn 0, fadeIn 20 and
        /// fadeOut 10 give a slope of -1.5 and a peak at (10,25), so the path runs start,40 to 0,40
        /// to 10,25 to end,40 and closes.
        /// </summary>
        private Geometry CreatePlaybackGeometry(double start, double delayIn, double fadeIn, double fadeOut, double end, double level)
        {
            if (fadeIn - fadeOut > 0.001)
            {
                double fadeOutLevel = ((level - RenderBounds.Height) / (fadeIn - delayIn) * fadeOut) + (RenderBounds.Height - ((level - RenderBounds.Height) / (fadeIn - delayIn)) * delayIn);

                // Path strings are formatted with the invariant culture so decimal separators stay
                // dots whatever the user's locale, as Geometry.Parse expects.
                return Geometry.Parse(String.Format(System.Globalization.CultureInfo.InvariantCulture, "M {0},{1} L {2},{1} {3},{4} {5},{1} z",
                    start, RenderBounds.Height, delayIn, fadeOut, fadeOutLevel, end));
            }
            else
            {
                return Geometry.Parse(String.Format(System.Globalization.CultureInfo.InvariantCulture, "M {0},{1} L {2},{1} {3},{4} {5},{4} {6},{1} z",
                    start, RenderBounds.Height, delayIn, fadeIn, level, fadeOut, end));
            }
        }

        /// <summary>
        /// Model is cast on each access, so a non-null model of another type makes every access
        /// throw InvalidCastException.
        /// </summary>
        private TimelinePlaybackTriggerGroupViewModel PlaybackModel
        {
            get { return (TimelinePlaybackTriggerGroupViewModel)Model; }
        }

        /// <summary>
        /// A non-transparent halo colour overrides the default border with a new solid brush, which
        /// is created on each call.
        /// </summary>
        protected override Brush GetBorderBrush()
        {
            // Check for any halo's
            if (PlaybackModel.Halo.A != 0)
            {
                return new SolidColorBrush(PlaybackModel.Halo);
            }
            else
            {
                return DefaultBorderBrush;
            }
        }

        protected override Brush GetForegroundBrush()
        {
            if (PlaybackModel.IsSelected || PlaybackModel.IsActive)
            {
                return DarkForegroundBrush;
            }
            else
            {
                return ForegroundBrush;
            }
        }

        protected override Brush BackgroundBrush { get { return PlaybackTriggerBackgroundBrush; } }

        protected override Brush SelectedBrush { get { return PlaybackTriggerSelectedBackgroundBrush; } }

        protected override Brush ActiveBrush { get { return PlaybackTriggerActiveBackgroundBrush; } }
    }
}
