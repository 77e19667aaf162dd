using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{
    /// <summary>
    /// Pioneer DJ event service: subscribers get PioneerDJEvents back through INotifyPioneerDJEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPioneerDJEvents))]
    public interface IPioneerDJEvents : IAcwEvents<PioneerDJEvents, IAcwEventFilter>
    {
    }
}
