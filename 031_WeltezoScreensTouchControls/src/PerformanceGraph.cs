/*
 * Draws a performance chart of three series (min, mean and max) over a fixed 0 to 150 axis, on top
 * of a gridline background and a benchmark line at 25. The constructor creates each layer and adds
 * it to the visual collection, whose order sets drawing order, and to GraphAreaVisuals, which
 * ArrangeOverride walks to give every layer the full arranged area and re-render it. Each values
 * property copies its new sequence into its own graph and redraws only that graph.
 */
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using Weltezo.Screens.Touch.Controls.GraphView;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls
{
    public class PerformanceGraph : System.Windows.Controls.Control
    {
        /// <summary>
        /// Children in drawing order: grid first, then benchmark, mean, min and max, so later
        /// series paint over earlier ones.
        /// </summary>
        private VisualCollection visuals;
        protected GraphVisual MinGraph { get; set; }
        protected GraphVisual MeanGraph { get; set; }
        protected GraphVisual MaxGraph { get; set; }
        protected BenchmarkVisual Benchmark { get; set; }
        protected GridlinesVisual Grid { get; set; }
        /// <summary>
        /// Layers that share the arranged area; ArrangeOverride sets their Bounds and re-renders
        /// them.
        /// </summary>
        private List<GraphVisualBase> GraphAreaVisuals = new List<GraphVisualBase>();

        /// <summary>
        /// Axis range and point count are copied into each layer when it is created, so changing
        /// these fields later does not reach existing layers.
        /// </summary>
        private double graphMin = 0.0;
        private double graphMax = 150.0;
        private int numberOfPoints = 50;

        public PerformanceGraph()
        {
            double graphThickness = 2;
            this.visuals = new VisualCollection(this);

            var gridLineBrush = new SolidColorBrush(Color.FromArgb(255, 75, 75, 75));
            // Added first so that the background and gridlines sit under every other layer.
            this.Grid = this.AddGridlines(new Pen(Brushes.White, 1), new SolidColorBrush(Color.FromArgb(255, 33, 33, 33)), gridLineBrush);

            // Benchmark line at value 25 on the 0 to 150 axis, with no fill.
            this.Benchmark = this.AddBenchmark(new Pen(new SolidColorBrush(Color.FromArgb(200, 202, 146, 62)), graphThickness), null, 25);

            var c = new SolidColorBrush(Color.FromArgb(128, 50, 90, 250));
            // Frozen here because AddGraph does not freeze its pens; min and max share this one
            // brush.
            c.Freeze();
            // The mean line is one unit thicker than min and max.
            this.MeanGraph = this.AddGraph(new Pen(Brushes.Green, graphThickness+1));
            this.MinGraph = this.AddGraph(new Pen(c, graphThickness));
            this.MaxGraph = this.AddGraph(new Pen(c, graphThickness));

            this.MeanGraph.FillBrush = new SolidColorBrush(Color.FromArgb(50, 0, 200, 0));

            this.ClipToBounds = true;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.visuals.Count;
            }
        }

        /// <summary>
        /// Graph pens are used as given; only the benchmark and gridline helpers freeze theirs.
        /// </summary>
        private GraphVisual AddGraph(Pen pen)
        {
            var visual = new GraphVisual()
            {
                Pen = pen,
                AxisMin = this.graphMin,
                AxisMax = this.graphMax,
                NumberOfValues = this.numberOfPoints
            };
            this.visuals.Add(visual);
            this.GraphAreaVisuals.Add(visual);
            return visual;
        }

        private BenchmarkVisual AddBenchmark(Pen pen, Brush fill, double value)
        {
            // Freezing makes the pen and brush read-only, so WPF can skip change tracking and
            // share them across threads.
            if (pen != null && pen.CanFreeze)
            {
                pen.Freeze();
            }
            if (fill != null && fill.CanFreeze)
            {
                fill.Freeze();
            }

            var visual = new BenchmarkVisual()
            {
                Pen = pen,
                FillBrush = fill,
                AxisMin = this.graphMin,
                AxisMax = this.graphMax,
                Value = value
            };
            this.visuals.Add(visual);
            this.GraphAreaVisuals.Add(visual);
            return visual;
        }

        private GridlinesVisual AddGridlines(Pen borderPen, Brush backgroundBrush, Brush gridlineBrush)
        {
            if (borderPen != null && borderPen.CanFreeze)
            {
                borderPen.Freeze();
            }
            if (gridlineBrush != null && gridlineBrush.CanFreeze)
            {
                gridlineBrush.Freeze();
            }
            if (backgroundBrush != null && backgroundBrush.CanFreeze)
            {
                backgroundBrush.Freeze();
            }

            // The gridline brush goes to FillBrush and the background brush to BackgroundBrush,
            // with major gridlines every 10 units.
            var visual = new GridlinesVisual()
            {
                Pen = borderPen,
                FillBrush = gridlineBrush,
                BackgroundBrush = backgroundBrush,
                AxisMin = this.graphMin,
                AxisMax = this.graphMax,
                MajorIncrements = 10
            };
            this.visuals.Add(visual);
            this.GraphAreaVisuals.Add(visual);
            return visual;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Takes all the space offered, so the chart stretches to fit.
            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Every layer gets the same rectangle at the control's origin, so series, grid and
            // benchmark line up.
            var area = new Rect(new Point(), arrangeBounds);
            foreach (var visual in this.GraphAreaVisuals)
            {
                visual.Bounds = area;
                visual.Render();
            }

            return arrangeBounds;
        }

        #region data values

        public static readonly DependencyProperty MeanValuesProperty = DependencyProperty.Register("MeanValues", typeof(IEnumerable<double>), typeof(PerformanceGraph), new FrameworkPropertyMetadata(null, OnMeanValuesChanged));
        public IEnumerable<double> MeanValues { get { return (IEnumerable<double>)GetValue(MeanValuesProperty); } set { SetValue(MeanValuesProperty, value); } }
        private static void OnMeanValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PerformanceGraph graph = (PerformanceGraph)d;
            IEnumerable<double> oldValue = (IEnumerable<double>)e.OldValue;
            IEnumerable<double> newValue = graph.MeanValues;
            graph.OnMeanValuesChanged(oldValue, newValue);
        }
        /// <summary>
        /// ToList takes a snapshot, so later changes inside the bound collection are not drawn
        /// until a new value is set.
        /// </summary>
        protected virtual void OnMeanValuesChanged(IEnumerable<double> oldMeanValues, IEnumerable<double> newMeanValues)
        {
            this.MeanGraph.Points = newMeanValues.ToList();
            this.MeanGraph.Render();
        }

        public static readonly DependencyProperty MinValuesProperty = DependencyProperty.Register("MinValues", typeof(IEnumerable<double>), typeof(PerformanceGraph), new FrameworkPropertyMetadata(null, OnMinValuesChanged));
        public IEnumerable<double> MinValues { get { return (IEnumerable<double>)GetValue(MinValuesProperty); } set { SetValue(MinValuesProperty, value); } }
        private static void OnMinValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PerformanceGraph graph = (PerformanceGraph)d;
            IEnumerable<double> oldValue = (IEnumerable<double>)e.OldValue;
            IEnumerable<double> newValue = graph.MinValues;
            graph.OnMinValuesChanged(oldValue, newValue);
        }
        /// <summary>
        /// Same as the mean handler, for the min series.
        /// </summary>
        protected virtual void OnMinValuesChanged(IEnumerable<double> oldMinValues, IEnumerable<double> newMinValues)
        {
            this.MinGraph.Points = newMinValues.ToList();
            this.MinGraph.Render();
        }

        
        public static readonly DependencyProperty MaxValuesProperty = DependencyProperty.Register("MaxValues", typeof(IEnumerable<double>), typeof(PerformanceGraph), new FrameworkPropertyMetadata(null, OnMaxValuesChanged));
        public IEnumerable<double> MaxValues { get { return (IEnumerable<double>)GetValue(MaxValuesProperty); } set { SetValue(MaxValuesProperty, value); } }
        private static void OnMaxValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PerformanceGraph graph = (PerformanceGraph)d;
            IEnumerable<double> oldValue = (IEnumerable<double>)e.OldValue;
            IEnumerable<double> newValue = graph.MaxValues;
            graph.OnMaxValuesChanged(oldValue, newValue);
        }
        /// <summary>
        /// Same again for the max series; each handler redraws only its own graph.
        /// </summary>
        protected virtual void OnMaxValuesChanged(IEnumerable<double> oldMaxValues, IEnumerable<double> newMaxValues)
        {
            this.MaxGraph.Points = newMaxValues.ToList();
            this.MaxGraph.Render();
        }

        #endregion
    }
}
