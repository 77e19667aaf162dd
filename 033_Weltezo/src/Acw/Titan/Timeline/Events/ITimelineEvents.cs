using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    /// <summary>
    /// Timeline event service: subscribers get TimelineEvents back through INotifyTimelineEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyTimelineEvents))]
    public interface ITimelineEvents : IAcwEvents<TimelineEvents, IAcwEventFilter>
    {
    }
}
