/*
 * Wraps a duplex session channel for managing devices, their fixtures, fixture personalities,
 * locations and swatches. Each public operation passes its arguments unchanged to this.Channel and
 * returns whatever the channel returns; the class keeps no state of its own apart from the
 * binding, the endpoint and one event. Calls that the service makes back through
 * IActiveFixtureUpdate.RequestSwatches become a RequestSwatches event on this client.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;

    /// <summary>
    /// Carries the arguments of a service callback to RequestSwatches handlers. SwatchIds holds the
    /// same list instance the callback received, not a copy, so a handler that changes it changes
    /// the caller's list.
    /// </summary>
    public class RequestSwatchesEventArgs : EventArgs
    {
        private string deviceId;
        private List<System.Uri> swatchIds;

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

        public virtual List<System.Uri> SwatchIds
        {
            get
            {
                return this.swatchIds;
            }

            set
            {
                this.swatchIds = value;
            }
        }
    }

    /// <summary>
    /// With ConcurrencyMode.Multiple and no synchronization context, WCF may deliver callbacks on
    /// worker threads and run several at once, so RequestSwatches handlers must be thread-safe and
    /// must not touch UI objects directly.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class ActiveFixtureClient : AcwSessionDuplexClientBase<IActiveFixture>, IActiveFixture, IActiveFixtureUpdateEvents, IActiveFixtureUpdate
    {
        /// <summary>
        /// Stores the binding and the endpoint in the base class properties; the parameterless
        /// constructor below assigns neither of them.
        /// </summary>
        public ActiveFixtureClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public ActiveFixtureClient()
        {
        }

        /// <summary>
        /// Raised only from the explicit IActiveFixtureUpdate.RequestSwatches callback, never by
        /// the forwarding methods.
        /// </summary>
        public event EventHandler<RequestSwatchesEventArgs> RequestSwatches;

        public virtual void NewDevice(ActiveFixtureDeviceInformation device)
        {
            this.Channel.NewDevice(device);
        }

        public virtual void RemoveDevice(string deviceId)
        {
            this.Channel.RemoveDevice(deviceId);
        }

        public virtual bool DoesDeviceExist(string deviceId)
        {
            return this.Channel.DoesDeviceExist(deviceId);
        }

        public virtual IList<string> GetDeviceFixtures(string deviceId)
        {
            return this.Channel.GetDeviceFixtures(deviceId);
        }

        public virtual void ClearDeviceFixtures(string deviceId)
        {
            this.Channel.ClearDeviceFixtures(deviceId);
        }

        public virtual void RemoveFixture(string fixtureId)
        {
            this.Channel.RemoveFixture(fixtureId);
        }

        public virtual void NewDeviceFixture(ActiveFixtureInformation fixture)
        {
            this.Channel.NewDeviceFixture(fixture);
        }

        public virtual void UpdateFixturePersonality(string fixtureId, string personality, string selectMode)
        {
            this.Channel.UpdateFixturePersonality(fixtureId, personality, selectMode);
        }

        public virtual void UpdateFixturePersonalityLink(string fixtureId, string manufacturer, string model, string mode)
        {
            this.Channel.UpdateFixturePersonalityLink(fixtureId, manufacturer, model, mode);
        }

        public virtual void UpdateFixtureLocation(string fixtureId, PhysicalFixtureInformation location)
        {
            this.Channel.UpdateFixtureLocation(fixtureId, location);
        }

        public virtual void UpdateSwatch(AcwTransactionToken token, ActiveFixtureSwatch swatch)
        {
            this.Channel.UpdateSwatch(token, swatch);
        }

        /// <summary>
        /// Explicit interface implementation, so the service's callback is not visible on the
        /// public surface, where its name would clash with the event of the same name.
        /// </summary>
        void IActiveFixtureUpdate.RequestSwatches(string deviceId, List<Uri> swatchIds)
        {
            try
            {
                // With no subscribers the request is dropped and the service gets no sign of it.
                if ((this.RequestSwatches != null))
                {
                    RequestSwatchesEventArgs e = new RequestSwatchesEventArgs();
                    e.DeviceId = deviceId;
                    e.SwatchIds = swatchIds;
                    // Handlers run synchronously on the callback thread, so the service call waits
                    // until every handler returns.
                    this.RequestSwatches(this, e);
                }
            }
            catch (Exception caught)
            {
                // Any exception from a handler is passed to RaiseUnhandledException instead of
                // escaping into the WCF callback dispatch.
                this.RaiseUnhandledException(caught);
            }
        }
    }
}
