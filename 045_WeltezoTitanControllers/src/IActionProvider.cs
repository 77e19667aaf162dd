namespace Weltezo.Titan.Controllers
{
    /// <summary>
    ///Defines a type which can register itself as an action provider.
    /// </summary>
    public interface IActionProvider
    {
        /// <summary>
        /// Registers this provider's interfaces.
        /// </summary>
        void RegisterInterfaces();
    }
}
