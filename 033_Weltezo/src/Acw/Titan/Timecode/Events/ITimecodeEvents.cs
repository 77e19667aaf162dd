using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timecode.Events
{
    /// <summary>
    /// Timecode event service: subscribers get TimecodeEvents back through INotifyTimecodeEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyTimecodeEvents))]
    public interface ITimecodeEvents : IAcwEvents<TimecodeEvents, IAcwEventFilter>
    {
    }
}
