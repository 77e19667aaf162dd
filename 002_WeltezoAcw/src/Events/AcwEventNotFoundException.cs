/*
 * Signals an event id that is not registered. The events service wraps it in a FaultException so
 * the id and message reach the client.
 */
using System;

namespace Weltezo.Acw.Events
{
    [Serializable]
    public class AcwEventNotFoundException : Exception
    {
        private string eventId = string.Empty;

        public AcwEventNotFoundException()
        {
        }

        public AcwEventNotFoundException( string eventId, string message )
            : base( message )
        {
            EventId = eventId;
        }

        public string EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
    }
}
