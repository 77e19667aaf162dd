/*
 * Stores each corner as fractions of the control's size, keyed by corner. A drag adds the thumb's
 * movement divided by the current size. Each arrange turns the fractions into pixels, writes them
 * into the polygon's points in Corners order, and centres each thumb on its corner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace Weltezo.General.WpfControlLibrary
{
    /// <summary>
    /// Edits a four-cornered shape (a keystone): a thumb on each corner drags that corner within
    /// the control. Corners are kept from 0 to 1 across the control's width and height; Flatten
    /// puts a corner back on the control's own corner.
    /// </summary>
    public class QuadEditor : PolygonEditorBase<QuadControlElement>
    {
        /// <summary>
        /// Goes clockwise around the shape. The index of each corner here is also its index in
        /// quad.Points, so reordering the array would change which point each corner drives.
        /// </summary>
        private static readonly QuadControlElement[] Corners =
            { QuadControlElement.TopLeft, QuadControlElement.TopRight, QuadControlElement.BottomRight, QuadControlElement.BottomLeft };

        /// <summary>
        /// The constructor fills an entry for every corner before any arrange. ArrangeOverride
        /// indexes this dictionary for all four corners, so a missing entry would throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<QuadControlElement, Point> corners = new Dictionary<QuadControlElement, Point>();
        private readonly Polygon quad;

        public QuadEditor()
        {
            UpdateComponent(QuadControlElement.Background, NewDefaultBackground("Background"));
            // ArrangeOverride writes quad.Points[0] to [3] by index, so the polygon must already
            // hold four points by the first arrange.
            quad = NewDefaultPolygon();
            SetPolygon(quad, QuadControlElement.PolygonMiddle);
            foreach (var corner in Corners)
            {
                // Called before SetThumb so the corner already has a stored position when its
                // thumb is added.
                Flatten(corner);
                SetThumb(NewDefaultThumb(), corner);
            }
        }

        private static Point Unit(QuadControlElement corner)
        {
            // TopRight gives (1, 0), BottomLeft (0, 1) and BottomRight (1, 1). Any other value,
            // TopLeft included, gives (0, 0).
            return new Point(corner == QuadControlElement.TopRight || corner == QuadControlElement.BottomRight ? 1 : 0,
                             corner == QuadControlElement.BottomLeft || corner == QuadControlElement.BottomRight ? 1 : 0);
        }

        protected override QuadControlElement GetVisualChildFromIndex(int index)
        {
            // Enum order draws the background first and the thumbs last, on top.
            return elements.Keys.OrderBy(key => key).ElementAt(index);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            elements[QuadControlElement.Background].Arrange(new Rect(arrangeBounds));
            for (int i = 0; i < Corners.Length; i++)
            {
                // For a 300 x 200 control, TopRight at (1, 0) lands at (300, 0).
                var point = new Point(corners[Corners[i]].X * arrangeBounds.Width, corners[Corners[i]].Y * arrangeBounds.Height);
                quad.Points[i] = point;
                handleLocations[Corners[i]] = new Rect(point.X - ThumbSize / 2, point.Y - ThumbSize / 2, ThumbSize, ThumbSize);
                elements[Corners[i]].Arrange(handleLocations[Corners[i]]);
            }
            // The polygon's points are already in control coordinates, so the polygon is given the
            // whole area.
            quad.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void DeformQuad(QuadControlElement location, double HorizontalChange, double VerticalChange)
        {
            // TryGetValue limits drags to the four corner thumbs, and drags of any other element
            // are ignored. The size check avoids dividing by zero before layout.
            if (corners.TryGetValue(location, out var corner) && ActualWidth > 0 && ActualHeight > 0)
            {
                // Dragging 30 px left on a 300 px wide control moves a corner's X from 1 to 0.9.
                corners[location] = new Point(Limit(corner.X + HorizontalChange / ActualWidth), Limit(corner.Y + VerticalChange / ActualHeight));
                InvalidateArrange();
            }
        }

        public override void Flatten(QuadControlElement handle)
        {
            if (Corners.Contains(handle))
            {
                // Resets only this corner; the other three keep their positions.
                corners[handle] = Unit(handle);
                InvalidateArrange();
            }
        }
    }
}
