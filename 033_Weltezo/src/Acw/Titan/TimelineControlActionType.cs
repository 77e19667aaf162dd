/*
 * Nine values, numbered 0 to 8 in order; inserting one renumbers those after it.
 */
namespace Weltezo.Acw.Titan
{
    public enum TimelineControlActionType
    {
        PreloadFadingIn,
        FadingInPlayback,
        FadingInCue,
        Active,
        FadingOut,
        ReleaseFadingOut,
        Finished,
        FinishedActive,
        InitialValues
    }
}
