/*
 * Event contract for tracking data changes; TrackingDataEventsClient implements it and raises the
 * event.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyTrackingDataEventsEvents {
        event EventHandler<TrackingDataChangedEventArgs> TrackingDataChanged;
    }
}
