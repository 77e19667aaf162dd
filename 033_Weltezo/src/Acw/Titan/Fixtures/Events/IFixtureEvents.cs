using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// Fixture event service: subscribers get FixtureEvents back through INotifyFixtureEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyFixtureEvents))]
    public interface IFixtureEvents : IAcwEvents<FixtureEvents, IAcwEventFilter>
    {
    }
}
