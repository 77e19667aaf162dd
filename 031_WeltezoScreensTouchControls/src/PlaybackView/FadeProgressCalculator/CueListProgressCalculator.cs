/*
 * Turns a playback position into progress fractions for a cue's delay-in, delay-out, fade-in and
 * fade-out phases. Each method divides the time elapsed in its phase by the phase length. A length
 * of zero or less gives 0, except for the AsIn cases that borrow the matching "in" time. Results
 * are not clamped, so they can be negative before a phase starts and above 1 after it ends. The
 * chase calculator overrides these methods and falls back to them.
 */
using System;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.PlaybackView.FadeProgressCalculator
{
    public class CueListProgressCalculator : IProgressCalculator
    {
        /// <summary>
        /// Stored for subclasses; the calculations here do not read it.
        /// </summary>
        protected PlaybackStateInfo cueStateInfo;

        public virtual PlaybackStateInfo CueStateInfo
        {
            get => cueStateInfo;
            set => cueStateInfo = value;
        }

        public virtual double CalculateDelayInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel delay)
        {
            double result = 0;
            // Zero or negative delays report 0; a 2 s position in a 4 s delay gives 0.5.
            if (delay.TimeValue.TotalSeconds > 0)
            {
                var val = (fadePosition.TotalSeconds / delay.TimeValue.TotalSeconds);
                if (!Double.IsNaN(val)) result = val;
            }

            return result;
        }

        public virtual double CalulateDelayOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn)
        {
            double result = 0;
            if (delayOut.TimeValue.TotalSeconds > 0)
            {
                // Unlike the other calculations, this result is not checked for NaN.
                result = (fadePosition.TotalSeconds / delayOut.TimeValue.TotalSeconds);
            }
            else if (delayOut.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.AsIn)
            {
                if (delayIn.TimeValue.TotalSeconds > 0)
                {
                    result = (fadePosition.TotalSeconds / delayIn.TimeValue.TotalSeconds);
                }
            }
            return result;
        }

        public virtual double CalulateFadeInProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayIn)
        {
            double result = 0;
            if (fadeIn.TimeValue.TotalSeconds > 0)
            {
                // The fade starts after the delay-in: position 3 s, delay-in 1 s and fade-in 4 s
                // give (3 − 1) / 4 = 0.5. A position still inside the delay gives a negative
                // value.
                result = (fadePosition.TotalSeconds - delayIn.TimeValue.TotalSeconds) / fadeIn.TimeValue.TotalSeconds;
            }
            return result;
        }

        public virtual double CalulateFadeOutProgress(TimeSpan fadePosition, CueAcwTimePropertyViewModel fadeOut, CueAcwTimePropertyViewModel fadeIn, CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn)
        {
            double result = 0;
            if (fadeOut.TimeValue.TotalSeconds > 0)
            {
                // The fade-out is measured from the delay-out, or from the delay-in when the
                // delay-out is marked AsIn.
                var val = (fadePosition.TotalSeconds - GetCurrentDelayTime(delayOut, delayIn).TimeValue.TotalSeconds) / fadeOut.TimeValue.TotalSeconds;
                if (!Double.IsNaN(val)) result = val;
            }
            else if (fadeOut.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.AsIn)
            {
                // An AsIn fade-out takes its length from the fade-in; a fade-in of zero or less
                // leaves the result 0.
                if (fadeIn.TimeValue.TotalSeconds > 0)
                {
                    double val = 0;
                    // The AsIn branch below is reached only when the delay-out has negative
                    // TotalSeconds.
                    if (delayOut.TimeValue.TotalSeconds >= 0)
                    {
                        val = (fadePosition.TotalSeconds - delayOut.TimeValue.TotalSeconds) / fadeIn.TimeValue.TotalSeconds;
                    }
                    else if (delayOut.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.AsIn)
                    {
                        val = (fadePosition.TotalSeconds - delayIn.TimeValue.TotalSeconds) / fadeIn.TimeValue.TotalSeconds;
                    }
                    if (!Double.IsNaN(val)) result = val;
                }
            }

            return result;
        }

        /// <summary>
        /// A delay-out marked AsIn defers to the delay-in.
        /// </summary>
        protected CueAcwTimePropertyViewModel GetCurrentDelayTime(CueAcwTimePropertyViewModel delayOut, CueAcwTimePropertyViewModel delayIn)
        {
            if (delayOut.TimeValue == Weltezo.Acw.Titan.AcwTimeSpan.AsIn) return delayIn;
            return delayOut;
        }
    }
}
