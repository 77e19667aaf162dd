/*
 * Ways a new show can come about, from startup and shutdown to loads, wipes, merges and defaults;
 * NoNewShowType is the default 0.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum AcwNewShowType
    {
        NoNewShowType,
        StartupNewShow,
        ShutdownNewShow,
        LoadShowNewShow,
        WipeAllNewShow,
        CheckNewShow,
        MergeNewShow,
        ClearShow,
        DefaultShow,
        BlindDefaultShow,
        New,
        NewShow,
        NewUsingStartupItems,
        RestoreShutdown,
        WaitForNewShow,
        Permanent,
    }
}
