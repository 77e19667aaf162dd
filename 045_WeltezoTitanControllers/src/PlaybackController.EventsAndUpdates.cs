/*
 * Keeps playback handles and menus in step with console callbacks, and builds the menu used to
 * apply available cue and palette updates. Master A/B changes rewrite the playing and stream flags
 * of every playback handle, and playback-changed callbacks are routed by handle subtype to the
 * Chases, CueLists or Memories collections; any other playback type is re-announced through
 * PlaybackChanged. Cue macro links are recalled at once when the show is loaded; otherwise they
 * wait in macroQueue, which is guarded by macroQueueLock, replayed when loading finishes and
 * emptied when a new show starts. Available updates are fetched lazily from the cue library and
 * grouped into cue and palette entries. FilterAvailableUpdates turns them into highlighted menu
 * items, and PerformUpdates sends the highlighted items back as one cue update plus one update per
 * palette.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Playbacks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller for dealing with Playbacks
    /// </summary>
    public partial class PlaybackController : DistributedController, Handles.IHandleFunctionProvider, ITitanController, IDisposable
    {
        #region Functions

        #region Init
        /// <summary>Handles the MasterABModeChange event of the MasterCallbackEvent control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MasterABModeChangeEventArgs"/> instance containing the event data.</param>
        private void MasterCallbackEvent_MasterABModeChange(object sender, Acw.Titan.Clients.MasterABModeChangeEventArgs e)
        {
            // Each master entry is applied to every playback handle in turn, so an event with
            // several masters rewrites the per-playback flags once per master; null entries are
            // skipped.
            foreach (var masterEvent in e.Masters.Items)
            {
                if (masterEvent == null) continue;

                foreach (var playback in GetAllPlaybackHandles())
                {
                    // Abchange is tested by equality, while the other branch tests Activate as a
                    // flag bit, so a change type that combines Abchange with other bits takes the
                    // else path.
                    if (masterEvent.ChangeType == Acw.Titan.IntensityMasters.Events.ABMasterChange.Abchange)
                    {
                        // Snapshots the current playing state so that a later Activate change can
                        // restore it into Playing.
                        playback.ABPlaying = playback.Playing;
                        // Only a playback whose stream is asserted but which is not playing,
                        // swopped, flashed or timed-flashed is reported as deactivated. The second
                        // argument is true when the change came from this session's client, and
                        // the master entry must be a MasterChangedData for the cast to succeed.
                        if (playback.StreamStateChange == Acw.Titan.AcwOutputStream.Assert && !playback.Playing && !playback.Swopped && !playback.Flashed && !playback.TimedFlashed)
                        {
                            this.OnPlaybackDeactivated(playback, ((Acw.Titan.IntensityMasters.Events.MasterChangedData)masterEvent).ClientId.ClientId == this.Session.ClientId.ClientId, true);
                        }
                    }
                    else
                    {
                        if ((masterEvent.ChangeType & Acw.Titan.IntensityMasters.Events.ABMasterChange.Activate) > 0)
                        {
                            // Restores the playing state captured at the most recent Abchange.
                            playback.Playing = playback.ABPlaying;
                        }
                        // Any change other than Abchange forces the stream back to KeepAlive. The
                        // info listeners are notified only when the state actually changes, so
                        // repeated events do not raise the update again.
                        if (playback.StreamStateChange != Acw.Titan.AcwOutputStream.KeepAlive)
                        {
                            playback.StreamStateChange = Acw.Titan.AcwOutputStream.KeepAlive;
                            playback.Info?.OnLivePlaybackInfoUpdated(new EventArgs<bool>(true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public new void Dispose()
        {
            // Clearing the map first makes OnPlaybackChanged return early for any callback that
            // arrives after disposal. Because the class lists IDisposable again, calls made
            // through the interface reach this method rather than the base one.
            this.TitanIdToHandleMap = null;
            base.Dispose();
        }
        #endregion

        #region Playback Info

        /// <summary>
        /// Gets the playback state information.
        /// </summary>
        /// <param name="playbackHandle">The playback handle.</param>
        /// <returns>Playback State info</returns>
        private PlaybackStateInfo GetPlaybackInfo(PlaybackHandle playbackHandle)
        {
            // Picks the collection from the handle subtype and looks up the info by PlaybackId; a
            // handle of any other subtype yields null.
            if (playbackHandle is ChaseHandle) return Chases.GetInfo(playbackHandle.PlaybackId);
            if (playbackHandle is CueListHandle) return CueLists.GetInfo(playbackHandle.PlaybackId);
            if (playbackHandle is MemoryHandle) return Memories.GetInfo(playbackHandle.PlaybackId);
            return null;
        }

        /// <summary>
        /// Updates the playback information.
        /// </summary>
        /// <param name="handle">The handle.</param>
        protected void UpdatePlaybackInfo(PlaybackHandle handle)
        {
            // Uses the same subtype dispatch as GetPlaybackInfo, but a handle of an unrecognised
            // subtype is silently ignored.
            if (handle is ChaseHandle) 
            {
                Chases.UpdatePlaybackInfo(handle.PlaybackId);
            }
            else if (handle is CueListHandle) 
            {
                CueLists.UpdatePlaybackInfo(handle.PlaybackId);
            }
            else if (handle is MemoryHandle) 
            {
                Memories.UpdatePlaybackInfo(handle.PlaybackId);
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Used to manage which playbacks are selected
        /// </summary>
        public PanelHandleSelection<PlaybackHandle> PlaybackSelection
        {
            get { return this.selection; }
            protected set { this.selection = value; }
        }

        /// <summary>
        /// Updates the last fired playback identifier.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [MenuAction("PlaybackActivated", typeof(ItemHandleHandler))]
        public void UpdateLastFiredPlaybackId(Handle handle)
        {
            // The direct cast throws InvalidCastException for a handle that is not a
            // PlaybackHandle. The value stored is TitanId, not PlaybackId.
            var playbackHandle = (PlaybackHandle)handle;

            lastFiredPlaybackId = playbackHandle.TitanId;
        }
        
        /// <summary>
        /// Returns the TitanId recorded by UpdateLastFiredPlaybackId; the field keeps its default
        /// value until that action has run.
        /// </summary>
        public int GetLastFiredPlaybackId()
        {
            return this.lastFiredPlaybackId;
        }

        /// <summary>
        /// Selects the playbacks.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="handleIndexList">The handle index list.</param>
        [MenuAction("Selection.SelectPlaybacks", typeof(MenuMultiSelectHandler))]
        public void SelectPlaybacks(string group, List<int> handleIndexList)
        {
            PlaybackSelection.Toggle(group, handleIndexList);
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        [MenuAction("Selection.Clear", typeof(VoidHandler))]
        public void ClearSelection()
        {
            PlaybackSelection.Clear();
        }

        /// <summary>
        /// Sets the available handles.
        /// </summary>
        [MenuAction("SetEnabledHandlesToPlaybacks", typeof(VoidHandler))]
        public void SetEnabledHandlesToPlaybacks()
        {
            // Hands every playback handle, typed as a plain Handle, to the handle controller as
            // its enabled set.
            this.handleController.SetEnabledHandles(GetAllPlaybackHandlesAsHandles());
        }

        /// <summary>
        /// Handles the <see cref="E:SelectionChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="HandleSelectionChangedEventArgs" /> instance containing the event data.</param>
        private void PlaybackSelection_Changed(object sender, HandleSelectionChangedEventArgs<PlaybackHandle> e)
        {
            // Relays the change to the provider as a named event without parameters; the selection
            // event args are not forwarded.
            this.Provider.FireEvent("Playbacks.Selection.Changed");
        }

        /// <summary>
        /// Playback the selection_ item removed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HandleEventArgs"/> instance containing the event data.</param>
        private void PlaybackSelection_ItemRemoved(object sender, HandleEventArgs e)
        {
            // The removed handle travels as the "handle" action parameter so that listeners of the
            // named event can read it.
            this.Provider.FireEvent("Playbacks.Selection.ItemRemoved",
                new ActionParameter("handle", e.Handle));
        }

        /// <summary>
        /// Playback the selection_ item added.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HandleEventArgs"/> instance containing the event data.</param>
        private void PlaybackSelection_ItemAdded(object sender, HandleEventArgs e)
        {
            // Mirrors ItemRemoved, passing the added handle under the same "handle" parameter
            // name.
            this.Provider.FireEvent("Playbacks.Selection.ItemAdded",
                new ActionParameter("handle", e.Handle));
        }
        #endregion
        #endregion

        #region Events

        #region Chaser Events
        /// <summary>
        /// Gets the curve information for the specified curve identifier.
        /// </summary>
        /// <param name="curveId">The curve identifier.</param>
        /// <returns>The curve information</returns>
        public CurveInformation GetCurveInfo(int curveId)
        {
            // The out parameter of TryGetValue overwrites this instance on every path, so this
            // initial value is never returned.
            CurveInformation response = new CurveInformation();

            // The lock makes the lookup, the library fetch and the insert one step, so each curve
            // id is fetched from the library once. Other curve lookups wait while a fetch is in
            // progress.
            lock (this.curveCacheLock)
            {
                if (!this.CurveCache.TryGetValue(curveId, out response))
                {
                    if (this.CurveLibrary != null)
                    {
                        // The library result is cached as it is, so whatever GetCurve returns for
                        // an id, null included, is what later calls receive.
                        response = this.CurveLibrary.GetCurve(curveId);
                        this.CurveCache[curveId] = response;
                    }
                    else
                    {
                        // Without a curve library an empty CurveInformation is returned but not
                        // cached, so a library assigned later is still consulted for that id.
                        response = new CurveInformation { };
                    }
                }
            }
            return response;
        }
        #endregion


        #region Playback Events

        /// <summary>
        /// Called when [playback changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PlaybackChangedEventArgs"/> instance containing the event data.</param>
        public void OnPlaybackChanged(object sender, PlaybackChangedEventArgs e)
        {
            var infoCollection = e.PlaybackInfo;

            // Callbacks that arrive after Dispose has nulled the map, or that carry no item
            // collection, are ignored.
            if (this.TitanIdToHandleMap == null || infoCollection == null || infoCollection.Items == null) return;

            foreach (var pb in infoCollection.Items)
            {
                // Items are handled one at a time in event order. Each item is looked up again by
                // id rather than taken from the event payload.
                this.CreateOrUpdateInfoAsync(pb.PlaybackId, pb.PlaybackType);
            }
        }

        /// <summary>
        /// Create or Update the playback handle
        /// </summary>
        /// <param name="playbackId"></param>
        /// <param name="type"></param>
        private void CreateOrUpdateInfoAsync(int playbackId, AcwPlaybackType type)
        {
            // Chase, cue list and memory types refresh the info through a collection; every other
            // type is only re-announced to PlaybackChanged subscribers.
            switch (type)
            {
                case AcwPlaybackType.Chase:
                case AcwPlaybackType.CueList:
                case AcwPlaybackType.Memory:
                    // The event's type only chooses this branch; the collection is chosen from the
                    // subtype of the handle found for the id. When no handle exists, the id is
                    // treated as deleted.
                    PlaybackHandle playbackHandle = this.GetPlaybackHandle(playbackId);
                    if (playbackHandle == null)
                    {
                        this.OnPlaybackDeleted(playbackId);
                        break;
                    }
                    if (playbackHandle is ChaseHandle)
                    {
                        Chases.CreateOrUpdateInfoItemAsync(playbackHandle.PlaybackId);
                    }
                    if (playbackHandle is CueListHandle)
                    {
                        CueLists.CreateOrUpdateInfoItemAsync(playbackHandle.PlaybackId);
                    }
                    if (playbackHandle is MemoryHandle)
                    {
                        Memories.CreateOrUpdateInfoItemAsync(playbackHandle.PlaybackId);
                    }
                    break;

                default:
                    // Raising is passed to BeginInvoke instead of being called here. The lambda
                    // captures the parameter values, so later callbacks cannot change the id or
                    // type it raises.
                    this.BeginInvoke(new Action(() => this.RaisePlaybackChangedEvent(playbackId, type)));
                    break;
            }
        }

        #region Public changed event

        /// <summary>
        /// Occurs when [playback changed].
        /// </summary>
        public event EventHandler<PlaybackEventArgs> PlaybackChanged;

        /// <summary>
        /// Raises the <see cref="E:PlaybackChanged" /> event.
        /// </summary>
        /// <param name="playbackId">The playback identifier.</param>
        /// <param name="type">The playback type.</param>
        private void RaisePlaybackChangedEvent(int playbackId, AcwPlaybackType type)
        {
            try
            {
                // With no subscribers nothing is raised. An exception thrown by one subscriber is
                // logged, and the subscribers after it in the multicast list do not run for this
                // raise.
                if (this.PlaybackChanged != null)
                {
                    this.PlaybackChanged(this, new PlaybackEventArgs() { PlaybackId = playbackId, Type = type });
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }
        #endregion
        #endregion

        #region Playback Palette Updates

        /// <summary>
        /// Called when [playback palette updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PlaybackPaletteUpdatedEventArgs"/> instance containing the event data.</param>
        public void OnPlaybackPaletteUpdated(object sender, PlaybackPaletteUpdatedEventArgs e)
        {
            // One try covers the whole loop, so an exception from one palette is logged and the
            // remaining palettes in the same event are skipped.
            try
            {
                // Iterate over the updated palettes
                foreach (PlaybackCueEventData paletteUpdate in e.PlaybackCueInfo.Items)
                {
                    // Update the palette
                    Palettes.OnPaletteUpdated(paletteUpdate.PlaybackId);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        #endregion

        #region Playbacks Cue Macro Event
        /// <summary>
        /// Called when [fire playback cue macros].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FirePlaybackCueMacrosEventArgs"/> instance containing the event data.</param>
        public void OnFirePlaybackCueMacros(object sender, FirePlaybackCueMacrosEventArgs e)
        {
            var eventInfoList = e.MacroLinks;

            try
            {
                // Check if there is a linked macro
                if (this.macroController != null)
                {
                    // Iterate over the playback cues
                    foreach (var playbackMacroInfo in eventInfoList.Items)
                    {
                        // A link flagged MasterClient is recalled only when the session has no
                        // show-section role; links without the flag are always handled. With role
                        // None every link runs.
                        if (!playbackMacroInfo.MasterClient || this.Session.Role == Acw.Titan.AcwShowSectionRoles.None)
                        {
                            // Connect the playback to the required Macro
                            if (this.showController.LoadState == Weltezo.Acw.Titan.Show.LoadStates.Loaded)
                            {
                                RecallMacro(playbackMacroInfo);
                            }
                            else
                            {
                                // add to a queue to be executed on the close event for the load
                                lock (this.macroQueueLock)
                                {
                                    // While the show is not fully loaded, links are queued under
                                    // the lock and replayed by ShowController_LoadShowFinished, so
                                    // macros do not run against a partly loaded show. Nothing is
                                    // queued when macroController is null.
                                    this.macroQueue.Add(playbackMacroInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        /// <summary>
        /// Dropping links queued for the previous show keeps them from being replayed after the
        /// next load finishes.
        /// </summary>
        private void ShowController_BeforeNewShowEvent(object sender, EventArgs e)
        {
            lock (this.macroQueueLock)
            {
                this.macroQueue.Clear();
            }
        }

        /// <summary>
        /// The queue is replayed in arrival order and emptied while the lock is held, so a queued
        /// link is never run twice. If macroController is null, the queue is emptied without
        /// running anything.
        /// </summary>
        private void ShowController_LoadShowFinished(object sender, EventArgs e)
        {
            lock (this.macroQueueLock)
            {
                if (this.macroController != null)
                {
                    foreach (var playbackMacroInfo in this.macroQueue)
                    {
                        RecallMacro(playbackMacroInfo);
                    }
                }
                this.macroQueue.Clear();
            }
        }

        private void RecallMacro(PlaybackCueMacroLinkEventData macro)
        {
            // The handle is null when no playback exists for the id. It is still passed to the
            // macro as "this", next to the raw playback and cue ids.
            var handle = this.GetPlaybackHandle(macro.PlaybackId);
            this.macroController.RecallMacro(macro.MacroId,
                new ActionParameter("this", handle),
                new ActionParameter("playbackId", macro.PlaybackId),
                new ActionParameter("cueId", macro.CueId));

        }
        #endregion

        #region Playback Events

        /// <summary>
        /// Called when a Playback event is received.
        /// </summary>
        /// <param name="id">The identifier for the event.</param>
        /// <param name="eventData">The event data.</param>
        public void OnEvent(PlaybackEvents id, Acw.Events.AcwEventData eventData)
        {
        }

        #endregion
        #endregion

        #region Action Menu Functions

        #region Available Updates
        /// <summary>
        /// Gets the available updates.
        /// </summary>
        /// <value>
        /// The available updates.
        /// </value>
        List<AvailableUpdateInformation> AvailableUpdates
        {
            get
            {
                // First read after the field is null fetches through the setter.
                // GetAvailableUpdates returns null on a communication failure, so the field stays
                // null and the next read tries the library again.
                if (this.availableUpdates == null)
                {
                    this.AvailableUpdates = GetAvailableUpdates();
                }
                return this.availableUpdates;
            }
            set
            {
                // The old list is emptied in place before it is replaced, so any caller still
                // holding it sees it empty. Setting null, as ClearAvailableUpdates does, forces a
                // fresh fetch on the next read.
                if (value != this.availableUpdates)
                {
                    if (this.availableUpdates != null)
                    {
                        this.availableUpdates.Clear();
                    }
                    this.availableUpdates = value;
                }
            }
        }

        /// <summary>
        /// Gets the available updates.
        /// </summary>
        /// <returns>Available updates</returns>
        public List<AvailableUpdateInformation> GetAvailableUpdates()
        {
            try
            {
                var updates = new List<AvailableUpdateInformation>();
                // Asks the library for updates available to the current programmers, restricted to
                // the attributes in updateMask.
                var allUpdates = this.TitanCueLibrary.GetAvailableUpdates(Programmers.CurrentProgrammerIds, updateMask.AcwAttributeMask);

                var lookup = new Dictionary<int, AvailableUpdateInformation>();
                // Example: entries for cue 5 with palettes 0, 3, 3 and for cue 6 with palette 3.
                // Cue 5 yields palette item P holding both palette-3 entries, then cue item A; cue
                // 6 appends its entry to P, then adds cue item B. The result is [P, A, B], with P
                // holding three entries.
                foreach (var cueGroup in allUpdates.GroupBy(cue => cue.CueId))
                {
                    var update = new AvailableUpdateInformation(cueGroup);

                    // Entries with PaletteId 0 stay only in the cue group; every other entry is
                    // also collected under its palette.
                    var palettes = cueGroup.Where(info => info.PaletteId != 0);

                    update.Default = true;

                    foreach (var palette in palettes)
                    {
                        if (lookup.ContainsKey(palette.PaletteId))
                        {
                            // Concat builds a lazy chain, so the Info of a palette shared by
                            // several cues keeps growing as each cue is met.
                            lookup[palette.PaletteId].Info = lookup[palette.PaletteId].Info.Concat(Enumerable.Repeat(palette, 1));
                        }
                        else
                        {
                            var paletteUpdate = new AvailableUpdateInformation(Enumerable.Repeat(palette, 1))
                            {
                                Default = false,
                                IsPalette = true
                            };
                            // A palette item is added before the cue item of the first cue that
                            // uses it, and the lookup makes later cues append to it instead of
                            // creating a duplicate.
                            updates.Add(paletteUpdate);
                            lookup[palette.PaletteId] = paletteUpdate;
                        }
                    }
                    updates.Add(update);
                }
                return updates;
            }
            catch (CommunicationException ex)
            {
                // A communication failure is logged as a warning and reported as null; callers
                // treat null as an empty list.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
                return null;
            }

        }

        /// <summary>
        /// Sets the update playback handles.
        /// </summary>
        [MenuAction("SetAvailableUpdateHandles", typeof(VoidHandler))]
        public void SetAvailableUpdateHandles()
        {
            var updateHandles = new List<Handle>();
            // Reading AvailableUpdates may trigger the lazy fetch. Playback ids are deduplicated,
            // and ids with no handle are dropped by SelectNotNull.
            updateHandles.AddRange(
                (from update in (this.AvailableUpdates ?? Enumerable.Empty<AvailableUpdateInformation>())
                 select update.PlaybackId).Distinct().SelectNotNull(playbackId => GetPlaybackHandle(playbackId)));

            // Palette handles are added only for updates whose playback still has a handle,
            // deduplicated by palette id, and palette ids without a handle are dropped.
            updateHandles.AddRange(
                (from update in (this.AvailableUpdates ?? Enumerable.Empty<AvailableUpdateInformation>())
                 where GetPlaybackHandle(update.PlaybackId) != null
                 select update.PaletteId).Distinct().SelectNotNull(paletteId => paletteController.GetPaletteHandle(paletteId)));

            // All workspace handles join the list, and the combined list replaces the enabled set
            // in one call.
            updateHandles.AddRange(
                handleController.GetAllHandles(typeof(WorkspaceHandle), false));

            this.handleController.SetEnabledHandles(updateHandles);
        }

        /// <summary>
        /// Clears the available updates.
        /// </summary>
        [MenuAction("ClearAvailableUpdates", typeof(VoidHandler))]
        public void ClearAvailableUpdates()
        {
            // Undoes the highlights and enabled handles set by the update actions, and discards
            // the cached updates so the next access fetches again.
            this.handleController.ClearAllHighlights();
            this.handleController.ClearEnabledHandles();
            this.AvailableUpdates = null;
        }

        /// <summary>
        /// Filters the available updates into menu items.
        /// </summary>
        [MenuAction("FilterAvailableUpdates", typeof(MenuItemsStringHandleFloatHandler))]
        public List<MenuItem> FilterAvailableUpdates(string filterText, Handle filterHandle, float cueNumber)
        {
            List<MenuItem> items = new List<MenuItem>();
            // Highlights are rebuilt from nothing on every filter call.
            this.handleController.ClearAllHighlights();
            // The escaped text must start at a word boundary or where a letter meets a digit,
            // ignoring case. For example, "5" matches "Cue 5" and "Q5" but not "15".
            Regex menuItemFilter = new Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(filterText), RegexOptions.IgnoreCase);
            foreach (AvailableUpdateInformation update in this.AvailableUpdates ?? Enumerable.Empty<AvailableUpdateInformation>())
            {
                // A playback handle keeps only updates that involve that playback, and, when
                // cueNumber is above 0 and found in CueNumberMap, only updates that touch that
                // cue. An unmapped cue number skips the cue test. Any other handle keeps only
                // palette updates, and a palette handle narrows them further to its palette id.
                if (filterHandle != null)
                {
                    if (filterHandle is PlaybackHandle playbackFilterHandle)
                    {
                        if (update.Info.Any(cue => cue.PlaybackId == playbackFilterHandle.PlaybackId) == false) continue;

                        if (cueNumber > 0)
                        {
                            if (playbackFilterHandle.Info.CueNumberMap.TryGetValue(cueNumber, out PlaybackCueInformation cueInfo))
                            {
                                if (update.Info.Any(cue => cue.CueId == cueInfo.Id) == false) continue;
                            }
                        }
                        
                    }
                    else
                    {
                        if (!update.IsPalette) continue;
                        if (filterHandle is PaletteHandle paletteFilterHandle)
                            if (update.PaletteId != paletteFilterHandle.PaletteId) continue;
                    }
                }

                MenuItem item = null;
                Handle handle = null;

                // Palette items are listed only while their playback still has a handle. Later
                // code recognises them by the name "Palette" and uses their Id as the palette id
                // text.
                if (update.IsPalette)
                {
                    if (GetPlaybackHandle(update.PlaybackId) != null)
                    {
                        int paletteId = update.PaletteId;
                        handle = paletteController.GetPaletteHandle(paletteId);
                        if (handle != null)
                            item = new MenuItem(paletteId.ToString(), "Palette", handle.GetDescription(false));
                    }
                }
                else
                {
                    var playbackHandle = this.GetPlaybackHandle(update.PlaybackId);
                    if (playbackHandle != null && playbackHandle.Info != null)
                    {
                        int cueId = update.CueId;
                        item = new MenuItem(cueId.ToString(), "Cue", playbackHandle.GetDescription(false));
                        // When the playback has more than one cue, a second caption line gives the
                        // cue name, or "Cue n" when the name is blank.
                        if (playbackHandle.Info.PlaybackInfo.Cues.Count > 1)
                        {
                            var cueInfo = playbackHandle.Info.CueIdMap[cueId];
                            if (string.IsNullOrWhiteSpace(cueInfo.Name))
                                item.Caption.Caption += string.Format("\nCue {0}", cueInfo.CueNumber);
                            else
                                item.Caption.Caption += string.Format("\n{0}", cueInfo.Name);
                        }
                        handle = playbackHandle;
                    }
                }
                if (item != null)
                {
                    // An empty filter accepts every item; otherwise the regex is tested against
                    // the full caption, including the added cue line.
                    if (string.IsNullOrEmpty(filterText) || menuItemFilter.IsMatch(item.Caption.Caption))
                    {
                        // Tag keeps the raw update entries. The toggle and perform actions cast it
                        // back and read its First() entry.
                        item.Tag = update.Info;
                        // Under a playback filter, cue items start highlighted and palette items
                        // do not; otherwise Default decides, which is true for cue groups and
                        // false for palette entries.
                        item.Highlight = filterHandle is PlaybackHandle ? !update.IsPalette : update.Default;
                        items.Add(item);
                        this.handleController.SetHandleHighlight(handle, item.Highlight);
                    }
                }
            }
            // When nothing ended up highlighted, for instance when a palette filter lists only
            // palettes whose Default is false, every listed item and its handle are highlighted,
            // so a non-empty list always has a preselection.
            if (!items.Any(item => item.Highlight == true))
            {
                foreach (MenuItem item in items)
                {
                    item.Highlight = true;
                    Handle itemHandle = null;
                    if (item.Name == "Palette")
                    {
                        itemHandle = paletteController.GetPaletteHandle(((IEnumerable<FixtureControlPlaybackCueInformation>)item.Tag).First().PaletteId);
                    }
                    else
                    {
                        itemHandle = this.GetPlaybackHandle(((IEnumerable<FixtureControlPlaybackCueInformation>)item.Tag).First().PlaybackId);
                    }
                    if (itemHandle != null)
                        handleController.SetHandleHighlight(itemHandle, true);
                }
            }
            // UpdateAvailable reflects only what the current filter produced, not the full list of
            // updates.
            this.UpdateAvailable = items.Count > 0;
            return items;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [update available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [update available]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateAvailable
        {
            get { return this.updateAvailable.Value; }
            set { this.updateAvailable.Value = value; }
        }

        /// <summary>
        /// Toggles the update playback highlight.
        /// </summary>
        [MenuAction("ToggleAvailableUpdateHighlight", typeof(MenuItemInMenuHandler))]
        public void ToggleAvailableUpdateHighlight(IMenu menu, MenuItem menuItem)
        {
            // A palette item drives its palette handle directly. A cue item's playback handle
            // stays highlighted while any highlighted cue item of the same playback remains. For
            // example, with cues 1 and 2 of one playback highlighted, turning cue 1 off leaves the
            // handle on.
            menuItem.Highlight = !menuItem.Highlight;
            if (menuItem.Name == "Palette")
            {
                Handle handle = paletteController.GetPaletteHandle(((IEnumerable<FixtureControlPlaybackCueInformation>)menuItem.Tag).First().PaletteId);
                this.handleController.SetHandleHighlight(handle, menuItem.Highlight);
            }
            else
            {
                int playbackId = ((IEnumerable<FixtureControlPlaybackCueInformation>)menuItem.Tag).First().PlaybackId;
                Handle handle = this.GetPlaybackHandle(playbackId);
                this.handleController.SetHandleHighlight(handle, menu.Items.Any(item => item.Highlight == true && item.Name == "Cue" &&
                    ((IEnumerable<FixtureControlPlaybackCueInformation>)item.Tag).First().PlaybackId == playbackId));
            }
        }

        /// <summary>
        /// Performs the updates.
        /// </summary>
        /// <param name="currentMenu">The current menu.</param>
        [MenuAction("PerformUpdates", "Update Items", false)]
        public void PerformUpdates(IMenu currentMenu)
        {
            // One script token covers the cue update and every palette update issued below.
            var token = this.Session.CreateScriptToken();
            var updateList = new List<FixtureControlPlaybackCueInformation>();

            var palettesToUpdate = new Dictionary<string, List<FixtureControlPlaybackCueInformation>>();
            // Highlighted palette items are keyed by their Id text; a repeated id replaces the
            // earlier entry list.
            foreach (var paletteItem in currentMenu.Items.Where(item => item.Highlight == true && item.Name == "Palette"))
                palettesToUpdate[paletteItem.Id] = ((IEnumerable<FixtureControlPlaybackCueInformation>)paletteItem.Tag).ToList();

            // Cue entries whose palette is being updated as a palette are left out so they are not
            // sent twice. For example, with palette 3 highlighted, cue entries linked to palette 3
            // are dropped and the others kept.
            foreach (var cueItem in currentMenu.Items.Where(item => item.Highlight == true && item.Name == "Cue"))
                updateList.AddRange(((IEnumerable<FixtureControlPlaybackCueInformation>)cueItem.Tag).Where(cue => palettesToUpdate.ContainsKey(cue.PaletteId.ToString()) == false));


            try
            {
                // The cue update is skipped when nothing remains. Each palette is then updated
                // with its own entry list, using the palette id of the first entry and the setting
                // for auto-updating palette playbacks.
                if (updateList.Count > 0)
                    this.TitanCueLibrary.PerformCueUpdate(token, Programmers.CurrentProgrammerIds, updateList, updateMask.AcwAttributeMask);

                foreach (var update in palettesToUpdate)
                {
                    this.TitanCueLibrary.PerformPaletteUpdate(token, Programmers.CurrentProgrammerIds, update.Value.First().PaletteId, update.Value, updateMask.AcwAttributeMask, this.settingsController.AutoUpdatePalettePlaybacks);
                }
            }
            catch (CommunicationException ex)
            {
                // A communication failure is logged as a warning. A failing cue update skips all
                // palette updates, and a failing palette update skips the palettes after it.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        #endregion

        internal void SwitchOffCueFixtureControls(AcwTransactionToken token, IEnumerable<CueControlLink> controlsToOff, CueControlLink.AcwCueControlProperty controlCuePropertyToOff)
        {
            // Copies the controls into a list before the library call; SwitchOnCueFixtureControls
            // below does the same for switching on.
            TitanCueLibrary.SwitchOffPlaybackCueFixtureControls(token, controlsToOff.ToList(), controlCuePropertyToOff);
        }

        internal void SwitchOnCueFixtureControls(AcwTransactionToken token, IEnumerable<CueControlLink> controlsToOn, CueControlLink.AcwCueControlProperty controlCuePropertyToOn)
        {
            TitanCueLibrary.SwitchOnPlaybackCueFixtureControls(token, controlsToOn.ToList(), controlCuePropertyToOn);
        }

        #endregion
    }
}
