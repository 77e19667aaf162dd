/*
 * Lays items out as a grid of cells, Columns wide and Rows high, that fill the space given, and
 * virtualizes by rows so only items in rows that cross the scrolled window get containers.
 * MeasureOverride works out the cell size and passes Extent and Viewport to the scroll owner. It
 * then realizes and measures the visible items through the item container generator, and has the
 * base class's CleanUpItems drop every other container. ArrangeOverride places each realized child
 * by its place among the children, shifted up by the part of a row already scrolled past.
 */
using System;

namespace Weltezo.General.WpfControlLibrary
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class UniformVirtualisingGrid : UniformVirtualizingPanel
    {
        /// <summary>
        /// Rows and Columns both default to 10 and trigger a new measure when changed, because the
        /// cell size depends on them.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int),
            typeof(UniformVirtualisingGrid), new PropertyMetadata(10, ItemSizeParamsChanged));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int),
            typeof(UniformVirtualisingGrid), new PropertyMetadata(10, ItemSizeParamsChanged));

        /// <summary>
        /// CalculateChildSize sets this to Columns times Rows whenever the height is finite;
        /// nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleItemsProperty = DependencyProperty.Register("MaxVisibleItems", typeof(int),
            typeof(UniformVirtualisingGrid), new UIPropertyMetadata(1));

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public int MaxVisibleItems
        {
            get { return (int)GetValue(MaxVisibleItemsProperty); }
            set { SetValue(MaxVisibleItemsProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var itemsControl = ItemsControl.GetItemsOwner(this);
            var itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            // The old cell size is kept so existing children are remeasured only when a resize
            // really changed it.
            var previousChildSize = new Size(ChildSize.Width, ChildSize.Height);

            CalculateChildSize(availableSize);

            bool isChildSizeDirty = previousChildSize != ChildSize;

            // Example: 25 items in 10 columns make ceil(2.5) = 3 rows, so 50-pixel cells give an
            // extent 150 high.
            double unboundedViewPortRows = itemCount == 0 ? 0 : Math.Ceiling(itemCount / (double)Columns);

            double range = ChildSize.Height * unboundedViewPortRows;

            var extent = new Size(ChildSize.Width * Columns, range);

            // The scroll owner is told only on a real change, since InvalidateScrollInfo makes it
            // refresh its scroll bars.
            if (extent != Extent)
            {
                Extent = extent;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }

            if (availableSize != Viewport)
            {
                Viewport = availableSize;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();
            }

            int firstRowItemIndex, lastRowItemIndex;
            GetVisibleRange(out firstRowItemIndex, out lastRowItemIndex);

            var childItems = InternalChildren;
            var itemGenerator = ItemContainerGenerator;

            GeneratorPosition startPos = itemGenerator.GeneratorPositionFromIndex(firstRowItemIndex);

            // When the first visible item has no container yet, startPos names an earlier realized
            // child with a nonzero offset, so new containers go one slot after that child.
            int childIndex = startPos.Offset == 0 ? startPos.Index : startPos.Index + 1;

            // Passing true lets the generator return containers that already exist, with
            // newlyRealized false, so they keep their slot.
            using (itemGenerator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                var constraint = new Size(ChildSize.Width, ChildSize.Height);

                for (int itemIndex = firstRowItemIndex; itemIndex <= lastRowItemIndex; ++itemIndex, ++childIndex)
                {
                    bool newlyRealized;

                    var child = itemGenerator.GenerateNext(out newlyRealized) as UIElement;

                    if (newlyRealized)
                    {
                        // New containers are appended at the end or inserted at their slot, which
                        // keeps InternalChildren in item order.
                        if (childIndex >= childItems.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }

                        itemGenerator.PrepareItemContainer(child);
                    }

                    if (isChildSizeDirty || newlyRealized)
                    {
                        child.Measure(constraint);
                    }
                }
            }

            // Cleanup runs after generation, so it removes only containers outside the new range.
            CleanUpItems(firstRowItemIndex, lastRowItemIndex);

            return Extent;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            var itemGenerator = ItemContainerGenerator;

            // Only the part of a row already scrolled past matters, because the realized children
            // start on a row boundary. Example: an offset of 130 with 50-pixel cells leaves 30, so
            // every child is lifted 30 pixels.
            double verticalOffset = GetVerticalScrollOffsetCoercedInBounds() % ChildSize.Height;

            // A remainder within rounding error of a full row is treated as zero, so the layout
            // does not jump by a whole cell.
            if (ChildSize.Height - verticalOffset < 0.00001)
            {
                verticalOffset = 0;
            }

            for (int childIndex = 0; childIndex < Children.Count; ++childIndex)
            {
                var child = Children[childIndex];
                int itemIndex = itemGenerator.IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));

                ArrangeChild(itemIndex, childIndex, child, finalSize, verticalOffset);
            }

            return finalSize;
        }

        /// <summary>
        /// Placement comes from childIndex, not itemIndex, because the first realized item is a
        /// multiple of Columns. Example: child 12 with 10 columns sits in row 1, column 2 of the
        /// window, at x = 2 × width and y = height − offset.
        /// </summary>
        private void ArrangeChild(int itemIndex, int childIndex, UIElement child, Size finalSize, double verticalOffset)
        {
            int columns = Columns;
            int yOffsetIndex = childIndex / columns;
            int xOffsetIndex = childIndex % columns;
            child.Arrange(new Rect(xOffsetIndex * ChildSize.Width, yOffsetIndex * ChildSize.Height - verticalOffset, ChildSize.Width, ChildSize.Height));
        }

        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            int columns = Columns;

            double verticalOffset = GetVerticalScrollOffsetCoercedInBounds();

            // The small epsilon stops an offset a hair below a row boundary from picking the row
            // before it. Example: offset 130, cell height 50 and 10 columns give floor(2.6) × 10 =
            // item 20.
            firstVisibleItemIndex = (int)Math.Floor((double)verticalOffset / (double)ChildSize.Height + 0.0000001) * columns;

            // Rounding up includes a bottom row that is only partly visible. With a 500 viewport,
            // ceil(630 / 50) = 13 rows gives item 129, which is then clamped to the last item.
            // With no items it becomes −1, so the generation loop does not run.
            lastVisibleItemIndex = (int)Math.Ceiling((verticalOffset + Viewport.Height) / ChildSize.Height) * columns - 1;

            var itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            if (lastVisibleItemIndex >= itemCount)
                lastVisibleItemIndex = itemCount - 1;

            if (firstVisibleItemIndex < 0)
                firstVisibleItemIndex = 0;
        }

        private void CalculateChildSize(Size availableSize)
        {
            double childWidth;

            // An unbounded axis falls back to a one-pixel cell so the extent stays finite.
            if (Double.IsInfinity(availableSize.Width))
            {
                childWidth = 1;
            }
            else
            {
                childWidth = (availableSize.Width / Columns);
            }

            double childHeight;

            if (Double.IsInfinity(availableSize.Height))
            {
                childHeight = 1;
            }
            else
            {
                childHeight = (availableSize.Height / Rows);

                MaxVisibleItems = Columns * Rows;

            }

            ChildSize = new Size(childWidth, childHeight);
        }
     }
}
