/*
 * Client proxy for the ISecurity licensing contract that also answers keep-alive pings. Each
 * member calls the matching operation on the session channel from AcwSessionClientBase and returns
 * whatever the service returns. The operations read the computer key, activate or remove a
 * license, switch to offline mode and write a token file to a directory.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext=false, ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple)]
    public class SecurityClient : Weltezo.Acw.AcwSessionClientBase<ISecurity>, ISecurity, IAcwServiceKeepAlive {
        
        public SecurityClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public SecurityClient() {
        }

        /// <summary>
        /// Read-only, and nothing is cached: each read is a new call on the channel.
        /// </summary>
        public virtual string ComputerKey
        {
            get
            {
                return base.Channel.ComputerKey;
            }
        }

        public virtual void ActivateLicense(string activationCode)
        {
            base.Channel.ActivateLicense(activationCode);
        }

        public virtual uint RemoveLicense()
        {
            return base.Channel.RemoveLicense();
        }

        public virtual void SetOfflineMode()
        {
            base.Channel.SetOfflineMode();
        }

        public virtual bool WriteTokenFile(string outputDirectory)
        {
            return base.Channel.WriteTokenFile(outputDirectory);
        }
        
        /// <summary>
        /// The base channel is typed as ISecurity, so it is cast to IAcwServiceKeepAlive. That cast
        /// throws InvalidCastException if the channel does not implement it.
        /// </summary>
        public virtual bool Ping() {
            return ((IAcwServiceKeepAlive)base.Channel).Ping();
        }
    }
}
