namespace Weltezo.Titan.Controllers.HandleSelection
{
    /// <summary>
    /// Supplies the order limit.
    /// </summary>
    public interface IOrderDelegate
    {

        /// <summary>
        /// Gets the maximum order that can be used on a context fixture.
        /// </summary>
        /// <returns>The max order.</returns>
        float GetMaxOrder();
    }
}
