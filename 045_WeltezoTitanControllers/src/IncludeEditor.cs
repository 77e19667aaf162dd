/*
 * Lets the menu pick a playback, chase, cue list, cue or key frame and include that cue into the
 * current programmers, filtered by fixtures and attribute groups. Each selection action stores the
 * resolved handle in SelectedPlayback. In simple mode it then includes at once; in advanced mode
 * it fires Include.EditAdvancedOptions so the menu can call EnterAdvancedMenu and later
 * IncludePlayback. Chases and cue lists with several cues first fire Include.RequestStepNumber and
 * wait for SelectStep. IncludePlayback resolves a cue id and fixture list by handle type, and the
 * private IncludePlaybackCue records a restore point, calls the programmer and reselects the
 * included fixtures.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;

    [MenuProvider("Include")]
    public class IncludeEditor : ProgrammerEditorItem
    {
        #region Constants and Fields

        /// <summary>
        /// Key under which the include attribute mask is registered with the mask controller in the
        /// constructor.
        /// </summary>
        public const string IncludeMaskId = "Include";

        private HandleController handleController;

        /// <summary>
        /// Attribute mask for the include, in binary selection mode; None counts as unset, so
        /// EnterAdvancedMenu seeds it from the cue and simple-mode includes widen it to All.
        /// </summary>
        private IpcgbesMask includeMask;

        private FixtureEditor fixtureEditor;

        private ShapeEditor shapeEditor;

        private HistoryController history;

        #endregion Constants and Fields

        #region Constructors and Destructors

        public IncludeEditor(
            FixtureController fixtures,
            ContextFixtureSelectionEditor selection,
            HandleController handleController,
            MaskController maskEditor,
            FixtureEditor fixtureEditor,
            FixtureSelectionController selectionController,
            ShapeEditor shapeEditor,
            PlaybackController playbackController,
            ProgrammerController programmerController,
            HistoryController history)
            : base(fixtures, selection)
        {
            this.handleController = handleController;
            this.fixtureEditor = fixtureEditor;
            this.shapeEditor = shapeEditor;
            this.history = history;
            this.Playbacks = playbackController;
            this.Programmers = programmerController;

            // Registers this provider and the three Include events that the selection and include
            // actions fire.
            this.RegisterInterfaces();

            this.includeMask = maskEditor.RegisterMask(IncludeMaskId, IpcgbesMask.MaskSelectionModes.Binary);

            // Separate from the base Selection: it holds the fixtures offered and picked while
            // include options are edited, while the base Selection receives the result.
            this.IncludeFixtureSelection = new FixtureSelectionEditor(
                "Programmer.Include.Selection",
                this.handleController,
                fixtures,
                null);
            selectionController.RegisterSelection("IncludeSelection", this.IncludeFixtureSelection);

            // Starts in simple mode with step range 0 to 0, step 1 and the step marked invalid.
            this.Reset();
        }

        #endregion Constructors and Destructors

        #region Properties

        protected FixtureSelectionEditor IncludeFixtureSelection { get; set; }

        private ProgrammerController Programmers { get; set; }

        private PlaybackController Playbacks { get; set; }

        private ITitanSession Session => this.Playbacks.Session;

        /// <summary>
        /// Lowest step offered for the chosen chase or cue list: the first cue's number, or the
        /// only cue's number when there is one.
        /// </summary>
        [MenuProperty("MinAvailableStepNumber")]
        private readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(0);
        
        private float MinAvailableStepNumber
        {
            get { return this.minAvailableStepNumber.Value; }
            set { this.minAvailableStepNumber.Value = value; }
        }

        /// <summary>
        /// Highest step offered: the last cue's number in the list, or the only cue's number when
        /// there is one.
        /// </summary>
        [MenuProperty("MaxAvailableStepNumber")]
        private readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(0);
        private float MaxAvailableStepNumber
        {
            get { return this.maxAvailableStepNumber.Value; }
            set { this.maxAvailableStepNumber.Value = value; }
        }

        /// <summary>
        /// Cue number picked within a stepped playback; 0 means the live cue when the playback has
        /// one above 0.
        /// </summary>
        [MenuProperty("StepNumber")]
        private readonly MenuProperty<float> stepNumber = new MenuProperty<float>(1);
        private float StepNumber
        {
            get { return this.stepNumber.Value; }
            set { this.stepNumber.Value = value; }
        }

        /// <summary>
        /// Kept up to date by StepNumberChanged for the menu; SelectStep checks validity again
        /// itself.
        /// </summary>
        [MenuProperty("StepNumberIsValid")]
        private readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);

        private bool StepNumberIsValid
        {
            get { return this.stepNumberIsValid.Value; }
            set { this.stepNumberIsValid.Value = value; }
        }

        [MenuProperty("AdvancedMode")]
        private readonly MenuProperty<bool> advancedMode = new MenuProperty<bool>(false);

        public bool AdvancedMode
        {
            get { return this.advancedMode.Value; }
            set { this.advancedMode.Value = value; }
        }

        /// <summary>
        /// Handle that every later step works from; the selection actions set it, and
        /// GetCueIdForSelectedStep and GetFixturesAndMaskForSelectedPlayback branch on its type.
        /// </summary>
        [MenuProperty("SelectedPlayback")]
        private readonly MenuProperty<ITitanPlaybackItemHandle> selectedPlayback = new MenuProperty<ITitanPlaybackItemHandle>(null);

        public ITitanPlaybackItemHandle SelectedPlayback
        {
            get { return this.selectedPlayback.Value; }
            set { this.selectedPlayback.Value = value; }
        }

        public ICueLibrary CueLibrary => this.Playbacks.TitanCueLibrary;

        private Weltezo.Acw.Titan.IProgrammer Programmer
        {
            get { return this.Programmers.TitanProgrammers; }
        }
        #endregion Properties

        #region Public Methods and Operators

        [MenuAction("SelectPlayback", typeof(GroupItemSelectHandler))]
        public void SelectPlayback(string group, int index)
        {
            Handle handle = this.handleController.GetHandle(@group, index);
            this.SelectPlayback(handle);
        }

        [MenuAction("SelectPlaybackHandle", "Include Playback")]
        public void SelectPlayback(Handle handle)
        {
            if (handle is PlaybackHandle)
            {
                // The cast throws if a PlaybackHandle does not also implement
                // ITitanPlaybackItemHandle.
                this.SelectedPlayback = (ITitanPlaybackItemHandle)handle;

                if (handle is MemoryHandle)
                {
                    if (this.AdvancedMode)
                    {
                        this.Provider.FireEvent("Include.EditAdvancedOptions");
                    }
                    else
                    {
                        this.IncludePlayback();
                    }
                }

                else if (handle is ChaseHandle || handle is CueListHandle)
                {
                    // Stepped playbacks: zero cues is an error. One cue fixes range and step to
                    // that cue and runs SelectStep without prompting. More cues set the range from
                    // the first to the last cue and start at the first, e.g. cues 1, 2.5, 7 give
                    // range 1 to 7 and step 1.
                    var state = ((SteppedPlaybackHandle)handle).Info;
                    if (state != null && state.Cues != null)
                    {
                        var cues = state.Cues;

                        if (cues.Count == 0)
                        {
                            throw new ObvolinMenuErrorReportException("There are no cues in that playback");
                        }

                        else if (cues.Count == 1)
                        {
                            var cueNumber = cues[0].CueNumber;
                            this.MinAvailableStepNumber = cueNumber;
                            this.MaxAvailableStepNumber = cueNumber;
                            this.StepNumber = cueNumber;
                            this.SelectStep();
                        }

                        else
                        {
                            this.MinAvailableStepNumber = cues[0].CueNumber;
                            this.MaxAvailableStepNumber = cues[cues.Count - 1].CueNumber;
                            this.StepNumber = this.MinAvailableStepNumber;
                            this.Provider.FireEvent("Include.RequestStepNumber");
                        }
                    }
                    else
                    {
                        // Reached when the handle has no info or its info has no cue list.
                        throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
                    }
                }

                else if (handle is UnfoldedPlaybackStepHandle)
                {
                    if (this.AdvancedMode)
                    {
                        this.Provider.FireEvent("Include.EditAdvancedOptions");
                    }
                    else
                    {
                        this.IncludePlayback();
                    }
                }

            }
            else if (handle!=null)
            {
                throw new ObvolinMenuErrorReportException($"{handle.Description} is not a playback handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("SelectPlaybackCue", "Include Playback Cue")]
        public void SelectPlaybackCue(Handle handle)
        {
            if (handle is PlaybackCueHandle)
            {
                this.SelectedPlayback = (ITitanPlaybackItemHandle)handle;

                if (this.AdvancedMode)
                {
                    this.Provider.FireEvent("Include.EditAdvancedOptions");
                }
                else
                {
                    this.IncludePlayback();
                }
            }
            else if (handle != null)
            {
                throw new ObvolinMenuErrorReportException($"{handle.Description} is not a playback cue handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("SelectKeyFrame", "Include Key Frame")]
        public void SelectKeyFrame(Handle handle)
        {
            var keyFrameHandle = handle as KeyFrameHandle;
            if (keyFrameHandle?.Info != null && keyFrameHandle.Info.KeyFrameInfo != null)
            {
                this.SelectedPlayback = this.Playbacks.CueController.GetHandle(
                    keyFrameHandle.Info.KeyFrameInfo.PlaybackId,
                    keyFrameHandle.Info.KeyFrameInfo.CueId);

                if (this.AdvancedMode)
                {
                    this.Provider.FireEvent("Include.EditAdvancedOptions");
                }
                else
                {
                    this.IncludePlayback();
                }
            }
        }

        [MenuAction("StepNumberChanged")]
        public void StepNumberChanged()
        {
            this.StepNumberIsValid = this.IsStepNumberValid(this.StepNumber, this.SelectedPlayback);
        }

        /// <summary>
        /// Any handle that is not a SteppedPlaybackHandle, or has no info, gives false. Otherwise
        /// step 0 is valid while the live cue is above 0, and any other step must be an exact key
        /// of CueNumberMap, so 2.5 matches only a cue numbered 2.5.
        /// </summary>
        private bool IsStepNumberValid(float stepNumber, ITitanPlaybackItemHandle handle)
        {
            var steppedHandle = handle as SteppedPlaybackHandle;
            if (steppedHandle != null)
            {
                var state = steppedHandle.Info;
                if (state != null)
                {
                    //Handle StepNumber == 0 which means "at the live cue"
                    if (stepNumber == 0 && state.LivePlaybackInfo.LiveCue > 0)
                    {
                        // Playback is running and Step Number == 0
                        return true;
                    }

                    else
                    {
                        var cueMap = state.CueNumberMap;
                        if (cueMap != null)
                        {
                            return cueMap.ContainsKey(stepNumber);
                        }
                    }
                }
            }

            return false;
        }

        [MenuAction("SelectStep", "Include Playback Cue")]
        public void SelectStep()
        {
            if (!this.IsStepNumberValid(this.StepNumber, this.SelectedPlayback))
            {
                throw new ObvolinMenuErrorReportException($"{this.SelectedPlayback.Description} doesn't have a step {this.StepNumber}");
            }

            if (this.AdvancedMode)
            {
                this.Provider.FireEvent("Include.EditAdvancedOptions");
            }
            else
            {
                this.IncludePlayback();
            }
        }

        /// <summary>
        /// A cue handle gives its own CueId, memory and unfolded step handles give their playback's
        /// first cue, and stepped handles give the live cue for step 0 or the mapped cue's Id. Any
        /// other type throws.
        /// </summary>
        private int GetCueIdForSelectedStep()
        {
            if (this.SelectedPlayback is PlaybackCueHandle)
            {
                return ((PlaybackCueHandle)this.SelectedPlayback).CueId;
            }

            if (this.SelectedPlayback is MemoryHandle
                || this.SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                // Indexing Cues[0] requires the playback to have at least one cue.
                return CueLibrary.GetPlayback(this.SelectedPlayback.PlaybackId).Cues[0];
            }

            if (this.SelectedPlayback is SteppedPlaybackHandle)
            {
                var state = ((SteppedPlaybackHandle)this.SelectedPlayback).Info;
                if (state != null)
                {
                    // Step 0 with a live cue above 0 returns LiveCue directly as the cue id. Any
                    // other step was checked against CueNumberMap by the earlier validity check.
                    return this.StepNumber == 0 && state.LivePlaybackInfo.LiveCue > 0 ? state.LivePlaybackInfo.LiveCue : state.CueNumberMap[this.StepNumber].Id;
                }

                throw new ObvolinExpertPanelException("Error getting playback info to derive include cue id");
            }
            throw new Exception("The method or operation is not implemented.");

        }

        [MenuAction("EnterAdvancedMenu")]
        public void EnterAdvancedMenu()
        {
            List<int> idsInCue;
            AcwRecordMask cueMask;
            this.GetFixturesAndMaskForSelectedPlayback(out idsInCue, out cueMask);

            // A mask that is already set is kept, so groups chosen in an earlier advanced edit
            // carry over to this cue.
            if (includeMask.AcwAttributeMask == 0)
            {
                includeMask.AcwAttributeMask = cueMask;
            }

            var handles = new List<Handle>(idsInCue.Count);
            foreach (var id in idsInCue)
            {
                handles.Add(Fixtures.GetFixtureHandle(id));
            }

            this.IncludeFixtureSelection.SetRestrictedSelection(handles);
            this.handleController.SetEnabledHandles(handles);
            this.IncludeFixtureSelection.AddSelectFixturesWithTitanIds(idsInCue);
            this.IncludeFixtureSelection.StartNewSelection = true;
        }

        /// <summary>
        /// Fixture ids come sorted by ascending XPosition of their locations. Each branch sets both
        /// outputs or throws, and handle types not listed below throw.
        /// </summary>
        private void GetFixturesAndMaskForSelectedPlayback(out List<int> fixturesInCue, out AcwRecordMask cueMask)
        {
            cueMask = 0;
            if (this.SelectedPlayback is MemoryHandle)
            {
                var cueInfo = this.CueLibrary.GetPlaybackMemory(this.SelectedPlayback.PlaybackId);
                fixturesInCue = cueInfo.FixturesInThisCue.OrderBy(loc => loc.XPosition).Select(loc => loc.Id).ToList();
                cueMask = cueInfo.AttributeGroups;
                return;
            }

            if (this.SelectedPlayback is SteppedPlaybackHandle)
            {
                var state = ((SteppedPlaybackHandle)this.SelectedPlayback).Info;
                if (state != null)
                {
                    PlaybackCueInformation cue = null;
                    // Step 0 with a running live cue is looked up in the cue library by the live
                    // playback's id. Any other step is read from CueNumberMap, which throws for a
                    // missing key unless the step was validated first.
                    if (this.StepNumber == 0 && state.LivePlaybackInfo.LiveCue > 0)
                    {
                        cue = this.CueLibrary.GetPlaybackCue(state.LivePlaybackInfo.Id, state.LivePlaybackInfo.LiveCue);
                    }

                    else
                    {
                        cue = state.CueNumberMap[this.StepNumber];
                    }

                    if (cue == null)
                    {
                        throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                    }

                    fixturesInCue = cue.FixturesInThisCue.OrderBy(location => location.XPosition).Select(location => location.Id).ToList();
                    cueMask = cue.AttributeGroups;
                    return;
                }

                throw new ObvolinExpertPanelException("Couldn't get playback cue information");
            }

            if (this.SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                var stepInfo = CueLibrary.GetPlaybackUnfolded(this.SelectedPlayback.PlaybackId).Cue;
                fixturesInCue = stepInfo.FixturesInThisCue.OrderBy(location => location.XPosition).Select(location => location.Id).ToList();
                cueMask = stepInfo.AttributeGroups;
                return;
            }

            if (this.SelectedPlayback is PlaybackCueHandle)
            {
                var psbCueInfo = CueLibrary.GetPlaybackCue(this.SelectedPlayback.PlaybackId, ((PlaybackCueHandle)this.SelectedPlayback).CueId);
                fixturesInCue = psbCueInfo.FixturesInThisCue.OrderBy(location => location.XPosition).Select(location => location.Id).ToList();
                cueMask = psbCueInfo.AttributeGroups;
                return;
            }
            throw new Exception("The method or operation is not implemented.");
        }

        [MenuAction("LeaveAdvancedMenu")]
        public void LeaveAdvancedMenu()
        {
            // Undoes the two restrictions set by EnterAdvancedMenu.
            this.IncludeFixtureSelection.ClearRestrictedSelection();
            this.handleController.ClearEnabledHandles();
        }

        [MenuAction("IncludeAdvanced", "Include Cue")]
        public void IncludePlayback()
        {
            int cueId = this.GetCueIdForSelectedStep();
            if (this.AdvancedMode)
            {
                // Advanced mode takes cue times from a user setting rather than from the mask.
                bool cueTimes = this.Provider.GetPropertyBoolean("UserSettings.Setting.Include.CueTimes");
                this.IncludePlaybackCue(this.SelectedPlayback.PlaybackId, cueId, this.IncludeFixtureSelection.GetSelectedFixtureIds(), this.includeMask.AcwAttributeMask, cueTimes);
            }
            else
            {
                // In simple mode an unset mask includes all groups. Cue times follow the
                // Time bit of the mask that is actually used.
                var mask = this.includeMask.AcwAttributeMask;
                if(mask == AcwRecordMask.None)
                {
                    mask = AcwRecordMask.All;
                }

                List<int> fixturesInCue;
                AcwRecordMask cueMask;
                this.GetFixturesAndMaskForSelectedPlayback(out fixturesInCue, out cueMask);
                // The include selection is restricted to, and filled with, the same fixtures that
                // are then included.
                this.IncludeFixtureSelection.SetRestrictedSelection(fixturesInCue);
                this.IncludeFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
                bool cueTimes = (mask & AcwRecordMask.Time) == AcwRecordMask.Time;
                
                this.IncludePlaybackCue(this.SelectedPlayback.PlaybackId, cueId, fixturesInCue, mask, cueTimes);
            }

            // Fired after either mode finishes; an exception in an earlier step prevents it.
            this.Provider.FireEvent("Include.Complete");
        }

        [MenuAction("IncludePlaybackCue", "Include Cue")]
        public void IncludePlaybackCue(int playbackId, int cueId)
        {
            var handle = this.Playbacks.CueController.GetHandle(playbackId, cueId);
            if (handle != null && handle.Info != null && handle.Info.Cue!=null)
            {
                this.IncludePlaybackCue(playbackId, cueId, handle.Info.Cue.FixturesInThisCue.Select(location => location.Id).ToList(), AcwRecordMask.All, true);
            }
        }

        /// <summary>
        /// The restore point is taken before the programmer changes, so the history holds the state
        /// from before the include. The call passes the current programmer ids and this session's
        /// client id.
        /// </summary>
        private void IncludePlaybackCue(int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask, bool cueTimes)
        {
            this.history.CreateRestorePoint(AcwRestoreType.HistoryAddCueFiltered);
            this.Programmer.IncludeCueFiltered(
                playbackId,
                cueId,
                fixtureIds,
                mask,
                cueTimes,
                this.Programmers.CurrentProgrammerIds,
                this.Session.ClientId);

            // After the include, the attribute bank is refreshed and the main Selection is
            // replaced by the included fixtures, with StartNewSelection raised both before and
            // after so the next pick also begins anew.
            this.fixtureEditor.UpdateAttributeBank();
            this.shapeEditor.SelectLastShape();
            this.Selection.StartNewSelection = true;
            this.Selection.SelectFixturesWithTitanIds(fixtureIds, new SelectionPattern());
            this.Selection.StartNewSelection = true;
        }


        /// <summary>
        /// Returns the menu properties to their defaults through RefreshProperties.
        /// </summary>
        public override void Reset()
        {
            this.RefreshProperties();
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Called once from the constructor, before any event is fired.
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);

            this.Provider.RegisterEvent("Include.RequestStepNumber");
            this.Provider.RegisterEvent("Include.EditAdvancedOptions");
            this.Provider.RegisterEvent("Include.Complete");
        }

        /// <summary>
        /// Defaults: simple mode, step range 0 to 0, step 1, step invalid. SelectedPlayback and the
        /// include mask keep their values.
        /// </summary>
        protected override void RefreshProperties()
        {
            this.AdvancedMode = false;
            this.MinAvailableStepNumber = 0;
            this.MaxAvailableStepNumber = 0;
            this.StepNumber = 1;
            this.StepNumberIsValid = false;
        }
        #endregion Methods
    }
}
