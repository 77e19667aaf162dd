using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.FadeProcessing.Events
{
    /// <summary>
    /// Fade engine event service: subscribers get FadeEngineEvents back through INotifyFadeEngineEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyFadeEngineEvents))]
    public interface IFadeEngineEvents : IAcwEvents<FadeEngineEvents, IAcwEventFilter>
    {
    }
}
