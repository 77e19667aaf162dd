/*
 * Mask states valued 0 to 3; IncludeAll and Exclude are pinned to 1 and 3 explicitly.
 */
namespace Weltezo.Titan.Controllers
{
    public enum MaskStates
    {
        Include,
        IncludeAll = 1,
        IncludeProgrammer,
        Exclude = 3
    }
}
