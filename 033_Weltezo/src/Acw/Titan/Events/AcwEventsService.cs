/*
 * Per-session WCF event hub that batches published event data and pushes it to the session's
 * callback client on a timer. Publish checks this instance's registered events, then raises the
 * static NewPublish event, which reaches OnPublish in every started instance of the same generic
 * type. Each instance keeps the data only if its own subscription filter accepts it. A one-shot 25
 * ms timer drives the static NewPulse event, and every EventFrequency+1 pulses Fire snapshots the
 * pending data and sends it through SignalEvent. Subscribe starts the session, and Stop or Dispose
 * detaches it.
 */
namespace Weltezo.Acw.Titan.Events {

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AcwEventsService<TEventId, TFilter, TNotificationContract> 
        : IAcwEvents<TEventId, TFilter>, IDisposable
        where TEventId:System.IComparable
        where TFilter:IAcwEventFilter
        where TNotificationContract: IAcwEventNotify<TEventId> {

        /// <summary>
        /// Counts pulses down to the next fire; starting at 0 makes the first pulse fire at once.
        /// </summary>
        private int pulseCounter = 0;
        /// <summary>
        /// Set by Start and cleared by Stop; Subscribe checks it so the static handlers are
        /// attached only once per instance.
        /// </summary>
        private bool started = false;
        private Timer pulseTimer = null;
        private TNotificationContract subscribedClient = default(TNotificationContract);
        private Dictionary<TEventId, TFilter> eventFilters = new Dictionary<TEventId, TFilter>();

        public AcwEventsService() {
            // A due time and period of -1 create the timer disabled, so nothing pulses until
            // StartPulse arms it.
            this.pulseTimer = new Timer(PulseTimer, null, -1, -1);
        }

        protected TNotificationContract SubscribedClient {
            get {
                return this.subscribedClient;
            }
            set {
                this.subscribedClient = value;
            }
        }

        private void Start(TNotificationContract clientCallback) {
            this.SubscribedClient = clientCallback;
            // The events are static, so this instance now receives pulses and publishes raised
            // through any instance of the same generic type.
            NewPulse += AcwObjectEventsService_NewPulse;
            NewPublish += OnPublish;
            this.started = true;
        }

        private void Stop() {
            // Detaching matters because the static events would otherwise keep this instance
            // reachable and keep calling its client after the session ends.
            NewPulse -= AcwObjectEventsService_NewPulse;
            NewPublish -= OnPublish;
            this.SubscribedClient = default(TNotificationContract);
            this.started = false;
        }

        public void Dispose() {
            this.Stop();
            this.pulseTimer.Dispose();
        }

        public void StartPulse() {
            // One-shot: with period -1 each callback must re-arm the timer, which Pulse does after
            // the handlers return, so pulses from this timer never overlap.
            this.pulseTimer.Change(25, -1);
        }

        private void PulseTimer(object state) {
            this.Pulse();
        }

        public void Pulse() {
            if (NewPulse != null) {
                // Runs the handler of every started instance, not only this one.
                NewPulse(this, EventArgs.Empty);
            }
            try {
                // If Dispose ran while the handlers executed, Change throws
                // ObjectDisposedException, which ends the pulse chain.
                this.pulseTimer.Change(25, -1);
            }
            catch (ObjectDisposedException) {
            }
        }

        private void AcwObjectEventsService_NewPulse(object sender, EventArgs e) {
            // With EventFrequency 10 the counter goes 10, 9 … 0, -1, so Fire runs on every 11th
            // pulse, roughly every 275 ms plus handler time.
            this.pulseCounter--;
            if (pulseCounter < 0) {
                this.Fire();
                this.pulseCounter = this.EventFrequency;
            }
        }

        public void Publish(TEventId eventId, AcwEventData newValue) {
            AcwEventDefinition<TEventId> foundEvent = null;
            // Only this instance's registrations are checked; each receiving instance then applies
            // its own filters.
            if (this.RegisteredEvents.TryGetValue(eventId, out foundEvent)) {
                if (NewPublish != null) {
                    NewPublish(foundEvent, newValue);
                }
            }
            else {
                // unable to find the event by Id - raise an exception
                throw new AcwEventNotFoundException(eventId.ToString(), "Unable to publish the event as the event was not found. You may have forgotten to register the event.");
            }
        }

        public void OnPublish(AcwEventDefinition<TEventId> eventInfo, AcwEventData newValue) {
            IPublishFilter publishingFilter = eventInfo.PublishFilter;
            // eventData is the lock for both the pending signals and eventFilters.
            lock (this.eventData) {
                TFilter subscriptionFilter = default(TFilter);
                if (this.eventFilters.TryGetValue(eventInfo.Id, out subscriptionFilter)) {
                    // only get the value upstream if there is a subscription filter in place (ie: someone wants it)
                    if (subscriptionFilter.AllowData(newValue)) {
                        // The first accepted value since the last Fire creates the SignalInfo and
                        // copies the event's callback filter into it.
                        SignalInfo signal = null;
                        if (!this.eventData.TryGetValue(eventInfo.Id, out signal)) {
                            signal = new SignalInfo();
                            signal.CallbackFilter = eventInfo.CallbackFilter;
                            this.eventData[eventInfo.Id] = signal;
                        }
                        
                        // call the publish filter to handle the publishing (e.g - latest/earliest/queue/manipulate)
                        if (publishingFilter != null) { 
                            // The publish filter merges the new value with whatever is still
                            // pending, receiving null after a Fire cleared the entry; without a
                            // filter the newest value overwrites the pending one.
                            signal.Data = publishingFilter.Publishing(newValue, signal.Data);
                        }
                        else {
                            // no publish filter - just publish the data
                            signal.Data = newValue;
                        }
                    }
                }
            }
        }
        
        private void Fire() {
            // first take a copy of the event information
            Dictionary<TEventId, SignalInfo> firingData = null;
            lock (eventData) {
                // Copying and clearing under the lock, then signalling outside it, keeps slow
                // client calls from blocking OnPublish and Subscribe.
                firingData = new Dictionary<TEventId, SignalInfo>(eventData);
                eventData.Clear();
            }

            foreach ( KeyValuePair<TEventId, SignalInfo> singleEvent in firingData) {
                this.SignalEvent(singleEvent.Key, singleEvent.Value);
            }
        }

        protected void SignalEvent(TEventId id, SignalInfo eventData) {
            if (this.SubscribedClient != null) {
                try {
                    bool signalled = false;
                    if (eventData.CallbackFilter != null) {
                        // A callback filter that returns true has notified the client itself;
                        // false falls through to the default OnEvent.
                        signalled = eventData.CallbackFilter.NotifyClient(this.SubscribedClient, id, eventData.Data);
                    }
                    // use default notification if there is no callback filter
                    // or we didn't signal in the filter
                    if (!signalled) {
                        this.SubscribedClient.OnEvent(id, eventData.Data);
                    }
                }
                catch (System.ServiceModel.FaultException) {
                    // ignore Service Faults - content issue - try again 
                }
                catch (TimeoutException) {
                    // A failed signal is not re-queued because Fire already cleared it; transport
                    // failures stop the session, and a later Subscribe restarts it from the
                    // current callback channel.
                    this.Stop();
                    // Timeout - client not available
                }
                catch (ObjectDisposedException) {
                    this.Stop();
                    // connection closed
                }
                catch (CommunicationException) {
                    this.Stop();
                    // invalid connection
                }
            }
        }

        /// <summary>
        /// Data pending for one event id since the last fire, plus the callback filter taken from
        /// its definition.
        /// </summary>
        protected class SignalInfo {
            private AcwEventData data = null;
            public AcwEventData Data {
                get {
                    return this.data;
                }
                set {
                    this.data = value;
                }
            }

            private ICallbackFilter<TEventId> callbackFilter = null;
            public ICallbackFilter<TEventId> CallbackFilter {
                get {
                    return this.callbackFilter;
                }
                set {
                    this.callbackFilter = value;
                }
            }

        }
        private Dictionary<TEventId, SignalInfo> eventData = new Dictionary<TEventId, SignalInfo>();

        private int eventFrequency = 10;
        /// <summary>
        /// Pulses skipped between fires; it is read only when a fire resets the counter, so a
        /// change applies after the next fire.
        /// </summary>
        public int EventFrequency {
            get {
                return this.eventFrequency;
            }
            set {
                this.eventFrequency = value;
            }
        }

        // Definition of all the events this service processes
        private Dictionary<TEventId, AcwEventDefinition<TEventId>> registeredEvents = new Dictionary<TEventId, AcwEventDefinition<TEventId>>();
        /// <summary>
        /// Builds a new list on each call, so callers can change it without touching the
        /// registrations.
        /// </summary>
        public List<AcwEventDefinition<TEventId>> AvailableEvents {
            get {
                return new List<AcwEventDefinition<TEventId>>(this.RegisteredEvents.Values);
            }
        }

        public void Subscribe(TEventId eventId, TFilter filter) {
            try {
                // check to see if this event actually exists ?
                if (!this.EventExists(eventId)) {
                    throw new AcwEventNotFoundException(eventId.ToString(), "Unable to subscribe to the requested event. An event with this id was not found.");
                }

                // start the subscription
                if (!this.started) {
                    // The first subscription attaches the static handlers; later ones only refresh
                    // the callback channel below.
                    this.Start(OperationContext.Current.GetCallbackChannel<TNotificationContract>());
                }

                // A new subscription could come in with a new session
                // if so - update the channel
                this.SubscribedClient = OperationContext.Current.GetCallbackChannel<TNotificationContract>();

                // initialise filters etc
                lock (this.eventData) {
                    // A second subscription to the same id replaces its filter.
                    this.eventFilters[eventId] = filter;
                }
            }
            catch (AcwEventNotFoundException ex) {
                // Not-found errors reach the client as a typed fault; any other exception is only
                // written to the console and the call returns normally.
                throw new FaultException<TitanException>(new TitanException(ex.Message), ex.Message);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        public void UnSubscribe(TEventId eventId) {
            try {
                // check to see if this event actually exists ?
                if (!this.EventExists(eventId)) {
                    throw new AcwEventNotFoundException(eventId.ToString(), "Unable to un-subscribe to the requested event. An event with this id was not found.");
                }

                // un-subscribe
                lock (this.eventData) {
                    // Removing an id with no filter does nothing; signals already pending are
                    // still sent, and the session stays started even when no filters remain.
                    this.eventFilters.Remove(eventId);
                }

            }
            catch (AcwEventNotFoundException ex) {
                throw new FaultException<TitanException>(new TitanException(ex.Message), ex.Message);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        public void UnSubscribeAll() {
            lock (this.eventData) {
                this.eventFilters.Clear();
            }
        }

        public void RegisterEvent(AcwEventDefinition<TEventId> newEvent) {
            // Dictionary.Add throws on a duplicate id; registrations belong to this instance only,
            // so each session needs its events registered before Publish or Subscribe.
            this.RegisteredEvents.Add(newEvent.Id, newEvent);
        }

        public bool EventExists(TEventId eventId) {
            return this.RegisteredEvents.ContainsKey(eventId);
        }

        public Dictionary<TEventId, AcwEventDefinition<TEventId>> RegisteredEvents {
            get {
                return this.registeredEvents;
            }
        }

        private delegate void PublishHandler(AcwEventDefinition<TEventId> eventId, AcwEventData newValue);
        /// <summary>
        /// Static events are shared by all instances of one closed generic type, which is what
        /// links the sessions together.
        /// </summary>
        private static event EventHandler NewPulse;
        private static event PublishHandler NewPublish;
        
    }
}
