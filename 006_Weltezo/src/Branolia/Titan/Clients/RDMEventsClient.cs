namespace Weltezo.Branolia.Titan.Clients
{
    /// <summary>
    /// Wraps the batch of device changes from one device-info callback.
    /// </summary>
    public class DeviceInfoUpdatedEventArgs : System.EventArgs
    {
        private Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.RDM.RdmEventData> rdmInfo;

        public virtual Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.RDM.RdmEventData> RdmInfo
        {
            get
            {
                return this.rdmInfo;
            }
            set
            {
                this.rdmInfo = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class RdmEventsClient : Branolia.BranoliaSessionDuplexClientBase<Branolia.Titan.RDM.IRdmEvents>, Branolia.Titan.RDM.IRdmEvents, Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>, INotifyRdmEventsEvents, Branolia.Titan.RDM.INotifyRdmEvents, Branolia.Events.IBranoliaEventNotify<Branolia.Titan.RDM.RdmEvents>
    {
        public event System.EventHandler<Weltezo.Branolia.Titan.Clients.DeviceInfoUpdatedEventArgs> DeviceInfoUpdated;
        
        public RdmEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public RdmEventsClient() : 
                base()
        {
        }

        /// <summary>
        /// Reads and writes go straight to the service, so each access is a round trip.
        /// </summary>
        public virtual int EventFrequency
        {
            get
            {
                return ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<Branolia.Events.BranoliaEventDefinition<Branolia.Titan.RDM.RdmEvents>> AvailableEvents
        {
            get
            {
                return ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).AvailableEvents;
            }
        }

        /// <summary>
        /// The same clientId must be passed to UnSubscribe or UnSubscribeAll to remove this
        /// subscription.
        /// </summary>
        public virtual void Subscribe(Branolia.Titan.RDM.RdmEvents eventId, Branolia.Events.IBranoliaEventFilter filter, string clientId, bool masterClient)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(Branolia.Titan.RDM.RdmEvents eventId, string clientId)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.RDM.RdmEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }

        /// <summary>
        /// Runs on a service callback thread. With no handler attached the data is dropped.
        /// </summary>
        void Branolia.Titan.RDM.INotifyRdmEvents.OnDeviceInfoUpdated(Branolia.Events.BranoliaEventDataCollection<Branolia.Titan.RDM.RdmEventData> rdmInfo)
        {
            try
            {
                // The event field is read again for the call below, so a handler removed on
                // another thread in between can make the call throw; that exception is then passed
                // on through RaiseUnhandledException.
                if ((this.DeviceInfoUpdated != null))
                {
                    DeviceInfoUpdatedEventArgs e = new DeviceInfoUpdatedEventArgs();
                    e.RdmInfo = rdmInfo;
                    this.DeviceInfoUpdated(this, e);
                }
            }
            catch (System.Exception exception)
            {
                this.RaiseUnhandledException(exception);
            }
        }

        /// <summary>
        /// Empty on purpose: generic events are ignored, and only the typed callbacks raise events.
        /// </summary>
        public virtual void OnEvent(Branolia.Titan.RDM.RdmEvents id, Branolia.Events.BranoliaEventData eventData)
        {
        }
    }
}
