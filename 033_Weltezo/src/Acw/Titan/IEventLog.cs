namespace Weltezo.Acw.Titan
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// The EventLog interface.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IEventLogNotifications))]
    public interface IEventLog
    {
        #region Public Properties

        /// <summary>
        /// Gets the log entry ids.
        /// </summary>
        List<Guid> LogEntryIds
        {
            // The accessor is exposed as the operation get_LogEntryIds and, unlike the other log
            // operations, declares no fault contract. Each call returns a fresh copy that does not
            // track later additions or ClearLog, so an id read here can be gone by the time it is
            // passed to GetLogEntry.
            [OperationContract]
            get;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the log entry.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// The log entry
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwEventLogEntry GetLogEntry(Guid id);

        /// <summary>
        /// Gets the log entry.
        /// </summary>
        /// <returns>
        /// All events registered in the event log
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwEventLogEntry> GetAllLogEntries();

        /// <summary>
        /// Gets all known log messages
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwEventLogEntry> GetRegisteredLogMessages();

        /// <summary>
        /// Adds a log entry.
        /// </summary>
        /// <param name="entry">
        /// The entry.
        /// </param>
        /// <returns>
        /// The event id
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Guid AddLogEntry(AcwEventLogEntry entry);

        /// <summary>
        /// Clears the log.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ClearLog();

        /// <summary>
        /// The register for notifications.
        /// </summary>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RegisterForNotifications(AcwClientId clientId);

        /// <summary>
        /// The un register for notifications.
        /// </summary>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnRegisterForNotifications(AcwClientId clientId);

        /// <summary>
        /// The acknowledge event.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="userId">
        /// The user Id.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AcknowledgeEvent(Guid id, string userId);

        /// <summary>
        /// Instructs the server either to log all exceptions or only log exceptions the client tells it to.
        /// </summary>
        bool ExceptionLogToEventLog
        {
            // The getter and setter are separate operations, get_ExceptionLogToEventLog and
            // set_ExceptionLogToEventLog. Each is a full round trip with its own fault contract,
            // and renaming the property changes both operation names.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
            // The setter is request-reply, not one-way like the callback operations. The client
            // therefore blocks until the server accepts the value or returns a TitanException
            // fault.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            set;
        }

        #endregion
    }


    /// <summary>
    /// The Event Log Callback Interface.
    /// </summary>
    public interface IEventLogNotifications
    {
        #region Public Methods and Operators

        /// <summary>
        /// The log entry added.
        /// </summary>
        /// <param name="entryId">
        /// The entry id.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void LogEntryAdded(Guid entryId);

        /// <summary>
        /// The log entry acknowledged.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void LogEntryAcknowledged(Guid id);

        #endregion
    }
}
