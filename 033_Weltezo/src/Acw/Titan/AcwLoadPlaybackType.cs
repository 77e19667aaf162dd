namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a playback is loaded onto a handle.
    /// </summary>
    public enum AcwLoadPlaybackType
    {
        ReloadWhenStartingFromZero,
        DontReload,
        LoadNoLevelChange,
        LoadNoRelease,
        LoadNoReleaseLoadLevel,
        fromStateRecall
    }
}
