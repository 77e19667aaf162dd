/*
 * Menu-driven playback operations and handle operations for playback handles live here. They cover
 * quick cue builds, cue list edit entry, cue step and effect deletion, cue legends, cue control
 * levels, and autoload storing, plus handle operations such as describe, delete, copy, link, move,
 * legend, icon, halo and user number. Most changes create a script token from Session and pass it
 * to TitanCueLibrary together with Session.ClientId. Work that depends on the handle type is sent
 * to the Memories, Chases or CueLists collections by testing for MemoryHandle, ChaseHandle or
 * CueListHandle. Load restores the record mode and master release time under stateLock. Reset and
 * InitialiseShow clear caches and resynchronise handles with the show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles;
using System.Xml;
using Acn;
using Weltezo.Titan.Settings;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Custom;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.Visitor;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Matrix;
using Weltezo.Screens.Layout;
using System.Diagnostics;
using System.Xml.XPath;
using Weltezo.General.ExceptionHandling;
using System.Globalization;
using Weltezo.LapPad;
using System.CodeDom;
using Weltezo.Titan.TitanService;
using Weltezo.Titan.Controllers.Drag;
using Weltezo.Titan.Controllers.Handles.Proxy;
using Weltezo.Titan.Controllers.Handles.BackEnd;
using Weltezo.Titan.Controllers.Handles.GUI;
using Weltezo.Titan.Controllers.Stomp;
using Weltezo.Serialisation;
using Weltezo.TilitiesUtils.Internal;
using Titan.Internal;
using Weltezo.Titan.Fixture;
using Weltezo.Titan.Controllers.Handles.Support;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Profiling;
using Weltezo.Titan.Usb.Interface;
using Weltezo.Titan.Controllers.Matrix.Fixture;
using Weltezo.UI.ButtonModel;
using Weltezo.Titan.Art;
using Weltezo.Titan.Usb.Layer;
using Weltezo.Titan.Controllers.Wait;
using Weltezo.Titan.Controllers.Nudge;
using System.Collections.Concurrent;
using Weltezo.Titan.Controllers.Run;
using Weltezo.Titan.Controllers.Lapper;
using Weltezo.Screens.Utilities;
using Weltezo.Titan.Controllers.Playback.Macros;
using Weltezo.Titan.Controllers.Stomp.ButtonActions;
using Weltezo.Titan.Controllers.ValueProcess;
using Weltezo.Titan.TitanTestWindow;
using Weltezo.Titan.Controllers.Humanise;
using Weltezo.Titan.Controllers.GrandMaster;
using Weltezo.Titan.Controllers.Cues.ConstraintSolver;
using Weltezo.Titan.Controllers.Clipboard;
using Weltezo.Titan.Controllers.Wizards;
using Weltezo.Titan.Controllers.DragContext.ProgrammerDragContext;
using Weltezo.Titan.HelpMode;
using Weltezo.Titan.Controllers.Macro;
using Weltezo.Titan.Controllers.Knobs;
using Weltezo.Titan.Graphics;
using Weltezo.Titan.Column;
using Weltezo.Titan.Filters;
using Weltezo.Logging;
using Weltezo.Titan.Controllers.DragContext.ProgrammerDragContext.DragModes;
using Weltezo.Titan.Controllers.Layout;
using Weltezo.Titan.Graphics.Drawer;
using Weltezo.Titan.Controllers.Setup;
using Weltezo.Titan.Controllers.Mixer;
using Weltezo.Titan.Controllers.Searcher;
using Weltezo.Titan.Adjust;
using Tilities.Logging;
using Weltezo.Titan.Controllers.Agents;
using Weltezo.Titan.Controllers.Autoloads;
using Weltezo.Titan.Graphics.FormsGraphics;
using Weltezo.Titan.Connection;
using Weltezo.Titan.Sound;
using Weltezo.Titan.Controllers.Overlays;
using Weltezo.Titan.Controllers.RemoteControl;
using System.ComponentModel;
using Weltezo.Titan.Controllers.Mvr;
using Weltezo.TilitiesDMX;
using Weltezo.Titan.Controllers.ShowController;
using Weltezo.Titan.Controllers.Playback.Loader;

namespace Weltezo.Titan.Controllers
{
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Acw.Titan.Entities.Info;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.AssertController;
    using Weltezo.Titan.Controllers.Misc;

    /// <summary>
    /// Controller for dealing with playbacks
    /// </summary>
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
    {

        #region ObvolinMenus

        /// <summary>
        /// Acts only when RecordMode is quick build, and then returns Stop so no other handler
        /// processes the menu event. In any other record mode it returns Continue and changes
        /// nothing.
        /// </summary>
        [MenuAction("QuickBuildRange", "Quick Cue Build")]
        public EventPropergation QuickBuildRange(string group, List<int> indexList, Handle destHand)
        {
            if (this.RecordMode == RecordCueMode.RecordCueModeQuickBuild)
            {
                // Playback ids and palette ids go into this one list in the order of indexList,
                // and all of them are treated as conversion sources.
                List<int> SourcePlaybackIds = new List<int>();
                // A single script token covers the whole build and is handed on to
                // QuickBuildPlaybacks.
                AcwTransactionToken token = this.Session.CreateScriptToken();

                foreach (int index in indexList)
                {
                    // Handles that are neither playback nor palette handles add nothing to the
                    // source list.
                    Handle Hand = handleController.GetHandle(group, index);
                    if (Hand is PlaybackHandle)
                    {
                        PlaybackHandle Hndle = Hand as PlaybackHandle;
                        SourcePlaybackIds.Add(Hndle.PlaybackId);
                    }
                    else if (Hand is PaletteHandle)
                    {
                        PaletteHandle Hndle = Hand as PaletteHandle;
                        SourcePlaybackIds.Add(Hndle.PaletteId);
                    }

                }
                PlaybackHandle DestHandle = destHand as PlaybackHandle;

                // Each selected fixture is taken from the pattern-filtered programmer selection in
                // its handle order, carrying its fixture id and its OrderX/OrderY grid position.
                List<FixtureLocation> FixtureList = FixtureSelection.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Select(item => new FixtureLocation() { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();
                // The playback type passed to the conversion is read from the destination handle's
                // current info.
                QuickBuildPlaybacks(token, SourcePlaybackIds, DestHandle, FixtureList, DestHandle.Info.PlaybackInfo.Type);

                return EventPropergation.Stop;
            }

            return EventPropergation.Continue;
        }


        /// <summary>
        /// Converts the sources into the destination playback using the current programmer ids. It
        /// then re-reads the destination's cues so the edit step count and current step reflect the
        /// result of the build.
        /// </summary>
        public void QuickBuildPlaybacks(AcwTransactionToken token, List<int> sourcePlaybacks, PlaybackHandle destPlayback, List<FixtureLocation> fixtures, AcwPlaybackType Type)
        {
            TitanCueLibrary.ConvertPlayback(token, Programmers.CurrentProgrammerIds, sourcePlaybacks, destPlayback.PlaybackId, fixtures, "", Type, Session.ClientId);


            // The cues are fetched again after ConvertPlayback, so the count includes the cues the
            // conversion just created.
            List<PlaybackCueInformation> newPlaybackCues = TitanCueLibrary.GetPlaybackCues(destPlayback.PlaybackId);
            PlaybackEditStepCount = newPlaybackCues.Count;
            // The next insert step is derived from the Id of the last cue in the returned list.
            PlaybackEditCurrentStep = CalculateNewInsertStepNumer(newPlaybackCues[newPlaybackCues.Count - 1].Id, newPlaybackCues, false);

        }

        /// <summary>
        /// If the playback info or its PlaybackInfo is missing, a warning is logged and the current
        /// edit state is left untouched.
        /// </summary>
        public void EnterCueListEdit(PlaybackHandle cueListHandle)
        {
            var info = GetPlaybackInfo(cueListHandle);
            if (info == null || info.PlaybackInfo == null)
            {
                var obvolinEx = new ObvolinException("Unable to get Playback info to enter edit");
                ExceptionManager.LogException(obvolinEx, TraceEventType.Warning);
                return;
            }

            // The cues are copied into a new list, so the step calculation works on a snapshot
            // rather than on the info's own collection.
            var steps = new List<PlaybackCueInformation>(info.Cues);

            // The edit handle, step count and current step are all set before
            // CheckCurrentStepForRecordAction, which then runs against these new values.
            PlaybackEditHandle = cueListHandle;
            PlaybackEditStepCount = steps.Count;
            PlaybackEditCurrentStep = CalculateNextHighestIntegerStep(steps);
            CheckCurrentStepForRecordAction();
        }


        /// <summary>
        /// Makes the given cue autoload every currently live playback other than its own. With
        /// overwrite set, the cue's existing autoloads are removed first.
        /// </summary>
        private void StorePlaybackCueAutoloads(AcwTransactionToken token, CueListHandle handle, int cueId, bool overwrite)
        {
            // The live playback set is read once, before any removal, and is used for all the
            // additions below.
            var livePlaybackIds = LivePlayback.LivePlaybacks;

            if (overwrite)
            {
                // When overwriting, first remove any autoloads not required for this cue.
                var info = GetPlaybackInfo(handle);
                PlaybackCueStateInfo cueState;
                // If the info is missing or the cue id is not in CuesInfo, nothing is removed, but
                // the live autoloads are still added.
                if (info != null && info.CuesInfo.TryGetValue(cueId, out cueState))
                {
                    foreach (var autoload in cueState.Cue.Autoloads.Values)
                    {
                        TitanCueLibrary.RemoveAutoload(token, handle.PlaybackId, cueId, autoload.TargetPlaybackId);
                    }
                }
            }

            foreach (var playbackId in livePlaybackIds)
            {
                // Skipping the cue's own playback means a cue never autoloads itself. For example,
                // with live playbacks 3, 5 and 7 and a store on playback 5, autoloads are set for
                // 3 and 7 only.
                if (playbackId != handle.PlaybackId)
                {
                    TitanCueLibrary.SetPlaybackAutoload(
                        token,
                        handle.PlaybackId,
                        cueId,
                        new AutoloadInformation(playbackId, false));
                }
            }
        }

        #endregion

        #region IPlaybackController Members

        /// <summary>
        /// Gets or sets the copy tracked values setting.
        /// </summary>
        /// <value>The copy tracked values.</value>
        public bool CopyTrackedValues
        {
            // The value is held in the copyTrackedValues setting object, and both the getter and
            // the setter go through its Value.
            get { return this.copyTrackedValues.Value; }
            set { this.copyTrackedValues.Value = value; }
        }
        /// <summary>
        /// Load compares the incoming node's name against this value.
        /// </summary>
        public override string XmlNodeName { get { return "playbackController"; } }

        /// <summary>
        /// A null node is ignored, and a node with any other name throws ApplicationException.
        /// titanUpdated is always false on return from this method. Both values are read while
        /// holding stateLock.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            if (node != null)
            {
                if (node.Name != this.XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load a PlaybackController from a node that isn't a playbackController");
                }

                lock (stateLock)
                {
                    // Enum.Parse requires the text to name a RecordCueMode member and throws
                    // otherwise. When the node is absent, the current RecordMode is kept.
                    XmlNode recordModeNode = node.SelectSingleNode("recordMode/text()");
                    if (recordModeNode != null)
                    {
                        this.RecordMode = (RecordCueMode)Enum.Parse(typeof(RecordCueMode), recordModeNode.Value);
                    }
                    XmlNode masterReleaseTimeNode = node.SelectSingleNode("masterReleaseTime/text()");
                    if (masterReleaseTimeNode != null)
                    {
                        float releaseTimeSeconds = 0;
                        // Parsing uses the invariant culture, so "1.5" reads the same under any
                        // locale. Text that fails to parse, such as "abc", falls back to 2
                        // seconds.
                        if (!float.TryParse(masterReleaseTimeNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out releaseTimeSeconds))
                        {
                            releaseTimeSeconds = 2.0f; // Default to 2s
                        }
                        this.MasterReleaseTime = AcwTimeSpan.FromSeconds(releaseTimeSeconds);

                    }
                }
            }

        }

        /// <summary>
        /// Calls the base reset, invalidates the live playback cache, clears the time edit handle,
        /// empties CurveCache under curveCacheLock, and resets the tap buffer when one exists.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.InvalidateLivePlaybackCache();

            this.TimeEditHandle = null;    // Clear this as it may not be valid unless the GUI is refreshed.

            lock (curveCacheLock)
            {
                CurveCache.Clear();
            }

            if (tapBuffer != null)
            {
                tapBuffer.Reset();
            }

        }

        /// <summary>
        /// When this is true, InitialiseShow rebuilds each handle's Playing state from the show's
        /// loaded flags.
        /// </summary>
        public bool TrackLivePlaybacks { get; set; }


        /// <summary>
        /// The order matters. The base initialise runs first, then the Titan id map is refreshed
        /// before the handle synchronisation that depends on it, then the release-to-home setting
        /// is pushed, and only then are live states optionally rebuilt.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Make sure handle titan ids are up to date
            TitanIdToHandleMap.Refresh();

            // Now synchronise the handle list with the new playback before proceeding
            SynchroniseHandlesWithTitan();

            TitanCueLibrary.SetReleaseToHome(this.ReleaseToHome);

            // Update active states
            if (this.TrackLivePlaybacks)
            {
                this.UpdateLoadedStates();
                // The cache is invalidated after the Playing flags are rewritten, so the next read
                // is rebuilt from the new states.
                this.InvalidateLivePlaybackCache();
            }
        }

        /// <summary>
        /// Sets each playback handle's Playing flag from its Loaded flag and holds the handles that
        /// are playing. Handles that are not loaded get Playing set to false, but they are not
        /// released here.
        /// </summary>
        void UpdateLoadedStates()
        {
            var handles = GetAllPlaybackHandles();
            foreach (Handle playbackHandle in handles)
            {
                PlaybackHandle playback = playbackHandle as PlaybackHandle;
                var playbackState = playback.Info;
                if (playbackState != null && playbackState.PlaybackInfo != null)
                {
                    playback.Playing = playbackState.PlaybackInfo.Loaded;

                    if (playback.Playing)
                    {
                        handleController.HoldHandle(playback);
                    }
                }
            }
        }



        #endregion

        /// <summary>
        /// Deletes cues from startCueNumber upward. It stops once the number passes endCueNumber,
        /// when no cue matches the current number, or when the next number does not increase. For
        /// example, with cues 1, 1.5, 2 and 4 and a range of 1 to 3, it deletes 1, 1.5 and 2, then
        /// stops at 4. Afterwards it refreshes the playback info.
        /// </summary>
        [MenuAction("DeletePlaybackStep", "Delete Playback Step")]
        public void DeletePlaybackStep(Handle handle, float startCueNumber, float endCueNumber)
        {
            // Need to ensure that this is only a single Playback (not a stepped Playback) if we're ever to support multi selection on Playback internals!
            SteppedPlaybackHandle newHandle = handle as SteppedPlaybackHandle;
            // All deletions in the range share one script token.
            var token = this.Session.CreateScriptToken();

            PlaybackCueInformation cue;
            float lastCueNumber;
            while (startCueNumber <= endCueNumber && TryGetSteppedPlaybackCue(handle, startCueNumber, out cue))
            {
                TitanCueLibrary.DeletePlaybackCue(token, newHandle.PlaybackId, cue.Id, this.Session.ClientId);
                lastCueNumber = startCueNumber;
                startCueNumber = FindNextCueNumber(newHandle, startCueNumber, false);
                // If FindNextCueNumber does not move forward, the loop stops instead of revisiting
                // the same cue number.
                if (startCueNumber <= lastCueNumber)
                {
                    break;
                }
            }
            UpdatePlaybackInfo(newHandle);
        }

        /// <summary>
        /// Returns false, with cueInfo set to null, for a handle that is not a
        /// SteppedPlaybackHandle, for missing info or map, or for a cue number that is not a key in
        /// CueNumberMap. The lookup is an exact float key match.
        /// </summary>
        private static bool TryGetSteppedPlaybackCue(Handle handle, float cueNumber, out PlaybackCueInformation cueInfo)
        {
            bool found = false;
            cueInfo = null;
            SteppedPlaybackHandle playback = handle as SteppedPlaybackHandle;
            if (playback != null)
            {
                var steppedInfo = playback.Info;
                if (steppedInfo != null)
                {
                    var cueMap = steppedInfo.CueNumberMap;
                    if (cueMap != null && cueMap.TryGetValue(cueNumber, out cueInfo))
                        found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Writes the cue's name into the provider property named by propertyId, or an empty string
        /// when the cue is not found.
        /// </summary>
        [MenuAction("FillCueLegend", typeof(SteppedPlaybackCuePropertyHandler))]
        public void FillCueLegend(Handle handle, float cueNumber, string propertyId)
        {
            PlaybackCueInformation cueInfo;
            string legend = "";
            if (TryGetSteppedPlaybackCue(handle, cueNumber, out cueInfo))
            {
                legend = cueInfo.Name;
            }
            this.Provider.SetProperty(propertyId, legend);
        }
        
        /// <summary>
        /// Does nothing when the cue is not found. The direct cast cannot fail, because the lookup
        /// only succeeds for a SteppedPlaybackHandle.
        /// </summary>
        [MenuAction("SetCueLegend", "Set Cue Legend")]
        public void SetCueLegend(Handle handle, float cueNumber, string newLegend)
        {
            PlaybackCueInformation cueInfo;
            if (TryGetSteppedPlaybackCue(handle, cueNumber, out cueInfo))
            {
                this.UpdatePlaybackCueProperty(
                    this.Session.CreateScriptToken(),
                    ((SteppedPlaybackHandle)handle).PlaybackId,
                    cueInfo.Id,
                    new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, newLegend));
            }
        }

        /// <summary>
        /// Raised with the effect id after DeleteEffectFromCue has sent a deletion.
        /// </summary>
        public event EventHandler<EventArgs<int>> CueEffectDeleted;


        /// <summary>
        /// Resolves the ids from a PlaybackCueHandle, or from a PaletteHandle, whose palette id
        /// serves as the playback id and whose cue info id serves as the cue id. Any other handle
        /// leaves both ids at zero, and zero in either id means nothing is deleted.
        /// </summary>
        [MenuAction("DeleteEffectFromCue", "Delete Effect From Cue")]
        public void DeleteEffectFromCue(int effectId, Handle playbackCueHandle)
        {
            int playbackId = 0;
            int cueId = 0;
            AcwTransactionToken token = this.Session.CreateScriptToken();
            if (playbackCueHandle is PlaybackCueHandle)
            {
                playbackId = ((PlaybackCueHandle)playbackCueHandle).PlaybackId;
                cueId = ((PlaybackCueHandle)playbackCueHandle).CueId;
            }
            else if (playbackCueHandle is PaletteHandle)
            {
                playbackId = ((PaletteHandle)playbackCueHandle).PaletteId;
                cueId = ((PaletteHandle)playbackCueHandle).Info.CueInfo.Id;
            }
            if (playbackId != 0 && cueId != 0)
            {
                TitanCueLibrary.DeleteEffectFromCue(token, playbackId, cueId, effectId, this.Session.ClientId);
                // Listeners are notified only when a deletion was actually sent.
                if (this.CueEffectDeleted != null)
                {
                    this.CueEffectDeleted(this, new EventArgs<int>(effectId));
                }
            }
        }


        /// <summary>
        /// For each control that has control info, the function id is set only when the control's
        /// Functions contains it, and the value is set only when given, converted from a display
        /// value. Palette ids are cleared in every case, and all edited controls are then sent in
        /// one call on the programmers' AB output stream.
        /// </summary>
        public void SetCueControlValue(AcwTransactionToken token, IEnumerable<CueControlHandle> controls, int? functionId, float? value)
        {
            var editedState = new List<PlaybackCueControlInformation>();

            foreach (var handle in controls)
            {
                var playbackCueHandle = handle.Info as PlaybackCueControlStateInfo;
                if (playbackCueHandle != null && playbackCueHandle.PlaybackCueControlInfo != null)
                {
                    if (functionId != null && playbackCueHandle.Functions.ContainsKey(functionId.Value))
                    {
                        playbackCueHandle.PlaybackCueControlInfo.LiveLevel.FunctionId = functionId.Value;
                    }
                    if (value != null)
                    {
                        playbackCueHandle.PlaybackCueControlInfo.LiveLevel.RangeValue = AcwRangeValue.FromDisplayValue(value.Value);
                    }
                    // The palette reference is cleared even when only the function changed, so the
                    // stored level no longer refers to palettes.
                    playbackCueHandle.PlaybackCueControlInfo.LiveLevel.PaletteIds = AcwPaletteIdPair.Empty;
                    editedState.Add(playbackCueHandle.PlaybackCueControlInfo);
                }
            }

            // When no control had usable info, no call is made.
            if (editedState.Count > 0)
            {
                TitanCueLibrary.SetCueControlInformation(
                    token,
                    editedState,
                    this.Programmers.ABOutputStream,
                    this.Session.ClientId);
            }
        }

        /// <summary>
        /// The name is read from the handle's cached info, not fetched from the library.
        /// </summary>
        string GetPlaybackName(int playbackId)
        {
            var source = GetPlaybackHandle(playbackId);

            var info = source.Info.PlaybackInfo;
            string name = info.Name;
            return name;
        }

        #region IPlaybackController Members

        /// <summary>
        /// Builds a type word (Cue, Chase, Cue List or Playback), then adds the name or the
        /// position. For a cue list named "Intro", the short form is "Intro" and the long form is
        /// "Cue List 'Intro'". For an unnamed chase with user number 5 in group "Chases" at index
        /// 0, the short form is "Chase 5" and the long form is "Chase Chases[1]", because the index
        /// is shown one-based.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            var playbackHandle = (PlaybackHandle)handle;
            var state = this.GetPlaybackInfo(playbackHandle);

            string retVal = "";
            if (playbackHandle is MemoryHandle)
            {
                retVal += "Cue";
            }
            else if (playbackHandle is ChaseHandle)
            {
                retVal += "Chase";
            }
            else if (playbackHandle is CueListHandle)
            {
                retVal += "Cue List";
            }
            else
            {
                retVal += "Playback";
            }

            // An empty name, or missing info, uses the numbered form instead of the name.
            if (state != null && state.PlaybackInfo != null && state.PlaybackInfo.Name != "")
            {
                if (shortDescription)
                {
                    retVal = state.PlaybackInfo.Name;
                }
                else
                {
                    retVal = retVal + " '" + state.PlaybackInfo.Name + "'";
                }
            }
            else
            {
                if (shortDescription)
                {
                    retVal += string.Format(" {0}", playbackHandle.UserNumber);
                }
                else
                {
                    retVal += string.Format(" {0}[{1}]", playbackHandle.GroupName, playbackHandle.Index + 1);
                }
            }

            return retVal;
        }

        /// <summary>
        /// A handle with playback id zero is ignored. Otherwise the handle is released first, the
        /// playback is deleted on the server only if it still exists, the matching collection is
        /// told the playback is gone, and the deactivated and deleted notifications follow.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            if (playbackHandle.PlaybackId != 0)
            {
                // Release first
                handleController.ReleaseHandle(token, playbackHandle);


                var state = this.GetPlaybackInfo(playbackHandle);
                // A FaultException from the server is logged rather than rethrown, so the local
                // cleanup and notifications below still run.
                try
                {
                    if (TitanCueLibrary.PlaybackExists(playbackHandle.PlaybackId))
                    {
                        TitanCueLibrary.DeletePlayback(token, playbackHandle.PlaybackId, this.Session.ClientId);
                    }
                }
                catch (FaultException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }


                if (playbackHandle is MemoryHandle)
                {
                    Memories.PlaybackNotFound(playbackHandle.PlaybackId);
                }
                else if (playbackHandle is ChaseHandle)
                {
                    Chases.PlaybackNotFound(playbackHandle.PlaybackId);
                }
                else if (playbackHandle is CueListHandle)
                {
                    CueLists.PlaybackNotFound(playbackHandle.PlaybackId);
                }
                this.OnPlaybackDeactivated(handle as PlaybackHandle, true, false);
                this.OnPlaybackDeleted(((PlaybackHandle)(handle)).PlaybackId);
            }
        }

        /// <summary>
        /// The server copy returns the new playback id, and the source name is applied to it only
        /// when copyLegend is set. The new handle has the same type as the source and is created at
        /// the destination, claimed for this session, and then given the source's properties.
        /// TitanException faults are rethrown as a menu error report.
        /// </summary>
        public void Copy(AcwTransactionToken token, Handle srcHandle, string destinationGroup, int destPage, int destinationPlaybackIndex, bool copyLegend)
        {
            PlaybackHandle src = srcHandle as PlaybackHandle;
            if (src != null)
            {
                try
                {
                    int newId = TitanCueLibrary.CopyPlayback(token, src.PlaybackId, this.Session.ClientId);
                    if (copyLegend)
                    {
                        // Do this if we want to copy the original legend
                        TitanCueLibrary.RenamePlayback(token, newId, GetPlaybackName(src.PlaybackId));
                    }
                    // Holding SyncRoot keeps the handle creation, claim and property copy together
                    // with respect to other code that locks handleController.SyncRoot.
                    lock (handleController.SyncRoot)
                    {
                        var copiedHandle = src.NewMatchingPlaybackHandle(destinationGroup, destPage, destinationPlaybackIndex, newId);
                        // Claim the handle for this session
                        ClaimHandle(token, copiedHandle);

                        // Copy properties
                        copiedHandle.CopyProperties(src);
                    }
                }
                catch (FaultException<TitanException> e)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy Playback.", e);
                }
            }
        }

    
        /// <summary>
        /// The move, including any swap when swapIfRequired is set, is handled entirely by the
        /// handle controller.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        /// <summary>
        /// Works like Copy, but the server stores a linked playback instead of an independent copy,
        /// no rename is done, and SyncRoot is not locked.
        /// </summary>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destinationGroup, int destPage, int destinationPlaybackIndex)
        {
            PlaybackHandle src = srcHandle as PlaybackHandle;
            if (src != null)
            {
                try
                {
                    int newId = TitanCueLibrary.StoreLinkedPlayback(token, src.PlaybackId, this.Session.ClientId);
                    // Use a playback handle of the same type as the source handle
                    PlaybackHandle newHandle = src.NewMatchingPlaybackHandle(destinationGroup, destPage, destinationPlaybackIndex, newId);
                    ClaimHandle(token, newHandle);
                    // Copy properties
                    newHandle.CopyProperties(src);
                }
                catch (FaultException<TitanException> e)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link-copy Playback.", e);
                }
            }
        }

        /// <summary>
        /// A null or empty group is rejected here. Any other group is checked through the
        /// two-argument overload with a null handle.
        /// </summary>
        [MenuAction("IsAllowedGroup", typeof(TestStringHandler))]
        public bool IsAllowedGroup(string group)
        {
            if (String.IsNullOrEmpty(group))
            {
                return false;
            }
            return IsAllowedGroup(null, group);
        }


        /// <summary>
        /// Determines whether the group is one of the allowed handle groups.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            // AllowedHandleGroups is split into a list, and the group must match one entry exactly
            // through List.Contains.
            List<string> allowedGroups = ActionParameter.SplitStringList(AllowedHandleGroups, true).ToList();
            return allowedGroups.Contains(group);
        }
        
        /// <summary>
        /// Notes are never stored, and GetNotes always returns an empty string.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            // Notes aren't used in this application ( or rather notes don't matter for this application )
        }

        public string GetNotes(Handle handle)
        {
            return String.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;

            TitanCueLibrary.RenamePlayback(token, playbackHandle.PlaybackId, newLegend);
        }

        /// <summary>
        /// Falls back to the handle's Description when the info is missing or the name is null or
        /// empty.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            var playbackHandle = (PlaybackHandle)handle;
            
            var state = playbackHandle.Info;

            if (state == null || state.PlaybackInfo == null || string.IsNullOrEmpty(state.PlaybackInfo.Name))
            {
                return playbackHandle.Description;
            }

            return state.PlaybackInfo.Name;
        }

        /// <summary>
        /// The icon goes through UpdatePlaybackProperty, whereas SetHalo below calls
        /// TitanCueLibrary.SetPlaybackPropertyValue directly.
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            if (playbackHandle != null)
            {
                UpdatePlaybackProperty(token, playbackHandle.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.IconId, iconId));
            }
        }

        /// <summary>
        /// Returns 0 when no playback info is available.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            var playbackHandle = (PlaybackHandle)handle;

            var state = playbackHandle.Info;

            if (state == null || state.PlaybackInfo == null)
            {
                return 0;
            }

            return state.PlaybackInfo.IconId;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            if (playbackHandle != null)
            {
                TitanCueLibrary.SetPlaybackPropertyValue(token, playbackHandle.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.Halo, newHalo));
            }
        }

        /// <summary>
        /// The halo view chooses the colour to display from the stored halo, with AcwColour.Empty
        /// as its fallback argument. Without playback info the result is AcwColour.Empty.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            PlaybackStateInfo playbackHandle = this.GetInfo(handle) as PlaybackStateInfo;

            if (playbackHandle != null && playbackHandle.PlaybackInfo != null)
            {
                return haloView.GetDisplayHalo(playbackHandle.PlaybackInfo.Halo, AcwColour.Empty);
            }
            return AcwColour.Empty;
        }
        #endregion

        #region IHandleInfoProvider Members

        /// <summary>
        /// The direct cast means that passing a handle that is not a PlaybackHandle throws
        /// InvalidCastException.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;

            return GetPlaybackInfo(playbackHandle);
        }

        /// <summary>
        /// Each client is registered with the collection for the handle's type. Programmer handles
        /// are accepted without any registration, and any other handle type throws
        /// ObvolinExpertPanelException. DeRegisterInfoClient follows the same routing.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            if (handle is ChaseHandle)
            {
                Chases.RegisterInfoClient(client, handle as ChaseHandle);
            }
            else if (handle is MemoryHandle)
            {
                Memories.RegisterInfoClient(client, handle as MemoryHandle);
            }
            else if (handle is CueListHandle)
            {
                CueLists.RegisterInfoClient(client, handle as CueListHandle);
            }
            else if (handle is ProgrammerHandle)
            {
                // Do nothing
            }
            else
            {
                throw new ObvolinExpertPanelException("Operation not implemented");
            }

           
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            if (handle is ChaseHandle)
            {
                Chases.DeRegisterInfoClient(client, handle as ChaseHandle);
            }
            else if (handle is MemoryHandle)
            {
                Memories.DeRegisterInfoClient(client, handle as MemoryHandle);
            }
            else if (handle is CueListHandle)
            {
                CueLists.DeRegisterInfoClient(client, handle as CueListHandle);
            }
            else if (handle is ProgrammerHandle)
            {
                // Do nothing
            }           
            else
            {
                throw new ObvolinExpertPanelException("Opertation not implemented");
            }
        }

        #endregion

        #region IPlaybackController Members

 
        /// <summary>
        /// Returns AcwUserNumber.Empty when the handle has no playback info.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            var playbackHandle = (PlaybackHandle)handle;
            var state = playbackHandle.Info;

            if (state != null && state.PlaybackInfo != null)
            {
                return state.PlaybackInfo.UserNumber;
            }
            return AcwUserNumber.Empty;
        }
        #endregion

    }
}
