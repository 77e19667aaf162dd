/*
 * Three group handling options for fanning, valued 0 to 2.
 */
namespace Weltezo.Titan.Controllers.Editor.Programmer.Fan
{
    public enum FanGroupOptions
    {
        IgnoreGroups,
        FanGroupAsFixture,
        FanWithinGroup
    }
}
