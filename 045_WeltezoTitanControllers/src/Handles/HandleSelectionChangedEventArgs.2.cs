using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Carries one selection change both before and after the selection filters ran, so listeners
    /// can tell what was requested from what actually took effect.
    /// </summary>
    public class HandleSelectionChangedEventArgs<THandle> : EventArgs
        where THandle : Handle
    {
        /// <summary>
        /// All collections start null; the raiser must set each one before handing the args out.
        /// </summary>
        public HandleSelectionChangedEventArgs()
            : base()
        {
        }
        /// <summary>
        /// Gets or sets the added items.
        /// </summary>
        /// <value>The added items.</value>
        public ICollection<HandleOrderPair<THandle>> AddedItems { get; set; }
        /// <summary>
        /// Gets or sets the removed items.
        /// </summary>
        /// <value>The removed items.</value>
        public ICollection<HandleOrderPair<THandle>> RemovedItems { get; set; }

        /// <summary>
        /// Gets or sets the added items after filtering.
        /// </summary>
        /// <value>The filtered added items.</value>
        public ICollection<HandleOrderPair<THandle>> FilteredAddedItems { get; set; }
        /// <summary>
        /// Gets or sets the removed iterms after filtering.
        /// </summary>
        /// <value>The filtered removed items.</value>
        public ICollection<HandleOrderPair<THandle>> FilteredRemovedItems { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Edit Order should be updated based on this selection change event.
        /// </summary>
        /// <value><c>true</c> if update; otherwise, <c>false</c>.</value>
        public bool UpdateEditOrder { get; set; }
    }
}
