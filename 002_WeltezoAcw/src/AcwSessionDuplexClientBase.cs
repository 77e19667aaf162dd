/*
 * Session client whose channel factory is a duplex factory with this client as its instance
 * context, so incoming callbacks are dispatched to the client object itself.
 */
namespace Weltezo.Acw
{
    using System.ServiceModel;

    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class AcwSessionDuplexClientBase<TChannel> : AcwSessionClientBase<TChannel>
    {
        protected override ChannelFactory CreateChannelFactory(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress address)
        {
            return new DuplexChannelFactory<TChannel>(new InstanceContext(this), binding, address);
        }
    }
}
