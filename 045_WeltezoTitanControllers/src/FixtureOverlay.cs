/*
 * Overlay modes valued 0 to 2, with Off as the default.
 */
namespace Weltezo.Titan.Controllers
{
    public enum FixtureOverlay
    {
        Off,
        Translucent,
        On
    }
}
