namespace Weltezo.Branolia.Titan.Clients
{
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class RdmClient : Branolia.BranoliaSessionClientBase<Branolia.Titan.RDM.IRdm>, Branolia.Titan.RDM.IRdm, Branolia.IBranoliaServiceKeepAlive
    {
        /// <summary>
        /// Binding and endpoint are only stored here; no channel is opened until the base class
        /// uses them.
        /// </summary>
        public RdmClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// With this constructor the binding and endpoint must be set some other way before Channel
        /// is used.
        /// </summary>
        public RdmClient() : 
                base()
        {
        }

        /// <summary>
        /// Each read is a remote call that returns a new list, so cache the result rather than
        /// reading it in a loop.
        /// </summary>
        public virtual System.Collections.Generic.List<Branolia.Titan.RDM.RdmDeviceInformation> Devices
        {
            get
            {
                return base.Channel.Devices;
            }
        }

        public virtual void StartDiscovery()
        {
            base.Channel.StartDiscovery();
        }

        public virtual Branolia.Titan.RDM.RdmDeviceInformation GetDevice(Branolia.Titan.RDM.BranoliaUId id)
        {
            return base.Channel.GetDevice(id);
        }

        public virtual void IdentifyDevice(Branolia.Titan.RDM.BranoliaUId id, bool enabled)
        {
            base.Channel.IdentifyDevice(id, enabled);
        }

        public virtual void ResetDevice(Branolia.Titan.RDM.BranoliaUId id)
        {
            base.Channel.ResetDevice(id);
        }

        public virtual void SetDeviceLabel(Branolia.Titan.RDM.BranoliaUId id, string label)
        {
            base.Channel.SetDeviceLabel(id, label);
        }

        public virtual void SetDmxAddress(Branolia.Titan.RDM.BranoliaUId id, Branolia.DmxAssignment address)
        {
            base.Channel.SetDmxAddress(id, address);
        }

        /// <summary>
        /// The list form lets one call apply the same mode index to many devices.
        /// </summary>
        public virtual void SetDmxMode(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id, int modeIndex)
        {
            base.Channel.SetDmxMode(id, modeIndex);
        }

        public virtual void SetTiltInvert(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id, bool state)
        {
            base.Channel.SetTiltInvert(id, state);
        }

        public virtual void SetPanInvert(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id, bool state)
        {
            base.Channel.SetPanInvert(id, state);
        }

        public virtual void SetPanTiltSwap(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id, bool state)
        {
            base.Channel.SetPanTiltSwap(id, state);
        }

        public virtual void SetPowerState(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id, Branolia.Titan.RDM.BranoliaRdmPowerStates state)
        {
            base.Channel.SetPowerState(id, state);
        }

        public virtual BranoliaFixturePersonalityInformation GetPersonality(Branolia.Titan.RDM.BranoliaUId id)
        {
            return base.Channel.GetPersonality(id);
        }

        public virtual void UpdateDeviceInfo(System.Collections.Generic.List<Branolia.Titan.RDM.BranoliaUId> id)
        {
            base.Channel.UpdateDeviceInfo(id);
        }

        /// <summary>
        /// Ping goes through the keep-alive interface of the channel, so the channel must implement
        /// it or the cast throws InvalidCastException.
        /// </summary>
        public virtual bool Ping()
        {
            return ((Branolia.IBranoliaServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}
