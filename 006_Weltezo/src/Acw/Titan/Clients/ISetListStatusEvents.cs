/*
 * Two set list events: the set list was updated, or a track was.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

public interface ISetListStatusEvents {
        event EventHandler<SetListUpdatedEventArgs> SetListUpdated;
        event EventHandler<TrackUpdatedEventArgs> TrackUpdated;
    }
}
