using System.Numerics;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Weltezo.General.Utilities;

namespace Weltezo.Acw
{
    /// <summary>
    /// Abstract event client proxy to allow the resetting of the connection.
    /// Attempts to keep the connection open and reset it if it closes.
    /// Uses a duplex channel and allows callback behaviours to be set.
    /// The derived instance itself is used as the callback handler for the service callback contract.
    /// </summary>
    /// <typeparam name="TChannel">The service contract interface</typeparam>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public abstract class AcwDuplexEventClientBase<TChannel> : AcwClientNetProxy<TChannel> where TChannel : class
    {
        /// <summary>
        /// Create an auto connecting proxy
        /// </summary>
        /// <param name="endpointName">The endpoint name to use to create the channel factory. Can be the name of an endpoint in the config file, or a full URI</param>
        public AcwDuplexEventClientBase( string endpointName )
            : this( endpointName, true )
        {
        }

        /// <summary>
        /// Create, with a value that can be set to false to disable auto connecting.
        /// </summary>
        /// <param name="endpointName">The endpoint name to use to create the channel factory. Can be the name of an endpoint in the config file, or a full URI</param>
        /// <param name="autoConnect">Set to false to prevent the proxy from automatically connecting</param>
        public AcwDuplexEventClientBase( string endpointName, bool autoConnect )
            : base( endpointName, autoConnect )
        {
        }

        /// <summary>
        /// Create an auto connecting proxy from a binding and an endpoint address.
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="address"></param>
        public AcwDuplexEventClientBase( Binding binding, EndpointAddress address )
            : base( binding, address )
        {
        }

        /// <summary>
        /// Auto-connecting variant from a binding and address; passing false leaves the proxy
        /// unconnected until Connect is called.
        /// </summary>
        public AcwDuplexEventClientBase( Binding binding, EndpointAddress address, bool autoconnect )
            : base( binding, address, autoconnect )
        {
        }

        /// <summary>
        /// Overrides the base factory so channels are duplex; called from the base constructor, so
        /// this instance must be usable as a callback target before derived fields are set.
        /// </summary>
        protected override ChannelFactory<TChannel> CreateChannelFactory( string endpointName )
        {
            // The InstanceContext wraps this proxy, so service callbacks are dispatched to the
            // derived instance itself.
            DuplexChannelFactory<TChannel> factory = new DuplexChannelFactory<TChannel>
                                                    ( new InstanceContext( this ),
                                                        endpointName
                                                    );
            return factory;
        }

        /// <summary>
        /// Binding-based counterpart of the endpoint-name factory, also duplex with this instance
        /// as callback handler.
        /// </summary>
        protected override ChannelFactory<TChannel> CreateChannelFactory( Binding binding, EndpointAddress address )
        {
            DuplexChannelFactory<TChannel> factory = new DuplexChannelFactory<TChannel>
                                                    ( new InstanceContext( this ),
                                                        binding,
                                                        address
                                                    );
            return factory;
        }
    }
}
