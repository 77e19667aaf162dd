using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Implements commands that will populate the passed in containers with unique items as they are added
    /// to the <see cref="HandleSelection"/> or removed from it.
    /// </summary>
    /// <typeparam name="THandle">Type of handle to manage</typeparam>
    /// <remarks>
    /// This implentation assumes only items that are in Titan proper or in HandleSelection.Preview can be in
    /// the sets.
    /// </remarks>
    internal class PreviewFilter<THandle> : ISelectionFilter<THandle> where THandle : Handle
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of PreviewFilter
        /// </summary>
        public PreviewFilter()
        {
            // Unique lists, so an item recorded twice is listed once.
            this.AddedItems = new UniqueList<HandleOrderPair<THandle>>();
            this.RemovedItems = new UniqueList<HandleOrderPair<THandle>>();
            // Shows under the programmer selection id unless SelectionId is changed before Show.
            this.SelectionId = Handle.ProgrammerSelection;
        }
        #endregion

        #region members
        /// <summary>
        /// The collection to store added items
        /// </summary>
        public ICollection<HandleOrderPair<THandle>> AddedItems { get; protected set; }
        /// <summary>
        /// The collection to store removed items
        /// </summary>
        public ICollection<HandleOrderPair<THandle>> RemovedItems { get; protected set; }
        #endregion members

        #region Methods

        /// <summary>
        /// Shows the selected handles in the set
        /// </summary>
        /// <remarks>
        /// This function has the same job as <see cref="HandleSelection.Preview()"/> however this method
        /// provides a customized Selection Id through the <see cref="SelectionId"/> property.
        /// </remarks>
        public void Show()
        {
            // Added items are marked before removed ones.
            foreach(var handle in this.AddedItems)
            {
                handle.Handle.SetPreviewSelected(this.SelectionId, PreviewState.Selected);
            }

            foreach (var handle in this.RemovedItems)
            {
                handle.Handle.SetPreviewSelected(this.SelectionId, PreviewState.DeSelected);
            }
        }

        public string SelectionId { get; set; }

        public void Clear()
        {
            this.AddedItems.Clear();
            this.RemovedItems.Clear();
        }
        #endregion methods

        #region ISelectionFilter<THandle> Members

        public event EventHandler Invalidated;

        protected void RaiseInvalidated()
        {
            if (this.Invalidated != null)
            {
                this.Invalidated(this, EventArgs.Empty);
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
            // Unlike the other filters, this one sets skip for every item. It leaves selected
            // unchanged and records the item as added or removed.
            skip = true;
            if (selected)
            {
                // Try to remove the order pair to make sure we don't insert duplicates
                HandleSelection<THandle>.TrackItemAdded(item, this.AddedItems, this.RemovedItems);
            }
            else
            {
                // Try to remove the order pair to make sure we don't insert duplicates
                HandleSelection<THandle>.TrackItemOut(item, this.AddedItems, this.RemovedItems);
            }
        }

        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            // The index is ignored; items are recorded by their order pair alone.
            this.Filter(item, ref selected, out skip);
        }

        public IEnumerable<HandleOrderPair<THandle>> Filter(IEnumerable<HandleOrderPair<THandle>> selection)
        {
            return selection;
        }

        public void FilterIndex(HandleOrderPair<THandle> item, float maxX, float maxY, ref int index)
        {
        }
        #endregion
    }
}
