/*
 * Numbers intensity master properties; Scale is pinned to 1, so 0 names no property.
 */
namespace Weltezo.Acw.Titan
{
    public enum IntensityMasterProperties
    {
        Scale = 1
    }
}
