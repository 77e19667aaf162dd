/*
 * Keeps per-entry event-log state in step with the Titan event-log service. When a session
 * connects, the controller gets a service client that registers the session's client id for
 * notifications. The client's LogEntryAdded callback is raised again as LogChanged, and
 * disconnecting drops the client. New entries come from callers of AddLogEntry and from recorded
 * ObvolinException warnings, and both are queued on eventLogQueue before reaching the service.
 * UpdateInfoItemMarshalled fills each id's state item from the service, and WaitForAsync lets
 * callers wait until queued writes have been flushed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Service callbacks are not marshalled to the synchronization context of the thread that
    /// opened the channel, so LogChanged can be raised on a WCF worker thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class EventLogController : InfoController<Guid>, ITitanController, IDisposable
    {
        /// <summary>
        /// Holds pending service writes: AddLogEntry only queues work here, and WaitForAsync
        /// flushes it.
        /// </summary>
        protected readonly InvokeQueue eventLogQueue;

        public EventLogController()
            : base(true)
        {
            RegisterInterfaces();
            // Every exception recorded through the global manager is offered to
            // Manager_ExceptionRecorded, which decides whether it becomes an entry.
            ExceptionManager.Manager.ExceptionRecorded += Manager_ExceptionRecorded;

            // Create Notification Queue
            this.eventLogQueue = new InvokeQueue();
            // This handler is empty, so an exception thrown by queued work is ignored and never
            // reaches the caller of AddLogEntry.
            this.eventLogQueue.UnhandledException += (_, __) => { return; };
        }

        void Manager_ExceptionRecorded(object sender, ExceptionRecordedArgs e)
        {
            // Only ObvolinException instances recorded with the Warning or Information flag become
            // entries; Error, Critical and Verbose recordings are ignored.
            if (e != null && e.Exception != null && e.Exception is ObvolinException && (e.SeverityLevel & (TraceEventType.Warning | TraceEventType.Information)) != 0)
            {
                // Only the inner exception's message is kept as detail; the outer message becomes
                // the summary.
                string detail = e.Exception.InnerException != null ? e.Exception.InnerException.Message : string.Empty;
                // Warning wins when both flags are set, so Warning|Information maps to
                // AcwTraceEventType.Warning, and Information alone maps to Information.
                AcwTraceEventType severity = (e.SeverityLevel & TraceEventType.Warning) > 0 ? AcwTraceEventType.Warning : AcwTraceEventType.Information;

                AddLogEntry(AcwEventLogCategory.Unknown, e.Exception.Message, detail, severity);
            }

        }

        public void AddLogEntry(AcwEventLogCategory category, string summary, string detail, AcwTraceEventType severity)
        {
            // The delegate runs later from the queue, so the null check below sees the connection
            // state at that moment, not at the time of the call; entries whose turn comes while
            // disconnected are dropped.
            this.eventLogQueue.Invoke(delegate()
            {
                if (this.TitanEventLog == null)
                {
                    return;
                }

                // Entries written through this method never carry sensitive details.
                KeyValuePair<string, string>[] sensitiveDetails = new KeyValuePair<string,string>[0];
                this.TitanEventLog.AddLogEntry(new AcwEventLogEntry(category, summary, detail, severity, sensitiveDetails));
            });
        }

        protected override StateInfo CreateInfoItem()
        {
            return new EventLogEntryStateInfo();
        }

        /// <summary>
        /// Refreshes one item by id from the service. A not-found fault means the entry is gone, so
        /// the item is removed through InfoItemDeleted; a communication failure is only logged and
        /// leaves the old state in place.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(Guid id, StateInfo info)
        {
            if (this.TitanEventLog != null)
            {
                try
                {
                    // The cast relies on CreateInfoItem producing EventLogEntryStateInfo items.
                    EventLogEntryStateInfo entryInfo = (EventLogEntryStateInfo)info;
                    entryInfo.LogEntry = this.TitanEventLog.GetLogEntry(id);
                    entryInfo.OnUpdated();
                }
                catch (FaultException<TitanNotFoundException> fe)
                {
                    ExceptionManager.LogException(fe, TraceEventType.Information);
                    this.InfoItemDeleted(id);
                }
                catch (CommunicationException ce)
                {
                    ExceptionManager.LogException(ce, TraceEventType.Warning);
                }
            }
        }

        public override void RegisterInterfaces()
        {
            // Registers this controller with the provider under the key EventLog.Controller.
            this.Provider.RegisterProperty("EventLog.Controller", this);
        }

        protected override void RefreshProperties()
        {
        }

        public override string XmlNodeName
        {
            get
            {
                return "eventLogController";
            }
        }

        /// <summary>
        /// Returns null when the stored item is not an EventLogEntryStateInfo.
        /// </summary>
        public EventLogEntryStateInfo GetLogEntry(Guid id)
        {
            return this.GetInfoItem(id) as EventLogEntryStateInfo;
        }

        public IEnumerable<Guid> GetAllLogEntryIds()
        {
            // Reads the ids straight from the service, so it needs a connected session;
            // TitanEventLog is null otherwise.
            return this.TitanEventLog.LogEntryIds;
        }

        #region Notificaions Handling

        public event EventHandler LogChanged;

        /// <summary>
        /// LogChanged carries no entry data, so listeners re-read the ids and entries themselves.
        /// </summary>
        private void EventLogEvents_LogAdded(object sender, LogEntryAddedEventArgs e)
        {
            if (this.LogChanged != null)
            {
                this.LogChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region ITitanController Members

        private ITitanSession session;

        /// <summary>
        /// The associated client id
        /// </summary>
        public AcwClientId Client
        {
            // Reads through Session, so it needs a session to have been set.
            get { return this.Session.ClientId; }
        }

        /// <summary>
        /// The Titan Session
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                // Unhooking before hooking means that assigning the same session twice still
                // leaves one subscription per event.
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                // Pass down
                foreach (Controller item in this.childControllers)
                {
                    // Only child controllers that implement ITitanController receive the new
                    // session, and that includes null.
                    if (item is ITitanController)
                    {
                        ((ITitanController)item).Session = value;
                    }
                }
            }
        }

        private TitanClientAdaptor<IEventLog, IEventLogNotificationsEvents> titanEventLogClient;

        protected TitanClientAdaptor<IEventLog, IEventLogNotificationsEvents> EventLogClient
        {
            get
            {
                return this.titanEventLogClient;
            }
            set
            {
                // Subscriptions move only on a real change, so assigning the same client again
                // does not double-subscribe LogEntryAdded.
                if (this.titanEventLogClient != value)
                {
                    if (this.titanEventLogClient != null)
                    {
                        this.titanEventLogClient.CallbackEvents.LogEntryAdded -= this.EventLogEvents_LogAdded;
                    }

                    this.titanEventLogClient = value;

                    if (this.titanEventLogClient != null)
                    {
                        this.titanEventLogClient.CallbackEvents.LogEntryAdded += this.EventLogEvents_LogAdded;
                    }
                }
            }
        }

        /// <summary>
        /// Null while no client is held; AddLogEntry and UpdateInfoItemMarshalled check for this
        /// before calling the service.
        /// </summary>
        public virtual IEventLog TitanEventLog
        {
            get
            {
                if (this.EventLogClient != null)
                {
                    return this.EventLogClient.Client;
                }

                return null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // Both callbacks use the session's client id, so notifications are registered and
            // unregistered for this client.
            this.EventLogClient = this.Session.GetClient<IEventLog, IEventLogNotificationsEvents>((IEventLog c) => c.RegisterForNotifications(this.Session.ClientId), // Register for notifications
                                                           (IEventLog c) => c.UnRegisterForNotifications(this.Session.ClientId)); // Unregister
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the client through the setter also unhooks LogEntryAdded and makes
            // TitanEventLog return null.
            this.EventLogClient = null;
        }

        #endregion

        public override bool WaitForAsync(TimeSpan timeout)
        {
            bool ok;
            // The queue is flushed first and the base then gets the full timeout again, so the
            // total wait can approach twice the timeout; the base is waited on even when the flush
            // timed out.
            ok = this.eventLogQueue.Flush((int)timeout.TotalMilliseconds);
            return base.WaitForAsync(timeout) && ok;
        }

    }
}
