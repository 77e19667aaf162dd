// Copies of 007's AcwBitmap, AcwSigning and AcwSubscriberBase: out of the build, 007's are built.
namespace Weltezo.Acw.UsbExpert
{
    /// <summary>
    /// Carries an image as GIF bytes; only ByteData is serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal class AcwBitmap
    {
        private byte[] data;

        public AcwBitmap(System.Drawing.Image bitmap)
        {
            var stream = new System.IO.MemoryStream();
            // GIF holds at most 256 colours, so the stored image may lose colour depth.
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
            data = stream.ToArray();
        }

        public AcwBitmap(byte[] data)
        {
            // Keeps the caller's array itself, so later changes to it show here.
            ByteData = data;
        }

        [System.Runtime.Serialization.DataMember]
        public byte[] ByteData
        {
            get { return data; }
            set { data = value; }
        }

        public static System.Drawing.Bitmap LocalBitmap(AcwBitmap source)
        {
            // The MemoryStream is left open, which Image.FromStream needs for as long as the
            // bitmap is used.
            return (System.Drawing.Bitmap)System.Drawing.Image.FromStream(new System.IO.MemoryStream(source.ByteData));
        }
    }

    /// <summary>
    /// Subclasses supply Token; Sign stores an RSA signature over it in Signature, which travels
    /// with the object, and Verify checks it. The keys live in a static store keyed by any object,
    /// so callers must call OpenKey with the same object first.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal abstract class AcwSigning
    {
        /// <summary>
        /// Shared by every subclass and instance; one key per lookup object.
        /// </summary>
        private static System.Collections.Generic.Dictionary<object, System.Security.Cryptography.RSACryptoServiceProvider> keyStore = new System.Collections.Generic.Dictionary<object, System.Security.Cryptography.RSACryptoServiceProvider>();

        /// <summary>
        /// Loads a key into the key store to accociate with the signing object
        /// </summary>
        /// <param name="signingVerifyObject"></param>
        /// <param name="key"></param>
        public static void OpenKey(object signingVerifyObject, string key)
        {
            var csp = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters() { Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore });
            // A public-only XML key is enough for Verify, but SignHash needs the private part.
            csp.FromXmlString(key);
            // A second OpenKey for the same object replaces its key.
            keyStore[signingVerifyObject] = csp;
        }

        /// <summary>
        /// Passed to SignHash and VerifyHash as the hash itself, with no hashing here.
        /// </summary>
        protected abstract byte[] Token { get; }
        [System.Runtime.Serialization.DataMember]
        [System.ComponentModel.Browsable(false)]
        public byte[] Signature { get; set; }

        /// <summary>
        /// Request the object compute a new signature
        /// </summary>
        /// <param name="signingVerifyObject"></param>
        public void Sign(object signingVerifyObject)
        {
            System.Security.Cryptography.RSACryptoServiceProvider csp;
            // With no key for the object, nothing happens and any earlier Signature stays.
            if (keyStore.TryGetValue(signingVerifyObject, out csp))
            {
                Signature = csp.SignHash(Token, null);
            }
        }

        /// <summary>
        /// Check the object is correctly signed and has not been tampered with
        /// </summary>
        /// <param name="signingVerifyObject"></param>
        /// <returns></returns>
        public bool Verify(object signingVerifyObject)
        {
            if (Signature == null)
                return false;

            System.Security.Cryptography.RSACryptoServiceProvider csp;
            // False when there is no key for the object as well as when the signature does not
            // match.
            return keyStore.TryGetValue(signingVerifyObject, out csp) && csp.VerifyHash(Token, null, Signature);
        }

        public static void NewKey(out string privateKey, out string publicKey)
        {
            // Generate new keys
            var csp = new System.Security.Cryptography.CspParameters();
            csp.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(2048, csp);
            // The private XML holds the full key pair; the public one holds only the modulus and
            // exponent.
            privateKey = rsa.ToXmlString(true);
            publicKey = rsa.ToXmlString(false);
        }
    }
}

// Subscriber Base Class
namespace Weltezo.Acw.UsbExpert
{
    using Weltezo.Acw.UsbExpert.Contracts;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// A duplex WCF client that acts as its own callback object and keeps itself subscribed.
    /// Connect records that a connection is wanted and tries at once. TryConnect subscribes, then
    /// re-arms the one-shot timer, so it retries every PollInterval while Connected stays true.
    /// Disconnect stops the timer, unsubscribes and closes the channel.
    /// </summary>
    internal class AcwSubscriberBase<TChannel> : IAcwControl where TChannel : class, IAcwSubscription
    {
        /// <summary>
        /// Serializes Connect, Disconnect and the timer callbacks.
        /// </summary>
        private object threadLock = new object();

        // Connection state
        private DuplexChannelFactory<TChannel> channels;
        /// <summary>
        /// Created with no due time, so it fires only after a Change call.
        /// </summary>
        private Timer keepAliveTimer;
        /// <summary>
        /// Milliseconds between attempts.
        /// </summary>
        private int pollInterval = 5000;
        /// <summary>
        /// When null, channels use the address from the factory's configuration.
        /// </summary>
        protected EndpointAddress endpoint = null;
        /// <summary>
        /// The last channel created, opened or not.
        /// </summary>
        private System.ServiceModel.Channels.IChannel connectedChannel = null;

        /// <summary>
        /// Raised when a connection to the service is established
        /// </summary>
        public event EventHandler ChannelConnected;

        /// <summary>
        /// Raised when a connection to the service is lost
        /// </summary>
        public event EventHandler ChannelDisconnected;

