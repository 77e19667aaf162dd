/*
 * Number styles start at 1, so no member is 0.
 */
namespace Weltezo.Titan.Controllers
{
    public enum NumberStyleOptions
    {
        Precise = 1,
        Rounded,
        Dynamic
    }
}
