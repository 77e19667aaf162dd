/*
 * Extends the ACW restore point with data kept on the controller side: a programmer id, a redo
 * transaction id, undo data for each controller and a list of custom panel actions. Acw builds a
 * plain AcwRestorePoint copy of the shared fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Undo
{
    [DebuggerDisplay("{RestorePointId} {TransactionId} {Type}")]
    public class RestorePointData : AcwRestorePoint
    {
        private readonly Dictionary<IUndoController, IUndoData> pluginData = new Dictionary<IUndoController, IUndoData>();
        private readonly List<Action> customPanelActions = new List<Action>();

        public RestorePointData(Guid transactionId, int titanId, AcwRestoreType type, int programmerId,
            int programmerCueId)
        {
            // The Titan id becomes RestorePointId, which HistoryStack.AddToTop replaces when it is
            // 0.
            RestorePointId = titanId;
            Type = type;
            ProgrammerId = programmerId;
            ProgrammerPlaybackId = programmerId;
            ProgrammerCueId = programmerCueId;
            TransactionId = transactionId;
        }

        public RestorePointData(AcwRestorePoint acwRestorePoint, int programmerId, int programmerCueId)
            : this(acwRestorePoint.TransactionId, acwRestorePoint.RestorePointId, acwRestorePoint.Type, programmerId, programmerCueId)
        { }

        /// <summary>
        /// Builds a new AcwRestorePoint on every read; ProgrammerId, RedoTransactionId, the undo
        /// data and the panel actions are left out.
        /// </summary>
        public AcwRestorePoint Acw => new AcwRestorePoint
                                          {
                                              TransactionId = TransactionId,
                                              RestorePointId = RestorePointId,
                                              Type = Type,
                                              ProgrammerPlaybackId = ProgrammerPlaybackId,
                                              ProgrammerCueId = ProgrammerCueId,
                                          };

        public int ProgrammerId { get; set; }

        /// <summary>
        /// Holds one undo data entry per IUndoController; the dictionary itself is exposed, so
        /// callers add and read entries on it directly.
        /// </summary>
        public Dictionary<IUndoController, IUndoData> Data => pluginData;

        public Guid RedoTransactionId { get; set; }

        public List<Action> CustomPanelActions => customPanelActions;
    }
}
