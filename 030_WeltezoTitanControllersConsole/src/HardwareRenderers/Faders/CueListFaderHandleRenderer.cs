/*
 * Shows a cue list handle on a hardware fader. Level mode defers to the playback renderer, except
 * when the cue list's level control is set to being the live fader; then it returns null instead
 * of a level. Manual crossfade mode moves the fader with the live cue's progress once the playback
 * has been captured for a manual crossfade. Otherwise the fader is parked at the default position.
 * The manual crossfade steps follow HandleLevelQuery.CalculateManualCrossfadeFaderLevel case for
 * case.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class CueListFaderHandleRenderer : PlaybackFaderHandleRenderer<CueListHandle, CueListStateInfo>
    {
        /// <summary>
        /// Fader position reported when there is no captured manual crossfade to show.
        /// </summary>
        private const float ManualCrossfadeDefaultPosition = 1f;

        public CueListFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, CueListHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        protected override float? CalculateLevelModeValue()
        {
            // When the fader itself is the cue list's live level control, null is returned rather
            // than the live level.
            if (Info.CueListInfo.LevelControl == AcwCueListFaderControl.BeingLiveFader)
            {
                return null;
            }
            return base.CalculateLevelModeValue();
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.ManualCrossfade:
                    return CalculateManualCrossfadeFaderLevel();
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }

        protected float? CalculateManualCrossfadeFaderLevel()
        {
            // An inactive cue list returns 1 directly, the same value as
            // ManualCrossfadeDefaultPosition.
            if (BoundHandleT.Active == false)
            {
                return 1f;
            }

            // A missing Info or LivePlaybackInfo becomes LiveCueState.Empty, which matches no case
            // and falls through to the default position. For example, Mid with progress 0.35, once
            // captured, returns 0.35.
            switch (Info?.LivePlaybackInfo?.MultipleCuesLiveCueState ?? LiveCueState.Empty)
            {
                case LiveCueState.Entering:
                case LiveCueState.Mid:
                    if (Info.LivePlaybackInfo.PreviouslyCapturedForManualCrossfade)
                    {
                        return Info?.LivePlaybackInfo.CueProgress;
                    }

                    break;
                case LiveCueState.Exiting:
                    if (Info.LivePlaybackInfo.PreviouslyCapturedForManualCrossfade)
                    {
                        return Info?.LivePlaybackInfo.CueProgress;
                    }

                    break;
            }

            return ManualCrossfadeDefaultPosition;
        }
    }
}
