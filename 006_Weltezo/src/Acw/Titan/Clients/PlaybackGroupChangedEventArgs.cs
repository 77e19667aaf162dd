/*
 * Carries the collection of playback-group change records from one change notification, so that
 * handlers of the events client's PlaybackGroupChanged event receive it through the standard
 * EventHandler pattern.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.PlaybackGroups.Events;
    
    
    public class PlaybackGroupChangedEventArgs : System.EventArgs {
        
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupChangedData> playbackGroupStates;
        
        public PlaybackGroupChangedEventArgs() {
        }
        
        /// <summary>
        /// Virtual and settable; the events client builds these args with the parameterless
        /// constructor and fills this property before raising the event.
        /// </summary>
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupChangedData> PlaybackGroupStates {
            get {
                return this.playbackGroupStates;
            }
            set {
                this.playbackGroupStates = value;
            }
        }
    }
}
