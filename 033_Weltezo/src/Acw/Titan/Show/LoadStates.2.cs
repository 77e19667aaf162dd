#pragma warning disable 1591
namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// Explicit values keep the state numbers stable on the wire.
    /// </summary>
    public enum LoadStates
    {
        NoShow = 0,

        Loading = 1,

        Loaded = 2,

        NewShow = 3,

        StartupShowFailed = 4, 

        RequiredTitanNetNodesUnavailable = 5,

        RequiredTitanNetNodesUnavailableForStartup = 6
    }
}
#pragma warning restore 1591
