/*
 * Bitmap stretch modes; None and Native share value 0, so they are the same value and cannot be
 * told apart at run time.
 */
namespace Weltezo.Branolia.Titan
{
    #region GraphicStretchMode

    /// <summary>
    /// Stretchmode of the Bitmap
    /// </summary>
    public enum BranoliaGraphicStretchMode
    {
        None            = 0,
        Native          = 0,
        Fill            = 1,
        Uniform         = 2,
        UniformToFill   = 3,
        FillWidth       = 4,
        FillHeight      = 5
    }

    #endregion
}
