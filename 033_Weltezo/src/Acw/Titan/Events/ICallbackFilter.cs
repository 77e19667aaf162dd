namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// filters events that are being processed by the server in order to notify the
    /// client. event data can be modified before the client receives it. the source event data
    /// is not modified.
    /// </summary>
    public interface ICallbackFilter<TEventId>
    {
        /// <summary>
        /// Takes the client, so the decision can differ between subscribers of the same event.
        /// </summary>
        bool NotifyClient(IAcwEventNotify<TEventId> client, TEventId eventId, Weltezo.Acw.Events.AcwEventData data);
    }
}
