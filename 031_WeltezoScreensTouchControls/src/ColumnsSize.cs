/*
 * Column size steps, from Tiny at 0 up to Huge at 4.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum ColumnsSize
    {
        Tiny = 0,
        Small = 1,
        Normal = 2,
        Large = 3,
        Huge = 4
    }
}
