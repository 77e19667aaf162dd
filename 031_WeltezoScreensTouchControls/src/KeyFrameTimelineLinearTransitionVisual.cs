/*
 * Draws a linear-transition keyframe as one block on the timeline, with a background and edge
 * painted under the inherited transition drawing. The timeline view sets bounds, transition info,
 * pens, brushes, inversion, selection and a one-based frame number through
 * ITimelineKeyFrameVisual. Each setter returns early on an unchanged value and otherwise
 * re-renders at once, so setting several properties in a row can render several times. Inverted,
 * RenderBounds and Render are implemented explicitly and forward to the inherited members.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// A visual representation of the LinearTransition keyframe for display in a timeline.
    /// </summary>
	internal class KeyFrameTimelineLinearTransitionVisual : LinearTransitionVisual, ITimelineKeyFrameVisual
	{
		/// <summary>
		/// One-based label; the timeline view assigns the frame's zero-based position in start
		/// order plus one.
		/// </summary>
		private int frameIndex = 1;
		private bool selected;
        private Pen normalEdgePen;
		private Pen selectedEdgePen;
		private Brush normalBackgroundBrush;
		private Brush invertedBackgroundBrush;
		private Brush selectedBackgroundBrush;

        /// <summary>
        /// Initialises a new instance of the <see cref="KeyFrameTimelineLinearTransitionVisual"/> class.
        /// </summary>    
        public KeyFrameTimelineLinearTransitionVisual()
		{
		}

        /// <summary>
        /// Renders the drawing content of this visual.
        /// </summary>
        /// <param name="context">The drawing context in which to render this visual.</param>
        protected override void RenderCore(DrawingContext context)
        {
            // Background and edge are drawn first so the base drawing that follows paints over
            // them; the pixels-per-DIP value of this visual's current DPI is passed along.
            this.DrawBackgroundAndEdge(context, FlipTransform, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            base.RenderCore(context);
        }

        /// <inheritdoc />
        public double HalfPenThickness => VisualPen.Thickness / 2;

		/// <summary>
		/// Explicit implementations forward to the inherited members, so callers holding the
		/// interface read and write the base state directly.
		/// </summary>
		bool ITimelineKeyFrameVisual.Inverted
		{
			get => base.Inverted;
			set => base.Inverted = value;
		}
		Rect ITimelineVisual.RenderBounds
		{
			get => base.RenderBounds;
			set => base.RenderBounds = value;
		}

		void ITimelineVisual.Render()
		{
			base.Render();
		}

        /// <inheritdoc />
        public string TypeId { get; set; }

        /// <inheritdoc />
        public KeyFrameTransitionInfo Info { get; set; }

		/// <inheritdoc />
		public bool Selected
		{
			get => selected;
			set
			{
				// An equal value returns early, so reassigning the same selection state does not
				// redraw.
				if (selected == value)
					return;

				selected = value;
				Render();
			}
		}

        /// <inheritdoc />
        public int FrameIndex
        {
            get => frameIndex;
            set
			{
				if (frameIndex == value)
					return;

				frameIndex = value;
				Render();
			}
		}

        /// <inheritdoc />
        public Pen NormalEdgePen
        {
            get => normalEdgePen;
            set
            {
                // Pens compare by reference here, so a different Pen instance with the same colour
                // and thickness still causes a render.
                if (normalEdgePen == value)
                    return;

                normalEdgePen = value;
                Render();
            }
        }

        /// <inheritdoc />
        public Pen SelectedEdgePen
        {
            get => selectedEdgePen;
            set
            {
                if (selectedEdgePen == value)
                    return;

                selectedEdgePen = value;
                Render();
            }
        }

        /// <inheritdoc />
        public Brush NormalBackgroundBrush
        {
            get => normalBackgroundBrush;
            set
            {
                // Brushes also compare by reference; handing in the same instance again is what
                // skips the render.
                if (normalBackgroundBrush == value)
                    return;

                normalBackgroundBrush = value;
                Render();
            }
        }

        /// <inheritdoc />
        public Brush InvertedBackgroundBrush
        {
            get => invertedBackgroundBrush;
            set
            {
                if (invertedBackgroundBrush == value)
                    return;

                invertedBackgroundBrush = value;
                Render();
            }
        }

        /// <inheritdoc />
        public Brush SelectedBackgroundBrush
        {
            get => selectedBackgroundBrush;
            set
            {
                if (selectedBackgroundBrush == value)
                    return;

                selectedBackgroundBrush = value;
                Render();
            }
        }
    }
}
