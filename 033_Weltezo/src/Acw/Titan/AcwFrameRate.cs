namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Timecode frame rates; AcwFrameRateConverter gives their frames per second.
    /// </summary>
    public enum AcwFrameRate
    {
        Fps24,
        Fps25,
        Fps29DF,
        Fps30,
        Fps44,
        Fps60,
        Fps100,
        Fps1000,
        Fps240,
        FrameRate60DropFrame,
    }
}
