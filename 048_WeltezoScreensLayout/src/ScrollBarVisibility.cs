namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// An enumeration of the scrollbar visibility.
    /// </summary>
    public enum ScrollBarVisibility
    {
        /// <summary>
        /// The scrollbar is visible if the layout requires it
        /// </summary>
        Auto,

        /// <summary>
        /// Don't show the scrollbar but allow the space to be used
        /// </summary>
        Hidden,

        /// <summary>
        /// The scrollbar is not allowed and the scrolling is control disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// The scrollbar is always shown
        /// </summary>
        Visible
    }
}
