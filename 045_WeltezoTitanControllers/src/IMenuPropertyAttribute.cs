namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// An attribute type whose implementation averages an attribute with a menu property 
    /// </summary>
    public interface IMenuPropertyAttribute : IAttribute
    {
        /// <summary>
        /// Fills the attribute's values.
        /// </summary>
        void Fill();
    }
}
