/*
 * Draws a parametric linear key-frame transition on a timeline and holds the selection, frame
 * index, pen and brush state the timeline sets through ITimelineKeyFrameVisual. The transition's
 * KeyFrameTransitionInfo is wrapped in a ParametricLinearKeyFrameInfoAdapter that is stored in the
 * base visual's Parameters slot, so Info and Adaptor are two views of that one slot. Each state
 * setter calls Render only when its value changes. RenderCore paints the background and edge
 * before the base class draws its own content. Disposing releases the adapter before the base
 * disposal runs.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    internal class KeyFrameTimelineParametricLinearTransitionVisual : ParametricLinearTransitionVisual, ITimelineKeyFrameVisual
    {
        /// <summary>
        /// Selection and frame index are read only through the properties below; frameIndex starts
        /// at 1, not 0.
        /// </summary>
        private bool selected;
        private int frameIndex = 1;

        /// <summary>
        /// Pens and brushes supplied by the timeline; each setter compares references, so assigning
        /// the same instance does not redraw.
        /// </summary>
        private Pen normalEdgePen;
        private Pen selectedEdgePen;
        private Brush normalBackgroundBrush;
        private Brush invertedBackgroundBrush;
        private Brush selectedBackgroundBrush;

        /// <summary>
        /// The base is built with no parameters; setting Info straight afterwards creates the
        /// adapter and installs it as Parameters.
        /// </summary>
        public KeyFrameTimelineParametricLinearTransitionVisual(KeyFrameTransitionInfo info)
            : base(null)
        {
            Info = info;
        }

        protected override void RenderCore(DrawingContext context)
        {
            // Background and edge are drawn first so the base RenderCore output lies on top; the
            // flip transform and the DPI scale read for this visual are passed along with the
            // context.
            this.DrawBackgroundAndEdge(context, FlipTransform, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            base.RenderCore(context);
        }

        public double HalfPenThickness
        {
            // Example: a VisualPen 4 units thick gives 2, the distance a centred WPF stroke
            // reaches past its geometry on each side.
            get { return VisualPen.Thickness / 2; }
        }

        public string TypeId { get; set; }

        /// <summary>
        /// Info reads through the adapter, so it is null until an adapter exists. The setter reuses
        /// an existing adapter and only swaps its Info; because of the cast, any value that is not
        /// a ParametricLinearKeyFrameTransitionInfo throws InvalidCastException.
        /// </summary>
        public KeyFrameTransitionInfo Info
        {
            get
            {
                return Adaptor != null ? Adaptor.Info : null;
            }
            set
            {
                if (Adaptor == null)
                {
                    Adaptor = new ParametricLinearKeyFrameInfoAdapter((ParametricLinearKeyFrameTransitionInfo)value);
                }
                else
                {
                    Adaptor.Info = (ParametricLinearKeyFrameTransitionInfo)value;
                }
            }
        }

        /// <summary>
        /// Adaptor is the base Parameters slot cast to the adapter type. Setting it disposes the
        /// adapter held before and then stores the new value, so the visual owns its adapter;
        /// setting null releases the current one.
        /// </summary>
        public ParametricLinearKeyFrameInfoAdapter Adaptor
        {
            get
            {
                return (ParametricLinearKeyFrameInfoAdapter)Parameters;
            }
            set
            {
                if (Parameters is ParametricLinearKeyFrameInfoAdapter existingParameters)
                {
                    existingParameters.Dispose();
                }
                
                Parameters = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Goes through the Adaptor setter so the held adapter is disposed and Parameters
                // is cleared before the base disposal.
                Adaptor = null;    
            }

            base.Dispose(disposing);
        }

        #region ITimelineKeyFrameVisual support

        /// <summary>
        /// Redraws only when the selection actually flips.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }

            set
            {
                if (selected != value)
                {
                    selected = value;
                    Render();
                }
            }
        }

        public int FrameIndex
        {
            get
            {
                return frameIndex;
            }
            set
            {
                if (frameIndex != value)
                {
                    frameIndex = value;
                    Render();
                }
            }
        }

        public Pen NormalEdgePen
        {
            get
            {
                return normalEdgePen;
            }

            set
            {
                if (value != normalEdgePen)
                {
                    normalEdgePen = value;
                    Render();
                }
            }
        }

        public Pen SelectedEdgePen
        {
            get
            {
                return selectedEdgePen;
            }

            set
            {
                if (value != selectedEdgePen)
                {
                    selectedEdgePen = value;
                    Render();
                }
            }
        }

        public Brush NormalBackgroundBrush
        {
            get
            {
                return normalBackgroundBrush;
            }

            set
            {
                if (value != normalBackgroundBrush)
                {
                    normalBackgroundBrush = value;
                    Render();
                }
            }
        }

        public Brush InvertedBackgroundBrush
        {
            get
            {
                return invertedBackgroundBrush;
            }

            set
            {
                if (value != invertedBackgroundBrush)
                {
                    invertedBackgroundBrush = value;
                    Render();
                }
            }
        }

        public Brush SelectedBackgroundBrush
        {
            get
            {
                return selectedBackgroundBrush;
            }

            set
            {
                if (value != selectedBackgroundBrush)
                {
                    selectedBackgroundBrush = value;
                    Render();
                }
            }
        }

        /// <summary>
        /// The explicit interface members forward to the inherited Inverted, RenderBounds and
        /// Render, so the timeline works on the base visual's own state.
        /// </summary>
        bool ITimelineKeyFrameVisual.Inverted
        {
            get
            {
                return Inverted;
            }
            set
            {
                Inverted = value;
            }
        }

        Rect ITimelineVisual.RenderBounds
        {
            get
            {
                return RenderBounds;
            }
            set
            {
                RenderBounds = value;
            }
        }

        void ITimelineVisual.Render()
        {
            Render();
        }

        #endregion
    }
}
