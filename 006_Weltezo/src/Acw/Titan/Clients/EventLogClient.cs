namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Carries the id of the newly added entry. Fetch the entry itself with GetLogEntry.
    /// </summary>
    public class LogEntryAddedEventArgs : System.EventArgs
    {
        
        private System.Guid entryId;
        public virtual System.Guid EntryId
        {
            get
            {
                return this.entryId;
            }
            set
            {
                this.entryId = value;
            }
        }
    }

    /// <summary>
    /// Carries the id of the entry that was acknowledged.
    /// </summary>
    public class LogEntryAcknowledgedEventArgs : System.EventArgs
    {
        
        private System.Guid id;
        public virtual System.Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
    }

    /// <summary>
    /// Duplex proxy for the system event log. Notifications arrive concurrently on WCF threads, so
    /// handlers must marshal to the UI thread themselves.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class EventLogClient : Weltezo.Acw.AcwSessionDuplexClientBase<IEventLog>, IEventLog, IEventLogNotificationsEvents, IEventLogNotifications
    {
        /// <summary>
        /// Binding and endpoint must be set before Channel is first used.
        /// </summary>
        public EventLogClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public EventLogClient()
        {
        }
        
        /// <summary>
		/// A list of all the log entry identifiers
		/// </summary>
		public virtual System.Collections.Generic.List<System.Guid> LogEntryIds
        {
            get
            {
                // Each read returns a new list from the service.
                return this.Channel.LogEntryIds;
            }
        }
        
        /// <summary>
		/// True to log exceptions to the event log, false to only log them to the local
		/// console.
		/// </summary>
		public virtual bool ExceptionLogToEventLog
        {
            get
            {
                return this.Channel.ExceptionLogToEventLog;
            }
            set
            {
                // The setting is written on the service, so it affects every client of that log,
                // not just this proxy.
                this.Channel.ExceptionLogToEventLog = value;
            }
        }

        public event System.EventHandler<LogEntryAddedEventArgs> LogEntryAdded;

        public event System.EventHandler<LogEntryAcknowledgedEventArgs> LogEntryAcknowledged;

        /// <summary>
		/// Gets a log entry from the log
		/// </summary>
		/// <param name="id">The identifier of the entry to get</param>
		/// <returns></returns>
		public virtual AcwEventLogEntry GetLogEntry(System.Guid id)
        {
            return this.Channel.GetLogEntry(id);
        }
        
        /// <summary>
		/// Gets a collection of all the log entries
		/// </summary>
		/// <returns></returns>
		public virtual List<AcwEventLogEntry> GetAllLogEntries()
        {
            return this.Channel.GetAllLogEntries();
        }
        
        /// <summary>
		/// Gets all the log entries that are registered to be displayed
		/// </summary>
		/// <returns></returns>
		public virtual List<AcwEventLogEntry> GetRegisteredLogMessages()
        {
            return this.Channel.GetRegisteredLogMessages();
        }
        
        /// <summary>
		/// Adds a log entry to the event log
		/// </summary>
		/// <param name="entry">The log entry to add</param>
		/// <returns>The identfier of the entry added</returns>
		public virtual System.Guid AddLogEntry(AcwEventLogEntry entry)
        {
            return this.Channel.AddLogEntry(entry);
        }
        
        /// <summary>
		/// Clears all log entries from the event log
		/// </summary>
		public virtual void ClearLog()
        {
            this.Channel.ClearLog();
        }
        
        /// <summary>
		/// Registers the specified accessor for notifications when log entries are added or
		/// acknowledged or the log is cleared
		/// </summary>
		public virtual void RegisterForNotifications(AcwClientId clientId)
        {
            // LogEntryAdded and LogEntryAcknowledged are only raised after this registration.
            this.Channel.RegisterForNotifications(clientId);
        }
        
        /// <summary>
		/// Unregister from notifications when log entries are added or acknowledged or the
		/// log is cleared
		/// </summary>
		public virtual void UnRegisterForNotifications(AcwClientId clientId)
        {
            this.Channel.UnRegisterForNotifications(clientId);
        }
        
        /// <summary>
		/// Acknowledges the event for the specified entry and user identifier in the event
		/// log
		/// </summary>
		/// <param name="id">The id of the entry to acknowledge</param>
		/// <param name="userId">The user acknowledging the entry</param>
		public virtual void AcknowledgeEvent(System.Guid id, string userId)
        {
            this.Channel.AcknowledgeEvent(id, userId);
        }
        /// <summary>
        /// Service callback that raises LogEntryAdded. Handler faults are caught so the channel
        /// stays usable.
        /// </summary>
        void IEventLogNotifications.LogEntryAdded(System.Guid entryId)
        {
            try
            {
                if ((this.LogEntryAdded != null))
                {
                    LogEntryAddedEventArgs e = new LogEntryAddedEventArgs();
                    e.EntryId = entryId;
                    this.LogEntryAdded(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
        /// <summary>
        /// Service callback that raises LogEntryAcknowledged. Handler faults are caught so the
        /// channel stays usable.
        /// </summary>
        void IEventLogNotifications.LogEntryAcknowledged(System.Guid id)
        {
            try
            {
                if ((this.LogEntryAcknowledged != null))
                {
                    LogEntryAcknowledgedEventArgs e = new LogEntryAcknowledgedEventArgs();
                    e.Id = id;
                    this.LogEntryAcknowledged(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
    }
}
