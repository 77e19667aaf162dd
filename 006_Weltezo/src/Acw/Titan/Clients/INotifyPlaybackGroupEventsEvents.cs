/*
 * Event contract for a changed playback group, passing PlaybackGroupChangedEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyPlaybackGroupEventsEvents {
        event EventHandler<PlaybackGroupChangedEventArgs> PlaybackGroupChanged;
    }
}
