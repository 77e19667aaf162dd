using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    /// <summary>
    /// Playback event service: subscribers get PlaybackEvents back through INotifyPlaybackEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPlaybackEvents))]
    public interface IPlaybackEvents : IAcwEvents<PlaybackEvents, IAcwEventFilter>
    {
    }
}
