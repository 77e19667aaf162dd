using System;

using Weltezo.Branolia;
using Weltezo.Branolia.Events;
using Weltezo.Branolia.Titan.Timeline.Events;

namespace Weltezo.Branolia.Titan.Clients
{
    public class TimelineTrackTriggerChangedEventArgs : System.EventArgs
    {
        private BranoliaEventDataCollection<TimelineTrackTriggerChangedData> triggerStates;
        /// <summary>
        /// Assigned unchecked and never initialized, so readers may see the default value.
        /// </summary>
        public virtual BranoliaEventDataCollection<TimelineTrackTriggerChangedData> TriggerStates
        {
            get { return triggerStates; }
            set { triggerStates = value; }
        }
    }
}
