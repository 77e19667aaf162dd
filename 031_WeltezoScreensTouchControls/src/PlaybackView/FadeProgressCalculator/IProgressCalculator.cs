/*
 * Computes how far each phase of a cue fade has progressed at a given fade position: delay in,
 * delay out, fade in and fade out. Later phases also take the timings of earlier ones, so fade out
 * needs all four properties. The playback state is set beforehand through CueStateInfo.
 */
namespace Weltezo.Screens.Touch.Controls.PlaybackView.FadeProgressCalculator
{
    using System;
    using Titan.Controllers.Info;

    public interface IProgressCalculator
    {
        PlaybackStateInfo CueStateInfo { get; set; }

        double CalculateDelayInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel delay);

        double CalulateDelayOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn);

        double CalulateFadeInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayIn);

        double CalulateFadeOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeOut, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn);
    }
}
