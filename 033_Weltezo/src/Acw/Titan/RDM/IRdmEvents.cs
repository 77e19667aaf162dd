using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.RDM
{
    /// <summary>
    /// RDM event service: subscribers get RdmEvents back through INotifyRdmEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyRdmEvents))]
    public interface IRdmEvents : IAcwEvents<RdmEvents, IAcwEventFilter>
    {
    }
}
