namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Severity of a reported problem.
    /// </summary>
    public enum AcwTraceEventType
    {
        Information,
        Warning,
        Error
    }
}
