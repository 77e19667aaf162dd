/*
 * Plain settable holder with no logic that groups a contract type, a callback events type, a
 * client type, an endpoint suffix and a WCF Binding under one object.
 */
namespace Weltezo.Titan.Controllers.Session
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

	public class ClientInfo
    {
        public Type ContractType 
        { 
            get;
            set; 
        }
        public Type CallbackEventsType
        {
            get;
            set;
        }
        public Type ClientType
        {
            get;
            set;
        }
        public string EndpointSuffix
        {
            get;
            set;
        }
        public Binding Binding
        {
            get;
            set;
        }
    }
}
