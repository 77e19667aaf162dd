/*
 * Action modes: None, Manuel, Auto, or Manuel still in process.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum ActionMode
    {
        None = 0,
        Manuel = 1,
        Auto = 2,
        ManuelInProcess = 3
    }
}
