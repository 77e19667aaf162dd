/*
 * Supplies the scrolling and container upkeep shared by virtualizing panels whose cells are all
 * one size, implementing IScrollInfo itself. A derived class sets ChildSize, Extent and Viewport
 * during measure, then calls CleanUpItems with the inclusive item range to keep. The line, page
 * and wheel commands step by ChildSize and all end in SetVerticalOffset or SetHorizontalOffset.
 * These clamp the value, notify ScrollOwner and invalidate measure, so the derived panel realizes
 * the new range.
 */
namespace Weltezo.General.WpfControlLibrary
{
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public abstract class UniformVirtualizingPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Both sizes start at zero, so the offsets clamp to zero until the first measure sets
        /// them.
        /// </summary>
        protected UniformVirtualizingPanel()
        {
            Viewport = new Size();
            Extent = new Size();
        }

        /// <summary>
        /// Shared property-changed callback for derived layout properties; any change forces a new
        /// measure.
        /// </summary>
        protected static void ItemSizeParamsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((UniformVirtualizingPanel)sender).InvalidateMeasure();
        }

        /// <summary>
        /// The size of one cell, set by the derived measure pass and used as the step for line
        /// scrolling.
        /// </summary>
        protected Size ChildSize { get; set; }

        /// <summary>
        /// Walks the realized children from last to first, growing a run of consecutive children
        /// whose items fall outside the inclusive range. A run is removed when an in-range child or
        /// the first child is reached. Walking backwards means each removal leaves the lower child
        /// indexes still to be visited unchanged. Example: children for items 5, 6, 20, 21, 22 with
        /// range 20–29 give one run starting at child 0 with length 2.
        /// </summary>
        protected void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            var childItems = InternalChildren;
            var childGenerator = ItemContainerGenerator;

            int startRange = -1;
            int rangeCount = 0;
            GeneratorPosition? position = null;

            for (int i = childItems.Count - 1; i >= 0; i--)
            {
                var childPos = new GeneratorPosition(i, 0);

                int itemIndex = childGenerator.IndexFromGeneratorPosition(childPos);

                if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                {
                    if (rangeCount == 0)
                    {
                        startRange = i;
                        rangeCount = 1;
                    }
                    else
                    {
                        startRange--;
                        rangeCount++;
                    }

                    // Each extension moves position to the run's lowest child, because the
                    // generator's Remove counts forward from the position it is given.
                    position = childPos;
                }
                else
                {
                    if (position != null)
                    {
                        // Generator entries and visual children are removed together, so generator
                        // positions keep matching InternalChildren indexes.
                        childGenerator.Remove(position.GetValueOrDefault(), rangeCount);
                        RemoveInternalChildRange(startRange, rangeCount);

                        position = null;
                        rangeCount = 0;
                    }
                }
            }

            // Removes a run that reaches down to the first child.
            if (position != null )
            {
                childGenerator.Remove(position.GetValueOrDefault(), rangeCount);
                RemoveInternalChildRange(startRange, rangeCount);
            }
        }

        /// <summary>
        /// For removed, replaced or moved items, the containers at the reported position are
        /// dropped from the visual children; other actions change nothing here.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        protected double GetVerticalScrollOffsetCoercedInBounds()
        {
            // Clamps into the range 0 to Extent.Height − Viewport.Height. When the content is
            // shorter than the viewport, that upper bound is negative and the result is 0.
            return Math.Max(0, Math.Min(VerticalOffset, Extent.Height - Viewport.Height));
        }

        protected Size Extent { get; set; }

        protected Size Viewport { get; set; }

        #region IScrollInfo Members

        public ScrollViewer ScrollOwner { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public double HorizontalOffset { get; private set; }

        public double VerticalOffset { get; private set; }

        public double ExtentHeight
        {
            get { return Extent.Height; }
        }

        public double ExtentWidth
        {
            get { return Extent.Width; }
        }

        public double ViewportHeight
        {
            get { return Viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return Viewport.Width; }
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - ChildSize.Height);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + ChildSize.Height);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ChildSize.Width);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + ChildSize.Width);
        }

        public void PageUp()
        {
            // A page keeps one row overlapping: a 500-high viewport with 50-pixel cells moves 450.
            SetVerticalOffset(VerticalOffset - (ViewportHeight - ChildSize.Height));
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + (ViewportHeight - ChildSize.Height));
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - (ViewportWidth - ChildSize.Width));
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + (ViewportWidth - ChildSize.Width));
        }

        public void MouseWheelUp()
        {
            LineUp();
        }

        public void MouseWheelDown()
        {
            LineDown();
        }

        public void MouseWheelLeft()
        {
            LineLeft();
        }

        public void MouseWheelRight()
        {
            LineRight();
        }

        public void SetHorizontalOffset(double offset)
        {
            // Content no wider than the viewport cannot scroll, so the offset is forced to 0;
            // otherwise it is capped so the viewport's right edge stops at the edge of the extent.
            if (offset < 0 || Viewport.Width >= Extent.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + Viewport.Width) >= Extent.Width)
                {
                    offset = (Extent.Width - Viewport.Width);
                }
            }

            if (HorizontalOffset != offset)
            {
                HorizontalOffset = offset;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();

                InvalidateMeasure();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || Viewport.Height >= Extent.Height)
            {
                offset = 0;
            }
            else
            {
                if ((offset + Viewport.Height) >= Extent.Height)
                {
                    offset = (Extent.Height - Viewport.Height);
                }
            }

            // Only a real change notifies the owner and invalidates measure, which makes the
            // derived panel regenerate containers for the new range.
            if (VerticalOffset != offset)
            {
                VerticalOffset = offset;

                if (ScrollOwner != null)
                    ScrollOwner.InvalidateScrollInfo();

                InvalidateMeasure();
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns Rect.Empty for an empty rectangle, a null visual, the panel itself or a
            // visual that is not inside the panel.
            if (rectangle.IsEmpty || visual == null || visual == this || !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            var transform = visual.TransformToAncestor(this);
            var screenRect = transform.TransformBounds(rectangle);

            // Only vertical scrolling is done, and a rectangle strictly inside the viewport height
            // needs none.
            if (screenRect.Top > 0 && screenRect.Bottom < ViewportHeight)
            {
                return rectangle;
            }

            // A negative top scrolls up by exactly that amount, and a bottom past the viewport
            // scrolls down by the overflow; either way the requested rectangle is returned
            // unchanged.
            if (screenRect.Top < 0)
                SetVerticalOffset(VerticalOffset + screenRect.Top);

            if (screenRect.Bottom > ViewportHeight)
            {
                SetVerticalOffset(VerticalOffset + screenRect.Bottom - ViewportHeight);
            }

            return rectangle;
        }

        #endregion
    }
}
