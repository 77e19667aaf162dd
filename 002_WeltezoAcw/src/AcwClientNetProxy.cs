/*
 * Base for proxies whose connection is supplied by a subclass and whose service calls go through
 * one guarded path. Connect and Disconnect hold threadLock, record Started, then hand off to the
 * subclass's ConnectChannel or DisconnectChannel. Call checks Connected, runs the delegate, and
 * passes WCF fault, timeout and communication failures to HandleException. HandleException reports
 * them through UnhandledException when there is a subscriber and rethrows them when there is none.
 */
using System;
using System.ServiceModel;

namespace Weltezo.Acw
{
    public abstract class AcwClientNetProxy
    {
        #region Object interface

        /// <summary>
        /// Held by Connect and Disconnect; it is protected so derived code can take the same lock.
        /// </summary>
        protected object threadLock = new object();

        public abstract Boolean Connected
        {
            get;
        }

        public abstract CommunicationState ChannelState
        {
            get;
        }

        #endregion

        #region Events

        public event UnhandledExceptionEventHandler UnhandledException;
        public event EventHandler ChannelConnected;
        public event EventHandler ChannelDisconnected;

        #endregion

        #region Event handlers

        protected virtual void RaiseOpen()
        {
            ChannelConnected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseClose()
        {
            ChannelDisconnected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseUnhandledException(Exception ex)
        {
            UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
        }

        #endregion

        #region Members

        #region Properties

        private Boolean started;
        public Boolean Started
        {
            get { return started;}
            protected set { started = value; }
        }

        #endregion

        #region Methods

        public void Connect()
        {
            lock (threadLock)
            {
                // Set before the channel work, so Started stays true even if ConnectChannel
                // throws.
                Started = true;
                ConnectChannel();
            }
        }

        protected abstract void ConnectChannel();

        public void Disconnect()
        {
            lock (threadLock)
            {
                Started = false;
                // Subscribers are told of the disconnect while the old channel still exists.
                RaiseClose();
                DisconnectChannel();
            }
        }

        protected abstract void DisconnectChannel();

        #endregion

        #region Call Methods

        /// <summary>
        /// Returns null when an UnhandledException subscriber absorbs a failure, so callers cannot
        /// tell that case from a null result. TReturn is limited to reference types so that null
        /// can serve as this fallback.
        /// </summary>
        public TReturn Call<TReturn>(Func<TReturn> proxyCall) where TReturn : class
        {
            if (!Connected)
            {
                throw new InvalidOperationException("No connection to server is available. Please check connection state first.");
            }
            TReturn retValue = null;

            try
            {
                retValue = proxyCall.Invoke();
            }
            catch (FaultException ex)
            {
                HandleException(ex);
            }
            catch (TimeoutException ex)
            {
                HandleException(ex);
            }
            catch (CommunicationException ex)
            {
                // FaultException derives from CommunicationException and is caught by the earlier
                // clause; this clause takes the remaining channel errors.
                HandleException(ex);
            }
            return retValue;
        }

        public void Call(Action proxyCall)
        {
            if (!Connected)
            {
                throw new InvalidOperationException("No connection to server is available. Please check connection state first.");
            }

            try
            {
                proxyCall.Invoke();
            }
            catch (FaultException ex)
            {
                HandleException(ex);
            }
            catch (TimeoutException ex)
            {
                HandleException(ex);
            }
            catch (CommunicationException ex)
            {
                HandleException(ex);
            }
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// Invokes the event directly rather than through RaiseUnhandledException, so overrides of
        /// that method are bypassed here.
        /// </summary>
        protected void HandleException(Exception ex)
        {
            if (UnhandledException != null)
            {
                UnhandledException.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
            }
            else
            {
                throw ex;
            }
        }

        #endregion
    }
}
