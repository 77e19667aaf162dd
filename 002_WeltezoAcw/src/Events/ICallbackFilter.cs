/*
 * Lets an event notify the client itself; returning true skips the default OnEvent.
 */
namespace Weltezo.Acw.Events
{
    public interface ICallbackFilter<TEventId>
    {
        bool NotifyClient( IAcwEventNotify<TEventId> client, TEventId eventId, AcwEventData data );
    }
}
