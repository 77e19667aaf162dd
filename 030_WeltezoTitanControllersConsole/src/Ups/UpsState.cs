namespace Weltezo.Titan.Controllers.Console.Ups
{
    /// <summary>
    /// Values rise with severity, from Ok at 0 to Critical at 3. The default is Ok. Disconnected:
    /// no UPS state known (the status display before any report).
    /// </summary>
    public enum UpsState
    {
        Ok,
        Warning,
        Low,
        Critical,
        Disconnected
    }
}
