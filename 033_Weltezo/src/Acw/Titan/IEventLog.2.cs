using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Provides access to Titan event log messages. Allows you to get the messages and receive notification of
    /// when messages are added
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IEventLogNotifications))]
    public interface IEventLog
    {
        /// <summary>
        /// Returns a list of all log entry Ids
        /// </summary>
        List<Guid> LogEntryIds { [OperationContract]get; }
        /// <summary>
        /// returns the log entry with the given id
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]        
        AcwEventLogEntry GetLogEntry(Guid id);

        /// <summary>
        /// Returns a list of all messages in the log
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwEventLogEntry> GetAllLogEntries();

        /// <summary>
        /// Returns a list of all messages that have been registered
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwEventLogEntry> GetRegisteredLogMessages();

        /// <summary>
        /// Adds a log entry
        /// </summary>
        /// <param name="entry">message id or a registered message</param>
        /// <returns>the newly generated id for the log entry</returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        Guid AddLogEntry(AcwEventLogEntry entry);

        /// <summary>
        /// Clears all log messages
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ClearLog();

        /// <summary>
        /// Registers a client id for notifications (add, acknowledge)
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void RegisterForNotifications(AcwClientId clientId);

        /// <summary>
        /// Unregisters a client id from notifications (add, acknowledge)
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void UnRegisterForNotifications(AcwClientId clientId);

        /// <summary>
        /// Marks the specified id as acknowledged
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void AcknowledgeEvent(Guid id, string userId);
    }

    /// <summary>
    /// Defines methods for listening to event log events
    /// </summary>
    public interface IEventLogNotifications
    {
        /// <summary>
        /// Occurs after a log entry has been added
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LogEntryAdded(Guid entryId);

        /// <summary>
        /// Occurs after a log entry has been acknowledged
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LogEntryAcknowledged(Guid id);
    }
}
