/*
 * Base fader renderer for playback handles. The static GetRenderer factory picks the cue list,
 * chase or plain playback renderer by the handle's runtime type. The renderer hooks the playback
 * level-changed event on incoming state info and unhooks it on outgoing info, and each event
 * triggers a fader update filtered to the changed mode. Level mode reads the live playback level,
 * effect speed is capped at 1, and a latch-state change clears the origin client id before
 * updating.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class PlaybackFaderHandleRenderer<THandle, TInfo> : FaderHandleRenderer<PlaybackHandle, PlaybackStateInfo>
        where THandle : Handle
        where TInfo : StateInfo
    {
        /// <summary>
        /// Latched state seen at the previous update; null before the first update or while no
        /// handle is bound.
        /// </summary>
        private bool? lastLatchState;

        protected PlaybackFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, PlaybackHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }
        
        protected override void OutgoingStateInfo(PlaybackStateInfo info)
        {
            base.OutgoingStateInfo(info);
            base.Info.PlaybackLevelChanged -= OnPlaybackLevelChanged;
        }

        protected override void IncomingStateInfo(PlaybackStateInfo info)
        {
            base.IncomingStateInfo(info);
            base.Info.PlaybackLevelChanged += OnPlaybackLevelChanged;
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.Level:
                    // An inactive playback shows 0 without calling CalculateLevelModeValue, so the
                    // cue list override is bypassed too.
                    if (BoundHandleT.Active == false)
                    {
                        return 0f;
                    }

                    return CalculateLevelModeValue();
                case HandleFaderMode.EffectSpeed:
                    var speedMultiplier = base.Info.PlaybackInfo?.PlaybackEffectSpeedMultiplier;
                    if (!speedMultiplier.HasValue)
                    {
                        return null;
                    }

                    // Multipliers above 1 are clamped: 2.5 shows as 1, while 0.4 stays 0.4.
                    return Math.Min(speedMultiplier.Value, 1f);
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }

        protected virtual float? CalculateLevelModeValue() => base.Info.LivePlaybackInfo?.Level;

        protected virtual void OnPlaybackLevelChanged(object sender, PlaybackFaderLevelChangedEventArgs e)
        {
            // Passes false for forceChange and passes the event's change type on as the fader mode
            // filter.
            UpdateFaderLevels(e.ClientId, false, e.ChangeType);
        }

        public override void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
        {
            var previousLatchState = lastLatchState;
            // If the latch state differs from the last update, the origin client id is replaced
            // with Empty. This includes the first update with a bound handle, because the stored
            // state starts as null.
            if (previousLatchState != BoundHandleT?.Latched)
            {
                clientIdOfOrigin = AcwClientId.Empty;
            }
            
            base.UpdateFaderLevels(clientIdOfOrigin, forceChange, faderModeFilter);
            lastLatchState = BoundHandleT?.Latched;
        }

        protected virtual new TInfo Info => base.Info as TInfo;

        public static Weltezo.Titan.Controllers.HandleObserver.IHandleRenderer
            GetRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, PlaybackHandle handle, HardwareOutputConnection outputRenderer)
        {
            // A CueListHandle or ChaseHandle gets its specialised renderer. Anything else,
            // including null (which no type pattern matches), gets the plain playback renderer.
            switch (handle)
            {
                case CueListHandle cueListHandle:
                    return new CueListFaderHandleRenderer(groupView, location, cueListHandle, outputRenderer);
                case ChaseHandle chaseHandle:
                    return new ChaseFaderHandleRenderer(groupView, location, chaseHandle, outputRenderer);
                default:
                    return new PlaybackFaderHandleRenderer<PlaybackHandle, PlaybackStateInfo>(groupView, location, handle, outputRenderer);
            }
        }
    }
}
