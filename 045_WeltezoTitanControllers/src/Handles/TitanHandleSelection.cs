using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Represents a handle selection (a collection of selected handles) where the handles are <see cref="ITitanItemHandle"/>s.
    /// </summary>
    /// <remarks>This provides access to the titan item handle's titan item id.</remarks>
    /// <typeparam name="THandle">The type of handle</typeparam>
    /// <typeparam name="TId">The type of id for the handle</typeparam>
    public class TitanHandleSelection<THandle, TId> : HandleSelection<THandle>
        where THandle : Handle, ITitanItemHandle<TId>
    {
        public TitanHandleSelection()
            : base()
        {
        }

        /// <summary>
        /// Copies the selection state from an existing selection through the base copy constructor.
        /// </summary>
        internal TitanHandleSelection(TitanHandleSelection<THandle, TId> source)
            : base(source)
        {
        }

        /// <summary>
        /// Gets an enumerator for the titan item id's in this selection.
        /// </summary>
        public virtual IEnumerable<TId> SelectedItemsTitanIds()
        {
            // Builds a fresh list on each call, so later changes to the selection do not alter a
            // list already returned.
            var ids = new List<TId>();
            foreach (var pair in this.Selection)
            {
                // Ids follow the order of Selection, one per selected pair, so duplicated ids
                // appear as many times as their handles do.
                ids.Add(pair.Handle.TitanId);
            }
            return ids;
        }
    }
}
