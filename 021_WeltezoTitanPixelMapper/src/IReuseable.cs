namespace Weltezo.Titan.PixelMapper
{
    /// <summary>
    /// An object that goes back to a pool when it is done with: Reset returns it to its first
    /// state, ready to be handed out again.
    /// </summary>
    public interface IReuseable
    {
        void Reset();
    }
}
