/*
 * Subscribes to physical-information events on a duplex service channel and turns the service's
 * callbacks into three C# events. Subscription calls and EventFrequency go through a cast of the
 * channel to IAcwEvents. Attaching a handler to an event does not subscribe anything on the
 * service, so callers must call Subscribe separately. When a typed callback arrives, it wraps the
 * incoming collection in a fresh EventArgs object and raises the matching event. Any exception
 * thrown by a handler is passed to RaiseUnhandledException instead of escaping the callback.
 * Callbacks can run concurrently on non-UI threads.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.PhysicalInformation.Events;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// One new instance is created per callback, and the settable property is filled with the
    /// collection received from the service before the event is raised.
    /// </summary>
    public class PhysicalCreatedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PhysicalChangedData> physicalStates;
        public virtual AcwEventDataCollection<PhysicalChangedData> PhysicalStates
        {
            get
            {
                return physicalStates;
            }
            set
            {
                physicalStates = value;
            }
        }


    }

    public class PhysicalDeletedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PhysicalChangedData> physicalStates;
        public virtual AcwEventDataCollection<PhysicalChangedData> PhysicalStates
        {
            get
            {
                return physicalStates;
            }
            set
            {
                physicalStates = value;
            }
        }


    }

    public class PhysicalUpdatedEventArgs : EventArgs
    { 
        private AcwEventDataCollection<PhysicalChangedData> physicalStates;
        public virtual AcwEventDataCollection<PhysicalChangedData> PhysicalStates
        {
            get
            {
                return physicalStates;
            }
            set
            {
                physicalStates = value;
            }
        }
    }

    /// <summary>
    /// ConcurrencyMode.Multiple with UseSynchronizationContext false means the callbacks below can
    /// run at the same time on different threads. Handlers that touch UI or shared state must
    /// synchronize themselves.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PhysicalInformationEventsClient : AcwSessionDuplexClientBase<IPhysicalInformationEvents>, IPhysicalInformationEvents, INotifyPhysicalInformationEventsEvents, INotifyPhysicalInformationEvents
    {
        /// <summary>
        /// Only stores the binding and endpoint on the base class. No subscription or channel call
        /// is made here.
        /// </summary>
        public PhysicalInformationEventsClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }

        public PhysicalInformationEventsClient()
        { }

        #region IPhysicalInformationEvents Members

        /// <summary>
        /// Both the getter and the setter are channel calls through the IAcwEvents cast, and
        /// nothing is stored locally.
        /// </summary>
        public virtual int EventFrequency
        {
            get
            {
                return ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).EventFrequency;
            }
            set
            {
                ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<AcwEventDefinition<PhysicalInformationEvents>> AvailableEvents { get { return ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).AvailableEvents; } }
        
        /// <summary>
        /// Registers the subscription with the service through the channel. This is separate from
        /// the C# events below, whose handlers receive nothing until a subscription exists on the
        /// service side.
        /// </summary>
        public virtual void Subscribe(PhysicalInformationEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient) { ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).Subscribe(eventId, filter, clientId, masterClient); }
        
        public virtual void UnSubscribe(PhysicalInformationEvents eventId, string clientId) { ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).UnSubscribe(eventId, clientId); }
        
        /// <summary>
        /// Removes every subscription held under clientId in one call.
        /// </summary>
        public virtual void UnSubscribeAll(string clientId) { ((IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>)base.Channel).UnSubscribeAll(clientId); }
        
        /// <summary>
        /// Raised from the service callbacks, possibly on a worker thread. A handler that throws
        /// does not stop other code, because the callback catches the exception.
        /// </summary>
        public event EventHandler<PhysicalCreatedEventArgs> PhysicalCreated;
        public event EventHandler<PhysicalDeletedEventArgs> PhysicalDeleted;
        public event EventHandler<PhysicalUpdatedEventArgs> PhysicalUpdated;
        
        #endregion // IPhysicalInformationEvents Members

        #region INotifyPhysicalInformationEventsEvents Members
        
        /// <summary>
        /// When no handler is attached, the callback returns without creating an EventArgs object.
        /// </summary>
        void INotifyPhysicalInformationEvents.OnPhysicalCreated(AcwEventDataCollection<PhysicalChangedData> physicalStates)
        {
            try
            {
                if (PhysicalCreated != null)
                {
                    PhysicalCreatedEventArgs args = new PhysicalCreatedEventArgs();
                    args.PhysicalStates = physicalStates;

                    PhysicalCreated(this, args);
                }
            }
            catch (Exception ex)
            {
                // Hands the handler's exception to the base-class RaiseUnhandledException, so it
                // does not propagate out of the callback method.
                RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Follows the same pattern as OnPhysicalCreated: check for handlers, wrap the collection,
        /// raise, and route exceptions to RaiseUnhandledException.
        /// </summary>
        void INotifyPhysicalInformationEvents.OnPhysicalDeleted(AcwEventDataCollection<PhysicalChangedData> physicalStates)
        {
            try
            {
                if (PhysicalDeleted != null)
                {
                    PhysicalDeletedEventArgs args = new PhysicalDeletedEventArgs();
                    args.PhysicalStates = physicalStates;

                    PhysicalDeleted(this, args);
                }
            }
            catch (Exception ex)
            {
                RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Follows the same pattern as the other two callbacks, but feeds the PhysicalUpdated
        /// event.
        /// </summary>
        void INotifyPhysicalInformationEvents.OnPhysicalUpdated(AcwEventDataCollection<PhysicalChangedData> physicalStates)
        {
            try
            {
                if (PhysicalUpdated != null)
                {
                    PhysicalUpdatedEventArgs args = new PhysicalUpdatedEventArgs();
                    args.PhysicalStates = physicalStates;

                    PhysicalUpdated(this, args);
                }
            }
            catch (Exception ex)
            {
                RaiseUnhandledException(ex);
            }
        }
        
        #endregion // INotifyPhysicalInformationEventsEvents Members

        #region IAcwEventNotify<PhysicalInformationEvents> Members

        /// <summary>
        /// Generic event notifications are accepted and discarded. In this class only the three
        /// typed callbacks raise events.
        /// </summary>
        public virtual void OnEvent(PhysicalInformationEvents id, 
                                    AcwEventData eventData) { }

        #endregion // IAcwEventNotify<PhysicalInformationEvents> Members

    }
}
