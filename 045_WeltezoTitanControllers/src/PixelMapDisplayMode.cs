/*
 * Pixel map display modes, with Auto (0) as the default.
 */
namespace Weltezo.Titan.Controllers
{
    public enum PixelMapDisplayMode
    {
        Auto,
        Accuracy,
        Performance
    }
}
