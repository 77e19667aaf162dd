/*
 * An event filter that lets every event value through, whatever it holds.
 */
namespace Weltezo.Acw.Events
{
    public class AcwAllowAllEventFilter : IAcwEventFilter
    {
        public bool AllowData( AcwEventData eventData )
        {
            return true;
        }
    }
}
