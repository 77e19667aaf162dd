/*
 * Collects pending cue and palette updates from the cue library, turns them into filterable,
 * highlightable menu items, and applies the highlighted ones in one scripted call sequence. The
 * AvailableUpdates list is shared state: SetAvailableUpdateHandles and FilterAvailableUpdates read
 * it (treating null as empty), and ClearAvailableUpdates sets it to null. Each menu item keeps its
 * update entries in Tag and is named "Palette" or "Cue", and ToggleAvailableUpdateHighlight and
 * PerformUpdates branch on that name when they read it back. The rest sets blocked shapes on cues,
 * clamps playback speeds and applies them both remotely and to the local playback info, and feeds
 * tap-tempo taps into a per-playback buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.PlaybackEditing;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackController : DistributedController
    {
        private delegate EventPropergation QuickBuildPlaybacksHandler (string group, List <int> indexList, Handle destHand);

        public delegate EventPropergation AppendOrInsertPlaybackStepItemHandleHandler (Handle handle, float cueNumber);

        public delegate void FloatIEnumerableHandler (IEnumerable <PlaybackCueHandle> selection, float value);

        public delegate float GetNextStepHintHandler (Handle playbackHandle);

        public delegate void HandlePropertyBoolHandler (Handle handle, string propertyId, bool flag);

        public delegate bool HandleTestHandler (Handle handle);
        public delegate void IndexHandlePropertyHandler (int index, Handle handle, string propertyId);

        public delegate void IntHandleHandler (int id, Handle handle);

        public delegate Handle ConvertPlaybackHandler (Handle handle);

        public delegate void MergePlaybackCueHandler (Handle firstHandle, bool updateOnly);

        public delegate void MergePlaybackCueIfMatchedHandler (Handle firstHandle, Handle secondHandle, bool updateOnly);

        /// <summary>
        /// FilterAvailableUpdates has this signature, and its MenuAction attribute names this
        /// delegate type.
        /// </summary>
        public delegate List <MenuItem> MenuItemsStringHandleFloatHandler (string str, Handle handle, float f);

        public delegate void SteppedPlaybackCueOptionsHandler (Handle handle, float cueNumber, bool updateOnly);

        public delegate void SteppedPlaybackCueHandler (Handle handle, float cueNumber);

        public delegate void SteppedPlaybackCuePropertyHandler (Handle handle, float cueNumber, string propertyId);
        public delegate void SteppedPlaybackCueRangeHandler (Handle handle, float startCueNumber, float endCueNumber);

        public delegate void StoreCueHandler (string group, int index, bool updateOnly);

        public delegate bool TestHandler();
        private delegate void PlaybackCueHandleHandler (PlaybackCueHandle cueHandle);

        public delegate void UpdatePlaybackCuesHandler (IEnumerable <Handle> handles, bool replace, bool updateOnly);

        public static string EditTimesMaskId = "EditTimes";

        public enum RecordStepActions
        {
            Append,
            Insert,
            Overwrite
        }

        #region Available playback update methods

        /// <summary>
        /// Groups the library's update entries by CueId, so each cue gets one playback item marked
        /// Default. Each distinct non-zero PaletteId gets one palette item, with Default false and
        /// IsPalette true. That item is added just before the first cue item that references the
        /// palette. Example: cue 5 has entries for palettes 2 and 0, and cue 6 has one for palette
        /// 2; the result is [palette 2 (entries from cues 5 and 6), cue 5, cue 6].
        /// </summary>
        public List <AvailableUpdateInformation> GetAvailableUpdates()
        {
            try {
                var returnValue = new List <AvailableUpdateInformation> ();
                var availableUpdates = TitanCueLibrary.GetAvailableUpdates (Programmers.CurrentProgrammerIds, updateMask.AcwAttributeMask);
                var paletteLookup = new Dictionary <int, AvailableUpdateInformation>();

                foreach (var cueGroup in availableUpdates.GroupBy (cue => cue.CueId)) {
                    // Construct playback update item first
                    var playbackItem = new AvailableUpdateInformation (cueGroup);

                    // Entries with PaletteId 0 create no palette item, but they stay in the cue's
                    // own item.
                    var paletteUpdates = cueGroup.Where (info => info.PaletteId != 0);

                    playbackItem.Default = true;

                    // Construct palette update items where necessary
                    foreach (var paletteUpdate in paletteUpdates) {
                        if (paletteLookup.ContainsKey (paletteUpdate.PaletteId)) {
                            // A later cue that uses the same palette only extends the existing
                            // palette item's Info, so no second palette item is created.
                            paletteLookup [paletteUpdate.PaletteId].Info = paletteLookup [paletteUpdate.PaletteId].Info.Concat (Enumerable.Repeat (paletteUpdate, 1));
                        } else {
                            var paletteItem = new AvailableUpdateInformation (Enumerable.Repeat (paletteUpdate, 1));

                            paletteItem.Default = false;
                            paletteItem.IsPalette = true;

                            returnValue.Add (paletteItem);
                            paletteLookup [paletteUpdate.PaletteId] = paletteItem;
                        }
                    }

                    returnValue.Add (playbackItem);
                }

                return returnValue;
            } catch (CommunicationException ex) {
                ExceptionManager.LogException (ex, TraceEventType.Warning);
                // Returns null rather than an empty list on a communication failure, which is why
                // readers of AvailableUpdates fall back to an empty sequence.
                return null;
            }
        }

        [MenuAction ("SetAvailableUpdateHandles", typeof (VoidHandler))]
        public void SetAvailableUpdateHandles()
        {
            var enabledHandles = new List <Handle> ();

            // SelectNotNull drops any playback id that has no handle, so updates for playbacks
            // that are not shown enable nothing.
            enabledHandles.AddRange ((AvailableUpdates ?? Enumerable.Empty <AvailableUpdateInformation> ()).Select (update => update.PlaybackId).Distinct().SelectNotNull (playbackId => GetPlaybackHandle (playbackId)));
            // Palettes are enabled only when their update's playback handle exists, matching the
            // rule FilterAvailableUpdates uses when it builds palette items.
            enabledHandles.AddRange ((AvailableUpdates ?? Enumerable.Empty <AvailableUpdateInformation> ()).Where (update => GetPlaybackHandle (update.PlaybackId) != null).Select (update => update.PaletteId).Distinct().SelectNotNull (paletteId => paletteController.GetPaletteHandle (paletteId)));

            // Workspace handles are added as well, so they stay enabled alongside the playbacks
            // and palettes that have updates.
            enabledHandles.AddRange (handleController.GetAllHandles (typeof (WorkspaceHandle), false));

            handleController.SetEnabledHandles (enabledHandles);
        }

        [MenuAction ("ClearAvailableUpdates", typeof (VoidHandler))]
        public void ClearAvailableUpdates()
        {
            // Highlights and enabled handles are cleared before the list is dropped, so no handle
            // keeps a highlight for an update that is gone.
            handleController.ClearAllHighlights();
            handleController.ClearEnabledHandles();
            AvailableUpdates = null;
        }

        [MenuAction ("FilterAvailableUpdates", typeof (MenuItemsStringHandleFloatHandler))]
        public List <MenuItem> FilterAvailableUpdates (string filterText, Handle filterHandle, float cueNumber)
        {
            var returnValue = new List <MenuItem> ();
            handleController.ClearAllHighlights();
            // Matches the escaped filter text at a word boundary or where a letter meets a digit,
            // ignoring case. For example, "3" matches both "Cue 3" and "Playback3". A null filter
            // becomes an empty pattern.
            var regex = new Regex ("(\\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape (filterText ?? string.Empty), RegexOptions.IgnoreCase);

            foreach (var upd in AvailableUpdates ?? Enumerable.Empty <AvailableUpdateInformation> ()) {
                // A playback handle keeps only updates that touch that playback, and palette items
                // pass if any of their entries do. Any other handle keeps only palette items,
                // further limited to one palette when the handle is a PaletteHandle.
                if (filterHandle != null) {
                    if (filterHandle is PlaybackHandle) {
                        var playbackHandle = filterHandle as PlaybackHandle;
                        if (!upd.Info.Any (cue => cue.PlaybackId == playbackHandle.PlaybackId)) {
                            continue;
                        }
                        // A positive cue number narrows the list to updates that contain that cue.
                        // If the number is not in the playback's cue map, no cue filtering is
                        // applied.
                        if (cueNumber > 0) {
                            PlaybackCueInformation cueInfo = null;
                            if (playbackHandle.Info.CueNumberMap.TryGetValue (cueNumber, out cueInfo) && !upd.Info.Any (cue => cue.CueId == cueInfo.Id)) {
                                continue;
                            }
                        }
                    } else if (!upd.IsPalette) {
                        continue;
                    } else {
                        var paletteHandle = filterHandle as PaletteHandle;
                        if (paletteHandle != null && upd.PaletteId != paletteHandle.PaletteId) {
                            continue;
                        }
                    }
                }

                MenuItem item = null;
                Handle drawer = null;

                // A palette item is listed only when the playback handle for its update resolves,
                // and it is drawn on the palette's handle. Its item Id is the palette id, which
                // PerformUpdates later uses as a dictionary key.
                if (upd.IsPalette) {
                    if (GetPlaybackHandle (upd.PlaybackId) != null) {
                        var paletteId = upd.PaletteId;

                        drawer = paletteController.GetPaletteHandle(paletteId);
                        if (drawer != null) {
                            item = new MenuItem (paletteId.ToString (), "Palette", drawer.GetDescription (false));
                        }
                    }
                } else {
                    var playbackHandle = GetPlaybackHandle (upd.PlaybackId);
                    if (playbackHandle != null && playbackHandle.Info != null) {
                        var cueId = upd.CueId;
                        item = new MenuItem (cueId.ToString (), "Cue", playbackHandle.GetDescription (false));
                        // The cue name, or "Cue n" when the name is blank, is added as a second
                        // caption line only when the playback has more than one cue.
                        if (playbackHandle.Info.PlaybackInfo.Cues.Count > 1) {
                            var cueInfo = playbackHandle.Info.CueIdMap [cueId];
                            if (string.IsNullOrWhiteSpace (cueInfo.Name)) {
                                item.Caption.Caption += string.Format ("\nCue {0}", cueInfo.CueNumber);
                            } else {
                                item.Caption.Caption += string.Format ("\n{0}", cueInfo.Name);
                            }
                        }
                        drawer = playbackHandle;
                    }
                }

                if (item != null) {
                    // The regex runs against the full caption, including the added cue line. An
                    // empty filter accepts every item.
                    if (string.IsNullOrEmpty (filterText) || regex.IsMatch (item.Caption.Caption)) {
                        item.Tag = upd.Info;
                        // Under a playback filter, cue items start highlighted and palette items
                        // do not. Otherwise Default decides, and Default is true only for cue
                        // items.
                        item.Highlight = filterHandle is PlaybackHandle ? !upd.IsPalette : upd.Default;

                        returnValue.Add (item);
                        handleController.SetHandleHighlight (drawer, item.Highlight);
                    }
                }
            }

            // If no item ended up highlighted, for example when a non-playback filter leaves only
            // palette items, every item and its handle is highlighted. The handle is looked up
            // again from the first entry in the item's Tag.
            if (!returnValue.Any (item => item.Highlight)) {
                foreach (var item in returnValue) {
                    item.Highlight = true;

                    Handle handle = null;
                    if(item.Name == "Palette" ) {
                        handle = paletteController.GetPaletteHandle (((item.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).First()).PaletteId);
                    } else {
                        handle = GetPlaybackHandle ((item.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).First().PlaybackId);
                    }

                    if (handle != null) {
                        handleController.SetHandleHighlight (handle, true);
                    }
                }
            }

            // Set on every filter pass, so it reflects only the items that passed the current
            // filter.
            UpdateAvailable = returnValue.Count != 0;
            
            return returnValue;
        }

        /// <summary>
        /// Reads and writes updateAvailable.Value directly.
        /// </summary>
        public bool UpdateAvailable {
            get {
                return updateAvailable.Value;
            }

            set {
                updateAvailable.Value = value;
            }
        }

        [MenuAction ("ToggleAvailableUpdateHighlight", typeof (MenuItemInMenuHandler))]
        public void ToggleAvailableUpdateHighlight (IMenu menu, MenuItem menuItem)
        {
            menuItem.Highlight = !menuItem.Highlight;
            if (menuItem.Name == "Palette") {
                var handle = paletteController.GetPaletteHandle ((menuItem.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).First().PaletteId);
                handleController.SetHandleHighlight (handle, menuItem.Highlight);
            } else {
                var playbackId = (menuItem.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).First().PlaybackId;
                var handle = GetPlaybackHandle (playbackId);
                // Several cue items can share one playback handle. That handle therefore stays
                // highlighted while any highlighted Cue item in the menu belongs to the same
                // playback, not just the one being toggled.
                handleController.SetHandleHighlight (handle, menu.Items.Any (item => item.Highlight && item.Name == "Cue" && (item.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).First().PlaybackId == playbackId));
            }
        }

        [MenuAction ("PerformUpdates", "Update Items")]
        public void PerformUpdates (IMenu currentMenu)
        {
            // One script token is shared by the cue update and every palette update below.
            var token = Session.CreateScriptToken();

            var cuesToUpdate = new List<FixtureControlPlaybackCueInformation>();

            var palettesToUpdate = new Dictionary <string, List <FixtureControlPlaybackCueInformation>> ();

            foreach (var menuItem in currentMenu.Items.Where (item => item.Highlight && item.Name == "Palette")) {
                // Keyed by the item Id, which is the palette id as a string. Cue entries are
                // checked against these keys by calling ToString on their PaletteId.
                palettesToUpdate [menuItem.Id] = (menuItem.Tag as IEnumerable <FixtureControlPlaybackCueInformation>).ToList();
            }

            foreach (var menuItem in currentMenu.Items.Where (item => item.Highlight && item.Name == "Cue")) {
                // Cue entries whose palette is also selected are left out, because the palette
                // update covers them. Example: a cue item has entries for palettes 2 and 0, and
                // palette 2 is highlighted; only the palette 0 entry goes to the cue update.
                cuesToUpdate.AddRange ((menuItem.Tag as IEnumerable<FixtureControlPlaybackCueInformation>).Where (cue => !palettesToUpdate.ContainsKey (cue.PaletteId.ToString ())));
            }

            try {
                // The cue update call is skipped when every selected cue entry was covered by a
                // selected palette.
                if (cuesToUpdate.Count > 0) {
                    TitanCueLibrary.PerformCueUpdate (token, Programmers.CurrentProgrammerIds, cuesToUpdate, updateMask.AcwAttributeMask);
                }

                foreach (var paletteKey in palettesToUpdate) {
                    // One call per selected palette. The palette id comes from the first entry,
                    // and the AutoUpdatePalettePlaybacks setting is passed through. A
                    // communication failure is logged as a warning, and any calls already made
                    // inside the try are not undone.
                    TitanCueLibrary.PerformPaletteUpdate (token, Programmers.CurrentProgrammerIds,
                        paletteKey.Value.First().PaletteId,
                        paletteKey.Value,
                        updateMask.AcwAttributeMask,
                        settingsController.AutoUpdatePalettePlaybacks);
                }
            } catch (CommunicationException ex) {
                ExceptionManager.LogException (ex, TraceEventType.Warning);
            }
        }
        #endregion

        #region Cue editing methods

        #region Cue fixture control methods

        /// <summary>
        /// The controls are copied to a list before being handed to the library, and the operation
        /// is recorded under the caller's token.
        /// </summary>
        internal void SwitchOffCueFixtureControls (AcwTransactionToken token, IEnumerable <CueControlLink> controlsToOff, CueControlLink.AcwCueControlProperty controlCuePropertyToOff)
        {
            TitanCueLibrary.SwitchOffPlaybackCueFixtureControls (token, controlsToOff.ToList(), controlCuePropertyToOff);
        }

        internal void SwitchOnCueFixtureControls (AcwTransactionToken token, IEnumerable <CueControlLink> controlsToOn, CueControlLink.AcwCueControlProperty controlCuePropertyToOn)
        {
            TitanCueLibrary.SwitchOnPlaybackCueFixtureControls (token, controlsToOn.ToList(), controlCuePropertyToOn);
        }

        #endregion

        #endregion
        
        #region Programmer playback cue methods

        /// <summary>
        /// Returns null when there are no current programmer ids. Otherwise it fetches the cue for
        /// the current playback and cue id pair.
        /// </summary>
        internal PlaybackCueInformation GetProgrammerInfo()
        {
            var ids = Programmers.CurrentProgrammerIds;

            if (ids.IsEmpty) {
                return null;
            }

            return TitanCueLibrary.GetPlaybackCue (Programmers.CurrentProgrammerIds.PlaybackId, Programmers.CurrentProgrammerIds.CueId);
        }

        /// <summary>
        /// Unlike the parameterless overload, this one does not check whether the pair is empty.
        /// </summary>
        internal PlaybackCueInformation GetProgrammerInfo (AcwProgrammerIdPair programmerIdPair)
        {
            return TitanCueLibrary.GetPlaybackCue (programmerIdPair.PlaybackId, programmerIdPair.CueId);
        }

        public void CachePlaybackCueFixtureInfo (PlaybackCueHandle cue)
        {
            CueController.CacheCueFixtureInfo (cue);
        }
        #endregion

        #region Cue property methods

        [MenuAction ("SetCueBlockedShape", "Set Blocked Shape {0}")]
        public void SetCueBlockedShape (int playbackId, int cueId, int shapeId, bool blocked)
        {
            // Wraps the single shape id into a sequence so that one path handles both the add and
            // the remove.
            SetCueBlockedShapes (playbackId, cueId, shapeId.ToEnumerable(), blocked);
        }

        [MenuAction ("SetCueBlockedShapes", "Set Blocked Shapes {0}")]
        public void SetCueBlockedShapes (int playbackId, int cueId, IEnumerable <int> shapeIds, bool blocked)
        {
            try {
                // Labels the recorded script action "On" or "Off" to match the requested state.
                ActionScript.AnnotateContextDescription (blocked ? "On" : "Off");

                var token = Session.CreateToken();
                if (blocked) {
                    TitanCueLibrary.AddBlockedShapesToPlaybackCue (token, new AcwPlaybackIdPair (playbackId, cueId), shapeIds);
                } else {
                    TitanCueLibrary.RemoveBlockedShapesFromPlaybackCue (token, new AcwPlaybackIdPair (playbackId, cueId), shapeIds);
                }
            } catch (CommunicationException ex) {
                ExceptionManager.LogException (ex, TraceEventType.Warning);
            }
        }

        #endregion

        #region Playback Time/iPhone sync related methods

        /// <summary>
        /// The user setting is read on every access. It decides whether speed changes go to the
        /// temporary BPM or to the regular BPM, both remotely and locally.
        /// </summary>
        public bool UseTemporarySpeed {
            get { return Provider.GetPropertyBoolean ("UserSettings.UseTemporaryChaseSpeed"); }
        }

        public void SetPlaybackSpeed (AcwTransactionToken token, float value, int playbackId)
        {
            // Clamps the speed to the range 0 to 3600. For example, 5000 becomes 3600 and -10
            // becomes 0.
            if (value > 3600) {
                value = 3600;
            }

            if (value < 0) {
                value = 0;
            }

            // The property name depends on UseTemporarySpeed. The local copy is then updated with
            // the same clamped value.
            TitanCueLibrary.SetPlaybackPropertyValue (token, playbackId,
                new TitanProperty <PlaybackProperties> ((PlaybackProperties)(UseTemporarySpeed ? "TemporyBPM" : "BPM"), value));
            UpdateLocalPlaybackSpeed (value, playbackId);
        }

        public void SetPlaybackSpeedAndSync (AcwTransactionToken token, float value, int playbackId, DateTime timeStamp)
        {
            // Uses the same 0 to 3600 clamp as SetPlaybackSpeed, then sends the value with the
            // timestamp so the library can sync it.
            if (value > 3600) {
                value = 3600;
            }

            if (value < 0) {
                value = 0;
            }

            TitanCueLibrary.SetPlaybackSpeedAndSync (token, playbackId, value, timeStamp, UseTemporarySpeed);
            UpdateLocalPlaybackSpeed (value, playbackId);
        }

        /// <summary>
        /// Writes the value into the local playback info field chosen by UseTemporarySpeed, then
        /// raises OnSelfUpdated. It does nothing when the playback has no handle or no info.
        /// </summary>
        private void UpdateLocalPlaybackSpeed (float value, int playbackId)
        {
            //Request the change to take effect locally.
            var localHandle = GetPlaybackInfo (GetPlaybackHandle (playbackId));

            if (localHandle != null && localHandle.PlaybackInfo != null) {
                if (UseTemporarySpeed) {
                    localHandle.PlaybackInfo.TemporyBpm = value;
                } else {
                    localHandle.PlaybackInfo.Bpm = value;
                }

                localHandle.OnSelfUpdated();
            }
        }

        [MenuAction ("TapTempo", "Adjust Playback Speed")]
        public void TapTempo (Handle handle, DateTime panelTimeStamp)
        {
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null) {
                // Each playback is registered once, starting from its current BPM. The callback
                // receives the computed speed and time for every later tap.
                if (!tapBuffer.Contains (playbackHandle.TitanId)) {
                    tapBuffer.Add (playbackHandle.TitanId, playbackHandle.Info.PlaybackInfo.Bpm, (id, bpm, time) => {
                            var localHandle = GetPlaybackInfo (GetPlaybackHandle (id));

                            // A speed source that is a grand master has the master set and synced.
                            // Otherwise the playback's own speed is set through a BPM property
                            // edit token.
                            if (localHandle.PlaybackInfo.SpeedSource.Type == AcwMasterType.GrandMaster) {
                                mastersController.SetAndSyncMaster (localHandle.PlaybackInfo.SpeedSource, bpm, time);
                            } else {
                                SetPlaybackSpeedAndSync (Session.CreatePropertyEditToken (id, "BPM"), (float)bpm, id, time);
                            }
                        });
                }

                // Panel timestamps are converted to server time before buffering, so the computed
                // speed is synced in server time. Handles that are not playbacks are ignored.
                tapBuffer.Tap (playbackHandle.TitanId, Session.ConvertLocalTimeToServerTime (panelTimeStamp));
            }
        }
        #endregion

        private static object ConvertLegacyCueTimeValue (object val, Version version)
        {
            return version < new Version ("1.0.0.0") && val is float ? AcwTimeSpan.FromSeconds ((float)val) : val;
        }

        /// <summary>
        /// A time with no value is replaced by AcwTimeSpan.Zero.
        /// </summary>
        private static AcwTimeSpan CueTimeOrZero (AcwTimeSpan time)
        {
            return time.HasValue ? time : AcwTimeSpan.Zero;
        }

        /// <summary>
        /// Applies the same rule as ConvertLegacyCueTimeValue, but to playback time values.
        /// </summary>
        private static object ConvertLegacyPlaybackTimeValue (object val, Version version)
        {
            return version < new Version ("1.0.0.0") && val is float ? AcwTimeSpan.FromSeconds ((float)val) : val;
        }

        private static AcwTimeSpan PlaybackTimeOrZero (AcwTimeSpan time)
        {
            return time.HasValue ? time : AcwTimeSpan.Zero;
        }
    }

    /// <summary>
    /// Carries a playback handle for events. Both the constructor and the setter assign the handle.
    /// </summary>
    public class PlaybackHandleEventArgs : EventArgs
    {
        public PlaybackHandle PlaybackHandle { get; set; }

        public PlaybackHandleEventArgs (PlaybackHandle playbackHandle)
        {
            PlaybackHandle = playbackHandle;
        }
    }

    /// <summary>
    /// Both properties are set after construction, since the parameterless constructor leaves them
    /// at their defaults.
    /// </summary>
    public class PlaybackEventArgs : EventArgs
    {
        public int PlaybackId { get; set; }

        public AcwPlaybackType Type { get; set; }

        public PlaybackEventArgs()
        {
        }
    }
}
