/*
 * Passes RDM device operations synchronously to the service channel and returns whatever the
 * channel returns, with no checking or caching in between. Single-device calls take one AcwUId.
 * The batch setters take a list of ids and one value to apply. Ping reaches the keep-alive
 * contract by casting the channel to IAcwServiceKeepAlive.
 */
namespace Weltezo.Acw.Titan.Clients
{
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class RdmClient : Acw.AcwSessionClientBase<Acw.Titan.RDM.IRdm>, Acw.Titan.RDM.IRdm, Acw.IAcwServiceKeepAlive
    {
        public RdmClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) : 
                base()
        {
            // Stores the binding and endpoint in base properties; the parameterless overload
            // leaves them unset.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public RdmClient() : 
                base()
        {
        }

        public virtual System.Collections.Generic.List<Acw.Titan.RDM.RdmDeviceInformation> Devices
        {
            get
            {
                // Each read fetches the list from the channel again; nothing is held on this
                // client.
                return base.Channel.Devices;
            }
        }

        public virtual void StartDiscovery()
        {
            base.Channel.StartDiscovery();
        }

        public virtual Acw.Titan.RDM.RdmDeviceInformation GetDevice(Acw.Titan.RDM.AcwUId id)
        {
            return base.Channel.GetDevice(id);
        }

        public virtual void IdentifyDevice(Acw.Titan.RDM.AcwUId id, bool enabled)
        {
            base.Channel.IdentifyDevice(id, enabled);
        }

        public virtual void ResetDevice(Acw.Titan.RDM.AcwUId id)
        {
            base.Channel.ResetDevice(id);
        }

        public virtual void SetDeviceLabel(Acw.Titan.RDM.AcwUId id, string label)
        {
            base.Channel.SetDeviceLabel(id, label);
        }

        public virtual void SetDmxAddress(Acw.Titan.RDM.AcwUId id, Acw.DmxAssignment address)
        {
            base.Channel.SetDmxAddress(id, address);
        }

        /// <summary>
        /// One modeIndex is sent for the whole list of ids in a single channel call; the other
        /// list-taking setters below follow the same shape with one state value.
        /// </summary>
        public virtual void SetDmxMode(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id, int modeIndex)
        {
            base.Channel.SetDmxMode(id, modeIndex);
        }

        public virtual void SetTiltInvert(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id, bool state)
        {
            base.Channel.SetTiltInvert(id, state);
        }

        public virtual void SetPanInvert(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id, bool state)
        {
            base.Channel.SetPanInvert(id, state);
        }

        public virtual void SetPanTiltSwap(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id, bool state)
        {
            base.Channel.SetPanTiltSwap(id, state);
        }

        public virtual void SetPowerState(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id, Acw.Titan.RDM.AcwRdmPowerStates state)
        {
            base.Channel.SetPowerState(id, state);
        }

        /// <summary>
        /// The personality information comes back from the channel as is, for the single device
        /// identified by id.
        /// </summary>
        public virtual AcwFixturePersonalityInformation GetPersonality(Acw.Titan.RDM.AcwUId id)
        {
            return base.Channel.GetPersonality(id);
        }

        public virtual void UpdateDeviceInfo(System.Collections.Generic.List<Acw.Titan.RDM.AcwUId> id)
        {
            base.Channel.UpdateDeviceInfo(id);
        }

        public virtual bool Ping()
        {
            // Unlike the other members, this call casts the channel to IAcwServiceKeepAlive,
            // because Ping belongs to that contract rather than to IRdm.
            return ((Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}
