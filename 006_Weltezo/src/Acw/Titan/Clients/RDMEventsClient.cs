/*
 * Wraps a duplex service channel for RDM events. Subscription calls and the event frequency are
 * passed unchanged to the channel, cast to the generic event interface. Incoming
 * OnDeviceInfoUpdated callbacks are turned into a DeviceInfoUpdated event raised on this client.
 * An exception thrown while raising that event is handed to RaiseUnhandledException instead of
 * escaping the callback.
 */
namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Carries the collection received by the OnDeviceInfoUpdated callback to DeviceInfoUpdated
    /// handlers, which read it through RdmInfo.
    /// </summary>
    public class DeviceInfoUpdatedEventArgs : System.EventArgs
    {
        private Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.RDM.RdmEventData> rdmInfo;

        public virtual Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.RDM.RdmEventData> RdmInfo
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
    public class RdmEventsClient : Acw.AcwSessionDuplexClientBase<Acw.Titan.RDM.IRdmEvents>, Acw.Titan.RDM.IRdmEvents, Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>, INotifyRdmEventsEvents, Acw.Titan.RDM.INotifyRdmEvents, Acw.Events.IAcwEventNotify<Acw.Titan.RDM.RdmEvents>
    {
        public event System.EventHandler<Weltezo.Acw.Titan.Clients.DeviceInfoUpdatedEventArgs> DeviceInfoUpdated;
        
        public RdmEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            // Stores the binding and endpoint in base properties; the parameterless overload below
            // leaves both unset.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public RdmEventsClient() : 
                base()
        {
        }

        public virtual int EventFrequency
        {
            get
            {
                // Nothing is cached here; every get and set goes straight to the channel.
                return ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<Acw.Events.AcwEventDefinition<Acw.Titan.RDM.RdmEvents>> AvailableEvents
        {
            get
            {
                return ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).AvailableEvents;
            }
        }

        /// <summary>
        /// Subscribe, UnSubscribe and UnSubscribeAll pass their arguments through unchanged, with
        /// no checks on eventId, filter or clientId at this level.
        /// </summary>
        public virtual void Subscribe(Acw.Titan.RDM.RdmEvents eventId, Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(Acw.Titan.RDM.RdmEvents eventId, string clientId)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.RDM.RdmEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reached through the callback
        /// contract rather than as a public member of the class.
        /// </summary>
        void Acw.Titan.RDM.INotifyRdmEvents.OnDeviceInfoUpdated(Acw.Events.AcwEventDataCollection<Acw.Titan.RDM.RdmEventData> rdmInfo)
        {
            try
            {
                // With no subscribers, no args object is built and nothing is raised.
                if ((this.DeviceInfoUpdated != null))
                {
                    DeviceInfoUpdatedEventArgs e = new DeviceInfoUpdatedEventArgs();
                    e.RdmInfo = rdmInfo;
                    this.DeviceInfoUpdated(this, e);
                }
            }
            catch (System.Exception exception)
            {
                // A handler's exception is routed here rather than propagating back into the
                // service callback.
                this.RaiseUnhandledException(exception);
            }
        }

        public virtual void OnEvent(Acw.Titan.RDM.RdmEvents id, Acw.Events.AcwEventData eventData)
        {
        }
    }
}
