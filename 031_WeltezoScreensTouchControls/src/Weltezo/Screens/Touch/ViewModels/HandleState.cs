/*
 * Display state of a handle: normal, active, highlighted, selected, preview states, or in
 * programmer.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    public enum HandleState
    {
        Normal = 0,
        Active = 1,
        Highlighted = 2,
        Selected = 3,
        PreviewSelected = 4,
        PreviewDeSelected = 5,
        PreviewInMarquee = 6,
        InProgrammer = 7
    }
}
