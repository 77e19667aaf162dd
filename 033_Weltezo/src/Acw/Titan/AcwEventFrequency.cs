namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Values for an event service's EventFrequency: the number of 25 ms pulses it skips between
    /// sends.
    /// </summary>
    public static class AcwEventFrequency
    {
        /// <summary>A send every 100 ms at most.</summary>
        public const int Max100Per10Seconds = 3;
    }
}
