using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Weltezo.Acw.Citp
{
    /// <summary>
    /// Publisher for event type CITP service. Runs as service host in process room.
    /// </summary>
    public abstract class AcwPublisher<TCallbackContract>
    {
        /// <summary>
        /// Guarded by locking the dictionary itself. It holds each callback channel at most once,
        /// keyed by the channel's session: under Mono GetCallbackChannel returns a new object at
        /// each call, so the object cannot tell one channel from another.
        /// </summary>
        private readonly Dictionary<string, TCallbackContract> subscriptions = new Dictionary<string, TCallbackContract>();
        private ServiceHost service;
        protected delegate void PublishEvent(TCallbackContract subscriber);

        /// <summary>
        /// The host is built from the runtime type, so the concrete subclass is the service
        /// implementation.
        /// </summary>
        public void Start(Uri[] urls)
        {
            this.service = new ServiceHost(this.GetType(), urls);
            this.service.Open();
        }

        /// <summary>
        /// Can be called before Start, because a null host is not closed. All subscribers are
        /// forgotten afterwards.
        /// </summary>
        public void Stop()
        {
            if (this.service != null)
            {
                this.service.Close();
            }

            lock (subscriptions)
            {
                this.subscriptions.Clear();
            }
        }

        public void Subscribe()
        {
            // Only valid inside a WCF operation call, because OperationContext.Current is null
            // anywhere else.
            TCallbackContract callback = OperationContext.Current.GetCallbackChannel<TCallbackContract>();
            this.AddSubscriber(callback);
        }

        public void AddSubscriber(TCallbackContract remoteClient)
        {
            lock (subscriptions)
            {
                // A repeated Subscribe from the same callback channel takes the place of its entry,
                // so it gets each event once.
                this.subscriptions[((IContextChannel)remoteClient).SessionId] = remoteClient;
            }
        }

        public void UnSubscribe()
        {
            TCallbackContract callback = OperationContext.Current.GetCallbackChannel<TCallbackContract>();
            this.RemoveSubscriber(callback);
        }

        public void RemoveSubscriber(TCallbackContract remoteClient)
        {
            lock (subscriptions)
            {
                this.subscriptions.Remove(((IContextChannel)remoteClient).SessionId);
            }
        }

        /// <summary>
        /// Callbacks run on a snapshot outside the lock. A slow subscriber then cannot block
        /// Subscribe or UnSubscribe, and removals during delivery cannot break the loop.
        /// </summary>
        protected void Publish(PublishEvent targetEvent)
        {
            List<KeyValuePair<string, TCallbackContract>> copy;

            // Take a snapshot.
            lock (subscriptions)
            {
                copy = new List<KeyValuePair<string, TCallbackContract>>(subscriptions);
            }

            foreach (KeyValuePair<string, TCallbackContract> subscriber in copy)
            {
                try
                {
                    targetEvent.Invoke(subscriber.Value);
                }
                catch (System.TimeoutException)
                {
                    // Just loose it, we'll try again later if the subscriber is still around.
                }
                catch (ObjectDisposedException)
                {
                    // Genrally because the pipe client has gone away
                    lock (subscriptions)
                    {
                        this.subscriptions.Remove(subscriber.Key);
                    }
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    // The channel is unusable after a communication failure, so the subscriber is
                    // dropped. A timeout above keeps it.
                    lock (subscriptions)
                    {
                        this.subscriptions.Remove(subscriber.Key);
                    }
                }
            }
        }
    }
}
