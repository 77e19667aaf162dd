using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
    /// <summary>
    /// Master event service: subscribers get MasterEvents back through INotifyMasterEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyMasterEvents))]
    public interface IMasterEvents : IAcwEvents<MasterEvents, IAcwEventFilter>
    {
    }
}
