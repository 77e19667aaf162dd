/*
 * Lists the states a live cue can report, from unloaded through manual, automatic, paused and
 * stopped fades to completion.
 */
namespace Weltezo.Acw.Titan
{
    public enum LiveCueState
    {
        None,
        Unloaded,
        FadeManual,
        FadeAuto,
        FadePaused,
        FadeStopped,
        Complete,
        CompleteLinkPending,
        CapturedState,
        LeftCue,
        LiveLinkLoading,
        RightCueAtSpeed,
        RightCueload,
        Empty,
        Entering,
        Mid,
        Exiting,
        MixOut,
    }
}
