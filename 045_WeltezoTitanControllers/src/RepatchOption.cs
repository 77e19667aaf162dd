/*
 * Two repatch choices: RepatchFixture (0) and SwapFixture (1).
 */
namespace Weltezo.Titan.Controllers
{
    public enum RepatchOption
    {
        RepatchFixture,
        SwapFixture
    }
}
