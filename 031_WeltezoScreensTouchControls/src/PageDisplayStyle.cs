/*
 * Page display style: compact, normal, large, or simple.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PageDisplayStyle
    {
        Compact = 0,
        Normal = 1,
        Large = 2,
        Simple = 3
    }
}
