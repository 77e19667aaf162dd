/*
 * Keeps a WCF channel to one service contract open and replaces it when it faults or closes. Each
 * constructor builds a channel factory through an overridable method and raises every
 * data-contract serializer's MaxItemsInObjectGraph to Int32.MaxValue. When auto-connecting, it
 * then calls the inherited Connect and blocks up to 25 seconds for the open to finish.
 * ConnectChannel starts an asynchronous open whose callback, AfterOpen, either hooks the channel's
 * Faulted and Closing events and raises the open event, or tries again. HandleChannelClose tears
 * the channel down, raises the close event and reopens while the proxy is started, with all
 * channel state guarded by the inherited threadLock.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Weltezo.Acw
{
    /// <summary>
    /// Abstract proxy to allow the resetting of the connection.
    /// Attempts to keep the connection open and reset it if it closes.
    /// </summary>
    /// <typeparam name="TChannel">The service contract interface</typeparam>
    public abstract class AcwClientNetProxy<TChannel> : AcwClientNetProxy, IDisposable where TChannel : class
    {
        #region Functional work for the proxy that has nothing to do with events

        /// <summary>
        /// Shared with subclasses; one factory serves every channel created over the proxy's
        /// lifetime.
        /// </summary>
        protected ChannelFactory<TChannel> channelFactory                   = null;

        private IChannel channel                                            = null;
        /// <summary>
        /// The pending open of the current channel. AfterOpen compares against it to ignore
        /// callbacks from channels that have since been replaced.
        /// </summary>
        private IAsyncResult connectResult                                  = null;

        public AcwClientNetProxy( string endpointName )
            : this( endpointName, true )
        {
        }

        public AcwClientNetProxy( string endpointName, bool autoConnect )
        {
            // This is a virtual call from the constructor, so a subclass override runs before the
            // subclass's own constructor body.
            channelFactory = CreateChannelFactory( endpointName );

            // For File Transfer, we have issues with the DataContractSerializers MaxItemsInObjectGraph
            // being too low. So we're setting it to an insanely high level. This feels like something we
            // will regret in the future.
            foreach( System.ServiceModel.Description.OperationDescription operation in this.channelFactory.Endpoint.Contract.Operations )
            {
                //  Check for a DataContractSerializerOperationBehaviour before trying to set the MaxItemsInObjectGraph value
                if( operation.Behaviors[ typeof( System.ServiceModel.Description.DataContractSerializerOperationBehavior ) ]
                    is System.ServiceModel.Description.DataContractSerializerOperationBehavior dataContractBehavior )
                {
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            if( autoConnect )
            {
                Connect();
                // The wait result is ignored. If the open has not completed within 25 seconds the
                // constructor returns anyway, and AfterOpen handles the outcome later.
                WaitForConnect( 25000 );
            }
        }

        public AcwClientNetProxy( Binding binding, EndpointAddress address, bool autoconnect )
        {
            // Only affects bindings with reliable sessions enabled, where a session that sees no
            // traffic for 10 seconds is faulted and so reaches HandleChannelClose.
            if( binding is NetTcpBinding )
            {
                ( (NetTcpBinding)binding ).ReliableSession.InactivityTimeout = new TimeSpan( 0, 0, 10 );
            }

            channelFactory = CreateChannelFactory( binding, address );

            // For File Transfer, we have issues with the DataContractSerializers MaxItemsInObjectGraph
            // being too low. So we're setting it to an insanely high level. This feels like something we
            // will regret in the future.
            foreach( System.ServiceModel.Description.OperationDescription operation in this.channelFactory.Endpoint.Contract.Operations )
            {
                if( operation.Behaviors.Contains( typeof( System.ServiceModel.Description.DataContractSerializerOperationBehavior ) ) )
                {
                    //  Check for a DataContractSerializerOperationBehaviour before trying to set the MaxItemsInObjectGraph value
                    if( operation.Behaviors[ typeof( System.ServiceModel.Description.DataContractSerializerOperationBehavior ) ]
                        is System.ServiceModel.Description.DataContractSerializerOperationBehavior dataContractBehavior )
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                    }
                }
            }

            if( autoconnect )
            {
                Connect();
                WaitForConnect( 25000 );
            }
        }

        public AcwClientNetProxy( Binding binding, EndpointAddress address )
            : this( binding, address, true )
        {
        }


        protected virtual ChannelFactory<TChannel> CreateChannelFactory( string endpointName )
        {
            ChannelFactory<TChannel> factory = new ChannelFactory<TChannel>
                                                ( endpointName
                                                );
            return factory;
        }

        protected virtual ChannelFactory<TChannel> CreateChannelFactory( Binding binding, EndpointAddress address )
        {
            ChannelFactory<TChannel> factory = new ChannelFactory<TChannel>
                                                ( binding,
                                                    address
                                                );
            return factory;
        }

        protected TChannel Channel
        {
            get
            {
                TChannel channel = null;

                lock( threadLock )
                {
                    if( !Started )
                    {
                        throw new InvalidOperationException( "The proxy channel is not yet connected. Please connect the proxy before requesting the channel or calling any proxy functions." );
                    }

                    // Any channel that is missing or past its usable life is replaced on demand
                    // before being handed out.
                    if( this.channel == null ||
                        this.channel.State == CommunicationState.Faulted ||
                        this.channel.State == CommunicationState.Closing ||
                        this.channel.State == CommunicationState.Closed )
                    {
                        DisconnectChannel();
                        ConnectChannel();
                        // Waits only 10 ms, so the returned channel may still be opening when the
                        // caller uses it.
                        WaitForConnect( 10 );
                    }

                    channel = (TChannel)this.channel;
                }

                return channel;
            }
        }

        public override bool Connected
        {
            get
            {
                lock( threadLock )
                {
                    if( Started && this.channel != null )
                    {
                        return this.channel.State == CommunicationState.Opened;
                    }
                }

                return false;
            }
        }

        public override CommunicationState ChannelState
        {
            get
            {
                lock( threadLock )
                {
                    if( this.channel != null )
                    {
                        return this.channel.State;
                    }
                }

                // With no channel at all, this reports Faulted rather than Created.
                return CommunicationState.Faulted;
            }
        }

        protected override void ConnectChannel()
        {
            lock( threadLock )
            {
                if( channel != null )
                {
                    channel.Abort();
                }

                // The open uses a one-minute timeout, and its completion always lands in
                // AfterOpen, whether it succeeded or failed.
                channel = (IChannel)channelFactory.CreateChannel();
                connectResult = channel.BeginOpen( new TimeSpan( 0, 1, 0 ), new AsyncCallback( AfterOpen ), null );
            }
        }

        /// <summary>
        /// Returns false when no open has ever been started. Otherwise it waits up to timeout
        /// milliseconds for the current open to complete, which signals on failure as well as
        /// success.
        /// </summary>
        public bool WaitForConnect( int timeout ) => connectResult != null && connectResult.AsyncWaitHandle.WaitOne( timeout );

        private void HandleChannelClose( object sender, EventArgs e )
        {
            try
            {
                lock( threadLock )
                {
                    DisconnectChannel();
                }

                try
                {
                    // Raised inside try/finally so a throwing close handler does not stop the
                    // reconnect; its exception then goes to RaiseUnhandledException.
                    RaiseClose();
                }
                finally
                {
                    lock( threadLock )
                    {
                        // Reopening is skipped once the proxy is no longer started.
                        if( Started )
                        {
                            ConnectChannel();
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                RaiseUnhandledException( ex );
            }
        }

        public void AfterOpen( IAsyncResult result )
        {
            try
            {
                bool connected = false;

                lock( threadLock )
                {
                    // A synchronous completion runs this callback inside BeginOpen on the same
                    // thread, before connectResult has been assigned, so the identity check alone
                    // would reject it. The lock is reentrant, so that thread already holds it.
                    if( Started && ( result == connectResult || result.CompletedSynchronously ) )
                    {
                        if( Connected )
                        {
                            channel.Faulted += new EventHandler( HandleChannelClose );
                            channel.Closing += new EventHandler( HandleChannelClose );
                            connected = true;
                        }
                        else
                        {
                            // The open completed without reaching Opened, so a fresh channel is
                            // created and opened again.
                            ConnectChannel();
                        }
                    }
                }

                if( connected )
                {
                    // Raised after the lock is released, so open handlers run without holding
                    // threadLock.
                    RaiseOpen();
                }
            }
            catch( Exception ex )
            {
                RaiseUnhandledException( ex );
            }
        }

        protected override void DisconnectChannel()
        {
            lock( threadLock )
            {
                try
                {
                    if( channel != null )
                    {
                        // Handlers are detached first because Close raises Closing, which would
                        // otherwise run HandleChannelClose and start a reconnect. Removal works
                        // with new delegate instances because delegates to the same method and
                        // target compare equal.
                        channel.Faulted -= new EventHandler( HandleChannelClose );
                        channel.Closing -= new EventHandler( HandleChannelClose );

                        // check to see whether this has faulted
                        // you can;t close a faulted channel
                        if( channel.State == CommunicationState.Faulted )
                        {
                            // Close throws on a faulted channel, so the channel is aborted
                            // instead.
                            channel.Abort();
                        }
                        else
                        {
                            channel.Close();
                        }
                    }
                }
                catch( CommunicationException )
                {
                    // A graceful close that fails or times out falls back to Abort.
                    channel.Abort();
                }
                catch( TimeoutException )
                {
                    channel.Abort();
                }
                finally
                {
                    // Cleared in every case, so the next ConnectChannel or Channel access starts
                    // from a fresh channel.
                    channel = null;
                }
            }
        }

        /// <summary>
        /// Only closes or aborts the current channel, through DisconnectChannel.
        /// </summary>
        public void Dispose() => DisconnectChannel();

        #endregion
    }
}
