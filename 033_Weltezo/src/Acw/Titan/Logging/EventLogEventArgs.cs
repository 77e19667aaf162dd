/*
 * Event arguments carrying a single Guid that identifies a log.
 */
using System;

namespace Weltezo.Acw.Titan.Logging
{
    public class EventLogEventArgs : EventArgs
    {
        #region Properties
        
        public Guid LogId { get; set; }

        #endregion
    }
}
