/*
 * Progress states for a show-load step, None being the default 0.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum LoadShowProgressTypeState
    {
        None,
        NotStarted,
        Finished,
        FinishedWithWarning,
        FinishedWithError,
        InProgress
    }
}
