/*
 * Option sets for the programmer fan: how groups are handled and where the fan's midpoint lies.
 */
namespace Weltezo.Titan.Controllers.Editor.Programmer.Fan
{
    public enum FanGroupOptions
    {
        IgnoreGroups,
        FanGroupAsFixture,
        FanWithinGroup
    }

    public enum FanMidPointOptions
    {
        First,
        Middle,
        Last,
        Custom
    }
}
