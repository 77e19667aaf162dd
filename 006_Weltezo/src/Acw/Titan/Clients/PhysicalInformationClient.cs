/*
 * Relays physical-information queries and edits to the service channel of the base class.
 * Arguments pass through unchanged and results return as received, with no caching or validation.
 * Edits carry the caller's transaction token untouched.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;

using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw.Titan.Clients
{
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PhysicalInformationClient : AcwSessionClientBase<IPhysicalInformation>, IPhysicalInformation
    {
        public PhysicalInformationClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }

        public PhysicalInformationClient()
        { }

        #region IPhysicalInformation Members

        /// <summary>
        /// Each read of this property is a separate channel call rather than a stored value.
        /// </summary>
        public virtual AcwClientId LastClientUpdate { get { return base.Channel.LastClientUpdate; } }

        public virtual System.Collections.Generic.IEnumerable<PhysicalInfo> GetAllPhysicalInformation() { return base.Channel.GetAllPhysicalInformation(); }
        
        public virtual PhysicalInfo GetPhysicalInformation(int titanId) { return base.Channel.GetPhysicalInformation(titanId); }
        
        /// <summary>
        /// value is typed object, so its runtime type must be one the channel can serialize. The
        /// bool result comes from the service.
        /// </summary>
        public virtual bool UpdatePhysicalInfoProperty(AcwTransactionToken token, int titanId, string propertyId, object value) { return base.Channel.UpdatePhysicalInfoProperty(token, titanId, propertyId, value); }
        
        /// <summary>
        /// Sends all property updates in one call under a single token instead of one call per
        /// property.
        /// </summary>
        public virtual bool UpdatePhysicalInfoProperties(AcwTransactionToken token, System.Collections.Generic.IEnumerable<UpdateStoreInfoProperty> propertiesToUpdate) { return base.Channel.UpdatePhysicalInfoProperties(token, propertiesToUpdate); }
        
        public virtual bool DoesInformationExist(int titanId) { return base.Channel.DoesInformationExist(titanId); }
        
        public virtual int StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo) { return base.Channel.StoreInformation(token, physicalInfo); }
        
        public virtual void DeleteInformation(AcwTransactionToken token, int titanId) { base.Channel.DeleteInformation(token, titanId); }
        
        /// <summary>
        /// Passes only the token, with no id list, in one channel call.
        /// </summary>
        public virtual void DeleteAllInformation(AcwTransactionToken token) { base.Channel.DeleteAllInformation(token); }
        
        #endregion // IPhysicalInformation Members
    }
}
