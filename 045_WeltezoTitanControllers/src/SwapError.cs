/*
 * Swap results: NoError is 0 and OverlappedFixture is 1.
 */
namespace Weltezo.Titan.Controllers
{
    public enum SwapError
    {
        NoError,
        OverlappedFixture
    }
}
