namespace Weltezo.Acw
{
    /// <summary>
    /// Simple interface to ensure that a item has a valid Id associated with it
    /// The Id will be used for MV purposes
    /// </summary>
    public interface IAcwIdEntity
    {
        /// <summary>
        /// Integer identity of the item.
        /// </summary>
        int Id { get; }
    }
}
