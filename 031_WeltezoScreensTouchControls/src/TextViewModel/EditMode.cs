/*
 * Text view model state: Edit or View; Edit is the zero default.
 */
namespace Weltezo.Screens.Touch.Controls.TextViewModel
{
    internal enum EditMode
    {
        Edit = 0,
        View = 1
    }
}
