/*
 * Adapts one existing object to the typed client interface. That same object serves as both the
 * contract client and the callback events sink.
 */
namespace Weltezo.Titan.Controllers.Session
{
    using System;
    using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
	using Weltezo.Titan.Controllers.Network;

    public class TitanAcwClientAdaptor<TContract, TCallbackEvents> : TitanClientAdaptor<TContract, TCallbackEvents>
        where TContract : class
        where TCallbackEvents : class
    {
        public object ClientObject { get; set; }

        public override TContract Client
        {
            // The cast throws InvalidCastException if ClientObject does not implement TContract; a
            // null ClientObject yields null.
            get { return (TContract) this.ClientObject; }
        }

        public override TCallbackEvents CallbackEvents
        {
            get { return (TCallbackEvents)this.ClientObject; }
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// Base Dispose is not called, so Disconnect is not run here. Only ClientObject is
        /// disposed, and only when it implements IDisposable.
        /// </summary>
        public override void Dispose()
        {
            this.IsDisposed = true;
            if (this.ClientObject is IDisposable)
            {
                ((IDisposable)this.ClientObject).Dispose();
            }
        }
    }
}
