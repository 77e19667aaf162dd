/*
 * Kinds of fixture range end stop, with Unused (0) as the default value.
 */
namespace Weltezo.Titan.Controllers.CommandParser
{
    public enum FixtureRangeEndStop
    {
        Unused,
        Single,
        Index,
        First,
        Last
    }
}
