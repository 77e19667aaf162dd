using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// interface for filtering events. when the server pushes new events to the client,
    /// a filter object can be defined in order to determine if the client should be
    /// notified of the change.
    /// </summary>
    public interface IAcwEventFilter
    {
        /// <summary>
        /// Returning false means the client is not notified of this event data.
        /// </summary>
        bool AllowData(AcwEventData eventData);
    }
}
