/*
 * Outcomes of loading a playback; NotLoaded is zero and the default.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaLoadPlaybackResults

    public enum BranoliaLoadPlaybackResults
    {
        NotLoaded       = 0,
        Loaded          = 1,
        AlreadyLoaded   = 2
    }

    #endregion
}
