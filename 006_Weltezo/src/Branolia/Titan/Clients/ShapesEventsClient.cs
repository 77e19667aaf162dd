namespace Weltezo.Branolia.Titan.Clients
{
    /// <summary>
    /// Holds the batch of shape state changes from one callback.
    /// </summary>
    public class ShapeChangedEventArgs : System.EventArgs
    {
        private Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Shapes.Events.ShapeChangedData> shapeStates;

        public virtual Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Shapes.Events.ShapeChangedData> ShapeStates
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
        private Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Shapes.Events.ShapeFixtureData> shapeParameters;

        public virtual Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Shapes.Events.ShapeFixtureData> ShapeParameters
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
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class ShapeEventsClient : Branolia.BranoliaSessionDuplexClientBase<Branolia.Titan.Shapes.Events.IShapeEvents>, Branolia.Titan.Shapes.Events.IShapeEvents, Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>, INotifyShapeEventsEvents, Branolia.Titan.Shapes.Events.INotifyShapeEvents, Branolia.Events.IBranoliaEventNotify<Branolia.Titan.Shapes.Events.ShapeEvents>
    {
        public event System.EventHandler<Weltezo.Branolia.Titan.Clients.ShapeChangedEventArgs> ShapeChanged;
        
        public event System.EventHandler<Weltezo.Branolia.Titan.Clients.ShapeFixtureChangedEventArgs> ShapeFixtureChanged;
        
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
                return ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<Branolia.Events.BranoliaEventDefinition<Branolia.Titan.Shapes.Events.ShapeEvents>> AvailableEvents
        {
            get
            {
                return ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).AvailableEvents;
            }
        }

        /// <summary>
        /// The clientId given here is the key that UnSubscribe and UnSubscribeAll use later.
        /// </summary>
        public virtual void Subscribe(Branolia.Titan.Shapes.Events.ShapeEvents eventId, Branolia.Events.IBranoliaEventFilter filter, string clientId, bool masterClient)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(Branolia.Titan.Shapes.Events.ShapeEvents eventId, string clientId)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            ((Branolia.Events.IBranoliaEvents<Branolia.Titan.Shapes.Events.ShapeEvents, Branolia.Events.IBranoliaEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }

        /// <summary>
        /// Runs on a service callback thread. If no handler is attached the shape data is thrown
        /// away.
        /// </summary>
        void Branolia.Titan.Shapes.Events.INotifyShapeEvents.OnShapeChanged(Branolia.Events.BranoliaEventDataCollection<Branolia.Titan.Shapes.Events.ShapeChangedData> shapeStates)
        {
            try
            {
                if ((this.ShapeChanged != null))
                {
                    ShapeChangedEventArgs e = new ShapeChangedEventArgs();
                    e.ShapeStates = shapeStates;
                    this.ShapeChanged(this, e);
                }
            }
            catch (System.Exception exception)
            {
                this.RaiseUnhandledException(exception);
            }
        }

        /// <summary>
        /// Same pattern as OnShapeChanged, but for changes to fixture shape parameters.
        /// </summary>
        void Branolia.Titan.Shapes.Events.INotifyShapeEvents.OnShapeFixtureChanged(Branolia.Events.BranoliaEventDataCollection<Branolia.Titan.Shapes.Events.ShapeFixtureData> shapeParameters)
        {
            try
            {
                if ((this.ShapeFixtureChanged != null))
                {
                    ShapeFixtureChangedEventArgs e = new ShapeFixtureChangedEventArgs();
                    e.ShapeParameters = shapeParameters;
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
        public virtual void OnEvent(Branolia.Titan.Shapes.Events.ShapeEvents id, Branolia.Events.BranoliaEventData eventData)
        {
        }
    }
}
