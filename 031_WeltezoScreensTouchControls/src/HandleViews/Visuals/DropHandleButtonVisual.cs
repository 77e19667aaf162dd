/*
 * Renders a drop target: a transparent hit area, a rounded rectangle whose border pulses in
 * opacity, and a faded "+" in the middle. The pulsing brush and its pen are built on the first
 * render that gets past the size checks and are then reused, so later changes to the border brush
 * are not picked up.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class DropHandleButtonVisual : EmptyHandleButtonVisual
    {
        public static Brush DashedBorderBrush;
        private Pen borderPen;
        private Brush PulsingBorderBrush;
        protected override Brush BorderBrush
        {
            get { return DashedBorderBrush; }
        }

        protected override void RenderCore(Brush backgroundBrush, Brush foregroundBrush, DrawingContext dc)
        {
            // Nothing to draw before layout has given real bounds.
            if (RenderBounds == Rect.Empty)
                return;

            // A transparent fill, unlike a null brush, makes the whole bounds hit-testable in WPF.
            dc.DrawRectangle(Brushes.Transparent, null, RenderBounds);

            // Insets 2 on every side, e.g. 100×40 becomes 96×36. Negative inflation past the size
            // yields Rect.Empty, hence the check below.
            var drawing = Rect.Inflate(RenderBounds, -2, -2);

            if (drawing == Rect.Empty)
                return;

            // build a new brush if required.
            CheckEnabled(dc);

            if (PulsingBorderBrush == null)
            {
                // The animation runs on a clone so the shared static DashedBorderBrush is never
                // animated.
                PulsingBorderBrush = BorderBrush.Clone();
                // Opacity goes 0.1 → 1 → 0.1 over one second and repeats forever.
                DoubleAnimationUsingKeyFrames a = new DoubleAnimationUsingKeyFrames();
                a.RepeatBehavior = RepeatBehavior.Forever;
                a.KeyFrames = new DoubleKeyFrameCollection();
                a.KeyFrames.Add(new LinearDoubleKeyFrame(0.1, KeyTime.FromPercent(0.0)));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0.5)));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(0.1, KeyTime.FromPercent(1)));
                a.Duration = new Duration(TimeSpan.FromSeconds(1));
                PulsingBorderBrush.BeginAnimation(Brush.OpacityProperty, a);
            }

            if (borderPen == null)
                borderPen = new Pen(PulsingBorderBrush, 2);

            dc.DrawRoundedRectangle(backgroundBrush, borderPen, drawing, 5, 5);

            // Insets a further 2 horizontally only, keeping contents off the border.
            drawing = Rect.Inflate(drawing, -2, 0);

            // Contents are skipped when the remaining area is 5 or less in either direction.
            if (drawing.Width <= 5 || drawing.Height <= 5)
                return;

            RenderContents(foregroundBrush, dc, drawing);
        }

        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Draws the "+" at 70% opacity. The following Pop restores full opacity.
            dc.PushOpacity(0.7);

            var formatText = FormatText("+", foregroundBrush, bounds.Size, TextAlignment.Center, 24);

            DrawText(dc, formatText, bounds, VerticalAlignment.Center);

            dc.Pop();
        }
    }
}
