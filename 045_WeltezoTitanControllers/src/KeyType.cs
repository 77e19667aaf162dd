/*
 * Key types valued from Flash (0) to Any (5).
 */
namespace Weltezo.Titan.Controllers
{
    public enum KeyType
    {
        Flash,
        Swop,
        Black,
        Touch,
        SelectTouch,
        Any
    }
}
