using System;
using System.Linq;
using System.Windows.Threading;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Wintellect.PowerCollections;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Touch.Controls.Session
{
    /// <summary>
    /// Builds the session browser's lists: devices are grouped by the master they connect to, the
    /// active session is split out as CurrentSession, and the connect and take-over options follow
    /// the selected session.
    /// </summary>
    public class SessionBrowserBaseViewModel : ViewModelBase
    {
        #region Fields
        private Dispatcher Dispatcher { get; set; }       
        private TitanEngineController sessionController;

        private LocalDeviceViewModel localConsoleModel = new LocalDeviceViewModel();
        private string selectedSession;
        private bool canConnect;
        private bool canTakeOver;

        private SessionNetworkViewModel currentSession;
        private ObservableCollection<ConnectionViewModel> connections = new ObservableCollection<ConnectionViewModel>();
        protected ConnectionViewModel localActiveConnection = new ConnectionViewModel();

        private ObservableCollection<SessionNetworkViewModel> networks = new ObservableCollection<SessionNetworkViewModel>();
        private string activeSessionId;
        private string showName;
        #endregion

        #region ctr
        public SessionBrowserBaseViewModel()
        {
            // Captures the creating thread's dispatcher, so the view model must be created on the
            // UI thread; server list changes are marshalled back to it.
            this.Dispatcher = Dispatcher.CurrentDispatcher; 
        }

        #endregion

        #region Properties
        public TitanEngineController SessionController
        {
            get
            {
                return sessionController;
            }

            set
            {
                // Unhook the old controller so its list changes no longer refill this model.
                if (this.sessionController != null)
                {
                    this.sessionController.ServerListChanged -= this.sessionController_ServerListChanged;
                }

                sessionController = value;

                if (this.sessionController != null)
                {
                    this.sessionController.ServerListChanged += this.sessionController_ServerListChanged;
                    // Polling starts whenever a controller is set; OnDispose stops it.
                    this.sessionController.StartPollingTitanNet();
                    this.FillSessions();
                }
            }
        }

        private void sessionController_ServerListChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.FillSessions();
            }
            else
            {
                // Invoke waits until the refill has run on the UI thread, because the bound
                // collections may only change there.
                this.Dispatcher.Invoke(new Action(this.FillSessions));
            }
        }

        /// <summary>
        /// Updates relevant properties of the view model.
        /// </summary>
        protected virtual void FillSessions()
        {
            if (this.SessionController != null)
            {
                this.LocalConsoleModel.SessionInfo = this.SessionController.GetLocalServer();

                var rdmId = this.SessionController.LocalDeviceRdmId;

                // The "LocalDevice" server information record is keyed by its RDM ID if we have one.
                // When sessions reconnect we can end up seeing two local servers because one is not
                // disposed of until we leave the session, so only the first record for each id is kept.
                var allDevices = new Dictionary<string, ISessionInfo>();
                foreach(var r in this.SessionController.ServerList)
                {
                    // The local record is keyed by its RDM id when one is known, so it matches the
                    // ids other devices report.
                    var id = this.ConvertLocalIdToDeviceId(r.Id);
                    if (allDevices.ContainsKey(id) == false)
                    {
                        allDevices[id] = r;
                    }
                }


                // Build a map of unconnected clients by reversing the array of clients sent to us from
                // each device.  Note that we cannot rely on the ConnectedTo entries in the server list
                // as this is propogated via the session server and usually arrives later than titan net
                // does.

                var clientMap = new MultiDictionary<string, AcwTitanNetDeviceInformation>(false);
                // MultiDictionary(false) does not add an equal value twice under the same key.
                foreach (var serverRecord in this.SessionController.ServerList)
                {
                    if (serverRecord != null && serverRecord.ServerInfo != null && serverRecord.ServerInfo.Clients != null)
                    {
                        foreach (var c in serverRecord.ServerInfo.Clients)
                        {
                            // Clients that already have a server record are skipped, so each
                            // device appears only once.
                            if (allDevices.ContainsKey(c.Id) == false)
                            {
                                clientMap.Add(c.Id, c);
                            }
                        }
                    }
                }

                // Unpack the multival clients map into a dictionary of dummy sessions
                foreach(var clientEntry in clientMap)
                {
                    // Get the *best* client, ie., one whose connected to record takes us to the session server
                    //
                    var client = clientEntry.Value.FirstOrDefault(df => df.ConnectedTo != null);

                    // We haven't found the one whose information is definitive, grab the first one.
                    //
                    if (client == null)
                    {
                        // Safe: every key in the multi dictionary holds at least one value.
                        client = clientEntry.Value.First();
                    }
     
                    // Example: if devices A and B both list client C, C gets a single dummy entry,
                    // preferring the copy whose ConnectedTo is set.
                    allDevices[client.Id] = new DummySession() { Id = client.Id, ServerInfo = new AcwTitanNetServerInformation(client), IsContactable = client.IsContactable};
                }

                // Build a map using the client device id as a key whose value is the device information
                var networkMap = new MultiDictionary<string, string>(false);
                foreach (var infoEntry in allDevices)
                {
                    // A device reporting itself as its own ConnectedTo target is not added as a
                    // client of its own network.
                    if (infoEntry.Value.ServerInfo != null && infoEntry.Value.ServerInfo.ConnectedTo != null && infoEntry.Value.ServerInfo.ConnectedTo != this.ConvertLocalIdToDeviceId(infoEntry.Value.Id))
                    {
                        // Key is the master's id, values are its clients. Example: B and C both
                        // connected to A give A: {B, C}.
                        networkMap.Add(infoEntry.Value.ServerInfo.ConnectedTo, this.ConvertLocalIdToDeviceId(infoEntry.Value.Id));
                    }
                }

                // now add any server entries that don't have the master console records that arrived
                // but somehow have failed to map onto a session due to titan net handling.
                foreach (var infoEntry in allDevices)
                {
                    // Only devices with no ConnectedTo, which were therefore not placed as clients
                    // above.
                    if (infoEntry.Value.ServerInfo == null || string.IsNullOrEmpty(infoEntry.Value.ServerInfo.ConnectedTo))
                    {
                        // A device that is already a master keeps its existing network.
                        if (!networkMap.ContainsKey(this.ConvertLocalIdToDeviceId(infoEntry.Key)))
                        {
                            // The local device never gets a network of its own here, whether keyed
                            // by "LocalDevice" or by its RDM id.
                            if (infoEntry.Key != "LocalDevice" && infoEntry.Key != this.ConvertLocalIdToDeviceId("LocalDevice"))
                            {
                                if (infoEntry.Value.ServerInfo != null && infoEntry.Value.ServerInfo.BackupTarget != null)
                                {
	                                // A device with a backup target is listed as a client of that
	                                // target.
	                                networkMap.Add(infoEntry.Value.ServerInfo.BackupTarget.Id, infoEntry.Value.ServerInfo.Id);
                                }
                                else
                                {
	                                // An empty client id gives a network holding only a master;
	                                // Fill skips empty ids.
	                                networkMap.Add(this.ConvertLocalIdToDeviceId(infoEntry.Key),String.Empty);
                                }
                            }
                        }
                    }
                }

                var currentNetworkMap = networkMap.FirstOrDefault(map => this.IsCurrentSession(map));
                // FirstOrDefault on KeyValuePair pairs returns a default pair (null key and value)
                // when nothing matches, hence the comparison with default.
                if (currentNetworkMap.Equals(default(KeyValuePair<string,ICollection<string>>)) == false)
                {
                    // The existing model is reused, so bindings keep the same object and the
                    // setter disposes nothing.
                    var currentSessionViewModel = this.CurrentSession ?? new SessionNetworkViewModel();
                    this.FillNetworkModel(allDevices, currentNetworkMap, currentSessionViewModel);
                    this.CurrentSession = currentSessionViewModel;
                }
                else
                {
                    // Setting null disposes the previous current session through the setter.
                    this.CurrentSession = null;
                }

                // The current session is shown on its own and is left out of Networks.
                this.Networks.SyncModels(
                    networkMap.Where(s => !this.IsCurrentSession(s)),
                    (networkIdMap, model) =>
                    {
                        this.FillNetworkModel(allDevices, networkIdMap, model);
                    }
                    );

                bool canConnect, canTakeOver;
                // The options depend on the selected session, so they are queried again on every
                // refill.
                this.SessionController.GetSessionOptions(this.SelectedSessionId, out canConnect, out canTakeOver);
                this.CanConnect = canConnect;
                this.CanTakeOver = canTakeOver;

                this.FillConnections();
            }
        }

        private bool IsCurrentSession(KeyValuePair<string, ICollection<string>> networkMap)
        {
            // The active session id goes through the same RDM conversion as the map keys before
            // comparing.
            return networkMap.Key != null && networkMap.Key == this.ConvertLocalIdToDeviceId(this.ActiveSessionId);
        }

        private void FillNetworkModel(Dictionary<string, ISessionInfo> allDevices, KeyValuePair<string, ICollection<string>> networkIdMap, SessionNetworkViewModel model)
        {
            model.Fill(networkIdMap, allDevices);
            // The selected id is compared with the master's device id, so SelectedSessionId holds
            // a device id.
            model.IsSelected = model.Master != null && model.Master.DeviceId == this.SelectedSessionId;                       
        }
        #endregion


        /// <summary>
        /// Filter infos by owning session's Id.
        /// </summary>
        /// <param name="localDeviceId">The id of the local device.</param>
        /// <param name="info">Session info for a certain session on Titan Net.</param>
        protected virtual bool IsInFilters(string localDeviceId, ISessionInfo info)
        {
            // The base accepts every session; derived view models narrow this.
            return true;
        }

        /// <summary>
        /// The model for the console local to this device.
        /// </summary>
        public LocalDeviceViewModel LocalConsoleModel
        {
            get
            {
                return this.localConsoleModel;
            }

            set
            {
                if (this.localConsoleModel != value)
                {
                    this.localConsoleModel = value;
                    this.OnPropertyChanged("LocalConsoleModel");
                }
            }
        }

        /// <summary>
        /// Stops polling and releases the models used by this class.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (this.SessionController != null)
            {
                // Polling is stopped before the controller is released, while the reference is
                // still held.
                this.SessionController.StopPollingTitanNet();
            }
            // Setting null unhooks ServerListChanged so no refill runs after disposal.
            this.SessionController = null;

            this.LocalConsoleModel.Dispose();

            this.Networks.DisposeAndClear();
            // Setting null disposes the current session through the setter.
            this.CurrentSession = null;
        }

        public string SelectedSessionId
        {
            get
            {
                return this.selectedSession;
            }

            set
            {
                if (this.selectedSession != value)
                {
                    this.selectedSession = value;
                    // A new selection rebuilds everything so the IsSelected flags and options
                    // follow it.
                    this.FillSessions();
                }
            }
        }

        public bool CanConnect
        {
            get
            {
                return this.canConnect;
            }

            set
            {
                if (this.canConnect != value)
                {
                    this.canConnect = value;
                    this.OnPropertyChanged("CanConnect");
                }
            }
        }

        public bool CanTakeOver
        {
            get
            {
                return this.canTakeOver;
            }

            set
            {
                if (this.canTakeOver != value)
                {
                    this.canTakeOver = value;
                    this.OnPropertyChanged("CanTakeOver");
                }
            }
        }
        public ObservableCollection<ConnectionViewModel> Connections
        {
            get
            {
                return this.connections;
            }

            set
            {
                if (this.connections != value)
                {
                    this.connections = value;
                    this.OnPropertyChanged("Connections");
                }
            }
        }

        protected virtual void FillConnections()
        {
            // The local connection is shown only when both ends are set, and is added at most
            // once.
            if (this.localActiveConnection.Source != null && this.localActiveConnection.Destination != null)
            {
                if (this.Connections.Count == 0)
                {
                    this.Connections.Add(this.localActiveConnection);
                }
            }
            else
            {
                this.Connections.Clear();
            }
        }

        /// <summary>
        /// Converts local ids to Rdm corresponding ids where available.
        /// This decouples the session server id from the local connection id that the Rdm indexed id
        /// identifies.
        /// </summary>
        /// <param name="id">The local id.</param>
        /// <returns>The Rdm corresponding id.</returns>
        private string ConvertLocalIdToDeviceId(string id)
        {
            // Only "LocalDevice" is mapped; any other id is returned unchanged. Without an RDM id,
            // "LocalDevice" stays as it is.
            if (id == "LocalDevice")
            {
                if (this.SessionController.LocalDeviceRdmId != null)
                {
                    id = this.SessionController.LocalDeviceRdmId;
                }
            }

            return id;
        }

        /// <summary>
        /// The connection networks.
        /// </summary>
        public ObservableCollection<SessionNetworkViewModel> Networks
        {
            get
            {
                return this.networks;
            }

            set
            {
                if (this.networks != value)
                {
                    this.networks = value;
                    this.OnPropertyChanged("Networks");
                }
            }
        }

        /// <summary>
        /// The network that is this device's current session
        /// </summary>
        public SessionNetworkViewModel CurrentSession
        {
            get
            {
                return this.currentSession;
            }

            set
            {
                if (this.currentSession != value)
                {
                    if (this.currentSession != null)
                    {
                        // This view model owns its current session and disposes a replaced one.
                        this.currentSession.Dispose();
                    }
                    this.currentSession = value;
                    this.OnPropertyChanged("CurrentSession");
                }
            }
        }

        public string ActiveSessionId
        {
            get
            {
                return this.activeSessionId;
            }

            set
            {
                if (this.activeSessionId != value)
                {
                    this.activeSessionId = value;
                    // Changing the active session decides which network becomes CurrentSession, so
                    // the lists are rebuilt.
                    this.FillSessions();
                }
            }
        }

        public string ShowName
        {
            get
            {
                return this.showName;
            }

            set
            {
                if (this.showName != value)
                {
                    this.showName = value;
                    // The local console model copies this into its own ShowName.
                    this.LocalConsoleModel.SessionShowName = this.showName;
                }
            }
        }        
    }
}
