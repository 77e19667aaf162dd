/*
 * Connects to a duplex key-frame shape event service. Subscription calls go out through
 * base.Channel, and the service's OnKeyFrameShapeStateChanged callback comes back in, is wrapped
 * in KeyFrameShapeStateChangedEventArgs and is raised as the KeyFrameShapeStateChanged event.
 * Handler exceptions are caught and passed to RaiseUnhandledException, so they do not return into
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Shapes;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Wraps the collection received by the callback. OnKeyFrameShapeStateChanged sets KeyFrameInfo
    /// before raising the event, so handlers see it populated unless the service sent null.
    /// </summary>
    public class KeyFrameShapeStateChangedEventArgs : EventArgs
    {
        private AcwEventDataCollection<KeyFrameShapeChangedData> keyFrameInfo;

        public virtual AcwEventDataCollection<KeyFrameShapeChangedData> KeyFrameInfo
        {
            get
            {
                return keyFrameInfo;
            }
            set
            {
                keyFrameInfo = value;
            }
        }
    }
    [DebuggerStepThrough()]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class KeyFrameShapesEventsClient : AcwSessionDuplexClientBase<IKeyFrameShapesEvents>, IKeyFrameShapesEvents, IAcwEvents<KeyFrameShapeEvents, IAcwEventFilter>, INotifyKeyFrameShapesEventsEvents, INotifyKeyFrameShapesEvents, IAcwEventNotify<KeyFrameShapeEvents>
    {
        public KeyFrameShapesEventsClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public KeyFrameShapesEventsClient()
            : base()
        {
        }

        /// <summary>
        /// Each get or set is a remote call, so the frequency is never held locally, and reading it
        /// back reflects the service's current value.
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

        public virtual System.Collections.Generic.List<AcwEventDefinition<KeyFrameShapeEvents>> AvailableEvents
        {
            get
            {
                return base.Channel.AvailableEvents;
            }
        }

        /// <summary>
        /// Subscribe, UnSubscribe and UnSubscribeAll take the client id as a plain string rather
        /// than the AcwClientId that HandlesClient uses, and forward it unchanged.
        /// </summary>
        public virtual void Subscribe(KeyFrameShapeEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient)
        {
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(KeyFrameShapeEvents eventId, string clientId)
        {
            base.Channel.UnSubscribe(eventId, clientId);
        }

        public virtual void UnSubscribeAll(string clientId)
        {
            base.Channel.UnSubscribeAll(clientId);
        }

        #region IAcwEventNotify<KeyFrameShapeEvents> Members

        public event EventHandler<KeyFrameShapeStateChangedEventArgs> KeyFrameShapeStateChanged;

        #endregion

        #region INotifyKeyFrameShapesEvents Members

        /// <summary>
        /// Runs subscribers synchronously on the callback thread. Because callbacks may run
        /// concurrently, two batches can be handled at the same time, in either order.
        /// </summary>
        void INotifyKeyFrameShapesEvents.OnKeyFrameShapeStateChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.KeyFrameShapeChangedData> keyFrameInfo)
        {
            try
            {
                if (KeyFrameShapeStateChanged != null)
                {
                    KeyFrameShapeStateChangedEventArgs args = new KeyFrameShapeStateChangedEventArgs();
                    args.KeyFrameInfo = keyFrameInfo;
                    this.KeyFrameShapeStateChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        public virtual void OnEvent(KeyFrameShapeEvents id, AcwEventData eventData)
        {
        }

        #endregion
    }
}
