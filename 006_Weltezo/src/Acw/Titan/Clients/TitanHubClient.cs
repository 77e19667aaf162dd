/*
 * Connects a device to the hub service over a duplex channel. Device setup, client registration,
 * connect and disconnect, backup and master handover, and status queries are forwarded unchanged
 * to the ITitanHub channel. Three callbacks from the service, Ping, TerminateConnection and
 * NewMaster, become .NET events of the same names. TerminateConnectionEventArgs and
 * NewMasterEventArgs carry the callback arguments to handlers. Callbacks can arrive concurrently
 * on threads with no synchronization context, so handlers must marshal to a UI thread themselves.
 */
#pragma warning disable 1591

namespace Weltezo.Acw.Titan.Clients
{
    public class TerminateConnectionEventArgs : System.EventArgs
    {
        
        private AcwConnectionState reason;
        
        public virtual AcwConnectionState Reason {
            get {
                return this.reason;
            }
            set {
                this.reason = value;
            }
        }
    }
    
    /// <summary>
    /// Both strings are copied from the NewMaster callback arguments as they were received.
    /// </summary>
    public class NewMasterEventArgs : System.EventArgs
    {
        
        private string masterDeviceId;
        
        private string endpointUrl;
        
        public virtual string MasterDeviceId {
            get {
                return this.masterDeviceId;
            }
            set {
                this.masterDeviceId = value;
            }
        }
        
        public virtual string EndpointUrl {
            get {
                return this.endpointUrl;
            }
            set {
                this.endpointUrl = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TitanHubClient : Weltezo.Acw.AcwSessionDuplexClientBase<ITitanHub>, ITitanHub, ITitanHubClientNotifyEvents, ITitanHubClientNotify
    {
        
        /// <summary>
        /// The binding and endpoint are stored on the base before the channel is used; the
        /// parameterless constructor leaves them to the base.
        /// </summary>
        public TitanHubClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public TitanHubClient() : 
                base()
        {
        }
        
        /// <summary>
        /// A read goes to the channel each time; nothing is cached.
        /// </summary>
        public virtual AcwTitanNetServerInformation DeviceInfo {
            get {
                return base.Channel.DeviceInfo;
            }
        }
        
        /// <summary>
        /// Setting this changes the value on the service through the channel, not on the client
        /// object.
        /// </summary>
        public virtual bool BlockNewBackupConnections {
            get {
                return base.Channel.BlockNewBackupConnections;
            }
            set {
                base.Channel.BlockNewBackupConnections = value;
            }
        }
        
        /// <summary>
        /// Takes no device id, unlike GetFadeEngineStatus(deviceId).
        /// </summary>
        public virtual FadeEngineInformation FadeEngineStatus {
            get {
                return base.Channel.FadeEngineStatus;
            }
        }
        
        /// <summary>
        /// Ping, TerminateConnection and NewMaster share their names with the ITitanHubClientNotify
        /// methods, which is why those methods are implemented explicitly below.
        /// </summary>
        public event System.EventHandler Ping;
        
        public event System.EventHandler<TerminateConnectionEventArgs> TerminateConnection;
        
        public event System.EventHandler<NewMasterEventArgs> NewMaster;

        public virtual void SetDeviceLegend(string legend)
        {
            base.Channel.SetDeviceLegend(legend);
        }
        
        public virtual void SetDeviceIdColour(Weltezo.Acw.AcwColour colour)
        {
            base.Channel.SetDeviceIdColour(colour);
        }
        
        public virtual void RegisterClient(AcwClientId clientId, AcwTitanNetDeviceInformation deviceInfo)
        {
            base.Channel.RegisterClient(clientId, deviceInfo);
        }
        
        public virtual AcwConnectionState Connect(AcwClientId clientId, AcwDeviceMode role)
        {
            // Returns the AcwConnectionState from the service; the same type later arrives as the
            // Reason in TerminateConnectionEventArgs.
            return base.Channel.Connect(clientId, role);
        }
        
        public virtual void Disconnect(AcwClientId clientId)
        {
            base.Channel.Disconnect(clientId);
        }
        
        public virtual System.Collections.Generic.List<AcwTitanNetDeviceInformation> GetClients()
        {
            return base.Channel.GetClients();
        }
        
        public virtual void TerminateAllClients()
        {
            base.Channel.TerminateAllClients();
        }

        public virtual System.Threading.Tasks.Task ConnectAsBackup(string masterServerUrl, AcwClientId clientId, string showSectionId, bool remoteMode)
        {
            // This is the only asynchronous call. It returns the channel's Task, so failures
            // surface only when the caller awaits or observes it.
            return base.Channel.ConnectAsBackup(masterServerUrl, clientId, showSectionId, remoteMode);
        }

        public virtual void RestoreFromBackup(string masterServerUrl)
        {
            base.Channel.RestoreFromBackup(masterServerUrl);
        }

        public virtual void TakeOverFromMaster()
        {
            base.Channel.TakeOverFromMaster();
        }
        
        public virtual void LeaveBackup(bool clearShow)
        {
            base.Channel.LeaveBackup(clearShow);
        }
        
        public virtual void SyncNow(AcwClientId clientId)
        {
            base.Channel.SyncNow(clientId);
        }
        
        public virtual void BackupTakeover()
        {
            base.Channel.BackupTakeover();
        }
        
        public virtual void SetSafeMode(bool safeMode)
        {
            base.Channel.SetSafeMode(safeMode);
        }
        
        public virtual void SetSlaveMode(bool slaveMode, string masterDeviceId)
        {
            base.Channel.SetSlaveMode(slaveMode, masterDeviceId);
        }
        
        public virtual FadeEngineInformation GetFadeEngineStatus(string deviceId)
        {
            return base.Channel.GetFadeEngineStatus(deviceId);
        }
        
        public virtual string GetLibraryPath(AcwLibrary library)
        {
            return base.Channel.GetLibraryPath(library);
        }
        
        public virtual void SetServerModeToDefault()
        {
            base.Channel.SetServerModeToDefault();
        }
        
        void ITitanHubClientNotify.Ping()
        {
            try
            {
                // Raised with EventArgs.Empty because the Ping callback carries no data; nothing
                // happens when no handler is attached.
                if (this.Ping != null)
                    this.Ping(this, System.EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                // Handler exceptions go to RaiseUnhandledException and do not leave the callback
                // method.
                this.RaiseUnhandledException(ex);
            }
        }

        void ITitanHubClientNotify.TerminateConnection(AcwConnectionState reason)
        {
            try
            {
                // A new TerminateConnectionEventArgs is built for each callback, and only when
                // handlers exist.
                if (this.TerminateConnection != null)
                {
                    var e = new TerminateConnectionEventArgs();
                    e.Reason = reason;
                    this.TerminateConnection(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void ITitanHubClientNotify.NewMaster(string masterDeviceId, string endpointUrl)
        {
            try
            {
                if (this.NewMaster != null)
                {
                    var e = new NewMasterEventArgs();
                    // Both callback arguments are stored in one args object, so handlers see the
                    // device id and the endpoint URL together.
                    e.MasterDeviceId = masterDeviceId;
                    e.EndpointUrl = endpointUrl;
                    this.NewMaster(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
    }
}

#pragma warning restore 1591
