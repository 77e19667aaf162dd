/*
 * Draws one timeline key frame. It fills the frame's bounds with a brush chosen by its state,
 * then, if there is an edge pen, draws the left edge as two segments around a 20×20 rounded box
 * centred on that edge at mid-height, with the frame index inside the box. Non-inverted frames
 * draw the edge marker under the supplied flip transform.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    internal static class ITimelineKeyFrameVisualExtensions
    {
        internal static void DrawBackgroundAndEdge(this ITimelineKeyFrameVisual visual, DrawingContext context, ScaleTransform flipTransform, double pixelsPerDip)
        {
            Brush backgroundBrush = visual.NormalBackgroundBrush;

            // Selected takes precedence over Inverted when choosing the fill.
            if (visual.Selected)
            {
                backgroundBrush = visual.SelectedBackgroundBrush;
            }
            else if(visual.Inverted)
            {
                backgroundBrush = visual.InvertedBackgroundBrush;
            }

            context.DrawRectangle(backgroundBrush, null, visual.RenderBounds);

            Pen edgePen = visual.Selected ? visual.SelectedEdgePen : visual.NormalEdgePen;

            if (edgePen != null)
            {
                // The Pop further down is guarded by the same condition, so pushes and pops stay
                // paired.
                if (!visual.Inverted)
                {
                   context.PushTransform(flipTransform);
                }

                double midY = visual.RenderBounds.Top + visual.RenderBounds.Height / 2;

                // The two segments leave a 20-unit gap for the box. Example: top 0 and height 100
                // give midY 50, with lines from 100 to 60 and from 0 to 40, and the box spanning
                // 40 to 60.
                context.DrawLine(edgePen, visual.RenderBounds.BottomLeft, new Point(visual.RenderBounds.Left, midY + 10) );
                context.DrawLine(edgePen, visual.RenderBounds.TopLeft, new Point(visual.RenderBounds.Left, midY - 10) );

                context.DrawRoundedRectangle(visual.InvertedBackgroundBrush, edgePen, new Rect(visual.RenderBounds.Left - 10, midY - 10, 20, 20), 5, 5);

                FormattedText ft = new FormattedText(visual.FrameIndex.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Times"), 10, edgePen.Brush, pixelsPerDip);

                // Centres the text on the left edge. A start just left of zero, between -4 and 0,
                // is moved to 1: Left 0 with text width 6 gives -3, which is then drawn at 1.
                double x = visual.RenderBounds.Left - ft.Width / 2;

                if (x > -4 && x < 0)
                {
                    x = 1;
                }

                context.DrawText(ft, new Point(x, midY - ft.Height / 2));

                if (!visual.Inverted)
                {
                    context.Pop();
                }
            }
        }
    }
}
