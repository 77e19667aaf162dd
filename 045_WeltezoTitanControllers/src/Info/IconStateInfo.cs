namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base class for state information representing an icon.
    /// </summary>
    public abstract class IconStateInfo : StateInfo
    {
        /// <summary>
        /// Gets the icon identifier.
        /// </summary>
        /// <value>The icon identifier.</value>
        public abstract string IconId { get; }
    }
}
