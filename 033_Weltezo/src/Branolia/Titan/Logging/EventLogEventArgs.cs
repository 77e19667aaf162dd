using System;

namespace Weltezo.Branolia.Titan.Logging
{
    /// <summary>
    /// Carries only the message id, not the message text.
    /// </summary>
    public class EventLogEventArgs : EventArgs
    {
        /// <summary>
        /// ID of a single log message in the current log buffer
        /// </summary>
        public Guid LogId { get; set; }
    }
}
