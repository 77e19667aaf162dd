/*
 * Shared enums for property data types, restore modes, programmer kinds, live playback states,
 * intensity master properties and set-list changes come first, followed by IUndo, a session-based
 * WCF contract for restore points. IUndo creates, deletes and lists restore points, caps their
 * number, and steps undo and redo for a client and user. It inherits IAcwServiceKeepAlive and
 * names IUndoNotifications as its callback contract, whose two one-way operations push news of an
 * added transaction or of changed transactions back to clients. Every IUndo operation declares
 * TitanException as a fault contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.IntensityMasters;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.Acw.Titan.Playbacks;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Values are implicit, running from IntegerValue = 0 to Object = 6, so inserting a member
    /// shifts the value of every member after it.
    /// </summary>
    public enum PropertyDataTypes
    {
        IntegerValue,
        StringValue,
        BooleanValue,
        FloatValue,
        DoubleValue,
        IntegerListValue,
        Object
    }

    public enum RestoreMode
    {
        ClearBeforeRestore,
        OverwriteProgrammer,
        Full
    }

    public enum ProgrammerType
    {
        Programmer,
        Flash,
        Swop,
        Highlight,
        KeyFrameProgrammer,
        Preset,
        RestorePoint,
        ABProgrammer,
        BlindProgrammer,
        FindFixture
    }

    public enum LivePlaybackStates
    {
        Stopped,
        Running,
        Paused,
        Disabled,
        Fading,
        ManualCrossfade,
    }

    public enum IntensityMasterProperties
    {
        /// <summary>
        /// Scale is set to 1 and Value follows as 2; no member is 0, so
        /// default(IntensityMasterProperties) is not a named value.
        /// </summary>
        Scale = 1, Value
    }

    public enum SetListUpdatePropertyType
    {
        SetList,
        Track
    }

    public enum SetListTrackChangeType
    {
        Created,
        Deleted,
        Updated,
        Moved,
    }

}

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// SessionMode.Required rejects bindings without sessions, and the callback contract makes the
    /// channel duplex so the service can call IUndoNotifications on the connected client.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IUndoNotifications))]
    public interface IUndo : IAcwServiceKeepAlive
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        int CreateRestorePoint(AcwTransactionToken token, AcwProgrammerIdPair programmerIds);

        [OperationContract, FaultContract(typeof(TitanException))]
        void CreateEmptyRestorePoint(AcwTransactionToken token);

        [OperationContract, FaultContract(typeof(TitanException))]
        void DeleteRestorePoint(int restorePointId, Guid transactionId, AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void DeleteRestorePoints(IEnumerable<AcwRestorePoint> restorePoints, AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void Undo(AcwRestorePoint restorePoint, AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void Redo(AcwRestorePoint restorePoint, AcwClientId clientId);

        /// <summary>
        /// WCF needs a unique operation name per contract, so this overload of Undo is exposed as
        /// UndoTransaction. Without the Name it would clash with the restore-point Undo above, and
        /// the contract would fail to load.
        /// </summary>
        [OperationContract(Name = "UndoTransaction"), FaultContract(typeof(TitanException))]
        void Undo(AcwTransactionToken token, Guid transactionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        IEnumerable<AcwRestorePoint> GetAvailableRestorePoints(int maximumNumberOfSteps);

        [OperationContract, FaultContract(typeof(TitanException))]
        int GetMaximumNumberOfAvailableRestorePoints();

        [OperationContract, FaultContract(typeof(TitanException))]
        int SetMaximumNumberOfUndoStepsBeforeRedoStopsWorking(int limit);

        [OperationContract, FaultContract(typeof(TitanException))]
        AcwRestorePoint GetNextUndo(AcwClientId clientId, int userId);

        [OperationContract, FaultContract(typeof(TitanException))]
        AcwRedoIdPair GetNextRedo(AcwClientId clientId, int userId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void RegisterForNotifications(AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void UnRegisterForNotifications(AcwClientId clientId);
    }

    public interface IUndoNotifications
    {
        /// <summary>
        /// One-way operations must return void, and the service does not wait for the client to
        /// handle them.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TransactionAdded(AcwRestorePoint info);

        [OperationContract(IsOneWay = true)]
        void TransactionsChanged();
    }
}
