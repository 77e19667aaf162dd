/*
 * Kill-point choices for playback groups; None is value 0 and so the default.
 */
namespace Weltezo.Acw.Titan.PlaybackGroups
{
    public enum AcwPlaybackGroupKillPoint
    {
        None,
        OnLoad,
        OnFadeComplete,
        Level
    }
}
