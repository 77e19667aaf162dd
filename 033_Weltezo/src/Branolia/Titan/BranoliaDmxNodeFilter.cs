/*
 * Lists three filters for DMX nodes; Available is value zero and so the default.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaDmxNodeFilter
    
    /// <summary>
    /// Extensible Enumeration
    /// </summary>
    public enum BranoliaDmxNodeFilter
    {
        Available,
        Connected,
        All
    }

    #endregion
}
