/*
 * Show library items shown either as a grid or as buttons.
 */
namespace Weltezo.Screens.Touch.Controls.ShowLibraryDisplay
{
    public enum ShowLibraryItemsViewMode
    {
        ItemsGrid = 0,
        ItemsButtons = 1
    }
}
