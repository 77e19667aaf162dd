/*
 * Handles the recording side of playback editing: it picks the step number where the next cue will
 * be recorded, decides whether that record will append, overwrite or insert, renumbers and deletes
 * cues, sets cue legends, autoloads and cue control levels, and toggles timecode on cue lists. Its
 * methods share edit state through PlaybackEditHandle, PlaybackEditCurrentStep,
 * PlaybackEditStepCount, PlaybackEditRecordAction and PlaybackEditInsertBeforeStep, plus
 * TimeEditHandle and TimeEditCueNumber for cue renumbering. Changes go to Titan through
 * TitanCueLibrary calls that carry a session token, and a script token groups several calls
 * together. EnterCueListEdit sets the edit handle and step before CheckCurrentStepForRecordAction
 * reads them. Load, Reset and InitialiseShow restore settings and caches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Collections.Concurrent;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;
using Weltezo.Menus;
using System.Globalization;
using System.Xml;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Playbacks", DefaultHandle="playbackHandle")]
    public partial class PlaybackController : DistributedController, Handles.IHandleFunctionProvider, ITitanController, IDisposable
    {
        /// <summary>
        /// Returns 1 unless the handle is a stepped playback with live info. If a live cue is
        /// known, the hint comes from CalculateNewInsertStepNumer. If none is live (-1) and cues
        /// exist, the hint is the last cue's number floored plus one, so a last cue of 4.5 gives 5.
        /// </summary>
        [MenuAction("GetNextStepHint", typeof(GetNextStepHintHandler))]
        public float GetNextStepHint(Handle playbackHandle)
        {
            float hint = 1;

            var steppedPlaybackHandle = playbackHandle as SteppedPlaybackHandle;
            if(steppedPlaybackHandle != null)
            {
                SteppedPlaybackStateInfo stateInfo = steppedPlaybackHandle.Info;
                if (stateInfo != null && stateInfo.LivePlaybackInfo != null)
                {
                    int liveCue = stateInfo.LivePlaybackInfo.LiveCue;

                    if (liveCue != -1)
                    {
                        hint = CalculateNewInsertStepNumer(liveCue, stateInfo.Cues, false);
                    }
                    else if (stateInfo.Cues.Count > 0)
                    {
                        // Uses the last entry of Cues as stored, not a search for the highest
                        // number.
                        hint = (float)Math.Floor(stateInfo.Cues.Last().CueNumber) + 1;
                    }
                }
            }
            return hint;
        }

        /// <summary>
        /// Reports Handled only when the given handle is the current PlaybackEditHandle, so callers
        /// can stop a handle event from acting on the playback being edited. Every other handle
        /// gets UnHandled.
        /// </summary>
        [MenuAction("SuppressEventIfIsPlaybackEditHandle", typeof(ProgergationControlItemHandleHandler))]
        public EventPropergation CheckIfPlaybackEditHandle(Handle handle)
        {
            if (handle == PlaybackEditHandle)
            {
                return EventPropergation.Handled;
            }
            return EventPropergation.UnHandled;
        }

        /// <summary>
        /// Works out how a record at PlaybackEditCurrentStep will land. For a non-stepped edit
        /// handle nothing changes and the previous action stays. An exact cue-number match gives
        /// Overwrite. Otherwise the first cue in Cues whose number is at least the step gives
        /// Insert before that cue. If no cue matches, or the info is missing, the result is Append
        /// with 0 as the insert point. With cues 1, 2, 3, a step of 2.5 inserts before 3 and a step
        /// of 4 appends.
        /// </summary>
        [MenuAction("CheckCurrentStepForInsert", typeof(VoidHandler))]
        public void CheckCurrentStepForRecordAction()
        {
            if (PlaybackEditHandle is SteppedPlaybackHandle)
            {
                float currentStep = PlaybackEditCurrentStep;

                RecordStepActions action = RecordStepActions.Append;

                float insertBeforeStep = 0f;

                SteppedPlaybackStateInfo info = (SteppedPlaybackStateInfo)GetPlaybackInfo(PlaybackEditHandle);

                if (info != null && info.Cues != null && info.CueNumberMap != null)
                {
                    // CueNumberMap is keyed by the exact float cue number, so only an identical
                    // number counts as an overwrite.
                    if (info.CueNumberMap.ContainsKey(currentStep))
                    {
                        action = RecordStepActions.Overwrite;
                    }
                    else
                    {
                        // The scan takes the first qualifying cue in list order. When Cues is in
                        // ascending order, that cue is the next one above the step.
                        foreach (PlaybackCueInformation item in info.Cues)
                        {
                            if (currentStep <= item.CueNumber)
                            {
                                action = RecordStepActions.Insert;
                                insertBeforeStep = item.CueNumber;
                                break;
                            }
                        }
                    }
                }

                // Both values are written together so the insert point always matches the chosen
                // action: it is 0 for Append and Overwrite.
                PlaybackEditRecordAction = action;
                PlaybackEditInsertBeforeStep = insertBeforeStep;
            }
        }

        /// <summary>
        /// Enters record-step mode for the handle connected through Provider. Chase and cue list
        /// connections read their live cue number from their own property. Any other connection
        /// type clears the edit handle and step and returns before the null-handle check.
        /// </summary>
        [MenuAction("EnterRecordStep", typeof(BooleanHandler))]
        public void EnterRecordStep(bool updating)
        {
            SteppedPlaybackHandle playbackHandle = Provider.GetPropertyValue("ConnectedHandle.Handle") as SteppedPlaybackHandle;
            float currentCue = -1f;

            switch ((ConnectedHandleController.ConnectedHandleType)Provider.GetPropertyValue("ConnectedHandle.ConnectedType"))
            {
                case ConnectedHandleController.ConnectedHandleType.Chase:
                    currentCue = Provider.GetPropertyFloat("Chases.LiveCueNumber");
                    break;
                case ConnectedHandleController.ConnectedHandleType.CueList:
                    currentCue = Provider.GetPropertyFloat("CueLists.LiveCueNumber");
                    break;
                default:
                    PlaybackEditHandle = null;
                    PlaybackEditCurrentStep = 0f;
                    return;
            }

            // Reached only for chase or cue list connections. A connected handle that is missing
            // or not stepped is reported to the menu as an error.
            if (playbackHandle == null)
            {
                throw new ObvolinMenuErrorReportException("Error getting connected playback information.");
            }

            // -1 means no live cue. For an update the step falls on the last existing cue so the
            // update targets a recorded cue; a new record goes to the next highest integer step
            // instead. When there are no cues, both paths use CalculateNextHighestIntegerStep.
            if (currentCue == -1f)
            {
                if (updating)
                {
                    var lastCue = playbackHandle.Info.Cues.LastOrDefault();
                    currentCue = lastCue != null ? lastCue.CueNumber : CalculateNextHighestIntegerStep(playbackHandle.Info.Cues);
                }
                else
                {
                    currentCue = CalculateNextHighestIntegerStep(playbackHandle.Info.Cues);
                }
            }

            // The handle and step are set only after a step has been chosen, so a thrown error
            // leaves the earlier edit state unchanged.
            PlaybackEditHandle = playbackHandle;
            PlaybackEditCurrentStep = currentCue;
        }

        /// <summary>
        /// Renumbers the selected cues one after another, starting at destCueNumber and adding 1
        /// for each cue. Nothing runs unless TimeEditHandle is a stepped playback.
        /// </summary>
        [MenuAction("ChangeCueNumbers", "Change Cue Numbers")]
        public void ChangeCueNumbers(IEnumerable<PlaybackCueHandle> selectedCues, float destCueNumber)
        {
            // Only the playback-not-found fault is caught and logged. The
            // ObvolinMenuErrorReportException thrown for zero or for a collision still reaches the
            // menu.
            try
            {
                // A zero destination is rejected before any lookup or change.
                if (destCueNumber == 0)
                {
                    throw new ObvolinMenuErrorReportException("You can not set the cue number to 0. Enter a value bigger than 0.");
                }
                float shiftingCueNumber = destCueNumber;
                if (TimeEditHandle is SteppedPlaybackHandle)
                {
                    var info = (SteppedPlaybackStateInfo)GetPlaybackInfo(TimeEditHandle);
                    if (info != null && info.Cues != null && info.CueNumberMap != null)
                    {
                        // First pass: checks destCueNumber, destCueNumber+1 and so on, one number
                        // per selected cue, against the existing numbers. For example, with a
                        // destination of 10, three selected cues and an existing cue 11, the pass
                        // throws before anything is changed.
                        for (int i = 0; i < selectedCues.Count(); i++)
                        {
                            if (info.CueNumberMap.ContainsKey(shiftingCueNumber))
                            {
                                throw new ObvolinMenuErrorReportException("Couldn't change the cue numbers as the amount of cues will not fit in the specified destination number without collision.");
                            }
                            else
                            {
                                shiftingCueNumber++;
                            }
                        }
                    }

                    // Resets the counter so the second pass assigns the same numbers the first
                    // pass checked.
                    shiftingCueNumber = destCueNumber;

                    // Uses a transaction token to wrap the change in one transaction.
                    var changeToken = this.Session.CreateScriptToken();

                    foreach (PlaybackCueHandle cue in selectedCues)
                    {
                        // TimeEditCueNumber is set to the selected cue's current number, falling
                        // back to its id when the cached info has no match, so FindNextCueNumber
                        // searches from the cue being moved.
                        var selectedCueInfo = info != null && info.Cues != null ? info.Cues.FirstOrDefault(c => c.Id == cue.CueId) : null;
                        TimeEditCueNumber = selectedCueInfo != null ? selectedCueInfo.CueNumber : cue.CueId;
                        if (cue.CueId > 0)
                        {
                            // Need to find next cue number and update the edit cue numer before state change event is raised,
                            // otherwise we cannot compare the edited cue for selection change when we change playback cue numbers as it is no longer the active selected cue.
                            float nextCueNumber = FindNextCueNumber(TimeEditHandle as SteppedPlaybackHandle, TimeEditCueNumber, false);

                            // Every renumber in the loop shares changeToken, so the whole batch
                            // goes to Titan as one transaction.
                            TitanCueLibrary.ChangePlaybackCueNumber(changeToken, TimeEditPlaybackId, cue.CueId, shiftingCueNumber);

                            TimeEditCueNumber = nextCueNumber;

                            // Keeps track of the edit step number when we change the cue number of a cue.
                            SteppedPlaybackStateInfo stateInfo = TimeEditHandle.Info as SteppedPlaybackStateInfo;
                            if (info != null)
                            {
                                // The edit step is recomputed from the playback's current cue list
                                // after each renumber.
                                PlaybackEditCurrentStep = CalculateNewInsertStepNumer(cue.CueId, stateInfo.Cues, false);
                            }
                            // The counter advances only for cues that were renumbered. A cue with
                            // an id of 0 or less is skipped and uses up no number.
                            shiftingCueNumber++;
                        }
                    }
                }
            }
            catch (FaultException<TitanPlaybackNotFoundException> fault)
            {
                ExceptionManager.LogException(fault);
            }
        }

        /// <summary>
        /// Moves the single cue under time edit, found through GetTimeEditCueId, to destCueNumber
        /// using a fresh token. An id of 0 or less does nothing. The order of steps matches the
        /// batch version: find the next cue number first, change the number, then move
        /// TimeEditCueNumber and recompute the edit step.
        /// </summary>
        [MenuAction("ChangeCueNumber", "Change Cue Number")]
        public void ChangeCueNumber(float destCueNumber)
        {
            try
            {
                if (TimeEditHandle is SteppedPlaybackHandle)
                {
                    int cueId = GetTimeEditCueId();

                    if (cueId > 0)
                    {
                        // Need to find next cue number and update the edit cue numer before state change event is raised,
                        // otherwise we cannot compare the edited cue for selection change when we change playback cue numbers as it is no longer the active selected cue.
                        float nextCueNumber = FindNextCueNumber(TimeEditHandle as SteppedPlaybackHandle, TimeEditCueNumber, false);

                        TitanCueLibrary.ChangePlaybackCueNumber(this.Session.CreateToken(), TimeEditPlaybackId, cueId, destCueNumber);

                        TimeEditCueNumber = nextCueNumber;

                        // Keeps track of the edit step number when we change the cue number of a cue.
                        SteppedPlaybackStateInfo info = TimeEditHandle.Info as SteppedPlaybackStateInfo;
                        if (info != null)
                        {
                            PlaybackEditCurrentStep = CalculateNewInsertStepNumer(cueId, info.Cues, false);
                        }

                    }

                }
            }
            catch (FaultException<TitanPlaybackNotFoundException> fault)
            {
                ExceptionManager.LogException(fault);
            }
        }

        /// <summary>
        /// Builds one menu item per cue list in TitanCueLibrary.PlaybackCueLists, in library order.
        /// It highlights the handles of lists that have timecode on, then passes the full list of
        /// cue list handles to SetEnabledHandles once the loop ends.
        /// </summary>
        [MenuAction("Timecode.TimecodeItems", typeof(MenuItemsHandler))]
        public List<MenuItem> TimecodeCueLists()
        {
            List<MenuItem> items = new List<MenuItem>();
            var handles = new List<Handle>();

            foreach (PlaybackCueListInformation cueList in TitanCueLibrary.PlaybackCueLists)
            {
                var cueListHandle = this.GetPlaybackHandle(cueList.Id, true, true);
                HandleAsMenuItem cueListItem = new HandleAsMenuItem(cueListHandle);
                items.Add(cueListItem);
                handles.Add(cueListHandle);

                if (cueList.Timecode)
                {
                    this.handleController.HighlightHandle(cueListHandle);
                }
            }
            this.handleController.SetEnabledHandles(handles);

            return items;
        }

        /// <summary>
        /// Expects a HandleAsMenuItem, such as the items built by TimecodeCueLists, and passes its
        /// handle to the handle overload.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.MenuItem", "Toggle Timecode On Cuelist")]
        public void ToggleTimecodeEnabled(MenuItem listItem)
        {
            HandleAsMenuItem itemAsHandle = listItem as HandleAsMenuItem;
            ToggleTimecodeEnabled(itemAsHandle.Handle);
        }

        /// <summary>
        /// Toggles each indexed handle on its own, so a mix of on and off lists flips each way
        /// rather than all ending in one state.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.HandleRange", "Toggle Timecode On Cuelists")]
        public void ToggleTimecodeEnabled(string group, List<int> handleIndexList)
        {
            foreach (int index in handleIndexList)
            {
                ToggleTimecodeEnabled(this.handleController.GetHandle(group, index));
            }
        }

        /// <summary>
        /// Handles that are not cue lists are ignored. The new timecode value is the inverse of the
        /// cached cue list info. Titan gets that value, and the highlight is set from the same
        /// cached value rather than read back.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.Handle", "Toggle Timecode On Cuelist")]
        public void ToggleTimecodeEnabled(Handle handle)
        {
            var cueListHandle = handle as CueListHandle;
            if (cueListHandle != null)
            {
                PlaybackCueListInformation cueList = this.CueLists.GetCueListInfo(cueListHandle).CueListInfo;

                if (cueList != null)
                {
                    this.UpdatePlaybackProperty(this.Session.CreateToken(), cueListHandle.TitanId,
                        new TitanProperty<PlaybackProperties>(PlaybackProperties.Timecode, !cueList.Timecode));
                    this.handleController.SetHandleHighlight(cueListHandle, !cueList.Timecode);
                }
            }
        }

        /// <summary>
        /// This property and the record-setting properties that follow pass reads and writes
        /// straight to the Value of their backing fields, with no checks here.
        /// </summary>
        public bool RecordAutoloads
        {
            get
            {
                return recordAutoloads.Value;
            }

            set
            {
                recordAutoloads.Value = value;
            }
        }

        public RecordCueMode RecordMode
        {
            get
            {
                return recordMode.Value;
            }

            set
            {
                recordMode.Value = value;
            }
        }

        public AcwTrackingType TrackingMode
        {
            get
            {
                return trackingMode.Value;
            }

            set
            {
                trackingMode.Value = value;
            }
        }

        public AcwUpdateMode UpdateMode
        {
            get
            {
                return updateMode.Value;
            }

            set
            {
                updateMode.Value = value;
            }
        }

        public bool UpdateOnly
        {
            get
            {
                return updateOnlyProperty.Value;
            }

            set
            {
                updateOnlyProperty.Value = value;
            }
        }

        /// <summary>
        /// Acts only in quick-build record mode; in any other mode it returns UnHandled so other
        /// handlers can take the event. Source ids are collected in index order: a playback id for
        /// playback handles and a palette id for palette handles. Other handle types are skipped.
        /// </summary>
        [MenuAction("QuickBuildRange", "Quick Cue Build")]
        public EventPropergation QuickBuildRange(string group, List<int> indexList, Handle destHand)
        {
            if (RecordMode == RecordCueMode.RecordCueModeQuickBuild)
            {
                var idList = new List<int>();
                var token = this.Session.CreateScriptToken();

                foreach (int index in indexList)
                {
                    var sourceHandle = handleController.GetHandle(group, index);
                    if (sourceHandle is PlaybackHandle)
                    {
                        var sourceHand = sourceHandle as PlaybackHandle;
                        idList.Add(sourceHand.PlaybackId);
                    }
                    else if (sourceHandle is PaletteHandle)
                    {
                        var sourceHand = sourceHandle as PaletteHandle;
                        idList.Add(sourceHand.PaletteId);
                    }
                }

                // The destination is used as a PlaybackHandle to reach its info and playback type.
                var destHandle = destHand as PlaybackHandle;

                // Each fixture in the pattern-filtered programmer selection is sent with the X and
                // Y order position it holds in the selection's handle order.
                var fixtures = FixtureSelection.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder()
                    .Select(item => new AcwFixtureLocation()
                    {
                        Id = item.Handle.FixtureId,
                        XPosition = item.OrderX,
                        YPosition = item.OrderY

                    }).ToList();

                // Using playback handle to retrieve the Type variable, even it isn't playback, it is the cuelist handle.
                // The edit handle in this case is for the playbacks, the destHandle is the handle of the cuellist.
                QuickBuildPlaybacks(
                        token, idList, destHandle, fixtures,
                        destHandle.Info.PlaybackInfo.Type
                        );

                // Handled stops the event from reaching later handlers once the build has been
                // requested.
                return EventPropergation.Handled;
            }

            return EventPropergation.UnHandled;
        }

        /// <summary>
        /// Converts the source playbacks into cues on the destination using the current
        /// programmers, the fixture layout and the playback type. It then re-reads the
        /// destination's cues to set the edit step count, and sets the current step from the last
        /// returned cue.
        /// </summary>
        public void QuickBuildPlaybacks(AcwTransactionToken token, List<int> sourcePlaybacks, PlaybackHandle destPlayback, List<AcwFixtureLocation> fixtures, AcwPlaybackType Type)
        {
            TitanCueLibrary.ConvertPlayback(token, Programmers.CurrentProgrammerIds, sourcePlaybacks, destPlayback.PlaybackId, fixtures, "", Type, this.Session.ClientId);

            // Fetch the whole list of cues to keep track of the edit step number.
            var cueList = TitanCueLibrary.GetPlaybackCues(destPlayback.PlaybackId);
            PlaybackEditStepCount = cueList.Count;
            PlaybackEditCurrentStep = CalculateNewInsertStepNumer(cueList[cueList.Count - 1].Id, cueList, false);

        }

        /// <summary>
        /// Always leaves playback edit first. A cue list is stored only in a vacant slot, so an
        /// occupied slot returns 0. A vacant slot in a group that does not accept cue list handles
        /// throws. The id from StoreCueList is returned.
        /// </summary>
        [MenuAction("CueList.CreateCueList", "Create cue list", TestVisible = true /*For API test only*/)]
        public int CreateCueList(string group, int index)
        {
            ExitPlaybackEdit();
            int cueListId = 0;
            if (handleController.Vacant(group, index))
            {
                if (handleController.IsAllowedGroup<CueListHandle>(group))
                {
                    var token = this.Session.CreateScriptToken();
                    cueListId = StoreCueList(token, group, index);
                }
                else
                {
                    throw new ObvolinExpertPanelException("Attempt to record a playback to an unsupported group " + group);
                }
            }
            return cueListId;
        }

        /// <summary>
        /// When the playback info is missing, a warning is logged and the edit state is left as it
        /// was. Otherwise the cues are copied into a new list, and the handle, step count and next
        /// integer step are set. These assignments must come before
        /// CheckCurrentStepForRecordAction, which reads them to choose the record action.
        /// </summary>
        public void EnterCueListEdit(PlaybackHandle cueListHandle)
        {
            var cueList = GetPlaybackInfo(cueListHandle);
            if (cueList == null || cueList.PlaybackInfo == null)
            {
                ExceptionManager.LogException(new ObvolinException("Unable to get Playback info to enter edit"), TraceEventType.Warning);
                return;
            }

            var cueNumbers = new List<PlaybackCueInformation>(cueList.Cues);

            PlaybackEditHandle = cueListHandle;
            PlaybackEditStepCount = cueNumbers.Count;
            PlaybackEditCurrentStep = CalculateNextHighestIntegerStep(cueNumbers);
            CheckCurrentStepForRecordAction();

        }

        /// <summary>
        /// Rebuilds the autoloads on one cue inside the caller's token. When overwriting, every
        /// autoload already recorded on that cue in the cached info is removed first. Then one
        /// autoload is added per live playback other than this one. With live playbacks 3, 7 and 12
        /// and this handle's id 7, autoloads to 3 and 12 are added.
        /// </summary>
        void StorePlaybackCueAutoloads(AcwTransactionToken token, CueListHandle handle, int cueId, bool overwrite)
        {
            // Build autoload list - start with live cues to create autoloads for
            var liveList = LivePlayback.LivePlaybacks;

            if (overwrite)
            {
                // Remove all autoloads for the cue we are overwriting
                var cueListInfo = GetPlaybackInfo(handle);
                PlaybackCueStateInfo cueInfo;
                if (cueListInfo != null && cueListInfo.CuesInfo.TryGetValue(cueId, out cueInfo))
                {
                    foreach (var autoload in cueInfo.Cue.Autoloads.Values)
                    {
                        TitanCueLibrary.RemoveAutoload(token, handle.PlaybackId, cueId, autoload.TargetPlaybackId);
                    }
                }
            }

            // Add autoloads for all the playbacks/effects currently live including ourselves
            foreach (int playbackId in liveList)
            {
                // No need to autoload ourselves
                if (playbackId != handle.PlaybackId)
                {
                    TitanCueLibrary.SetPlaybackAutoload(token, handle.PlaybackId, cueId, new AutoloadInformation(playbackId, false));
                }
            }
        }

        public bool CopyTrackedValues
        {
            get
            {
                return copyTrackedValues.Value;
            }

            set
            {
                copyTrackedValues.Value = value;
            }
        }

        /// <summary>
        /// The element name that Load requires.
        /// </summary>
        public override string XmlNodeName
        {
            get
            {
                return "playbackController";
            }
        }

        /// <summary>
        /// A null node does nothing, and titanUpdated is always false. A node with any other name
        /// throws. Under stateLock the record mode is parsed by enum name, and an unknown name
        /// throws from Enum.Parse. The master release time is parsed as invariant-culture seconds,
        /// so "1.5" gives 1.5 s and unparseable text gives 2 s. A missing element leaves the
        /// current value.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            if (node != null)
            {
                // Checks it's a 'playbackController' node
                if (node.Name != this.XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load a PlaybackController from a node that isn't a playbackController");
                }

                lock (this.stateLock)
                {
                    var recordModeValue = node.SelectSingleNode("recordMode/text()");

                    if (recordModeValue != null)
                    {
                        this.RecordMode = (RecordCueMode)Enum.Parse(typeof(RecordCueMode), recordModeValue.Value);
                    }

                    var masterReleaseTime = node.SelectSingleNode("masterReleaseTime/text()");
                    if (masterReleaseTime != null)
                    {
                        float time = 0.0f;

                        if (!float.TryParse(masterReleaseTime.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out time))
                        {
                            time = 2;
                        }

                        this.MasterReleaseTime = AcwTimeSpan.FromSeconds(time);
                    }
                }
            }
        }

        /// <summary>
        /// Clears per-show state after the base reset: the live playback cache, the time edit
        /// handle, the curve cache under its own lock, and the tap buffer when one exists.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.InvalidateLivePlaybackCache();
            this.TimeEditHandle = null;

            lock (this.curveCacheLock)
            {
                this.CurveCache.Clear();
            }

            if (this.tapBuffer != null)
            {
                this.tapBuffer.Reset();
            }
        }

        /// <summary>
        /// Auto-property, false by default. When true, InitialiseShow syncs each handle's playing
        /// and held state from Titan.
        /// </summary>
        public bool TrackLivePlaybacks
        {
            get;
            set;
        }

        /// <summary>
        /// The id-to-handle map is refreshed before handles are synchronised, and the
        /// release-to-home setting is pushed to Titan. With tracking on, loaded states are applied
        /// before the live cache is invalidated.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            this.TitanIdToHandleMap.Refresh();

            this.SynchroniseHandlesWithTitan(null);

            TitanCueLibrary.SetReleaseToHome(ReleaseToHome);
            if (this.TrackLivePlaybacks)
            {
                UpdateLoadedStates();

                this.InvalidateLivePlaybackCache();
            }
        }

        /// <summary>
        /// Sets each playback handle's Playing flag from its Loaded state and holds playing handles
        /// that are not already held. Each handle is wrapped in its own try block, so an error is
        /// logged and the loop moves on to the next handle.
        /// </summary>
        private void UpdateLoadedStates()
        {
            IEnumerable<Handle> handles = GetAllPlaybackHandles();
            foreach (var handle in handles)
            {
                try
                {
                    var playbackHandle = handle as PlaybackHandle;
                    var playbackInfo = playbackHandle.Info;
                    if (playbackInfo != null && playbackInfo.PlaybackInfo != null)
                    {
                        playbackHandle.Playing = playbackInfo.PlaybackInfo.Loaded;
                        if (playbackHandle.Playing && !this.handleController.Group(handle.Group).IsHeld(handle.Index))
                        {
                            this.handleController.HoldHandle(playbackHandle);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e);
                }
            }
        }

        /// <summary>
        /// Deletes cues from startCueNumber up to endCueNumber by walking the existing cue numbers.
        /// The walk stops when a number is not found, when it passes the end, or when
        /// FindNextCueNumber does not move forward, which ends the loop at the last cue. With cues
        /// 1, 2, 3, 5 and a range of 2 to 4, cues 2 and 3 are deleted and the walk stops at 5. A
        /// start number that matches no cue deletes nothing. The playback info is refreshed once,
        /// after the walk.
        /// </summary>
        [MenuAction("DeletePlaybackStep", "Delete Playback Step")]
        public void DeletePlaybackStep(Handle handle, float startCueNumber, float endCueNumber)
        {
            PlaybackCueInformation cueInfo;
            var stepHandle = handle as SteppedPlaybackHandle;
            var token = this.Session.CreateScriptToken();
            while (startCueNumber <= endCueNumber && TryGetSteppedPlaybackCue(handle, startCueNumber, out cueInfo))
            {
                this.TitanCueLibrary.DeletePlaybackCue(token, stepHandle.PlaybackId, cueInfo.Id, this.Session.ClientId);
                float nextCueNumber = FindNextCueNumber(stepHandle, startCueNumber, false);
                if (nextCueNumber <= startCueNumber)
                {
                    break;
                }
                startCueNumber = nextCueNumber;
            }
            this.UpdatePlaybackInfo(stepHandle);
        }

        /// <summary>
        /// Returns true only for a stepped handle whose info has a cue at exactly this number. In
        /// every other case cueInfo is null.
        /// </summary>
        static bool TryGetSteppedPlaybackCue(Handle handle, float cueNumber, out PlaybackCueInformation cueInfo)
        {
            var status = false;
            cueInfo = null;
            var stepHandle = handle as SteppedPlaybackHandle;
            if (stepHandle != null)
            {
                var info = stepHandle.Info;
                if (info != null)
                {
                    var cueNumberMap = info.CueNumberMap;
                    if (cueNumberMap != null && cueNumberMap.TryGetValue(cueNumber, out cueInfo))
                    {
                        status = true;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Writes the cue's name to the property, or an empty string when no cue has that number,
        /// so the field is cleared rather than left stale.
        /// </summary>
        [MenuAction("FillCueLegend", typeof(SteppedPlaybackCuePropertyHandler))]
        public void FillCueLegend(Handle handle, float cueNumber, string propertyId)
        {
            PlaybackCueInformation cueInfo;
            var legend = "";
            if (TryGetSteppedPlaybackCue(handle, cueNumber, out cueInfo))
            {
                legend = cueInfo.Name;
            }
            Provider.SetProperty(propertyId, legend);
        }

        /// <summary>
        /// Does nothing when no cue has the given number. Otherwise the legend is set through a
        /// script token.
        /// </summary>
        [MenuAction("SetCueLegend", "Set Cue Legend")]
        public void SetCueLegend(Handle handle, float cueNumber, string newLegend)
        {
            PlaybackCueInformation cueInfo;
            if (TryGetSteppedPlaybackCue(handle, cueNumber, out cueInfo))
            {
                var stepHandle = handle as SteppedPlaybackHandle;
                var token = this.Session.CreateScriptToken();
                UpdatePlaybackCueProperty(token, stepHandle.PlaybackId, cueInfo.Id, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, newLegend));
            }
        }

        /// <summary>
        /// Raised with the effect id after a delete request has been sent for a resolved cue.
        /// </summary>
        public event EventHandler<Handles.EventArgs<int>> CueEffectDeleted;

        /// <summary>
        /// Resolves the playback and cue ids from a playback cue handle, or from a palette handle
        /// using its palette id and the id of its cue info. Any other handle type leaves both at 0,
        /// and then no delete is sent and no event is raised.
        /// </summary>
        [MenuAction("DeleteEffectFromCue", "Delete Effect From Cue")]
        public void DeleteEffectFromCue(int effectId, Handle playbackCueHandle)
        {
            var playbackId = 0;
            var cueId = 0;

            var token = this.Session.CreateScriptToken();

            if (playbackCueHandle is PlaybackCueHandle)
            {
                playbackId = (playbackCueHandle as PlaybackCueHandle).PlaybackId;
                cueId = (playbackCueHandle as PlaybackCueHandle).CueId;
            }
            else if (playbackCueHandle is PaletteHandle)
            {
                playbackId = (playbackCueHandle as PaletteHandle).PaletteId;
                cueId = (playbackCueHandle as PaletteHandle).Info.CueInfo.Id;
            }

            if (playbackId != 0 && cueId != 0)
            {
                TitanCueLibrary.DeleteEffectFromCue(token, playbackId, cueId, effectId, this.Session.ClientId);

                // The null check covers the case where no handler is subscribed.
                if (CueEffectDeleted != null)
                {
                    CueEffectDeleted(this, new Handles.EventArgs<int>(effectId));
                }
            }

        }

        /// <summary>
        /// Changes the cached control info of each handle in place, then sends all of it in one
        /// call. The function id changes only when it is one of that control's functions, and the
        /// level changes only when a value is given. Palette ids are always cleared, so a level
        /// given by palettes becomes a plain value. Controls without info are skipped, and nothing
        /// is sent if none remain.
        /// </summary>
        public void SetCueControlValue(AcwTransactionToken token, IEnumerable<CueControlHandle> controls, int? functionId, float? value)
        {
            var infoList = new List<PlaybackCueControlInformation>();
            foreach (var handle in controls)
            {
                var info = handle.Info as PlaybackCueControlStateInfo;
                if (info != null && info.PlaybackCueControlInfo != null)
                {
                    if (functionId.HasValue && info.Functions.ContainsKey(functionId.Value))
                    {
                        info.PlaybackCueControlInfo.LiveLevel.FunctionId = functionId.Value;
                    }

                    if (value.HasValue)
                    {
                        info.PlaybackCueControlInfo.LiveLevel.RangeValue = AcwRangeValue.FromDisplayValue((float)value.Value);
                    }
                    info.PlaybackCueControlInfo.LiveLevel.PaletteIds = AcwPaletteIdPair.Empty;
                    infoList.Add(info.PlaybackCueControlInfo);
                }
            }

            if (infoList.Count > 0)
            {
                this.TitanCueLibrary.SetCueControlInformation(token, infoList, this.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Reads the name from the handle that GetPlaybackHandle returns, called with the same two
        /// flags that TimecodeCueLists uses.
        /// </summary>
        private string GetPlaybackName(int playbackId)
        {
            return this.GetPlaybackHandle(playbackId, true, true).Info.PlaybackInfo.Name;
        }
    }
}
