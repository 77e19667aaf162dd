namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Options for firing a palette.
    /// </summary>
    [System.Flags]
    public enum FireFlags
    {
        None = 0,
        Instant = 1
    }
}
