/*
 * Gives callers a proxy for the shape event service that manages event subscriptions and turns the
 * service's callbacks into .NET events. EventFrequency, AvailableEvents and the subscribe methods
 * each cast this.Channel to the generic IAcwEvents interface and make one remote call per access.
 * When the service reports a batch, OnShapeChanged or OnShapeFixtureChanged wraps the collection
 * in a new args object and raises ShapeChanged or ShapeFixtureChanged. OnEvent does nothing.
 * Callbacks may arrive on several threads at once.
 */
namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Holds the batch of shape state changes from one callback.
    /// </summary>
    public class ShapeChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Holds the collection reference the callback received, not a copy. Every handler
        /// therefore sees the same instance, and a change made by one handler is visible to the
        /// rest.
        /// </summary>
        private Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.Events.ShapeChangedData> shapeStates;

        public virtual Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.Events.ShapeChangedData> ShapeStates
        {
            get
            {
                return this.shapeStates;
            }
            set
            {
                this.shapeStates = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the batch of changes to fixture shape parameters from one callback.
    /// </summary>
    public class ShapeFixtureChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Stored by reference like ShapeStates, so handlers share one collection per callback.
        /// </summary>
        private Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.Events.ShapeFixtureData> shapeParameters;

        public virtual Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.Events.ShapeFixtureData> ShapeParameters
        {
            get
            {
                return this.shapeParameters;
            }
            set
            {
                this.shapeParameters = value;
            }
        }
    }
    
    /// <summary>
    /// Multiple concurrency with no synchronization context means shape callbacks can run in
    /// parallel on service threads. Handlers need their own locking and their own UI marshalling.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class ShapeEventsClient : Acw.AcwSessionDuplexClientBase<Acw.Titan.Shapes.Events.IShapeEvents>, Acw.Titan.Shapes.Events.IShapeEvents, Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>, INotifyShapeEventsEvents, Acw.Titan.Shapes.Events.INotifyShapeEvents, Acw.Events.IAcwEventNotify<Acw.Titan.Shapes.Events.ShapeEvents>
    {
        public event System.EventHandler<Weltezo.Acw.Titan.Clients.ShapeChangedEventArgs> ShapeChanged;
        
        public event System.EventHandler<Weltezo.Acw.Titan.Clients.ShapeFixtureChangedEventArgs> ShapeFixtureChanged;
        
        public ShapeEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public ShapeEventsClient() : 
                base()
        {
        }

        /// <summary>
        /// Reads and writes go straight through to the service on each access.
        /// </summary>
        public virtual int EventFrequency
        {
            get
            {
                // Each access casts the channel to IAcwEvents<ShapeEvents, IAcwEventFilter>; a
                // channel that does not implement it throws InvalidCastException here.
                return ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<Acw.Events.AcwEventDefinition<Acw.Titan.Shapes.Events.ShapeEvents>> AvailableEvents
        {
            get
            {
                // Fetched anew on every read, so cache the list rather than reading it in a loop.
                return ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).AvailableEvents;
            }
        }

        /// <summary>
        /// The clientId given here is the key that UnSubscribe and UnSubscribeAll use later.
        /// </summary>
        public virtual void Subscribe(Acw.Titan.Shapes.Events.ShapeEvents eventId, Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }

        /// <summary>
        /// Takes an event id as well as clientId, while UnSubscribeAll takes only the clientId.
        /// </summary>
        public virtual void UnSubscribe(Acw.Titan.Shapes.Events.ShapeEvents eventId, string clientId)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            ((Acw.Events.IAcwEvents<Acw.Titan.Shapes.Events.ShapeEvents, Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }

        /// <summary>
        /// Runs on a service callback thread. If no handler is attached the shape data is thrown
        /// away.
        /// </summary>
        void Acw.Titan.Shapes.Events.INotifyShapeEvents.OnShapeChanged(Acw.Events.AcwEventDataCollection<Acw.Titan.Shapes.Events.ShapeChangedData> shapeStates)
        {
            try
            {
                if ((this.ShapeChanged != null))
                {
                    // A fresh args object per callback keeps parallel callbacks from sharing one.
                    ShapeChangedEventArgs e = new ShapeChangedEventArgs();
                    e.ShapeStates = shapeStates;
                    // The event field is read again here, so a handler removed on another thread
                    // after the null check can make this call throw. The catch passes that
                    // exception to RaiseUnhandledException.
                    this.ShapeChanged(this, e);
                }
            }
            catch (System.Exception exception)
            {
                // Catching here keeps a handler's exception from propagating out of the callback.
                this.RaiseUnhandledException(exception);
            }
        }

        /// <summary>
        /// Same pattern as OnShapeChanged, but for changes to fixture shape parameters.
        /// </summary>
        void Acw.Titan.Shapes.Events.INotifyShapeEvents.OnShapeFixtureChanged(Acw.Events.AcwEventDataCollection<Acw.Titan.Shapes.Events.ShapeFixtureData> shapeParameters)
        {
            try
            {
                if ((this.ShapeFixtureChanged != null))
                {
                    ShapeFixtureChangedEventArgs e = new ShapeFixtureChangedEventArgs();
                    e.ShapeParameters = shapeParameters;
                    // This is the same second read of the event field as in OnShapeChanged, with
                    // the same race.
                    this.ShapeFixtureChanged(this, e);
                }
            }
            catch (System.Exception exception)
            {
                this.RaiseUnhandledException(exception);
            }
        }
        
        /// <summary>
        /// Empty on purpose: only the typed shape callbacks raise events.
        /// </summary>
        public virtual void OnEvent(Acw.Titan.Shapes.Events.ShapeEvents id, Acw.Events.AcwEventData eventData)
        {
        }
    }
}
