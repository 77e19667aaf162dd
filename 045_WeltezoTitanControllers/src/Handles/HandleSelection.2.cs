/*
 * Adds a copy constructor that defers to the base and a query that returns the TitanId of every
 * handle in Selection.
 */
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

        public virtual IEnumerable<TId> SelectedItemsTitanIds()
        {
            // Builds a new list, so the result is a snapshot, and an empty selection gives an
            // empty list.
            List<TId> ids = new List<TId>();

            foreach (HandleOrderPair<THandle> item in Selection)
            {
                ids.Add(item.Handle.TitanId);
            }

            return ids;
        }
    }
}
