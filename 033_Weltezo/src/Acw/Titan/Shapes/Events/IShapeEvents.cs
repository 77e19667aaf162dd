using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes.Events
{
    /// <summary>
    /// Shape event service: subscribers get ShapeEvents back through INotifyShapeEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyShapeEvents))]
    public interface IShapeEvents : IAcwEvents<ShapeEvents, IAcwEventFilter>
    {
    }
}
