/*
 * Keeps the undo history as a list with the newest restore point at index 0, capped at
 * HistoryLength entries. It also defines the restore point record, which carries per-controller
 * undo data and custom panel actions. Adding a point inserts it at the top and then trims from the
 * old end. Undo reads the top entry without removing it, and DeleteRestorePointData drops a given
 * number of the newest entries. ItemRemoved subscribers are attached directly to the underlying
 * list.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Undo
{
    public class HistoryStack : IEnumerable<RestorePointData>
    {
        protected readonly NotifyList<RestorePointData> List = new NotifyList<RestorePointData>();

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// The default cap is 21 entries. Changing HistoryLength prunes at once, so lowering it
        /// drops the oldest entries immediately.
        /// </summary>
        private int historyLength = 21;

        public int HistoryLength
        {
            get { return historyLength; }
            set
            {
                if (value != historyLength)
                {
                    historyLength = value;
                    PruneStack();
                }
            }
        }

        public event NotifyList<RestorePointData>.ItemHandler ItemRemoved
        {
            add
            {
                List.ItemRemoved += value;
            }
            remove
            {
                List.ItemRemoved -= value;
            }
        }

        public void AddToTop(RestorePointData item)
        {
            // A point with id 0 takes the id of the first entry from the top whose id is non-zero,
            // or stays 0 if there is none. For example, ids [0, 7, 5] give 7.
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
            // Entries beyond HistoryLength sit at the end of the list, so they are the oldest. For
            // example, 23 entries with a length of 21 removes indexes 21 and 22.
            if (Count > HistoryLength)
            {
                List.RemoveRange(HistoryLength, Count - HistoryLength);
            }
        }

        public bool TryGetNextUndo(out RestorePointData restorePoint)
        {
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
            // Removes the top stackPosition entries, which are the newest. A value of 0 removes
            // nothing.
            List.RemoveRange(0, stackPosition);
        }

        public IEnumerator<RestorePointData> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.List.GetEnumerator();
        }
    }
}
namespace Weltezo.Titan.Controllers.Undo
{
    public class RestorePointData : AcwRestorePoint
    {
        /// <summary>
        /// Undo data, keyed by the controller instance it belongs to.
        /// </summary>
        private Dictionary<IUndoController, IUndoData> pluginData = new Dictionary<IUndoController, IUndoData>();
        private List<Action> customPanelActions = new List<Action>();

        /// <summary>
        /// ProgrammerId and ProgrammerPlaybackId both receive programmerId.
        /// </summary>
        public RestorePointData(Guid transactionId, int titanId, AcwRestoreType type, int programmerId, int programmerCueId)
        {
            base.RestorePointId = titanId;
            base.Type = type;
            ProgrammerId = programmerId;
            base.ProgrammerPlaybackId = programmerId;
            base.ProgrammerCueId = programmerCueId;
            base.TransactionId = transactionId;
        }

        public RestorePointData(AcwRestorePoint acwRestorePoint, int programmerId, int programmerCueId)
            : this(acwRestorePoint.TransactionId, acwRestorePoint.RestorePointId, acwRestorePoint.Type, programmerId, programmerCueId)
        {
        }

        /// <summary>
        /// Builds a new base object on each read, copying the id, type, playback and cue id.
        /// Changes to the returned object do not affect this point.
        /// </summary>
        public AcwRestorePoint Acw
        {
            get
            {
                return new AcwRestorePoint()
                {
                    RestorePointId = this.RestorePointId,
                    Type = this.Type,
                    ProgrammerPlaybackId = this.ProgrammerPlaybackId,
                    ProgrammerCueId = this.ProgrammerCueId
                };
            }
        }

        public int ProgrammerId { get; set; }

        public Dictionary<IUndoController, IUndoData> Data
        {
            get { return pluginData; }
        }

        public Guid RedoTransactionId { get; set; }

        public List<Action> CustomPanelActions
        {
            get { return customPanelActions; }
        }
    }
}
