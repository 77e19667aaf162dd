/*
 * Handles playback speed and cue-level edits for the Titan controller, and declares the delegate
 * types, enum and event-argument classes used around it. Cue lookups read the programmer's current
 * ids or a given pair from TitanCueLibrary. Blocked-shape and effect-multiplier edits send one
 * library call under a freshly created token. Speed writes clamp the value, pick the BPM or
 * TemporyBPM property from a user setting, send it to the library, then copy the same value into
 * the local playback info. TapTempo registers one callback per playback in tapBuffer and passes
 * each tap's timestamp to it after converting it to server time.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;

#endregion

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Playbacks", DefaultHandle = "playbackHandle")]
    public partial class PlaybackController : DistributedController,
                                              IHandleFunctionProvider,
                                              ITitanController,
                                              IDisposable
    {
        /// <summary>
        /// Static but not readonly or const, so any code can reassign this identifier at runtime.
        /// </summary>
        public static string EditTimesMaskId = "EditTimes";

        internal PlaybackCueInformation GetProgrammerInfo()
        {
            // With no current programmer ids there is nothing to look up, so callers get null and
            // must check for it.
            if (Programmers.CurrentProgrammerIds.IsEmpty)
                return null;

            return TitanCueLibrary.GetPlaybackCue(Programmers.CurrentProgrammerIds.PlaybackId, Programmers.CurrentProgrammerIds.CueId);
        }

        /// <summary>
        /// Unlike the parameterless overload, this does no empty check and looks up whatever pair
        /// it is given.
        /// </summary>
        internal PlaybackCueInformation GetProgrammerInfo(AcwProgrammerIdPair programmerIdPair)
        {
            return TitanCueLibrary.GetPlaybackCue(programmerIdPair.PlaybackId, programmerIdPair.CueId);
        }

        public void CachePlaybackCueFixtureInfo(PlaybackCueHandle cue)
        {
            CueController.CacheCueFixtureInfo(cue);
        }

        [MenuAction("SetCueBlockedShape", "Set Blocked Shape {0}", false, MenuAPIVisibility.SurfaceAsync)]
        public void SetCueBlockedShape(int playbackId,
                                       int cueId,
                                       int shapeId,
                                       bool blocked)
        {
            // Wraps the single id in a one-element sequence so both menu actions share the same
            // add or remove path.
            SetCueBlockedShapes(playbackId, cueId, shapeId.ToEnumerable(), blocked);
        }

        [MenuAction("SetCueBlockedShapes", "Set Blocked Shapes {0}", false, MenuAPIVisibility.SurfaceAsync)]
        public void SetCueBlockedShapes(int playbackId,
                                        int cueId,
                                        IEnumerable<int> shapeIds,
                                        bool blocked)
        {
            try
            {
                // The context description is annotated with "On" or "Off" before the library call,
                // matching the direction of the change.
                if (blocked == true)
                    ActionScript.AnnotateContextDescription("On");
                else
                    ActionScript.AnnotateContextDescription("Off");

                // Each call makes its own token, so the whole add or remove of all given shapes
                // goes through one token.
                var token = Session.CreateToken();

                if (blocked == true)
                    TitanCueLibrary.AddBlockedShapesToPlaybackCue(token, new AcwPlaybackIdPair(playbackId, cueId), shapeIds);
                else
                    TitanCueLibrary.RemoveBlockedShapesFromPlaybackCue(token, new AcwPlaybackIdPair(playbackId, cueId), shapeIds);
            }
            catch (CommunicationException ex)
            {
                // Only CommunicationException is caught; it is logged as a warning and swallowed,
                // so the menu action returns normally. Any other exception type still propagates.
                ExceptionManager.LogException(ex,
                                              TraceEventType.Warning);
            }
        }

        [MenuAction("SetEffectSpeedMultiplier", null, false, MenuAPIVisibility.SurfaceAsync)]
        public void SetPlaybackEffectSpeedMultiplier(Handle handle,
                                                     float level)
        {
            // Handles that are not PlaybackHandle are ignored without error.
            var playbackHandle = handle as PlaybackHandle;

            if (playbackHandle == null)
                return;

            // The token is scoped to this playback and this property, and carries a readable
            // description of the edit.
            var token = Session.CreatePropertyEditToken(playbackHandle.PlaybackId,
                                                        PlaybackProperties.PlaybackEffectSpeedMultiplier,
                                                        "Set Playback Effect Speed Multiplier");

            // The level is passed through unclamped, unlike the BPM setters below.
            var property = new TitanProperty<PlaybackProperties>(PlaybackProperties.PlaybackEffectSpeedMultiplier,
                                                                 level);

            TitanCueLibrary.SetPlaybackPropertyValue(token,
                                                     playbackHandle.PlaybackId,
                                                     property);
        }

        public bool UseTemporarySpeed
        {
            // Read from the provider on every access, so a change to the user setting affects the
            // next speed write. True routes writes to TemporyBPM, false to BPM.
            get { return Provider.GetPropertyBoolean("UserSettings.UseTemporaryChaseSpeed"); }
        }

        public void SetPlaybackSpeed(AcwTransactionToken token,
                                     float value,
                                     int playbackId)
        {
            // Clamps to the range 0 to 3600. For example, 5000 becomes 3600 and -10 becomes 0.
            if (value > 3600)
                value = 3600;

            if (value < 0)
                value = 0;

            // The server-side value is written first, then mirrored locally with the already
            // clamped value.
            TitanCueLibrary.SetPlaybackPropertyValue(token,
                                                     playbackId,
                                                     new TitanProperty<PlaybackProperties>(
                                                         UseTemporarySpeed
                                                             ? PlaybackProperties.TemporyBPM
                                                             : PlaybackProperties.BPM,
                                                         (float)value));

            UpdateLocalPlaybackSpeed(value, playbackId);
        }

        public void SetPlaybackSpeedAndSync(AcwTransactionToken token,
                                            float value,
                                            int playbackId,
                                            DateTime timeStamp)
        {
            // Same 0 to 3600 clamp as SetPlaybackSpeed, so both paths store identical ranges.
            if (value > 3600)
                value = 3600;

            if (value < 0)
                value = 0;

            // Instead of choosing the property itself, this passes the temporary-speed flag and
            // the timestamp to the library call.
            TitanCueLibrary.SetPlaybackSpeedAndSync(token,
                                                    playbackId,
                                                    value,
                                                    timeStamp,
                                                    UseTemporarySpeed);
            
            UpdateLocalPlaybackSpeed(value, playbackId);
        }

        /// <summary>
        /// Mirrors a speed write into the cached playback info so local state matches without a
        /// round trip. It writes the same field the callers chose: TemporyBpm or Bpm, depending on
        /// UseTemporarySpeed.
        /// </summary>
        private void UpdateLocalPlaybackSpeed(float value, int playbackId)
        {
            // set value locally
            var playback = GetPlaybackInfo(GetPlaybackHandle(playbackId, true, true));

            // If the playback or its info cannot be resolved, the local mirror is skipped
            // silently. The server write has already been sent.
            if (playback != null && playback.PlaybackInfo != null)
            {
                if (UseTemporarySpeed)
                {
                    playback.PlaybackInfo.TemporyBpm = value;
                }
                else
                {
                    playback.PlaybackInfo.Bpm = value;
                }

                // Raises the playback's self-update notification so observers see the new speed.
                playback.OnSelfUpdated();
            }
        }

        [MenuAction("TapTempo", "Adjust Playback Speed", false, MenuAPIVisibility.SurfaceAsync)]
        public void TapTempo(Handle handle,
                             DateTime panelTimeStamp)
        {
            var playbackHandle = handle as PlaybackHandle;

            if (playbackHandle != null)
            {
                // The callback is registered only on the first tap for a Titan id, seeded with the
                // playback's current Bpm. Later taps reuse it.
                if (!tapBuffer.Contains(playbackHandle.TitanId))
                {
                    tapBuffer.Add(playbackHandle.TitanId, playbackHandle.Info.PlaybackInfo.Bpm,
                        (int id, double bpm, DateTime time) =>
                        {
                            // time is already in server time.
                        var playbackInfo = GetPlaybackInfo(GetPlaybackHandle(id, true, true));

                            // Playbacks whose speed source is a speed master have the tapped bpm
                            // applied to that master, not to the playback itself.
                            if (playbackInfo.PlaybackInfo.SpeedSource.Type == AcwMasterType.speedMaster)
                            {
                            // if linked to masterspeed send a masterspeed update instead
                            mastersController.SetAndSyncMaster(playbackInfo.PlaybackInfo.SpeedSource, bpm, time);
                            }
                            else
                            {
                            // update playback speed accordingly
                            var token = Session.CreatePropertyEditToken(id, PlaybackProperties.BPM, null);
                                // The bpm is cast to float here, then clamped and mirrored locally
                                // inside SetPlaybackSpeedAndSync.
                                SetPlaybackSpeedAndSync(token, (float)bpm, id, time);
                            }

                        });
                }

                // Every tap, including the one that registered the callback, is recorded with its
                // panel time converted to server time. That is why the callback treats its time as
                // server time.
                tapBuffer.Tap(playbackHandle.TitanId, Session.ConvertLocalTimeToServerTime(panelTimeStamp));
            }
        }

        /// <summary>
        /// The delegate signature returns an EventPropergation value for a handle and a cue number.
        /// </summary>
        public delegate EventPropergation AppendOrInsertPlaybackStepItemHandleHandler(Handle handle, float cueNumber);

        public delegate Handle ConvertPlaybackHandler(Handle handle);

        public delegate void FloatIEnumerableHandler(IEnumerable<PlaybackCueHandle> selection, float value);

        public delegate float GetNextStepHintHandler(Handle playbackHandle);

        public delegate void HandlePropertyBoolHandler(Handle handle, string propertyId, bool flag);

        public delegate bool HandleTestHandler(Handle handle);

        public delegate void IndexHandlePropertyHandler(int index, Handle handle, string propertyId);

        public delegate void IntHandleHandler(int id, Handle handle);

        public delegate List<MenuItem> MenuItemsStringHandleFloatHandler(string str, Handle handle, float f);

        public delegate void MergePlaybackCueHandler(Handle firstHandle, bool updateOnly);

        public delegate void MergePlaybackCueIfMatchedHandler(Handle firstHandle, Handle secondHandle, bool updateOnly);

        private delegate void PlaybackCueHandleHandler(PlaybackCueHandle cueHandle);

        private delegate EventPropergation QuickBuildPlaybacksHandler(string group, List<int> indexList, Handle destHand);

        /// <summary>
        /// The explicit values 0, 1 and 2 fix each action's underlying integer independently of
        /// member order.
        /// </summary>
        public enum RecordStepActions
        {
            Append = 0,
            Insert = 1,
            Overwrite = 2,
        }

        public delegate void SteppedPlaybackCueHandler(Handle handle, float cueNumber);

        public delegate void SteppedPlaybackCueOptionsHandler(Handle handle, float cueNumber, bool updateOnly);

        public delegate void SteppedPlaybackCuePropertyHandler(Handle handle, float cueNumber, string propertyId);

        public delegate void SteppedPlaybackCueRangeHandler(Handle handle, float startCueNumber, float endCueNumber);

        public delegate void StoreCueHandler(string group, int index, bool updateOnly);

        public delegate bool TestHandler();

        public delegate void UpdatePlaybackCuesHandler(IEnumerable<Handle> handles, bool replace, bool updateOnly);
    }

    /// <summary>
    /// Carries a single PlaybackHandle. It is set in the constructor but remains publicly settable
    /// afterwards.
    /// </summary>
    public class PlaybackHandleEventArgs : EventArgs
    {
        public PlaybackHandle PlaybackHandle { get; set; }

        public PlaybackHandleEventArgs(PlaybackHandle playbackHandle)
        {
            this.PlaybackHandle = playbackHandle;
        }
    }

    /// <summary>
    /// Has no constructor, so the id and playback type are filled in through the property setters.
    /// Until then they hold their default values.
    /// </summary>
    public class PlaybackEventArgs : EventArgs
    {
        public int PlaybackId { get; set; }
        public AcwPlaybackType Type { get; set; }
    }
}
