/*
 * View model of one session network: a master device, its client devices and one connection per
 * client drawn from the master to that client, plus a legend text. Fill rebuilds it from one map
 * entry, keyed by the master's device id with the client ids as its values, and from the device
 * dictionary built by SessionBrowserBaseViewModel.FillSessions. It implements
 * IConnectableViewModel so it can also be an endpoint of a ConnectionViewModel.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Session;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.Session
{
    public class SessionNetworkViewModel : ViewModelBase, IConnectableViewModel
    {
        #region Fields
        private ObservableCollection<SessionDeviceViewModel> clients = new ObservableCollection<SessionDeviceViewModel>();
        private ObservableCollection<ConnectionViewModel> connections = new ObservableCollection<ConnectionViewModel>();
        /// <summary>
        /// Created up front so Fill can set SessionInfo without a null check; it is null only after
        /// disposal.
        /// </summary>
        private SessionDeviceViewModel master = new SessionDeviceViewModel();
        private bool isSelected;
        private Point connectionPoint;
        private string networkLegend; 
        #endregion

        public SessionDeviceViewModel Master
        {
            get 
            {
                return this.master; 
            }
            set
            {
                if (this.master != value)
                {
                    this.master = value;
                    this.OnPropertyChanged("Master");
                }
            }
        }
        
        public ObservableCollection<SessionDeviceViewModel> Clients
        {
            get 
            {
                return this.clients; 
            }
            set
            {
                if (this.clients != value)
                {
                    this.clients = value;
                    this.OnPropertyChanged("Clients");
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

        internal void Fill(KeyValuePair<string, ICollection<string>> networkDescription, Dictionary<string, ISessionInfo> allDevices)
        {
            ISessionInfo masterInfo;
            // TryGetValue leaves masterInfo null when the master id has no record, and the master
            // then carries no session info.
            allDevices.TryGetValue(networkDescription.Key, out masterInfo);
            this.Master.SessionInfo = masterInfo;
            
            this.Clients.SyncModels(
                networkDescription.Value.Where(s => !string.IsNullOrEmpty(s)),
                (id, model) =>
                {
                    // The indexer throws if an id is missing, so every non-empty client id must be
                    // a key in allDevices.
                    model.SessionInfo = allDevices[id];
                });
                
            // Synced from Clients after Clients has been refreshed, so each connection pairs the
            // master with a current client model.
            this.Connections.SyncModels(
                this.Clients,
                (clientModel, connectionModel) =>
                {
                    connectionModel.Source = this.Master;
                    connectionModel.Destination = clientModel;
                }
                );

            if(masterInfo != null && masterInfo.ServerInfo != null)
            {
                // Legend rules: a blank ShowName gives the Legend alone (which may itself be
                // blank), a blank Legend gives the ShowName alone, and with both present Legend
                // "A" and ShowName "B" give "A - B".
                if (string.IsNullOrWhiteSpace(masterInfo.ServerInfo.ShowName))
                {
                    this.NetworkLegend = masterInfo.ServerInfo.Legend;
                }
                else if (string.IsNullOrWhiteSpace(masterInfo.ServerInfo.Legend))
                {
                    this.NetworkLegend = masterInfo.ServerInfo.ShowName;
                }
                else
                {
                    this.NetworkLegend = string.Format("{0} - {1}", masterInfo.ServerInfo.Legend, masterInfo.ServerInfo.ShowName);
                }
            }
            else
            {
                // An empty legend when the master has no record or no server information.
                this.NetworkLegend = string.Empty;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public Point ConnectionPoint
        {
            get
            {
                return this.connectionPoint;
            }

            set
            {
                if (this.connectionPoint != value)
                {
                    this.connectionPoint = value;
                    this.OnPropertyChanged("ConnectionPoint");
                }
            }
        }

        public string NetworkLegend
        {
            get
            {
                return this.networkLegend;
            }
            set
            {
                if (networkLegend != value)
                {
                    networkLegend = value;
                    OnPropertyChanged("NetworkLegend");
                }
            }
        }

        protected override void OnDispose()
        {            
            base.OnDispose();
            // After disposal Master, Clients and Connections are all null, so Fill must not be
            // called on a disposed network.
            this.Master.Dispose();
            this.Master = null;
            this.Clients.DisposeAndClear();
            this.Clients = null;
            this.Connections.DisposeAndClear();
            this.Connections = null;
        }
    }
}
