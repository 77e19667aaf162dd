/*
 * Draws a wait-for-go trigger: a vertical line across the track, a circle of radius 12 at
 * mid-height, and a glyph centred in the circle. Repeats of the trigger are drawn after it at half
 * opacity with the default brushes. Model must be set before rendering, because the position and
 * repeat values come from it.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.Timeline.Visuals
{
    internal class TimelineWaitForGoTriggerVisual : TimelineTriggerVisual
    {
        /// <summary>
        /// The path's origin lies inside its outline, so translating it to the circle centre
        /// centres the glyph.
        /// </summary>
        public static Geometry WaitForGoGeometry = Geometry.Parse("M -3.31096,-0.87988 L -1.21074,1.19103 4.03025,-3.34619 L 5.86932,-1.39612 L 1.21278,3.1041 L -1.02036,3.1041 L -5.76972,-1.65526 L -3.31096,-0.87988 Z ");

        protected override void RenderTrigger(Brush backgroundBrush, Brush foregroundBrush, Brush borderBrush, DrawingContext dc)
        {
            base.RenderTrigger(backgroundBrush, foregroundBrush, borderBrush, dc);

            var borderPen = new Pen(borderBrush, 2);

            // DragOffset moves the drawing while the trigger is being dragged.
            double pos = Model.Position + Model.DragOffset;

            DrawWaitForGo(backgroundBrush, foregroundBrush, borderBrush, borderPen, dc, pos);

            if (Model.Repeats > 0)
            {
                double offset = Model.RepeatOffset;

                dc.PushOpacity(0.5);
                // Each repeat is RepeatOffset further on. With position 100, drag offset 10, two
                // repeats and offset 50, the marks fall at 110, 160 and 210. The matching Pop
                // removes only this loop's opacity.
                for (int i = 0; i < Model.Repeats; i++)
                {
                    pos += offset;
                    DrawWaitForGo(DefaultBackgroundBrush, DefaultDarkForegroundBrush, DefaultBorderBrush, new Pen(DefaultBorderBrush, 2), dc, pos);
                }
                dc.Pop();
            }
        }

        private void DrawWaitForGo(Brush backgroundBrush, Brush foregroundBrush, Brush borderBrush, Pen borderPen, DrawingContext dc, double pos)
        {
            dc.DrawLine(borderPen, new Point(pos, 0), new Point(pos, RenderBounds.Height));

            Point posCenter = new Point(pos, RenderBounds.Height / 2);

            dc.DrawEllipse(backgroundBrush, borderPen, posCenter, 12, 12);

            // The translation is popped after the glyph, so later drawing is not shifted.
            dc.PushTransform(new TranslateTransform(posCenter.X, posCenter.Y));
            dc.DrawGeometry(foregroundBrush, null, WaitForGoGeometry);
            dc.Pop();
        }
    }
}
