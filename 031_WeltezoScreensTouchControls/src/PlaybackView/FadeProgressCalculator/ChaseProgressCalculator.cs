/*
 * Works out progress fractions for chase playback, where a delay or fade can be marked Chase,
 * meaning it follows the chase tempo instead of a fixed time. Setting CueStateInfo caches the fade
 * and delay lengths from the chase's BPM and crossfade. Each override handles the Chase cases from
 * those cached values and passes every other case to the cue-list base calculations.
 */
using System;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.PlaybackView.FadeProgressCalculator
{
    public class ChaseProgressCalculator : CueListProgressCalculator
    {
        /// <summary>
        /// Cached seconds per step; both stay 0 until a ChaseStateInfo is assigned.
        /// </summary>
        private float fade;
        private float delay;

        private void CalculateTimes(PlaybackStateInfo stateInfo)
        {
            if (!(stateInfo is ChaseStateInfo chaseData)) return;

            // One beat lasts 60/BPM seconds, and fade is the XFade share of it. At 120 BPM with
            // XFade 0.5, the beat is 0.5 s, so fade is 0.25 s and delay is 0.25 s. At XFade 1.5,
            // fade is 0.75 s and the delay of −0.25 is clamped to 0.
            fade = 60f / chaseData.ChaseInfo.Bpm * chaseData.ChaseInfo.XFade;
            delay = 60f / chaseData.ChaseInfo.Bpm - fade;
            if (delay < 0) delay = 0;
        }

        public override PlaybackStateInfo CueStateInfo
        {
            set
            {
                // The base stores the value first. States that are not chase states leave the
                // cached times unchanged.
                base.CueStateInfo = value;
                CalculateTimes(value);
            }
        }

        public override double CalculateDelayInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel delayIn)
        {
            double result = 0;
            if (delayIn.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.Chase)
            {
                if (Double.IsNaN(delay)) return 0;

                // A zero delay with a non-zero position gives infinity, which counts as complete.
                // Zero over zero gives NaN, which falls through to the base calculation.
                result = fadePosition.TotalSeconds / delay;

                if (Double.IsInfinity(result)) return 1;

                if (!Double.IsNaN(result)) return result;
            }
            return base.CalculateDelayInProgress(fadePosition, delayIn);
        }

        public override double CalulateDelayOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel DelayOut, CueAcwTimePropertyViewModel DelayIn)
        {
            // Chase playback reports no delay-out progress.
            return 0;
        }

        public override double CalulateFadeInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayIn)
        {
            double result = 0;
            if (fadeIn.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.Chase)
            {
                if (Double.IsNaN(fade)) return 0;

                if (delayIn.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.Chase)
                {
                    // Progress starts once the chase delay has passed. With delay 0.25 s, fade
                    // 0.25 s and position 0.375 s, the result is 0.5. The result is not clamped.
                    result = (fadePosition.TotalSeconds - delay) / fade;
                }
                else if (delayIn.TimeValue.TotalSeconds >= 0)
                {
                    result = (fadePosition.TotalSeconds - delayIn.TimeValue.TotalSeconds) / fade;
                }

                if (Double.IsInfinity(result)) return 1;

                if (!Double.IsNaN(result)) return result;
            }
            else if (delayIn.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.Chase)
            {
                result = (fadePosition.TotalSeconds - delay) / fadeIn.TimeValue.TotalSeconds;
                if (Double.IsInfinity(result)) return 1;

                if (!Double.IsNaN(result)) return result;
            }
            return base.CalulateFadeInProgress(fadePosition, fadeIn, delayIn);
        }

        public override double CalulateFadeOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeOut, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn)
        {
            // A fade-out marked AsIn mirrors the fade-in progress.
            if (fadeOut.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.AsIn)
            {
                double fadeInResult = CalulateFadeInProgress(fadePosition, fadeIn, delayIn);
                if (!Double.IsNaN(fadeInResult)) return fadeInResult;
            }
            else if (fadeOut.TimeValue.TotalSeconds > 0)
            {
                // A timed fade-out is measured from the end of the chase delay when the delay-in
                // is Chase, and from the fixed delay-in otherwise.
                if (delayIn.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.Chase)
                {
                    var result = (fadePosition.TotalSeconds - delay) / fadeOut.TimeValue.TotalSeconds;

                    if (!Double.IsNaN(result)) return result;
                }
                else
                {
                    var result = (fadePosition.TotalSeconds - delayIn.TimeValue.TotalSeconds) / fadeOut.TimeValue.TotalSeconds;
                    if (!Double.IsNaN(result)) return result;
                }
            }
            return base.CalulateFadeOutProgress(fadePosition, fadeOut, fadeIn, delayOut, delayIn);
        }
    }
}
