using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Option;
using Weltezo.Acw.UsbExpert.Sensor;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    /// <summary>
    /// The channel contracts the subscriber classes open to the panel service: each service's calls,
    /// Subscribe/UnSubscribe, and the events it calls back.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IHubEvents))]
    public interface IHubPublisher : IHub, IAcwSubscription { }

    /// <summary>
    /// Also carries the panel events, so a client can inject key, fader and wheel input (virtual panels).
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPanelsEvents))]
    public interface IPanelPublisher : IPanels, IPanelsEvents, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(ILeds))]
    public interface ILedPublisher : ILeds, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IScreens))]
    public interface IScreenPublisher : IScreens, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IDmxEvents))]
    public interface IDmxPublisher : IDmx, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IMidiEvents))]
    public interface IMidiPublisher : IMidi, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IAudioEvents))]
    public interface IAudioPublisher : IAudio, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IBootEvents))]
    public interface IBootPublisher : IBoot, IAcwSubscription { }

    /// <summary>
    /// Edid has no events of its own; its callback is the contract the Edid client implements.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEdid))]
    public interface IEdidPublisher : IEdid, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IUpsEvents))]
    public interface IUpsPublisher : IUps, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(ISensorEventsContract))]
    public interface ISensorPublisher : ISensorsContract, IAcwSubscription { }

    [ServiceContract(CallbackContract = typeof(IOptionEventsContract))]
    public interface IOptionsPublisher : IOptionsContract, IAcwSubscription { }
}
