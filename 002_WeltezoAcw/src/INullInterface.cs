namespace Weltezo.Acw
{
    /// <summary>
    /// Empty callback contract: a client description with it has no callback events.
    /// </summary>
    public interface INullInterface
    {
    }
}