        /// <summary>
        /// Leaves the factory and timer null; a subclass must call Initialise before Connect.
        /// </summary>
        protected AcwSubscriberBase() { }
        public AcwSubscriberBase(string endpointName)
        {
            // Create the channel factories on a background thread to avoid a deadlock
            System.Threading.Tasks.Task.Run(() =>
            {
                // InstanceContext(this) makes this object receive the service's callbacks; Wait
                // blocks the constructor until the factory exists and rethrows its failure wrapped
                // in an AggregateException.
                channels = new DuplexChannelFactory<TChannel>(new InstanceContext(this), endpointName);
                keepAliveTimer = new Timer(TryConnect);
            }).Wait();
        }

        public AcwSubscriberBase(EndpointAddress endpoint)
        {
            this.endpoint = endpoint;
            var readerQuotas = new System.Xml.XmlDictionaryReaderQuotas()
            {
                MaxDepth = int.MaxValue,
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };

            // No pipe security, every reader quota at int.MaxValue, and a 50-second receive
            // timeout.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { ReceiveTimeout = new TimeSpan(0, 0, 50), MaxBufferPoolSize = 2147483647, MaxReceivedMessageSize = 2147483647, ReaderQuotas = readerQuotas };
            Initialise(binding);
        }

        public AcwSubscriberBase(EndpointAddress endpoint, System.ServiceModel.Channels.Binding binding)
        {
            this.endpoint = endpoint;
            Initialise(binding);
        }

        protected void Initialise(System.ServiceModel.Channels.Binding binding)
        {
            // Create the channel factories on a background thread to avoid a deadlock
            System.Threading.Tasks.Task.Run(() =>
            {
                channels = new DuplexChannelFactory<TChannel>(new InstanceContext(this), binding);
                keepAliveTimer = new Timer(TryConnect);
            }).Wait();
        }

        /// <summary>
        /// Gets the current connection state for this subscriber
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// True only while a channel exists and is in the Opened state.
        /// </summary>
        public bool IsAlive()
        {
            return (ConnectedChannel != null);
        }

        /// <summary>
        /// The interval between successive checks or reconnects to the service
        /// </summary>
        public int PollInterval
        {
            get { return pollInterval; }
            // Read at every re-arm, so a change applies from the next attempt.
            set { pollInterval = value; }
        }

        /// <summary>
        /// Connect to the panel service, hub wrapper will manage the collection of panel updates
        /// </summary>
        public void Connect()
        {
            lock (threadLock)
            {
                // TryConnect takes threadLock again on this thread, which C# locks allow.
                Connected = true;
                TryConnect(null);
            }
        }

        /// <summary>
        /// Disconnects from the panel service, all information provided by the hub wrapper will be unavailable
        /// until it is reconnected
        /// </summary>
        public void Disconnect()
        {
            lock (threadLock)
            {
                Connected = false;
                // Stops future ticks; a tick already waiting on the lock then finds Connected
                // false and does nothing.
                keepAliveTimer.Change(-1, -1);

                try
                {
                    // May create a fresh channel just to unsubscribe.
                    OpenChannel.UnSubscribe();

                    if (connectedChannel != null)
                        connectedChannel.Close();
                }
                catch (CommunicationException)
                {
                    connectedChannel.Abort();
                }
                finally
                {
                    // Cleared in every case, so the next OpenChannel makes a new channel.
                    connectedChannel = null;
                }
            }
        }

        private void TryConnect(object state)
        {
            try
            {
                lock (threadLock)
                {
                    if (Connected)
                    {
                        // Snapshot compared after the attempt to detect a state change.
                        var oldChannel = ConnectedChannel;

                        try
                        {
                            Subscribe();
                        }
                        catch (CommunicationException) { }
                        catch (TimeoutException) { }

                        // One shot after PollInterval with no period, so the next attempt starts
                        // only after this one ends.
                        keepAliveTimer.Change(PollInterval, -1);

                        // Null to open raises ChannelConnected; open to faulted (ConnectedChannel
                        // null) raises ChannelDisconnected. Handlers run while threadLock is held.
                        if (oldChannel != ConnectedChannel)
                        {
                            if (ChannelConnected != null && ConnectedChannel != null)
                                ChannelConnected(this, EventArgs.Empty);

                            if (ChannelDisconnected != null && ConnectedChannel == null)
                                ChannelDisconnected(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported with IsTerminating false. An exception thrown before the re-arm leaves
                // the timer stopped until Connect is called again.
                if (UnhandledException != null)
                    UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        protected virtual void Subscribe()
        {
            // Subclasses can override this to add their own calls on OpenChannel.
            OpenChannel.Subscribe();
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        protected TChannel OpenChannel
        {
            get
            {
                // Any channel not in the Opened state is replaced by a new one; WCF opens it on
                // its first call.
                if (connectedChannel == null || connectedChannel.State != System.ServiceModel.CommunicationState.Opened)
                {
                    if (endpoint == null)
                        connectedChannel = (System.ServiceModel.Channels.IChannel)channels.CreateChannel();
                    else
                        connectedChannel = (System.ServiceModel.Channels.IChannel)channels.CreateChannel(endpoint);
                }

                return (TChannel)connectedChannel;
            }
        }

        protected TChannel ConnectedChannel
        {
            get
            {
                // Null unless the channel is open, which the change checks in TryConnect rely on.
                if (connectedChannel == null || connectedChannel.State != System.ServiceModel.CommunicationState.Opened)
                    return null;
                else
                    return (TChannel)connectedChannel;
            }
        }
    }
}
