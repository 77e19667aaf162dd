namespace Weltezo.Acw
{
    #pragma warning disable 67
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Base class that can be used to proxy a dual channel WCF service on the client. This is a very good option in most instances if you require a connection to
    /// a known URL. If no URL, or a variable URL, will have to build on this to create the connect conditions causeCheck the <see cref="T:DecksPortalModules.ApplicationServicesManager"/> for an example of that.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public abstract class AcwSessionClientBase : IDisposable
    {
        private ChannelFactory _channelFactory;
        private EndpointAddress endpoint;
        private Binding channelBinding;
        private IChannel _channel;
        protected bool shouldAttemptAutoReconnect;
        /// <summary>
        /// Creates a base channel from the passed in binding or endpoint. Wire calls to the event that are fired on creation
        /// </summary>
        /// <param name="binding">The binding to connect to</param>
        /// <param name="address">The address to bind to</param>
        protected abstract ChannelFactory CreateChannelFactory(Binding binding, EndpointAddress address);

        /// <summary>
        /// Should create a channel and return it to be wired in base class
        /// </summary>
        protected abstract IChannel CreateChannel();

        public bool Started { get; protected set; }

        /// <summary>
        /// Created lazily on first use, from the binding and endpoint current at that moment.
        /// Neither can change once Started is set.
        /// </summary>
        protected ChannelFactory Factory
        {
            get
            {
                if (_channelFactory == null)
                {
                    _channelFactory = CreateChannelFactory(ChannelBinding, Endpoint);
                    ConfigureFactory(_channelFactory);
                }
                return _channelFactory;
            }
        }

        /// <summary>
        /// Used to augment the <see cref="ChannelFactory"/> after its creation but before its use. Any clients requiring configuration of the factory should overload this method.
        /// </summary>
        /// <param name="factory">The ChannelFactory for the session</param>
        protected virtual void ConfigureFactory(ChannelFactory factory)
        {
            KnownTypesSerializerBehavior.AddTo(factory.Endpoint);
            // Lets object graphs of any size deserialize on every operation that uses the data
            // contract serializer.
            foreach (OperationDescription opDesc in factory.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior serializerBehavior = null;
                if (opDesc.Behaviors.Contains(typeof(DataContractSerializerOperationBehavior)))
                {
                    serializerBehavior = opDesc.Behaviors[typeof(DataContractSerializerOperationBehavior)] as DataContractSerializerOperationBehavior;
                    if (serializerBehavior != null)
                    {
                        serializerBehavior.MaxItemsInObjectGraph = int.MaxValue;
                    }
                }
            }
        }

        /// <summary>
        /// The endpoint the ChannelFactory will bind on, Only the listening server needs define a host, use the service Uri to connect with just an address
        /// Endpoints are more flexible with options like leased channels so we use them here.
        /// </summary>
        public EndpointAddress Endpoint
        {
            get { return endpoint; }
            set
            {
                if (Started)
                {
                    throw new InvalidOperationException("Can't change the endpoint after the client has started");
                }

                // Setting the same endpoint again does nothing.
                if (endpoint != value)
                {
                    endpoint = value;
                }
            }
        }

        /// <summary>
        /// The binding to be used for our channel.
        /// </summary>
        public Binding ChannelBinding
        {
            get { return channelBinding; }
            set
            {
                if (Started)
                {
                    throw new InvalidOperationException("Can't change the binding after the client has started");
                }

                if (channelBinding != value)
                {
                    channelBinding = value;
                    // The pattern match is null-safe, so a null binding skips the tweak.
                    if (channelBinding is NetTcpBinding netTcpBindingObj && netTcpBindingObj.ReliableSession != null) // null under Mono
                    {
                        // We're forced to leave a "stale" connection open because the InternetDuplextBinding doesn't allow us to dispose of it.
                        // we need to set the inactivity timeout to be something small to prevent the service client from clogging up with
                        // connections that just need to timeout on their own.
                        netTcpBindingObj.ReliableSession.InactivityTimeout = new TimeSpan(0, 0, 10);
                    }

					// Derives the default connect timeout from the binding, slightly longer than
					// the binding's own open timeout; for example 1 minute becomes 1 minute 10 ms.
					if(channelBinding != null)
	                    OpenTimeout = channelBinding.OpenTimeout + TimeSpan.FromMilliseconds(10);
                }
            }
        }

        protected TimeSpan OpenTimeout { get; set; }


        public AcwSessionClientBase()
        {
            // Used until a binding is assigned.
            OpenTimeout = TimeSpan.FromMinutes(1);
        }
        /// <summary>
        /// stateLock guards the channel reference; operationLock serialises connect and disconnect.
        /// Where both are taken, operationLock is always taken first.
        /// </summary>
        protected object stateLock = new object();
        protected object operationLock = new object();


        /// <summary>
        /// Used to tell us if we have an opened working channel.
        /// </summary>
        public bool Connected
        {
            get
            {
                // Started must be true. A channel that exists but is not Opened counts as not
                // connected.
                lock (stateLock)
                {
                    if (Started && CurrentChannel != null)
                    {
                        return CurrentChannel.State == CommunicationState.Opened;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Give us the current channel state.
        /// </summary>
        public CommunicationState ChannelState
        {
            get
            {
                lock (stateLock)
                {
                    if (CurrentChannel != null)
                    {
                        return CurrentChannel.State;
                    }

                    // No channel is reported as Faulted, so callers treat it as needing a
                    // reconnect.
                    return CommunicationState.Faulted;
                }
            }
        }

        /// <summary>
        /// The current channel we are using.
        /// </summary>
        protected IChannel CurrentChannel
        {
            get
            {
                lock (stateLock)
                {
                    return _channel;
                }
            }
            // Replacing the channel always closes or aborts the old one. Handlers are unwired
            // first so this deliberate close does not re-enter HandleChannelClose.
            set
            {
                lock (stateLock)
                {
                    if (_channel != value)
                    {
                        if (_channel != null)
                        {
                            // Unwire our current channel events
                            _channel.Faulted -= HandleChannelClose;
                            _channel.Closing -= HandleChannelClose;
                            try
                            {
                                // Only an open channel gets a graceful close and the
                                // ChannelWillClose notice; any other state, or a failed close,
                                // aborts it.
                                if (_channel.State == CommunicationState.Opened)
                                {
                                    RaisePreClose();
                                    _channel.Close();
                                }
                                else
                                {
                                    _channel.Abort();
                                }
                            }
                            catch (Exception)
                            {
                                _channel.Abort();
                            }
                            finally
                            {
                                _channel = null;
                            }
                        }

                        // Wire our new channel events
                        _channel = value;
                        if (_channel != null)
                        {
                            _channel.Faulted += HandleChannelClose;
                            _channel.Closing += HandleChannelClose;
                        }
                    }
                }
            }
        }

        public bool ConnectChannel()
        {
            return ConnectChannel(OpenTimeout);
        }
        /// <summary>
        /// Returns true without reconnecting when already connected. Open failures are swallowed;
        /// the result comes only from the final Connected state.
        /// </summary>
        public bool ConnectChannel(TimeSpan openTimeoutOverrride)
        {
            lock (operationLock)
            {
                if (Connected)
                {
                    return true;
                }
                // Set before the channel exists, so Endpoint and ChannelBinding are locked even if
                // this first attempt fails.
                Started = true;
                CurrentChannel = CreateChannel();
                try
                {
                    CurrentChannel.Open(openTimeoutOverrride);
                }
                catch (Exception)
                {
                }

                bool result = false;
                result = Connected;
                // Auto-reconnect is allowed only after a successful connect; a failed attempt
                // turns it off.
                shouldAttemptAutoReconnect = result;
                if (result)
                {
                    RaiseOpen();
                }

                return result;
            }
        }

        public void DisconnectChannel()
        {
            lock (operationLock)
            {
                CurrentChannel = null;
                shouldAttemptAutoReconnect = false;
            }
        }

        /// <summary>
        /// Aborts without the graceful close or the ChannelWillClose notice that DisconnectChannel
        /// goes through.
        /// </summary>
        internal void AbortChannel()
        {
            lock (operationLock)
            {
                shouldAttemptAutoReconnect = false;
                lock (stateLock)
                {
                    if (_channel != null)
                    {
                        _channel.Abort();
                    }

                    CurrentChannel = null;
                }
            }
        }

        public event UnhandledExceptionEventHandler UnhandledException;
        public event EventHandler ChannelConnected;
        protected event EventHandler ChannelDisconnected;
        public event EventHandler ChannelReconnectFailed;
        public event EventHandler ChannelWillClose;

        /// <summary>
        /// Runs on Faulted or Closing and drops the channel so the next Channel access reconnects.
        /// Exceptions go to UnhandledException because this runs on a WCF thread.
        /// </summary>
        private void HandleChannelClose(object sender, EventArgs e)
        {
            try
            {
                CurrentChannel = null;
                RaiseClose();
            }
            catch (Exception ex)
            {
                RaiseUnhandledException(ex);
            }
        }

        protected virtual void RaiseOpen()
        {
            if (ChannelConnected != null)
            {
                ChannelConnected(this, EventArgs.Empty);
            }
        }

        protected virtual void RaiseClose()
        {
            if (ChannelDisconnected != null)
            {
                ChannelDisconnected(this, EventArgs.Empty);
            }
        }

        protected virtual void RaiseUnhandledException(Exception ex)
        {
            if (UnhandledException != null)
            {
                UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        protected virtual void RaiseChannelReconnectFailed()
        {
            if (ChannelReconnectFailed != null)
            {
                ChannelReconnectFailed(this, EventArgs.Empty);
            }
        }



        public event EventHandler Disposing;


        /// <summary>
        /// Disconnects before raising Disposing, so handlers see a closed client.
        /// </summary>
        public void Dispose()
        {
            DisconnectChannel();
            Disposing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaisePreClose()
        {
            if (ChannelWillClose != null)
            {
                ChannelWillClose(this, EventArgs.Empty);
            }
        }
    }
#pragma warning restore 67
}
