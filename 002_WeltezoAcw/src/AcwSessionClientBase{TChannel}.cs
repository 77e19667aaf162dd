namespace Weltezo.Acw
{
    #pragma warning disable 67
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Base class that can be used to proxy a dual channel WCF service on the client. This is a very good option in most instances if you require a connection to
    /// a known URL. If no URL, or a variable URL, will have to build on this to create the connect conditions causeCheck the <see cref="T:DecksPortalModules.ApplicationServicesManager"/> for an example of that.
    /// </summary>
    /// <typeparam name="TChannel">The intarface contracts type. This can be both the forward and backward contract as it uses the ClientDuplex mechanic.</typeparam>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class AcwSessionClientBase<TChannel> : AcwSessionClientBase
    {

        /// <summary>
        /// Throws if never started or if auto-reconnect is off. A faulted or closed channel gets
        /// one quick reconnect with a 10 ms timeout.
        /// </summary>
        protected TChannel Channel
        {
            get
            {
                bool reopenSucceeded = true;
                TChannel client;
                lock (operationLock)
                {
                    lock (stateLock)
                    {
                        if (!Started)
                        {
                            throw new InvalidOperationException("The proxy channel is not yet connected. Please connect the proxy before requesting the channel or calling any proxy functions.");
                        }

                        if (!shouldAttemptAutoReconnect)
                        {
                            throw new CommunicationObjectFaultedException("Attempt to call on a faulted channel");
                        }
                        if (ChannelState == CommunicationState.Faulted || ChannelState == CommunicationState.Closing || ChannelState == CommunicationState.Closed)
                        {
                            reopenSucceeded = ConnectChannel(TimeSpan.FromMilliseconds(10));
                            if (!reopenSucceeded)
                            {
                                // After one failed reopen, every later access throws until
                                // ConnectChannel succeeds again.
                                shouldAttemptAutoReconnect = false;
                            }
                        }

                        // This can return a channel that is not open when the reopen failed.
                        client = (TChannel)CurrentChannel;
                    }
                }

                // Raised outside both locks so handlers can call back into the client without
                // deadlocking.
                if (!reopenSucceeded)
                {
                    RaiseChannelReconnectFailed();
                }
                return client;
            }
        }

        /// <summary>
        /// Creates a base channel from the passed in binding or endpoint. Wire calls to the event that are fired on creation
        /// </summary>
        /// <param name="binding">The binding to connect to</param>
        /// <param name="address">The address to bind to</param>
        protected override ChannelFactory CreateChannelFactory(Binding binding, EndpointAddress address)
        {
            return new ChannelFactory<TChannel>(binding, address);
        }

        /// <summary>
        /// Create our new channel to the server
        /// </summary>
        protected override IChannel CreateChannel()
        {
            // The cast holds because both CreateChannelFactory overrides build a
            // ChannelFactory<TChannel> or a subclass of it.
            return (IChannel)((ChannelFactory<TChannel>)Factory).CreateChannel();
        }
    }
#pragma warning restore 67
}
