/*
 * Playback auto-connect choices valued 0 to 3; this is not a flags enum.
 */
namespace Weltezo.Titan.Controllers
{
    public enum AutoConnectPlaybacks
    {
        None,
        Chases,
        CueLists,
        Both
    }
}
