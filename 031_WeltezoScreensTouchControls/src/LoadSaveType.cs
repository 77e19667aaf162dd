/*
 * Kind of show load or save under way, from a new show to show file loads.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum LoadSaveType
    {
        None = 0,
        NewShow = 1,
        LoadingShow = 2,
        LoadingOldShow = 3,
        LoadShowFile = 4,
        LoadShowFileAndStaticParameters = 5
    }
}
