/*
 * Selection filter that allows every operation and changes only ordering. When a direction is set,
 * each item's two-dimensional order position is converted through a DirectionInfo mask into a
 * single OrderX value, and OrderY is cleared. Setting Direction rebuilds the mask through
 * DirectionMaskFactory and raises Invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.PixelMapper.Info.Direction;

namespace Weltezo.Titan.Controllers.HandleSelection
{
    public class DirectionSelectionFilter<THandle> : ISelectionFilter<THandle> where THandle : Handle
    {
        private Direction direction;
        private DirectionInfo directionMask;

        public Direction Direction
        {
            get { return direction; }
            set
            {
                // Only a real change rebuilds the mask and raises Invalidated.
                if (direction != value)
                {
                    direction = value;
                    DirectionMask = DirectionMaskFactory.Create(value);

                    if (Invalidated != null)
                    {
                        Invalidated(this, EventArgs.Empty);
                    }
                }
            }
        }

        protected DirectionInfo DirectionMask
        {
            get { return directionMask; }
            set { directionMask = value; }
        }

        public event EventHandler Invalidated;

        protected void RaiseInvalidated()
        {
            if (Invalidated != null)
            {
                Invalidated(this, EventArgs.Empty);   
            }
        }

        public bool CanClear()
        {
            return true;
        }

        public bool CanToggle(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanAdd(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRemove(HandleOrderPair<THandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<THandle> item, AcwFixtureLocation itemLocation)
        {
            return true;
        }

        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            // Per-item filtering never skips and leaves selected as it was given.
            skip = false;
        }

        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
        }

        public IEnumerable<HandleOrderPair<THandle>> Filter(IEnumerable<HandleOrderPair<THandle>> selection)
        {
            // With no mask or an empty selection, the input is returned unchanged.
            if (DirectionMask != null && selection.Any())
            {
                var direction = directionMask;

                // The maxima are taken over the whole selection, so every item is converted
                // against the same bounds. The result is a lazy query of new pairs built from each
                // item, and the input items are not modified.
                var maxX = selection.Max(item => item.OrderX);
                var maxY = selection.Max(item => item.OrderY);

                return selection.Select(item => new HandleOrderPair<THandle>(item)
                {
                    OrderX = direction.GetConvertedFixtureLocation(new AcwFixtureLocation(0, item.OrderX, item.OrderY), maxX, maxY),
                    OrderY = 0,
                });
            }
            else
            {
                return selection;
            }
        }

        public void FilterIndex(HandleOrderPair<THandle> item, float maxX, float maxY, ref int index)
        {
            if (DirectionMask != null && item != null)
            {
                // Same conversion for one item, using bounds supplied by the caller. The cast to
                // int drops any fraction, and with no mask or a null item the index is left
                // unchanged.
                index = (int)DirectionMask.GetConvertedFixtureLocation(new AcwFixtureLocation(0, item.OrderX, item.OrderY), maxX, maxY);
            }
        }

    }
}
