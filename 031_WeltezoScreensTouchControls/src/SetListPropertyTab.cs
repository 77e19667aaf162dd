/*
 * Set list property tabs: notes or the macros workspace.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum SetListPropertyTab
    {
        Notes = 0,
        MacrosWorkspace = 1
    }
}
