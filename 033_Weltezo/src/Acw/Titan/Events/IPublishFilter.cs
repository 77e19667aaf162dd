using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// filter to catch new events at the publishing stage. this filter is not implemented
    /// by default and may be added at a later date.
    /// </summary>
    public interface IPublishFilter
    {
        /// <summary>
        /// The result comes back only through the return value; neither argument is passed by ref.
        /// </summary>
        AcwEventData Publishing(AcwEventData newValue, AcwEventData existingEventData);
    }
}
