/*
 * Keeps a registry of Titan engine sessions found by SLP discovery, plus one local-engine session,
 * picks the active one, and mirrors the state of the active and local engines into menu properties
 * and events. Discovery callbacks pass through UniqueInvoke into UpdateSlpDevices, which adds,
 * re-points or removes entries in the shared allSessions dictionary and then announces a
 * server-list change. Connecting follows one path: stop discovery, set StartState to
 * ChangingSession, swap ActiveSession through SetCurrentSession, then TestActiveSessionConnection
 * derives the final StartState from the engine's mode. Each StartState change runs
 * OnStartStateChanged, which may raise Connected and always refreshes the device properties. A
 * one-shot timer armed by Connect(true) re-tests the active session and re-arms itself.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Property = Weltezo.Menus.Property;

#endregion

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Session Controller. Controls the current Engine Session (providing client connection information etc)
    /// </summary>
    /// <remarks>Controls TitanSession data - this class holds the current information on the session list etc.</remarks>
    [MenuProvider("Titan")]
    public class TitanEngineController : Controller
    {
        /// <summary>
        /// Key of the local engine in allSessions. ActiveSessionId equal to it sets
        /// ConnectedToLocal, and the remote-session filters leave this entry out.
        /// </summary>
        public const string LocalDeviceSessionId = "LocalDevice";

        /// <summary>
        /// Raised by OnConnected after the "Titan.Connected" menu event, carrying the StartState at
        /// that moment.
        /// </summary>
        public event EventHandler<EventArgs<StartupStates>> Connected;

        /// <summary>
        /// Active Session
        /// </summary>
        public ITitanSession Session { get { return sessionClients; } }

        /// <summary>
        /// Fires once per arming, because Connect(true) gives it PollInterval as the due time and
        /// an infinite period. Polling keeps going only because ServerPoll calls Connect(true)
        /// again, and Disconnect stops it by setting both times to infinite.
        /// </summary>
        private Timer serverPollTimer;
        /// <summary>
        /// Shares its backing field with Session. ActiveSession reads and writes the adapter's
        /// Session and TitanHubEvents through this property, so the adapter must exist before any
        /// session is set.
        /// </summary>
        protected TitanSessionAdapter SessionAdaptor 
        { get { return sessionClients; } set { sessionClients = value; } }

        private TitanSessionAdapter sessionClients;

        /// <summary>
        /// Every known session, keyed by its Id. Discovery, AddSession, RemoveSession and
        /// LoadCurrentSession change it, and the local engine is looked up under
        /// LocalDeviceSessionId.
        /// </summary>
        private Dictionary<string, ISessionConnection> allSessions = new Dictionary<string, ISessionConnection>();

        /// <summary>
        /// Test to see if the engine is online
        /// </summary>
        public bool IsConnected { get { return Session.IsConnected; } }

        /// <summary>
        /// The order matters here. The adapter must exist before RefreshProperties runs, because
        /// RefreshProperties reaches ActiveSession through SessionAdaptor and would fail on a null
        /// adapter.
        /// </summary>
        public TitanEngineController()
        {
            serverPollTimer = new Timer(ServerPoll);
            // Assigning through the DeviceManager property subscribes UpdateComplete and
            // UnhandledException. The constructor never calls Start; StartPollingTitanNet does.
            DeviceManager = new global::Acn.Helpers.SlpDeviceManager();
            DeviceManager.Scope = slpScope;
            DeviceManager.ServiceType = serviceType;
            DeviceManager.FetchAttributes = true;
            DeviceManager.PollInterval = new TimeSpan(0, 0, 3);
            SessionAdaptor = new TitanSessionAdapter();
            RegisterInterfaces();
            RefreshProperties();
        }

        /// <summary>
        /// Exposes this controller to menus as "Session.Controller" and declares the Titan events.
        /// OnConnected fires "Titan.Connected" and OnServerListUpdatedChanged fires
        /// "Titan.ServerListChanged".
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Session.Controller", this);
            Provider.RegisterEvent("Titan.Connected");
            Provider.RegisterEvent("Titan.Disconnected");
            Provider.RegisterEvent("Titan.ServerListChanged");
        }

        /// <summary>
        /// Passes true, so the active session's connection is tested before its device info is
        /// copied into the menu properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            RefreshDeviceInfo(true);
        }

        /// <summary>
        /// The active session is stored on the adapter, not in this controller. The setter below
        /// both unhooks and rehooks hub events, so assign it only through this property.
        /// </summary>
        protected ISessionConnection ActiveSession
        {
            get { return SessionAdaptor.Session; }
            set
            {
                // The old session is disconnected and its TerminateConnection handler removed
                // before the swap. After that, a termination raised by the old hub cannot push the
                // panel back to the local master.
                if (SessionAdaptor.Session != null) SessionAdaptor.Session.Disconnect();
                if (SessionAdaptor.TitanHubEvents != null) SessionAdaptor.TitanHubEvents.TerminateConnection -= TitanHubEvents_TerminateConnection;
                SessionAdaptor.Session = value;
                // Setting ActiveSessionId also recomputes ConnectedToLocal. A null session gives a
                // null id, which makes ConnectedToLocal false.
                if (ActiveSession != null) ActiveSessionId = ActiveSession.Id;
                else ActiveSessionId = null;
                // The handler is attached only after the assignment, so it follows whatever
                // TitanHubEvents object the adapter exposes once the new session is in place.
                if (SessionAdaptor.TitanHubEvents != null) SessionAdaptor.TitanHubEvents.TerminateConnection += TitanHubEvents_TerminateConnection;
                // Copies the new session's server info into the menu properties. When the session
                // is null, the properties are reset to their offline defaults.
                RefreshDeviceInfo();
            }
        }

        /// <summary>
        /// Falls back to the local master when the hub ends the connection. BeginInvoke defers the
        /// session swap instead of running it inside the hub's event callback.
        /// </summary>
        private void TitanHubEvents_TerminateConnection(object sender, TerminateConnectionEventArgs e)
        {
            BeginInvoke(new Action(() => ConnectToLocalMaster()));
        }

        /// <summary>
        /// Guards startState. TestActiveSessionConnection holds it across its whole connection
        /// test, and the StartState setter re-enters it from there, which Monitor locks allow on
        /// the same thread.
        /// </summary>
        private readonly object startStateLock = new object();

        public StartupStates StartState
        {
            get { lock (startStateLock) return startState.Value; }
            set 
            { 
                lock (startStateLock)
                {
                    // Loading is discarded. For example, assigning Loading while the state is
                    // ChangingSession leaves it at ChangingSession, and no change handler runs.
                    if (value != StartupStates.Loading)
                    {
                        startState.Value = value;
                    };
                }
            }
        }

		[MenuProperty("ActiveSessionId", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<string> activeSessionIdProperty = new MenuProperty<string>(null);
		/// <summary>
		/// The setter derives ConnectedToLocal: "LocalDevice" gives true, while any remote id or
		/// null gives false.
		/// </summary>
		public string ActiveSessionId { get { return activeSessionIdProperty.Value; } private set { activeSessionIdProperty.Value = value; ConnectedToLocal = activeSessionIdProperty.Value == LocalDeviceSessionId; } }

		[MenuProperty("ConnectedToLocal", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<bool> connectedToLocal = new MenuProperty<bool>(true);
		public bool ConnectedToLocal { get { return connectedToLocal.Value; } set { connectedToLocal.Value = value; } }

		[MenuProperty("DoBackup", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<bool> doBackup = new MenuProperty<bool>(false);

        /// <summary>
        /// Exposed to menus only. ConnectToRemoteMasterSession takes its own doBackup argument
        /// instead of reading this value.
        /// </summary>
        public bool DoBackup { get { return doBackup.Value; } set { doBackup.Value = value; } }
        
        /// <summary>
        /// Looked up again on every access, so it returns null until a session is added under
        /// LocalDeviceSessionId.
        /// </summary>
        protected ISessionConnection LocalDevice
        {
            get
            {
                ISessionConnection localDevice;
                allSessions.TryGetValue(LocalDeviceSessionId, out localDevice);
                return localDevice;
            }
        }

        [MenuProperty("SelectedSessionId", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<string> selectedSessionIdProperty = new MenuProperty<string>(null);

        /// <summary>
        /// Gives an empty string when the local device is absent or its hub is not connected. The
        /// cast assumes the local connection is also an ITitanSession.
        /// </summary>
        public string GetLocalLibraryPath(AcwLibrary library)
        {
            return LocalDevice != null && LocalDevice.IsHubConnected ? ((ITitanSession)LocalDevice).TitanHub.GetLibraryPath(library) : string.Empty;
        }

        /// <summary>
        /// Fetches the id only while the cached value is null or empty. For example, once "A" has
        /// been stored from the local ServerInfo, later calls keep "A" even if the server info
        /// changes.
        /// </summary>
        private void CacheLocalDeviceId()
        {
            if (string.IsNullOrEmpty(localDeviceIdproperty.Value))
            {
                var localDevice = LocalDevice;
                if (localDevice != null && localDevice.ServerInfo != null)
                {
                    localDeviceIdproperty.Value = localDevice.ServerInfo.Id;
                }
            }
        }

        /// <summary>
        /// True when the local hub lists a client that is connected somewhere and whose Id differs
        /// from this device's RDM id, so the panel's own entry is not counted.
        /// </summary>
        [MenuAction("HasLocalServerGotConnectedClients", typeof(Func<Boolean>))]
        public bool HasLocalServerGotConnectedClients()
        {
            return LocalDevice != null && LocalDevice.IsHubConnected &&
                ((ITitanSession)LocalDevice).TitanHub.GetClients().Any(c => c.ConnectedTo != null && c.Id != LocalDeviceRdmId);
        }

        /// <summary>
        /// Any non-null BackupTarget in the local hub's device info counts as backing up. The
        /// result is false when there is no local device or its hub is offline.
        /// </summary>
        [MenuAction("IsLocalServerDoingBackup", typeof(Func<Boolean>))]
        public bool IsLocalServerDoingBackup()
        {
            return LocalDevice != null && LocalDevice.IsHubConnected && ((ITitanSession)LocalDevice).TitanHub.DeviceInfo.BackupTarget != null;
        }

        [MenuAction("ConnectToSession", typeof(StringBooleanHandler))]
        public void ConnectToRemoteMasterSession(string sessionId, bool doBackup)
        {
            // An empty id, or one not in allSessions, is ignored silently.
            if (!string.IsNullOrEmpty(sessionId) && allSessions.ContainsKey(sessionId))
            {
                bool couldConnect, couldTakeOver;
                // Only couldConnect is used here. It needs a non-local, contactable session
                // running matching software in Master or Offline mode.
                GetSessionOptions(sessionId, out couldConnect, out couldTakeOver);
                if (!couldConnect)
                {
                    return;
                }

                // Stop polling for new servers
                StopPollingTitanNet();

                // Before the panel switches, the local engine is put into slave mode following the
                // chosen session id.
                if (LocalDevice != null && LocalDevice.IsHubConnected)
                {
                    ((ITitanSession)LocalDevice).TitanHub.SetSlaveMode(true, sessionId);

                    // The backup connection uses a client id with a "_Backup" suffix and remote
                    // mode true. If it fails, or it times out after 10 seconds, TryConnectAsBackup
                    // throws, which ends this method after discovery has been stopped and slave
                    // mode set.
                    if (doBackup)
                    {
                        TryConnectAsBackup(LocalDevice, allSessions[sessionId].ServerInfo.EndPointAddress, new AcwClientId(ClientId.ClientId + "_Backup"), Session.SectionName, true);

                        LocalDevice.TestConnection();
                    }
                }
                // The client role is applied only when the session is a TitanWcfSession.
                ConnectSettings(sessionId, false, AcwShowSectionRoles.TitanShowSectionClient);


                // SetCurrentSession then overwrites this value with the new session's own State,
                // unless that State is Loading.
                StartState = StartupStates.ChangingSession;

                // Connect to session
                SetCurrentSession(sessionId);

                // Clearing the crash-during-load flag stops TestActiveSessionConnection from
                // raising the failsafe event. Listeners are then told the load did not fail.
                PanelShutdownDataLoadFailed(false);
                RaisePanelShutdownDataLoadEvent(false);

                // Sets the final StartState: RemoteEngineUnavailable if the engine is unreachable,
                // or if it is a Processor and AllowProcessorConnection is false; BackupMode for a
                // Backup engine; otherwise the session's own state.
                TestActiveSessionConnection();
            }
        }

        [MenuAction("ConnectToLocalMaster", typeof(VoidHandler))]
        public void ConnectToLocalMaster()
        {
            // Does nothing until a local session has been registered.
            if (allSessions.ContainsKey(LocalDeviceSessionId))
            {
                StopPollingTitanNet();

                StartState = StartupStates.ChangingSession;

                // The swap disconnects the remote session that was active before.
                SetCurrentSession(LocalDeviceSessionId);
                TestActiveSessionConnection();

                // Unlike the remote path, slave mode is cleared here only after the connection
                // test, once the panel already points at the local engine.
                if (LocalDevice != null && LocalDevice.IsHubConnected)
                {
                    ((ITitanSession)LocalDevice).TitanHub.SetSlaveMode(false, null);
                }

                PanelShutdownDataLoadFailed(false);
                RaisePanelShutdownDataLoadEvent(false);
            }
        }

        /// <summary>
        /// Needs an active session. After the hub drops its clients, the server-list events are
        /// fired so that menus rebuild.
        /// </summary>
        [MenuAction("TerminateSession", typeof(VoidHandler))]
        public void TerminateSession()
        {
            ActiveSession.TitanHub.TerminateAllClients();
            OnServerListUpdatedChanged();
        }

        /// <summary>
        /// The TryConnect result is ignored; only the side effect of its connection test matters
        /// before the properties are copied.
        /// </summary>
        private void RefreshDeviceInfo(bool fetchFromTitan)
        {
            if (fetchFromTitan)
            {
                TryConnect();
            }
            RefreshDeviceInfo();
        }

        public void RefreshDeviceInfo()
        {
            if (ActiveSession != null)
            {
                // The RDM id is cached first, because HasConnectedSlaves below compares client ids
                // against it.
                CacheLocalDeviceId();

                try
                {
                    // While the local engine still reports Waiting, the local colour and legend
                    // keep their previous values.
                    if (LocalDevice != null && LocalDevice.IsHubConnected && LocalDevice.State != StartupStates.Waiting)
                    {
                        var localServerInfo = LocalDevice.ServerInfo;
                        if (localServerInfo != null)
                        {
                            LocalDeviceColour = localServerInfo.IdColour;
                            LocalDeviceLegend = localServerInfo.Legend;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading local info resets the colour and legend to the
                    // defaults these properties start with.
                    LocalDeviceColour = new AcwColour(0, 0, 0, 0);
                    LocalDeviceLegend = string.Empty;
                }

                // DeviceInfo always describes the active session, which may be a remote engine,
                // whereas the two local fields above describe this device.
                DeviceInfo = ActiveSession.ServerInfo;
                if (DeviceInfo != null)
                {
                    DeviceLegend = DeviceInfo.Legend;
                    DeviceServerMode = DeviceInfo.ServerMode;
                    DmxOutputEnabled = DeviceInfo.DmxEnabled;

                    // BackupTargetLegend is written only when a backup target exists.
                    if (DeviceInfo.BackupTarget != null)
                    {
                        BackupTargetLegend = DeviceInfo.BackupTarget.Legend;
                    }

                    // Same test as HasLocalServerGotConnectedClients, but run on the active
                    // session's info. A null client list gives false.
                    HasConnectedSlaves = DeviceInfo.Clients != null && DeviceInfo.Clients.Any(c => c.ConnectedTo != null && c.Id != LocalDeviceRdmId);

                    if (DeviceInfoController != null)
                    {
                        // Wraps the single server info in an enumerable, because UpdateDeviceInfo
                        // takes a sequence.
                        DeviceInfoController.UpdateDeviceInfo(DeviceInfo.ToEnumerable());
                    }

                    // Counts the refreshes that have server info. The counter runs 1, 2, 3, 0, so
                    // the clock is synced on the 4th, 8th, 12th refresh and so on.
                    timeUpdateCounter = (timeUpdateCounter + 1) % 4;
                    if (timeUpdateCounter == 0)
                    {
                        SyncServerTime();
                    }
                }
            }
            else
            {
                // With no active session, every mirrored property drops to its offline or empty
                // value.
                DeviceInfo = null;
                DeviceLegend = string.Empty;
                DeviceServerMode = AcwDeviceMode.Offline;
                DmxOutputEnabled = false;
                BackupTargetLegend = string.Empty;
                HasConnectedSlaves = false;
            }
        }

        public List<string> GetServerUsers(string sessionId)
        {
            // Returns the same one-entry list whatever sessionId is given.
            return new List<string>() {"Operator"};
        }

        /// <summary>
        /// Optional. When it is null, all device-info forwarding in this class is skipped.
        /// </summary>
        public DeviceInformationController DeviceInfoController { get; set; }

        public string SelectedSessionId
        {
            get { return selectedSessionIdProperty.Value; }
            set { selectedSessionIdProperty.Value = value; }
        }

        public string SelectedUser { get; set; }

        /// <summary>
        /// UpdateSlpDevices strips this service type, followed by a colon, from discovered URLs.
        /// </summary>
        const string serviceType = "service:titanserver.weltezo";
        const string slpScope = "DEFAULT";

        global::Acn.Helpers.SlpDeviceManager deviceManager;
        /// <summary>
        /// Replacing the manager unhooks the old one from UpdateComplete and disposes it, then
        /// hooks the new one. Dispose assigns null here to dispose the current manager.
        /// </summary>
        global::Acn.Helpers.SlpDeviceManager DeviceManager
        {
            get { return deviceManager; }
            set
            {
                if (deviceManager != null) { deviceManager.UpdateComplete -= deviceManager_UpdateComplete; deviceManager.Dispose(); }
                deviceManager = value;
                if (deviceManager != null) { deviceManager.UpdateComplete += deviceManager_UpdateComplete; deviceManager.UnhandledException += deviceManager_UnhandledException; }
            }
        }

        void deviceManager_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Only Exception objects are logged; any other kind of exception object is ignored.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        void deviceManager_UpdateComplete(object sender, global::Acn.Helpers.SlpUpdateEventArgs e)
        {
            // The reconciliation runs through UniqueInvoke instead of directly inside the SLP
            // manager's callback.
            UniqueInvoke(1, new VoidHandler(UpdateSlpDevices));
        }

        void UpdateSlpDevices()
        {
            List<global::Acn.Helpers.SlpDeviceInformation> devices = DeviceManager.GetDevices().ToList();
            bool serverListUpdated = false;

            // Every known id, the local one included, starts as unheard. Each discovered device
            // with an Id removes its entry, and whatever remains is pinged after the loop.
            var deadSessions = new HashSet<string>(allSessions.Keys);// all sessions are dead until we hear otherwise!

            foreach (global::Acn.Helpers.SlpDeviceInformation ad in devices)
            {
                // Process device.
                try
                {
                    // The part after the service-type prefix becomes the endpoint, and the next
                    // line appends the trailing slash that endpoint comparisons expect.
                    string url = ad.Url.Replace("service:titanserver.weltezo:", string.Empty);
                    url += "/";// url should end in a forward slash which doesnt seem to be parsed from the SLP info so adding it here
                    string id;
                    // A device without a non-blank Id attribute is skipped, and it clears no
                    // unheard entry.
                    if (ad.Attributes != null && ad.Attributes.TryGetValue("Id", out id) && !string.IsNullOrWhiteSpace(id))
                    {
                        deadSessions.Remove(id);
                        if (ad.State == global::Acn.Helpers.SlpDeviceState.Dead)
                        {
                            // A dead device is removed only if some session is active and it is
                            // not that session. With no active session, nothing is removed.
                            if (ActiveSession != null && ActiveSession.Id != id)
                            {
                                RemoveSession(id);
                                serverListUpdated = true;
                            }
                        }
                        else
                        {
                            ISessionConnection session;
                            if (allSessions.TryGetValue(id, out session))
                            {
                                // A known session that fails its test, and whose stored endpoint
                                // differs from the advertised URL, is moved to the new URL. Only
                                // TitanTcpWcfSession supports that move.
                                if (!session.TestConnection() && (session.ServerInfo.EndPointAddress != url))
                                {
                                    if (session is TitanTcpWcfSession)
                                    {
                                        ((TitanTcpWcfSession)session).ChangeEndpoint(url);
                                        serverListUpdated = true;
                                    }
                                }
                            }
                            else
                            {
                                string legend = string.Empty;
                                // TryGetValue writes its out value even when the key is missing,
                                // so a device without a Name attribute gets a null legend rather
                                // than an empty one.
                                if (ad.Attributes != null) ad.Attributes.TryGetValue("Name", out legend);
                                var server = new TitanTcpWcfSession(url,  id, legend)
                                {
                                    Role = AcwShowSectionRoles.None
                                };
                                // AddSession assigns ClientId, tests the new connection and
                                // registers this device with the new hub.
                                AddSession(server);
                                serverListUpdated = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one device is logged and the loop moves on to the next device.
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
            
            // any enities still to be considered dead are pinged to keep them going
            foreach (String deadSession in deadSessions)
            {
                ISessionConnection session;
                // Sessions not seen in this pass are kept. Reachable ones that have server info
                // push it to DeviceInfoController, and unreachable ones stay listed.
                if (allSessions.TryGetValue(deadSession, out session) && session.TestConnection() && session.ServerInfo != null)
                {
                    if (DeviceInfoController != null) DeviceInfoController.UpdateDeviceInfo(session.ServerInfo.ToEnumerable());
                }
            }

            // At most one notification is sent per pass, however many entries changed.
            if (serverListUpdated)
            {
                OnServerListUpdatedChanged();
            }
        }


        [MenuAction("StartPollingTitanNet", typeof(VoidHandler))]
        public void StartPollingTitanNet()
        {
            if (DeviceManager != null && !DeviceManager.Running)
            {
                try
                {
                    // Start runs with a 250 ms interval, and the interval goes back to 3 seconds
                    // as soon as Start returns. If the manager is already running, nothing
                    // happens.
                    DeviceManager.PollInterval = new TimeSpan(0, 0, 0, 0, 250);
                    DeviceManager.Start();
                    DeviceManager.PollInterval = new TimeSpan(0, 0, 3);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while discovery changes allSessions.
        /// </summary>
        public IEnumerable<ISessionInfo> ServerList { get { return allSessions.Values.Cast<ISessionInfo>().ToList(); } }

        /// <summary>
        /// Same lookup as LocalDevice, typed for callers outside this class. Returns null when
        /// there is no local entry.
        /// </summary>
        public ISessionInfo GetLocalServer()
        {
            ISessionConnection localDevice;
            allSessions.TryGetValue(LocalDeviceSessionId, out localDevice);
            return localDevice;
        }

        /// <summary>
        /// Blocks the caller. The connection is tested first and then time is checked, so a
        /// 1-minute timeout gives tests at 0, 4, … 60 seconds (16 in all). Null or non-connection
        /// input returns at once.
        /// </summary>
        public void WaitForConnection(ISessionInfo session, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            if (session is ISessionConnection)
            {
                while(!((ISessionConnection)session).TestConnection() && DateTime.UtcNow < end)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(4));
                }
            }
        }

        [MenuAction("StopPollingTitanNet", typeof(VoidHandler))]
        public void StopPollingTitanNet()
        {
            if (DeviceManager != null)
            {
                // Stops discovery only; the entries in allSessions are left as they are.
                DeviceManager.Stop();
            }
        }

        [MenuAction("RestartTitanNetDiscovery", typeof(VoidHandler))]
        public void RestartDiscovery()
        {
            if (DeviceManager != null)
            {
                // Refreshing the SLP agents between Stop and Start makes discovery begin again
                // from a fresh agent lookup.
                DeviceManager.Stop();
                DeviceManager.RefreshAgents();
                DeviceManager.Start();
            }
        }

        public event EventHandler UserListChanged;
        protected void RaiseUserListChanged()
        {
            if (UserListChanged != null) UserListChanged(this, EventArgs.Empty);
        }

        public event EventHandler ServerListChanged;
        /// <summary>
        /// Fires the menu event through BeginFireEvent, then raises the ServerListChanged event on
        /// its handlers.
        /// </summary>
        private void OnServerListUpdatedChanged()
        {
            Provider.BeginFireEvent("Titan.ServerListChanged");
            if (ServerListChanged != null) ServerListChanged.Invoke(this, EventArgs.Empty);
        }


        [MenuAction("NetworkMasterServers", typeof(MenuItemsHandler))]
        public List<MenuItem> NetworkMasterServers()
        {
            return ServerList
                .Where(server =>
                    {
                        // Keeps a server only if it is remote, contactable and has info, is in
                        // Master or Offline mode, is not the active server, and runs matching
                        // software. The comparison needs ActiveSession.ServerInfo to be non-null.
                        if (server.Id != LocalDeviceSessionId && server.IsContactable && server.ServerInfo != null)
                        {
                            if (server.ServerInfo.ServerMode == AcwDeviceMode.Master || server.ServerInfo.ServerMode == AcwDeviceMode.Offline)
                            {
                                if (server.ServerInfo.Id != ActiveSession.ServerInfo.Id)
                                {
                                    return server.ServerInfo.IsMatchingSoftwareVersion;
                                }
                            }
                        }
                        // Distinct keeps one entry per server info Id, so a server listed under
                        // two session keys appears once. The items are sorted by legend, with text
                        // such as "Stage\n(Master)".
                        return false;
                    })
                .Distinct(server => server.ServerInfo.Id)
                .OrderBy(server => server.ServerInfo.Legend)
                .Select(server => new MenuItem(server.ServerInfo.Id, server.ServerInfo.Legend, string.Format("{0}\n({1})", server.ServerInfo.Legend, server.ServerInfo.ServerMode)) { Tag = server.ServerInfo })
                .ToList();
        }

        #region Network Backup Functionality

        [MenuAction("ConnectNetworkBackup", typeof(Action<string>))]
        public void ConnectNetworkBackup(string deviceId)
        {
            try
            {
                StopPollingTitanNet();

                // The panel is switched to the local master first, so Session below is the local
                // engine, which is the one made into a backup.
                if (ActiveSessionId != LocalDeviceSessionId)
                {
                    ConnectToLocalMaster();
                }

                // The target is matched on ServerInfo.Id, not on the session key. An unknown id
                // does nothing.
                var destDevice = allSessions.Values.FirstOrDefault(s => s.ServerInfo != null && s.ServerInfo.Id == deviceId);
                if (destDevice != null)
                {
                    // Uses the panel's own ClientId and remote mode false, unlike the "_Backup"
                    // client that ConnectToRemoteMasterSession uses.
                    TryConnectAsBackup(Session, destDevice.ServerInfo.EndPointAddress, Session.ClientId, Session.SectionName, false);
                }
            }
            catch (FaultException<TitanAccessDeniedException> titanEx)
            {
                // Access-denied faults are turned into a menu report carrying the same message;
                // other exceptions pass through unchanged.
                throw new ObvolinMenuUpRootReportException(titanEx.Message);
            }
        }

        protected void TryConnectAsBackup(ITitanSession session, string endpoint, AcwClientId clientId, string showSection, bool remoteMode)
        {
            bool connected;
            // If Wait simply returns false, the timeout message stays in place. Only an
            // AggregateException replaces it with the engine-error message.
            string error = "Operation timed out whilst connecting as a backup";
            try
            {
                // Waits at most 10 seconds for the hub's backup task. Exceptions other than the
                // two caught below propagate to the caller.
                connected = session.TitanHub.ConnectAsBackup(endpoint, clientId, showSection, remoteMode).Wait(TimeSpan.FromSeconds(10));
            }
            catch (AggregateException agEx)
            {
                connected = false;
                ExceptionManager.LogException(agEx, System.Diagnostics.TraceEventType.Error);
                error = "The Titan Engine reported an error when connecting as a backup.";
            }
            catch (TimeoutException timeoutEx)
            {
                connected = false;
                ExceptionManager.LogException(timeoutEx, System.Diagnostics.TraceEventType.Error);
            }

            if (!connected)
            {
                // A timeout and an engine error both reach the menu as one report exception.
                throw new ObvolinMenuUpRootReportException(error);
            }
        }

        [MenuAction("LeaveBackup")]
        public void LeaveBackup(bool clearShow)
        {
            // Acts on the active session's hub, then refreshes with a fresh connection test.
            Session.TitanHub.LeaveBackup(clearShow);
            RefreshDeviceInfo(true);
        }

        /// <summary>
        /// Always clears the show, needs a registered local device, and then moves the panel to the
        /// local master.
        /// </summary>
        [MenuAction("LeaveBackupLocal", typeof(VoidHandler))]
        public void LeaveBackupLocal()
        {
            ((ITitanSession)LocalDevice).TitanHub.LeaveBackup(true);
            ConnectToLocalMaster();
            RefreshDeviceInfo(true);
        }

        [MenuAction("TakeoverMaster", typeof(VoidHandler))]
        public void TakeoverMaster()
        {
            // Acts on the active session's hub. The load-failed flag is then cleared, as it is
            // after a session change.
            Session.TitanHub.TakeOverFromMaster();
            RefreshDeviceInfo(true);
            PanelShutdownDataLoadFailed(false);
            RaisePanelShutdownDataLoadEvent(false);
        }

        [MenuAction("TakeOverLocal", typeof(VoidHandler))]
        public void TakeOverLocal()
        {
            ((ITitanSession)LocalDevice).TitanHub.TakeOverFromMaster();
            ConnectToLocalMaster();
            RefreshDeviceInfo(true);
            PanelShutdownDataLoadFailed(false);
            RaisePanelShutdownDataLoadEvent(false);
        }

        [MenuAction("SyncNow", typeof(VoidHandler))]
        public void SyncNow()
        {
            // Acts on the active session's hub and passes the panel's own client id.
            Session.TitanHub.SyncNow(Session.ClientId);
        }

        /// <summary>
        /// Uses the same "_Backup" client id that the backup connection in
        /// ConnectToRemoteMasterSession registers.
        /// </summary>
        [MenuAction("SyncNowLocal", typeof(VoidHandler))]
        public void SyncNowLocal()
        {
            ((ITitanSession)LocalDevice).TitanHub.SyncNow(new AcwClientId(Session.ClientId.ClientId + "_Backup"));
        }

        [MenuAction("Backup.RefreshSettings", typeof(VoidHandler))]
        public void RefreshBackupSettings()
        {
            // Copies the engine's blocking flag into the menu property; without a hub nothing
            // changes.
            if (TitanHub != null)
            {
                BackupBlockNewConnections = TitanHub.BlockNewBackupConnections;
            }
        }

        [MenuProperty("Backup.BlockNewConnections", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<bool> backupBlockNewConnections = new MenuProperty<bool>(false);
        public bool BackupBlockNewConnections
        {
            get { return backupBlockNewConnections.Value; }
            set { backupBlockNewConnections.Value = value; }
        }

        [MenuPropertyChanged("Backup.BlockNewConnections")]
        protected void BackupBlockNewConnections_Changed(object sender, EventArgs e)
        {
            // Changes authored by a script are not sent to the engine. Every other author's change
            // is written through to the active hub.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (eventArgs.Author.AuthorType != Property.MenuPropertyAuthorTypes.Script)
            {
                TitanHub.BlockNewBackupConnections = BackupBlockNewConnections;
            }
        }

        [MenuAction("SetSafeMode", typeof(BooleanHandler))]
        public void SetSafeMode(bool safeMode)
        {
            // Acts on the active hub, then re-tests the connection and refreshes the mirrored
            // properties.
            TitanHub.SetSafeMode(safeMode);
            RefreshDeviceInfo(true);
        }

        #endregion

        /// <summary>
        /// Refresh counter used to run the time sync every fourth refresh.
        /// </summary>
        int timeUpdateCounter = 0;

        protected void ServerPoll(object state)
        {
            // Runs on a timer thread and moves the work through BeginInvoke.
            // TestActiveSessionConnection catches its own exceptions, so the re-arm inside
            // Connect(true) is normally reached.
            BeginInvoke(new Action(() =>
            {
                try
                {
                    Connect(true);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
                }
            }));
        }

        /// <summary>
        /// In milliseconds: 8000 means 8 seconds between polls. It is read at each re-arm, so a
        /// change applies from the next cycle.
        /// </summary>
        private int pollInterval = 8000;
        public int PollInterval
        {
            get { return pollInterval; }
            set { pollInterval = value; }
        }

        #region Start and stop procedures

        void OnConnected()
        {
            // The menu event fires first, then the event's own handlers, and then the server clock
            // is synced.
            Provider.FireEvent("Titan.Connected");
            if (Connected != null) Connected(this, new EventArgs<StartupStates>(StartState));
            SyncServerTime();
        }

        #endregion

		[MenuProperty("StartState", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<StartupStates> startState = new MenuProperty<StartupStates>(StartupStates.Waiting);

		/// <summary>
		/// BackupMode always raises Connected. The operating states update the local slave mode and
		/// raise Connected unless they follow BackupMode, so Waiting→OfflineMode raises it while
		/// BackupMode→OfflineMode does not.
		/// </summary>
		[MenuPropertyChanged("StartState")]
		private void OnStartStateChanged(object sender, EventArgs e)
		{
			// The cast assumes ActionParameterChangedEventArgs whose OldValue holds a
			// StartupStates value.
			var eventArgs = (ActionParameterChangedEventArgs)e;

            switch (StartState)
            {
				case StartupStates.BackupMode:
					OnConnected();
					break;
				case StartupStates.OfflineMode:
                case StartupStates.DongleActive:
				case StartupStates.DongleTitanOneActive: 
				case StartupStates.DongleTitanTwoActive: 
				case StartupStates.DebugMode:
					UpdateLocalDeviceSlaveMode();
					if ((StartupStates)eventArgs.OldValue != StartupStates.BackupMode)
					{
						OnConnected();
					}
					break;
            }

			// Every StartState change, of any kind, refreshes the mirrored device properties.
			RefreshDeviceInfo();
		}

        public void Connect()
        {
            Connect(true);
        }

        public ITitanHub TitanHub
        {
            // Goes through the adapter, so it follows whichever session is currently active.
            get { return Session.TitanHub; }
        }

        public void Connect(bool startPolling)
        {
            TestActiveSessionConnection();
            if (startPolling)
            {
                // Arms a single firing; ServerPoll re-arms it by calling this method again.
                serverPollTimer.Change(PollInterval, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// While this is false, an engine in Processor mode is reported as RemoteEngineUnavailable.
        /// </summary>
        public bool AllowProcessorConnection { get; set; }

        #region Panel Shutdown Data Loaded Event

        /// <summary>
        /// Event Argument class for Load Failed Event
        /// </summary>
        public class LoadFailedEventArgs : EventArgs
        {

            /// <summary>
            /// Construict new instance of LoadEventArgs
            /// </summary>
            /// <param name="failed">load failed or was successfull</param>
            public LoadFailedEventArgs(bool failed)
            {
                Failed = failed;
            }


            /// <summary>
            /// Did the load fail
            /// </summary>
            public bool Failed { get; set; }
        }

        /// <summary>
        /// Event Handler for Load Failed Event
        /// </summary>
        /// <param name="sender">Object creating the event</param>
        /// <param name="e">Event arg of type LoadFailedEventArgs</param>
        public delegate void LoadFailedEventHandler(object sender, LoadFailedEventArgs e);

        /// <summary>
        /// Load Failed Event
        /// </summary>
        public event LoadFailedEventHandler PanelShutdownDataLoadEvent;

        /// <summary>
        /// Raise a load failed event
        /// </summary>
        /// <param name="failed">was the load a failure</param>
        protected virtual void RaisePanelShutdownDataLoadEvent(bool failed)
        {
            // Within this class the true case is raised only by TestActiveSessionConnection; the
            // connection methods raise false.
            if (PanelShutdownDataLoadEvent != null) PanelShutdownDataLoadEvent(this, new LoadFailedEventArgs(failed));
        }


        #endregion

        private void TestActiveSessionConnection()
        {
            // Held across the whole network test, so state changes from ServerPoll and from the
            // connect methods cannot interleave.
            lock (startStateLock)
            {
                try
                {
                    if (TryConnect())
                    {
                        // This flag means a crash happened while show data was loading. Failsafe
                        // is requested only when the session is the local one and the engine
                        // reports MasterBackups or SlaveAndBackup.
                        if (panelShutdownDataLoadFailed && ActiveSession.Id == LocalDeviceSessionId)
                        {
                            if (ActiveSession.ServerInfo.ServerMode == AcwDeviceMode.MasterBackups ||
                                ActiveSession.ServerInfo.ServerMode == AcwDeviceMode.SlaveAndBackup)
                            {
                                RaisePanelShutdownDataLoadEvent(true); // we have just been restarted after a crash during loading showdata, so tell the world to use failsafe!
                            }
                        }

                        // A refused processor connection also skips RefreshDeviceInfo, so the
                        // properties keep their previous values.
                        if (ActiveSession.ServerInfo.ServerMode == AcwDeviceMode.Processor && !AllowProcessorConnection)
                        {
                            StartState = StartupStates.RemoteEngineUnavailable;
                        }
                        else
                        {
                            if (ActiveSession.ServerInfo.ServerMode == AcwDeviceMode.Backup)
                            {
                                // BackupMode then makes OnStartStateChanged raise Connected.
                                StartState = StartupStates.BackupMode;
                            }
                            else
                            {
                                StartState = ActiveSession.State;
                            }
                            RefreshDeviceInfo();
                        }
                    }
                    else if (ActiveSession != null && ActiveSession.Id != LocalDeviceSessionId)
                    {
                        // A remote session that cannot be reached is reported as unavailable
                        // instead of Waiting.
                        StartState = StartupStates.RemoteEngineUnavailable;
                    }
                    else
                    {
                        // Reached when the local session is unreachable or there is no active
                        // session.
                        StartState = StartupStates.Waiting;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the test is logged and leaves the controller Waiting.
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    StartState = StartupStates.Waiting;
                }
            }
        }

      

        public void PanelShutdownDataLoadFailed(bool state)
        {
            // Writing an equal value would give the same result; the comparison only skips the
            // store.
            if (panelShutdownDataLoadFailed != state)
            {
                panelShutdownDataLoadFailed = state;
            }
        }

        private bool panelShutdownDataLoadFailed;

        public virtual bool TryConnect()
        {
            // False when no session is active, so callers treat "no session" the same as
            // "unreachable".
            return ActiveSession != null && ActiveSession.TestConnection();
        }

        public void Disconnect()
        {
            // Stops further timer firings first, then discovery. Clearing ActiveSession
            // disconnects it and unhooks the termination handler.
            serverPollTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            StopPollingTitanNet();
            ActiveSession = null;
            StartState = StartupStates.Waiting;
        }


        #region IDisposable

        public override void Dispose(bool disposing)
        {
            try
            {
                // The cleanup runs once. A failure in Disconnect is logged as a warning so the
                // manager and adapter are still released.
                if (disposing && !disposed)
                {
                    try
                    {
                        Disconnect();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
                    }
                    DeviceManager = null;
                    sessionClients = null;
                }
            }
            finally
            {
                // Placed in finally, so the disposed flag and the base Dispose run even when
                // cleanup throws.
                disposed = true;
                base.Dispose(disposing);
            }
        }

        private bool disposed = false;

        #endregion

        public override string XmlNodeName
        {
            // Root element name used by SaveCurrentSession.
            get { return "titan"; }
        }

        public override void Reset()
        {
            // Runs the same connection test and refresh as the constructor.
            RefreshProperties();
        }

        /// <summary>
        /// Reconnect the controllers.
        /// </summary>
        public void ReconnectControllers()
        {
            // A panel-only device registers with its own info. Otherwise the method blocks for up
            // to a minute waiting for the local engine and registers with the local server info.
            if (PanelOnlyDeviceInfo != null)
            {
                ActiveSession.TitanHub.RegisterClient(ClientId, PanelOnlyDeviceInfo);
            }
            else
            {
                var local = GetLocalServer();
                WaitForConnection(local, TimeSpan.FromMinutes(1));
                if (LocalDevice != null && LocalDevice.ServerInfo != null && ActiveSession.IsHubConnected)
                {
                    ActiveSession.TitanHub.RegisterClient(ClientId, LocalDevice.ServerInfo);
                }
                else
                {
                    ExceptionManager.LogException(new Exception("Problem with reconnecting, couldn't connect to local server to get device info"), System.Diagnostics.TraceEventType.Error);
                }

                // Makes the local engine's slave mode match the active session after it has
                // registered again.
                UpdateLocalDeviceSlaveMode();
            }

            // Perform the full connection as actions are taken to allow RDM commands to be processed, for instance.
            ActiveSession.FullConnect();
        }

        private void UpdateLocalDeviceSlaveMode()
        {
            // An active local session clears slave mode. Otherwise the local engine follows
            // ActiveSessionId, which is null when no session is active.
            if (LocalDevice != null && LocalDevice.IsHubConnected)
            {
                if (ActiveSessionId == LocalDeviceSessionId)
                {
                    ((ITitanSession)LocalDevice).TitanHub.SetSlaveMode(false, null);
                }
                else
                {
                    ((ITitanSession)LocalDevice).TitanHub.SetSlaveMode(true, ActiveSessionId);
                }
            }
        }

        public void AddSession(ISessionConnection session)
        {
            // ClientId is set before the session is stored. Add throws on a duplicate Id and
            // leaves the existing entry in place.
            session.ClientId = ClientId;
            allSessions.Add(session.Id, session);
            // One connection test fills in ServerInfo and IsHubConnected before the steps below
            // use them.
            session.TestConnection();
            if (session.ServerInfo != null && DeviceInfoController != null)
            {
                DeviceInfoController.UpdateDeviceInfo(session.ServerInfo.ToEnumerable());
            }
            try
            {
                if (session.IsHubConnected)
                {
                    // Registration prefers the local engine's server info and falls back to
                    // PanelOnlyDeviceInfo. With neither, nothing is registered.
                    if (LocalDevice != null && LocalDevice.ServerInfo != null)
                    {
                        session.TitanHub.RegisterClient(ClientId, LocalDevice.ServerInfo);
                    }
                    else if (PanelOnlyDeviceInfo != null)
                    {
                        session.TitanHub.RegisterClient(ClientId, PanelOnlyDeviceInfo);
                    }
                }
            }
            catch (CommunicationException)
            {
            }
        }

        public AcwTitanNetDeviceInformation PanelOnlyDeviceInfo { get; set; }

        public void SetCurrentSession(string sessionId)
        {
            // The indexer throws for an unknown id. The swap disconnects the previous session, and
            // StartState then takes the new session's state.
            ActiveSession = allSessions[sessionId];
            StartState = ActiveSession.State;
        }

        public void ConnectSettings(string sessionId, bool lazy, AcwShowSectionRoles role)
        {
            ISessionConnection session;
            if (allSessions.TryGetValue(sessionId, out session))
            {
                // Only a TitanWcfSession takes a role. For other types, and for unknown ids, the
                // call does nothing.
                if (session is TitanWcfSession)
                {
                    ((TitanWcfSession)session).Role = role;
                }
            }
        }

    /// <summary>
    /// Published through StartState. This controller itself assigns Waiting, BackupMode,
    /// RemoteEngineUnavailable and ChangingSession; the other values come from the session's State.
    /// </summary>
    public enum StartupStates
        {
            SoftwareVersionMissmatch = -4,
            RemoteEngineUnavailable = -3,
            BackupMode = -2,
            Waiting = -1,
            Startup = 0,
            LicenseRequired = 1,
            LicenseExpired = 2,
            LicenseConfigError = 3,
            DongleRequired = 4,
            OfflineMode = 5,
            DongleActive = 6,
            DongleTitanOneActive = 7,
            DongleTitanTwoActive = 8,
            DebugMode = 9,
            /// <summary>
            /// The StartState setter discards this value, so assigning it leaves the previous state
            /// in place.
            /// </summary>
            Loading = 10,
            ChangingSession = 11,
            ButtonOSMode = 12,
            Full = 13,
            Mini = 14,
            SafeModePanel = 15,
            NetworkAuthentication = 16,
            NetworkCertificateExchanged = 17,
            NetworkClientRequest = 18,
            NetworkEstablished = 19,
            NetworkTransition = 20,
            Stopped = 21,
            StartFailed = 22,
            StopFailed = 23,
            Started = 24,
            StartedSyncing = 25,
            Executing = 26,
            ExecutingSyncing = 27,
            ExecutingSyncingMusical = 28,
            Synchronising = 29,
            OSStarting = 30,
            MusicalStarting = 31,
            Initialising = 32,
        }

        void RemoveSession(string sessionId)
        {
            // The active session must be changed first; removing it throws.
            if (ActiveSession != null && sessionId == ActiveSession.Id)
            {
                throw new InvalidOperationException("Can't remove the active session!");
            }

            ISessionConnection connection;
            if (allSessions.TryGetValue(sessionId, out connection))
            {
                // The connection is disposed before removal. An unknown id is a no-op.
                connection.Dispose();
            }
            allSessions.Remove(sessionId);
        }

        public void ResetDiscovery()
        {
            // Unlike RestartDiscovery, this leaves the SLP manager running while the agents are
            // refreshed.
            DeviceManager.RefreshAgents();
        }

        [MenuAction("Shutdown", typeof(VoidHandler))]
        public void Shutdown()
        {
            // Ends the process at once with the current exit code; Dispose is not called first.
            Environment.Exit(Environment.ExitCode);
        }

        [MenuAction("Reset", typeof(BooleanHandler))]
        public void Reset(bool clearLegend)
        {
            // Like the legend below, this is saved only when the local hub is connected; otherwise
            // the call does nothing.
            SaveLocalDeviceColour(new AcwColour(0));

            if (clearLegend)
            {
                SaveLocalDeviceLegend(string.Empty);
            }

            // Re-tests the connection and refreshes so the menus show what the engine now reports.
            RefreshDeviceInfo(true);
        }

        [MenuAction("SaveLocalDeviceColour", typeof(AcwColourHandler))]
        public void SaveLocalDeviceColour(AcwColour newColour)
        {
            // The menu property is updated only after the hub call returns, so a thrown call
            // leaves the old colour shown.
            if (LocalDevice != null && LocalDevice.IsHubConnected)
            {
                ((ITitanSession)LocalDevice).TitanHub.SetDeviceIdColour(newColour);
                LocalDeviceColour = newColour;
            }
        }

        [MenuProperty("LocalDeviceColour", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<AcwColour> localDeviceColour = new MenuProperty<AcwColour>(new AcwColour(0, 0, 0, 0));
        public AcwColour LocalDeviceColour
        {
            get { return localDeviceColour.Value; }
            set { localDeviceColour.Value = value; }
        }

        [MenuAction("SaveLocalDeviceLegend", typeof(StringHandler))]
        public void SaveLocalDeviceLegend(string newLegend)
        {
            // Same rule as the colour: nothing changes unless the local hub is connected, and the
            // property follows a successful hub call.
            if (LocalDevice != null && LocalDevice.IsHubConnected)
            {
                ((ITitanSession)LocalDevice).TitanHub.SetDeviceLegend(newLegend);
                LocalDeviceLegend = newLegend;
            }
        }

        [MenuProperty("LocalDeviceLegend", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<string> localDeviceLegend = new MenuProperty<string>(string.Empty);
        public string LocalDeviceLegend
        {
            get { return localDeviceLegend.Value; }
            set { localDeviceLegend.Value = value; }
        }

        [MenuProperty("DeviceLegend", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<string> deviceLegend = new MenuProperty<string>(string.Empty);
        public string DeviceLegend
        {
            get { return deviceLegend.Value; }
            set { deviceLegend.Value = value; }
        }

        [MenuProperty("DeviceServerMode", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<AcwDeviceMode> serverMode = new MenuProperty<AcwDeviceMode>(AcwDeviceMode.Offline);
        public AcwDeviceMode DeviceServerMode
        {
            get { return serverMode.Value; }
            set { serverMode.Value = value; }
        }

        [MenuProperty("DmxOutputEnabled", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<bool> dmxOuputEnabledProperty = new MenuProperty<bool>(true);
        public bool DmxOutputEnabled { get { return dmxOuputEnabledProperty.Value; } set { dmxOuputEnabledProperty.Value = value; } }

        [MenuProperty("DeviceInfo", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<AcwTitanNetServerInformation> serverInfo = new MenuProperty<AcwTitanNetServerInformation>(null);
        public AcwTitanNetServerInformation DeviceInfo 
        { 
            get { return serverInfo.Value; } 
            set { serverInfo.Value = value; }
        }

        [MenuProperty("BackupTargetLegend", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<string> backupTargetLegendProperty = new MenuProperty<string>(string.Empty);
        public string BackupTargetLegend
        {
            get { return backupTargetLegendProperty.Value; }
            set { backupTargetLegendProperty.Value = value; }
        }

        [MenuProperty("HasConnectedSlaves", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<Boolean> hasConnectedSlavesProperty = new MenuProperty<bool>(false);
        public Boolean HasConnectedSlaves
        {
            get { return hasConnectedSlavesProperty.Value; }
            set { hasConnectedSlavesProperty.Value = value; }
        }

        [MenuProperty("LocalDeviceRdmId", false, MenuAPIVisibility.All)]
        private readonly MenuProperty<string> localDeviceIdproperty = new MenuProperty<string>(string.Empty);
        public string LocalDeviceRdmId
        {
            get
            {
                // Reading the id fills the cache from the local device when it is still empty.
                CacheLocalDeviceId();
                return localDeviceIdproperty.Value;
            }
            set { localDeviceIdproperty.Value = value; }
        }

        /// <summary>
        /// Save a reference to the current session in the supplied xml writer.
        /// </summary>
        /// <remarks>Used to store session info and resume the session on shutdown and startup.</remarks>
        /// <param name="writer"></param>
        public void SaveCurrentSession(System.Xml.XmlWriter writer)
        {
            // Writes <titan activeSessionId="…"><activeSessionInfo>serialized server
            // info</activeSessionInfo></titan>. It needs an active session with server info.
            writer.WriteStartElement(this.XmlNodeName);
            writer.WriteAttributeString("activeSessionId", ActiveSession.Id);

            writer.WriteStartElement("activeSessionInfo");

            var serialiser = new System.Runtime.Serialization.DataContractSerializer(typeof(AcwTitanNetServerInformation));
            serialiser.WriteObject(writer, ActiveSession.ServerInfo);

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Load info about the last saved session.
        /// </summary>
        /// <remarks>Used to reconnect to the last used session.
        /// If its not been specified always connect to the local session.</remarks>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool LoadCurrentSession(System.Xml.XPath.XPathNavigator node)
        {
            // Expects node to be the element written by SaveCurrentSession. A saved local session
            // returns false, so startup does not resume it from this record.
            System.Xml.XPath.XPathNavigator lastSessionNode = node.SelectSingleNode("@activeSessionId");
            if (lastSessionNode != null)
            {        
                //Do not reconnect to the local server
                if (lastSessionNode.Value == LocalDeviceSessionId)
                {
                    return false;
                }
                
                try
                {
                    var serialiser = new System.Runtime.Serialization.DataContractSerializer(typeof(AcwTitanNetServerInformation));
                    var infoNode = node.SelectSingleNode("activeSessionInfo");
                    if (infoNode != null)
                    {
                        // Moves onto the serialized server-info element, the first child of
                        // activeSessionInfo, before reading its subtree.
                        infoNode.MoveToFirstChild();
                        var session = new TitanTcpWcfSession((AcwTitanNetServerInformation)serialiser.ReadObject(infoNode.ReadSubtree()));
                        // AddSession throws on a duplicate id; only serialization failures are
                        // caught below.
                        AddSession(session);
                        ConnectSettings(session.Id, false, AcwShowSectionRoles.TitanShowSectionClient);
                        SetCurrentSession(session.Id);
                        return true;
                    }
                }
                catch (System.Runtime.Serialization.SerializationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                }
            }
            // Also reached when the attribute or the info element is missing, or when
            // deserialization fails.
            return false;
        }

        /// <summary>
        /// Get the session options for the specified session id.
        /// </summary>
        /// <param name="sessionId">Id of the session to get the options for.</param>
        /// <param name="couldConnect">out flag, could the application connect to this session.</param>
        /// <param name="couldTakeOver">out flag, could the application take over this session.</param>
        public void GetSessionOptions(string sessionId, out bool couldConnect, out bool couldTakeOver)
        {
            couldConnect = false;
            couldTakeOver = false;

            ISessionConnection session;

            // couldConnect applies the same rules as NetworkMasterServers, apart from the
            // active-server check.
            if (sessionId != null && allSessions.TryGetValue(sessionId, out session))
            {
                if (session.Id != LocalDeviceSessionId
                    && session.IsContactable
                    && session.ServerInfo.IsMatchingSoftwareVersion)
                {
                    if (session.ServerInfo.ServerMode == AcwDeviceMode.Master || session.ServerInfo.ServerMode == AcwDeviceMode.Offline)
                    {
                        couldConnect = true;
                    }
                }
            }

            // couldTakeOver does not depend on sessionId. It is true whenever the local engine has
            // a backup target and is in Backup or SlaveAndBackup mode.
            if (LocalDevice != null && LocalDevice.ServerInfo != null && LocalDevice.ServerInfo.BackupTarget != null)
            {
                if (LocalDevice.ServerInfo.ServerMode == AcwDeviceMode.Backup || LocalDevice.ServerInfo.ServerMode == AcwDeviceMode.SlaveAndBackup)
                {
                    couldTakeOver = true;
                }
            }

        }

        /// <summary>
        /// Copied into every session that AddSession registers, and sent to hubs during
        /// registration.
        /// </summary>
        public AcwClientId ClientId { get; set; }

        // Time sync functionality
        void SyncServerTime()
        {
            try
            {
                // Skips the sync when the active session is local, whether matched by session id
                // or by RDM id, and when its endpoint is "Local".
                if (ActiveSession != null && ActiveSessionId != LocalDeviceSessionId && ActiveSessionId != LocalDeviceRdmId &&
                    ActiveSession.ServerInfo.EndPointAddress != "Local")
                {
                    Uri endpoint = new Uri(ActiveSession.ServerInfo.EndPointAddress);
                    // Queries the host of the engine's endpoint on port 1234, takes three samples,
                    // and stores the clock offset of the second one. Failures are only logged.
                    var sntp = new global::Acn.Sntp.SntpClient(endpoint.DnsSafeHost) { Port = 1234 };
                    var timings = sntp.GetTime(3, false);
                    ActiveSession.ServerTimeOffset = timings[1].LocalClockOffset;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
