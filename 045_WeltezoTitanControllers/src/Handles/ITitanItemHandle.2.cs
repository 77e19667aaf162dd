namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Implemented by a handle type that refers to an individual Titan entry which has a number of unique features, most notably it's ID
    /// </summary>
    public interface ITitanItemHandle<TId>
    {
        /// <summary>
        /// This is the handle's ID in Titan, typed by TId.
        /// </summary>
        TId TitanId { get; }
    }
}
