/*
 * Backs the SELECTIF menu commands, which add fixtures to the context selection when they meet a
 * condition: an intensity range, an active palette in the current programmers, the current or live
 * cue of a playback, or a chosen step of a chase or cue list. Each condition builds a list of
 * fixture ids from the cue library, fixture controller, pixel mapper, shapes or groups, then
 * passes it to the context selection. Two pieces of state link calls. When the trigger source is
 * not the command line, the intensity query stores its result in a buffer instead of selecting.
 * When LastCommandControlParseValid is set, the next palette, last-fired playback, playback memory
 * or step selection keeps only fixtures in that buffer, then clears the flag and drops the buffer.
 * For chases and cue lists, PlaybackSelected records the handle and the first and last cue
 * numbers, the menu edits CurrentStepNumber, StepNumberChanged reports whether that step exists,
 * and SelectStep makes the selection.
 */
namespace Weltezo.Titan.Controllers.Editor.Selection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;

    /// <summary>
    /// Registered with the menu provider under the name SelectIf; the Min and Max step properties
    /// below are read through that provider with keys prefixed SelectIf.
    /// </summary>
    [MenuProvider("SelectIf")]
    public class SelectIfEditor : ProgrammerEditorItem
    {
#pragma warning disable CS0169, CS0649
        /// <summary>
        /// Decides what the intensity query does with its result: CommandLine adds the fixtures
        /// straight to the selection, and any other value stores them for a later intersection.
        /// Starts as CommandLine.
        /// </summary>
        [MenuProperty("SelectIfTrigger", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<SelectIfTriggers> selectIfTriggerSource = new MenuProperty<SelectIfTriggers>(SelectIfTriggers.CommandLine);

        /// <summary>
        /// The cue number the user is choosing for a chase or cue list; SelectStep looks it up as
        /// an exact key in the playback's CueNumberMap.
        /// </summary>
        [MenuProperty("CurrentStepNumber", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<float> currentStepNumber = new MenuProperty<float>(0.0f);
        /// <summary>
        /// Result of the last StepNumberChanged check, exposed to the menu; SelectStep does not
        /// read it and checks the step again itself.
        /// </summary>
        [MenuProperty("StepNumberIsValid", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);
        /// <summary>
        /// Playback chosen by PlaybackSelected or LiveCueSelected; SelectStep and
        /// GetCueIdForSelectedStep read it, so it must be set before either runs.
        /// </summary>
        [MenuProperty("SelectedPlayback", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<PlaybackHandle> selectedPlayback = new MenuProperty<PlaybackHandle>(null);
        /// <summary>
        /// Lower and upper cue numbers offered to the menu for a chase or cue list.
        /// </summary>
        [MenuProperty("MinAvailableStepNumber", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(0.0f);
        [MenuProperty("MaxAvailableStepNumber", false, MenuAPIVisibility.Private)]
        private readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(0.0f);

#pragma warning restore CS0169, CS0649

        /// <summary>
        /// Source of the last fired playback, playback handles and the cue library;
        /// IsLastSteppedPlaybackStopped overwrites it with Fixtures.Playbacks.
        /// </summary>
        private PlaybackController playbackController;
        private PixelMapController pixelMapper;

        private ShapeController shapes;
        private GroupController groupController;
        private FixtureSelectionController selectionController;

        /// <summary>
        /// Fixture ids held from an intensity query whose trigger source was not the command line.
        /// Each path that intersects with it sets it back to null, so one buffered result feeds at
        /// most one later selection.
        /// </summary>
        private List<int> bufferedCommandLineFixtureList;
        /// <summary>
        /// When true, the next palette, last-fired playback, playback memory or step selection
        /// keeps only fixtures also in the buffer. Every assignment inside this class sets it to
        /// false; only the public property can set it to true.
        /// </summary>
        private bool lastCommandControlParseValid = false;
        

        public SelectIfEditor(
                FixtureController fixtureController, 
                ContextFixtureSelectionEditor selection, 
                FixtureSelectionController selectionControl,
                PlaybackController playbacks, 
                PixelMapController pixelMapper,
                GroupController groups, 
                ShapeController shapes)
            : base(fixtureController, selection)
        {
            // Registers this instance with the menu provider before the controllers are stored;
            // the fixture controller and context selection go to the base class.
            this.RegisterInterfaces();

            this.selectionController = selectionControl;
            this.playbackController = playbacks;
            this.pixelMapper = pixelMapper;
            this.groupController = groups;
            this.shapes = shapes;
        }

        /// <summary>
        /// Public setter with a protected getter; CueLibrary reads through this, so assigning a
        /// different controller also changes which cue library is queried.
        /// </summary>
        public PlaybackController Playbacks
        {
            protected get { return this.playbackController; }
            set { this.playbackController = value; }
        }

        public PixelMapController PixelMapper
        {
            get { return this.pixelMapper; }
        }

        public ShapeController ShapesController
        {
            get { return this.shapes;  }
            
        }

        public GroupController GroupController
        {
            get { return groupController; }
        }

        /// <summary>
        /// Resolved on each access from the playback controller; the palette query uses its
        /// CurrentProgrammerIds to limit the search to the programmers in use.
        /// </summary>
        private ProgrammerController Programmers
        {
            get
            {
                return playbackController.Programmers;
            }
        }

        /// <summary>
        /// Menu entry point: forces the command-line trigger so the result is selected at once, and
        /// uses a fixed range of 0.01 to 1.
        /// </summary>
        [MenuAction("SelectByIntensity", "SELECTIF @ @", false, MenuAPIVisibility.Private)]
        public void SelectIfIntensityRangeFromMenu()
        {
            SelectIfTriggerSource = SelectIfTriggers.CommandLine;
            var minRange = 0.01f;
            var maxRange = 1f;
            SelectIfIntensityRange(minRange, maxRange);
            this.LastCommandControlParseValid = false;

        }

        /// <summary>
        /// Both bounds must lie in 0 to 1 inclusive, otherwise an ObvolinMenuErrorReportException is
        /// thrown and neither the selection nor the buffer changes.
        /// </summary>
        public void SelectIfIntensityRange(float minRange, float maxRange)
        {
            // Starts from every fixture id; the range query then narrows this list to fixtures
            // whose intensity lies between the bounds.
            List<int> fixtureIds = new List<int>() { };
            foreach (var fixture in Fixtures.GetAllFixtures())
            {
                fixtureIds.Add(fixture.Id);
            }

            if (minRange < 0.0f || minRange > 1.0f || maxRange < 0.0f || maxRange > 1.0f)
            {
                throw new ObvolinMenuErrorReportException("Intensity values out of range - check user settings for tens/units and restrict to 0-10 or 0-100.");
            }

            fixtureIds = Fixtures.TitanFixtures.GetFixtureIdsAtIntensityRange(fixtureIds, minRange, maxRange);

            // On the command line the result is added to the current selection at once. From any
            // other trigger it replaces the buffer. For example, if the query returns ids 2 and 3,
            // those two are stored and nothing is selected yet.
            if (SelectIfTriggerSource == SelectIfTriggers.CommandLine)
            {
                this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtureIds, new SelectionPattern());
                LastCommandControlParseValid = false;
            }
            else
            {
                bufferedCommandLineFixtureList = fixtureIds;
            }

        }

        [MenuAction("PaletteSelected", "SELECTIF PALETTE {0}", false, MenuAPIVisibility.Private)]
        public void SelectIfPaletteSelected(Handles.Handle handle)
        {

            // Rejects any other handle kind, null included, before the cast below.
            if (!(handle is PaletteHandle))
            {
                throw new ArgumentOutOfRangeException(
                        "handle",
                        "Menu forwarded the wrong type of handle to the function. Should be a Palette handle");
            }

            var paletteId = ((PaletteHandle)handle).TitanId;
            ActionScript.AnnotateContextDescription(handle.GetDescription(true));

            // Without a buffered list, every fixture using the palette in the current programmers
            // is added. With one, only the overlap is added and the buffer is spent: a buffer of
            // 1, 2, 3 and palette fixtures 2, 3, 5 select 2 and 3.
            if (!LastCommandControlParseValid)
            {
                var fixtures = Fixtures.TitanFixtures.GetFixtureIdsWithActivePalette(this.Programmers.CurrentProgrammerIds, paletteId);
                this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());

            }
            else
            {
                var fixtures = Fixtures.TitanFixtures.GetFixtureIdsWithActivePalette(this.Programmers.CurrentProgrammerIds, paletteId).Intersect(bufferedCommandLineFixtureList);
                this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
                LastCommandControlParseValid = false;
                bufferedCommandLineFixtureList = null;
            }
        }

        [MenuAction("LastPlaybackSelected", "SELECTIF PLAYBACK {0}", false, MenuAPIVisibility.Private)]
        public void SelectIfLastPlaybackSelected()
        {
            List<int> fixtures;
            // Looks up the most recently fired playback. If no handle is found, or it is none of
            // the three kinds below, the method selects nothing.
            var lastFiredPlaybackId = this.playbackController.GetLastFiredPlaybackId();
            var lastFiredPlaybackHandle = this.playbackController.GetHandleFromId(lastFiredPlaybackId);
            if (lastFiredPlaybackHandle != null)
            {
                ActionScript.AnnotateContextDescription(lastFiredPlaybackHandle.Legend);
            }
            // A memory is read as one cue, so its fixtures come straight from the playback memory.
            if (lastFiredPlaybackHandle is MemoryHandle)
            {
                fixtures = CueLibrary.GetPlaybackMemory(lastFiredPlaybackId).FixturesInThisCue.Select(loc => loc.Id).ToList();
                if (!LastCommandControlParseValid)
                {
                    this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
                }
                else
                {
                    var fixturesToSelect = fixtures.Intersect(bufferedCommandLineFixtureList);
                    this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixturesToSelect, new SelectionPattern());
                    LastCommandControlParseValid = false;
                    bufferedCommandLineFixtureList = null;
                }
            }
            else if (lastFiredPlaybackHandle is ChaseHandle)
            {
                // Chases and cue lists select from the cue at the current step index; the chase
                // and cue list branches behave the same.
                var info = ((ChaseHandle)lastFiredPlaybackHandle).Info;
                var cues = info.Cues;
                if (info.CurrentStepIndex == -1)
                {
                    // current step is 0 and this is a stopped cue or chase
                    throw new ArgumentOutOfRangeException(
                        "handle",
                        "Call made to Select If for a stopped cuelist or chase. Should be prevented by menu system condition on IsLastSteppedPlaybackStopped()");
                }
                else
                {
                    // CurrentStepIndex is a position in Cues, so the cue's Id is needed to fetch
                    // that cue from the cue library.
                    var currentCue = cues[info.CurrentStepIndex];
                    fixtures = CueLibrary.GetPlaybackCue(lastFiredPlaybackId, currentCue.Id).FixturesInThisCue.Select(loc => loc.Id).ToList();
                    if (!LastCommandControlParseValid)
                    {
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
                    }
                    else
                    {
                        var fixturesToSelect = fixtures.Intersect(bufferedCommandLineFixtureList);
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixturesToSelect, new SelectionPattern());
                        LastCommandControlParseValid = false;
                        bufferedCommandLineFixtureList = null;
                    }


                }
            }
            else if (lastFiredPlaybackHandle is CueListHandle)
            {
                var info = ((CueListHandle)lastFiredPlaybackHandle).Info;
                var cues = info.Cues;
                if (info.CurrentStepIndex == -1)
                {
                    // current step is 0 and this is a stopped cue or chase
                    throw new ArgumentOutOfRangeException(
                        "handle",
                        "Call made to Select If for a stopped cuelist or chase. Should be prevented by menu system condition on IsLastSteppedPlaybackStopped()");
                }
                else
                {
                    var currentCue = cues[info.CurrentStepIndex];
                    fixtures = CueLibrary.GetPlaybackCue(lastFiredPlaybackId, currentCue.Id).FixturesInThisCue.Select(loc => loc.Id).ToList();
                    if (!LastCommandControlParseValid)
                    {
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
                    }
                    else
                    {
                        var fixturesToSelect = fixtures.Intersect(bufferedCommandLineFixtureList);
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixturesToSelect, new SelectionPattern());
                        LastCommandControlParseValid = false;
                        bufferedCommandLineFixtureList = null;
                    }


                }
            }

        }
        [MenuAction("PlaybackSelected", "SELECTIF PLAYBACK {0}", false, MenuAPIVisibility.Private)]
        public void PlaybackSelected(Handles.Handle handle)
        {
            // Null and non-playback handles fall through to the two error branches at the end of
            // the method.
            if (handle is PlaybackHandle)
            {
                ActionScript.AnnotateContextDescription(handle.Legend);
                // Stored for SelectStep, which a stepped playback needs once the user picks a cue
                // number.
                SelectedPlayback = handle as PlaybackHandle;
                // A memory or unfolded step selects at once: the fixtures in the cue itself plus
                // the fixtures of every pixel group used by the cue's effects and shapes.
                if (handle is MemoryHandle || handle is UnfoldedPlaybackStepHandle)
                {
                    var titanId = ((PlaybackHandle)handle).TitanId;
                    var cue = CueLibrary.GetPlaybackMemory(titanId);
                    var fixtures = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                    var pixelGroups = new List<Int32>();
                    foreach (var effectId in cue.CueEffects)
                    {
                        pixelGroups.AddRange(PixelMapper.TitanPixelMapper.GetEffect(effectId).GroupIds);
                    }
                    foreach (var shapeId in cue.CueShapes)
                    {
                        pixelGroups.AddRange(ShapesController.GetShapeInfo(shapeId.ShapeId).ShapeInfo.GetGroupIds());
                    }
                    // Distinct stops a group shared by an effect and a shape from being looked up
                    // twice: effect groups 4 and 5 with shape group 5 give lookups for 4 and 5
                    // only. Fixture ids can still repeat in the list; the buffered path's
                    // Intersect returns each id at most once.
                    foreach (var pixelGroupId in pixelGroups.Distinct())
                    {
                        var groupInfo = this.GroupController.GetGroupInfoFromTitanId(pixelGroupId);
                        fixtures.AddRange(groupInfo.GroupInfo.FixtureIds);
                    }

                    if (!LastCommandControlParseValid)
                    {
                        var selectionControl = new SelectionPattern();
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, selectionControl);
                    }
                    else
                    {
                        var fixturesToSelect = fixtures.Intersect(bufferedCommandLineFixtureList);
                        this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixturesToSelect, new SelectionPattern());
                        LastCommandControlParseValid = false;
                        bufferedCommandLineFixtureList = null;
                    }
                }
                else if (handle is ChaseHandle || handle is CueListHandle)
                {
                    // The cast requires both handle kinds to derive from SteppedPlaybackHandle.
                    var info = ((SteppedPlaybackHandle)handle).Info;
                    
                    if (info != null && info.Cues != null)
                    {
                        var cues = info.Cues;
                        if (cues.Count == 0)
                        {
                            throw new ObvolinMenuErrorReportException("There are no cues in that playback");
                        }
                        else if (cues.Count == 1)
                        {
                            // With one cue, numbered 3 for example, Min, Max and Current all
                            // become 3, and SelectStep selects that cue without waiting for input.
                            var cueNumber = (float)(cues[0].CueNumber);
                            MinAvailableStepNumber = cueNumber;
                            MaxAvailableStepNumber = cueNumber;
                            CurrentStepNumber = cueNumber;
                            SelectStep();
                        }
                        else
                        {
                            // The range runs from the first to the last cue in list order, and the
                            // step starts at the first. Cue numbers 1, 2.5 and 7 give Min 1, Max 7
                            // and Current 1; the user then picks a step, and SelectStep runs as a
                            // separate call.
                            MinAvailableStepNumber = (float)cues[0].CueNumber;
                            MaxAvailableStepNumber = (float)cues[cues.Count - 1].CueNumber;
                            CurrentStepNumber = MinAvailableStepNumber;
                        }

                    }
                    else
                    {
                        throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
                    }
                }
            }
            else if( handle != null)
            {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("LiveCueSelected", "SELECTIF LIVE CUE PLAYBACK {0}", false, MenuAPIVisibility.Private)]
        public void LiveCueSelected(Handles.Handle handle)
        {
            if (handle is PlaybackHandle)
            {
                ActionScript.AnnotateContextDescription(handle.Legend);
                SelectedPlayback = handle as PlaybackHandle;

                // Memories have no live step, so they reuse PlaybackSelected with the handle just
                // stored, including its buffered intersection.
                if (handle is MemoryHandle || handle is UnfoldedPlaybackStepHandle)
                {
                    PlaybackSelected(this.SelectedPlayback);
                }
                else if (handle is ChaseHandle || handle is CueListHandle)
                {
                    var info = ((SteppedPlaybackHandle)handle).Info;

                    if (info != null && info.Cues != null && info.Cues.Count > 0)
                    {
                        LivePlaybackInformation livePlayInfo = info.LivePlaybackInfo;
                        // A LiveCue of 0 selects nothing. Unlike the other paths, this one neither
                        // consults the buffered list nor clears LastCommandControlParseValid.
                        if (livePlayInfo != null && livePlayInfo.LiveCue != 0 )
                        {
                            var fixtures = CueLibrary.GetPlaybackCue(livePlayInfo.Id, livePlayInfo.LiveCue).FixturesInThisCue.Select(loc => loc.Id).ToList();

                            this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
                        }

                    }
                }
            }

        }

        public bool LastCommandControlParseValid
        {
            get { return this.lastCommandControlParseValid; }
            set { this.lastCommandControlParseValid = value; }
        }

        private SelectIfTriggers SelectIfTriggerSource
        {
            get { return selectIfTriggerSource.Value; }
            set { selectIfTriggerSource.Value = value; }
        }

        [MenuAction("LastSteppedPlaybackStopped", typeof(BoolTestHandler), null, false, MenuAPIVisibility.Private)]
        public bool IsLastSteppedPlaybackStopped()
        {
            // Refreshes the playback controller from the fixture controller before each test,
            // replacing whatever was assigned through Playbacks.
            playbackController = Fixtures.Playbacks;

            var lastPlaybackId = this.playbackController.GetLastFiredPlaybackId();
            // An id of 0 is treated as no playback fired, which counts as stopped.
            if (lastPlaybackId == 0)
            {
                return true;
            }
            var handle = this.playbackController.GetHandleFromId(lastPlaybackId);
            if (handle is ChaseHandle || handle is CueListHandle)
            {
                // A negative step index means stopped. If Info is null the lifted comparison is
                // false, so the method reports not stopped. Memories and other handle kinds also
                // report not stopped.
                if (((SteppedPlaybackHandle)handle).Info?.CurrentStepIndex < 0)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// The signature the LastSteppedPlaybackStopped menu action is declared with.
        /// </summary>
        public delegate bool BoolTestHandler();

        public float CurrentStepNumber
        {
            get { return currentStepNumber.Value; }
            set { currentStepNumber.Value = value; }
        }

        public bool StepNumberIsValid
        {
            get { return stepNumberIsValid.Value; }
            set { stepNumberIsValid.Value = value; }
        }

        public PlaybackHandle SelectedPlayback
        {
            get { return selectedPlayback.Value; }
            set { selectedPlayback.Value = value; }
        }

        public Single MinAvailableStepNumber
        {
            // Read and written through the provider by key, not through the field declared above.
            // The key is the provider name SelectIf plus the property name.
            get { return Provider.GetPropertyFloat("SelectIf.MinAvailableStepNumber"); }
            set { Provider.SetProperty("SelectIf.MinAvailableStepNumber", value); }
        }

        public Single MaxAvailableStepNumber
        {
            get { return Provider.GetPropertyFloat("SelectIf.MaxAvailableStepNumber"); }
            set { Provider.SetProperty("SelectIf.MaxAvailableStepNumber", value); }
        }

        [MenuAction("StepNumberChanged", typeof(VoidHandler), null, false, MenuAPIVisibility.Private)]
        public void StepNumberChanged()
        {
            // Runs when the menu changes the step number, and keeps StepNumberIsValid current so
            // the menu can reflect it.
            StepNumberIsValid = IsStepNumberValid(this.CurrentStepNumber, this.SelectedPlayback);
        }

        [MenuAction("SelectStep", typeof(VoidHandler), null, false, MenuAPIVisibility.Private)]
        public void SelectStep()
        {
            // Rechecked here instead of relying on StepNumberIsValid.
            if (!IsStepNumberValid(this.CurrentStepNumber, this.SelectedPlayback))
            {
                throw new ObvolinMenuErrorReportException(this.SelectedPlayback.Description + " doesn't have a step " + this.CurrentStepNumber.ToString());
            }

            List<int> fixtures;
            var cueId = GetCueIdForSelectedStep();
            var titanId = this.SelectedPlayback.TitanId;
            var cue = CueLibrary.GetPlaybackCue(titanId, cueId);
            // Same split as the other selections: without a buffer all the cue's fixtures are
            // added; with one only the overlap is added, and the buffer is then cleared.
            if (!LastCommandControlParseValid)
            {
                fixtures = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());
            }
            else
            { 
                var fixturesToSelect = cue.FixturesInThisCue.Select(loc => loc.Id).ToList().Intersect(bufferedCommandLineFixtureList);
                this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixturesToSelect, new SelectionPattern());
                LastCommandControlParseValid = false;
                bufferedCommandLineFixtureList = null;
            }
        }

        private bool IsStepNumberValid(float stepNumber, PlaybackHandle selectedPlayback)
        {
            // Only stepped playbacks can pass. The float step must be an exact key, so 2.5 matches
            // only if the map holds 2.5, not a nearby value such as 2.49.
            if (selectedPlayback is SteppedPlaybackHandle)
            {
                var info = ((SteppedPlaybackHandle)selectedPlayback).Info;
                if (info != null)
                {
                    var cueNumberMap = info.CueNumberMap;
                    if (cueNumberMap != null)
                    {
                        if (cueNumberMap.ContainsKey(stepNumber))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private int GetCueIdForSelectedStep()
        {
            // Memories and unfolded steps use the first cue of their playback, looked up by
            // PlaybackId rather than TitanId.
            if (SelectedPlayback is MemoryHandle || SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                return CueLibrary.GetPlayback(SelectedPlayback.PlaybackId).Cues[0];
            }

            if (SelectedPlayback is SteppedPlaybackHandle)
            {
                var info = ((SteppedPlaybackHandle)SelectedPlayback).Info;
                if (info != null)
                {
                    // Indexing the map throws if CurrentStepNumber is not a key; SelectStep checks
                    // for the key before calling this.
                    return info.CueNumberMap[CurrentStepNumber].Id;
                }
                else
                {
                    throw new ObvolinExpertPanelException("Error geting playback info to derive include cue id");
                }
            }

            // Reached for a playback handle of a kind not handled above, or when SelectedPlayback
            // is null.
            throw new Exception("The method or operation is not implemented.");
        }

        [MenuAction("SelectIfPlaybackCue", "SELECTIF PLAYBACK CUE {0}", false, MenuAPIVisibility.Private)]
        public void SelectIfPlaybackCue(int playbackId, int cueId)
        {
            // Unlike the other selections, this one starts a new selection, so the cue's fixtures
            // replace the current selection instead of being added to it. The buffer is ignored.
            var cue = CueLibrary.GetPlaybackCue(playbackId, cueId);
            ActionScript.AnnotateContextDescription(cue.GetDescription());

            this.selectionController.ContextSelection.SetStartNewSelection();
            this.selectionController.ContextSelection.AddSelectFixturesWithTitanIds(cue.FixturesInThisCue, new SelectionPattern());

        }

        /// <summary>
        /// Virtual, so a derived class can supply a different cue library; the default follows
        /// whatever Playbacks currently holds.
        /// </summary>
        protected virtual ICueLibrary CueLibrary
        {
            get { return this.Playbacks.TitanCueLibrary; }
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Left empty, so a refresh changes none of this editor's properties.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

    }

}
