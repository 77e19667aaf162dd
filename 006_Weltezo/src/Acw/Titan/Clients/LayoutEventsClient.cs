/*
 * Follows the same pattern as the key-frame events client, but for layout events. Subscription
 * management goes out over the duplex channel. Layout-change batches come back through
 * OnLayoutChanged, which wraps them in LayoutChangedEventArgs and raises LayoutChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Layout.Events;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// OnLayoutChanged fills LayoutStates before LayoutChanged is raised, so a handler sees null
    /// only if the service sent null.
    /// </summary>
    public class LayoutChangedEventArgs : EventArgs
    {
        private AcwEventDataCollection<LayoutChangedData> layoutStates;

        public virtual AcwEventDataCollection<LayoutChangedData> LayoutStates
        {
            get
            {
                return layoutStates;
            }
            set
            {
                layoutStates = value;
            }
        }
    }
    [DebuggerStepThrough()]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class LayoutEventsClient : AcwSessionDuplexClientBase<ILayoutEvents>, ILayoutEvents, IAcwEvents<LayoutEvents, IAcwEventFilter>, INotifyLayoutEventsEvents, INotifyLayoutEvents, IAcwEventNotify<LayoutEvents>
    {
        public LayoutEventsClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public LayoutEventsClient()
            : base()
        {
        }

        #region IAcwEvents<LayoutEvents,IAcwEventFilter> Members

        /// <summary>
        /// Every access goes to the service, so setting the value and then reading it back costs
        /// two round trips.
        /// </summary>
        public virtual int EventFrequency
        {
            get
            {
                return base.Channel.EventFrequency;
            }
            set
            {
                base.Channel.EventFrequency = value;
            }
        }

        public virtual System.Collections.Generic.List<AcwEventDefinition<LayoutEvents>> AvailableEvents
        {
            get
            {
                return base.Channel.AvailableEvents;
            }
        }

        /// <summary>
        /// The filter and masterClient are forwarded untouched. This client keeps no local record
        /// of subscriptions, so callers must track the event ids they pass to UnSubscribe
        /// themselves.
        /// </summary>
        public virtual void Subscribe(LayoutEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient)
        {
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(LayoutEvents eventId, string clientId)
        {
            base.Channel.UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            base.Channel.UnSubscribeAll(clientId);
        }

        #endregion

        #region IAcwEventNotify<LayoutEvents> Members

        public event EventHandler<LayoutChangedEventArgs> LayoutChanged;

        #endregion

        #region INotifyLayoutEvents Members

        /// <summary>
        /// Handlers run synchronously on the callback thread. One that throws stops later
        /// subscribers for this batch, and its exception goes to RaiseUnhandledException.
        /// </summary>
        void INotifyLayoutEvents.OnLayoutChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Layout.Events.LayoutChangedData> layoutStates)
        {
            try
            {
                if (LayoutChanged != null)
                {
                    LayoutChangedEventArgs args = new LayoutChangedEventArgs();
                    args.LayoutStates = layoutStates;
                    this.LayoutChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        public virtual void OnEvent(LayoutEvents id, AcwEventData eventData)
        {
        }

        #endregion
    }
}
