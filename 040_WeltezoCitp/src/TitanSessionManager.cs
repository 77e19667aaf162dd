/*
 * Manages one AcwSessionManager connection to the Titan engine. Start builds the transport
 * binding, registers the service client descriptions against it, and starts both an InvokeQueue
 * worker and the session manager. The properties create service clients lazily on first read and
 * cache them in fields, and most return null while their client is not connected. Connection and
 * show-section changes are re-raised as this class's own events, and notification clients forward
 * their events, some through the worker queue. Start must run before Hub or any client property
 * that has not cached its client is read, since acwManager is null until then.
 */
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.Citp.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Microsoft.Win32;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Weltezo.Citp
{
	public class TitanSessionManager : IDisposable
	{
		/// <summary>
		/// Created in Start, then disposed and set to null in Stop. Hub and every client property
		/// that has not yet cached its client dereference it.
		/// </summary>
		AcwSessionManager<ITitanHub, TitanHubClient> acwManager;
		NetNamedPipeBinding pipeBinding;

		public event EventHandler Connected;
		protected void RaiseConnected()
		{
			if (Connected != null)
				Connected(this, EventArgs.Empty);
		}

		public event EventHandler Disconnected;
		protected void RaiseDisconnected()
		{
			if (Disconnected != null)
				Disconnected(this, EventArgs.Empty);
		}

		/// <summary>
		/// Queue on which FixtureChanged and EditorStateChanged are raised. Its unhandled
		/// exceptions go to ExceptionManager through worker_UnhandledException, which the
		/// constructor subscribes.
		/// </summary>
		InvokeQueue worker = new InvokeQueue();

		TitanShow show;
		DmxClient dmx;
		FixturesClient fixtures;
		FixtureEventsClient fixtureEvents;
		CueLibraryClient cueLibrary;
		PaletteLibraryClient palettes;
		ProgrammerClient programmer;
		HandlesClient handles;
		IconsClient icons;
		ActiveFixtureClient activeFixture;
		EventLogClient eventLog;
		PhysicalInformationClient physicalInformation;
		PhysicalInformationEventsClient physicalInformationEvents;

		object connectionLock = new object();

		public event EventHandler ShowConnectionChanged;
		protected void RaiseShowConnectionChanged()
		{
			if (ShowConnectionChanged != null)
				ShowConnectionChanged(this, EventArgs.Empty);
		}

		public TitanSessionManager()
		{
			worker.UnhandledException += worker_UnhandledException;
		}

		void worker_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
		}

		public void Start()
		{
			// Every reader quota is raised to int.MaxValue, so messages from the engine are not
			// rejected by the default size, depth or string limits.
			XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
			quotas.MaxDepth = int.MaxValue;
			quotas.MaxStringContentLength = int.MaxValue;
			quotas.MaxArrayLength = int.MaxValue;
			quotas.MaxBytesPerRead = int.MaxValue;
			quotas.MaxNameTableCharCount = int.MaxValue;

			pipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
			// Sends may take up to 60 minutes. ReceiveTimeout is TimeSpan.MaxValue, so an idle
			// session channel is not closed for lack of traffic.
			pipeBinding.SendTimeout = new TimeSpan(0, 60, 0);
			pipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
			pipeBinding.MaxBufferPoolSize = int.MaxValue;
			pipeBinding.MaxReceivedMessageSize = int.MaxValue;
			pipeBinding.ReaderQuotas = quotas;

			// The engine's address comes from the settings; Mono has no named pipes, so a net.tcp
			// address gets a TCP binding with the same limits.
			var address = Properties.Settings.Default.TitanAddress;
			Binding binding = pipeBinding;
			// Any other address keeps the named pipe binding.
			if (address.StartsWith(Uri.UriSchemeNetTcp))
				binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = pipeBinding.SendTimeout, ReceiveTimeout = pipeBinding.ReceiveTimeout,
					MaxBufferPoolSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = quotas };

			// The lambda handed to the session manager with the hub description is a test on the
			// hub client that holds once the hub reports a DeviceInfo.
			var hubDescription = new AcwClientDescription<ITitanHub, TitanHubClient>(binding, "Hub");

			acwManager = new AcwSessionManager<ITitanHub, TitanHubClient>(address, hubDescription,
				hub => hub.DeviceInfo != null
			);
			acwManager.UnhandledException += worker_UnhandledException;
			acwManager.Connected += acwManager_Connected;
			acwManager.Disconnected += acwManager_Disconnected;

			// Register shows
			acwManager.RegisterClient(new AcwClientDescription<IShow, TitanShow>(binding, "Show"));

			// Register libraries
			acwManager.RegisterClient(new AcwClientDescription<ICueLibrary, CueLibraryClient>(binding, "CueLibrary"));
			// Every description shares the binding chosen above, so the pipe or TCP choice applies
			// to each registered service.
			acwManager.RegisterClient(new AcwClientDescription<IPaletteLibrary, PaletteLibraryClient>(binding, "PaletteLibrary"));

			// Register fixture library
			acwManager.RegisterClient(new AcwClientDescription<IFixtures, FixturesClient>(binding, "Fixtures"));
			acwManager.RegisterClient(new AcwClientDescription<IFixtureEvents, FixtureEventsClient, INotifyFixtureEventsEvents>(binding, "Fixtures/Events"));

			acwManager.RegisterClient(new AcwClientDescription<IProgrammer, ProgrammerClient>(binding, "Programmer"));
			acwManager.RegisterClient(new AcwClientDescription<IGroups, GroupsClient>(binding, "Groups"));

			acwManager.RegisterClient(new AcwClientDescription<IActiveFixture, ActiveFixtureClient, IActiveFixtureUpdateEvents>(binding, "ActiveFixture"));

			acwManager.RegisterClient(new AcwClientDescription<IDmx, DmxClient, IDfeStateNotificationEvents>(binding, "Dmx"));

			// More icons.
			acwManager.RegisterClient(new AcwClientDescription<IIcons, IconsClient>(binding, "Icons"));

			// Handles
			acwManager.RegisterClient(new AcwClientDescription<IHandles, HandlesClient, IHandlesNotificationsEvents>(binding, "Handles"));

			acwManager.RegisterClient(new AcwClientDescription<IEventLog, EventLogClient, IEventLogNotificationsEvents>(binding, "EventLog"));

			// Physical information.
			acwManager.RegisterClient(new AcwClientDescription<IPhysicalInformation, PhysicalInformationClient, IPhysicalInformation>(binding, "PhysicalInformation"));
			acwManager.RegisterClient(new AcwClientDescription<IPhysicalInformationEvents, PhysicalInformationEventsClient, INotifyPhysicalInformationEventsEvents>(binding, "PhysicalInformation/Events"));

			// The worker is started before the session manager, so the queue is already running
			// when the fixture event handlers start handing events to it.
			worker.Start();
			acwManager.Start(true);
		}

		void acwManager_Disconnected(object sender, EventArgs e)
		{
			RaiseDisconnected();
		}

		void acwManager_Connected(object sender, EventArgs e)
		{
			RaiseConnected();
		}

		public void Stop()
		{
			// The null check lets Stop run more than once, or before Start. The worker is stopped
			// either way.
			if (acwManager != null)
			{
				acwManager.Dispose();
				acwManager = null;
			}
			worker.Stop();
		}

		public void Dispose()
		{
			Stop();
		}

		#region ShowName Handling
		string sectionName = "Weltezo.Expert.Panel";

		/// <summary>
		/// The show callbacks read this each time they run, so register and unregister use whatever
		/// name is current at that moment. Set it before Show first connects to register under a
		/// different section.
		/// </summary>
		public string ShowSectionName
		{
			get { return sectionName; }
			set { sectionName = value; }
		}
		#endregion

		#region Client Id Handling
		public AcwClientId ClientId
		{
			get
			{
				if (clientId == AcwClientId.Empty)
				{
					// The id is kept per Windows user under HKCU, so the same id is reused across
					// runs. A new GUID is generated and written back only when the stored value
					// yields AcwClientId.Empty.
					clientId = new AcwClientId((string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Weltezo\CITP", "ClientId", null));
					if (clientId == AcwClientId.Empty)
					{
						clientId = new AcwClientId(Guid.NewGuid().ToString());
						Registry.SetValue(@"HKEY_CURRENT_USER\Software\Weltezo\CITP", "ClientId", clientId.ToString());
					}
				}
				return clientId;
			}
		}
		#endregion

		/// <summary>
		/// Empty means not yet loaded. ClientId fills it on first read and keeps it for the
		/// object's lifetime.
		/// </summary>
		AcwClientId clientId = AcwClientId.Empty;

		public TitanHubClient Hub
		{
			get { return (TitanHubClient)acwManager.HubClient; }
		}

		#region Show Library & Connection
		public TitanShow Show
		{
			get
			{
				// Unlike the other client properties, Show returns the cached client without
				// checking Connected.
				if (show == null)
				{
					// The first callback registers this client's show section as a visualiser
					// under ShowSectionName and ClientId, and the second unregisters it. Both then
					// raise ShowConnectionChanged.
					show = acwManager.GetClient<TitanShow, IShow>(client =>
					{
						client.RegisterShowSection(ShowSectionName, AcwShowSectionRoles.Visualiser, ClientId);
						RaiseShowConnectionChanged();
					},
					client =>
					{
						client.UnregisterShowSection(ShowSectionName, ClientId);
						RaiseShowConnectionChanged();
					});

					// Subscribed once, since the client is created once. ShowLoadFinished
					// therefore fires only after Show has been read at least once.
					show.LoadFinished += show_LoadFinished;

				}

				return show;
			}
		}

		public event EventHandler<LoadFinishedEventArgs> ShowLoadFinished;
		void show_LoadFinished(object sender, LoadFinishedEventArgs e)
		{
			if (ShowLoadFinished != null) ShowLoadFinished(sender, e);
		}
		#endregion

		#region DMX Connection
		public IDmx Dmx
		{
			get
			{
				if (dmx == null)
				{
					// The callbacks register and unregister for DFE updates under the persistent
					// ClientId.
					dmx = acwManager.GetClient<DmxClient, IDmx>(
						client => client.RegisterForDfeUpdates(ClientId),
						client => client.UnregisterForDfeUpdates(ClientId)
					);
				}

				// Like the properties below it, this returns null while the cached client is not
				// connected, so callers must check for null on every read. The same cached
				// instance is returned again once Connected is true.
				if (!dmx.Connected) return null;

				return dmx;
			}
		}
		#endregion

		public IFixtures Fixtures
		{
			get
			{
				if (fixtures == null)
				{
					fixtures = acwManager.GetClient<FixturesClient, IFixtures>();
				}

				if (!fixtures.Connected) return null;
				return fixtures;
			}
		}

		public IFixtureEvents FixtureNotifications
		{
			get
			{
				if (fixtureEvents == null)
				{
					fixtureEvents = acwManager.GetClient<FixtureEventsClient, IFixtureEvents>(
						client =>
						{
							// Both subscriptions use an allow-all filter and ClientId.ClientId.
							// The second callback removes every subscription for that id at once.
							client.Subscribe(FixtureEvents.FixtureChanged, new AcwAllowAllEventFilter(), ClientId.ClientId, false);
							client.Subscribe(FixtureEvents.EditorStateChanged, new AcwAllowAllEventFilter(), ClientId.ClientId, false);
						},
						client =>
						{
							client.UnSubscribeAll(ClientId.ClientId);
						});

					// The handlers are attached once, at creation, so FixtureChanged and
					// EditorStateChanged raise nothing until FixtureNotifications has been read.
					fixtureEvents.FixtureChanged += fixtureEvents_FixtureChanged;
					fixtureEvents.EditorStateChanged += fixtureEvents_EditorStateChanged;
				}

				if (!fixtureEvents.Connected) return null;
				return fixtureEvents;
			}
		}

		public event EventHandler<EditorStateChangedEventArgs> EditorStateChanged;
		void fixtureEvents_EditorStateChanged(object sender, EditorStateChangedEventArgs e)
		{
			// Forwarded through the worker queue with this manager as sender. The physical
			// information and swatch events, by contrast, are raised directly with the client's
			// sender.
			if (EditorStateChanged != null)
				worker.Invoke(EditorStateChanged, this, e);
		}

		public event EventHandler<FixtureChangedEventArgs> FixtureChanged;
		void fixtureEvents_FixtureChanged(object sender, FixtureChangedEventArgs e)
		{
			if (FixtureChanged != null)
				worker.Invoke(FixtureChanged, this, e);
		}

		public ICueLibrary CueLibrary
		{
			get
			{
				if (cueLibrary == null)
				{
					cueLibrary = acwManager.GetClient<CueLibraryClient, ICueLibrary>();
				}

				if (!cueLibrary.Connected) return null;
				return cueLibrary;
			}
		}

		/// <summary>
		/// Provides access to the Palettes Library database
		/// </summary>
		public IPaletteLibrary Palettes
		{
			get
			{
				if (palettes == null)
				{
					palettes = acwManager.GetClient<PaletteLibraryClient, IPaletteLibrary>();
				}

				if (!palettes.Connected) return null;
				return palettes;
			}
		}

		/// <summary>
		/// Provides access to the Programmer
		/// </summary>
		public IProgrammer Programmer
		{
			get
			{
				if (programmer == null)
				{
					programmer = acwManager.GetClient<ProgrammerClient, IProgrammer>();
				}

				if (!programmer.Connected) return null;
				return programmer;
			}
		}

		public IHandles Handles
		{
			get
			{
				if (handles == null)
				{
					handles = acwManager.GetClient<HandlesClient, IHandles>();
				}

				if (!handles.Connected) return null;
				return handles;
			}
		}

		public IIcons Icons
		{
			get
			{
				if (icons == null)
				{
					icons = acwManager.GetClient<IconsClient, IIcons>();
				}

				if (!icons.Connected) return null;
				return icons;
			}
		}

		public IActiveFixture ActiveFixture
		{
			get
			{
				if (activeFixture == null)
				{
					// Both callbacks only raise ShowConnectionChanged, so that event also reports
					// this client's connection changes.
					activeFixture = acwManager.GetClient<ActiveFixtureClient, IActiveFixture>(
						client => RaiseShowConnectionChanged(), 
						client => RaiseShowConnectionChanged());

					// RequestSwatches is forwarded only after ActiveFixture has been read once.
					activeFixture.RequestSwatches += activeFixture_RequestSwatches;
				}

				if (!activeFixture.Connected) return null;
				return activeFixture;
			}
		}

		public event EventHandler<RequestSwatchesEventArgs> RequestSwatches;
		void activeFixture_RequestSwatches(object sender, RequestSwatchesEventArgs e)
		{
			if (RequestSwatches != null)
				RequestSwatches(sender, e);
		}

		/// <summary>
		/// This is the event log we write to 
		/// </summary>
		public IEventLog EventLog
		{
			get
			{
				if (eventLog == null)
				{
					// TitanEventBrokerExtensions writes through this property, so its log entries
					// are dropped while this client is not connected.
					eventLog = acwManager.GetClient<EventLogClient, IEventLog>();
				}

				if (!eventLog.Connected) return null;
				return eventLog;
			}
		}

		public IPhysicalInformation PhysicalInformation
		{
			get
			{
				if (physicalInformation == null)
				{
					physicalInformation = acwManager.GetClient<PhysicalInformationClient, IPhysicalInformation>();
				}

				if (!physicalInformation.Connected) return null;
				return physicalInformation;
			}
		}

		public IPhysicalInformationEvents PhysicalNotifications
		{
			get
			{
				if (physicalInformationEvents == null)
				{
					physicalInformationEvents = acwManager.GetClient<PhysicalInformationEventsClient, IPhysicalInformationEvents>(
						client =>
						{
							// Created, Deleted and Updated are each subscribed with an allow-all
							// filter under ClientId.ClientId.
							client.Subscribe(PhysicalInformationEvents.Created, new AcwAllowAllEventFilter(), ClientId.ClientId, false);
							client.Subscribe(PhysicalInformationEvents.Deleted, new AcwAllowAllEventFilter(), ClientId.ClientId, false);
							client.Subscribe(PhysicalInformationEvents.Updated, new AcwAllowAllEventFilter(), ClientId.ClientId, false);
						},
						client =>
						{
							client.UnSubscribeAll(ClientId.ClientId);
						});

					// As with fixture events, these handlers exist only after
					// PhysicalNotifications has been read.
					physicalInformationEvents.PhysicalCreated += physicalInformationEvents_PhysicalCreated;
					physicalInformationEvents.PhysicalDeleted += physicalInformationEvents_PhysicalDeleted;
					physicalInformationEvents.PhysicalUpdated += physicalInformationEvents_PhysicalUpdated;
				}

				if (!physicalInformationEvents.Connected) return null;

				return physicalInformationEvents;
			}
		}

		public event EventHandler<PhysicalUpdatedEventArgs> PhysicalUpdated;
		void physicalInformationEvents_PhysicalUpdated(object sender, PhysicalUpdatedEventArgs e)
		{
			// Raised directly on the caller of this handler, without the worker queue.
			if (PhysicalUpdated != null) PhysicalUpdated(sender, e);
		}

		public event EventHandler<PhysicalDeletedEventArgs> PhysicalDeleted;
		void physicalInformationEvents_PhysicalDeleted(object sender, PhysicalDeletedEventArgs e)
		{
			if (PhysicalDeleted != null) PhysicalDeleted(sender, e);
		}

		public event EventHandler<PhysicalCreatedEventArgs> PhysicalCreated;
		void physicalInformationEvents_PhysicalCreated(object sender, PhysicalCreatedEventArgs e)
		{
			if (PhysicalCreated != null) PhysicalCreated(sender, e);
		}
	}
}
