/*
 * Root of the client adaptors, pairing disconnection with disposal.
 */
namespace Weltezo.Titan.Controllers.Session
{
    using System;
    using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    public abstract class TitanClientAdaptorBase : IDisposable
    {
        public abstract void Disconnect();

        #region IDisposable Members

        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// Marks the adaptor disposed before calling Disconnect, so IsDisposed is already true
        /// while an override runs.
        /// </summary>
        public virtual void Dispose()
        {
            this.IsDisposed = true;
            Disconnect();
        }

        #endregion
    }
}
