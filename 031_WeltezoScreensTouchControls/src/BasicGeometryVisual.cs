/*
 * Draws a geometry into a visual. Whenever any of the visual's dependency properties changes, it
 * redraws: the drawing is rebuilt from scratch, the geometry is stroked with a pen made from the
 * foreground brush and thickness, and the shape is filled with the Fill brush.
 */
using Weltezo.Titan.Controllers;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    internal class BasicGeometryVisual : DrawingVisual
    {
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(
            "Geometry",
            typeof(Geometry),
            typeof(BasicGeometryVisual),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ForegroundBrushProperty = DependencyProperty.Register(
            "ForegroundBrush",
            typeof(Brush),
            typeof(BasicGeometryVisual),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness",
            typeof(double),
            typeof(BasicGeometryVisual),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register(
            "BackgroundBrush",
            typeof(Brush),
            typeof(BasicGeometryVisual),
            new PropertyMetadata(null));


        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public Brush ForegroundBrush
        {
            get { return (Brush)GetValue(ForegroundBrushProperty); }
            set { SetValue(ForegroundBrushProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Fill is stored under BackgroundBrushProperty, which is registered as "BackgroundBrush",
        /// so Fill and that property are the same value.
        /// </summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        /// <summary>
        /// This runs for a change to any dependency property on this visual, so a change to the
        /// thickness alone also causes a full redraw.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // RenderOpen replaces all earlier content, so when the check below fails the visual
            // ends up empty rather than keeping the old drawing.
            using (var dc = RenderOpen())
            {
                if (ForegroundBrush != null && Geometry != null)
                {
                    // A null Fill draws the outline with no fill. Thickness defaults to 0.0, so
                    // the pen draws nothing visible until a thickness is set.
                    dc.DrawGeometry(Fill, new Pen(ForegroundBrush, Thickness), Geometry);
                }
            }
        }
    }
}
