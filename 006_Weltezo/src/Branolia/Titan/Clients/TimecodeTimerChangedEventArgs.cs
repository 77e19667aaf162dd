namespace Weltezo.Branolia.Titan.Clients
{
    using Weltezo.Branolia;
    using Titan;
    using Titan.Timecode;
    using Titan.Timecode.Events;
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// Holds a collection of per-timer change records so one notification can report several timers
    /// at once.
    /// </summary>
    public class TimecodeTimerChangedEventArgs : System.EventArgs
    {
        
        private Weltezo.Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Timecode.Events.TimecodeTimerChangedData> timecodeTimerStates;
        
        public virtual Weltezo.Branolia.Events.BranoliaEventDataCollection<Weltezo.Branolia.Titan.Timecode.Events.TimecodeTimerChangedData> TimecodeTimerStates
        {
            get
            {
                return this.timecodeTimerStates;
            }
            set
            {
                this.timecodeTimerStates = value;
            }
        }
    }
}
