/*
 * Lays out the items of its owning ItemsControl as a virtualized grid of equal cells.
 * MeasureOverride first calls CalculateChildSize, which sets Columns, ChildSize and
 * MaxVisibleItems from the available size, the base panel's target item size and this panel's
 * scale, regulation and container properties. The extent and the visible index range are derived
 * from those values, so that call has to come first. Containers are generated and measured only
 * for items in the visible rows, and CleanUpItems receives the same range. ArrangeOverride places
 * the realized children row by row, shifted up by the part of the vertical scroll offset that
 * falls inside one row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MidpointRounding = System.MidpointRounding;

namespace Weltezo.General.WpfControlLibrary
{
    public class UniformWrapPanel : TargetSizePanel
    {
        /// <summary>
        /// The column count is snapped to a multiple of this factor divided by ItemWidthScale,
        /// rounded away from zero and never below 1. Most of these properties report changes
        /// through ItemSizeParamsChanged.
        /// </summary>
        public static readonly DependencyProperty ColumnRegulationFactorProperty =
            DependencyProperty.Register("ColumnRegulationFactor", typeof(int), typeof(UniformWrapPanel),
            new UIPropertyMetadata(1, ItemSizeParamsChanged));

        public static readonly DependencyProperty RowRegulationFactorProperty =
            DependencyProperty.Register("RowRegulationFactor", typeof(int), typeof(UniformWrapPanel),
            new UIPropertyMetadata(1, ItemSizeParamsChanged));

        /// <summary>
        /// NaN (the default) or 0 turns off the container-relative column calculation in
        /// CalculateChildSize. ContainerHeight does the same for rows.
        /// </summary>
        public static readonly DependencyProperty ContainerWidthProperty =
            DependencyProperty.Register("ContainerWidth", typeof(double), typeof(UniformWrapPanel),
            new PropertyMetadata(double.NaN, ItemSizeParamsChanged));

        public static readonly DependencyProperty ContainerHeightProperty =
            DependencyProperty.Register("ContainerHeight", typeof(double), typeof(UniformWrapPanel),
            new PropertyMetadata(double.NaN, ItemSizeParamsChanged));

        public static readonly DependencyProperty ItemWidthScaleProperty =
            DependencyProperty.Register("ItemWidthScale", typeof(double), typeof(UniformWrapPanel),
            new UIPropertyMetadata(1.0, ItemSizeParamsChanged));

        public static readonly DependencyProperty ItemHeightScaleProperty =
            DependencyProperty.Register("ItemHeightScale", typeof(double), typeof(UniformWrapPanel),
            new UIPropertyMetadata(1.0, ItemSizeParamsChanged));

        /// <summary>
        /// Null leaves the row count to the available height. A value forces the number of rows
        /// needed for that many items at the current column count.
        /// </summary>
        public static readonly DependencyProperty FixedItemCountProperty =
            DependencyProperty.Register("FixedItemCount", typeof(int?), typeof(UniformWrapPanel),
            new UIPropertyMetadata(null, ItemSizeParamsChanged));

        /// <summary>
        /// Registered without a change callback. CalculateChildSize writes it on every measure pass
        /// as Columns times rows.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.Register("MaxVisibleItems", typeof(int), typeof(UniformWrapPanel),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Added to the available width only when the column count is chosen; cell width still
        /// divides the unextended width.
        /// </summary>
        public static readonly DependencyProperty ExtraWidthForColumnsColumnsProperty =
            DependencyProperty.Register("ExtraWidthForColumns", typeof(double), typeof(UniformWrapPanel),
            new UIPropertyMetadata(0.0, ItemSizeParamsChanged));

        public UniformWrapPanel()
        {

        }

        public int ColumnRegulationFactor
        {
            get { return (int)GetValue(ColumnRegulationFactorProperty); }
            set { SetValue(ColumnRegulationFactorProperty, value); }
        }

        public int RowRegulationFactor
        {
            get { return (int)GetValue(RowRegulationFactorProperty); }
            set { SetValue(RowRegulationFactorProperty, value); }
        }

        public double ContainerWidth
        {
            get
            {
                return (double)GetValue(ContainerWidthProperty);
            }
            set
            {
                SetValue(ContainerWidthProperty, value);
            }
        }

        public double ContainerHeight
        {
            get
            {
                return (double)GetValue(ContainerHeightProperty);
            }
            set
            {
                SetValue(ContainerHeightProperty, value);
            }
        }

        public double ItemWidthScale
        {
            get { return (double)GetValue(ItemWidthScaleProperty); }
            set { SetValue(ItemWidthScaleProperty, value); }
        }

        public double ItemHeightScale
        {
            get { return (double)GetValue(ItemHeightScaleProperty); }
            set { SetValue(ItemHeightScaleProperty, value); }
        }

        public int? FixedItemCount
        {
            get
            {
                return (int?)GetValue(FixedItemCountProperty);
            }
            set
            {
                SetValue(FixedItemCountProperty, value);
            }
        }

        protected bool IsFixedItemCount
        {
            get { return FixedItemCount.HasValue; }
        }

        public int MaxVisibleItems
        {
            get
            {
                return (int)GetValue(MaxVisibleItemsProperty);
            }
            set
            {
                SetValue(MaxVisibleItemsProperty, value);
            }
        }

        public double ExtraWidthForColumns
        {
            get { return (double)GetValue(ExtraWidthForColumnsColumnsProperty); }
            set { SetValue(ExtraWidthForColumnsColumnsProperty, value); }
        }

        /// <summary>
        /// The panel is expected to be the items host of an ItemsControl, because the owner from
        /// GetItemsOwner is used directly. Returns the full Extent as the desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            // The previous cell size is copied so that already realized children are measured
            // again only when CalculateChildSize changes it.
            Size oldItemSize = new Size(ChildSize.Width, ChildSize.Height);

            CalculateChildSize(availableSize, itemCount);

            bool itemSizeChanged = oldItemSize != ChildSize;


            // Example: 10 items in 4 columns give Ceiling(2.5) = 3 rows, so the extent is 4 cells
            // wide and 3 cells tall; zero items give zero rows.
            double rows = itemCount == 0 ? 0 : Math.Ceiling((double)itemCount / Columns);

            double extentHeight = ChildSize.Height * rows;
            Size extent = new Size(ChildSize.Width * Columns, extentHeight);
            // The scroll owner is told to refresh only when the extent or viewport actually
            // changed, so repeated measures at the same size don't invalidate scroll info.
            if (extent != Extent)
            {
                Extent = extent;
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
            }

            if (availableSize != Viewport)
            {
                Viewport = availableSize;
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
            }

            // determine visible range
            int firstVisibleItemIndex, lastVisibleItemIndex;
            GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);

            // get index range of realized items
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);
            // An Offset of 0 means the first visible item already has a container at
            // startPos.Index. Otherwise the position points past the realized child at Index, so
            // the new child belongs one slot later.
            int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;
            // The true argument lets generation begin at the first visible item even when it is
            // already realized. Disposing the returned object ends the generator batch.
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                var measureSize = new Size(ChildSize.Width, ChildSize.Height);

                for (int itemIndex = firstVisibleItemIndex; itemIndex <= lastVisibleItemIndex; ++itemIndex, ++childIndex)
                {
                    bool newlyRealized;

                    // get or create element for item
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                    if (newlyRealized)
                    {
                        // figure out if we need to insert the child at the end or somewhere in the middle
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    else
                    {
                        // check if item needs to be moved into a new position in the Children collection
                        int count = children.Count;
                        if (childIndex < count && children[childIndex] != child)
                        {
                            // need to move the item into place
                            // InsertInternalChild will not remove the item from it's previous position first
                            // so we need to do that explicitly.
                            int oldPos = children.IndexOf(child);
                            if (oldPos > -1) RemoveInternalChildRange(oldPos, 1);
                            InsertInternalChild(childIndex, child);
                            generator.PrepareItemContainer(child);
                        }
                    }
                    // Children that were already realized and whose cell size is unchanged skip
                    // Measure. The as-cast can yield null, and a null child is not measured.
                    if ((itemSizeChanged || newlyRealized) && child is not null)
                    {
                        child.Measure(measureSize);
                    }
                }
            }

            CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);

            return Extent;

        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            // Only the remainder of the offset within one row is needed, because children are
            // placed from row 0 of the realized set, which starts at the first visible row. For
            // example, an offset of 250 with rows 100 tall shifts every child up 50.
            double verticalOffset = GetVerticalScrollOffsetCoercedInBounds() % ChildSize.Height;

            // A remainder within 0.00001 of a full row comes from floating-point error, such as
            // 99.999999 for an offset meant to be 100, and is treated as 0. This matches the small
            // epsilon GetVisibleRange adds before Floor.
            if (ChildSize.Height - verticalOffset < 0.00001)
                verticalOffset = 0;

            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];
                var itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                ArrangeChild(itemIndex, i, child, finalSize, verticalOffset);

            }

            return finalSize;

        }

        #region Private Methods

        /// <summary>
        /// Position comes from the child's slot in Children, not from its item index: slot 5 with 4
        /// columns goes to row 1, column 1. This relies on the first realized child being the first
        /// visible item, whose index GetVisibleRange makes a multiple of Columns.
        /// </summary>
        private void ArrangeChild(int itemIndex, int childIndex, UIElement child, Size finalSize, double verticalOffset)
        {
            int columns = (int)Columns;
            int row = childIndex / columns;
            int col = childIndex % columns;

            child.Arrange(new Rect((col * ChildSize.Width),
                                   row * ChildSize.Height - verticalOffset,
                                   ChildSize.Width,
                                   ChildSize.Height));
        }

        /// <summary>
        /// Produces an inclusive range of item indices covering every row that touches the
        /// viewport, clamped to the item count.
        /// </summary>
        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {

            Size viewport = Viewport;
            // With unbounded height every item counts as visible; with no items both indices are
            // 0.
            if (Double.IsInfinity(viewport.Height))
            {
                firstVisibleItemIndex = 0;

                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
                lastVisibleItemIndex = itemsControl.HasItems ? itemsControl.Items.Count - 1 : 0;

                return;
            }

            int columns = (int)Columns;
            double verticalOffset = GetVerticalScrollOffsetCoercedInBounds();

            // Example: offset 250, rows 100 tall, viewport 300 tall and 4 columns give first =
            // Floor(2.5) * 4 = 8 and last = Ceiling(5.5) * 4 - 1 = 23, later clamped to the last
            // item. The 0.0000001 stops an offset like 299.9999999 from landing one row too early.
            firstVisibleItemIndex = ((int)Math.Floor(verticalOffset / ChildSize.Height + 0.0000001)) * columns;

            lastVisibleItemIndex = ((int)Math.Ceiling((verticalOffset + Viewport.Height) / ChildSize.Height)) * columns - 1;

            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            int itemCount = owner.HasItems ? owner.Items.Count : 0;

            if (lastVisibleItemIndex >= itemCount)
            {
                lastVisibleItemIndex = itemCount - 1;
            }
            if (firstVisibleItemIndex < 0)
            {
                firstVisibleItemIndex = 0;
            }
        }

        /// <summary>
        /// Sets Columns, ChildSize and MaxVisibleItems. Width and height are handled separately,
        /// except that the row and fixed-count calculations use the Columns just chosen.
        /// </summary>
        private void CalculateChildSize(Size availableSize, int itemCount)
        {
            double childWidth;
            double childHeight;
            // Unbounded width puts all items in one row, each TargetItemWidth wide; ItemWidthScale
            // and ExtraWidthForColumns are ignored in this case.
            if (Double.IsInfinity(availableSize.Width))
            {
                childWidth = TargetItemWidth;
                Columns = itemCount;
            }
            else
            {
                var extraWidthSize = availableSize.Width + ExtraWidthForColumns;
                // Example: ColumnRegulationFactor 2 with ItemWidthScale 0.5 gives Round(4) = 4, so
                // the column count becomes a multiple of 4.
                var columnRegulationValue = Math.Max(1, (int)Math.Round(ColumnRegulationFactor / ItemWidthScale, MidpointRounding.AwayFromZero));
                if (ContainerWidth != 0 && !Double.IsNaN(ContainerWidth))
                {
                    // The column count fitting ContainerWidth is scaled by the ratio of the
                    // widened available width to ContainerWidth. Example: ContainerWidth 1200,
                    // target width 200, scale 1 and regulation 1 give widthFactor 6, and 1000
                    // available gives Round(6 / 1200 * 1000 + 0.1) = Round(5.1) = 5. The + 0.1
                    // lowers the point at which the count rounds up.
                    var widthFactor = Math.Round(Math.Round(ContainerWidth / (TargetItemWidth * ItemWidthScale) / columnRegulationValue) * columnRegulationValue);
                    Columns = Math.Round(widthFactor / ContainerWidth * extraWidthSize + 0.1);
                }
                else
                {
                    // Example: width 1000, target 200, scale 1 and regulation 2 give Round(1000 /
                    // 200 / 2) = Round(2.5) = 2, since Math.Round rounds halves to even by
                    // default. Multiplying by 2 gives 4 columns.
                    Columns = Math.Round(Math.Round((extraWidthSize / (TargetItemWidth * ItemWidthScale)) / columnRegulationValue) * columnRegulationValue);
                }

                if (Columns < 1) Columns = 1;

                // Cells divide the real available width, so 4 columns over 1000 make each cell 250
                // wide and leave no horizontal space.
                childWidth = availableSize.Width / Columns;
            }

            // Unbounded height keeps the target height times ItemHeightScale and counts every row
            // as visible for MaxVisibleItems.
            if (Double.IsInfinity(availableSize.Height))
            {
                double rows = itemCount == 0 ? 0 : Math.Ceiling((double)itemCount / Columns);
                childHeight = TargetItemHeight * ItemHeightScale;
                MaxVisibleItems = (int)(Columns * rows);

            }
            else
            {
                var rowRegulationValue = Math.Max(1, (int)Math.Round(RowRegulationFactor / ItemHeightScale, MidpointRounding.AwayFromZero));
                double rows = 1;
                if (ContainerHeight != 0 && !Double.IsNaN(ContainerHeight))
                {
                    rows = Math.Round(Math.Round(Math.Round(ContainerHeight / (TargetItemHeight * ItemHeightScale)) / rowRegulationValue) * rowRegulationValue / ContainerHeight * availableSize.Height + 0.1);
                }
                else
                {
                    rows = Math.Round(Math.Round((availableSize.Height / (TargetItemHeight * ItemHeightScale))) / rowRegulationValue) * rowRegulationValue;
                }

                if (rows < 1) rows = 1;
                // A fixed item count overrides the computed rows whether it needs more or fewer.
                // With 4 columns, FixedItemCount 20 needs 5 rows; if only 2 fit, the ratio 2.5
                // floors to 2 and Floor(5 / 2) = 2 rows are used. FixedItemCount 10 needs 3 rows;
                // the ratio 1.5 floors to 1, so all 3 rows are kept and each cell gets shorter.
                if (IsFixedItemCount)
                {
                    var fixedRowCount = Math.Ceiling(FixedItemCount.Value / Columns);
                    if (rows < fixedRowCount)
                    {
                        var rowRadio = fixedRowCount / rows;
                        fixedRowCount = Math.Floor(fixedRowCount / Math.Floor(rowRadio));
                    }
                    rows = fixedRowCount;
                }

                // Cell height divides the whole available height, so the chosen rows fill it
                // exactly.
                childHeight = availableSize.Height / rows;
                MaxVisibleItems = (int)(Columns * rows);

            }

            ChildSize = new Size(childWidth, childHeight);

        }
        #endregion
    }
}
