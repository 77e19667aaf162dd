/*
 * Event arguments that carry a collection of track trigger change data, which is read and replaced
 * through one virtual property.
 */
using System;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Timeline.Events;

namespace Weltezo.Acw.Titan.Clients
{
    public class TimelineTrackTriggerChangedEventArgs : System.EventArgs
    {
        private AcwEventDataCollection<TimelineTrackTriggerChangedData> triggerStates;
        /// <summary>
        /// The setter stores whatever it is given, null included, without checks.
        /// </summary>
        public virtual AcwEventDataCollection<TimelineTrackTriggerChangedData> TriggerStates
        {
            get { return triggerStates; }
            set { triggerStates = value; }
        }
    }
}
