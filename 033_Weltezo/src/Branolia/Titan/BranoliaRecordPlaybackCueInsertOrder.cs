/*
 * Cue insert positions start at 1, so the default value 0 names no member.
 */
namespace Weltezo.Branolia.Titan
{
    public enum BranoliaRecordPlaybackCueInsertOrder
    {
        Append = 0x1,
        After = 0x2,
        Before = 0x3,
    }
}
