/*
 * State info that carries a single event log entry.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public class EventLogEntryStateInfo : StateInfo
    {
        public AcwEventLogEntry LogEntry
        {
            get;
            set;
        }
    }
}
