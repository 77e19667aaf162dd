/*
 * Client proxy for the IDJIntuition contract: each method passes its arguments unchanged to the
 * session channel from AcwSessionClientBase. Binding a deck's DJ tap to a master, and unbinding
 * it, therefore runs on the service under the caller's transaction token.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext=false, ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple)]
    public class DJIntuitionClient : Weltezo.Acw.AcwSessionClientBase<Weltezo.Acw.Titan.IDJIntuition>, Weltezo.Acw.Titan.IDJIntuition {
        
        /// <summary>
        /// Sets the binding and endpoint on the base class so the channel can be built from them.
        /// </summary>
        public DJIntuitionClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Sets no binding or endpoint here.
        /// </summary>
        public DJIntuitionClient() {
        }
        
        public void BindDJTapToMaster(Weltezo.Acw.AcwTransactionToken token, int deckId, Weltezo.Acw.Titan.AcwMaster master) {
            base.Channel.BindDJTapToMaster(token, deckId, master);
        }
        
        public void UnBindDJTapFromMaster(Weltezo.Acw.AcwTransactionToken token, int deckId) {
            base.Channel.UnBindDJTapFromMaster(token, deckId);
        }
    }
}
