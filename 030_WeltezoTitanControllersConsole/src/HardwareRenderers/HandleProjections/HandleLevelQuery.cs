/*
 * Computes the fader value a handle gives in a given fader mode, without a renderer, by
 * implementing each per-type branch of TitanHandleQuery. The values follow the fader renderers:
 * playback level (0 while inactive), effect speed capped at 1, chase crossfade, cue list manual
 * crossfade, group level divided by a handle master's scale, inverted master level, fixture preset
 * level and timeline fader level. Modes a handle type does not support throw
 * NotImplementedException. An empty handle gives null and a keyframe handle gives 0.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.HandleProjections
{
    public class HandleLevelQuery : TitanHandleQuery<float?, HandleFaderMode>
    {
        /// <summary>
        /// Manual crossfade position returned when the cue list is inactive or nothing has been
        /// captured.
        /// </summary>
        private const float ManualCrossfadeDefaultPosition = 1f;

        protected override float? RunChaseHandle(ChaseHandle handle, ChaseStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Crossfade:
                    return information.XFade;
                default:
                    // Chase modes other than crossfade go through the playback branch, so level
                    // and effect speed work and any other mode throws.
                    return RunPlaybackHandle(handle, information, data);
            }
        }

        protected override float? RunCueListHandle(CueListHandle handle, CueListStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.ManualCrossfade:
                    return CalculateManualCrossfadeFaderLevel(handle, information);
                default:
                    return RunPlaybackHandle(handle, information, data);
            }
        }

        protected override float? RunEmptyHandle(HandleReference handle, HandleFaderMode data) => null;

        protected override float? RunFixtureHandle(FixtureHandle handle, FixtureStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Level:
                    return information.FixtureInfo?.PresetLevel;
                default:
                    throw new NotImplementedException($"The fader mode {data} has not been implemented for handle type {handle.GetType().Name}");
            }
        }

        protected override float? RunGroupHandle(GroupHandle handle, GroupStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Level:
                    // With a handle master of scale 0.5, a level of 0.3 reads as 0.6; other master
                    // types leave the level unchanged.
                    return information.Level / (information.GroupInfo.MasterInfo.Type == AcwGroupMasterType.Handle ? information.GroupInfo.MasterInfo.Scale : 1f);
                default:
                    throw new NotImplementedException($"The fader mode {data} has not been implemented for handle type {handle.GetType().Name}");
            }
        }

        protected override float? RunMasterHandle(MasterHandle handle, MastersStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Level:
                    // An inverted master with a fader level of 0.2 reads as 0.8.
                    return handle.MasterLevelInverted ? 1f - information.FaderLevel : information.FaderLevel;
                default:
                    throw new NotImplementedException($"The fader mode {data} has not been implemented for handle type {handle.GetType().Name}");
            }
        }

        /// <summary>
        /// Memory handles have no branch of their own and are treated as plain playbacks.
        /// </summary>
        protected override float? RunMemoryHandle(MemoryHandle handle, MemoryStateInfo information, HandleFaderMode data) => RunPlaybackHandle(handle, information, data);

        protected override float? RunPlaybackHandle(PlaybackHandle handle, PlaybackStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Level:
                    if (!handle.Active)
                    {
                        return 0f;
                    }

                    return information.LivePlaybackInfo?.Level;
                case HandleFaderMode.EffectSpeed:
                    // The null-conditional covers a null information object as well as missing
                    // playback info; either gives null.
                    if (information?.PlaybackInfo == null)
                    {
                        return null;
                    }

                    // The multiplier is clamped at 1, so a multiplier of 3 reads as 1.
                    return Math.Min(information.PlaybackInfo.PlaybackEffectSpeedMultiplier, 1f);
                default:
                    throw new NotImplementedException($"The fader mode {data} has not been implemented for handle type {handle.GetType().Name}");
            }
        }

        protected override float? RunTimelineHandle(TimelineHandle handle, TimelineStateInfo information, HandleFaderMode data)
        {
            switch (data)
            {
                case HandleFaderMode.Level:
                    return information.FaderLevel;
                default:
                    throw new NotImplementedException($"The fader mode {data} has not been implemented for handle type {handle.GetType().Name}");
            }
        }

        /// <summary>
        /// Keyframe handles return 0 for every mode, including modes that throw for other handle
        /// types.
        /// </summary>
        protected override float? RunKeyframeHandle(KeyFrameHandle handle, KeyFrameStateInfo info, HandleFaderMode data) => 0f;

        /// <summary>
        /// Static, so it can be called without a query instance; the handle is used only for its
        /// Active flag.
        /// </summary>
        public static float? CalculateManualCrossfadeFaderLevel(PlaybackHandle handle, CueListStateInfo info)
        {
            if (handle.Active == false)
            {
                return ManualCrossfadeDefaultPosition;
            }

            // Entering, Mid and Exiting cues return the live cue progress once captured for manual
            // crossfade. Any other state, or missing info, ends at the default position.
            switch (info?.LivePlaybackInfo?.MultipleCuesLiveCueState ?? LiveCueState.Empty)
            {
                case LiveCueState.Entering:
                case LiveCueState.Mid:
                    if (info.LivePlaybackInfo.PreviouslyCapturedForManualCrossfade)
                    {
                        return info?.LivePlaybackInfo.CueProgress;
                    }

                    break;
                case LiveCueState.Exiting:
                    if (info.LivePlaybackInfo.PreviouslyCapturedForManualCrossfade)
                    {
                        return info?.LivePlaybackInfo.CueProgress;
                    }

                    break;
            }

            return ManualCrossfadeDefaultPosition;
        }
    }
}
