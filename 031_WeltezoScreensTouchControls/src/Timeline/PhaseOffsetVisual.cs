/*
 * Draws an orange phase-offset marker that fills RenderBounds: a vertical line at the left edge, a
 * horizontal line through the middle, and a filled arrowhead at the right end. The drawing is
 * rebuilt only when RenderBounds changes to a different rectangle.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;

namespace Weltezo.Screens.Touch.Controls.Timeline
{
    class PhaseOffsetVisual : DrawingVisual
    {
        public Rect RenderBounds
        {
            get { return renderBounds; }
            set
            {
                if (renderBounds != value)
                {
                    renderBounds = value;
                    Render();
                }
            }
        }
        private Rect renderBounds;



        Pen pen = new Pen(Brushes.Orange, 1d);

        public void Render()
        {
            // An empty or negative-size rectangle skips drawing and leaves whatever was drawn
            // before.
            if (RenderBounds.Width <= 0) { return; }
            if (RenderBounds.Height <= 0) { return; }



            using (DrawingContext context = RenderOpen())
            {
                // A transparent fill over the whole rectangle makes the full area hit-testable,
                // not just the lines.
                context.DrawRectangle(Brushes.Transparent, null, RenderBounds);

                context.DrawLine(pen, RenderBounds.TopLeft, RenderBounds.BottomLeft);

                double midHeight = RenderBounds.Top + RenderBounds.Height / 2;
                double right = RenderBounds.Right;
                double height = 2;

                context.DrawLine(pen, new Point(RenderBounds.Left, midHeight), new Point(right, midHeight));


                StreamGeometry geometry = new StreamGeometry();

                using (StreamGeometryContext gcontext = geometry.Open())
                {

                    // The arrowhead is as wide as the bounds are tall and is inset 2 units at top
                    // and bottom; for bounds (0,0,50,20) its points are (30,2), (50,10) and
                    // (30,18).
                    double half = RenderBounds.Height;
                    double left = right - half;

                    gcontext.BeginFigure(new Point(left, RenderBounds.Top + height), true, true);
                    gcontext.LineTo(new Point(right, midHeight), false, false);
                    gcontext.LineTo(new Point(left, RenderBounds.Bottom - height), false, false);
                }

                context.DrawGeometry(Brushes.Orange, null, geometry);
            }
        }

    }
}
