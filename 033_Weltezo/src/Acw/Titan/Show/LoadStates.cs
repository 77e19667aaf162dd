/*
 * Show load and save states; values 0 to 6 are explicit and the rest count on, so LoadingNoControl
 * is 7 and LoadFailed is 12.
 */
namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// Specifies the current state of the Show
    /// </summary>
    public enum LoadStates
    {
        NoShow = 0,
        Loading = 1,
        Loaded = 2,
        NewShow = 3,
        StartupShowFailed = 4,
        RequiredTitanNetNodesUnavailable = 5,
        RequiredTitanNetNodesUnavailableForStartup = 6,
        LoadingNoControl,
        LoadingTitanNetError,
        WaitingOnOtherApp,
        SavingShow,
        SavingShowToDevice,
        LoadFailed,
    }
}
