/*
 * Tempo units pinned to 1 and 2; no member is 0.
 */
namespace Weltezo.Titan.Controllers
{
    public enum TempoUnitsSettings
    {
        BPM = 1,
        Seconds = 2
    }
}
