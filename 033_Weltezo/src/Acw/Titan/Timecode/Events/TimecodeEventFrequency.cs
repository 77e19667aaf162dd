namespace Weltezo.Acw.Titan.Timecode.Events
{
    /// <summary>
    /// Values for the timecode event service's EventFrequency (25 ms pulses skipped between sends).
    /// </summary>
    public static class TimecodeEventFrequency
    {
        /// <summary>Every pulse, so each change is sent as it comes.</summary>
        public const int Transmitted = 0;
    }
}
