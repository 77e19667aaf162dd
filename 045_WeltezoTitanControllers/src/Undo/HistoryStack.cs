/*
 * Holds undo restore points with the newest at index 0, capped at HistoryLength entries (21 by
 * default). AddToTop inserts at the front and prunes the oldest, and it passes the underlying
 * list's ItemRemoved event on to subscribers.
 */
using System.Collections;
using System.Collections.Generic;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Undo
{
    public class HistoryStack : IEnumerable<RestorePointData>
    {
        protected readonly NotifyList<RestorePointData> List = new NotifyList<RestorePointData>();
        private int historyLength = 21;

        public int Count => List.Count;

        public int HistoryLength
        {
            get => historyLength;
            set
            {
                if (value != historyLength)
                {
                    historyLength = value;
                    // Changing the length prunes at once. Going from 21 to 10 while holding 21
                    // entries removes the 11 oldest.
                    PruneStack();
                }
            }
        }

        public event NotifyList<RestorePointData>.ItemHandler ItemRemoved
        {
            add => List.ItemRemoved += value;
            remove => List.ItemRemoved -= value;
        }

        /// <summary>
        /// An item whose RestorePointId is 0 takes the id of the newest entry with a non-zero one.
        /// With ids 0, 0, 7 from the top, it becomes 7.
        /// </summary>
        public void AddToTop(RestorePointData item)
        {
            // iterate through cue stack until we find a restore point containing an cue id
            for (int i = 0; i < List.Count && item.RestorePointId == 0; i++)
            {
                item.RestorePointId = List[i].RestorePointId;
            }

            List.Insert(0, item);
            PruneStack();
        }

        public void Clear()
        {
            List.Clear();
        }

        private void PruneStack()
        {
            if (Count > HistoryLength)
            {
                // Removes everything from index HistoryLength to the end, which are the oldest
                // entries.
                List.RemoveRange(HistoryLength, Count - HistoryLength);
            }
        }

        public bool TryGetNextUndo(out RestorePointData restorePoint)
        {
            // Returns the newest entry without removing it.
            if (Count > 0)
            {
                restorePoint = List[0];
                return true;
            }
            
            restorePoint = null;
            return false;
        }

        public void DeleteRestorePointData(int stackPosition)
        {
            // Removes the newest stackPosition entries; passing 2 drops indices 0 and 1.
            List.RemoveRange(0, stackPosition);
        }

        public IEnumerator<RestorePointData> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }
}
