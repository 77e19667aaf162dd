/*
 * Draws the graph background with an outline, and repeating horizontal gridlines at each major
 * increment of the axis.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public class GridlinesVisual : GraphVisualBase
    {
        public double MajorIncrements {get;set;}
        public Brush BackgroundBrush { get; set; }
        public override void Render()
        {
            using (var dc = RenderOpen())
            {
                // Sets the tile height to one major increment in pixels: height 200, axis 0–100
                // and increment 20 give 5 tiles of 40 px. FillBrush must be set before Render,
                // because the tiled brush is only built in its setter.
                this.drawingBrush.Viewport = new Rect(0, 0, 10, this.Bounds.Height / ((this.AxisMax - this.AxisMin) / MajorIncrements));
                dc.DrawRectangle(this.BackgroundBrush, this.Pen, this.Bounds);
                dc.DrawRectangle(this.drawingBrush, null, this.Bounds);
            }
        }

        private DrawingBrush drawingBrush;

        public override Brush FillBrush
        {
            get
            {
                return base.FillBrush;
            }
            set
            {
                base.FillBrush = value;
                var drawingGroup = new DrawingGroup();
                // Each tile is a 1×1 viewbox with a bar 0.05 high at its top, so a 40 px tile gets
                // a 2 px line. The bar spans the full tile width, so the 10 px wide tiles join
                // into one continuous line.
                drawingGroup.Children.Add(new GeometryDrawing(value, null, Geometry.Parse("M0,0 L1,0 1,0.05, 0,0.05Z")));
                drawingGroup.Freeze();
                this.drawingBrush = new DrawingBrush(drawingGroup) { Viewbox = new Rect(0, 0, 1, 1), ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.Absolute, TileMode = TileMode.Tile };
            }
        }
    }
}
