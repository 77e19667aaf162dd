/*
 * Passes timecode timer change data to event handlers through one settable property that holds a
 * collection of per-timer records.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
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
        
        /// <summary>
        /// Stays null until the setter runs, because nothing here gives it a starting value, so
        /// handlers should check it before use.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timecode.Events.TimecodeTimerChangedData> timecodeTimerStates;
        
        /// <summary>
        /// Virtual, so a derived class may replace both accessors.
        /// </summary>
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timecode.Events.TimecodeTimerChangedData> TimecodeTimerStates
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
