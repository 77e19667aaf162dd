/*
 * A per-subscription test deciding whether a published value reaches the client.
 */
namespace Weltezo.Acw.Events
{
    public interface IAcwEventFilter
    {
        bool AllowData( AcwEventData eventData );
    }
}
