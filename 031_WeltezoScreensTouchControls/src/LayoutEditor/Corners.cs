/*
 * Corner identifiers for the layout editor, numbered 0 to 3 from TopLeft.
 */
namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public enum Corners
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3
    }
}
