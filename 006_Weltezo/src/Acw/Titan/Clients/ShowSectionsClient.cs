/*
 * Client proxy for the IShowSections service. Each method passes its arguments unchanged to the
 * Channel that AcwSessionClientBase supplies and returns that channel's result. Callbacks may run
 * on several threads at once and outside the caller's synchronization context, so callback code
 * has to do its own locking and UI marshalling.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [DebuggerStepThroughAttribute()]
    public class ShowSectionsClient : AcwSessionClientBase<IShowSections>, IShowSections
    {
        
        /// <summary>
        /// The binding and endpoint are only stored here, and this constructor creates no channel.
        /// </summary>
        public ShowSectionsClient(Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public ShowSectionsClient()
        {
        }
        
        /// <summary>
        /// The members are virtual, so a subclass can replace the forwarding.
        /// </summary>
        public virtual bool CreateShowSection(AcwTransactionToken token, string showSectionId)
        {
            return this.Channel.CreateShowSection(token, showSectionId);
        }
        
        /// <summary>
        /// clientId travels separately from the ClientId carried inside the token.
        /// </summary>
        public virtual bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId clientId)
        {
            return this.Channel.CopyShowSection(token, sourceShowSectionId, newShowSectionId, clientId);
        }
        
        public virtual bool DoesShowSectionExist(string showSectionId)
        {
            return this.Channel.DoesShowSectionExist(showSectionId);
        }
        
        public virtual bool SubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            return this.Channel.SubscribeToShowSection(showSectionId, clientId);
        }
        
        public virtual void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            this.Channel.UnsubscribeToShowSection(showSectionId, clientId);
        }
        
        public virtual System.Collections.Generic.List<string> GetShowSectionIds()
        {
            return this.Channel.GetShowSectionIds();
        }
    }
}
