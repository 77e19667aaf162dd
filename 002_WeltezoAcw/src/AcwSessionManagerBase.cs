using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw
{
	public abstract class AcwSessionManagerBase : IDisposable
	{
		protected abstract void LogException( Exception e, TraceEventType traceEventType );
		protected abstract AcwSessionClientBase CreateHubClient();
		protected abstract bool ProbeHub();

		private object connectionLock = new object();

		protected Dictionary<Type, AcwClientDescription> registeredClientTypes = new Dictionary<Type, AcwClientDescription>();

		private Dictionary<AcwSessionClientBase, ClientData> clients = new Dictionary<AcwSessionClientBase, ClientData>();

		private Random random = new Random();

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public AcwSessionManagerBase()
		{
			// Created is the enum's default value, so the setter raises nothing here.
			HubState = CommunicationState.Created;
			ClientsState = CommunicationState.Created;
		}

		#endregion

		#region Connection Management

		/// <summary>
		/// Test client connections via the Weltezo.Master.Acw.HubService, reconnecting if necessary.
		/// Clients will be setup on an as needed basis.
		/// </summary>
		/// <remarks>This can now be safely called repeatedly, it will return quickly if nothing is changed since the last test.</remarks>
		/// <returns>True if an active hub connection exists, otherwise false.  True does not mean there is known to be a connection to the local show or any cat nodes.</returns>
		public bool TestConnection()
		{
			var ret = TestConnection( false );

			// StatusChanged is raised only when the result differs from the previous call.
			// lastTest starts false, so an initial failure raises nothing.
			if ( ret != lastTest )
				OnChanged();

			lastTest = ret;

			return ret;
		}

		public event EventHandler StatusChanged;

		/// <summary>
		/// Each handler is invoked separately so that one throwing handler is logged and the rest
		/// still run.
		/// </summary>
		protected void OnChanged()
		{
			if ( StatusChanged != null )
			{
				foreach ( EventHandler item in StatusChanged.GetInvocationList() )
				{
					try
					{
						item.Invoke( this, EventArgs.Empty );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				}
			}
		}

		private bool TestConnection( bool forceReconnect )
		{
			try
			{
				if ( HubClient == null )
				{
					HubClient = CreateHubClient();
				}

				// If all is well there's nothing to do apart from probing the hub.
				if ( IsHubConnected == true && forceReconnect == false && ClientsState != CommunicationState.Faulted )
				{
					if ( CheckHubAvailability() == false )
					{
						HubClient.AbortChannel();
					}
					else
					{
						if ( ProbeHub() == true )
						{
							HubState = CommunicationState.Opened;

							return true;
						}
					}
				}
			}
			catch ( CommunicationException e )
			{
				HubState = CommunicationState.Faulted;
				LogException( e, TraceEventType.Error );
			}
			catch ( TimeoutException te )
			{
				HubState = CommunicationState.Faulted;
				LogException( te, TraceEventType.Error );
			}

			// Open clients are aborted first, which leaves ClientsState Faulted so that
			// ConnectClients below will reconnect them.
			lock ( connectionLock )
			{
				if ( ClientsState == CommunicationState.Opened )
				{
					AbortClients();
				}

				bool hubReady = true;

				// We need to connect
				try
				{
					HubState = CommunicationState.Opening;

					// Use less resource intensive checks if we have a WCF endpoint.
					if ( CheckHubAvailability() == false )
					{
						hubReady = false;
					}
					else
					{
						hubReady = HubClient.ConnectChannel( TimeSpan.FromSeconds( 1 ) );
					}
				}
				catch ( EndpointNotFoundException )
				{
					hubReady = false;
				}

				if ( hubReady == false )
				{
					HubState = CommunicationState.Faulted;
					return false;
				}
				else
				{
					HubState = CommunicationState.Opened;

					// Check we can still talk to the hub.
					try
					{
						// The probe's return value is ignored here; only a thrown exception counts
						// as failure.
						ProbeHub();
					}
					catch ( CommunicationException e )
					{
						LogException( e, TraceEventType.Information );
						HubState = CommunicationState.Faulted;
						return false;
					}
					catch ( TimeoutException te )
					{
						LogException( te, TraceEventType.Information );
						HubState = CommunicationState.Faulted;
						return false;
					}

					// Re-establish the TCP connections if possible, we cannot be sure they are still valid,
					// but if they aren't they will throw exceptions leading to a shortcut reconnection attempt.
					if ( ClientsState != CommunicationState.Created && ClientsState != CommunicationState.Closed )
					{
						ConnectClients();
					}

					return true;
				}
			}
		}

		protected virtual bool CheckHubAvailability()
		{
			// We don't need to check for named pipes type addressing
			return HubClient.Endpoint.Uri.Scheme == "net.tcp" ? ConnectionHelper.CheckReachability( HubClient.Endpoint ) : true;
		}

		public void ConnectClients()
		{
			Task connect = null;

			lock ( connectionLock )
			{
				// Repeated calls do nothing once the clients are opened.
				if ( ClientsState == CommunicationState.Opened || ClientsState == CommunicationState.Opening )
					return;

				try
				{
					foreach ( var client in clients.Keys )
					{
						// Each client's failure is logged separately so the remaining clients
						// still get connected.
						try
						{
							client.ConnectChannel();
						}
						catch ( Exception e )
						{
							LogException( e, TraceEventType.Error );
						}
					}

					// The state change raises Connected and StatusChanged. The wait happens after
					// the lock is released, so those handlers can call lock-taking methods without
					// deadlocking. It gives up after 10 seconds.
					connect = Task.Factory.StartNew( () =>
					{
						ClientsState = CommunicationState.Opened;
					} );
				}
				catch ( Exception e )
				{
					LogException( e, TraceEventType.Error );
				}
			}

			if ( connect != null )
				connect.Wait( TimeSpan.FromSeconds( 10 ) );
		}

		public void DisconnnectClients()
		{
			lock ( connectionLock )
			{
				if ( ClientsState != CommunicationState.Opened )
					return;

				ClientsState = CommunicationState.Closing;

				// Need tasks so that different thread pool threads don't block on each other
				List<Task> disconnects = new List<Task>();

				foreach ( var client in clients.Keys )
				{
					disconnects.Add( Task.Factory.StartNew( () =>
					{
						client.DisconnectChannel();
					} ) );
				}

				try
				{
					// If any disconnect throws, the state stays Closing and Disconnected is not
					// raised.
					Task.WaitAll( disconnects.ToArray() );
					ClientsState = CommunicationState.Closed;
				}
				catch ( Exception e )
				{
					LogException( e, TraceEventType.Error );
				}
			}
		}

		protected void AbortClients()
		{
			lock ( connectionLock )
			{
				// This always ends in Faulted and raises Faulted, even when no clients are
				// registered.
				ClientsState = CommunicationState.Closing;

				foreach ( var client in clients.Keys )
				{
					client.AbortChannel();
				}

				ClientsState = CommunicationState.Faulted;
			}
		}

		private void DisconnectHub()
		{
			lock ( connectionLock )
			{
				// Nothing to close if the hub client was never created.
				if ( HubClient == null )
					return;

				HubState = CommunicationState.Closing;

				HubClient.DisconnectChannel();

				HubState = CommunicationState.Closed;
			}
		}

		#endregion

		#region Connectivity

		protected CommunicationState HubState { get; set; }

		/// <summary>
		/// Client services state.
		/// </summary>
		/// <remarks>This notion of state is independent of the actual channel state that is also accessible.</remarks>
		public CommunicationState ClientsState
		{
			get
			{
				return clientState;
			}

			protected set
			{
				// Notifications fire only on a real change, and they run synchronously on the
				// caller's thread, often while connectionLock is held.
				if ( clientState != value )
				{
					var oldValue = clientState;
					clientState = value;

					OnClientStateChanged( oldValue, clientState );
				}
			}
		}

		protected virtual void OnClientStateChanged( CommunicationState oldValue, CommunicationState newValue )
		{
			switch ( newValue )
			{
				case CommunicationState.Opened:
					// Reopening after a fault raises neither Connected nor StatusChanged from
					// here.
					if ( oldValue != CommunicationState.Faulted )
						OnConnected();
					break;
				case CommunicationState.Faulted:
					OnFaulted();
					break;
				case CommunicationState.Closed:
					OnDisconnected();
					break;
			}
		}

		/// <summary>
		/// AvNodeClient for access to the Weltezo.Master.Acw.HubService.
		/// </summary>
		public AcwSessionClientBase HubClient { get; set; }

		/// <summary>
		/// True is the hub client is currently connected to Weltezo.Weltezo.Master.Acw.HubService.
		/// </summary>
		public bool IsHubConnected
		{
			get { return HubClient != null && HubClient.Connected; }
		}

		#endregion

		#region Client Management

		private CommunicationState clientState;
		private bool lastTest;

		/// <summary>
		/// Registers a client description for lookup by an implementing app.
		/// </summary>
		/// <param name="description">AcwClientDescription object.</param>
		public void RegisterClient( AcwClientDescription description )
		{
			// Throws ArgumentException if the contract type is already registered.
			registeredClientTypes.Add( description.ContractType, description );
		}

		/// <summary>
		/// Factory method for options node clients.
		/// </summary>
		/// <typeparam name="TClient">Channel client type to instantiate.</typeparam>
		/// <typeparam name="TContract">Channel contract type.</typeparam>
		/// <returns>AcwSessionClientBase object.</returns>
		public TClient GetClient<TClient, TContract>() where TClient : AcwSessionClientBase<TContract>, new()
		{
			var client = GetClientCore<TClient, TContract>();

			ConnectClient( client );

			return client;
		}

		private TClient GetClientCore<TClient, TContract>() where TClient : AcwSessionClientBase<TContract>, new()
		{
			// Throws KeyNotFoundException if TContract was never registered.
			AcwClientDescription description = registeredClientTypes[ typeof( TContract ) ];

			TClient client = new TClient();

			ConfigureClient( client, description );

			return client;
		}

		protected void ConfigureClient( AcwSessionClientBase client, AcwClientDescription description )
		{
			if ( string.IsNullOrEmpty( EndpointUrl ) == true )
				throw new InvalidOperationException( "You must set EndpointUrl before creating clients" );

			client.ChannelBinding = description.Binding;
			// The suffix is appended as-is, so any separator has to come from EndpointUrl or the
			// suffix.
			client.Endpoint = new EndpointAddress( EndpointUrl + description.EndpointSuffix );
			client.ChannelReconnectFailed += new EventHandler( client_ChannelReconnectFailed );
			client.UnhandledException += new UnhandledExceptionEventHandler( client_UnhandledException );
			client.Disposing += new EventHandler( client_Disposing );

			// If the connection has an inactivity timeout this will ensure that connections do not fall idle.
			TimeSpan keepAlive;

			// A zero or infinite (TimeSpan.MaxValue) receive timeout gives an infinite period, so
			// the keep-alive timer never fires.
			if ( description.Binding.ReceiveTimeout.TotalSeconds != 0d && description.Binding.ReceiveTimeout != TimeSpan.MaxValue )
				keepAlive = TimeSpan.FromSeconds( description.Binding.ReceiveTimeout.TotalSeconds / 2.0d + random.NextDouble() * ( description.Binding.ReceiveTimeout.TotalSeconds / 10.0d ) );
			else
				keepAlive = System.Threading.Timeout.InfiniteTimeSpan;

			lock ( connectionLock )
			{
				// The client must be in this dictionary before AttachClientEvents runs, because
				// that method indexes it.
				clients.Add( client, new ClientData( keepAlive ) { Client = client } );
			}
		}

		void client_Disposing( object sender, EventArgs e )
		{
			lock ( connectionLock )
			{
				AcwSessionClientBase client = (AcwSessionClientBase)sender;
				// This has to run before Remove, because it reads the client's entry.
				RemoveClientEventHandlers( client );

				clients.Remove( client );
			}
		}

		private void RemoveClientEventHandlers( AcwSessionClientBase client )
		{
			client.Disposing -= new EventHandler( client_Disposing );
			client.ChannelReconnectFailed -= new EventHandler( client_ChannelReconnectFailed );
			client.UnhandledException -= new UnhandledExceptionEventHandler( client_UnhandledException );

			// Throws KeyNotFoundException for a client that was never configured here.
			var data = clients[ client ];

			if ( data.ClosingEvent != null )
				client.ChannelWillClose -= data.ClosingEvent;

			if ( data.ConnectedEvent != null )
				client.ChannelConnected -= data.ConnectedEvent;
		}

		void client_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			LogException( (Exception)e.ExceptionObject, TraceEventType.Error );
		}

		private void client_ChannelReconnectFailed( object sender, EventArgs e )
		{
			AbortClients();
		}

		/// <summary>
		/// A client joins only when the pool is Opening or Opened; otherwise it stays unconnected
		/// until ConnectClients runs. The connect is waited on while the lock is held.
		/// </summary>
		protected void ConnectClient( AcwSessionClientBase client )
		{
			lock ( connectionLock )
			{
				// Only connect if the other clients are too
				if ( ClientsState == CommunicationState.Opening || ClientsState == CommunicationState.Opened )
				{
					// Establish connection
					try
					{
						Task.Factory.StartNew( () =>
						{
							client.ConnectChannel();
						} ).Wait();
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				}
			}
		}

		/// <summary>
		/// Factory method for options node clients with event subscription.
		/// </summary>
		/// <typeparam name="TClient">Channel client type to instantiate.</typeparam>
		/// <typeparam name="TContract">Channel contract type.</typeparam>
		/// <param name="subscribeEvents">Subscription delegate.</param>
		/// <param name="unsubscribeEvents">Unsubscription delegate.</param>
		/// <returns>AcwSessionClientBase object.</returns>
		public TClient GetClient<TClient, TContract>( Action<TContract> subscribeEvents, Action<TContract> unsubscribeEvents ) where TClient : AcwSessionClientBase<TContract>, TContract, new()
		{
			var client = GetClientCore<TClient, TContract>();

			AttachClientEvents<TContract>( client, subscribeEvents, unsubscribeEvents );

			// Trigger the connection so we don't have to wait for a packet.
			ConnectClient( client );

			return client;
		}

		protected void AttachClientEvents<TContract>( AcwSessionClientBase client, Action<TContract> subscribeEvents, Action<TContract> unsubscribeEvents )
		{
			if ( subscribeEvents != null )
			{
				var eventHandler = new EventHandler( ( sender, args ) =>
				{
					try
					{
						// The keep-alive timer passes the client as sender, and the TClient
						// constraint makes that client a TContract.
						subscribeEvents( (TContract)sender );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				} );

				// Stored so the keep-alive timer can re-invoke it and so it can be detached later.
				clients[ client ].ConnectedEvent = eventHandler;
				client.ChannelConnected += eventHandler;
			}

			if ( unsubscribeEvents != null )
			{
				var closingEvent = new EventHandler( ( sender, args ) =>
				{
					try
					{
						unsubscribeEvents( (TContract)sender );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				} );

				clients[ client ].ClosingEvent = closingEvent;
				client.ChannelWillClose += closingEvent;
			}
		}

		#endregion

		#region IDisposable Members

		public virtual void Dispose()
		{
			// Disconnect runs first so that closing clients still have their unsubscribe handlers
			// attached; the handlers are detached afterwards.
			Disconnect();

			lock ( connectionLock )
			{
				foreach ( var c in clients )
				{
					RemoveClientEventHandlers( c.Key );
				}

				clients.Clear();
			}
		}

		public virtual void Disconnect()
		{
			DisconnnectClients();

			DisconnectHub();
		}

		public abstract string EndpointUrl { get; }

		private class ClientData
		{
			System.Threading.Timer keepAliveTimer;

			public ClientData( TimeSpan keepAliveTime )
			{
				// Each tick re-runs the subscribe handler if one was attached, otherwise pings if
				// the client implements IAcwServiceKeepAlive; if it has neither, the tick does
				// nothing.
				keepAliveTimer = new System.Threading.Timer( ( o ) =>
				{
					if ( Client != null && Client.Connected == true )
					{
						if ( ConnectedEvent != null )
						{
							// If the client has defined a connected event we assume it's correct to reinvoke it
							ConnectedEvent( Client, null );
						}
						else
						{
							// Otherwise we fall back to calling the known method.
							var iface = Client as IAcwServiceKeepAlive;

							if ( iface != null )
							{
								try
								{
									iface.Ping();
								}
								catch ( Exception )
								{
									// Silence exceptions, the normal failure procedures will pick it up.
								}
							}
						}
					}
				}, null, keepAliveTime, keepAliveTime );
			}

			public AcwSessionClientBase Client { get; set; }

			public EventHandler ConnectedEvent { get; set; }
			public EventHandler ClosingEvent { get; set; }
		}

		public event EventHandler Connected;

		protected virtual void OnConnected()
		{
			if ( Connected != null )
			{
				foreach ( EventHandler item in Connected.GetInvocationList() )
				{
					try
					{
						item.Invoke( this, EventArgs.Empty );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				}
			}

			OnChanged();
		}

		public event EventHandler Disconnected;

		protected virtual void OnDisconnected()
		{
			if ( Disconnected != null )
			{
				foreach ( EventHandler item in Disconnected.GetInvocationList() )
				{
					try
					{
						item.Invoke( this, EventArgs.Empty );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				}
			}

			OnChanged();
		}

		public event EventHandler Faulted;

		protected virtual void OnFaulted()
		{
			if ( Faulted != null )
			{
				foreach ( EventHandler item in Faulted.GetInvocationList() )
				{
					try
					{
						item.Invoke( this, EventArgs.Empty );
					}
					catch ( Exception e )
					{
						LogException( e, TraceEventType.Error );
					}
				}
			}

			OnChanged();
		}

		#endregion
	}
}
