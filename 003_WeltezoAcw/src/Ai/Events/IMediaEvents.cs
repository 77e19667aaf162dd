using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Ai.Events
{
    /// <summary>
    /// Media event service: subscribers get MediaEvents back through INotifyMediaEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyMediaEvents))]
    public interface IMediaEvents : IAcwEvents<MediaEvents, IAcwEventFilter>
    {
    }
}
