using System;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// This exception will be thrown if an attempt is made to subscribe
    /// to an event that does not exist.
    /// </summary>
    [Serializable]
    public class AcwEventNotFoundException : Exception
    {
        /// <summary>
        /// Store the eventId for later
        /// </summary>
        private string eventId = String.Empty;

        /// <summary>
        /// EventId stays the empty string in this form.
        /// </summary>
        public AcwEventNotFoundException()
        {

        }

        /// <summary>
        /// The event id is kept apart from the message, so the message need not include it.
        /// </summary>
        public AcwEventNotFoundException( string eventId, string message )
            : base( message )
        {
            this.EventId = eventId;
        }

        public string EventId { get { return this.eventId; } set { this.eventId = value; } }
    }
}
