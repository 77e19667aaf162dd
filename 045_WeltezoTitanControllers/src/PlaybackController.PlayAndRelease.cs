/*
 * Handles the menu actions that play, fire, load, kill and release playbacks, the quick-build cue
 * workflow, and the conversion of memories into cue lists or chases. Play requests go through
 * PlayPlayback. It runs a level-match test unless the handle is already matched, then either hands
 * cue lists to PlayCueList or calls LoadAndSetPlaybackLevel, which sets the level through
 * SetPlaybackLevel and loads through LoadPlayback. Kill and release update the handle's Playing,
 * Latched, IsMatched and StreamStateChange flags. They raise the deactivation events only when the
 * programmer's output stream is not AB. AddQuickBuildCue fills sourceQuickBuildPlaybacks, and
 * QuickBuildCue later consumes that set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers
{
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
	{
        #region Menu Functions

        [MenuAction("ReplacePlaybackQuickBuild", typeof(ItemHandleHandler))]
        public void ReplaceQuickBuildCue(Handle handle)
        {
            // Both edit properties get the result of the same cast, so a handle that is not a
            // PlaybackHandle yields null here.
            EditHandle = handle as PlaybackHandle;
            PlaybackEditHandle = EditHandle as PlaybackHandle;
        }

        /// <summary>
        /// Toggles each handle in the range in or out of the quick-build source set, and the
        /// highlight follows the membership.
        /// </summary>
        [MenuAction("AddQuickBuildCue", typeof(HandleRangeHandler))]
        public void AddQuickBuildCue(IEnumerable<Handle> handles)
        {
            foreach (var handle in handles)
            {
                // Get Playback Id
                var playbackId = 0;
                // A handle that is neither a memory nor a palette keeps id 0, so it toggles id 0
                // in the set. Palettes contribute their PaletteId in place of a playback id.
                if (handle as MemoryHandle != null)
                {
                    playbackId = ((MemoryHandle) handle).PlaybackId;
                }
                if (handle as PaletteHandle != null)
                {
                    playbackId = ((PaletteHandle) handle).PaletteId;
                }

                // This is a toggle, so a handle's id appearing twice cancels out. For example, if
                // id 5 appears twice in one range, it is added and then removed, and the highlight
                // ends cleared.
                if (!sourceQuickBuildPlaybacks.Contains(playbackId))
                {
                    sourceQuickBuildPlaybacks.Add(playbackId);
                    this.handleController.HighlightHandle(handle);
                }
                else
                {
                    sourceQuickBuildPlaybacks.Remove(playbackId);
                    this.handleController.ClearHighlight(handle);
                }
            }
        }

        /// <summary>
        /// Converts the collected source playbacks into the quick-build cue for the current
        /// programmers, restricted to the fixtures in the selection.
        /// </summary>
        [MenuAction("QuickBuildCue", "Quick Build Cue")]
        public void QuickBuildCue()
        {

            var token = this.Session.CreateToken(null);

            // Fixtures in Selection
			var fixtures = FixtureSelection.ContextSelection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation() { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();
            
            // The target is quickBuildCueId and the result type is always Memory. The source set
            // is passed exactly as AddQuickBuildCue left it.
            TitanCueLibrary.ConvertPlayback(token, Programmers.CurrentProgrammerIds, sourceQuickBuildPlaybacks, quickBuildCueId, fixtures, "" , AcwPlaybackType.Memory, this.Session.ClientId);
        }

        [MenuAction("ConvertToList", "Convert To List")]
        public Handle ConvertToCueList(Handle handle)
        {
            // Only memories can be converted. Any other handle type returns null without creating
            // a token.
            if (handle is MemoryHandle)
            {
                var token = this.Session.CreateScriptToken(null, false);
                return this.handleController.MutateHandle(token, handle,typeof(CueListHandle));
            }
            return null;
        }

	    public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
	    {
            // The direct cast throws InvalidCastException for anything but a MemoryHandle, so
            // callers must pass a memory.
            var memoryHandle = (MemoryHandle) sourceHandle;
            if (targetType == typeof (CueListHandle))
            {
                // The library creates the mutated playback and returns its id. The new handle
                // keeps the memory's group, page and index so it sits in the same slot.
                var playbackId = TitanCueLibrary.MutatePlayback(token, memoryHandle.PlaybackId, AcwPlaybackType.CueList, Session.ClientId);
                return new CueListHandle(memoryHandle.Group, memoryHandle.Page, memoryHandle.Index, playbackId);
            }
            if (targetType == typeof (ChaseHandle))
            {
                Int32 playbackId = TitanCueLibrary.MutatePlayback(token, memoryHandle.PlaybackId, AcwPlaybackType.Chase, Session.ClientId);
                return new ChaseHandle(memoryHandle.Group, memoryHandle.Page, memoryHandle.Index, playbackId);
            }
            // Only cue list and chase targets are handled, and any other target type raises
            // ArgumentException.
            throw new ArgumentException("Target Type not implemented");
	    }

        [MenuAction("ConvertToChase", "Convert To Chase")]
        public Handle ConvertToChase(Handle handle)
        {
            // Same gate as ConvertToCueList: non-memory handles return null.
            if (handle is MemoryHandle)
            {
                var token = this.Session.CreateScriptToken(null, false);
                return this.handleController.MutateHandle(token, handle, typeof(ChaseHandle));
            }
            return null;
        }        

        // 'returns true' if currently selected source* (Memory/CueList/Chase)is a dummy cue with no recalldata
        [MenuAction("IfDummyCueSelectPlayback", typeof(Func<IEnumerable<Handle>, Boolean>))]
        public bool IfDummyCueSelectPlayback(IEnumerable<Handle> handles)
        {
            if (handles == null)
            {
                return false;
            }

            // Only the first handle is inspected, and a non-cue handle or an empty sequence falls
            // through to false.
            var firstHandle = handles.FirstOrDefault() as PlaybackCueHandle;
            
            if (firstHandle != null)
            {
                // CueId 0 marks the dummy cue. For it, the owning playback is opened for edit when
                // its handle can be found.
                if (firstHandle.CueId == 0)
                {
                    // Get/Enter Edit Playback 
                    var playbackHandle = GetHandleFromId(firstHandle.PlaybackId);
                    if (playbackHandle != null)
                    {
                        this.EnterPlaybackEdit(playbackHandle);
                    }

                    // Return true for Cue enabled...
                    return true;
                }
            }

            return false;
        }

        [Obsolete("Use PlayPlayback instead")]
        [MenuAction("PlayCue", typeof(GroupItemLevelAdjustHandler))]
        public void PlayPlayback(string group, int playbackIndex, LevelAdjust level, float accuracy)
        {
            // If the slot holds no PlaybackHandle, null is passed on and the overload below does
            // nothing.
            var handle = handleController.GetHandle(@group, playbackIndex) as PlaybackHandle;
            PlayPlayback(handle, level, accuracy);
        }

        [MenuAction("PlayPlayback", typeof(HandleLevelAccuracyHandler))]
        public void PlayPlayback(Handle handle, LevelAdjust level, float accuracy)
        {
            // Non-playback handles are ignored entirely.
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                // The match test runs only until it first succeeds. After that IsMatched stays
                // true until a kill, a release or ForceLevelMatch clears it, so later fader moves
                // skip the test.
                if (!playbackHandle.IsMatched && level.Adjustment != AdjustmentType.Reset) // Do not level match when doing a reset
                {
                    //Perform Level Match Test
                    playbackHandle.IsMatched = TitanCueLibrary.IsPlaybackLevelMatched(playbackHandle.PlaybackId, level.Level, level.LastLevel, accuracy, Programmers.ABOutputStream);
                }

                // A reset always passes, whatever the match state.
                bool matchTestPassed = playbackHandle.IsMatched || level.Adjustment == AdjustmentType.Reset;
                
                // If CueList
                if (handle is CueListHandle)
                {
                    // Cue lists are dispatched on their fader mode, and the match result goes with
                    // them because Manual mode can proceed without it.
                    this.PlayCueList(handle, level, matchTestPassed);
                }
                else
                {
                    // An unmatched fader has no effect on non-cue-list playbacks.
                    if (!matchTestPassed) return;

                    // A resulting level of 0 on a loaded playback kills it, so pulling the fader
                    // to zero stops the playback.
                    if (LoadAndSetPlaybackLevel(playbackHandle, level, false) == 0)
                    {
                        if (TitanCueLibrary.IsLoaded(playbackHandle.PlaybackId, this.Programmers.ABOutputStream))
                        {
                            this.KillPlayback(handle);
                        }
                    }
                }
            }
        }

        [MenuAction("FirePlaybackAtLevel", (string)null, true)]
        public void FirePlaybackAtLevel(Handle handle, LevelAdjust level, bool alwaysRefire)
        {
            if (handle != null)
            {
                // Firing at level 0 is treated as a kill, and nothing is loaded.
                if (level.Level == 0)
                {
                    this.KillPlayback(handle);
                    return;
                }

                // With alwaysRefire, a cue list is killed first so the following load starts it
                // afresh.
                if (alwaysRefire && handle is CueListHandle)
                {
                    this.KillPlayback(handle);
                }

                // Call LoadPlayback
                this.LoadPlayback(handle, alwaysRefire ? AcwLoadPlaybackType.ReloadWhenStartingFromZero : AcwLoadPlaybackType.DontReload);

                // Call SetPlaybackLevel
                this.SetPlaybackLevel(handle, level);
            }
        }

        [MenuAction("ForceLevelMatch", typeof(Action<string, Int32, Boolean>))]
        public void ForceLevelMatch(String group, Int32 index, Boolean isMatched)
        {
            // Sets the match flag directly, bypassing the level-match test that PlayPlayback runs.
            var handle = handleController.GetHandle(@group, index) as PlaybackHandle;
            if (handle != null)
            {
                handle.IsMatched = isMatched;
            }
        }

        #endregion

         #region Events

        internal void OnPlaybackActivated(PlaybackHandle handle, bool localClient)
        {
            // Exceptions from listeners or the provider are logged and swallowed, so callers such
            // as LoadPlayback continue.
            try
            {
                InvalidateLivePlaybackCache();

                // Only the local client publishes the menu-level event. The .NET event below is
                // raised for every client.
                if (localClient)
                    Provider.BeginFireEvent(@"Playbacks.PlaybackActivated", new ActionParameter("PlaybackHandle", handle));

                // Copying to a local keeps an unsubscribe between the null check and the call from
                // causing a null invocation.
                var handler = this.PlaybackActivated;

                if (handler != null)
                    handler(this, new PlaybackHandleEventArgs(handle));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        internal void OnPlaybackDeactivated(PlaybackHandle handle, bool localClient, bool releaseHandle)
        {
            try
            {
                InvalidateLivePlaybackCache();

                // Local kill and release paths clear the latch before calling here. For remote
                // clients the latch is cleared in this branch instead.
                if (localClient)
                    Provider.BeginFireEvent(@"Playbacks.PlaybackDeactivated", new ActionParameter("PlaybackHandle", handle));
                else
                    ClearLatchPlayback(handle);

                var handler = this.PlaybackDeactivated;

                if (handler != null)
                    handler(this, new PlaybackHandleEventArgs(handle));

                // Kill and release pass true, which releases the handle that LoadPlayback held.
                if (releaseHandle)
                    handleController.ReleaseHeldHandle(handle);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public event EventHandler<PlaybackHandleEventArgs> PlaybackActivated;
        public event EventHandler<PlaybackHandleEventArgs> PlaybackDeactivated;
        
        /// <summary>
        /// Raised with the deleted playback id, whether or not a handle was mapped to it.
        /// </summary>
        public event EventHandler<EventArgs<Int32>> PlaybackDeleted;
        public void OnPlaybackDeleted(Int32 playbackId)
        {
            // Invalidate Live Cache
            InvalidateLivePlaybackCache();

            // Lookup Handle
            PlaybackHandle handle;
            // A mapped handle is released only when it sits in an unassigned group. Handles in
            // assigned groups stay in place.
            if (TitanIdToHandleMap.TryGetValue(playbackId, out handle))
            {
                // Try Release Handle
                if (UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group)) handleController.ReleaseHandle(null, handle);
            }

            var handler = this.PlaybackDeleted;
            if (handler != null) handler(this, new EventArgs<Int32>(playbackId));
        }

        public event EventHandler LiveCueChanged;
        public void OnLiveCueChanged()
        {
            var handler = this.LiveCueChanged;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }

        #endregion

        // Plays Playbacks+CueList
        private void PlayCueList(Handle handle, LevelAdjust level, bool matchTestPassed)
        {
            // A handle that is not a cue list does nothing here.
            var _handle = handle as CueListHandle;
            if (_handle != null)
            {
                var cueListInfo = _handle.Info;
                // Without cue list info the mode defaults to FlipFlop, and the list counts as not
                // loaded.
                var faderMode = AcwCueListFaderControl.FlipFlop;
                var alreadyLoaded = false;
                if (cueListInfo != null && cueListInfo.CueListInfo != null)
                {
                    faderMode = cueListInfo.CueListInfo.LevelControl;
                    alreadyLoaded = cueListInfo.CueListInfo.Loaded;
                }
     
                switch (faderMode)
                {
                    // Rubberband behaves like a plain playback: it needs a match, and it is killed
                    // when the level reaches 0 while loaded.
                    case AcwCueListFaderControl.Rubberband: // rubberband mode
                        if (!matchTestPassed) return;
                        if (LoadAndSetPlaybackLevel(_handle, level, false) == 0)
                        {
                            if (TitanCueLibrary.IsLoaded(_handle.PlaybackId, this.Programmers.ABOutputStream))
                            {
                                this.KillPlayback(_handle);
                            }
                        }
                        break;
                    case AcwCueListFaderControl.Manual: // manual xfade mode
                        // An already loaded list accepts fader moves without a match. An unloaded
                        // one must be matched first.
                        if (!alreadyLoaded && !matchTestPassed) return; // We don't load the Cue List into lower track unless the level has been matched
                        this.LoadPlayback(_handle, AcwLoadPlaybackType.DontReload);

                        // Check we are not at level zero instead of at 100%
                        var modLevelInfo = _handle.CheckLevelForManualInvert(level);

                        SetManualCrossfadeLevel(_handle, modLevelInfo);
                        break;
                    // FlipFlop needs a match, but the returned level is ignored, so reaching 0
                    // does not kill the list.
                    case AcwCueListFaderControl.FlipFlop:
                        if (!matchTestPassed) return;
                        this.LoadAndSetPlaybackLevel(_handle, level, false);
                        break;
                    default:
                        // Any fader mode outside the three handled ones raises an exception.
                        throw new ObvolinExpertPanelException("Unknown cue list fader mode");
                }
            }
        }

        [MenuAction("SetManualCrossfadeLevel")]
        public void SetManualCrossfadeLevel(Handle handle, LevelAdjust level)
        {
            var _handle = handle as PlaybackHandle;
            if (_handle != null)
            {
                // _handle is statically a PlaybackHandle, so this resolves to the overload below
                // and does not recurse.
                this.SetManualCrossfadeLevel(_handle, level);
            }
        }

        public void SetManualCrossfadeLevel(PlaybackHandle playback, LevelAdjust level)
        {
           // playback must not be null, because its PlaybackId is read without a check.
           TitanCueLibrary.SetPlaybackManualLevel(playback.PlaybackId, level, this.Session.ClientId, this.Programmers.ABOutputStream);
        }

        private void cueListController_PlaybackActivated(object sender, HandleEventArgs e)
        {
            // A cue list activation loads the playback without changing its level.
            LoadPlayback(e.Handle, AcwLoadPlaybackType.LoadNoLevelChange);
        }

        private void cueListController_CueListGo(object sender, HandleEventArgs e)
        {
            // A Go on a cue list records that list as the last fired playback.
            UpdateLastFiredPlaybackId(e.Handle);
        }

        public void LoadPlayback(Handle handle, AcwLoadPlaybackType loadType)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            bool streamStateChanged = false;
            if (playbackHandle != null)
            {
                // Blind handles always load to the Blind stream. All others follow the
                // programmer's current stream.
                var acwOutputStream = playbackHandle.Blind ? AcwOutputStream.Blind : Programmers.ABOutputStream;
                var loadResult = AcwLoadPlaybackResults.Loaded;
                
                bool hasBeenLoaded = playbackHandle.ABLoaded;
                // On the AB stream a playback that is already AB-loaded is not loaded again. It is
                // only held, and the result is forced to NotLoaded, so Playing ends up
                // false at the end of this method.
                if (acwOutputStream == AcwOutputStream.AB && hasBeenLoaded)
                {
                    loadResult = AcwLoadPlaybackResults.NotLoaded;
                    this.handleController.HoldHandle(playbackHandle);
                }
                else
                {
                    // Any result other than Loaded leaves the handle unheld and raises no
                    // activation.
                    loadResult = TitanCueLibrary.LoadPlayback(playbackHandle.PlaybackId, loadType, acwOutputStream, this.Session.ClientId);
                    if (loadResult == AcwLoadPlaybackResults.Loaded)
                    {
                        if (acwOutputStream == AcwOutputStream.AB) streamStateChanged = true;
                        this.handleController.HoldHandle(playbackHandle);
                        // Activation events fire only for live-track loads. A new play on
                        // the AB stream only marks the stream state change.
                        if (acwOutputStream != AcwOutputStream.AB) // Only live track
                        {
                            OnPlaybackActivated(playbackHandle, true);
                        }
                    }
                }

                // Any result except NotLoaded marks the handle as playing, not only Loaded.
                playbackHandle.Playing = loadResult != AcwLoadPlaybackResults.NotLoaded;

                // The stream state is recorded only when a fresh AB load succeeded.
                if (streamStateChanged)
                {
                    playbackHandle.StreamStateChange = AcwOutputStream.AB;
                }
            }
        }

        /// <summary>
        /// Sets the level first and returns that level, and the caller uses a 0 result to decide on
        /// a kill.
        /// </summary>
        private float LoadAndSetPlaybackLevel(PlaybackHandle handle, LevelAdjust level, bool reloadWhenLeavingZero)
        {
            var result = SetPlaybackLevel(handle, level);
            // For IncTo the load depends on the fader direction. For example, Level 0.5 with
            // LastLevel 0.3 loads, while 0.3 after 0.5 or a Level of 0 does not.
            if (level.Adjustment == AdjustmentType.IncTo)
            {
                if ((level.Level != 0) && (level.Level >= level.LastLevel))
                {
                    // Reload is requested only when reloading was asked for and the fader is
                    // leaving 0, meaning LastLevel is 0.
                    this.LoadPlayback(handle, reloadWhenLeavingZero && level.LastLevel == 0 ? AcwLoadPlaybackType.ReloadWhenStartingFromZero : AcwLoadPlaybackType.DontReload);
                }
            }
            else
            {
                // For other adjustments any nonzero resulting level loads the playback.
                if (result != 0)
                    this.LoadPlayback(handle, AcwLoadPlaybackType.DontReload);
            }

            return result;
        }
        
        [MenuAction("SetPlaybackLevel", typeof(ItemHandleLevelAdjustHandler))]
        public float SetPlaybackLevel(Handle srcHandle, LevelAdjust level)
        {
            var handle = srcHandle as PlaybackHandle;
            if (handle != null)
            {
                // Any level below 1 clears the latch before the new level is applied.
                if (level.Level < 1)
                {
                    handle.Latched = false;
                }
                
                // The client id pairs the session client with the handle's entity id.
                return TitanCueLibrary.SetPlaybackLevel(handle.PlaybackId, level, new AcwClientId(this.Session.ClientId, srcHandle.EntityId), this.Programmers.ABOutputStream);
            }
            // Non-playback handles report level 0.
            return 0;
        }

        [MenuAction("Preload", typeof(Action<Handle, AcwTimeSpan>))]
        public void PreloadPlayback(Handle handle, AcwTimeSpan time)
        {
            var _handle = handle as PlaybackHandle;
            if(_handle != null)
            {
                // The preload time is passed to the library in seconds.
                TitanCueLibrary.PreLoadPlayback(_handle.PlaybackId, time.TotalSeconds, this.Programmers.ABOutputStream);
            }
        }

        [MenuAction("KillPlayback", typeof(ItemHandleHandler))]
        public void KillPlayback(Handle handle)
        {
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                // Playing is cleared before the library kill, whatever the outcome of the kill.
                playbackHandle.Playing = false;

                ClearLatchPlayback(handle);
                // Kills use the master release time, the global release mask and the ReleaseToHome
                // setting.
                TitanCueLibrary.KillPlayback(playbackHandle.PlaybackId, this.MasterReleaseTime.TotalSeconds, globalReleaseMask.AcwAttributeMask, this.ReleaseToHome, this.Programmers.ABOutputStream, Session.ClientId);
                // Active is read after the library kill. A playback that is still active, or any
                // kill on the AB stream, raises no deactivation event and keeps IsMatched.
                if (!playbackHandle.Active && Programmers.ABOutputStream != AcwOutputStream.AB)
                {
                    // Clearing the match means the next fader move must pass the level-match test
                    // again.
                    playbackHandle.IsMatched = false;
                    OnPlaybackDeactivated(playbackHandle, true, true);
                }
                else
                {
                    if (Programmers.ABOutputStream == AcwOutputStream.AB)
                    {
                        // On the AB stream the change is only recorded as a stream state change. No
                        // listeners are told.
                        playbackHandle.StreamStateChange = AcwOutputStream.AB;
                    }
                }
            }
        }

	    [MenuAction("KillAllPlaybacks", typeof(VoidHandler), null, true)]
        public void KillAllPlaybacks()
        {
            // Each playback handle is killed in turn through KillPlayback, so each gets the same
            // flag and event handling.
            foreach (var playback in GetAllPlaybackHandles())
            {
                this.KillPlayback(playback);
            }
        }

        public AcwTimeSpan MasterReleaseTime
        {
            // The properties store their values in holder objects through Value, not in plain
            // fields.
            get { return masterReleaseTime.Value; }
            set { masterReleaseTime.Value = value; }
        }

        public Boolean ReleaseToHome
        {
            get { return releaseToHome.Value; }
            set { releaseToHome.Value = value; }
        }

        [MenuPropertyChanged("ReleaseToHome")]
        protected void ReleaseToHome_Changed(object sender, System.EventArgs a)
        {
            // Only changes authored by the user reach the library. Changes from other authors only
            // update the property.
            if (((ActionParameterChangedEventArgs)a).Author == MenuPropertyAuthorCredentials.User)
            {                
                TitanCueLibrary.SetReleaseToHome(ReleaseToHome);
            }
        }

        /// <summary>
        /// Priority used by ReleaseAllPlaybacks when allPlaybacks is false.
        /// </summary>
        public AcwDefaultPlaybackPriorities ReleasePriority
        {
            get { return releasePriority.Value; }
            set { releasePriority.Value = value; }
        }

        [MenuAction("ReleasePlayback", typeof(Action < Handle, AcwTimeSpan, Boolean>))]
        public void ReleasePlayback(Handle handle, AcwTimeSpan fadeTime, bool useMasterReleaseTime)
        {
            // A single release always uses MediumPriority.
            ReleasePlaybackInternal(handle, fadeTime, useMasterReleaseTime, AcwDefaultPlaybackPriorities.MediumPriority);
		}

        private void ReleasePlaybackInternal(Handle handle, AcwTimeSpan fadeTime, bool useMasterReleaseTime, AcwDefaultPlaybackPriorities priority)
        {
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                PlaybackStateInfo playbackInfo = playbackHandle.Info;
                // Handles without info, and timers, are skipped, so neither is ever released here.
                if (playbackInfo != null && playbackInfo.PlaybackInfo != null && playbackInfo.PlaybackInfo.Type != AcwPlaybackType.Timer)
                {
                    // Release uses tempReleaseMask, unlike kill, which uses the global mask.
                    if (TitanCueLibrary.ReleasePlayback(playbackHandle.PlaybackId, fadeTime.TotalSeconds, useMasterReleaseTime,
                        tempReleaseMask.AcwAttributeMask, true, ReleaseToHome, this.Programmers.ABOutputStream, priority, this.Session.ClientId))
                    {
                        // Handle state changes only when the library reports that the release took
                        // place.
                        playbackHandle.Playing = false;

                        ClearLatchPlayback(handle);
                        // Same outcome as in KillPlayback: a deactivation event only for inactive
                        // playbacks off the AB stream.
                        if (!playbackHandle.Active && Programmers.ABOutputStream != AcwOutputStream.AB)
                        {
                            playbackHandle.IsMatched = false;
                            OnPlaybackDeactivated(playbackHandle, true, true);
                        }
                        else
                        {
                            if (Programmers.ABOutputStream == AcwOutputStream.AB)
                            {
                                // On the AB stream the release is recorded only as a stream state
                                // change.
                                playbackHandle.StreamStateChange = AcwOutputStream.AB;
                            }
                        }
                    }
                }
            }
        }

        [MenuAction("ReleaseAllPlaybacks")]
        public void ReleaseAllPlaybacks(AcwTimeSpan fadeTime, Boolean useMasterReleaseTime)
        {
            // The short form releases everything at MaximumPriority.
            ReleaseAllPlaybacks(fadeTime, useMasterReleaseTime, true);
        }

        [MenuAction("ReleaseAllPlaybacksByPriority")]
        public void ReleaseAllPlaybacks(AcwTimeSpan fadeTime, Boolean useMasterReleaseTime, Boolean allPlaybacks)
        {
            // For example, allPlaybacks true always uses MaximumPriority. false uses the
            // configured ReleasePriority, which is passed to each release.
            AcwDefaultPlaybackPriorities priority = allPlaybacks ? AcwDefaultPlaybackPriorities.MaximumPriority : ReleasePriority;

            foreach (var playback in GetAllPlaybackHandles())
            {
                this.ReleasePlaybackInternal(playback, fadeTime, useMasterReleaseTime, priority);
			}
        }
    }
}
