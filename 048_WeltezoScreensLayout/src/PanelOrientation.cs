namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// An enumeration of the directions than can have the potential to scroll 
    /// </summary>
    public enum PanelOrientation
    {
        /// <summary>
        /// Scroll horizontally (normal)
        /// </summary>
        Row,

        /// <summary>
        /// Scroll vertically (normal)
        /// </summary>
        Column
    }
}
