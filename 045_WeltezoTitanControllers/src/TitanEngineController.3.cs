/*
 * Manages which Titan server session the application talks to, keeping every known session in one
 * dictionary keyed by session id, with the local device stored under LocalDeviceSessionId. An SLP
 * device manager discovers remote servers and UpdateSlpDevices merges them into that dictionary,
 * while the menu actions switch the active session through SetCurrentSession and the ActiveSession
 * setter. The setter disconnects the old session, rewires the hub's terminate handler and
 * refreshes the menu-visible device properties. TestActiveSessionConnection turns the active
 * session's reachability and server mode into StartState, and changes to StartState fire the
 * Connected event. A one-shot timer queues Connect(true), which re-arms the timer, so polling
 * repeats every PollInterval milliseconds once started; the active session can also be written to
 * and restored from XML.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;

    using Acn.Helpers;
    using Acn.Sntp;

    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Menus.Property;
    using Weltezo.Titan.Controllers.Session;

    /// <summary>A controller responsible for managing the connection to the server.</summary>
    [MenuProvider("Titan")]
    public class TitanEngineController : Controller
    {
        #region Private Constants and Fields

        /// <summary>
        /// SLP service type handed to the device manager; UpdateSlpDevices strips this same text
        /// plus a trailing colon from each discovered URL to get the endpoint path.
        /// </summary>
        private const string serviceType = "service:titanserver.weltezo";

        private const string slpScope = "DEFAULT";

        /// <summary>
        /// Built in the constructor with only a callback, so it stays idle until Connect(true) arms
        /// it with a due time; Disconnect sets it back to infinite.
        /// </summary>
        private Timer serverPollTimer;

        /// <summary>
        /// Set in the finally block of Dispose so the Disconnect and teardown branch runs at most
        /// once.
        /// </summary>
        private bool disposed;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Optional sink for server information; every push of ServerInfo in this class checks it
        /// for null first, so leaving it unset only skips those updates.
        /// </summary>
        public DeviceInformationController DeviceInfoController { get; set; }

        #endregion

        /// <summary>
        /// Menu-visible copy of the active session id, written only through ActiveSessionId so that
        /// ConnectedToLocal is recomputed on every change.
        /// </summary>
        [MenuProperty("ActiveSessionId", false)]
        private readonly MenuProperty<string> activeSessionIdProperty = new MenuProperty<string>(null);

        #region Events

        // Event is raised when the connection to the server has been established.
        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<StartupStates>> Connected
        {
            // Forwards subscriptions to the private connected delegate, which OnConnected invokes
            // with the current StartState.
            add
            {
                this.connected += value;
            }

            remove
            {
                this.connected -= value;
            }
        }

        private event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<StartupStates>> connected;

        #endregion

        /// <summary>
        /// Starts true and is recomputed whenever ActiveSessionId is assigned.
        /// </summary>
        [MenuProperty("ConnectedToLocal", false)]

        private readonly MenuProperty<bool> connectedToLocal = new MenuProperty<bool>(true);

        /// <summary>
        /// Menu-visible flag read and written only through DoBackup; starts false.
        /// </summary>
        [MenuProperty("DoBackup", false)]

        private readonly MenuProperty<bool> doBackup = new MenuProperty<bool>(false);

        /// <summary>
        /// Order matters here: SessionAdaptor must exist before RefreshProperties runs, because
        /// RefreshDeviceInfo reaches ActiveSession through SessionAdaptor.Session and would fail on
        /// a null adapter. Discovery itself is not started; StartPollingTitanNet does that.
        /// </summary>
        public TitanEngineController()
        {
            this.serverPollTimer = new Timer(this.ServerPoll);
            // Assigned through the DeviceManager property so its setter subscribes UpdateComplete
            // and UnhandledException.
            this.DeviceManager = new SlpDeviceManager();
            this.DeviceManager.Scope = slpScope;
            this.DeviceManager.ServiceType = serviceType;
            this.DeviceManager.FetchAttributes = true;
            // Three-second discovery poll; StartPollingTitanNet restores this same value after
            // starting.
            this.DeviceManager.PollInterval = new TimeSpan(0, 0, 3);
            
            this.SessionAdaptor = new TitanSessionAdapter();

            this.RegisterInterfaces();
            this.RefreshProperties();
        }

        #region Properties

        /// <summary>
        /// Exposes the same adapter object as SessionAdaptor under the ITitanSession interface;
        /// TitanHub, IsConnected, ClientId and SectionName are read through it.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.sessionClients;
            }
        }

        protected TitanSessionAdapter SessionAdaptor
        {
            get
            {
                return this.sessionClients;
            }
            set
            {
                this.sessionClients = value;
            }
        }

        protected ISessionConnection ActiveSession
        {
            get
            {
                return this.SessionAdaptor.Session;
            }

            // Order of steps: the old session is disconnected and its terminate handler is
            // detached before the new session is stored, so a terminate from the old hub no longer
            // sends the controller back to the local master. The id is then updated, which also
            // recomputes ConnectedToLocal, the handler is attached to the hub events the adapter
            // now reports, and device info is refreshed. Assigning null leaves ActiveSessionId
            // null and lets RefreshDeviceInfo clear the device properties.
            set
            {
                if (this.SessionAdaptor.Session != null)
                {
                    this.SessionAdaptor.Session.Disconnect();
                }

                if (this.SessionAdaptor.TitanHubEvents != null)
                {
                    // TitanHubEvents is read from the adapter both before and after the new
                    // session is stored, so a handler is removed from one event source and added
                    // to the other.
                    this.SessionAdaptor.TitanHubEvents.TerminateConnection -= TitanHubEvents_TerminateConnection;
                }

                this.SessionAdaptor.Session = value;
                if (this.ActiveSession != null)
                {
                    this.ActiveSessionId = this.ActiveSession.Id;
                }
                else
                {
                    this.ActiveSessionId = null;
                }

                if (this.SessionAdaptor.TitanHubEvents != null)
                {
                    this.SessionAdaptor.TitanHubEvents.TerminateConnection += TitanHubEvents_TerminateConnection;
                }

                // With a null session this runs the else branch of RefreshDeviceInfo, which resets
                // the device properties to their empty defaults.
                this.RefreshDeviceInfo();
            }
        }

        #endregion

        /// <summary>
        /// When the active server ends the connection, the controller falls back to the local
        /// master; the switch is queued through BeginInvoke rather than run inside the event
        /// handler.
        /// </summary>
        void TitanHubEvents_TerminateConnection(object sender, TerminateConnectionEventArgs e)
        {
            this.BeginInvoke(new Action(() => this.ConnectToLocalMaster()));
        }

        public string ActiveSessionId
        {
            get
            {
                return this.activeSessionIdProperty.Value;
            }

            // Example: assigning "LocalDevice" makes ConnectedToLocal true, while any remote id or
            // null makes it false.
            set
            {
                this.activeSessionIdProperty.Value = value;
                this.ConnectedToLocal = this.activeSessionIdProperty.Value == LocalDeviceSessionId;
            }
        }

        public bool ConnectedToLocal
        {
            get
            {
                return this.connectedToLocal.Value;
            }

            set
            {
                this.connectedToLocal.Value = value;
            }
        }

        public bool DoBackup
        {
            get { return this.doBackup.Value; }
            set { this.doBackup.Value = value; }
        }

        /// <summary>
        /// Dictionary key of the local device's session; ActiveSessionId is compared against it to
        /// tell local from remote sessions.
        /// </summary>
        public const string LocalDeviceSessionId = "LocalDevice";

        /// <summary>
        /// Null when no session is stored under the local key, so every caller tests it before
        /// touching TitanHub or ServerInfo.
        /// </summary>
        protected ISessionConnection LocalDevice
        {
            get
            {
                ISessionConnection result;
                this.allSessions.TryGetValue(LocalDeviceSessionId, out result);
                return result;
            }
        }

        public string GetLocalLibraryPath(AcwLibrary library)
        {
            // Returns an empty string rather than throwing when the local device is missing or its
            // hub is not connected.
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected)
            {
                return this.LocalDevice.TitanHub.GetLibraryPath(library);
            }

            return string.Empty;
        }

        /// <summary>
        /// Ensures we have a cached copy of the local device ID if we're connected to the local server
        /// </summary>
        void CacheLocalDeviceId()
        {
            // The id is filled only while empty, so once a local ServerInfo has been seen the
            // value is kept even if the local session later disappears; LocalDeviceRdmId relies on
            // this cached copy.
            if (string.IsNullOrEmpty(this.localDeviceIdproperty.Value))
            {
                var localDevice = LocalDevice;
                if (localDevice != null && localDevice.ServerInfo != null)
                {
                    this.localDeviceIdproperty.Value = localDevice.ServerInfo.Id;
                }
            }
        }

        // Does the current local server have any connected networked clients
        [MenuAction("HasLocalServerGotConnectedClients", typeof(Func<bool>))]
        public bool HasLocalServerGotConnectedClients()
        {
            // Without a connected local hub the answer is false rather than an exception.
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
            {
                List<AcwTitanNetDeviceInformation> clients = this.LocalDevice.TitanHub.GetClients();

                // A client counts only if it is connected to some server and is not this device
                // itself; a list holding just the local device's own entry therefore gives false.
                return clients.Any(
                    c => c.ConnectedTo != null && c.Id != this.LocalDeviceRdmId);
            }

            return false;
        }

        // Is the current local server connecting to a backup
        [MenuAction("IsLocalServerDoingBackup", typeof(Func<bool>))]
        public bool IsLocalServerDoingBackup()
        {
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
            {
                AcwTitanNetServerInformation serverInfo = this.LocalDevice.TitanHub.DeviceInfo;
                // A non-null BackupTarget on the local server's info is taken to mean it is
                // running as a backup.
                return serverInfo.BackupTarget != null;
            }

            return false;
        }


        [MenuAction("ConnectToSession", typeof(StringBooleanHandler))]
        public void ConnectToRemoteMasterSession(string sessionId, bool doBackup)
        {
            // Unknown or empty ids do nothing; GetSessionOptions then rejects the local session,
            // unreachable servers, mismatched software versions and servers whose mode is neither
            // Master nor Unknown.
            if (!string.IsNullOrEmpty(sessionId) && this.allSessions.ContainsKey(sessionId))
            {
                this.GetSessionOptions(sessionId, out var couldConnect, out _);

                if (!couldConnect)
                {
                    return;
                }

                // Connect to the session
                this.StopPollingTitanNet();

                // The local device is told which session it is a slave of before the active
                // session changes; with doBackup it also connects as a backup under ClientId plus
                // "_Backup", the same suffix SyncNowLocal uses, so the two must stay in step.
                if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
                {
                    this.LocalDevice.TitanHub.SetSlaveMode(true, sessionId);

                    if (doBackup)
                    {
                        this.LocalDevice.TitanHub.ConnectAsBackup(
                            this.allSessions[sessionId].ServerInfo.EndPointAddress,
                            new AcwClientId(this.ClientId.ClientId+"_Backup"),
                            this.Session.SectionName,
                            true);

                        this.LocalDevice.TestConnection();
                    }
                }

                // Role is set before the session becomes active so the connection made afterwards
                // uses Primary and Reference.
                this.ConnectSettings(sessionId, false, AcwShowSectionRoles.Primary | AcwShowSectionRoles.Reference);


                // ChangingSession is shown first; SetCurrentSession then copies the session's own
                // state, which the setter ignores if it is Loading, and
                // TestActiveSessionConnection settles the final state.
                this.StartState = StartupStates.ChangingSession;
                this.SetCurrentSession(sessionId);
                this.TestActiveSessionConnection();
            }
        }

        [MenuAction("ConnectToLocalMaster", typeof(VoidHandler))]
        public void ConnectToLocalMaster()
        {
            // Does nothing if no local session has been added yet.
            if (this.allSessions.ContainsKey(LocalDeviceSessionId))
            {
                // Connect to the session
                this.StopPollingTitanNet();

                this.StartState = StartupStates.ChangingSession;
                this.SetCurrentSession(LocalDeviceSessionId);
                this.TestActiveSessionConnection();

                // Slave mode is cleared only after the switch, and only when the local hub is
                // connected.
                if (this.LocalDevice != null && this.LocalDevice.IsHubConnected)
                {
                    this.LocalDevice.TitanHub.SetSlaveMode(false, null);
                }
            }
        }

        [MenuAction("TerminateSession", typeof(VoidHandler))]
        public void TerminateSession()
        {
            // Acts on the active session's hub, so an active session must be set; listeners are
            // then told the server list changed.
            this.ActiveSession.TitanHub.TerminateAllClients();
            this.OnServerListUpdatedChanged();
        }

        /// <summary>
        /// The TryConnect result is discarded; it is called only so the active session tests its
        /// connection before the properties are read.
        /// </summary>
        void RefreshDeviceInfo(bool fetchFromTitan)
        {
            if(fetchFromTitan)
            {
                this.TryConnect();
            }

            this.RefreshDeviceInfo();
        }

        /// <summary>
        /// Two parts: the local device's colour and legend, guarded by their own try block, then
        /// the active session's info copied into the menu properties. Without an active session all
        /// active-session properties are reset, while LocalDeviceColour and LocalDeviceLegend keep
        /// their last values.
        /// </summary>
        public void RefreshDeviceInfo()
        {
            if (this.ActiveSession != null)
            {
                this.CacheLocalDeviceId();

                try
                {
                    // Get the local device's colour
                    if (this.LocalDevice != null && this.LocalDevice.IsHubConnected && this.LocalDevice.State != StartupStates.Waiting)
                    {
                        // Skipped while the local device is still in the Waiting state, so the
                        // last known colour and legend stay in place.
                        var info = this.LocalDevice.ServerInfo;
                        if (info != null)
                        {
                            this.LocalDeviceColour = info.IdColour;
                            this.LocalDeviceLegend = info.Legend;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure reading local info resets colour and legend to the same defaults
                    // their properties start with.
                    this.LocalDeviceColour = new AcwColour(0, 0, 0, 0);
                    this.LocalDeviceLegend = String.Empty;
                }

                // Get the info about the active session
                this.DeviceInfo = this.ActiveSession.ServerInfo;
                // A session without ServerInfo leaves every active-session property, and the
                // time-sync counter, unchanged.
                if (this.DeviceInfo != null)
                {
                    this.DeviceLegend = this.DeviceInfo.Legend;
                    this.DeviceServerMode = this.DeviceInfo.ServerMode;
                    this.DmxOutputEnabled = this.DeviceInfo.DmxEnabled;

                    // With no backup target the previous BackupTargetLegend is left as it was
                    // rather than cleared.
                    if (this.DeviceInfo.BackupTarget != null)
                    {
                        this.BackupTargetLegend = this.DeviceInfo.BackupTarget.Legend;
                    }

                    // Uses the same rule as HasLocalServerGotConnectedClients, but on the active
                    // server's client list; a null list gives false.
                    this.HasConnectedSlaves = this.DeviceInfo.Clients != null ?
                        this.DeviceInfo.Clients.Any(
                                c => c.ConnectedTo != null && c.Id != this.LocalDeviceRdmId) : false;

                    if (this.DeviceInfoController != null)
                    {
                        this.DeviceInfoController.UpdateDeviceInfo(DeviceInfo.ToEnumerable());
                    }

                    // The counter cycles 1, 2, 3, 0, so the server time is synced on every fourth
                    // refresh that has device info; starting from 0, the fourth call is the first
                    // to sync.
                    this.timeUpdateCounter = (this.timeUpdateCounter+1)%4;
                    if (timeUpdateCounter == 0)
                    {
                        this.SyncServerTime();
                    }
                }
            }
            else
            {
                this.DeviceInfo = null;
                this.DeviceLegend = String.Empty;
                this.DeviceServerMode = AcwDeviceMode.Unknown;
                this.DmxOutputEnabled = false;
                this.BackupTargetLegend = string.Empty;
                this.HasConnectedSlaves = false;
            }
        }

        /// <summary>
        /// Returns a list of the users for a given session
        /// </summary>
        public List<string> GetServerUsers(string sessionId)
        {
            // Dummy example to prove it is workings.
            return new List<string>{ "Operator" };
        }

        /// <summary>
        /// Menu-visible selected session id, exposed through SelectedSessionId.
        /// </summary>
        [MenuProperty("SelectedSessionId", false)]
        private readonly MenuProperty<string> selectedSessionIdProperty = new MenuProperty<string>(null);

        public string SelectedSessionId
        {
            get
            {
                return this.selectedSessionIdProperty.Value;
            }

            set
            {
                this.selectedSessionIdProperty.Value = value;
            }
        }

        public string SelectedUser { get; set; }

        #region Methods

        /// <summary>
        /// Exceptions raised inside the device manager are logged as errors rather than allowed to
        /// escape; non-Exception objects are ignored.
        /// </summary>
        void deviceManager_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #endregion

        private SlpDeviceManager deviceManager
        {
            get;
            set;
        }

        /// <summary>
        /// Replacing the manager unsubscribes both handlers from the old one and disposes it before
        /// wiring the new one; Dispose assigns null here to tear discovery down.
        /// </summary>
        private SlpDeviceManager DeviceManager
        {
            get
            {
                return this.deviceManager;
            }

            set
            {
                if (this.deviceManager != null)
                {
                    this.deviceManager.UpdateComplete -= deviceManager_UpdateComplete;
                    this.deviceManager.UnhandledException -= deviceManager_UnhandledException;
                    this.deviceManager.Dispose();
                }

                this.deviceManager = value;

                if (this.deviceManager != null)
                {
                    this.deviceManager.UpdateComplete += deviceManager_UpdateComplete;
                    this.deviceManager.UnhandledException += deviceManager_UnhandledException;
                }
            }
        }

        /// <summary>
        /// Fires when all servers have been discover
        /// </summary>
        void deviceManager_UpdateComplete(object sender, SlpUpdateEventArgs e)
        {
            // The update is handed to UniqueInvoke instead of being run inside the device
            // manager's event handler.
            this.UniqueInvoke(1, new VoidHandler(this.UpdateSlpDevices));
        }

        /// <summary>
        /// Syncs the list of sessions the the list of discovered TitanNet servers
        /// </summary>
        void UpdateSlpDevices()
        {
            // Works on a snapshot of the discovered devices.
            var slpClients = this.DeviceManager.GetDevices().ToList();
            // Starts with every known session id; each id seen in discovery is removed, so what
            // remains are known sessions the latest discovery did not list.
            HashSet<string> sessionsNotFound = new HashSet<string>(this.allSessions.Keys);

            foreach (var client in slpClients)
            {
                try
                {
                    // Example: a URL "service:titanserver.weltezo:X" becomes the endpoint path
                    // "X/".
                    string clientPath = client.Url.Replace("service:titanserver.weltezo:", String.Empty) + "/";

                    string id;
                    // Devices with no attributes or a blank "Id" are skipped, so they neither
                    // create sessions nor mark existing ones as found.
                    if (client.Attributes != null
                        && client.Attributes.TryGetValue("Id", out id)
                        && !string.IsNullOrWhiteSpace(id))
                    {
                        sessionsNotFound.Remove(id);

                        // If the client is being deleted, remove it from allServers
                        if (client.State == SlpDeviceState.Deleted)
                        {
                            // A deleted server is removed only when an active session exists and
                            // it is not that session; with no active session nothing is removed.
                            if (ActiveSession != null && ActiveSession.Id != id)
                            {
                                // Only remove it if it isn't the active session
                                this.RemoveSession(id);
                            }
                        }

                        // Otherwise if it isn't already a server, add it to the list
                        else
                        {
                            ISessionConnection session;
                            if (this.allSessions.TryGetValue(id, out session))
                            {
                                var _ = session.ServerInfo;

                                // If the TCP connection is cut, update the endpoint
                                //  (as it means the server changed its IP)
                                if (!session.TestConnection()
                                    && session.ServerInfo.EndPointAddress != clientPath)
                                {
                                    // Only TCP WCF sessions can have their endpoint changed; other
                                    // session types keep the old address.
                                    if (session is TitanTcpWcfSession)
                                    {
                                        ((TitanTcpWcfSession)session).ChangeEndpoint(clientPath);
                                    }
                                }
                            }
                            else
                            {
                                // Stays empty when the device reports no attributes.
                                string name = String.Empty;
                                
                                if(client.Attributes != null)
                                {
                                    client.Attributes.TryGetValue("Name", out name);
                                }

                                // New sessions start with no show-section role; ConnectSettings
                                // assigns Primary and Reference when one is chosen.
                                TitanTcpWcfSession newSession = new TitanTcpWcfSession(clientPath, id, name) { Role = AcwShowSectionRoles.None };
                                // AddSession stamps the ClientId, tests the connection and
                                // registers this device with the new server.
                                this.AddSession(newSession);
                            }
                        }
                    }
                }
                catch (Exception SlpEx)
                {
                    // Failures are logged per device so one bad entry does not stop the rest of
                    // the list from being merged.
                    ExceptionManager.LogException(SlpEx, TraceEventType.Error);
                }
            }

            // Sessions missing from discovery are kept, not removed; those that still answer have
            // their info pushed to DeviceInfoController.
            foreach (string id in sessionsNotFound)
            {
                ISessionConnection session;
                if (allSessions.TryGetValue(id, out session) &&
                    session.TestConnection() && session.ServerInfo != null)
                {
                    if (this.DeviceInfoController != null)
                    {
                        this.DeviceInfoController.UpdateDeviceInfo(session.ServerInfo.ToEnumerable());
                    }
                }
            }

            this.OnServerListUpdatedChanged();
        }

        // Starts listening for devices available to connect to
        [MenuAction("StartPollingTitanNet", typeof(VoidHandler))]
        public void StartPollingTitanNet()
        {
            // Does nothing when already running.
            if (this.DeviceManager != null && !this.DeviceManager.Running)
            {
                try
                {
                    // TicksPerSecond / 4 is 2,500,000 ticks, so Start runs with a 250 ms interval
                    // and the 3 s interval is restored right after.
                    this.DeviceManager.PollInterval = new TimeSpan(TimeSpan.TicksPerSecond / 4);

                    this.DeviceManager.Start();

                    this.DeviceManager.PollInterval = new TimeSpan(0, 0, 3);
                }
                catch (Exception exception)
                {
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Returns a copied list, so callers can enumerate it while the dictionary changes.
        /// </summary>
        public IEnumerable<ISessionInfo> ServerList
        {
            get
            {
                return this.allSessions.Values.Cast<ISessionInfo>().ToList();
            }
        }

        /// <summary>
        /// Same lookup as LocalDevice, exposed as ISessionInfo; null when there is no local
        /// session.
        /// </summary>
        public ISessionInfo GetLocalServer()
        {
            ISessionConnection local;
            this.allSessions.TryGetValue(LocalDeviceSessionId, out local);
            return local;
        }

        /// <summary>
        /// Blocks the calling thread. Sessions that are not ISessionConnection, including null,
        /// return at once. With the one-minute timeout used by ReconnectControllers the connection
        /// is tested about every 4 seconds, some 16 times, and the call can end up to 4 seconds
        /// past the deadline because the sleep is not shortened.
        /// </summary>
        public void WaitForConnection(ISessionInfo session, TimeSpan timeout)
        {
            DateTime t2 = DateTime.UtcNow + timeout;
            if (session is ISessionConnection)
            {
                while (! ((ISessionConnection)session).TestConnection() && 
                        DateTime.UtcNow < t2)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(4));
                }
            }
        }

        // Stops listening for available devices
        [MenuAction("StopPollingTitanNet", typeof(VoidHandler))]
        public void StopPollingTitanNet()
        {
            if (this.DeviceManager != null)
            {
                this.DeviceManager.Stop();
            }
        }

        // Stops and restarts the the discovery process
        [MenuAction("RestartTitanNetDiscovery", typeof(VoidHandler))]
        public void RestartDiscovery()
        {
            // Agents are refreshed between stop and start so the restarted discovery uses the new
            // agent list.
            if (this.DeviceManager != null)
            {
                this.DeviceManager.Stop();
                this.DeviceManager.RefreshAgents();
                this.DeviceManager.Start();
            }
        }

        public event EventHandler UserListChanged;

        protected void RaiseUserListChanged()
        {
            if (this.UserListChanged != null)
            {
                this.UserListChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ServerListChanged;

        /// <summary>
        /// Notifies both the menu system, through the "Titan.ServerListChanged" event registered in
        /// RegisterInterfaces, and .NET subscribers of ServerListChanged.
        /// </summary>
        void OnServerListUpdatedChanged()
        {
            Provider.BeginFireEvent("Titan.ServerListChanged");
            if (this.ServerListChanged != null)
            {
                this.ServerListChanged(this, EventArgs.Empty);
            }
        }

        // Gets a list of all discovered masters
        [MenuAction("NetworkMasterServers", typeof(MenuItemsHandler))]
        public List<MenuItem> NetworkMasterServers()
        {
            // Lists remote, contactable servers in Master or Unknown mode with matching software,
            // excluding the server of the active session, so the active session and its ServerInfo
            // must be non-null. Each ServerInfo.Id gives one item, sorted by legend, with text
            // such as a legend followed by a new line and "(Master)", and the server info as Tag.
            return this.ServerList
                .Where(server =>
                       server.Id != LocalDeviceSessionId &&
                       server.IsContactable &&
                       server.ServerInfo != null &&
                       (server.ServerInfo.ServerMode == AcwDeviceMode.Master ||
                        server.ServerInfo.ServerMode == AcwDeviceMode.Unknown) &&
                       server.ServerInfo.Id != this.ActiveSession.ServerInfo.Id &&
                       server.ServerInfo.IsMatchingSoftwareVersion)
                .Distinct(server => server.ServerInfo.Id)
                .OrderBy(server => server.ServerInfo.Legend)
                .Select(server => new MenuItem(server.ServerInfo.Id, server.ServerInfo.Legend, string.Format("{0}\n({1})", server.ServerInfo.Legend, server.ServerInfo.ServerMode))
                    {
                        Tag = server.ServerInfo
                    }).ToList();
        }

        // Marshals a connection attempt to the master for backup
        [MenuAction("ConnectNetworkBackup", typeof(Action<string>))]
        public void ConnectNetworkBackup(string deviceId)
        {
            try
            {
                // Switching to the local master first matters: ConnectAsBackup is called on
                // Session's hub, which is the active session, so the local device must be the one
                // that becomes the backup.
                this.StopPollingTitanNet();
                if (this.ActiveSessionId != LocalDeviceSessionId)
                {
                    this.ConnectToLocalMaster();
                }

                // Matched by ServerInfo.Id, not by dictionary key, and the first match wins.
                ISessionConnection master = this.allSessions.Values.FirstOrDefault(s => s.ServerInfo != null && s.ServerInfo.Id == deviceId);

                if (master != null)
                {
                    // Unlike ConnectToRemoteMasterSession, this uses the plain ClientId and passes
                    // false as the last argument.
                    this.Session.TitanHub.ConnectAsBackup(master.ServerInfo.EndPointAddress, this.Session.ClientId, this.Session.SectionName, false);
                }
            }
            catch (System.ServiceModel.FaultException<TitanAccessDeniedException> exception)
            {
                // An access-denied fault from the server is rethrown as a menu report exception
                // carrying the same message; other exceptions pass through unchanged.
                throw new ObvolinMenuUpRootReportException(exception.Message);
            }
        }

        // Marshals a leave of the device from a backup
        [MenuAction("LeaveBackup")]
        public void LeaveBackup(bool clearShow)
        {
            // Acts on the active session's hub; the refresh tests the connection before re-reading
            // device info.
            this.Session.TitanHub.LeaveBackup(clearShow);
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        [MenuAction("LeaveBackupLocal", typeof(VoidHandler))]
        public void LeaveBackupLocal()
        {
            // Acts on the local hub even when a remote session is active, then switches to the
            // local master before refreshing.
            this.LocalDevice.TitanHub.LeaveBackup(true);
            this.ConnectToLocalMaster();
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        // Marshals a takeover of the master from the backup
        [MenuAction("TakeoverMaster", typeof(VoidHandler))]
        public void TakeoverMaster()
        {
            this.Session.TitanHub.TakeOverFromMaster();
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        [MenuAction("TakeOverLocal", typeof(VoidHandler))]
        public void TakeOverLocal()
        {
            // Same pattern as LeaveBackupLocal: local hub first, then the switch to the local
            // master, then a refresh that tests the connection.
            this.LocalDevice.TitanHub.TakeOverFromMaster();
            this.ConnectToLocalMaster();
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        [MenuAction("SyncNow", typeof(VoidHandler))]
        public void SyncNow()
        {
            this.Session.TitanHub.SyncNow(this.Session.ClientId);
        }

        [MenuAction("SyncNowLocal", typeof(VoidHandler))]
        public void SyncNowLocal()
        {
            // Uses the "_Backup" suffixed client id that ConnectToRemoteMasterSession registers
            // with ConnectAsBackup.
            this.LocalDevice.TitanHub.SyncNow(new AcwClientId(this.Session.ClientId.ClientId+"_Backup"));
        }


        [MenuAction("Backup.RefreshSettings", typeof(VoidHandler))]
        public void RefreshBackupSettings()
        {
            // Pulls the hub's current value into the menu property; the change handler writes back
            // to the hub only for changes not authored by the menu system.
            if (this.TitanHub != null)
            {
                this.BackupBlockNewConnections = this.TitanHub.BlockNewBackupConnections;
            }
        }

        [MenuProperty("Backup.BlockNewConnections", false)]
        private readonly MenuProperty<bool> backupBlockNewConnections = new MenuProperty<bool>(false);

        public bool BackupBlockNewConnections
        {
            get
            {
                return this.backupBlockNewConnections.Value;
            }

            set
            {
                this.backupBlockNewConnections.Value = value;
            }
        }

        [MenuPropertyChanged("Backup.BlockNewConnections")]
        protected void BackupBlockNewConnections_Changed(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;

            // Only changes from other authors are pushed to the hub, so writes the menu system
            // marks as its own do not go back to the server.
            if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.MenuSystem)
            {
                this.TitanHub.BlockNewBackupConnections = this.BackupBlockNewConnections;
            }
        }

        /// <summary>
        /// Puts the cureent device into safe mode
        /// Master device only
        /// </summary>
        [MenuAction("SetSafeMode", typeof(Weltezo.Menus.BooleanHandler))]
        public void SetSafeMode(bool safeMode)
        {
            // Acts on the active session's hub, then refreshes with a connection test.
            this.TitanHub.SetSafeMode(safeMode);
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        #region Public Methods

        /// <summary>
        /// Runs on a timer thread and queues the poll with the SLP updates; failures are logged as
        /// critical so the queued call never throws.
        /// </summary>
        protected void ServerPoll(object state)
        {
            this.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Connect(true) re-arms the one-shot timer for another PollInterval, so each
                    // poll schedules the next.
                    Connect(true);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }
            }));
        }

        /// <summary>
        /// Milliseconds, passed to Timer.Change as the due time; the default 8000 gives one poll
        /// every 8 seconds.
        /// </summary>
        public int PollInterval
        {
            get { return pollInterval; }
            set { pollInterval = value; }
        }

        /// <summary>
        /// Order: the menu-system event, then .NET subscribers with the current StartState, then a
        /// server time sync.
        /// </summary>
        private void OnConnected()
        {
            Provider.FireEvent("Titan.Connected");
            if (connected != null)
            {
                connected(this, new Handles.EventArgs<StartupStates>(this.StartState));
            }

            this.SyncServerTime();
        }

        public bool IsConnected
        {
            get
            {
                return this.Session.IsConnected;
            }
        }

        /// <summary>
        /// The event names registered here must match the strings passed to FireEvent and
        /// BeginFireEvent elsewhere in this class.
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterProperty("Session.Controller", this);
            this.Provider.RegisterEvent("Titan.Connected");
            this.Provider.RegisterEvent("Titan.Disconnected");
            this.Provider.RegisterEvent("Titan.ServerListChanged");
        }

        protected override void RefreshProperties()
        {
            // Tests the active connection and refreshes the device properties; Reset calls this as
            // well.
            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        #endregion

        #region  Start State

        /// <summary>
        /// Guards StartState and is also held for the whole of TestActiveSessionConnection; C#
        /// locks are re-entrant, so the StartState setter can take it again inside that method.
        /// </summary>
        private readonly object startStateLock = new object();

        [MenuProperty("StartState", false)]
        private readonly MenuProperty<StartupStates> startState = new MenuProperty<StartupStates>(StartupStates.Waiting);

        public StartupStates StartState
        {
            get
            {
                lock (this.startStateLock)
                {
                    return this.startState.Value;
                }
            }
            // Loading is silently ignored: assigning it leaves the previous state, for example
            // ChangingSession, in place.
            set
            {
                lock (this.startStateLock)
                {
                    if (value != StartupStates.Loading)
                    {
                        this.startState.Value = value;
                    }
                }
            }
        }

        [MenuPropertyChanged("StartState")]
        void OnStartStateChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = (ActionParameterChangedEventArgs)e;

            switch (this.StartState)
            {
                case StartupStates.BackupMode:
                    this.OnConnected();
                    break;
                case StartupStates.OfflineMode:
                case StartupStates.DongleActive:
                case StartupStates.DongleTitanOneActive:
                case StartupStates.DebugMode:
                    this.UpdateLocalDeviceSlaveMode();
                    if ((StartupStates)eventArgs.OldValue != StartupStates.BackupMode)
                    {
                        this.OnConnected();
                    }
                    break;
            }

            this.RefreshDeviceInfo();
        }

        /// <summary>
        /// Only BackupMode, OfflineMode, DongleActive, DongleTitanOneActive and DebugMode make
        /// OnStartStateChanged fire Connected; Loading can never be stored through StartState.
        /// </summary>
        public enum StartupStates
        {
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
            DebugMode = 8,
            Loading = 9,
            ChangingSession = 10,
        }

        #endregion

        /// <summary>
        /// The active session's hub; the backup settings and SetSafeMode act through it.
        /// </summary>
        public ITitanHub TitanHub
        {
            get
            {
                return this.Session.TitanHub;
            }
        }


        #region Connect / Disconnect methods

        /// <summary>Connects to a Titan.</summary>
        public void Connect()
        {
            this.Connect(true);
        }

        /// <summary>Connects to a Titan.</summary>
        /// <param name="startPolling">Whethe to start polling for remote Titans if this fails to connect.</param>
        public void Connect(bool startPolling)
        {
            // The timer gets PollInterval as its due time and -1 as its period, so it fires once
            // and ServerPoll's call back into Connect(true) keeps the cycle going.
            this.TestActiveSessionConnection();

            if (startPolling)
            {
                this.serverPollTimer.Change(this.PollInterval, -1);
            }
        }

        /// <summary>
        /// Left false, any active session whose server reports Processor mode ends in
        /// RemoteEngineUnavailable.
        /// </summary>
        public bool AllowProcessorConnection { get; set; }


        /// <summary>
        /// Tests the connection to the active session.
        /// </summary>
        void TestActiveSessionConnection()
        {
            // Outcome: reachable Processor server without permission gives
            // RemoteEngineUnavailable, reachable Backup server gives BackupMode, any other
            // reachable server gives the session's own state, unreachable remote session gives
            // RemoteEngineUnavailable, and an unreachable local session or none gives Waiting. Any
            // exception is logged and also gives Waiting.
            lock (this.startStateLock)
            {
                try
                {
                    if (this.TryConnect())
                    {
                        if ((this.ActiveSession.ServerInfo).ServerMode == AcwDeviceMode.Processor && this.AllowProcessorConnection == false)
                        {
                            this.StartState = StartupStates.RemoteEngineUnavailable;
                        }
                        else
                        {
                            if ((this.ActiveSession.ServerInfo).ServerMode == AcwDeviceMode.Backup)
                            {
                                this.StartState = StartupStates.BackupMode;
                            }
                            else
                            {
                                this.StartState = this.ActiveSession.State;
                            }

                            // Device info is refreshed only on the reachable, accepted paths.
                            this.RefreshDeviceInfo();
                        }
                    }
                    else if (this.ActiveSession != null && this.ActiveSession.Id != LocalDeviceSessionId)
                    {
                        this.StartState = StartupStates.RemoteEngineUnavailable;
                    }
                    else
                    {
                        this.StartState = StartupStates.Waiting;
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.LogException(exception, TraceEventType.Error);
                    this.StartState = StartupStates.Waiting;
                }
            }
        }

        public bool TryConnect()
        {
            // False without an active session, so callers never reach a null session through it.
            return this.ActiveSession != null && this.ActiveSession.TestConnection();
        }

        public void Disconnect()
        {
            // The poll timer and discovery are stopped before the session is cleared, so no
            // further poll is scheduled; clearing ActiveSession disconnects it and resets the
            // device properties.
            this.serverPollTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.StopPollingTitanNet();
            this.ActiveSession = null;

            this.StartState = StartupStates.Waiting;
        }

        public override void Dispose(bool disposing)
        {
            try
            {
                // Disconnect failures are only logged as warnings so the rest of the teardown
                // still runs; the finally block marks the controller disposed and calls the base
                // even if something threw.
                if (disposing && !this.disposed)
                {
                    try
                    {
                        this.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Warning);
                    }

                    // Goes through the DeviceManager setter, which unsubscribes and disposes the
                    // discovery manager.
                    this.DeviceManager = null;
                    this.sessionClients = null;
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion

        public override string XmlNodeName
        {
            get
            {
                // Also the element name written by SaveCurrentSession.
                return "titan";
            }
        }

        public override void Reset()
        {
            this.RefreshProperties();
        }

        public void ReconnectControllers()
        {
            // A panel-only device registers with its own info; otherwise the local server is
            // awaited for up to a minute and its info registered with the active hub, and any
            // failure is logged instead of thrown. FullConnect on the active session runs in both
            // cases.
            if (this.PanelOnlyDeviceInfo != null)
            {
                this.ActiveSession.TitanHub.RegisterClient(this.ClientId, this.PanelOnlyDeviceInfo);
            }
            else
            {
                var serverInfo = this.GetLocalServer();
                this.WaitForConnection(serverInfo, TimeSpan.FromMinutes(1));

                if (this.LocalDevice != null && 
                    this.LocalDevice.ServerInfo != null && 
                    this.ActiveSession.IsHubConnected)
                {
                    this.ActiveSession.TitanHub.RegisterClient(
                        this.ClientId, this.LocalDevice.ServerInfo);
                }
                else
                {
                    ExceptionManager.LogException(
                        new Exception(
                            "Problem with reconnecting, couldn't connect to "+
                            "local server to get device info"),
                        TraceEventType.Error);
                }

                // Only the non-panel path re-aligns the local device's slave mode with the new
                // active session.
                this.UpdateLocalDeviceSlaveMode();
            }

            this.ActiveSession.FullConnect();
        }

        /// <summary>
        /// Slave mode is off when the local session is active and otherwise points at the active
        /// session id; without a connected local hub nothing is sent.
        /// </summary>
        private void UpdateLocalDeviceSlaveMode()
        {
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
            {
                if (this.ActiveSessionId == LocalDeviceSessionId)
                {
                    this.LocalDevice.TitanHub.SetSlaveMode(false, null);
                }
                else
                {
                    this.LocalDevice.TitanHub.SetSlaveMode(true, this.ActiveSessionId);
                }
            }
        }

        public void AddSession(ISessionConnection session)
        {
            // ClientId is stamped before the session is stored; Dictionary.Add throws on a
            // duplicate id, which UpdateSlpDevices avoids by checking TryGetValue first.
            session.ClientId = this.ClientId;
            this.allSessions.Add(session.Id, session);
            // Tested before ServerInfo is read, so the info below reflects this first contact.
            session.TestConnection();

            if (session.ServerInfo != null)
            {
                if (this.DeviceInfoController != null)
                {
                    this.DeviceInfoController.UpdateDeviceInfo(session.ServerInfo.ToEnumerable());
                }
            }

            // Push the local device info to the client if it's connected
            try
            {
                // Local device info takes precedence over PanelOnlyDeviceInfo here; communication
                // failures are swallowed so the session stays in the dictionary even if
                // registration fails.
                if (session.IsHubConnected)
                {
                    if (this.LocalDevice != null &&
                        this.LocalDevice.ServerInfo != null)
                    {
                        session.TitanHub.RegisterClient(this.ClientId, this.LocalDevice.ServerInfo);
                    }
                    else if (this.PanelOnlyDeviceInfo != null)
                    {
                        session.TitanHub.RegisterClient(this.ClientId, this.PanelOnlyDeviceInfo);
                    }
                }
            }
            catch (System.ServiceModel.CommunicationException)
            { }
        }

        /// <summary>
        /// When set, ReconnectControllers registers this info instead of waiting for the local
        /// server.
        /// </summary>
        public AcwTitanNetDeviceInformation PanelOnlyDeviceInfo
        {
            get;
            set;
        }


        public void SetCurrentSession(string sessionId)
        {
            // The indexer throws KeyNotFoundException for an unknown id; the state copy is ignored
            // if the session reports Loading.
            this.ActiveSession = this.allSessions[sessionId];
            this.StartState = this.ActiveSession.State;
        }

        public void ConnectSettings(string sessionId, bool lazy, AcwShowSectionRoles role)
        {
            ISessionConnection session;
            // Only TitanWcfSession instances take a role; other session types and unknown ids are
            // left untouched.
            if (this.allSessions.TryGetValue(sessionId, out session) &&
                session is TitanWcfSession)
            {
                ((TitanWcfSession)session).Role = role;
            }
        }


        void RemoveSession(string sessionId)
        {
            // Refuses to remove the active session; an unknown id does nothing because Remove on a
            // missing key returns false.
            if (this.ActiveSession != null && sessionId == this.ActiveSession.Id)
            {
                throw new InvalidOperationException("Can't remove the active session!");
            }

            ISessionConnection session;
            if (this.allSessions.TryGetValue(sessionId, out session))
            {
                session.Dispose();
            }
            this.allSessions.Remove(sessionId);
        }

        public void ResetDiscovery()
        {
            // Refreshes SLP agents without stopping and restarting discovery, unlike
            // RestartDiscovery.
            this.deviceManager.RefreshAgents();
        }

        [MenuAction("Shutdown", typeof(VoidHandler))]
        public void Shutdown()
        {
            // Ends the whole process with the current exit code.
            Environment.Exit(Environment.ExitCode);
        }

        [MenuAction("Reset", typeof(Weltezo.Menus.BooleanHandler))]
        public void Reset(bool clearLegend)
        {
            // Reset the colour
            this.SaveLocalDeviceColour(new AcwColour(0));

            // Reset the legend
            if (clearLegend)
            {
                // Like the colour, the legend is only written when the local hub is connected,
                // because both go through the Save methods.
                this.SaveLocalDeviceLegend(String.Empty);
            }

            this.RefreshDeviceInfo(fetchFromTitan: true);
        }

        /// <summary>
        /// Holds the local device's colour for menus, filled by RefreshDeviceInfo and
        /// SaveLocalDeviceColour.
        /// </summary>
        [MenuProperty("LocalDeviceColour", false)]
        private readonly MenuProperty<AcwColour> localDeviceColour = new MenuProperty<AcwColour>(new AcwColour(0, 0, 0, 0));

        [MenuAction("SaveLocalDeviceColour", typeof(AcwColourHandler))]
        public void SaveLocalDeviceColour(AcwColour newColour)
        {
            // The property changes only after the hub call returns; with no connected local hub
            // nothing changes.
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
            {
                this.LocalDevice.TitanHub.SetDeviceIdColour(newColour);
                this.LocalDeviceColour = newColour;
            }
        }
        
        public AcwColour LocalDeviceColour
        {
            get
            {
                return this.localDeviceColour.Value;
            }

            set
            {
                this.localDeviceColour.Value = value;
            }
        }

        [MenuProperty("LocalDeviceLegend", false)]
        private readonly MenuProperty<string> localDeviceLegend = new MenuProperty<string>(String.Empty);

        [MenuAction("SaveLocalDeviceLegend", typeof(StringHandler))]
        public void SaveLocalDeviceLegend(string newLegend)
        {
            // Same rule as SaveLocalDeviceColour: the menu property follows the hub only after a
            // successful call.
            if (this.LocalDevice != null && this.LocalDevice.IsHubConnected == true)
            {
                this.LocalDevice.TitanHub.SetDeviceLegend(newLegend);
                this.LocalDeviceLegend = newLegend;
            }
        }

        public string LocalDeviceLegend
        {
            get
            {
                return this.localDeviceLegend.Value;
            }

            set
            {
                this.localDeviceLegend.Value = value;
            }
        }

        /// <summary>
        /// This field and the ones below mirror the active session's server info for the menu
        /// system and are written by RefreshDeviceInfo.
        /// </summary>
        [MenuProperty("DeviceLegend", false)]
        private readonly MenuProperty<string> deviceLegend = new MenuProperty<string>(String.Empty);

        [MenuProperty("DeviceServerMode", false)]
        private readonly MenuProperty<AcwDeviceMode> serverMode = new MenuProperty<AcwDeviceMode>(AcwDeviceMode.Unknown);

        /// <summary>
        /// Starts true until RefreshDeviceInfo reads DmxEnabled from a server, and is reset to
        /// false when there is no active session.
        /// </summary>
        [MenuProperty("DmxOutputEnabled", false)]
        private readonly MenuProperty<bool> dmxOuputEnabledProperty = new MenuProperty<bool>(true);

        [MenuProperty("DeviceInfo", false)]
        private readonly MenuProperty<AcwTitanNetServerInformation> serverInfo = new MenuProperty<AcwTitanNetServerInformation>(null);

        [MenuProperty("BackupTargetLegend", false)]

        private readonly MenuProperty<string> backupTargetLegendProperty = new MenuProperty<string>(String.Empty);


        [MenuProperty("HasConnectedSlaves", false)]
        private readonly MenuProperty<bool> hasConnectedSlavesProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Cache of the local device id filled by CacheLocalDeviceId and exposed to menus as
        /// "LocalDeviceRdmId".
        /// </summary>
        [MenuProperty("LocalDeviceRdmId", false)]
        private readonly MenuProperty<string> localDeviceIdproperty = new MenuProperty<string>(String.Empty);
        

        public string DeviceLegend
        {
            get
            {
                return this.deviceLegend.Value;
            }

            set
            {
                this.deviceLegend.Value = value;
            }
        }

        public AcwDeviceMode DeviceServerMode
        {
            get
            {
                return this.serverMode.Value;
            }
            set
            {
                this.serverMode.Value = value;
            }
        }

        public bool DmxOutputEnabled
        {
            get
            {
                return this.dmxOuputEnabledProperty.Value;
            }
            set
            {
                this.dmxOuputEnabledProperty.Value = value;
            }
        }

        public AcwTitanNetServerInformation DeviceInfo
        {
            get
            {
                return this.serverInfo.Value;
            }
            set
            {
                this.serverInfo.Value = value;
            }
        }

        public string BackupTargetLegend
        {
            get
            {
                return this.backupTargetLegendProperty.Value;
            }
            set
            {
                this.backupTargetLegendProperty.Value = value;
            }
        }

        public bool HasConnectedSlaves
        {
            get
            {
                return this.hasConnectedSlavesProperty.Value;
            }

            set
            {
                this.hasConnectedSlavesProperty.Value = value;
            }
        }

        /// <summary>
        /// Gets the RDM ID of the local device (if we're not connected to it, get it from a cached copy)
        /// </summary>
        public string LocalDeviceRdmId { get { this.CacheLocalDeviceId(); return this.localDeviceIdproperty.Value; } set { this.localDeviceIdproperty.Value = value; } }

        #region Session Saving / Loading

        /// <summary>
        /// Writes a titan element with an activeSessionId attribute and an activeSessionInfo child
        /// holding the data-contract form of the active server info; an active session with
        /// ServerInfo must be set. LoadCurrentSession reads this layout back.
        /// </summary>
        public void SaveCurrentSession(XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);
            writer.WriteAttributeString("activeSessionId", this.ActiveSession.Id);
            writer.WriteStartElement("activeSessionInfo");
            var ds = new System.Runtime.Serialization.DataContractSerializer(typeof(AcwTitanNetServerInformation));
            ds.WriteObject(writer, this.ActiveSession.ServerInfo);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns false with no stored id, for the local session, or when the stored info cannot
        /// be deserialized; true after a TCP session has been rebuilt from the stored info, added,
        /// given the Primary and Reference roles and made active.
        /// </summary>
        public bool LoadCurrentSession(XPathNavigator node)
        {
            var activeSessionIdAttribute = node.SelectSingleNode("@activeSessionId");
            if (activeSessionIdAttribute != null)
            {
                string sessionId = activeSessionIdAttribute.Value;

                if (sessionId == LocalDeviceSessionId)
                {
                    return false;
                }

                try
                {
                    var ds = new System.Runtime.Serialization.DataContractSerializer(typeof(AcwTitanNetServerInformation));

                    var activeSessionNode = node.SelectSingleNode("activeSessionInfo");
                    // Moves from the activeSessionInfo element to the serialized object inside it,
                    // so ReadSubtree hands the serializer just that object.
                    activeSessionNode.MoveToFirstChild();
                    if (activeSessionNode != null)
                    {
                        var serverInfo = (AcwTitanNetServerInformation)ds.ReadObject(activeSessionNode.ReadSubtree());
                        TitanTcpWcfSession session = new TitanTcpWcfSession(serverInfo);

                        this.AddSession(session);

                        this.ConnectSettings(session.Id, false, AcwShowSectionRoles.Primary | AcwShowSectionRoles.Reference);
                        this.SetCurrentSession(session.Id);

                        

                        return true;
                    }
                }
                catch (System.Runtime.Serialization.SerializationException exception)
                {
                    ExceptionManager.LogException(exception, TraceEventType.Information);
                }
            }

            return false;
        }


        #endregion


        public void GetSessionOptions(string sessionId, out bool couldConnect, out bool couldTakeOver)
        {
            // Both outputs start false. couldConnect uses the same test as NetworkMasterServers
            // apart from the active-server check. couldTakeOver ignores sessionId and depends only
            // on the local device: a backup target plus Backup or BackupRunning mode makes it
            // true, for example a local server in Backup mode with a target set.
            couldConnect = false;
            couldTakeOver = false;

            ISessionConnection session;
            if (sessionId != null && this.allSessions.TryGetValue(sessionId, out session) &&
                session.Id != LocalDeviceSessionId &&
                session.IsContactable &&
                session.ServerInfo.IsMatchingSoftwareVersion)
            {
                if (session.ServerInfo.ServerMode == AcwDeviceMode.Master ||
                    session.ServerInfo.ServerMode == AcwDeviceMode.Unknown)
                {
                    couldConnect = true;
                }
            }

            if (this.LocalDevice != null &&
                this.LocalDevice.ServerInfo != null && 
                this.LocalDevice.ServerInfo.BackupTarget != null)
            {
                if (this.LocalDevice.ServerInfo.ServerMode == AcwDeviceMode.Backup ||
                    this.LocalDevice.ServerInfo.ServerMode == AcwDeviceMode.BackupRunning)
                {
                    couldTakeOver = true;
                }
            }
        }

        /// <summary>
        /// Copied onto each session by AddSession; the "_Backup" suffixed form is derived from it
        /// for backup connections.
        /// </summary>
        public AcwClientId ClientId
        {
            get;
            set;
        }
        
        /// <summary>
        /// Counts refreshes modulo 4 to throttle time sync in RefreshDeviceInfo.
        /// </summary>
        private int timeUpdateCounter;

        private void SyncServerTime()
        {
            // Check that we're actually connected to the server
            
            try
            {
                // Only remote sessions whose endpoint is not "Local" are synced; the endpoint is
                // parsed as a URI and its host is queried over SNTP, and the resulting clock
                // offset is stored on the active session. Any failure, including a malformed
                // endpoint, is logged as an error.
                if(ActiveSession != null &&
                    this.ActiveSessionId != LocalDeviceSessionId &&
                    (this.ActiveSession.ServerInfo).EndPointAddress != "Local")
                {
                    
                    {
                        Uri serverUrl = new Uri(this.ActiveSession.ServerInfo.EndPointAddress);

                        SntpClient client = new SntpClient(serverUrl.DnsSafeHost);
                        client.Port = 1234;

                        // Get the list that containers the  client data
                        List<NtpData> dataInfo = client.GetTime(3, false);

                        this.ActiveSession.ServerTimeOffset = dataInfo[1].LocalClockOffset;
                    }
                }
            }
            catch(Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The adapter shared by Session, SessionAdaptor and ActiveSession; the active session is
        /// its Session property.
        /// </summary>
        private TitanSessionAdapter sessionClients;

        private int pollInterval = 8000;

        /// <summary>
        /// Every known session keyed by its Id, holding the local device under LocalDeviceSessionId
        /// and remote servers under the "Id" their SLP attributes report.
        /// </summary>
        private Dictionary<string, ISessionConnection> allSessions = new Dictionary<string, ISessionConnection>();
    }
}
