/*
 * Patch filter: show all, or only items whose attribute behaviour changed.
 */
namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    public enum SelectedBehaviourFilter
    {
        All = 0,
        AnyAttributeBehaviourChanged = 1
    }
}
