using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
    {
        #region Events
        internal void OnPlaybackDeactivated(PlaybackHandle handle, bool localClient, bool releaseHandle)
        {
            try
            {
                // The live playback cache is cleared first so that event handlers below see fresh
                // state.
                InvalidateLivePlaybackCache();
                if (localClient)
                {
                    // The provider event is raised only for changes made by this client, while the
                    // local PlaybackDeactivated event fires for all callers.
                    Provider.BeginFireEvent(
                        "Playbacks.PlaybackDeactivated",
                        new ActionParameter("PlaybackHandle", handle));
                }
                if (PlaybackDeactivated != null)
                {
                    PlaybackDeactivated(this, new PlaybackHandleEventArgs(handle));
                }
                if (releaseHandle)
                {
                    this.handleController.ReleaseHeldHandle(handle);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed so that a faulty listener cannot break the
                // kill or release that called this method.
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
        }

        public event EventHandler<Handles.EventArgs<int>> PlaybackDeleted;
        public void OnPlaybackDeleted(int playbackId)
        {
            this.InvalidateLivePlaybackCache();
            PlaybackHandle h;
            // Only handles in an unassigned pool group are released when their playback is
            // deleted; handles in assigned groups stay.
            if (this.TitanIdToHandleMap.TryGetValue(playbackId, out h) && UnassignedHandleGroup.IsAnyUnassignedGroup(h.Group))
            {
                // release the handle if playback ID has been removed and it is an unassigned pool playback
                handleController.ReleaseHandle(null, h);
            }
            if (PlaybackDeleted != null)
            {
                PlaybackDeleted(this, new Handles.EventArgs<int>(playbackId));
            }
        }

        public event EventHandler LiveCueChanged;
        public void OnLiveCueChanged()
        {
            if (LiveCueChanged != null)
            {
                LiveCueChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Playbacks
        /// <summary>
        /// Play the specified target handle.
        /// </summary>
        /// <param name="handle">The target handle. Must not be <c>Null</c>.</param>
        private void PlayCueList(Handle handle, LevelAdjust level)
        {
            CueListHandle hdl = handle as CueListHandle;

            if (hdl != null)
            {
                // Get the info
                CueListStateInfo info = hdl.Info;

                // Calculate the fader mode for the cuelist.
                AcwCueListFaderControl faderMode = AcwCueListFaderControl.Load;

                // Without state info the cue list is treated as a Load fader.
                if (info != null && info.CueListInfo != null)
                {
                    faderMode = info.CueListInfo.LevelControl;
                }

                switch (faderMode)
                {
                    // Scale Fader fold to Load Fader
                    case AcwCueListFaderControl.Scale:
                        {
                            // In Scale mode the console's resulting level decides: a result of
                            // exactly 0 is treated as a kill so the handle is released and
                            // deactivation is raised.
                            float state = LoadAndSetPlaybackLevel(hdl, level, false);

                            // If the playback is now at 0, this is the equivalent of a kill.
                            if (state == 0)
                            {
                                KillPlayback(hdl);
                            }
                        }
                        break;

                    // Reload fader
                    case AcwCueListFaderControl.Reload:
                        {
                            // Reload mode loads without reloading and then sets the manual level
                            // directly, instead of going through SetPlaybackLevel, so latch state
                            // is not touched here.
                            this.LoadPlayback(hdl, false);
                            // Manual Controller Playbacks are now based on real playbacks, we need to set the level
                            this.TitanCueLibrary.SetPlaybackManualLevel(hdl.PlaybackId, level.Level, this.Session.ClientId, this.Programmers.ABOutputStream);
                        }
                        break;

                    // Load Fader
                    case AcwCueListFaderControl.Load:
                        {
                            LoadAndSetPlaybackLevel(hdl, level, false);
                        }
                        break;

                    default:
                        // Any fader mode not handled above throws; callers must handle the
                        // exception when new modes appear.
                        throw new ObvolinExpertPanelException("Unknown cue list fader mode");
                }
            }
        }

        private void cueListController_PlaybackActivated(object sender, HandleEventArgs e)
        {
            this.LoadPlayback(e.Handle, false);
        }

        private void cueListController_CueListGo(object sender, HandleEventArgs e)
        {
            this.UpdateLastFiredPlaybackId(e.Handle);
        }

        /// <summary>
        /// You can use this method to (re)load a playback that is fading to zero and/or has been partially replaced by a running playback.
        /// This used to be automatic but it was over aggressive in its recall and caused more confusion than benefit. For example, if a static 
        /// effect times out or is replaced by a cue/fx/chase, we no longer load the playback to 100% again.
        /// </summary>
        /// <param name="reload">True to 'reload' the playback to full level.</param>
        public void LoadPlayback(Handle handle, bool reload)
        {
            // Cast the handle and get the object from the library.
            PlaybackHandle hdl = handle as PlaybackHandle;
            // Set only on a successful AB load and applied after Playing is updated.
            bool isABLoaded = false;

            if (hdl != null)
            {
                AcwOutputStream outStream = hdl.Blind ? AcwOutputStream.Blind : Programmers.ABOutputStream;
                AcwLoadPlaybackResults result = AcwLoadPlaybackResults.Success;

                // FIX handle issue that the (AB) handle is stuck to held state, when ClearAllProgrammers() sets ABOutputStream 
                // back to Programmer in CommandProcessor#DoClearAllProgrammers()
                if (outStream == AcwOutputStream.ABOutputStream && hdl.ABLoaded)
                {
                    // When the playback is already loaded on the AB stream, loading is skipped and
                    // the handle is only held again, so the handle stays pinned without a second
                    // load on the console. Playing ends up false here because the result is
                    // Nothing.
                    result = AcwLoadPlaybackResults.Nothing;
                    handleController.HoldHandle(hdl);
                }
                else
                {

                    result = TitanCueLibrary.LoadPlayback(hdl.PlaybackId, reload, outStream, this.Session.ClientId);
                    // We want the Handle to remain pinned, so put it in our collection.
                    if (result == AcwLoadPlaybackResults.Success)
                    {
                        if (outStream == AcwOutputStream.ABOutputStream)
                        {
                            isABLoaded = true;
                        }
                        handleController.HoldHandle(hdl);

                        // Activation is announced only for non-AB loads; AB loads instead set
                        // ABStateChange below, so AB playbacks never raise PlaybackActivated from
                        // this method.
                        if (outStream != AcwOutputStream.ABOutputStream)
                        {
                            // Event to indicate the playback is now associated.
                            OnPlaybackActivated(hdl, true);
                        }
                    }
                }
                // Playing is true for Success and for any other result except Nothing, so a failed
                // load that returns some other result still marks the handle as playing.
                hdl.Playing = (result != AcwLoadPlaybackResults.Nothing);

                if (isABLoaded)
                {
                    hdl.ABStateChange = true;
                }
            }
        }

        #region Level Functions

        private float LoadAndSetPlaybackLevel(PlaybackHandle handle,
            LevelAdjust level, bool reloadWhenLeavingZero)
        {
            float currentLevel = SetPlaybackLevel(handle, level);

            // If this is a level adjustment up, load the playback.
            if (level.Adjustment == AdjustmentType.Adjust)
            {
                // For relative adjustments the playback loads only when the fader moves up or
                // holds steady at a nonzero level. Reload to full happens only when leaving zero
                // and the caller asked for it, e.g. LastLevel 0 to Level 0.2.
                if (level.Level != 0 && level.Level >= level.LastLevel)
                {
                    LoadPlayback(handle, (reloadWhenLeavingZero && level.LastLevel == 0));
                }
            }
            else
            {
                // For absolute adjustments the level returned by the console decides; any nonzero
                // result loads the playback without reloading.
                if (currentLevel != 0)
                {
                    LoadPlayback(handle, false);
                }
            }
            return currentLevel;
        }

        /// <summary>
        /// Sets the level of the Playback.
        /// </summary>
        /// <returns>Returns the level set on success, 0 if the handle is not a playback.</returns>
        [MenuAction("SetPlaybackLevel", typeof(ItemHandleLevelAdjustHandler))]
        public float SetPlaybackLevel(Handle srcHandle, LevelAdjust level)
        {
            PlaybackHandle hdl = srcHandle as PlaybackHandle;

            if (hdl != null)
            {
                // Any level under full (1.0) drops the latch, so a latched playback pulled down by
                // a fader is no longer treated as latched. A level of exactly 1 keeps the latch
                // state unchanged.
                if (level.Level < 1f)
                {
                    hdl.Latched = false;   // unlatch when level drops below full
                }
                return this.TitanCueLibrary.SetPlaybackLevel(hdl.PlaybackId, level, this.Session.ClientId, this.Programmers.ABOutputStream);
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Preloads a playback.
        /// </summary>
        /// <param name="handle">The playback's handle.</param>
        /// <param name="time"></param>
        [MenuAction("Preload", typeof(Action<Handle, AcwTimeSpan>))]
        public void PreloadPlayback(Handle handle, AcwTimeSpan time)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                TitanCueLibrary.PreLoadPlayback(hdl.PlaybackId, time.TotalSeconds, Programmers.ABOutputStream);
            }
        }

        /// <summary>
        /// Kills a playback and sets the handle to inactive.
        /// </summary>
        /// <param name="handle">The playback's handle.</param>
        [MenuAction("KillPlayback", typeof(ItemHandleHandler))]
        public void KillPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                hdl.Playing = false;
                // Latch is cleared before the kill so a latched playback has its level set to zero
                // first.
                this.ClearLatchPlayback(handle);
                this.TitanCueLibrary.KillPlayback(hdl.PlaybackId, this.MasterReleaseTime.TotalSeconds, this.globalReleaseMask.AcwAttributeMask, this.ReleaseToHome, this.Programmers.ABOutputStream, this.Session.ClientId);

                // Deactivation is raised only when the playback has gone inactive and output is
                // not on the AB stream; on the AB stream only ABStateChange is flagged, and the
                // handle stays held.
                if (!hdl.Active && Programmers.ABOutputStream != AcwOutputStream.ABOutputStream)
                {
                    hdl.IsMatched = false;
                    // Passing true releases the held handle, matching the hold taken when the
                    // playback was loaded, flashed or swopped.
                    OnPlaybackDeactivated(hdl, true, true);
                }
                else if (Programmers.ABOutputStream == AcwOutputStream.ABOutputStream)
                {
                    hdl.ABStateChange = true;
                }
            }
        }

        /// <summary>
        /// Clears all playbacks.
        /// </summary>
        [MenuAction("KillAllPlaybacks", typeof(VoidHandler))]
        public void KillAllPlaybacks()
        {
            IEnumerable<PlaybackHandle> handles = this.GetAllPlaybackHandles();

            foreach (PlaybackHandle hdl in handles)
            {
                this.KillPlayback(hdl);
            }
        }

        #endregion

        #region Whole Playback Release Methods
        /// <summary>The release time to perform.</summary>
        public AcwTimeSpan MasterReleaseTime
        {
            get { return this.masterReleaseTime.Value; }
            set { this.masterReleaseTime.Value = value; }
        }

        /// <summary>Set to true to return to Home, false to go to zero when released.</summary>
        public bool ReleaseToHome
        {
            get { return this.releaseToHome.Value; }
            set { this.releaseToHome.Value = value; }
        }
        [MenuPropertyChanged("ReleaseToHome")]
        protected void ReleaseToHome_Changed(object sender, EventArgs a)
        {
            // The cast throws if the property change arrives with other event args.
            ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs) a;

            // Only user changes are pushed to the console; changes from other authors are not sent
            // back.
            if (args.Author == MenuPropertyAuthorCredentials.User)
            {
                this.TitanCueLibrary.SetReleaseToHome(this.ReleaseToHome);
            }
        }

        /// <summary>The priority to scope releases of Playbacks by.</summary>
        public AcwDefaultPlaybackPriorities ReleasePriority
        {
            get { return this.releasePriority.Value; }
            set { this.releasePriority.Value = value; }
        }
        #endregion

        #region Public Release Methods

        /// <summary>Release the specifed Playback.</summary>
        /// <param name="handle">Handle of the playback to release.</param>
        /// <param name="fadeTime">Fade Time in seconds.</param>
        /// <param name="useMasterReleaseTime">If true, use the MASTER RELEASE time instead of the fadeTime.</param>
        [MenuAction("ReleasePlayback", typeof(Action<Handle, AcwTimeSpan, bool>))]
        public void ReleasePlayback(Handle handle, AcwTimeSpan fadeTime, bool useMasterReleaseTime)
        {
            // Single releases pass PriorityMin, the opposite end of the scale from the PriorityMax
            // used to release everything.
            this.ReleasePlaybackInternal(handle, fadeTime, useMasterReleaseTime, AcwDefaultPlaybackPriorities.PriorityMin);
        }

        private void ReleasePlaybackInternal(Handle handle, AcwTimeSpan fadeTime, bool useMasterReleaseTime, AcwDefaultPlaybackPriorities priority)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                PlaybackStateInfo info = hdl.Info;

                // Group masters are never released here, and playbacks without info are skipped.
                if (info != null && info.PlaybackInfo != null && info.PlaybackInfo.Type != AcwPlaybackType.GroupMaster)
                {
                    // State on the handle changes only if the console reports the release
                    // succeeded; a refused release leaves Playing and Latched as they were.
                    if (this.TitanCueLibrary.ReleasePlayback(hdl.PlaybackId, fadeTime.TotalSeconds, useMasterReleaseTime, this.tempReleaseMask.AcwAttributeMask, true,
                        this.ReleaseToHome, this.Programmers.ABOutputStream, priority, this.Session.ClientId))
                    {
                        hdl.Playing = false;
                        this.ClearLatchPlayback(handle);

                        if (!hdl.Active && Programmers.ABOutputStream != AcwOutputStream.ABOutputStream)
                        {
                            hdl.IsMatched = false;
                            OnPlaybackDeactivated(hdl, true, true);
                        }
                        else if (Programmers.ABOutputStream == AcwOutputStream.ABOutputStream)
                        {
                            hdl.ABStateChange = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Bulk Release Methods
        /// <summary>Release all playbacks according to the SWING settings.</summary>
        /// <remarks>
        /// <para>This will release every playback on the show, not just the ones relevant to your programmer. If you need to control releases by priority in your plug-in, then you will likely 
        /// need to iterate through the playbacks yourself.</para>
        /// </remarks>
        /// <param name="fadeTime">Time in seconds to fade the playbacks.</param>
        /// <param name="useMasterReleaseTime">True to use the MASTER Release Time instead</param>
        [MenuAction("ReleaseAllPlaybacks")]
        public void ReleaseAllPlaybacks(AcwTimeSpan fadeTime, bool useMasterReleaseTime)
        {
            this.ReleaseAllPlaybacks(fadeTime, useMasterReleaseTime, true);
        }
        /// <summary>Release all playbacks according to the specified release settings.</summary>
        /// <remarks>
        /// <para>This will release every playback on the show, not just the ones relevant to your programmer. If you need to control releases by priority in your plug-in, then you will likely 
        /// need to iterate through the playbacks yourself.</para>
        /// </remarks>
        /// <param name="fadeTime">Time in seconds to fade the playbacks.</param>
        /// <param name="useMasterReleaseTime">True to use the MASTER Release Time instead</param>
        /// <param name="allPlaybacks">If true, all playbacks are released regardless of their dispatch priority. If false, ReleaseByPriority is used to determine which playbacks are release. </param>
        [MenuAction("ReleaseAllPlaybacksByPriority")]
        public void ReleaseAllPlaybacks(AcwTimeSpan fadeTime, bool useMasterReleaseTime, bool allPlaybacks)
        {
            // PriorityMax is passed when every playback should be released; otherwise the
            // configured ReleasePriority limits which playbacks the console releases.
            AcwDefaultPlaybackPriorities releasePriority = allPlaybacks ? AcwDefaultPlaybackPriorities.PriorityMax : this.ReleasePriority;

            IEnumerable<PlaybackHandle> handles = this.GetAllPlaybackHandles();

            foreach (PlaybackHandle hdl in handles)
            {
                this.ReleasePlaybackInternal(hdl, fadeTime, useMasterReleaseTime, releasePriority);
            }
        }

        [MenuAction("ReleasePlaybacksByGroup")]
        public void ReleasePlaybacksByGroup(AcwTimeSpan fadeTime, bool useMasterReleaseTime, string groupNames, ReleaseHandleGroupMode groupOption)
        {
            IEnumerable<PlaybackHandle> handles = this.GetAllPlaybackHandles();
            // Blank group names are dropped before lookup; an empty list means no group matches,
            // so the exclusion mode releases every playback and the other group modes release
            // none.
            List<HandleGroup> groups = ActionParameter.SplitStringList(groupNames, true)
                .Where(g => !string.IsNullOrWhiteSpace(g))
                .Select(id => this.handleController.Group(id))
                .ToList();
            Func<PlaybackHandle, bool> fn;
            
            switch (groupOption)
            {
                case ReleaseHandleGroupMode.SpecifiedGroupAnyPage:
                    fn = handle => groups.Any(group => group.Contains(handle));
                    break;

                case ReleaseHandleGroupMode.SpecifiedGroupCurrentPage:
                    fn = handle => groups.Any(group => group.IsOnPage(handle, group.Page));
                    break;

                case ReleaseHandleGroupMode.AllLocationsExceptSpecifiedGroupCurrentPage:
                    // This mode releases every playback that is not on the current page of any
                    // listed group.
                    fn = handle => groups.Any(group => group.IsOnPage(handle, group.Page)) == false;
                    break;

                case ReleaseHandleGroupMode.SpecifedGroupExceptCurrentPage:
                    fn = handle => groups.Any(group => group.Contains(handle) && !group.IsOnPage(handle, group.Page));
                    break;

                case ReleaseHandleGroupMode.AllLocationsNotCurrentPage:
                    fn = handle =>
                        {
                            // Location is checked against the interlaced parent group, so a handle
                            // in an interlaced child is judged by its parent's current page.
                            var group = this.handleController.GetInterlacedGroupParent(handle.Group);
                            return !group.IsOnPage(handle, group.Page);
                        };
                    break;

                default:
                    // do nothing releases are handled elsewhere
                    fn = handle => false;
                    break;
            }

            foreach (PlaybackHandle hdl in handles.Where(fn))
            {
                this.ReleasePlaybackInternal(hdl, fadeTime, useMasterReleaseTime, ReleasePriority);
            }
        }
        #endregion

        #region Flash and X-Fade Methods

        /// <summary>
        /// <para>Flashes the specified Playback temporarily to 100% level. Flash actions always force an 'unattended' release as soon as you let go of the rotary.
        /// In theory you should be able to flash more than one playback (by nudging each and toggling the S-PAD) but
        /// no one has tested this so please use with care if using this method yourself.</para>
        /// <para>Flashes ignore the premaster and go direct output (japanese flash operation) and output 
        /// completely ignores any other playbacks/masters (unless output is limited like the rest).</para>
        /// </summary>
        /// <param name="handle"></param>
        [MenuAction("FlashPlayback", typeof(ItemHandleHandler), legacyOnAction: true)]
        public void FlashPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                // Activation fires only on the first flash, so repeated flash calls on the same
                // handle do not raise it again while Flashed stays true.
                if (!hdl.Flashed)
                {
                    OnPlaybackActivated(hdl, true);
                }

                hdl.Flashed = true;
                // Flash on uses zero fade time; clearing uses the master release time.
                this.TitanCueLibrary.FlashPlayback(hdl.PlaybackId, true, 0f, ReleaseToHome, this.Session.ClientId, this.Programmers.ABOutputStream);
                this.handleController.HoldHandle(hdl);
            }
        }

        /// <summary>
        /// Flashes the specified Playback temporarily to 100% level with TIME. Flash actions always force an 'unattended' release as soon as you let go of the rotary.
        /// In theory you should be able to flash more than one playback (by nudging each and toggling the S-PAD) but
        /// no one has tested this so please use with care if using this method yourself.
        /// </summary>
        /// <param name="handle"></param>
        [MenuAction("FlashTimedPlayback", typeof(ItemHandleHandler))]
        public void FlashTimedPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                if (!hdl.TimedFlashed)
                {
                    OnPlaybackActivated(hdl, true);
                }

                hdl.TimedFlashed = true;
                this.TitanCueLibrary.FlashPlaybackWithTimes(hdl.PlaybackId, true, 0f, ReleaseToHome, this.Session.ClientId, this.Programmers.ABOutputStream);
                this.handleController.HoldHandle(hdl);
            }
        }

        /// <summary>
        /// Clear a Flashed Playback. Note this action forces an 'unattended' release.
        /// </summary>
        /// <param name="handle">The handle of the playback to clear flash mode on.</param>
        [MenuAction("ClearFlashTimedPlayback", typeof(ItemHandleHandler))]
        public void ClearFlashTimedPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                hdl.TimedFlashed = false;
                this.TitanCueLibrary.FlashPlaybackWithTimes(hdl.PlaybackId, false, this.MasterReleaseTime.TotalSeconds, this.ReleaseToHome, this.Session.ClientId, this.Programmers.ABOutputStream);

                // After clearing, the held handle is released and deactivation raised only if the
                // console reports the playback inactive; releaseHandle is false because the handle
                // was already released on the line above.
                if(!hdl.Active)
                {
                    this.handleController.ReleaseHeldHandle(hdl);
                    OnPlaybackDeactivated(hdl, true, false);
                }
            }
        }

        [MenuAction("ToggleBlindPlayback", "Toggle Blind Playback")]
        public void ToggleBlindPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                PlaybackStateInfo info = handle.Info as PlaybackStateInfo;

                //Does it have a playback info (It's a playback handle after all!). 
                if( info != null && info.PlaybackInfo != null )
                {
                    UpdatePlaybackProperty(this.Session.CreateToken(), 
                        info.PlaybackInfo.Id,
                        new TitanProperty<PlaybackProperties>( PlaybackProperties.Get.OutputStreamExternal, info.PlaybackInfo.Blind ? AcwOutputStream.Normal : AcwOutputStream.Blind ));
                }
            }
        }

        [MenuAction("ClearAllBlindPlaybacks", "Clear All Blind Playbacks")]
        public void ClearAllBlindPlaybacks()
        {
            IEnumerable<PlaybackHandle> handles = this.GetAllPlaybackHandles();

            foreach ( PlaybackHandle hdl  in handles )
            {
                PlaybackStateInfo info = hdl.Info;

                if (info != null && info.PlaybackInfo != null && info.PlaybackInfo.Blind )
                {
                    // Blind playbacks are returned to Normal output, as the toggle does.
                    UpdatePlaybackProperty(this.Session.CreateToken(),
                        info.PlaybackInfo.Id,
                        new TitanProperty<PlaybackProperties>(PlaybackProperties.Get.OutputStreamExternal, AcwOutputStream.Normal));
                }
            }
        }

        /// <summary>
        /// Toggle Latch the specified Playback
        /// </summary>
        /// <param name="handle">The handle of the playback to toggle.</param>
        [MenuAction("ToggleLatchPlayback", typeof(ItemHandleHandler))]
        public void ToggleLatchOrAdvancePlayback(Handle handle)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                // A latched cue list advances instead of unlatching, so repeated presses step
                // through cues; other playback types always toggle latch.
                if (handle is CueListHandle && playbackHandle.Latched)
                {
                    this.cueListController.PlayPlayback(handle);
                }
                else
                {
                    this.ToggleLatchPlayback(playbackHandle);
                }
            }
        }

        /// <summary>
        /// Logical Toggle for Latch.
        /// </summary>
        private void ToggleLatchPlayback(PlaybackHandle playbackHandle)
        {
            bool bKill = false;
            // A playback counts as "on" only when it is playing, not flashed, not swopped and its
            // level on the current output stream is above zero; flashed or swopped playbacks fall
            // through to the latch branches instead of being killed.
            if (playbackHandle.Playing && !playbackHandle.Flashed && !playbackHandle.Swopped)
            {
                float level = this.TitanCueLibrary.GetPlaybackLevel(playbackHandle.PlaybackId, this.Programmers.ABOutputStream);

                if (level > 0)
                {
                    bKill = true;
                }
            }

            if (bKill)
            {
                playbackHandle.Latched = false;
                // The level is set to zero before the kill, and the order matters: the kill runs
                // after the level change so the stored level is restored once latch is no longer
                // available.
                SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(0)); // setLevel before kill to restore level after disabled latch license  (The order here is important for MVR replay)
                KillPlayback(playbackHandle);
            }
            else if (playbackHandle.Latched)
            {
                playbackHandle.Latched = false;
                SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(0));
            }
            else
            {
                playbackHandle.Latched = true;
                // Reload to full only when the handle is not already active, so latching a running
                // playback keeps its current state and only forces the level to 1.
                LoadPlayback(playbackHandle, !playbackHandle.Active);
                SetPlaybackLevel(playbackHandle, LevelAdjust.Absolute(1));
            }
            playbackHandle.IsMatched = false;
        }

        private void ClearLatchPlayback(Handle handle)
        {
            PlaybackHandle h = handle as PlaybackHandle;
            if (h != null)
            {
                if (h.Latched)
                {
                    // Level is zeroed only when latched; Latched is then cleared in every case.
                    SetPlaybackLevel(h, LevelAdjust.Absolute(0)); // setLevel before kill to restore level after disabled latch license
                }

                h.Latched = false;
            }
        }

        /// <summary>
        /// Clear a Flashed Event playback.
        /// </summary>
        [MenuAction("ClearFlashPlayback", typeof(ItemHandleHandler), legacyOnAction: true)]
        public void ClearFlashPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                hdl.Flashed = false;
                this.TitanCueLibrary.FlashPlayback(hdl.PlaybackId, false, this.MasterReleaseTime.TotalSeconds, this.ReleaseToHome, this.Session.ClientId, this.Programmers.ABOutputStream);

                if (!hdl.Active)
                {
                    this.handleController.ReleaseHeldHandle(hdl);
                    OnPlaybackDeactivated(hdl, true, false);
                }
            }
        }
        #endregion

        #region Swop
        public bool SwopAllShapes
        {
            get { return this.swopAllShapes.Value; }
            set { this.swopAllShapes.Value = value; }
        }

        /// <summary>
        /// Swops a Playback with a higher priority playback. This can be set with the MSpeed key and the playback Dispatch Priority controls.
        /// </summary>
        /// <param name="handle">The handle of the Playback to Swop</param>
        [MenuAction("SwopPlayback", typeof(ItemHandleHandler))]
        public void SwopPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                // As with flash, activation fires only on the first swop.
                if (!hdl.Swopped)
                {
                    OnPlaybackActivated(hdl, true);
                }

                hdl.Swopped = true;
                this.TitanCueLibrary.SwopPlayback(hdl.PlaybackId, true, 0f, ReleaseToHome, SwopAllShapes, this.Session.ClientId, 
                    this.Programmers.ABOutputStream);
                this.handleController.HoldHandle(hdl);
            }
        }

        /// <summary>
        /// Cancel Swop mode on a Playback using the master release time.
        /// </summary>
        /// <param name="handle">The handle of the playback to cancel swop mode.</param>
        [MenuAction("ClearSwopPlayback", typeof(ItemHandleHandler))]
        public void ClearSwopPlayback(Handle handle)
        {
            PlaybackHandle hdl = handle as PlaybackHandle;

            if (hdl != null)
            {
                hdl.Swopped = false;
                this.TitanCueLibrary.SwopPlayback(hdl.PlaybackId, false, this.MasterReleaseTime.TotalSeconds, this.ReleaseToHome, SwopAllShapes, this.Session.ClientId, 
                    this.Programmers.ABOutputStream);

                // As with clearing a flash, the handle is released only once the console reports
                // it inactive.
                if (!hdl.Active)
                {
                    this.handleController.ReleaseHeldHandle(hdl);
                    OnPlaybackDeactivated(hdl, true, false);
                }
            }
        }
        #endregion
    }
}
