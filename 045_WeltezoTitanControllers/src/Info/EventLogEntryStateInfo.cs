using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Event log entry state information.
    /// </summary>
    public class EventLogEntryStateInfo : StateInfo
    {
        /// <summary>
        /// Gets/sets the log entry.
        /// </summary>
        /// <value>The log entry.</value>
        public AcwEventLogEntry LogEntry { get; set; }
    }
}
