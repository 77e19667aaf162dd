using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PhysicalInformation.Events
{
    /// <summary>
    /// Physical information event service: subscribers get PhysicalInformationEvents back through INotifyPhysicalInformationEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPhysicalInformationEvents))]
    public interface IPhysicalInformationEvents : IAcwEvents<PhysicalInformationEvents, IAcwEventFilter>
    {
    }
}
