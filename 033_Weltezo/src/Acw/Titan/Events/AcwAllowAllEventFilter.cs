/*
 * Event filter that accepts every event data packet, always returning true.
 */
namespace Weltezo.Acw.Titan.Events
{
    public class AcwAllowAllEventFilter : IAcwEventFilter
    {
        public bool AllowData( AcwEventData eventData )
        {
            return true;
        }
    }
}
