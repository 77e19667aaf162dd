/*
 * Shared base for the graph layers, holding their plot area, axis range, pen and fill.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public abstract class GraphVisualBase: DrawingVisual
    {
        public Rect Bounds { get; set; }
        public double AxisMin { get; set; }
        public double AxisMax { get; set; }
        public Pen Pen { get; set; }
        public virtual Brush FillBrush { get; set; }
        public abstract void Render();

        /// <summary>
        /// Maps a fraction of the width and a value on the axis to pixels, with higher values drawn
        /// higher. With Bounds (0,0,200,100), axis 0–50, xPos 0.5 and value 25, the point is (100,
        /// 50).
        /// </summary>
        protected Point GetPoint(double xPos, double point)
        {
            return new Point(this.Bounds.Left + this.Bounds.Width * xPos, this.Bounds.Bottom - this.Bounds.Height * ((point - this.AxisMin) / (this.AxisMax - this.AxisMin)));
        }
    }
}
