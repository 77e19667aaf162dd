/*
 * Runs a per-session WCF event hub that batches published values and pushes them to one callback
 * client per instance. Publish passes a registered event's value through a shared static event to
 * every started instance's queue. Pulse, driven by an instance's timer, makes each started
 * instance count down EventFrequency pulses and then fire. A fire keeps only values the client
 * subscribed to and whose filter allows them, then merges them per event id through the publish
 * filter or keeps the last one, and calls the client. Values published with cache set wait until a
 * master client subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Weltezo.Acw.Events
{
    /// <summary>
    /// Provides the framework for the event system, can be used to raise events to a connected host
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
    public class AcwEventsService<TEventId, TFilter, TNotificationContract> : IAcwEvents<TEventId, TFilter>
        where TEventId : IComparable
        where TFilter : IAcwEventFilter
        where TNotificationContract : IAcwEventNotify<TEventId>
    {
        /// <summary>
        /// Holds what one fire sends for one event id: the merged or latest data, plus the callback
        /// filter copied from the definition.
        /// </summary>
        protected class SignalInfo
        {
            private AcwEventData data;

            public AcwEventData Data
            {
                get { return data; }
                set { data = value; }
            }

            private ICallbackFilter<TEventId> callbackFilter;

            public ICallbackFilter<TEventId> CallbackFilter
            {
                get { return callbackFilter; }
                set { callbackFilter = value; }
            }
        }

        /// <summary>
        /// A global static reference to the client id that is allowed to push events.
        /// All other clients will be pended until this client gets itself set as the master
        /// </summary>
        public static String MasterClientId = String.Empty;
        /// <summary>
        /// Pulses left before the next fire. It starts at 0, so an instance's first pulse fires at
        /// once and resets it to EventFrequency.
        /// </summary>
        private int pulseCounter;
        private bool started;
        private Timer pulseTimer;
        /// <summary>
        /// Static members of a generic class exist once per closed type. So every instance with the
        /// same type arguments shares this event, NewPublish, SubscriptionChanged, MasterClientId
        /// and the cached queue.
        /// </summary>
        private static event EventHandler NewPulse;

        /// <summary>
        /// Each started instance hooks OnPublish here, so one publish reaches the queue of every
        /// started instance.
        /// </summary>
        private static event PublishHandler NewPublish;

        /// <summary>
        /// One callback client per instance; each Subscribe call replaces the channel and the
        /// client id.
        /// </summary>
        private TNotificationContract subscribedClient;
        private string subscribedClientId = string.Empty;
        /// <summary>
        /// Subscribed event ids, each with the filter for its values. Fire drops any queued value
        /// whose id has no entry. The dictionary is locked on each access because subscription
        /// calls and timer-driven fires run on different threads.
        /// </summary>
        private Dictionary<TEventId, TFilter> eventFilters = new Dictionary<TEventId, TFilter>();

        /// <summary>
        /// Values published with cache set, kept in order under cachedEventLock until the master
        /// client's instance replays them.
        /// </summary>
        protected static List<Tuple<AcwEventDefinition<TEventId>, AcwEventData>> cachedEventQueue = new List<Tuple<AcwEventDefinition<TEventId>, AcwEventData>>();
        protected static object cachedEventLock = new object();

        /// <summary>
        /// Rebuilt on every fire with one entry per id to send. It also serves as the lock that
        /// serializes this instance's countdown and Fire.
        /// </summary>
        private Dictionary<TEventId, SignalInfo> eventData = new Dictionary<TEventId, SignalInfo>();
        private List<Tuple<AcwEventDefinition<TEventId>, AcwEventData>> publishQueue = new List<Tuple<AcwEventDefinition<TEventId>, AcwEventData>>();
        private object pulseLock = new object();
        /// <summary>
        /// With the 25 ms timer pulse, the default of 10 gives one fire every 250 ms.
        /// </summary>
        private int eventFrequency = 10;

        /// <summary>
        /// Local artifact that contains all of the registered events, this should be comprehensive so that it can be used
        /// as a catalog of events that available through the service
        /// </summary>
        Dictionary<TEventId, AcwEventDefinition<TEventId>> registeredEvents
            = new Dictionary<TEventId, AcwEventDefinition<TEventId>>();

        public AcwEventsService()
        {
            // Created stopped, so no pulse runs until StartPulse or Pulse schedules one.
            pulseTimer = new Timer( PulseTimer, null, Timeout.Infinite, Timeout.Infinite );
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>
        /// When no handler is attached, the exception is thrown to whoever called this method
        /// instead of being reported.
        /// </summary>
        protected virtual void OnUnhandledException( Exception exception )
        {
            if ( UnhandledException != null )
            {
                UnhandledException( this, new UnhandledExceptionEventArgs( exception, false ) );
            }
            else
            {
                throw exception;
            }
        }

        protected TNotificationContract SubscribedClient
        {
            get { return subscribedClient; }
            set { subscribedClient = value; }
        }

        private void Start( TNotificationContract clientCallback )
        {
            SubscribedClient = clientCallback;
            NewPulse += AcwObjectEventsService_NewPulse;
            NewPublish += OnPublish;
            started = true;

            // Released when the instance context closes: at the end of a per-session instance's
            // session, or at the host's close for a single instance that serves every client.
            if ( OperationContext.Current != null )
            {
                OperationContext.Current.InstanceContext.Closed += InstanceContext_Closed;
            }
        }

        private void InstanceContext_Closed( object sender, EventArgs e )
        {
            // Taking pulseLock makes disposal wait for any Pulse in progress on this instance,
            // which holds the same lock while it changes the timer.
            lock ( pulseLock )
            {
                Stop();
                pulseTimer.Dispose();
            }
        }

        /// <summary>
        /// Detaches from the shared events and drops the client. Later pulses and publishes skip
        /// this instance until a new Subscribe calls Start again.
        /// </summary>
        private void Stop()
        {
            NewPulse -= AcwObjectEventsService_NewPulse;
            NewPublish -= OnPublish;
            SubscribedClient = default( TNotificationContract );
            started = false;
        }

        /// <summary>
        /// Will generate a new event pulse in 25 milliseconds
        /// </summary>
        public void StartPulse()
        {
            pulseTimer.Change( 25, Timeout.Infinite );
        }

        private void PulseTimer( object state )
        {
            try
            {
                // Each callback pulses and schedules the next one 25 ms later, so the timer
                // repeats until Pulse is called with -1. An ObjectDisposedException after the
                // timer is disposed ends the loop quietly.
                Pulse( 25 );
            }
            catch ( ObjectDisposedException )
            {
            }
            catch ( Exception err )
            {
                OnUnhandledException( err );
            }
        }

        /// <summary>
        /// Will cause an event pulse to be sent to the host
        /// </summary>
        public void Pulse( int nextPulse = -1 )
        {
            // Runs every started instance's countdown, then reschedules only this instance's
            // timer. A positive nextPulse is a one-shot delay in ms; the default -1, which equals
            // Timeout.Infinite, stops it.
            lock ( pulseLock )
            {
                if ( NewPulse != null )
                {
                    NewPulse( this, EventArgs.Empty );
                }

                pulseTimer.Change( nextPulse, Timeout.Infinite );
            }
        }

        private void AcwObjectEventsService_NewPulse( object sender, EventArgs e )
        {
            lock ( eventData )
            {
                // Example with EventFrequency 10: a counter of 1 drops to 0, which is below 1, so
                // Fire runs and the counter resets to 10. The next nine pulses only count down.
                pulseCounter--;

                if ( pulseCounter < 1 )
                {
                    Fire();

                    pulseCounter = EventFrequency;
                }
            }
        }

        /// <summary>
        /// Will publish an event to all subscribers
        /// </summary>
        /// <param name="eventId">Event to publish</param>
        /// <param name="newValue">The data associated with the event</param>
        public void Publish( TEventId eventId, AcwEventData newValue, bool cache = false )
        {
            AcwEventDefinition<TEventId> eventInfo;
            if ( RegisteredEvents.TryGetValue( eventId, out eventInfo ) )
            {
                // Without cache the value goes straight to the started instances' queues. If none
                // is started, NewPublish is null and the value is kept nowhere. A cached value
                // goes only to the static list.
                if ( NewPublish != null && !cache )
                {
                    NewPublish( eventInfo, newValue );
                }
                else if ( cache )
                {
                    lock ( cachedEventLock )
                    {
                        cachedEventQueue.Add( Tuple.Create( eventInfo, newValue ) );
                    }
                }
            }
            else
            {
                throw new AcwEventNotFoundException( eventId.ToString(), "Unable to publish the event as the event was not found. You may have forgotten to register the event." );
            }
        }

        public void PublishCachedEvents()
        {
            if ( NewPublish != null )
            {
                // Replays only when this instance's client is the current master and some instance
                // is started. Each cached value goes through NewPublish to every started instance
                // in order, and the list is then emptied.
                if ( !String.IsNullOrEmpty( MasterClientId ) && MasterClientId == subscribedClientId )
                {
                    lock ( cachedEventLock )
                    {
                        foreach ( var cachedEvent in cachedEventQueue )
                        {
                            NewPublish( cachedEvent.Item1, cachedEvent.Item2 );
                        }

                        cachedEventQueue.Clear();
                    }
                }
            }
        }

        public void OnPublish( AcwEventDefinition<TEventId> eventInfo, AcwEventData newValue )
        {
            lock ( publishQueue )
            {
                publishQueue.Add( Tuple.Create( eventInfo, newValue ) );
            }
        }

        private void Fire()
        {
            Tuple<AcwEventDefinition<TEventId>, AcwEventData>[] pubQueue;

            lock ( publishQueue )
            {
                // Snapshot and clear under the queue lock. Publishes that arrive during the client
                // calls wait for the next fire rather than altering the list being read.
                pubQueue = publishQueue.ToArray();
                publishQueue.Clear();
            }

            // An id with nothing new since the last fire is not sent again.
            eventData.Clear();

            foreach ( var eventMessage in pubQueue )
            {
                var eventInfo = eventMessage.Item1;
                var newValue = eventMessage.Item2;

                var publishFilter = eventInfo.PublishFilter;
                TFilter filter;
                bool subscribed;
                lock ( eventFilters )
                {
                    subscribed = eventFilters.TryGetValue( eventInfo.Id, out filter );
                }
                if ( subscribed && filter.AllowData( newValue ) )
                {
                    SignalInfo signalData = null;

                    // The first kept value for an id creates its SignalInfo; later values in the
                    // same fire update that entry.
                    if ( !eventData.TryGetValue( eventInfo.Id, out signalData ) )
                    {
                        signalData = new SignalInfo();
                        signalData.CallbackFilter = eventInfo.CallbackFilter;
                        eventData[ eventInfo.Id ] = signalData;
                    }

                    // A publish filter merges each value into what this fire holds for the id,
                    // starting from null; without one, the last value wins. Example: queued values
                    // 1, 2 and 3 for one id send only 3. EventDataQueuePublishFilter instead sends
                    // one collection keyed by each value's Key.
                    if ( publishFilter != null )
                    {
                        signalData.Data = publishFilter.Publishing( newValue, signalData.Data );
                    }
                    else
                    {
                        signalData.Data = newValue;
                    }
                }
            }

            foreach ( KeyValuePair<TEventId, SignalInfo> fired in eventData )
            {
                SignalEvent( fired.Key, fired.Value );
            }
        }

        protected void SignalEvent( TEventId id, SignalInfo eventData )
        {
            if ( SubscribedClient != null )
            {
                try
                {
                    bool defaultSignal = false;

                    // A callback filter returning true has notified the client itself. False, or
                    // no filter at all, falls back to the one-way OnEvent call.
                    if ( eventData.CallbackFilter != null )
                    {
                        defaultSignal = eventData.CallbackFilter.NotifyClient( SubscribedClient, id, eventData.Data );
                    }

                    if ( !defaultSignal )
                    {
                        // FaultException is caught before CommunicationException, its base class.
                        // So a fault from the client keeps the subscription, while timeouts,
                        // disposal and other communication failures call Stop.
                        SubscribedClient.OnEvent( id, eventData.Data );
                    }
                }
                catch ( FaultException )
                {
                }
                catch ( TimeoutException )
                {
                    Stop();
                }
                catch ( ObjectDisposedException )
                {
                    Stop();
                }
                catch ( CommunicationException )
                {
                    Stop();
                }
                catch ( NotSupportedException err )
                {
                    // Rethrown with the id in the message. It propagates out of Fire to Pulse's
                    // caller; on the timer path, PulseTimer passes it to OnUnhandledException.
                    throw new NotSupportedException( string.Format( "Failed to make a callback for an event {0}  Did you forget to add a publish or callback filter to the event definition?  Or did you copy/paste the assignment from the wrong event?", id.ToString(), err ) );
                }
            }
        }

        /// <summary>
        /// The number of pulses to wait before firing the events
        /// over to the subscriber
        /// </summary>
        public int EventFrequency
        {
            get { return eventFrequency; }
            set
            {
                eventFrequency = value;

                // Lowering the frequency also lowers a larger countdown, so the change applies at
                // once: a counter of 8 with a new value of 3 becomes 3.
                if ( pulseCounter > eventFrequency )
                {
                    pulseCounter = eventFrequency;
                }
            }
        }

        /// <summary>
        /// This method is used to return all the available events from the service
        /// </summary>
        /// <returns>List of AcwEventDefinition</returns>
        public List<AcwEventDefinition<TEventId>> AvailableEvents
        {
            get
            {
                // Returns a new list each call, so callers can change it without touching the
                // registry. The definitions in it are the registered objects themselves.
                return new List<AcwEventDefinition<TEventId>>( RegisteredEvents.Values );
            }
        }

        public void Subscribe( TEventId eventId, TFilter filter, string clientId, bool masterClient )
        {
            try
            {
                // The entry point for remote clients, which takes the callback channel from the
                // current operation context. Faults pass through unchanged; any other error goes
                // to OnUnhandledException.
                Subscribe( eventId, OperationContext.Current.GetCallbackChannel<TNotificationContract>(), filter, clientId, masterClient );
            }
            catch ( FaultException )
            {
                throw;
            }
            catch ( Exception err )
            {
                OnUnhandledException( err );
            }
        }

        public void Subscribe( TEventId eventId, TNotificationContract callbackChannel, TFilter filter, string clientId, bool masterClient )
        {
            try
            {
                if ( !EventExists( eventId ) )
                {
                    throw new AcwEventNotFoundException( eventId.ToString(), "Unable to subscribe to the requested event. An event with this id was not found." );
                }

                if ( !started )
                {
                    Start( callbackChannel );
                }

                // Overwrites the channel set by Start and by earlier calls, so the latest client
                // receives all of this instance's events.
                SubscribedClient = callbackChannel;

                subscribedClientId = clientId;

                lock ( eventFilters )
                {
                    // Subscribing to the same id again replaces its filter.
                    eventFilters[ eventId ] = filter;
                }

                if ( SubscriptionChanged != null )
                {
                    SubscriptionChanged( eventId, filter, clientId );
                }

                if ( masterClient )
                {
                    // The master id is shared by all instances. The latest client to subscribe as
                    // master replaces any earlier one, and its instance flushes the cached events.
                    MasterClientId = clientId;
                    PublishCachedEvents();
                }
            }
            catch ( AcwEventNotFoundException notFoundException )
            {
                // Matches the operation's fault contract, so the client gets the event id and
                // message as a typed fault.
                throw new FaultException<AcwEventNotFoundException>( notFoundException );
            }
            catch ( Exception err )
            {
                OnUnhandledException( err );
            }
        }

        private static event NotifyTitanHandler SubscriptionChanged;

        public void SubscribeToClientSubscriptionChanges()
        {
            // Each call adds another handler, so two calls make SendToTitan run twice per change.
            SubscriptionChanged += SendToTitan;
        }

        /// <summary>
        /// An empty hook called for subscription changes made on any instance; a subclass overrides
        /// it to act on them.
        /// </summary>
        public virtual void SendToTitan( TEventId eventId, TFilter filter, string clientId )
        {
        }

        private delegate void NotifyTitanHandler( TEventId eventId, TFilter filter, string clientId );

        private delegate void PublishHandler( AcwEventDefinition<TEventId> eventId, AcwEventData newValue );

        public void UnSubscribe( TEventId eventId, string clientId )
        {
            try
            {
                if ( !EventExists( eventId ) )
                {
                    throw new AcwEventNotFoundException( eventId.ToString(), "Unable to un-subscribe to the requested event. An event with this id was not found." );
                }

                lock ( eventFilters )
                {
                    // Removing an id that has no filter is not an error. The channel and started
                    // state stay as they are.
                    eventFilters.Remove( eventId );
                }

                if ( SubscriptionChanged != null )
                {
                    SubscriptionChanged( eventId, default( TFilter ), clientId );
                }

                // Only the client that holds the master role can release it.
                if ( !String.IsNullOrEmpty( MasterClientId ) && MasterClientId == clientId )
                {
                    MasterClientId = String.Empty;
                }
            }
            catch ( AcwEventNotFoundException notFoundException )
            {
                throw new FaultException<AcwEventNotFoundException>( notFoundException );
            }
            catch ( Exception err )
            {
                OnUnhandledException( err );
            }
        }

        public void UnSubscribeAll( string clientId )
        {
            lock ( eventFilters )
            {
                // Clears every filter on this instance, whatever clientId is passed. The client
                // stays attached and the master id is left unchanged.
                eventFilters.Clear();
            }

            if ( SubscriptionChanged != null )
            {
                SubscriptionChanged( default( TEventId ), default( TFilter ), clientId );
            }
        }

        public void RegisterEvent( AcwEventDefinition<TEventId> newEvent )
        {
            // Dictionary.Add throws ArgumentException for an id already registered. Registration
            // is per instance, so each instance needs its events registered before Publish or
            // Subscribe accepts them.
            RegisteredEvents.Add( newEvent.Id, newEvent );
        }

        public bool EventExists( TEventId eventId )
        {
            return RegisteredEvents.ContainsKey( eventId );
        }

        public Dictionary<TEventId, AcwEventDefinition<TEventId>> RegisteredEvents
        {
            get { return registeredEvents; }
        }
    }
}
