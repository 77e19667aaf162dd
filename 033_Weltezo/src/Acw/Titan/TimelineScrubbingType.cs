/*
 * Three values; None is 0, so a fresh field defaults to it.
 */
namespace Weltezo.Acw.Titan
{
    public enum TimelineScrubbingType
    {
        None,
        Forwards,
        Backwards
    }
}
