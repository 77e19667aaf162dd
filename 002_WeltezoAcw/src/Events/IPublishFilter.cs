/*
 * Merges a newly published value into the value already pending for its event.
 */
namespace Weltezo.Acw.Events
{
    public interface IPublishFilter
    {
        AcwEventData Publishing( AcwEventData newValue, AcwEventData existingEventData );
    }
}
