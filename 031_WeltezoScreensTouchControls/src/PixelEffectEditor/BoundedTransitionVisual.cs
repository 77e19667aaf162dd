/*
 * Draws a transition curve as a stroked line: a flat run along the bottom of the bounds up to the
 * Info's Start fraction, then Bezier segments sampled from Info.GetFunctionValue across the
 * Start-to-End span, then a straight line to the top-right corner. RenderCore builds the figure
 * into a StreamGeometry through DrawTransition, which samples points with CalulateCurve using step
 * sizes kept in step by the Resolution setter. The visual re-renders whenever the assigned Info
 * raises PropertyChanged, and Dispose clears Info so that handler is removed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;


using Weltezo.General.WpfControlLibrary;
using System.Windows.Controls;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    partial class BoundedTransitionVisual : TransitionVisual
    {
        BoundedKeyFrameTransitionInfo info;

        /// <summary>
        /// gets or sets Info, the info object defining the curve and its transition
        /// </summary>
        public BoundedKeyFrameTransitionInfo Info 
        {
            get
            {
                return info;
            }
            set
            {
                if (info != value)
                {
                    if (info != null)
                        info.PropertyChanged -= new EventHandler<Weltezo.Menus.ActionParameterChangedEventArgs>(info_PropertyChanged);

                    info = value;

                    if (info != null)
                        info.PropertyChanged += new EventHandler<Weltezo.Menus.ActionParameterChangedEventArgs>(info_PropertyChanged);
                }
            }
        }


        public BoundedTransitionVisual()
        {
            // Goes through the setter so pointInterval and controlInterval are recomputed exactly
            // (0.1 and 0.0333...) rather than left at the rounded field initialisers.
            Resolution = 10;
        }

        void info_PropertyChanged(object sender, Weltezo.Menus.ActionParameterChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Draws the transition curve within the render bounds, clipped to those bounds
        /// </summary>
        /// <param name="context">The drawing context in which the ine is plotted</param>
        protected override void RenderCore(DrawingContext context)
        {

            if (RenderBounds.Width == 0 || RenderBounds.Height == 0 || Info == null)
            {
                return;
            }

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext ctx = geometry.Open()) 
            {
                // Rect is a struct, so Inflate below changes only this copy and RenderBounds stays
                // the clip rectangle.
                Rect compressedBounds = RenderBounds;

                if (VisualPen != null)
                {
                    // deflate the bounds so that the entire geoemtry can be represented within the clip
                    if (RenderBounds.Width > VisualPen.Thickness)
                    {
                        if (RenderBounds.Height > VisualPen.Thickness)
                        {
                            // The bounds change only when a pen exists, is thinner than both
                            // dimensions and ShrinkToPen is set; otherwise a stroke centred on the
                            // edges is partly cut off by the clip.
                            if (ShrinkToPen)
                            {
                                compressedBounds.Inflate(InflateLevels.Item1, InflateLevels.Item2);
                            }
                        }
                    }
                }

                DrawTransition(ctx, compressedBounds);
            }

            if (context != null && geometry != null)
            {
                if (VisualPen != null)
                {
                    context.PushClip(new RectangleGeometry(RenderBounds));
                    context.DrawGeometry(null, VisualPen, geometry);
                    context.Pop();
                }
            }
        }


        int resolution = 10;

        /// <summary>
        /// gets or sets Resolution, the number of points to plot
        /// </summary>
        public int Resolution 
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
                // Each Bezier segment spans pointInterval, with control points at its thirds; e.g.
                // Resolution 10 gives 0.1 and 0.0333. A Resolution of 0 makes pointInterval
                // infinite, so no Bezier segments are drawn.
                pointInterval =  1d / resolution;
                controlInterval = pointInterval / 3;
            }
        }

        double pointInterval = 0.1;
        double controlInterval = 0.033;

        /// <summary>
        /// Draws the transition, between start and end
        /// using the Resolution to work out the number of points to draw
        /// and the appropriate control points between them.
        /// </summary>
        /// <param name="ctx"></param>
        private void DrawTransition(StreamGeometryContext ctx, Rect compressedBounds)
        {
            ctx.BeginFigure(new Point(compressedBounds.BottomLeft.X, compressedBounds.BottomLeft.Y), false, false);

            Point startOfCurve = new Point((compressedBounds.Width * Info.Start) + compressedBounds.Left, compressedBounds.Bottom);

            ctx.LineTo(startOfCurve, true, true);

            double partialWidth = compressedBounds.Width * (Info.End - Info.Start);

            // Each pass adds a segment from the previous endpoint k - pointInterval to k, with
            // control points at k - 2*controlInterval and k - controlInterval.
            double k = pointInterval;

            while (k <= 1)
            {
                ctx.BezierTo(
                    CalulateCurve(startOfCurve, partialWidth, compressedBounds.Height, k - controlInterval * 2),
                    CalulateCurve(startOfCurve, partialWidth, compressedBounds.Height, k - controlInterval),
                    CalulateCurve(startOfCurve, partialWidth, compressedBounds.Height, k),
                    true,
                    true
                    );

                k += pointInterval;
            }

            ctx.LineTo(new Point(compressedBounds.TopRight.X, compressedBounds.TopRight.Y), true, true);
        }


        /// <summary>
        /// x advances across the Start-to-End span and y rises from the bottom by the function
        /// value times height, since WPF y grows downward; e.g. left 0, width 100, height 50, Start
        /// 0.2, End 0.8 give startOfCurve (20, 50) and width 60, so pos 0.5 with value 0.5 yields
        /// (50, 25).
        /// </summary>
        protected virtual Point CalulateCurve(Point startOfCurve, double width, double height, double pos)
        {
            return new Point(startOfCurve.X + (width * pos), startOfCurve.Y - height * Info.GetFunctionValue(pos));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Runs the setter, which detaches the PropertyChanged handler from the last assigned
            // Info.
            Info = null;
        }
    }
}
