/*
 * Three player events: player data changes, play head changes and status changes, each carrying
 * typed arguments.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyPioneerDJEventsEvents {
        event EventHandler<PlayerDataChangedEventArgs> PlayerDataChanged;
        event EventHandler<PlayHeadChangedEventArgs> PlayHeadChanged;
        event EventHandler<StatusChangedEventArgs> StatusChanged;
    }
}
