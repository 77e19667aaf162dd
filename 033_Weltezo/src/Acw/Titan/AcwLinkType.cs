namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a cue follows the one before it.
    /// </summary>
    public enum AcwLinkType
    {
        Go,
        Manual,
        Follow,
        None,
        NextCue,
        FollowOnEnd,
        AcwLinkType_WithLinkFrom,
        AcwLinkType_WithLinkTo,
        AcwLinkType_AfterLinkFrom,
        Beat,
        WaitForGo,
        AfterPrevious,
        WithPrevious,
        As_PB
    }
}
