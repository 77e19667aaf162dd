using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes
{
    /// <summary>
    /// Key-frame shape event service: subscribers get KeyFrameShapeEvents back through INotifyKeyFrameShapesEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyKeyFrameShapesEvents))]
    public interface IKeyFrameShapesEvents : IAcwEvents<KeyFrameShapeEvents, IAcwEventFilter>
    {
    }
}
