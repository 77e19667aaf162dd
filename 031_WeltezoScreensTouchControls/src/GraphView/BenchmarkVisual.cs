/*
 * Draws a horizontal benchmark line at Value across the whole plot, optionally filled down to
 * zero.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public class BenchmarkVisual : GraphVisualBase
    {
        public double Value { get; set; }

        public override void Render()
        {
            using (var dc = RenderOpen())
            {
                var figureGeometry = new StreamGeometry();
                using (var c = figureGeometry.Open())
                {

                    // Only the top edge, from right to left, is stroked. The edges down to zero
                    // and back are unstroked, so FillBrush fills the band between Value and 0
                    // without outlining it. The figure is filled and closed only when FillBrush is
                    // set.
                    Point start = this.GetPoint(1, this.Value);
                    c.BeginFigure(start, this.FillBrush != null, this.FillBrush != null);
                    c.LineTo(this.GetPoint(0, this.Value), true, true);
                    c.LineTo(this.GetPoint(0, 0), false, false);
                    c.LineTo(this.GetPoint(1, 0), false, false);
                    c.LineTo(start, false, false);
                }

                dc.DrawGeometry(FillBrush, Pen, figureGeometry);
            }
        }
    }
}
