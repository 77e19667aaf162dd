/*
 * Wraps a service client in an adaptor hierarchy. The base class tracks disposal and calls
 * Disconnect from Dispose. The generic layer exposes the client and its callback events. The ACW
 * adaptor casts one stored object to both views and disposes that object when it implements
 * IDisposable.
 */
using System;
using System.ServiceModel;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Session
{
    public abstract class TitanClientAdaptorBase : IDisposable
    {
        public bool IsDisposed { get; protected set; }

        public abstract void Disconnect();

        public virtual void Dispose()
        {
            IsDisposed = true;
            Disconnect();
        }
    }

    public abstract class TitanClientAdaptor<TContract, TCallbackEvents> : TitanClientAdaptorBase
        where TCallbackEvents : class
    {
        public abstract TContract Client { get; }
        public abstract TCallbackEvents CallbackEvents { get; }
    }

    public partial class TitanAcwClientAdaptor<TContract, TCallbackEvents> : TitanClientAdaptor<TContract, TCallbackEvents>
        where TContract : class
        where TCallbackEvents : class
    {
        public object ClientObject { get; set; }
        /// <summary>
        /// Client and CallbackEvents both cast the same ClientObject, so it must implement both
        /// TContract and TCallbackEvents or the cast throws InvalidCastException.
        /// </summary>
        public override TContract Client => (TContract)ClientObject;

        public override TCallbackEvents CallbackEvents => (TCallbackEvents)ClientObject;

        public override void Disconnect()
        {
        }

        /// <summary>
        /// This override does not call Disconnect; it marks the adaptor disposed and disposes
        /// ClientObject only when it implements IDisposable.
        /// </summary>
        public override void Dispose()
        {
            IsDisposed = true;
            if (ClientObject is IDisposable)
            {
                ((IDisposable)ClientObject).Dispose();
            }
        }
    }
}
