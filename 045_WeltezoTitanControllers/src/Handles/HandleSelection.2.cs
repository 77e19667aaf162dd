using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
    public class TitanHandleSelection<THandle, TId> : HandleSelection<THandle> where THandle : Handle, ITitanItemHandle<TId>
    {

        public TitanHandleSelection()
        {
        }

        internal TitanHandleSelection(TitanHandleSelection<THandle, TId> source)
            : base(source)
        {
        }

        /// <summary>
        /// Returns a new list in the order Selection enumerates, so later selection changes do not
        /// alter it.
        /// </summary>
        public virtual IEnumerable<TId> SelectedItemsTitanIds()
        {
            List<TId> ids = new List<TId>();

            foreach (HandleOrderPair<THandle> item in Selection)
            {
                ids.Add(item.Handle.TitanId);
            }

            return ids;
        }
    }

    public static class HandleOrderPairExtensions
    {
        /// <summary>
        /// Determines the maximum OrderX and OrderY of all pairs in an enumerator
        /// </summary>
        /// <param name="source"></param>
        /// <param name="maxX">The maximum OrderX</param>
        /// <param name="maxY">The maximum OrderY</param>
        public static void Max<THandle>(this IEnumerable<HandleOrderPair<THandle>> source, out float maxX, out float maxY) where THandle : Handle
        {
            // Starting at zero means negative orders are never reported and an empty source gives
            // 0 for both.
            maxX = 0;
            maxY = 0;

            // For every pair in the source, check if the order is greater than the current max.
            foreach (HandleOrderPair<THandle> pair in source)
            {
                if (pair.OrderX > maxX)
                {
                    maxX = pair.OrderX;
                }

                if (pair.OrderY > maxY)
                {
                    maxY = pair.OrderY;
                }
            }
        }
    }
}
