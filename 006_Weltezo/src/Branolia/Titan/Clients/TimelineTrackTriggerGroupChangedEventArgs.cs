using System;

using Weltezo.Branolia;
using Weltezo.Branolia.Events;
using Weltezo.Branolia.Titan.Timeline.Events;

namespace Weltezo.Branolia.Titan.Clients
{
    public class TimelineTrackTriggerGroupChangedEventArgs : System.EventArgs
    {
        private BranoliaEventDataCollection<TimelineTriggerGroupChangedData> triggerGroupStates;
        /// <summary>
        /// Neither initialized nor checked, so readers see the default until a sender assigns it.
        /// </summary>
        public virtual BranoliaEventDataCollection<TimelineTriggerGroupChangedData> TriggerGroupStates
        {
            get { return triggerGroupStates; }
            set { triggerGroupStates = value; }
        }
    }
}
