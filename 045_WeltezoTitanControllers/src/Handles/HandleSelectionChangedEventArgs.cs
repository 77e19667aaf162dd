using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Event arguments describing a change in a handle selection
    /// </summary>
    /// <typeparam name="THandle">Type of handle in the selection</typeparam>
    public class HandleSelectionChangedEventArgs<THandle> : EventArgs where THandle : Handle
    {
        public HandleSelectionChangedEventArgs()
        {
        }

        /// <summary>
        /// Every collection starts null because this constructor fills none of them, so handlers
        /// must allow for a missing list.
        /// </summary>
        public ICollection<HandleOrderPair<THandle>> AddedItems { get; set; }

        public ICollection<HandleOrderPair<THandle>> RemovedItems { get; set; }

        public ICollection<HandleOrderPair<THandle>> FilteredAddedItems { get; set; }

        public ICollection<HandleOrderPair<THandle>> FilteredRemovedItems { get; set; }

        public bool UpdateEditOrder { get; set; }
    }
}
