/*
 * Filter factory kinds from None (0) to AllTypes (3).
 */
namespace Weltezo.Titan.Controllers
{
    public enum PlaybackViewFilterFactoryType
    {
        None,
        All,
        Times,
        AllTypes
    }
}
