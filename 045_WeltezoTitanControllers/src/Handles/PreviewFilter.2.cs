/*
 * Records selection changes without applying them. Every Filter call sets skip to true and passes
 * the item to HandleSelection's TrackItemAdded or TrackItemOut, which update two UniqueLists of
 * added and removed pairs. Show then marks each recorded handle as preview-selected or
 * preview-deselected under SelectionId, and Clear empties both lists. None of the Can checks ever
 * refuses.
 */
using System.Collections.Generic;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles
{
    internal class PreviewFilter<THandle> : ISelectionFilter<THandle> where THandle : Handle
    {
        public PreviewFilter()
        {
            this.AddedItems = new UniqueList<HandleOrderPair<THandle>>();
            this.RemovedItems = new UniqueList<HandleOrderPair<THandle>>();
            // The preview state set by Show is keyed by this id. Assign a different value before
            // calling Show to mark handles under another id.
            this.SelectionId = "ProgrammerSelection";
        }

        #region ISelectionFilter implementation

        public ICollection<HandleOrderPair<THandle>> AddedItems { get; protected set; }
        public ICollection<HandleOrderPair<THandle>> RemovedItems { get; protected set; }

        public void Show()
        {
            // Added items are marked first, then removed items. A handle in both lists ends up
            // DeSelected.
            foreach (var item in this.AddedItems)
            {
                item.Handle.SetPreviewSelected(this.SelectionId, PreviewState.Selected);
            }
            foreach (var item in this.RemovedItems)
            {
                item.Handle.SetPreviewSelected(this.SelectionId, PreviewState.DeSelected);
            }
        }

        public string SelectionId { get; set; }

        /// <summary>
        /// Clears this filter
        /// </summary>
        public void Clear()
        {
            this.AddedItems.Clear();
            this.RemovedItems.Clear();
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

        public bool CanRandomize(HandleOrderPair<THandle> item, Weltezo.Acw.Titan.FixtureLocation itemLocation)
        {
            return true;
        }



        public void Filter(HandleOrderPair<THandle> item, ref bool selected, out bool skip)
        {
            // Skip is reported for every item, whether it is being selected or deselected.
            skip = true;
            if (selected)
            {
                HandleSelection<THandle>.TrackItemAdded(item, this.AddedItems, this.RemovedItems);
            }
            else
            {
                HandleSelection<THandle>.TrackItemOut(item, this.AddedItems, this.RemovedItems);
            }
        }

        /// <summary>
        /// The index is ignored; tracking depends only on the item and the selected flag.
        /// </summary>
        public void Filter(HandleOrderPair<THandle> item, int index, ref bool selected, out bool skip)
        {
            this.Filter(item, ref selected, out skip);
        }
        #endregion
    }
}
