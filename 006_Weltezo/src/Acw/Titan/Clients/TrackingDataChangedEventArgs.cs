/*
 * Event arguments for TrackingDataChanged, holding the playback event data collection that
 * TrackingDataEventsClient receives in its callback and assigns just before raising the event.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.Playbacks.Events;
    
    
    public class TrackingDataChangedEventArgs : EventArgs {
        
        private AcwEventDataCollection<PlaybackEventData> trackingDataEvent;
        
        /// <summary>
        /// Plain read-write property with no validation, so whatever reference is assigned, null
        /// included, is returned unchanged.
        /// </summary>
        public virtual AcwEventDataCollection<PlaybackEventData> TrackingDataEvent {
            get {
                return this.trackingDataEvent;
            }
            set {
                this.trackingDataEvent = value;
            }
        }
    }
}
