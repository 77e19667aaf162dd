using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PixelMapper
{
    /// <summary>
    /// Pixel mapper event service: subscribers get PixelMapperEvents back through INotifyPixelMapperEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPixelMapperEvents))]
    public interface IPixelMapperEvents : IAcwEvents<PixelMapperEvents, IAcwEventFilter>
    {
    }
}
