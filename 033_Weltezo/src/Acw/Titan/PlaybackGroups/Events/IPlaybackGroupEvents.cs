using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PlaybackGroups.Events
{
    /// <summary>
    /// Playback group event service: subscribers get PlaybackGroupEvents back through INotifyPlaybackGroupEvents.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPlaybackGroupEvents))]
    public interface IPlaybackGroupEvents : IAcwEvents<PlaybackGroupEvents, IAcwEventFilter>
    {
    }
}
