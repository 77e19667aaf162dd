/*
 * Two pixel mapper events: one for live state changes, one for structure changes.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyPixelMapperEventsEvents {
        event EventHandler<PixelMapperLiveStateChangedEventArgs> PixelMapperLiveStateChanged;
        event EventHandler<PixelMapperStructureChangedEventArgs> PixelMapperStructureChanged;
    }
}
