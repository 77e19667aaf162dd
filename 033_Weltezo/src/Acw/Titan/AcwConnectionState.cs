namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The hub's answer to a client that connects.
    /// </summary>
    public enum AcwConnectionState
    {
        Accepted,
        Rejected
    }
}
