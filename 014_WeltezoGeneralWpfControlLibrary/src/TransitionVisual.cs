/*
 * Abstract drawing visual that paints a transition graph into the rectangle given by RenderBounds.
 * Render draws optional limit lines first, then lets the subclass draw through RenderCore. By
 * default it draws under a vertical flip so that y grows upward, and Inverted turns the flip off.
 * Bounds, pens, ShowLimits and Inverted each redraw the visual when they change, and calls from
 * other threads are re-queued on the visual's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
    public abstract class TransitionVisual : DrawingVisual, IDisposable
    {
        public static readonly DependencyProperty VisualPenProperty = DependencyProperty.Register(
            "VisualPen", typeof(Pen), typeof(TransitionVisual), new PropertyMetadata(null, OnPenChanged));

        public static readonly DependencyProperty LimitPenProperty = DependencyProperty.Register(
            "LimitPen", typeof(Pen), typeof(TransitionVisual), new PropertyMetadata(null, OnPenChanged));

        protected TransitionVisual()
        {
            ShrinkToPen = true;
        }
        
        public void Render()
        {
            // RenderOpen needs the owning thread, so from any other thread the whole call is
            // posted asynchronously to the dispatcher.
            if (Dispatcher.CheckAccess())
            {
                using (var context = RenderOpen())
                {

                    // Drawn before the flip is pushed, so the limit lines are never mirrored.
                    RenderLimits(context);

                    if (!Inverted)
                    {
                        // The flip is about the horizontal centre line. With height 100 the centre
                        // is 50, so a point drawn at y = 10 lands at 2·50 − 10 = 90.
                        FlipTransform.CenterX = renderBounds.Width / 2;
                        FlipTransform.CenterY = renderBounds.Height / 2;

                        context.PushTransform(FlipTransform);
                    }

                    RenderCore(context);

                    if (!Inverted)
                    {
                        context.Pop();
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(Render));                
            }
        }

        protected abstract void RenderCore(DrawingContext context);

        private Rect renderBounds;
        /// <summary>
        /// The 0.5 centre is overwritten with the bounds' centre in Render before each use.
        /// </summary>
        private ScaleTransform flipTransform = new ScaleTransform(1, -1, 0.5, 0.5);

        public Rect RenderBounds
        {
            get { return renderBounds; }
            set { 
                if (renderBounds != value)
                {
                    renderBounds = value;
                    Render();
                }
            }
        }        

        public Size RenderSize
        {
            get { return RenderBounds.Size; }
            // Bounds always start at the origin (0,0); only the size comes from the caller.
            set { RenderBounds = new Rect(value); }
        }

        [System.ComponentModel.Bindable(true)]
        public Pen VisualPen
        {
            get { return (Pen)GetValue(VisualPenProperty); }
            set { SetValue(VisualPenProperty, value); }
        }

        /// <summary>
        /// Shared by both pens, so a change to either one redraws the visual.
        /// </summary>
        private static void OnPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viz = d as TransitionVisual;

            if (viz != null)
            {               
                viz.Render();
            }
        }

        [System.ComponentModel.Bindable(true)]
        public Pen LimitPen
        {
            get { return (Pen)GetValue(LimitPenProperty); }
            set { SetValue(LimitPenProperty, value); }
        }

        private bool showLimits;

        public bool ShowLimits
        {
            get { return showLimits; }
            set
            {
                if (showLimits != value)
                {
                    showLimits = value;
                    Render();
                }
            }
        }

        private bool inverted;

        public bool Inverted
        {
            get { return inverted; }
            set
            {
                if (inverted != value)
                {
                    inverted = value;
                    Render();
                }
            }
        }        

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook that subclasses override to release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        protected ScaleTransform FlipTransform
        {
            get { return flipTransform; }
        }

        /// <summary>
        /// Draws two horizontal lines across the full width, one at y = 0 and one at y = Height.
        /// Nothing is drawn when ShowLimits is false or LimitPen is null.
        /// </summary>
        protected virtual void RenderLimits(DrawingContext dc)
        {
            if (ShowLimits && LimitPen != null && dc != null)
            {                
                dc.DrawLine(LimitPen, new Point(0d, 0d), new Point(RenderBounds.Width, 0));
                dc.DrawLine(LimitPen, new Point(0d, RenderBounds.Height), new Point(RenderBounds.Width, RenderBounds.Height));
            }
        }

        protected bool ShrinkToPen { get; set; }

        protected virtual Tuple<double, double> InflateLevels
        {
            // A visual pen 3 units thick yields (0, -3).
            get { return new Tuple<double, double>(0, -VisualPen.Thickness); }
        }        
    }
}
