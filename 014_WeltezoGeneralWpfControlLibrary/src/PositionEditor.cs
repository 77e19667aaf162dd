/*
 * Keeps one point as fractions of the control's width and height. Dragging the XY thumb shifts the
 * point by the drag distance divided by the current size. Each arrange scales the point back to
 * pixels, places the thumb over it, and stretches the background over the full size.
 */
using System.Linq;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary
{
    /// <summary>
    /// Edits a position (pan and tilt) as a point on a square area: the XY thumb drags it, kept
    /// from 0 to 1 across the control's width and height; Flatten puts it back in the centre.
    /// </summary>
    public class PositionEditor : PolygonEditorBase<PositionControlElement>
    {
        /// <summary>
        /// Stored as fractions rather than pixels, so the point keeps its relative place when the
        /// control is resized.
        /// </summary>
        private Point position = new Point(0.5, 0.5);

        public PositionEditor()
        {
            UpdateComponent(PositionControlElement.Background, NewDefaultBackground("Background"));
            SetThumb(NewDefaultThumb(), PositionControlElement.XY);
        }

        protected override PositionControlElement GetVisualChildFromIndex(int index)
        {
            // Visual child i is the element with the i-th smallest key in enum order.
            return elements.Keys.OrderBy(key => key).ElementAt(index);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            elements[PositionControlElement.Background].Arrange(new Rect(arrangeBounds));
            var point = new Point(position.X * arrangeBounds.Width, position.Y * arrangeBounds.Height);
            // Centres the thumb on the point. For a 200 x 100 control with position (0.25, 0.5)
            // and a ThumbSize of 10, the point is (50, 50) and the rect is (45, 45, 10, 10).
            handleLocations[PositionControlElement.XY] = new Rect(point.X - ThumbSize / 2, point.Y - ThumbSize / 2, ThumbSize, ThumbSize);
            elements[PositionControlElement.XY].Arrange(handleLocations[PositionControlElement.XY]);
            return arrangeBounds;
        }

        protected override void DeformQuad(PositionControlElement location, double HorizontalChange, double VerticalChange)
        {
            // Before the first layout ActualWidth and ActualHeight are 0, and dividing by them
            // would produce infinities.
            if (location == PositionControlElement.XY && ActualWidth > 0 && ActualHeight > 0)
            {
                // Converts the drag from pixels to a fraction: dragging 20 px across a 200 px wide
                // control adds 0.1 to X.
                position = new Point(Limit(position.X + HorizontalChange / ActualWidth), Limit(position.Y + VerticalChange / ActualHeight));
                // The point is a plain field, not a dependency property, so nothing else triggers
                // a new layout.
                InvalidateArrange();
            }
        }

        public override void Flatten(PositionControlElement handle)
        {
            if (handle == PositionControlElement.XY)
            {
                position = new Point(0.5, 0.5);
                InvalidateArrange();
            }
        }
    }
}
