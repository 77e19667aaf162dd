namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Source a timecode timer follows.
    /// </summary>
    public enum AcwTimecodeSource
    {
        None,
        Off,
        Internal,
        Clock,
        Smpte,
        Midi,
        Winamp,
        Custom
    }
}
