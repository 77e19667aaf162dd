using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// DMX event service: subscribers get DmxEvents back through INotifyDmxEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyDmxEvents))]
    public interface IDmxEvents : IAcwEvents<DmxEvents, IAcwEventFilter>
    {
    }
}
