using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.IntensityMasters.Events;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// This event is raised when the level of a master changes.
    /// </summary>
    public class MasterLevelChangedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Holds the reference it is given, with no copy made. Handlers see the same collection
        /// that the notification passed in.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters;
        
        /// <summary>
        /// Masters is null unless the dispatcher has set it. The notify methods always set it
        /// before raising the event.
        /// </summary>
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when the labels of a master changes.
    /// </summary>
    public class MasterLegendChangedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Same data type as for level changes. Which change happened is known only from the event
        /// that was raised.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when the properties of a Speed Master change (since they are not Intensity Masters).
    /// </summary>
    public class SpeedMasterPropertyChangedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Speed masters report through their own event, though the payload type is the same as for
        /// intensity masters.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when a master is released.
    /// </summary>
    public class MasterReleasedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// For a release, the collection lists the masters that were released.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when the properties of any master change (not just LTP status).
    /// </summary>
    public class MasterPropertyChangedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Raised for any property change of a master, so handlers can also receive changes that
        /// arrive through the more specific events.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when AB state changes.
    /// </summary>
    public class MasterABModeChangeEventArgs : System.EventArgs
    {
        /// <summary>
        /// This is the only master payload of type ABMasterChangedData. Handlers must not expect
        /// MasterChangedData here.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.ABMasterChangedData> masters;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.ABMasterChangedData> Masters
        {
            get
            {
                return this.masters;
            }
            set
            {
                this.masters = value;
            }
        }
    }

    /// <summary>
    /// Events for changes in Masters.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class MasterEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents>, Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents, Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents,Weltezo.Acw.Events.IAcwEventFilter>, INotifyMasterEventsEvents, Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents, Weltezo.Acw.Events.IAcwEventNotify<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents>
    {
        /// <summary>
        /// Initializes a new instance of the MasterEventsClient class.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <param name="endpoint">
        /// The endpoint.
        /// </param>
        public MasterEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // Store the endpoint settings. The duplex base class builds the channel and routes
            // callbacks to this instance.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Initializes a new instance of the MasterEventsClient class.
        /// </summary>
        public MasterEventsClient()
        {
        }

        /// <summary>
        /// Gets or sets the time intreval between events.
        /// </summary>
        /// <value>
        /// The event frequency.
        /// </value>
        public virtual int EventFrequency
        {
            get
            {
                // The value is read from and written to the service on each access. Nothing is
                // cached in this client.
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }

        /// <summary>
        /// Gets the available events.
        /// </summary>
        /// <value>
        /// The available events.
        /// </value>
        public virtual System.Collections.Generic.List<AcwEventDefinition<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents>> AvailableEvents
        {
            get
            {
                // Lists the events the service can deliver, for use as eventId in Subscribe.
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents,Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).AvailableEvents;
            }
        }
        
        /// <summary>
        /// This event is raised when the level of a master changes.
        /// </summary>
        public event System.EventHandler<MasterLevelChangedEventArgs> MasterLevelChanged;

        /// <summary>
        /// This event is raised when the labels of a master changes.
        /// </summary>
        public event System.EventHandler<MasterLegendChangedEventArgs> MasterLegendChanged;

        /// <summary>
        /// This event is raised when the properties of a Speed Master change (since they are not Intensity Masters).
        /// </summary>
        public event System.EventHandler<SpeedMasterPropertyChangedEventArgs> SpeedMasterPropertyChanged;

        /// <summary>
        /// This event is raised when a master is released.
        /// </summary>
        public event System.EventHandler<MasterReleasedEventArgs> MasterReleased;

        /// <summary>
        /// This event is raised when the properties of any master change (not just LTP status).
        /// </summary>
        public event System.EventHandler<MasterPropertyChangedEventArgs> MasterPropertyChanged;

        /// <summary>
        /// This event is raised when AB state changes.
        /// </summary>
        public event System.EventHandler<MasterABModeChangeEventArgs> MasterABModeChange;
        
        /// <summary>
        /// Nothing arrives through the events below until the service has been told to send them
        /// with Subscribe.
        /// </summary>
        public virtual void Subscribe(Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }
        
        /// <summary>
        /// The clientId must be the same string that was used in Subscribe, or the subscription
        /// stays in place.
        /// </summary>
        public virtual void UnSubscribe(Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents eventId, string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }
        
        /// <summary>
        /// Removes all subscriptions for the clientId. Handlers attached to the events stay
        /// attached.
        /// </summary>
        public virtual void UnSubscribeAll(string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// This event is raised when the level of a master changes.
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnMasterLevelChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters)
        {
            // Callbacks can arrive on several threads at once, because ConcurrencyMode is
            // Multiple. Handlers must tolerate running concurrently.
            try
            {
                // With no handler attached, the notification is dropped and no event args are
                // built.
                if ((this.MasterLevelChanged != null))
                {
                    Weltezo.Acw.Titan.Clients.MasterLevelChangedEventArgs e = new Weltezo.Acw.Titan.Clients.MasterLevelChangedEventArgs();
                    e.Masters = masters;
                    // The event field is checked and then read again to invoke it. A handler
                    // removed on another thread between those two reads can make this throw, and
                    // the catch below would take the exception.
                    this.MasterLevelChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions thrown by a handler are passed to RaiseUnhandledException and not
                // back into the callback. Any handlers later in the chain do not run.
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when the labels of a master changes.
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnMasterLegendChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters)
        {
            try
            {
                // Same pattern as the level callback. An event with no handler is skipped.
                if ((this.MasterLegendChanged != null))
                {
                    Weltezo.Acw.Titan.Clients.MasterLegendChangedEventArgs e = new Weltezo.Acw.Titan.Clients.MasterLegendChangedEventArgs();
                    e.Masters = masters;
                    this.MasterLegendChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // Handler exceptions go to RaiseUnhandledException here as well.
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when the properties of a Speed Master change (since they are not Intensity Masters).
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnSpeedMasterPropertyChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters)
        {
            try
            {
                // Only SpeedMasterPropertyChanged is raised here. MasterPropertyChanged comes from
                // its own callback.
                if ((this.SpeedMasterPropertyChanged != null))
                {
                    Weltezo.Acw.Titan.Clients.SpeedMasterPropertyChangedEventArgs e = new Weltezo.Acw.Titan.Clients.SpeedMasterPropertyChangedEventArgs();
                    e.Masters = masters;
                    this.SpeedMasterPropertyChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when a master is released.
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnMasterReleased(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters)
        {
            try
            {
                if ((this.MasterReleased != null))
                {
                    Weltezo.Acw.Titan.Clients.MasterReleasedEventArgs e = new Weltezo.Acw.Titan.Clients.MasterReleasedEventArgs();
                    e.Masters = masters;
                    // The masters collection is passed through as received, with no filtering.
                    this.MasterReleased(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when the properties of any master change (not just LTP status).
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnMasterPropertyChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.MasterChangedData> masters)
        {
            try
            {
                if ((this.MasterPropertyChanged != null))
                {
                    Weltezo.Acw.Titan.Clients.MasterPropertyChangedEventArgs e = new Weltezo.Acw.Titan.Clients.MasterPropertyChangedEventArgs();
                    e.Masters = masters;
                    // This is the only callback that raises MasterPropertyChanged.
                    this.MasterPropertyChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// This event is raised when the AB state of a master change.
        /// </summary>
        void Weltezo.Acw.Titan.IntensityMasters.Events.INotifyMasterEvents.OnMasterABModeChange(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.IntensityMasters.Events.ABMasterChangedData> masters)
        {
            try
            {
                if ((this.MasterABModeChange != null))
                {
                    Weltezo.Acw.Titan.Clients.MasterABModeChangeEventArgs e = new Weltezo.Acw.Titan.Clients.MasterABModeChangeEventArgs();
                    e.Masters = masters;
                    // Payload type differs from the other callbacks: ABMasterChangedData.
                    this.MasterABModeChange(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when an event in IMasterEvents occurs.
        /// </summary>
        /// <param name="id">
        /// Id for the event
        /// </param>
        /// <param name="eventData">
        /// Event data for the occured event
        /// </param>
        public virtual void OnEvent(Weltezo.Acw.Titan.IntensityMasters.Events.MasterEvents id, Weltezo.Acw.Events.AcwEventData eventData)
        {
        }
    }
}
