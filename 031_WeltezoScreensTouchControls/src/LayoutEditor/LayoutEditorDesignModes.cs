/*
 * Layout editor interaction: select only, or select and move items.
 */
namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public enum LayoutEditorDesignModes
    {
        SelectOnly = 0,
        SelectAndMove = 1
    }
}
