/*
 * Describes how a client for a service contract is built: the contract type, the client type that
 * implements it, a callback-events type, the binding and an endpoint suffix. Verify checks that
 * the binding and suffix are set and that the client type implements the contract. It also
 * requires the callback type when that type declares anything. The generic subclasses fill the
 * type fields from their type arguments.
 */
namespace Weltezo.Acw
{
    using System;
    using System.ServiceModel.Channels;
    public class AcwClientDescription
    {
        public Type ContractType { get; set; }
        public Type CallbackEventsType { get; set; }
        public Type ClientType { get; set; }
        public string EndpointSuffix { get; set; }
        public Binding Binding { get; set; }

        internal bool Verify()
        {
            if (Binding == null)
            {
                throw new ArgumentNullException("You must specify a binding for the channel");
            }

            if (string.IsNullOrWhiteSpace(EndpointSuffix))
            {
                throw new ArgumentNullException("You must specify the endpoint address");
            }

            if (!ContractType.IsAssignableFrom(ClientType))
            {
                throw new InvalidCastException("The client does not impliement the specifed contract");
            }

            // A callback type with no methods and no properties is treated as having nothing to
            // implement, so a memberless placeholder passes without the client deriving from it.
            if (CallbackEventsType.GetMethods().Length > 0 || CallbackEventsType.GetProperties().Length > 0)
            {
                if (!CallbackEventsType.IsAssignableFrom(ClientType))
                {
                    throw new InvalidCastException("The client does not impliment the specifed callback contract");
                }
            }

            return true;
        }
    }

    public class AcwClientDescription<TContract, TClient> : AcwClientDescription where TClient : TContract
    {
        public AcwClientDescription(Binding binding, string endpointSuffix)
        {
            ContractType = typeof(TContract);
            ClientType = typeof(TClient);
            // Default callback type, which the three-argument subclass overwrites after this
            // constructor runs.
            CallbackEventsType = typeof(INullInterface);
            EndpointSuffix = endpointSuffix;
            Binding = binding;
        }
    }

    public class AcwClientDescription<TContract, TClient, TCallbackEvent> : AcwClientDescription<TContract, TClient> where TClient : TCallbackEvent, TContract
    {
        public AcwClientDescription(Binding binding, string endpointSuffix) : base(binding, endpointSuffix)
        {
            CallbackEventsType = typeof(TCallbackEvent);
        }
    }
}
