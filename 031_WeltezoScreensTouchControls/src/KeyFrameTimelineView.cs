/*
 * Lays out keyframes as side-by-side blocks along a repeating one-unit cycle, scrolled by
 * PhaseOffset and sized so one cycle spans ViewSize.Width × Scale pixels, with a strip of phase
 * markers along the bottom 20 pixels. RenderItems sorts items by StartTime, finds the frame
 * covering the phase, then places frames left to right, wrapping from the last to the first, until
 * the view is filled. Existing child visuals are pooled and reused by type, and leftovers are
 * removed and disposed. Mouse handlers raise KeyFrameDrag while a keyframe is held, DragDelta when
 * the press missed every keyframe, and ElementSelected for a click that moved under 4 pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Screens.Touch.Controls.Timeline;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Titan.PixelMapper.WpfRenderer;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// A timeline representing positions of keyframe shapes.
    /// </summary>
	internal class KeyFrameTimelineView : TimelineView
	{
		/// <summary>
        /// Handles that a key frame has been dragged.
        /// </summary>
		public delegate void KeyFrameDragEventHandler(object sender, KeyFrameDragEventArgs e);


		/// <summary>
		/// Scale defaults to 1, so one full cycle fills the view width; PhaseOffset also defaults
		/// to 1, which resolves to phase 0 but flips the starting shade in RenderItems.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(1d, OnScaleChanged));
		public static readonly DependencyProperty PhaseOffsetProperty = DependencyProperty.Register("PhaseOffset", typeof(double), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(1d, OnPhaseOffsetChanged));

        /// <summary>
        /// The default pens and brushes are shared by every view that does not set its own; they
        /// are copied onto each keyframe visual on every layout pass.
        /// </summary>
        public static readonly DependencyProperty NormalEdgePenProperty = DependencyProperty.Register("NormalEdgePen", typeof(Pen), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(new Pen(Brushes.Gray, 1.0), OnNormalEdgePenChanged));
		public static readonly DependencyProperty SelectedEdgePenProperty = DependencyProperty.Register("SelectedEdgePen", typeof(Pen), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(new Pen(Brushes.Aqua, 1.0), OnSelectedEdgePenChanged));

		public static readonly DependencyProperty NormalBackgroundBrushProperty = DependencyProperty.Register("NormalBackgroundBrush", typeof(Brush), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(Brushes.Transparent, OnNormalBackgroundBrushChanged));
        public static readonly DependencyProperty InvertedBackgroundBrushProperty = DependencyProperty.Register("InvertedBackgroundBrush", typeof(Brush), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(Brushes.Transparent, OnInvertedBackgroundBrushChanged));
        public static readonly DependencyProperty SelectedBackgroundBrushProperty = DependencyProperty.Register("SelectedBackgroundBrush", typeof(Brush), typeof(KeyFrameTimelineView), new FrameworkPropertyMetadata(Brushes.Transparent, OnSelectedBackgroundBrushChanged));
		/// <summary>
		/// Drag state is set on left button down, read on move and up, and cleared on up.
		/// </summary>
		private KeyFrameInfo capturedItem;
		private KeyFrameInfo adjacentItem;
		private Point capturePoint;
        private Point originalCapturePoint;
		/// <summary>
		/// Inversion of the grabbed visual at press time; vertical drag deltas are negated when it
		/// is set.
		/// </summary>
		private bool capturedVisualInvert;
		private bool rightHalfGrab;

        /// <summary>
        /// Identifies the KeyFrameDrag routed event.
        /// </summary>
        public static readonly RoutedEvent KeyFrameDragEvent = EventManager.RegisterRoutedEvent(
			"KeyFrameDrag", RoutingStrategy.Bubble, typeof(KeyFrameDragEventHandler), typeof(KeyFrameTimelineView));

        /// <summary>
        /// Initialises a new instance of the <see cref="KeyFrameTimelineView"/> class.
        /// </summary>
        public KeyFrameTimelineView()
		{
			
		}

		/// <summary>
		/// True between a left press and its release even when no keyframe was hit, so moves in
		/// that window raise DragDelta.
		/// </summary>
		private bool captured;


		/// <summary>
		/// The visual multiplier is how many pixels wide is each keyframe.
		/// </summary>
		public double Scale
		{
			get { return (double) GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}

		private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The new value is read back from the property rather than e.NewValue; both hold the
			// same value inside the callback.
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			double oldScale = (double)e.OldValue;
			double newScale = control.Scale;
			control.OnScaleChanged(oldScale, newScale);
		}

		/// <summary>
		/// Handles content changes to the Scale.
		/// </summary>
		protected virtual void OnScaleChanged(double oldScale, double newScale)
		{
			Render();
		}

		/// <summary>
        /// The phase offset is the amount shifted in phase.
        /// </summary>
		public double PhaseOffset
		{
			get { return (double) GetValue(PhaseOffsetProperty); }
			set { SetValue(PhaseOffsetProperty, value); }
		}

		private static void OnPhaseOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			double oldPhaseOffset = (double)e.OldValue;
			double newPhaseOffset = control.PhaseOffset;
			control.OnPhaseOffsetChanged(oldPhaseOffset, newPhaseOffset);
		}

		/// <summary>
        /// Handles content changes to the PhaseOffset.
        /// </summary>
		protected virtual void OnPhaseOffsetChanged(double oldPhaseOffset, double newPhaseOffset)
		{
			Render();
		}

		/// <summary>
        /// The pen, normal.
        /// </summary>
		public Pen NormalEdgePen
		{
			get { return (Pen) GetValue(NormalEdgePenProperty); }
			set { SetValue(NormalEdgePenProperty, value); }
		}

		private static void OnNormalEdgePenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			control.OnNormalEdgePenChanged((Pen)e.OldValue, control.NormalEdgePen);
		}

		/// <summary>
        /// Handles content changes to the NormalEdgePen.
        /// </summary>
		protected virtual void OnNormalEdgePenChanged(Pen oldPen, Pen newPen)
		{
			Render();
		}

		/// <summary>
        /// The pen, selected color.
        /// </summary>
		public Pen SelectedEdgePen
		{
			get { return (Pen) GetValue(SelectedEdgePenProperty); }
			set { SetValue(SelectedEdgePenProperty, value); }
		}

		private static void OnSelectedEdgePenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			control.OnSelectedEdgePenChanged((Pen)e.OldValue, control.SelectedEdgePen);
		}

		/// <summary>
        /// Handles content changes to the SelectedEdgePen.
        /// </summary>
		protected virtual void OnSelectedEdgePenChanged(Pen oldPen, Pen newPen)
		{
			Render();
		}

		/// <summary>
        /// The normal background brush.
        /// </summary>
		public Brush NormalBackgroundBrush
		{
			get { return (Brush) GetValue(NormalBackgroundBrushProperty); }
			set { SetValue(NormalBackgroundBrushProperty, value); }
		}

		private static void OnNormalBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			control.OnNormalBackgroundBrushChanged((Brush)e.OldValue, control.NormalBackgroundBrush);
		}

		/// <summary>
        /// Handles content changes to the NormalBackgroundBrush.
        /// </summary>
		protected virtual void OnNormalBackgroundBrushChanged(Brush oldBrush, Brush newBrush)
		{
			Render();
		}

		/// <summary>
        /// The inverted background brush.
        /// </summary>
		public Brush InvertedBackgroundBrush
		{
			get { return (Brush) GetValue(InvertedBackgroundBrushProperty); }
			set { SetValue(InvertedBackgroundBrushProperty, value); }
		}

		private static void OnInvertedBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			control.OnInvertedBackgroundBrushChanged((Brush)e.OldValue, control.InvertedBackgroundBrush);
		}

		/// <summary>
        /// Handles content changes to the InvertedBackgroundBrush.
        /// </summary>
		protected virtual void OnInvertedBackgroundBrushChanged(Brush oldBrush, Brush newBrush)
		{
			Render();
		}

		/// <summary>
        /// The selected background brush.
        /// </summary>
		public Brush SelectedBackgroundBrush
		{
			get { return (Brush) GetValue(SelectedBackgroundBrushProperty); }
			set { SetValue(SelectedBackgroundBrushProperty, value); }
		}

		private static void OnSelectedBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFrameTimelineView control = (KeyFrameTimelineView)d;
			control.OnSelectedBackgroundBrushChanged((Brush)e.OldValue, control.SelectedBackgroundBrush);
		}

		/// <summary>
        /// Handles content changes to the SelectedBackgroundBrush.
        /// </summary>
		protected virtual void OnSelectedBackgroundBrushChanged(Brush oldBrush, Brush newBrush)
		{
			Render();
		}

		/// <summary>
        /// Renders the timeline visuals.
        /// </summary>
		protected override void RenderItems()
		{
			//Hack to swap rendering to the UI thread
			if (!Dispatcher.CheckAccess())
			{
				// Re-enters on the dispatcher thread and returns; the layout then runs there
				// asynchronously.
				Dispatcher.BeginInvoke(new Action(()=> { RenderItems(); }));
				return;
			}

			//Assemble reusables
			LinkedList<ITimelineKeyFrameVisual> reusableVisuals = new LinkedList<ITimelineKeyFrameVisual>(VisualContainer.Children.OfType<ITimelineKeyFrameVisual>());
			LinkedList<Timeline.PhaseOffsetVisual> reusableOffsetVisuals = new LinkedList<Timeline.PhaseOffsetVisual>(VisualContainer.Children.OfType<Timeline.PhaseOffsetVisual>());

			// With no items or a zero-sized view nothing is placed, so every pooled visual is
			// disposed below.
			if (KeyFrameItems.Count() > 0)
			{
				if (ViewSize.Width > 0 && ViewSize.Height > 0)
				{
					List<KeyFrameInfo> orderedItems = KeyFrameItems.OrderBy(item => item.StartTime).ToList();

					//Assemble display factors
					double actualScale = ViewSize.Width * Scale;
					if (actualScale < 1)
						actualScale = 1;

					// Whole cycles are dropped, so 2.3 resolves to 0.3; the C# remainder keeps the
					// sign, so -0.25 stays -0.25.
					double resolvedPhase = PhaseOffset % 1;
					double startOffset = 0;

					// Example: starts 0.0, 0.25, 0.5 and phase 0.3 give frame 1; odd frame indexes
					// start as inverted so neighbouring blocks alternate shade.
					int frameIndex = FindStartFrame(orderedItems, resolvedPhase);
					bool invert = frameIndex % 2 == 1;

					double nextPosition = orderedItems[frameIndex].StartTime;

					// The phase lies inside the frame after its start, so the first block is
					// shifted left by the part already passed: start 0.25, phase 0.3 and 200
					// pixels per cycle give -10.
					if (resolvedPhase >= nextPosition)
					{
						double frameOffset = resolvedPhase - nextPosition;
						startOffset -= frameOffset * actualScale; //Start part way along
					}
					else
					{
						// The phase lies before the found frame's start, so that frame is the last
						// one, which began in the previous cycle: with starts 0.2 and 0.6, phase
						// 0.1 and 200 pixels, -(1 - 0.6 + 0.1) × 200 = -100. Shade toggles once
						// per block, so with an odd item count a frame's shade alternates between
						// cycles, and stepping back one cycle flips it.
						startOffset -= (1 - nextPosition + resolvedPhase) * actualScale;
						if (orderedItems.Count % 2 == 1)
							invert = !invert;
					}

					// Any offset of 1 or more flips the starting shade once, whatever the number
					// of whole cycles.
					if (PhaseOffset >= 1)
						invert = !invert;

					// The bottom 20 pixels are kept for the phase-marker strip; keyframe blocks
					// use the rest of the height.
					const double offsetHeight = 20;
					double renderHeight = ViewSize.Height - offsetHeight;
					// Places blocks left to right until the right edge is passed, going round the
					// sorted list as often as needed.
					while (startOffset < ViewSize.Width)
					{
						ITimelineKeyFrameVisual keyFrameVisual = CreateOrReuseVisual(orderedItems[frameIndex], reusableVisuals);

						double newPosition = GetNextFrameStart(orderedItems, frameIndex);

						double nextSize;
						// Span to the next start, wrapping across the cycle end: from 0.6 to 0.2
						// it is 1 + 0.2 - 0.6 = 0.6. A single item, or two equal start times, give
						// a full span of 1.
						if (newPosition > nextPosition)
						{
							nextSize = newPosition - nextPosition;
						}
						else
						{
							nextSize = 1 + newPosition - nextPosition;
						}

						double nextOffset = startOffset + (nextSize * actualScale);
						// Labels are one-based, and the shade alternates with each block placed.
						UpdateVisualProperties(keyFrameVisual, orderedItems[frameIndex], new Rect(new Point(startOffset, 0), new Point(nextOffset, renderHeight)), invert, frameIndex + 1);

						invert = !invert;
						startOffset = nextOffset;

						frameIndex = (frameIndex + 1) % orderedItems.Count;

						nextPosition = newPosition;
					}

					// Markers are one cycle wide and start at -phase × scale, so their edges fall
					// on cycle boundaries: phase 0.3 at 200 pixels starts them at -60.
					startOffset = 0 - (resolvedPhase * actualScale);

					while (startOffset < ViewSize.Width)
					{
						 CreateOrReuseVisual(reusableOffsetVisuals).RenderBounds = new Rect(new Point(startOffset, renderHeight), new Size(actualScale, offsetHeight));

						startOffset += actualScale;
					}
				}

			}

			// Leftover pooled visuals of both kinds are taken out of the container and disposed.
			IEnumerable<Visual> unusedVisuals = reusableVisuals.Cast<Visual>().Concat(reusableOffsetVisuals);
			foreach (Visual existingVisual in unusedVisuals)
			{
				DisposeVisual(existingVisual);
			}
		}

		/// <summary>
		/// Takes the first pooled visual whose type suits the frame's transition, or asks the
		/// selector for a new one. Either way the visual ends up in Children just before the first
		/// still-unused pooled visual, so visuals used this pass stay ahead of the leftovers in
		/// layout order; with an empty pool a new one is appended.
		/// </summary>
		private ITimelineKeyFrameVisual CreateOrReuseVisual(KeyFrameInfo keyFrameInfo, LinkedList<ITimelineKeyFrameVisual> reusePool)
		{
			ITimelineKeyFrameVisual visual = null;

			for (LinkedListNode<ITimelineKeyFrameVisual> reusableNode = reusePool.First; reusableNode != null; reusableNode = reusableNode.Next)
			{
				if (KeyFrameTimelineTransitionVisualSelector.IsVisualCorrectType(keyFrameInfo.Transition, reusableNode.Value))
				{
					visual = reusableNode.Value;
					if (reusableNode != reusePool.First)
					{
						//Transfer to the front of the list
						VisualContainer.Children.Remove((Visual)reusableNode.Value);
						// The index is taken after the removal, so it points at the pool head's
						// current position.
						VisualContainer.Children.Insert(VisualContainer.Children.IndexOf((Visual)reusePool.First.Value), (Visual)reusableNode.Value);
					}
					reusePool.Remove(reusableNode);
					break;
				}
			}

			if (visual == null)
			{
				visual = Selector.GetDrawingVisual(keyFrameInfo);

				if (reusePool.First == null)
				{
					VisualContainer.Children.Add((Visual)visual);
				}
				else
				{
					VisualContainer.Children.Insert(VisualContainer.Children.IndexOf((Visual)reusePool.First.Value), (Visual)visual);
				}
			}

			return visual;
		}

		/// <summary>
		/// Copies the view's current appearance onto the visual. The keyframe visuals' setters
		/// re-render on each changed value, so one call can render a visual several times;
		/// RenderItems ignores the returned value.
		/// </summary>
		private ITimelineKeyFrameVisual UpdateVisualProperties(ITimelineKeyFrameVisual visual, KeyFrameInfo keyFrameInfo, Rect renderBounds, bool invert, int frameIndex)
		{
			visual.RenderBounds = renderBounds;
			visual.Info = keyFrameInfo.Transition;
			visual.NormalEdgePen = NormalEdgePen;
			visual.SelectedEdgePen = SelectedEdgePen;
			visual.NormalBackgroundBrush = NormalBackgroundBrush;
			visual.InvertedBackgroundBrush = InvertedBackgroundBrush;
			visual.SelectedBackgroundBrush = SelectedBackgroundBrush;
			visual.Inverted = invert;
			visual.Selected = IsSelected(keyFrameInfo);
			visual.FrameIndex = frameIndex;

			return visual;
		}

		/// <summary>
		/// Phase markers are interchangeable, so the first pooled one is taken without a type check
		/// and the loop body runs at most once; new markers are appended to the end of Children.
		/// </summary>
		private PhaseOffsetVisual CreateOrReuseVisual(LinkedList<Timeline.PhaseOffsetVisual> reusePool)
		{
			for (LinkedListNode<PhaseOffsetVisual> reusableNode = reusePool.First; reusableNode != null; reusableNode = reusableNode.Next)
			{
				reusePool.Remove(reusableNode);
				return reusableNode.Value;
			}

			PhaseOffsetVisual visual = new PhaseOffsetVisual();
			VisualContainer.Children.Add(visual);
			return visual;
		}

		private double GetNextFrameStart(List<KeyFrameInfo> orderedItems, int index)
		{
			return GetNextFrameStart(orderedItems, index, out bool wrap);
		}

		/// <summary>
		/// Finds a frame whose timespan contains the position in the timeline looped.
		/// </summary>
		public static int FindStartFrame(List<KeyFrameInfo> orderedItems, double positionCursor)
		{
			// Walks backwards from frame 0, wrapping to the last, until a frame covers the
			// position. With two or more sorted items the last frame covers everything before the
			// first start or at and after its own start, so the search ends.
			int frameIndex = 0;
			while (!FrameContainsPosition(orderedItems, frameIndex, positionCursor))
			{
				frameIndex--;
				if (frameIndex < 0)
					frameIndex += orderedItems.Count;
			}

			return frameIndex;
		}

		/// <summary>
        /// Determines if a frame exists whose timespan contains the position in the timeline looped.
        /// </summary>
		public static bool FrameContainsPosition(List<KeyFrameInfo> orderedItems, int index, double positionCursor)
		{
			// Fewer than two items means one frame covers the whole cycle; an exact start match
			// also counts, and an empty list returns before any indexing.
			if (orderedItems.Count < 2 || orderedItems[index].StartTime == positionCursor)
				return true;

			double frameStart = orderedItems[index].StartTime;
			bool hitsStart = frameStart > positionCursor;

			double frameEnd = GetNextFrameStart(orderedItems, index, out bool wrap);
			bool hitsEnd = positionCursor >= frameEnd;

			// The last frame runs past the cycle end, so it covers positions at or after its start
			// or before the first start: with starts 0.2 and 0.6, frame 1 covers 0.1 and 0.7 but
			// not 0.4.
			if (wrap)
				return positionCursor >= frameStart || positionCursor < frameEnd;

			// Any other frame's span is half-open, including its start and excluding the next
			// frame's start.
			return !hitsStart && !hitsEnd;
		}

		private static double GetNextFrameStart(List<KeyFrameInfo> orderedItemStartTimes, int index, out bool wrap)
		{
			return GetNextFrame(orderedItemStartTimes, index, out wrap).StartTime;
		}

		/// <summary>
		/// An index past the last wraps to 0 and sets wrap; the incoming index must be within the
		/// list.
		/// </summary>
		private static KeyFrameInfo GetNextFrame(List<KeyFrameInfo> orderedItems, int index, out bool wrap)
		{
			wrap = false;
			index++;
			if (index >= orderedItems.Count)
			{
				index -= orderedItems.Count;
				wrap = true;
			}
			return orderedItems[index];
		}

		void DisposeVisual(Visual existingVisual)
		{
			VisualContainer.Children.Remove(existingVisual);

			if (existingVisual is IDisposable asDisposable)
			{
				asDisposable.Dispose();
			}
		}

		/// <summary>
		/// VisualSelector must implement IKeyFrameVisualSelector, otherwise this cast throws.
		/// </summary>
		private IKeyFrameVisualSelector Selector => (IKeyFrameVisualSelector)VisualSelector;

		/// <summary>
		/// Every item must be a KeyFrameInfo; enumeration throws on any other type.
		/// </summary>
		private IEnumerable<KeyFrameInfo> KeyFrameItems => Items.Cast<KeyFrameInfo>();

		/// <summary>
		/// Captures the timeline item from the keyframe nearest the cursor at mouse down.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			capturedItem = null;

			// capturePoint follows later moves, while originalCapturePoint stays at the press for
			// the click test on release.
			capturePoint = Mouse.GetPosition(this);
			originalCapturePoint = capturePoint;
			HitTestResult hit = VisualTreeHelper.HitTest(this, capturePoint);
			if (hit.VisualHit is ITimelineKeyFrameVisual keyFrameVisual)
			{
				capturedVisualInvert = keyFrameVisual.Inverted;

				List<KeyFrameInfo> orderedItems = KeyFrameItems.OrderBy(item => item.StartTime).ToList();
				// Matches the hit visual back to its item by reference to the transition object
				// assigned in UpdateVisualProperties.
				int index = orderedItems.FindIndex(kfInfo => ReferenceEquals(kfInfo.Transition, keyFrameVisual.Info));
				capturedItem = orderedItems[index];

				// The next frame in start order, wrapping from the last to the first.
				adjacentItem = GetNextFrame(orderedItems, index, out bool nextWrapped);

				// True when the press lands right of the block's midpoint: a block at 100 that is
				// 60 wide splits at 130.
				rightHalfGrab = capturePoint.X > keyFrameVisual.RenderBounds.Left + keyFrameVisual.RenderBounds.Width / 2;
			}
			else
			{
				capturedItem = null;
				adjacentItem = null;
			}

			// Capture is taken even on a miss so dragging empty space keeps raising DragDelta.
			Mouse.Capture(this);
			captured = true;
			e.Handled = true;
		}

		/// <summary>
		/// Fires KeyFrameDrag or DragDelta events as the mouse moves.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			Point newPoint = Mouse.GetPosition(this);
			// Deltas are measured from the previous move, not from the press, because capturePoint
			// is updated at the end.
			double verticalChange = (newPoint.Y - capturePoint.Y);
			double horizontalChange = (newPoint.X - capturePoint.X);

			// A held keyframe raises KeyFrameDrag, a press on empty space raises DragDelta, and no
			// press raises nothing.
			if (capturedItem != null)
			{
				//Temporary hack
				if (capturedVisualInvert)
					verticalChange *= -1;

				// Both deltas become fractions of the rendered size: 20 pixels right on a 400-wide
				// view is 0.05.
				verticalChange /= RenderSize.Height;

				RaiseEvent(new KeyFrameDragEventArgs(horizontalChange / RenderSize.Width, verticalChange, capturedItem)
				{
					RoutedEvent = KeyFrameDragEvent,
					Source = this,
					RightHalfGrab = rightHalfGrab,
					AdjacentItem = adjacentItem
				});
			}
			else if(captured)
				RaiseEvent(new DragDeltaEventArgs(horizontalChange / RenderSize.Width, verticalChange / RenderSize.Height) { Source = this });

			capturePoint = newPoint;
		}

		/// <summary>
        /// Releases the timeline item from the keyframe nearest the cursor at mouse up
        /// it also fires the ElementSelected event
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (capturedItem != null)
            {
                var newPoint = Mouse.GetPosition(this);
                // Total movement since the press, summed over both axes; under 4 pixels counts as
                // a click. Example: 2 across and 1 down gives 3, so ElementSelected is raised for
                // the held item.
                var newYChange = (newPoint.Y - originalCapturePoint.Y);

                //no drag means we can check if it is a single click to raise the ElementSelected event
                if ((Math.Abs(newPoint.X - originalCapturePoint.X) + Math.Abs(newYChange)) < 4)
                {
                    this.RaiseEvent(new PixelMapViewer.EffectElementSelectedEventArgs
                    {
                        RoutedEvent = PixelMapViewer.ElementSelectedEvent,
                        Source = this,
                        Item = capturedItem
                    });
                }
            }

            // Drag state is cleared and capture released on every release, whether or not a
            // keyframe was held.
            captured = false;
            capturedItem = null;
            adjacentItem = null;
            Mouse.Capture(null);

            base.OnMouseLeftButtonUp(e);
        }


        /// <summary>
        /// Event raised when a keyframe captured and dragged.
        /// </summary>
        public event KeyFrameDragEventHandler KeyFrameDrag
		{
			add { AddHandler(KeyFrameDragEvent, value); }
			remove { RemoveHandler(KeyFrameDragEvent, value); }
		}
	}

    /// <summary>
    /// Keyframe drag event arguments.
    /// </summary>
	public class KeyFrameDragEventArgs : DragDeltaEventArgs
	{

		/// <summary>
        /// Initialises a new instance of the <see cref="KeyFrameDragEventArgs"/> class.
        /// </summary>    
		public KeyFrameDragEventArgs(double horizontalChange, double verticalChange, KeyFrameInfo item)
			: base(horizontalChange, verticalChange)
		{
			Item = item;
			// RoutedEvent is preset, so the arguments can be raised without setting it again.
			RoutedEvent = KeyFrameTimelineView.KeyFrameDragEvent;
		}

		/// <summary>
        /// Gets or sets the <see cref="KeyFrameInfo"/> captured and changed.
        /// </summary>
		public KeyFrameInfo Item { get; set; }

        /// <summary>
        /// Gets or sets whether the drag occurred on the right half of the keyframe.
        /// </summary>
        public bool RightHalfGrab { get; set; }

		/// <summary>
        /// Gets or sets the <see cref="KeyFrameInfo"/> adjacent on the timeline to the one captured.
        /// </summary>
		public KeyFrameInfo AdjacentItem { get; set; }

		/// <summary>
        /// Invokes the handler
        /// </summary>
		protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
		{
			// Calls the typed delegate directly instead of the base class's late-bound invocation.
			KeyFrameTimelineView.KeyFrameDragEventHandler handler = (KeyFrameTimelineView.KeyFrameDragEventHandler)genericHandler;
			handler(genericTarget, this);
		}
	}
}
