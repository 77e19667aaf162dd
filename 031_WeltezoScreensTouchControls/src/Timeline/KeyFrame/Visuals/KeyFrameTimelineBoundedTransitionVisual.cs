/*
 * Adapts the bounded transition visual to the timeline key-frame interface: the interface's
 * Inverted, RenderBounds and Render members forward to the base class, and the Info setter narrows
 * the general transition info to the bounded kind. Selection, frame index, pens and brushes each
 * re-render the visual only when their value actually changes. RenderCore paints the background
 * and edge first and the base content on top.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls.Timeline.KeyFrame.Visuals
{
    class KeyFrameTimelineBoundedTransitionVisual : BoundedTransitionVisual, ITimelineKeyFrameVisual
    {
        /// <summary>
        /// Half the current VisualPen thickness; for example, a 3-unit pen gives 1.5.
        /// </summary>
        public double HalfPenThickness
        {
            get { return VisualPen.Thickness / 2; }
        }

        public string TypeId { get; set; }

        bool ITimelineKeyFrameVisual.Inverted
        {
            get { return base.Inverted; }
            set { base.Inverted = value; }
        }

        /// <summary>
        /// The setter casts, so assigning any non-null info that is not a
        /// BoundedKeyFrameTransitionInfo throws InvalidCastException.
        /// </summary>
        KeyFrameTransitionInfo ITimelineKeyFrameVisual.Info
        {
            get { return Info; }
            set { Info = (BoundedKeyFrameTransitionInfo)value; }
        }

        Rect ITimelineVisual.RenderBounds
        {
            get { return base.RenderBounds; }
            set { base.RenderBounds = value; }
        }

        void ITimelineVisual.Render()
        {
            base.Render();
        }


        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    Render();
                }
            }
        }
        private bool selected;

        public int FrameIndex
        {
            get { return frameIndex; }
            set { if (frameIndex != value) { frameIndex = value; Render(); } }
        }
        /// <summary>
        /// Starts at 1, not 0. Like the pen and brush properties below, setting an equal value
        /// skips the re-render.
        /// </summary>
        private int frameIndex = 1;


        public Pen NormalEdgePen { get { return normalEdgePen; } set { if (value != normalEdgePen) { normalEdgePen = value; Render(); } } }
        private Pen normalEdgePen;

        public Pen SelectedEdgePen { get { return selectedEdgePen; } set { if (value != selectedEdgePen) { selectedEdgePen = value; Render(); } } }
        private Pen selectedEdgePen;

        public Brush NormalBackgroundBrush { get { return normalBackgroundBrush; } set { if (value != normalBackgroundBrush) { normalBackgroundBrush = value; Render(); } } }
        private Brush normalBackgroundBrush;

        public Brush InvertedBackgroundBrush { get { return invertedBackgroundBrush; } set { if (value != invertedBackgroundBrush) { invertedBackgroundBrush = value; Render(); } } }
        private Brush invertedBackgroundBrush;


        public Brush SelectedBackgroundBrush { get { return selectedBackgroundBrush; } set { if (value != selectedBackgroundBrush) { selectedBackgroundBrush = value; Render(); } } }
        private Brush selectedBackgroundBrush;

        protected override void RenderCore(DrawingContext context)
        {
            // Background and edge are drawn first, using the flip transform and the current DPI
            // scale, so the base class's content is painted over them.
            this.DrawBackgroundAndEdge(context, FlipTransform, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            base.RenderCore(context);
        }
    }
}
