namespace Weltezo.Acw
{
    /// <summary>
    /// Remotable service that a client can ask whether it is still alive.
    /// </summary>
    public interface IAcwService
    {
        bool AcwAlive();
    }
}
