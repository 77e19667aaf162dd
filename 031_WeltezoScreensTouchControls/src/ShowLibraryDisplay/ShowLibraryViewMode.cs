/*
 * Show library pages: library grid, mapping grid, user list, key profile list.
 */
namespace Weltezo.Screens.Touch.Controls.ShowLibraryDisplay
{
    public enum ShowLibraryViewMode
    {
        ShowLibraryGrid = 0,
        MappingGrid = 1,
        UserList = 2,
        KeyProfileList = 3
    }
}
