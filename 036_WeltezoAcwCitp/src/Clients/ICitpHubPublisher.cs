using System.ServiceModel;

namespace Weltezo.Acw.Citp.Clients
{
    /// <summary>
    /// The hub's service contract: selection updates, subscription, and selection events back to subscribers.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICitpHubEvents))]
    public interface ICitpHubPublisher : ICitpHub, ICitpHubEvents, IAcwSubscription
    {
    }
}
