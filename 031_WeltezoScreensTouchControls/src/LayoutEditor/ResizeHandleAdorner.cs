/*
 * Places a 10-unit resize thumb on each corner of the adorned element and passes each thumb's
 * drags to a LayoutEditorGrid. Each thumb carries its corner in the attached Corner property, so
 * one pair of handlers serves all four. Grid must be assigned before any drag starts, and
 * ThumbStyle is taken from the constructor argument before the thumbs are built so they use it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
	class ResizeHandleAdorner : Adorner
	{
		/// <summary>
		/// Attached property that stores which corner a thumb belongs to; it defaults to TopLeft.
		/// </summary>
		public static readonly DependencyProperty CornerProperty = DependencyProperty.RegisterAttached("Corner", typeof(Corners), typeof(ResizeHandleAdorner), new UIPropertyMetadata(Corners.TopLeft));

		public ResizeHandleAdorner(UIElement adornedElement, Style thumbStyle) : base(adornedElement)
		{
			visualChildren = new VisualCollection(this);

			ThumbStyle = thumbStyle;
			BuildAdornerCorner(ref topLeft, Cursors.SizeNWSE, Corners.TopLeft);
			BuildAdornerCorner(ref topRight, Cursors.SizeNESW, Corners.TopRight);
			BuildAdornerCorner(ref bottomLeft, Cursors.SizeNESW, Corners.BottomLeft);
			BuildAdornerCorner(ref bottomRight, Cursors.SizeNWSE, Corners.BottomRight);

			// Every child of the collection is one of the four thumbs, so the cast holds.
			foreach (Thumb thumb in visualChildren)
			{
				thumb.DragDelta += new DragDeltaEventHandler(HandleDragDelta);
				thumb.DragCompleted += new DragCompletedEventHandler(HandleDragCompleted);
			}
		}

		public static Corners GetCorner(DependencyObject obj)
		{
			return (Corners)obj.GetValue(CornerProperty);
		}

		public static void SetCorner(DependencyObject obj, Corners value)
		{
			obj.SetValue(CornerProperty, value);
		}

		private Thumb topLeft, topRight, bottomLeft, bottomRight;
		private VisualCollection visualChildren;

		public LayoutEditorGrid Grid
		{
			get; set;
		}

		/// <summary>
		/// Passes the dragged thumb's corner and drag offsets to the grid, which does the resizing.
		/// </summary>
		private void HandleDragDelta(object sender, DragDeltaEventArgs args)
		{
			var element = AdornedElement as FrameworkElement;
			var thumb = sender as Thumb;


			if (element == null || thumb == null)
				return;

			Grid.HandleDragDelta(GetCorner(thumb), args);
		}

		private void HandleDragCompleted(object sender, DragCompletedEventArgs e)
		{
			var element = AdornedElement as FrameworkElement;
			var thumb = sender as Thumb;


			if (element == null || thumb == null)
				return;

			Grid.HandleDragComplete(GetCorner(thumb), e);
		}

		/// <summary>
		/// Centres a box of the adorner's desired size on each corner: with a 100 x 50 element and
		/// a 10 x 10 desired size, the top-right box starts at (95, -5).
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			var adornedElementWidth = this.AdornedElement.RenderSize.Width;
			var adornedElementHeight = this.AdornedElement.RenderSize.Height;
			var desiredWidth = this.DesiredSize.Width;
			var desiredHeight = this.DesiredSize.Height;

			topLeft.Arrange(new Rect(-desiredWidth / 2, -desiredHeight / 2, desiredWidth, desiredHeight));
			topRight.Arrange(new Rect(adornedElementWidth - desiredWidth / 2, -desiredHeight / 2, desiredWidth, desiredHeight));
			bottomLeft.Arrange(new Rect(-desiredWidth / 2, adornedElementHeight - desiredHeight / 2, desiredWidth, desiredHeight));
			bottomRight.Arrange(new Rect(adornedElementWidth - desiredWidth / 2, adornedElementHeight - desiredHeight / 2, desiredWidth, desiredHeight));

			return finalSize;
		}

		/// <summary>
		/// Leaves an existing thumb in place, so each corner gets at most one thumb.
		/// </summary>
		private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor, Corners corner)
		{
			if (cornerThumb != null)
				return;

			cornerThumb = new Thumb();
			cornerThumb.Height = cornerThumb.Width = 10;
			cornerThumb.Style = ThumbStyle;
			SetCorner(cornerThumb, corner);
			visualChildren.Add(cornerThumb);
		}

		public Style ThumbStyle
		{
			get; set;
		}

		/// <summary>
		/// Reporting the thumbs as visual children is what lets WPF lay them out and draw them.
		/// </summary>
		protected override int VisualChildrenCount
		{
			get { return visualChildren.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return visualChildren[index];
		}
	}
}
