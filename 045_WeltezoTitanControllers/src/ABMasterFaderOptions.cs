/*
 * Lists the AB master fader commit modes; AutoCommitAndInvert is pinned to 3, so no member has the
 * value 2.
 */
namespace Weltezo.Titan.Controllers
{
    public enum ABMasterFaderOptions
    {
        ManualCommit,
        AutoCommit,
        AutoCommitAndInvert = 3
    }
}
