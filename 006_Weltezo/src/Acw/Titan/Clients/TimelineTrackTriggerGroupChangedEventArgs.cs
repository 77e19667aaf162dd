/*
 * Event arguments that carry a collection of trigger group change data, which is read and replaced
 * through one virtual property.
 */
using System;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Timeline.Events;

namespace Weltezo.Acw.Titan.Clients
{
    public class TimelineTrackTriggerGroupChangedEventArgs : System.EventArgs
    {
        private AcwEventDataCollection<TimelineTriggerGroupChangedData> triggerGroupStates;
        /// <summary>
        /// Because the property is virtual, a subclass may override its getter or setter.
        /// </summary>
        public virtual AcwEventDataCollection<TimelineTriggerGroupChangedData> TriggerGroupStates
        {
            get { return triggerGroupStates; }
            set { triggerGroupStates = value; }
        }
    }
}
