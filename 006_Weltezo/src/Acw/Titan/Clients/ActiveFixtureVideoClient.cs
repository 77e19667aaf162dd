/*
 * Wraps a duplex session channel for video sources on active fixtures. Listing sources, starting
 * and stopping streams and checking settings all go straight to this.Channel. The service pushes
 * frames back through IActiveFixtureVideoSink.NewFrame, and each one is raised to subscribers as a
 * NewFrame event.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;

    /// <summary>
    /// Holds the device id and the frame from one NewFrame callback; the frame is an
    /// ActiveFixtureSwatch, the same type the fixture client uses for swatches.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        private string deviceId;
        private ActiveFixtureSwatch frame;

        public virtual string DeviceId
        {
            get
            {
                return this.deviceId;
            }

            set
            {
                this.deviceId = value;
            }
        }

        public virtual ActiveFixtureSwatch Frame
        {
            get
            {
                return this.frame;
            }

            set
            {
                this.frame = value;
            }
        }
    }

    /// <summary>
    /// Callbacks may arrive concurrently on worker threads, so frames for different streams can
    /// reach NewFrame handlers at the same time.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class ActiveFixtureVideoClient : AcwSessionDuplexClientBase<IActiveFixtureVideo>, IActiveFixtureVideo, IActiveFixtureVideoSinkEvents, IActiveFixtureVideoSink
    {
        public ActiveFixtureVideoClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public ActiveFixtureVideoClient()
        {
        }
        /// <summary>
        /// Every read asks the service again, and the list is not cached.
        /// </summary>
        public virtual List<ActiveFixtureVideoSource> VideoSources
        {
            get
            {
                return this.Channel.VideoSources;
            }
        }

        /// <summary>
        /// Raised once for each frame the service pushes; frames that arrive while nobody is
        /// subscribed are discarded.
        /// </summary>
        public event EventHandler<NewFrameEventArgs> NewFrame;

        public virtual void StartStream(string sourceId, VideoStreamSettings settings)
        {
            this.Channel.StartStream(sourceId, settings);
        }

        public virtual void StopStream(string sourceId)
        {
            this.Channel.StopStream(sourceId);
        }

        public virtual bool IsSupported(string sourceId, VideoStreamSettings settings)
        {
            return this.Channel.IsSupported(sourceId, settings);
        }

        /// <summary>
        /// Handlers run synchronously on the callback thread, so a slow handler delays the return
        /// of that callback to the service.
        /// </summary>
        void IActiveFixtureVideoSink.NewFrame(string deviceId, ActiveFixtureSwatch frame)
        {
            try
            {
                if ((this.NewFrame != null))
                {
                    NewFrameEventArgs e = new NewFrameEventArgs();
                    e.DeviceId = deviceId;
                    e.Frame = frame;
                    this.NewFrame(this, e);
                }
            }
            catch (Exception caught)
            {
                // Exceptions from handlers are routed to RaiseUnhandledException so they do not
                // propagate back into the WCF callback.
                this.RaiseUnhandledException(caught);
            }
        }
    }
}
