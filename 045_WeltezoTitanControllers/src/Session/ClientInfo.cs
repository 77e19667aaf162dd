/*
 * Holds the types, endpoint suffix and WCF binding describing one client connection, as plain
 * settable properties with no behaviour.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Weltezo.Titan.Controllers.Session
{
    public class ClientInfo
    {
        public Type ContractType { get; set; }
        public Type CallbackEventsType { get; set; }
        public Type ClientType { get; set; }
        public string EndpointSuffix { get; set; }
        public Binding Binding { get; set; }
    }
}
