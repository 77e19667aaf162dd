/*
 * Contract for restore points and undo and redo. It requires a session and a duplex callback
 * channel, through which clients registered with RegisterForNotifications receive
 * IUndoNotifications. Undo and Redo take an AcwRestorePoint, the type that
 * GetAvailableRestorePoints and GetNextUndo return. Creating a restore point needs a transaction
 * token.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
  [ServiceContract(CallbackContract = typeof (IUndoNotifications), SessionMode = SessionMode.Required)]
  public interface IUndo : IAcwServiceKeepAlive
  {
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateRestorePoint(AcwTransactionToken token, AcwProgrammerIdPair programmerIds);

        [OperationContract]
        [FaultContract(typeof (TitanException))]
        void CreateEmptyRestorePoint(AcwTransactionToken token);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteRestorePoint(int restorePointId, System.Guid transactionId,AcwClientId clientId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Undo(AcwRestorePoint restorePoint, AcwClientId clientId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Redo(AcwRestorePoint restorePoint, AcwClientId clientId);

        /// <summary>
        /// WCF needs a unique operation name for each operation in a contract, so this overload of
        /// Undo is exposed on the wire as UndoTransaction.
        /// </summary>
        [OperationContract(Name = "UndoTransaction")]
        [FaultContract(typeof(TitanException))]
        void Undo(AcwTransactionToken token, System.Guid transactionId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    IEnumerable<AcwRestorePoint> GetAvailableRestorePoints(int maximumNumberOfSteps);

    [OperationContract]
    [FaultContract(typeof (TitanException))]
    int GetMaximumNumberOfAvailableRestorePoints();

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    int SetMaximumNumberOfUndoStepsBeforeRedoStopsWorking(int limit);

    [OperationContract]
    [FaultContract(typeof (TitanException))]
    AcwRestorePoint GetNextUndo(AcwClientId clientId, int userId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    AcwRedoIdPair GetNextRedo(AcwClientId clientId, int userId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void RegisterForNotifications(AcwClientId clientId);

    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void UnRegisterForNotifications(AcwClientId clientId);
  }

  /// <summary>
  /// Both callbacks are one-way, so the service does not wait for a registered client to process
  /// them.
  /// </summary>
  public interface IUndoNotifications
  {
    [OperationContract(IsOneWay = true)]
    void TransactionAdded(AcwRestorePoint info);

    [OperationContract(IsOneWay = true)]
    void TransactionsChanged();
  }
}
