namespace Weltezo.Screens.Layout.Wpf
{
    /// <summary>
    /// The order that items can appear in an item collection while in a screen menu.
    /// </summary>
    public enum ItemOrder
    {
        /// <summary>
        /// As the zero value, FirstItem is the default for an unset ItemOrder.
        /// </summary>
        FirstItem,
        MiddleItem,
        LastItem
    }
}
