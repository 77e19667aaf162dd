/*
 * Page display arrangement: single page, unfolded, or set list.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PageDisplayMode
    {
        Page = 0,
        Unfold = 1,
        SetList = 2
    }
}
