namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a playback flashes.
    /// </summary>
    [System.Flags]
    public enum AcwFlashOptions
    {
        NormalFlash = 0,
        TimedFlash = 1,
        ShouldCrossfade = 2,
        AlwaysLPC = 4
    }
}
