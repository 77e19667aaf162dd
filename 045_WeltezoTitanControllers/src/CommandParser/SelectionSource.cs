/*
 * Selection sources, with None (0) as the default value.
 */
namespace Weltezo.Titan.Controllers.CommandParser
{
    public enum SelectionSource
    {
        None,
        UserNumberRange,
        CurrentSelection,
        HandleRange,
        DmxRange
    }
}
