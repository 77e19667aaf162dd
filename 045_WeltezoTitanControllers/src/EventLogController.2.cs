/*
 * Keeps a cache of event log entry state objects keyed by Guid, and fills each one by fetching its
 * entry from the Titan event log service. Assigning a session subscribes to its connect and
 * disconnect events. Connecting gets a client from the session that is registered for
 * notifications, and disconnecting drops that client. While a client is held, each entry-added
 * callback raises LogChanged. The session is also passed down to every child controller that
 * implements ITitanController.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.General.ExceptionHandling;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;


using Weltezo.Acw.Titan.Clients;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Service callbacks such as LogEntryAdded are not posted to the synchronization context, so
	/// LogChanged may fire on a callback thread.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	public class EventLogController : InfoController<Guid>, ITitanController
	{
		#region Fields
		private Session.ITitanSession session;
		private TitanClientAdaptor<IEventLog, IEventLogNotificationsEvents> titanEventLogClient;
		#endregion

		#region Construction
		public EventLogController()
			: base(true)
		{
			RegisterInterfaces();
		}
		#endregion

		#region Overrides
		protected override StateInfo CreateInfoItem()
		{
			return new EventLogEntryStateInfo();
		}

		/// <summary>
		/// With no client held, TitanEventLog is null and the item is left unchanged. A not-found
		/// fault means the entry is gone, so the item is removed through InfoItemDeleted. Other
		/// communication failures only log a warning and keep the old data.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(Guid id, StateInfo info)
		{
			if (TitanEventLog != null)
			{
				try
				{
					EventLogEntryStateInfo entryInfo = (EventLogEntryStateInfo)info;
					entryInfo.LogEntry = TitanEventLog.GetLogEntry(id);

					entryInfo.OnUpdated();
				}
				catch (FaultException<TitanNotFoundException> nfe)
				{
					ExceptionManager.LogException(nfe, TraceEventType.Information);

					InfoItemDeleted(id);
				}
				catch (CommunicationException ce)
				{
					ExceptionManager.LogException(ce, TraceEventType.Warning);
				}
			}
		}
		#endregion

		#region Registration Interfaces

		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("EventLog.Controller", this);
		}

		protected override void RefreshProperties()
		{
		}
		#endregion

		#region XML Properties

		public override string XmlNodeName
		{
			get
			{
				return "eventLogController";
			}
		}

		#endregion

		#region Query Methods

		public EventLogEntryStateInfo GetLogEntry(Guid id)
		{
			return GetInfoItem(id) as EventLogEntryStateInfo;
		}

		/// <summary>
		/// Reads from the service rather than the cache, so it needs a connected session; without
		/// one TitanEventLog is null.
		/// </summary>
		public IEnumerable<Guid> GetAllLogEntryIds()
		{
			return TitanEventLog.LogEntryIds;
		}

		#endregion

		#region Notification Events

		public event EventHandler LogChanged = null;

		#endregion

		#region Notification Event Handler

		/// <summary>
		/// Subscribers get no entry details and must query the entries again.
		/// </summary>
		private void EventLogEvents_LogAdded(object sender, LogEntryAddedEventArgs e)
		{
			if (LogChanged != null)
				LogChanged(this, EventArgs.Empty);
		}
		#endregion

		#region ISession Implementation

		public AcwClientId Client
		{ get { return Session.ClientId; } }

		public Session.ITitanSession Session
		{
			get { return session; }
			// The old session is unhooked first so its events no longer reach this controller.
			// Assigning a session does not create a client; that waits for its next Connected
			// event.
			set
			{
				if (session != null)
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}

				session = value;

				if (session != null)
				{
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}

				foreach (Controller child in this.childControllers)
					if (child is ITitanController)
						((ITitanController)child).Session = value;

			}
		}

		#region Titan Components
		/// <summary>
		/// Gets or sets the client object for the event log.
		/// </summary>
		/// <remarks>
		/// Default constructs will look at the session and create / or get the current event log client from the session.
		/// 
		/// Useful for test cases.
		/// By setting this, after the contructor is called, but before the Session is defined for this EventLogController, it will use this client.
		/// </remarks>
		protected TitanClientAdaptor<IEventLog, IEventLogNotificationsEvents> EventLogClient
		{
			get { return titanEventLogClient; }
			set
			{
				// Skipping an identical assignment avoids subscribing the handler twice to the
				// same client's LogEntryAdded.
				if (titanEventLogClient != value)
				{
					if (titanEventLogClient != null)
						titanEventLogClient.CallbackEvents.LogEntryAdded -= EventLogEvents_LogAdded;

					titanEventLogClient = value;

					if (titanEventLogClient != null)
						titanEventLogClient.CallbackEvents.LogEntryAdded += EventLogEvents_LogAdded;
				}
			}
		}

		/// <summary>
		/// Gets the event log interface for the current session.
		/// </summary>
		/// 
		public virtual IEventLog TitanEventLog
		{
			get
			{
				if (EventLogClient != null)
					return EventLogClient.Client;
				else
					return null;
			}
		}

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// Both lambdas pass the session's ClientId, so the service registers and unregisters
			// notifications for this client. Assigning through the property subscribes
			// LogEntryAdded.
			this.EventLogClient = Session.GetClient<IEventLog, IEventLogNotificationsEvents>(
				client => client.RegisterForNotifications(Session.ClientId),
				client => client.UnRegisterForNotifications(Session.ClientId));
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			EventLogClient = null;
		}
		#endregion
		#endregion
	}
}
