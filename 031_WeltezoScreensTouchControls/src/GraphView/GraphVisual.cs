/*
 * Draws the latest NumberOfValues samples as a line, with the newest at the right edge and an
 * optional fill down to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public class GraphVisual : GraphVisualBase
    {
        public IEnumerable<double> Points { get; set; }
        public int NumberOfValues { get; set; }

        public override void Render()
        {
            using (var dc = RenderOpen())
            {
                var figureGeometry = new StreamGeometry();
                using (var c = figureGeometry.Open())
                {
                    if (this.Points != null && this.Points.Any())
                    {
                        var xPos = 1.0;
                        // Spreads samples evenly over the full width: with NumberOfValues 5 the
                        // step is 0.25, and samples land at x 1, 0.75, 0.5, 0.25 and 0.
                        var increment = 1.0 / (NumberOfValues - 1);
                        var count = 0;
                        Point p1 = new Point();
                        // Walks from the last sample backwards and stops after NumberOfValues
                        // samples, leaving older ones out.
                        foreach (var r in Points.Reverse<double>())
                        {
                            if (count == 0)
                            {
                                p1 = GetPoint(xPos, r);
                                c.BeginFigure(p1, FillBrush != null, FillBrush != null);
                            }
                            else
                            {
                                c.LineTo(GetPoint(xPos, r), true, true);
                            }
                            count ++;
                            xPos -= increment;

                            if (count >= NumberOfValues)
                            {
                                break;
                            }
                        }
                        
                        // After the loop, xPos is one step past the last sample drawn, so xPos +
                        // increment returns to that sample's x. The unstroked edges then drop to
                        // zero, run back to the right edge and close at the first point. With
                        // fewer samples than NumberOfValues, the shape ends short of the left
                        // edge.
                        c.LineTo(GetPoint(xPos+increment, 0), false, false);
                        c.LineTo(GetPoint(1, 0), false, false);
                        c.LineTo(p1, false, false);
                    }

                }
                
                // When there are no points, an empty geometry is drawn.
                dc.DrawGeometry(FillBrush, Pen, figureGeometry);
            }
        }
    }
}
