using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Session {


	/// <summary>
	/// Titan Session Adapter connects the <see cref="ISessionConnection"/> 
	/// with client interfaces
	/// </summary>
	public class TitanSessionAdapter : ITitanSession, ISessionInfo {



		ISessionConnection session;

		/// <summary>
		/// Gets or sets the Titan Session for this controller
		/// attaches and detaches events for us
		/// </summary>
		/// <value>The session.</value>
		public ISessionConnection Session {
			get { return session; }
			set {
				// Assigning the same session again does nothing, so listeners get no spurious
				// disconnect and connect pair and the clients already handed out stay alive.
				if(session != value) {
					// detach events
					if(session != null) {
						// Listeners hear about the disconnect before the clients are disposed, so
						// they can still unsubscribe from or release their clients. This runs even
						// when the old session was not connected, so a Disconnected may arrive
						// without an earlier Connected.
						try {
							// Manually Process the session disconnected event
							session_Disconnected(this, EventArgs.Empty);
						}
						catch(Exception exc) {
							ExceptionManager.LogException(exc, TraceEventType.Error);
						}
						// Clients belong to the outgoing session, and disposing them here means
						// none of them outlive it.
						DisposeAllClients();
						// After detaching, the old session can no longer reach this adapter's
						// listeners.
						session.Connected -= session_Connected;
						session.Disconnected -= session_Disconnected;
					}

					// assign
					session = value;

					// Attach events
					if(session != null) {
						// Handlers are attached before IsConnected is read, so a connect that
						// completes in between still reaches listeners.
						session.Connected += new EventHandler(session_Connected);
						session.Disconnected += session_Disconnected;

						// Manually Process the session connected event
						if(session.IsConnected) {
							// An already connected session will not raise Connected again, so
							// listeners are told here. A throwing listener is logged and does not
							// stop the assignment.
							try {
								session_Connected(this, EventArgs.Empty);
							}
							catch(Exception exc) {
								ExceptionManager.LogException(exc, TraceEventType.Error);
							}
						}
					}
				}
			}
		}




		/// <summary>
		/// Dispose the contained collection of all the remaining client adapters
		/// </summary>
		void DisposeAllClients() {
			// This locks the same list that GetClient adds to, so no client can be added while the
			// list is being enumerated.
			lock(clientAdaptors) {
				foreach(TitanClientAdaptorBase a in clientAdaptors) {
					if(a != null)
						a.Dispose();
				}
				// Clearing the list means each client is disposed only once, even if the session
				// changes again later.
				clientAdaptors.Clear();
			}
		}


		/// <summary>
		/// Handles the Disconnected event of the session control
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void session_Disconnected(object sender, EventArgs e) {
			try {
				// rebroadcast our event to all our listeners (not the controller's listeners)
				if(Disconnected != null) {
					// Each handler is called on its own, so one throwing listener does not stop
					// the rest. The sender is this adapter, not the session.
					foreach(EventHandler handler in Disconnected.GetInvocationList()) {
						try {
							handler.Invoke(this, EventArgs.Empty);
						}
						catch(Exception exc) {
							ExceptionManager.LogException(exc, TraceEventType.Error);
						}
					}
				}
			}
			catch(Exception exc) {
				ExceptionManager.LogException(exc, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Handles the Connected event of the session.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void session_Connected(object sender, EventArgs e) {
			// rebroadcast our event to all our listeners (not the controller's listeners)
			if(Connected != null) {
				// Handlers are invoked one by one, as in session_Disconnected, so a failing
				// listener is logged and the others still run.
				foreach(EventHandler handler in Connected.GetInvocationList()) {
					try {
						handler.Invoke(this, EventArgs.Empty);
					}
					catch(Exception exc) {
						ExceptionManager.LogException(exc, TraceEventType.Error);
					}
				}
			}
		}


		#region ITitanSession Members

		/// <summary>
		/// Occurs when connected to the server
		/// </summary>
		public event EventHandler Connected;

		/// <summary>
		/// Occurs when disconnected from the server
		/// </summary>
		public event EventHandler Disconnected;

		/// <summary>
		/// Gets a value indicating whether this instance is connected.
		/// </summary>
		/// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
		public bool IsConnected {
			get { return Session != null && Session.IsConnected; }
		}

		/// <summary>
		/// Gets or sets the name of the session (section) to join when we connect. 
		/// This can only be set before connection
		/// </summary>
		/// <value>The name of the section.</value>
		public string SectionName {
			// Without a session, reads return neutral defaults (null, AcwClientId.Empty, 0) and
			// writes are dropped, so values set before Session is assigned are lost.
			get { return Session == null ? default(string) : Session.SectionName; }
			set { if(Session != null) Session.SectionName = value; }
		}

		/// <summary>
		/// Gets or sets the section (session) version required. 
		/// This can only be set before connection
		/// </summary>
		/// <value>The section version.</value>
		public System.Version SectionVersion {
			get { return Session == null ? default(Version) : Session.SectionVersion; }
			set { if(Session != null) Session.SectionVersion = value; }
		}

		/// <summary>
		/// Gets or sets the client id for this client
		/// </summary>
		/// <value>The client id.</value>
		public AcwClientId ClientId {
			get { return Session == null ? AcwClientId.Empty : Session.ClientId; }
			set { if(Session != null) Session.ClientId = value; }
		}

		/// <summary>
		/// Gets or sets the id of the current user
		/// </summary>
		/// <value>The current user id.</value>
		public Int32 CurrentUserId {
			get { return Session == null ? (Int32)0 : Session.CurrentUserId; }
			set { if(Session != null) Session.CurrentUserId = value; }
		}

		/// <summary>
		/// Gets or sets the Client Role 
		/// </summary>
		/// <value>The client role.</value>
		public AcwShowSectionRoles Role {
			get { return Session == null ? default(AcwShowSectionRoles) : Session.Role; }
			set { if(Session != null) Session.Role = value; }
		}

		/// <summary>
		/// Gets the titan hub service for this client 
		/// hub to the panel.
		/// </summary>
		/// <value>The titan hub.</value>
		public ITitanHub TitanHub {
			get { return Session == null ? default(ITitanHub) : Session.TitanHub; }
		}

		/// <summary>
		/// Gets the ITitanHubClientNotifyEvents for this client
		/// Events from the hub.
		/// </summary>
		/// <value>The titan hub events.</value>
		public ITitanHubClientNotifyEvents TitanHubEvents {
			// The session itself is the event source, so this is null when no session is assigned.
			get { return Session; }
		}


		/// <summary>
		/// Creates a new service bound duplex proxy, and starts all the callback
		/// events for us
		/// </summary>
		/// <typeparam name="TContract">The type of the contract.</typeparam>
		/// <typeparam name="TCallbackEvents">The type of the callback events.</typeparam>
		/// <returns></returns>
		public TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction, Action<TContract> unsubscribeEventsAction)
				where TContract : class
				where TCallbackEvents : class {
			// Ask the session for a client
			var plug = Session.GetClient<TContract, TCallbackEvents>(subscribeEventsAction, unsubscribeEventsAction);

			// remember it
			lock(clientAdaptors) {
				// The client is tracked so that DisposeAllClients releases it when Session is
				// replaced, and callers must not use it after that. Session must be set before
				// calling.
				clientAdaptors.Add(plug);
			}
			return plug;
		}


		/// <summary>
		/// Creates a new service bound duplex proxy, Don't start all the 
		/// callback events as there are none for us
		/// </summary>
		/// <typeparam name="TContract">The type of the contract.</typeparam>
		/// <returns></returns>
		public TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>()
				where TContract : class {
			// Session must be set before calling. The client is tracked and disposed on a session
			// change, the same as the duplex overload.
			TitanClientAdaptor<TContract, INullInterface> plug = Session.GetClient<TContract>();
			lock(clientAdaptors) {
				clientAdaptors.Add(plug);
			}
			return plug;
		}

		// Saved Adapters: these are clients that have been given out from the session,
		// they are disposed when the session is replaced
		List<TitanClientAdaptorBase> clientAdaptors = new List<TitanClientAdaptorBase>();



		/// <summary>
		/// Gets the Id of this Session, this should be different for each connection
		/// </summary>
		/// <value>The id.</value>
		public string Id {
			get { return Session == null ? null : Session.Id; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is contactable, 
		/// the session may be connected to the server but if 
		/// the client notify's service is not contactable it may be due
		/// to the handshakes not being complete etc.
		/// </summary>
		/// <value><c>true</c> if this instance is contactable; otherwise, <c>false</c>.</value>
		public bool IsContactable {
			get { return Session != null && Session.IsContactable; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is connected on the hub level.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is hub  connected; otherwise, <c>false</c>.
		/// </value>
		public bool IsHubConnected {
			get { return Session != null && Session.IsHubConnected; }
		}

		/// <summary>
		/// Gets the titan server state information
		/// </summary>
		/// <value>The server info.</value>
		public AcwTitanNetServerInformation ServerInfo {
			get { return Session == null ? default(AcwTitanNetServerInformation) : Session.ServerInfo; }
		}

		/// <summary>
		/// Gets the State flags for the session, 
		/// these will be used to control which parts of the plugin/client are enabled
		/// whether we are to return to the login screen etc.
		/// </summary>
		/// <value>The state.</value>
		public TitanEngineController.StartupStates State {
			// With no session the state reads as Waiting rather than null.
			get { return Session == null ? TitanEngineController.StartupStates.Waiting : Session.State; }
		}


		/// <summary>
		/// Occurs when the session state changes. See <see cref="State"/>
		/// </summary>
		public event EventHandler StatusChanged;

		/// <summary>
		/// Creates the script token.
		/// </summary>
		/// <returns></returns>
		public AcwTransactionToken CreateScriptToken(string description = null) {
			return Session == null ? default(AcwTransactionToken) : Session.CreateScriptToken(description);
		}

		/// <summary>
		/// Creates the token.
		/// </summary>
		/// <param name="description">The description.</param>
		/// <returns></returns>
		public AcwTransactionToken CreateToken(string description = null) {
			return Session == null ? default(AcwTransactionToken) : Session.CreateToken(description);
		}

		/// <summary>
		/// Creates a script token to represent property edit session on a specified Titan ID.
		/// </summary>
		/// <param name="titanId">The Titan ID.</param>
		/// <param name="propertyId">The id of the property being edited.</param>
		/// <param name="description">The description.</param>
		/// <returns>An <see cref="AcwTransactionToken"/> that represents an open property edit session.</returns>
		public AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null) {
			return Session == null ? default(AcwTransactionToken) : Session.CreatePropertyEditToken(titanId, propertyId,description);
		}


		/// <summary>
		/// Clears the property edit token.
		/// </summary>
		public void ClearPropertyEditScriptToken() {
			if(Session != null)
				Session.ClearPropertyEditScriptToken();
		}

		/// <summary>
		/// Gets the titan server time
		/// </summary>
		/// <returns>DateTime.</returns>
		public DateTime GetServerTime() {
			// With no session this falls back to the local clock in UTC, with no offset applied.
			return Session == null ? DateTime.UtcNow : Session.GetServerTime();
		}

		/// <summary>
		/// Converts local panel time to titan server time. Without a session the panel time stamp is returned.
		/// </summary>
		/// <param name="panelTimeStamp">Local stamp in panel time.</param>
		/// <returns>Corrected Server time stamp.</returns>
		public DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp) {
			// With no session the panel time stamp is returned unchanged.
			return Session == null ? panelTimeStamp : Session.ConvertLocalTimeToServerTime(panelTimeStamp);
		}

		/// <summary>
		/// Gets or sets the server time offset.
		/// </summary>
		/// <value>The server time offset.</value>
		public TimeSpan ServerTimeOffset {
			get { return Session == null ? default(TimeSpan) : Session.ServerTimeOffset; }
			set { if(Session != null) Session.ServerTimeOffset = value; }
		}

		#endregion
	}
}
