/*
 * Keeps a duplex channel to a publisher alive by subscribing again on a one-shot timer. Connect
 * sets the Connected flag and runs TryConnect, which subscribes through OpenChannel, rearms the
 * timer for PollInterval and raises ChannelConnected or ChannelDisconnected when the opened
 * channel differs from the previous attempt. OpenChannel rebuilds the channel whenever it is not
 * Opened, aborting a faulted one. Disconnect clears the flag, stops the timer, unsubscribes and
 * closes. All of this runs under threadLock, so timer callbacks never interleave with Connect or
 * Disconnect.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Reflection.Emit;
using System.Net.NetworkInformation;
using System.Xml;

namespace Weltezo.Acw.Citp
{
    public class AcwSubscriberBase<TChannel> where TChannel : class, IAcwSubscription
    {
        private DuplexChannelFactory<TChannel> channels;
        /// <summary>
        /// Serializes Connect, Disconnect and TryConnect, so the channel fields change under a
        /// single lock.
        /// </summary>
        private object threadLock = new object();
        /// <summary>
        /// Created with no due time, so it first fires only after TryConnect arms it with
        /// Change(PollInterval, Infinite); each run rearms it once, so runs never overlap.
        /// </summary>
        private Timer keepAliveTimer;
        /// <summary>
        /// Milliseconds: the default 5000 retries every five seconds.
        /// </summary>
        private int pollInterval = 5000;
        /// <summary>
        /// When null, CreateChannel() takes the address from the named configuration endpoint.
        /// </summary>
        protected EndpointAddress endpoint;

        /// <summary>
        /// Leaves channels and the timer null, so a derived class must call Initialise before
        /// Connect.
        /// </summary>
        protected AcwSubscriberBase()
        {
            ;
        }

        public AcwSubscriberBase(string endpointName)
        {
            // InstanceContext(this) makes this object receive the publisher's callback calls.
            this.channels = new DuplexChannelFactory<TChannel>(new InstanceContext(this), endpointName);
            this.keepAliveTimer = new Timer(new TimerCallback(this.TryConnect));
        }

        public AcwSubscriberBase(EndpointAddress endpoint)
        {
            this.endpoint = endpoint;
            XmlDictionaryReaderQuotas readerQuaotas = new XmlDictionaryReaderQuotas();
            readerQuaotas.MaxDepth = int.MaxValue;
            readerQuaotas.MaxStringContentLength = int.MaxValue;
            readerQuaotas.MaxArrayLength = int.MaxValue;
            readerQuaotas.MaxBytesPerRead = int.MaxValue;
            readerQuaotas.MaxNameTableCharCount = int.MaxValue;

            // Named pipe with security off, a 50 second receive timeout, and size limits raised to
            // int.MaxValue.
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            binding.ReceiveTimeout = new TimeSpan(0, 0, 50);
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            this.Initialise(binding);
        }

        public AcwSubscriberBase(EndpointAddress endpoint, Binding binding)
        {
            this.endpoint = endpoint;
            this.Initialise(binding);
        }

        protected void Initialise(Binding binding)
        {
            this.channels = new DuplexChannelFactory<TChannel>(new InstanceContext(this), binding);
            this.keepAliveTimer = new Timer(new TimerCallback(this.TryConnect));
        }

        /// <summary>
        /// Kept as IChannel so State can be read; lastConnectedChannel holds the ConnectedChannel
        /// value from the previous TryConnect, so a change can be detected.
        /// </summary>
        private IChannel connectedChannel;
        private TChannel lastConnectedChannel;

        /// <summary>
        /// True while the caller wants a connection, set by Connect and cleared by Disconnect;
        /// IsAlive tells whether the channel is actually open.
        /// </summary>
        public bool Connected
        {
            get;
            private set;
        }

        public bool IsAlive()
        {
            return this.ConnectedChannel != null;
        }

        public event EventHandler ChannelConnected;
        public event EventHandler ChannelDisconnected;

        public int PollInterval
        {
            get
            {
                return this.pollInterval;
            }
            set
            {
                this.pollInterval = value;
            }
        }

        public void Connect()
        {
            lock (this.threadLock)
            {
                // Set first because TryConnect does nothing while Connected is false; the nested
                // lock in TryConnect is re-entrant on this thread.
                this.Connected = true;
                this.TryConnect(null);
            }
        }

        public void Disconnect()
        {
            lock (this.threadLock)
            {
                this.Connected = false;
                // The timer stops before the channel is torn down, so a later tick finds Connected
                // false.
                this.keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                try
                {
                    // If the current channel is not Opened, OpenChannel makes a new one, and
                    // UnSubscribe is sent on that.
                    this.OpenChannel.UnSubscribe();
                    this.connectedChannel?.Close();
                }
                catch (CommunicationException)
                {
                    // Abort drops the channel without the close handshake that just failed.
                    this.connectedChannel.Abort();
                }
                finally
                {
                    // Clearing both means the next Connect sees a change and raises
                    // ChannelConnected.
                    this.connectedChannel = null;
                    this.lastConnectedChannel = null;
                }
            }
        }

        private void TryConnect(object state)
        {
            try
            {
                lock (this.threadLock)
                {
                    if (this.Connected)
                    {
                        // Captured before Subscribe, which may replace the channel.
                        TChannel previousChannel = this.lastConnectedChannel;
                        try
                        {
                            // Communication and timeout failures are swallowed, leaving
                            // ConnectedChannel null if nothing opened. Any other exception goes to
                            // UnhandledException and skips the rearm, so polling stops.
                            this.Subscribe();
                        }
                        catch (CommunicationException)
                        {
                        }
                        catch (TimeoutException)
                        {
                        }

                        this.lastConnectedChannel = this.ConnectedChannel;
                        this.keepAliveTimer.Change(this.PollInterval, Timeout.Infinite);
                        // Example: null before and an opened channel now raises ChannelConnected;
                        // a channel before and null now raises ChannelDisconnected; a new opened
                        // channel replacing an old one raises ChannelConnected again.
                        if (previousChannel != this.ConnectedChannel)
                        {
                            if (this.ChannelConnected != null && this.ConnectedChannel != null)
                            {
                                this.ChannelConnected(this, EventArgs.Empty);
                            }

                            if (this.ChannelDisconnected != null && this.ConnectedChannel == null)
                            {
                                this.ChannelDisconnected(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Reported with IsTerminating false.
                if (this.UnhandledException != null)
                {
                    this.UnhandledException(this, new UnhandledExceptionEventArgs(exception, false));
                }
            }
        }

        /// <summary>
        /// Virtual so a derived class can change what is sent on each poll.
        /// </summary>
        protected virtual void Subscribe()
        {
            this.OpenChannel.Subscribe();
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>
        /// Returns the current channel if it is Opened. Otherwise it aborts a faulted channel or
        /// closes another one, then creates a new channel, which opens on its first call.
        /// </summary>
        protected TChannel OpenChannel
        {
            get
            {
                if (this.connectedChannel == null || this.connectedChannel.State != CommunicationState.Opened)
                {
                    if (this.connectedChannel != null)
                    {
                        if (this.connectedChannel.State == CommunicationState.Faulted)
                        {
                            this.connectedChannel.Abort();
                        }
                        else
                        {
                            this.connectedChannel.Close();
                        }
                    }

                    if (this.endpoint == null)
                    {
                        this.connectedChannel = (IChannel)this.channels.CreateChannel();
                    }
                    else
                    {
                        this.connectedChannel = (IChannel)this.channels.CreateChannel(this.endpoint);
                    }
                }

                return (TChannel)this.connectedChannel;
            }
        }

        /// <summary>
        /// Never creates a channel: returns null unless the current one is Opened.
        /// </summary>
        protected TChannel ConnectedChannel
        {
            get
            {
                if (this.connectedChannel == null || this.connectedChannel.State != CommunicationState.Opened)
                {
                    return null;
                }

                return (TChannel)this.connectedChannel;
            }
        }
    }
}
