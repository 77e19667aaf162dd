/*
 * Drives a menu workflow that switches chosen fixtures on or off inside a stored playback step,
 * playback cue or palette. The Select actions store the target in menu properties and fire
 * provider events that move the menu on. Chases and cue lists first ask for a step number, which
 * is checked against the playback's cue number map. Entering the menu loads the target cue's
 * fixtures and attribute groups, limits a dedicated fixture selection to those fixtures,
 * preselects them and seeds a binary mask. The switch actions pass the selected fixture ids and
 * that mask to the cue library, and LeaveMenu lifts the limit.
 */
namespace Weltezo.Titan.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.ViewHandles;

    /// <summary>
    /// State carries across menu calls. SelectedPlayback, SelectedPalette and StepNumber are set by
    /// the Select actions and read later by EnterMenu, the switch actions and
    /// GetCueIdForSelectedStep, so a target has to be chosen before those run.
    /// </summary>
    [MenuProvider("OnOff")]
    public class OnOffEditor : ProgrammerEditorItem {

        // ============================================================================
        // Statics
        // ============================================================================
        public const string OnOffMaskId = "OnOffPlayback";

        // ============================================================================
        // Fields
        // ============================================================================
        private readonly HandleController handleController;
        /// <summary>
        /// Binary-mode mask registered under OnOffMaskId. Its attribute bits are seeded on menu
        /// entry only while it is zero, and all four switch calls pass it unchanged.
        /// </summary>
        private IpcgbesMask onOffMask;
        private FixtureEditor fixtureEditor;
        private ShapeEditor shapeEditor;
        private PlaybackController playbackController;

        // ============================================================================
        // CONSTRUCTORS
        // ============================================================================
        public OnOffEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection, HandleController handleController, MaskController maskEditor, FixtureEditor fixtureEditor,
            FixtureSelectionController selectionController, ShapeEditor shapeEditor, PlaybackController playbackController)
            : base(fixtures, selection) {
            this.handleController = handleController;
            this.fixtureEditor = fixtureEditor;
            this.shapeEditor = shapeEditor;
            this.playbackController = playbackController;
            // Registers this object and its four events with the provider, so the actions below
            // can fire them.
            RegisterInterfaces();
            this.onOffMask = maskEditor.RegisterMask(OnOffMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            // A separate selection that shares the selection controller's history, so changes made
            // while picking on/off fixtures follow the same undo trail as other selections.
            OffFixtureSelection = new FixtureSelectionEditor("Programmer.OnOff.Selection", handleController, fixtures, selectionController.History);
            selectionController.RegisterSelection("OnOffSelection", OffFixtureSelection);
            // Reset calls RefreshProperties, which replaces the field initializer defaults: the
            // step range becomes 0 to 0 and StepNumberIsValid becomes true.
            Reset();
        }

        // ============================================================================
        // METHODS
        // ============================================================================
        public override void RegisterInterfaces() {
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterEvent("OnOff.RequestStepNumber");
            this.Provider.RegisterEvent("OnOff.EditAdvancedOptions");
            this.Provider.RegisterEvent("OnOff.EditPaletteAdvancedOptions");
            this.Provider.RegisterEvent("OnOff.Complete");
        }

        public override void Reset() {
            RefreshProperties();
        }

        private ProgrammerController Programmers {
            get { return Fixtures.Programmers; }
        }

        protected PlaybackController Playbacks {
            get { return this.playbackController; }
        }

        protected FixtureSelectionEditor OffFixtureSelection { get; set; }

        // ============================================================================
        // MenuProperties
        // ============================================================================
        [MenuProperty("MinAvailableStepNumber", false)]
        private readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(1);

        [MenuProperty("MaxAvailableStepNumber", false)]
        private readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(1);

        [MenuProperty("StepNumber", false)]
        private readonly MenuProperty<float> stepNumber = new MenuProperty<float>(1);

        [MenuProperty("StepNumberIsValid", false)]
        private readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);

        [MenuProperty("SelectedPlayback", false)]
        private readonly MenuProperty<ITitanPlaybackItemHandle> selectedPlayback = new MenuProperty<ITitanPlaybackItemHandle>(null);

        [MenuProperty("SelectedPalette", false)]
        private readonly MenuProperty<PaletteHandle> selectedPalette = new MenuProperty<PaletteHandle>(null);

        /// <summary>
        /// Sets StepNumberIsValid to true directly without checking any playback, so the flag only
        /// reflects a real check once StepNumberChanged runs.
        /// </summary>
        protected override void RefreshProperties() {
            MinAvailableStepNumber = 0;
            MaxAvailableStepNumber = 0;
            StepNumber = 1;
            StepNumberIsValid = true;
        }

        public float MinAvailableStepNumber {
            get { return minAvailableStepNumber.Value; }
            set { minAvailableStepNumber.Value = value; }
        }

        public float MaxAvailableStepNumber {
            get { return maxAvailableStepNumber.Value; }
            set { maxAvailableStepNumber.Value = value; }
        }

        public float StepNumber {
            get { return stepNumber.Value; }
            set { stepNumber.Value = value; }
        }

        public bool StepNumberIsValid {
            get { return stepNumberIsValid.Value; }
            set { stepNumberIsValid.Value = value; }
        }

        public ITitanPlaybackItemHandle SelectedPlayback {
            get { return selectedPlayback.Value; }
            set { selectedPlayback.Value = value; }
        }

        public PaletteHandle SelectedPalette {
            get { return selectedPalette.Value; }
            set { selectedPalette.Value = value; }
        }

        /// <summary>
        /// Tied by its attribute to the StepNumber menu property. It rechecks the step against
        /// whatever SelectedPlayback holds at that moment, so SelectPlayback assigns the playback
        /// before it sets StepNumber.
        /// </summary>
        [MenuPropertyChanged("StepNumber", null)]
        private void StepNumberChanged(object sender, EventArgs eventArgs) {
            StepNumberIsValid = IsStepNumberValid(StepNumber, SelectedPlayback);
        }

        /// <summary>
        /// A step is valid only for a SteppedPlaybackHandle whose CueNumberMap has that exact float
        /// key. For example, with cues 1, 2.5 and 4, a step of 2.5 passes and 3 fails. A missing
        /// Info or map, or any other handle type, returns false.
        /// </summary>
        private bool IsStepNumberValid(float stepNumber, ITitanPlaybackItemHandle handle) {
            if (handle is SteppedPlaybackHandle) {
                var info = ((SteppedPlaybackHandle) handle).Info;
                if (info != null && info.CueNumberMap != null && info.CueNumberMap.ContainsKey(stepNumber)) {
                    return true;
                }
            }
            return false;
        }

        // ============================================================================
        // MenuActions
        // ============================================================================
        [MenuAction("SelectStep", typeof (VoidHandler))]
        public void SelectStep() {
            // Runs after the user enters a step, or directly for a single-cue chase or list. The
            // error text names the playback and the rejected number.
            if (!IsStepNumberValid(StepNumber, SelectedPlayback)) {
                throw new ObvolinMenuErrorReportException(SelectedPlayback.Description + " doesn't have a step " + StepNumber);
            }
            this.Provider.FireEvent("OnOff.EditAdvancedOptions");
        }

        [MenuAction("SelectPlayback", typeof (GroupItemSelectHandler))]
        public void SelectPlayback(string group, int index) {
            // Resolves the group and index to a handle, then reuses the overload's type checks and
            // error messages.
            var handle = handleController.GetHandle(group, index);
            SelectPlayback(handle);
        }

        [MenuAction("SelectPlaybackHandle", typeof (ItemHandleHandler))]
        public void SelectPlayback(Handle handle) {
            // The nested checks decide what happens next. A memory or an unfolded step goes
            // straight to the advanced options. A chase or cue list first needs a step. A
            // non-playback handle or a null handle raises an error that the menu reports.
            if (handle is PlaybackHandle) {
                SelectedPlayback = (ITitanPlaybackItemHandle) handle;
                if (handle is MemoryHandle) {
                    this.Provider.FireEvent("OnOff.EditAdvancedOptions");
                } else if (handle is ChaseHandle || handle is CueListHandle) {
                    // Chases and cue lists are read through SteppedPlaybackHandle.Info. A missing
                    // Info or Cues list is raised as an expert panel error instead of a menu
                    // message.
                    var info = ((SteppedPlaybackHandle) handle).Info;
                    if (info != null && info.Cues != null) {
                        var cues = info.Cues;
                        if (cues.Count == 0) {
                            throw new ObvolinMenuErrorReportException("There are no cues in that playback");
                        }
                        // With one cue, the user is not asked for a step. The minimum, maximum and
                        // step are all set to that cue's number, and SelectStep validates it and
                        // opens the advanced options.
                        if (cues.Count == 1) {
                            var chaseCueNumber = cues[0].CueNumber;
                            MinAvailableStepNumber = chaseCueNumber;
                            MaxAvailableStepNumber = chaseCueNumber;
                            StepNumber = chaseCueNumber;
                            SelectStep();
                        } else {
                            // The bounds come from the first and last entries of Cues. For
                            // example, cue numbers 1, 2.5 and 4 give a range of 1 to 4 with 1
                            // preselected. A value inside that range must still match a map key to
                            // pass IsStepNumberValid.
                            MinAvailableStepNumber = cues[0].CueNumber;
                            MaxAvailableStepNumber = cues[cues.Count - 1].CueNumber;
                            StepNumber = MinAvailableStepNumber;
                            this.Provider.FireEvent("OnOff.RequestStepNumber");
                        }
                    } else {
                        throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
                    }
                } else if (handle is UnfoldedPlaybackStepHandle) {
                    this.Provider.FireEvent("OnOff.EditAdvancedOptions");
                }
            } else if (handle != null) {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback handle");
            } else {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("SelectPlaybackCue", typeof (ItemHandleHandler))]
        public void SelectPlaybackCue(Handle handle) {
            if (handle is PlaybackCueHandle) {
                // A playback cue already names a single cue through its CueId, so no step number
                // is needed.
                SelectedPlayback = (ITitanPlaybackItemHandle) handle;
                this.Provider.FireEvent("OnOff.EditAdvancedOptions");
            } else if (handle != null) {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback cue handle");
            } else {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("SelectPalette", typeof (ItemHandleHandler))]
        public void SelectPalette(Handle handle) {
            if (handle is PaletteHandle) {
                SelectedPalette = (PaletteHandle) handle;
                // Fires the palette branch of the menu, which leads to EnterPaletteMenu and
                // OnOffPaletteAdvanced instead of the playback actions.
                this.Provider.FireEvent("OnOff.EditPaletteAdvancedOptions");
            } else if (handle != null) {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a palette handle");
            } else {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("EnterMenu", typeof (BooleanHandler))]
        public void EnterMenu(bool on) {
            List<int> fixturesInCue;
            AcwRecordMask cueMask;
            GetFixturesAndMaskForSelectedPlayback(out fixturesInCue, out cueMask);
            // The mask is seeded only while it is zero, so a non-zero mask from earlier use is
            // kept. For switching on, it takes every attribute group the cue does not have. For
            // switching off, it takes the cue's own groups. For example, a cue mask of 0b0101
            // gives 0b0101 when off and ~0b0101 when on.
            if (onOffMask.AcwAttributeMask == 0) {
                onOffMask.AcwAttributeMask = on ? ~cueMask : cueMask;
                // This bit is cleared from the seeded mask in both modes.
                onOffMask.AcwAttributeMask &= ~(AcwRecordMask) 256;
            }
            // Converts Titan ids to fixture handles, then limits the selection and the enabled
            // handles to them. It then selects all of them, so by default the switch acts on every
            // fixture in the cue.
            var handles = new List<Handle>(fixturesInCue.Count);
            foreach (var titanId in fixturesInCue) {
                handles.Add(Fixtures.GetFixtureHandle(titanId));
            }
            OffFixtureSelection.SetRestrictedSelection(handles);
            handleController.SetEnabledHandles(handles);
            OffFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
        }

        /// <summary>
        /// The type checks run in order: memory, stepped playback, unfolded step, then playback
        /// cue. A null SelectedPlayback fails every check and reaches the final throw. cueMask
        /// starts at 0 so that it is assigned on every path.
        /// </summary>
        private void GetFixturesAndMaskForSelectedPlayback(out List<int> fixturesInCue, out AcwRecordMask cueMask) {
            cueMask = 0;
            if (SelectedPlayback is MemoryHandle) {
                var cue = CueLibrary.GetPlaybackMemory(SelectedPlayback.PlaybackId);
                fixturesInCue = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = cue.AttributeGroups;
            } else if (SelectedPlayback is SteppedPlaybackHandle) {
                var info = ((SteppedPlaybackHandle) SelectedPlayback).Info;
                if (info != null) {
                    var cueMap = info.CueNumberMap;
                    // Looks up the cue with the StepNumber chosen earlier in SelectPlayback or
                    // SelectStep. A null entry in the map raises an expert panel error.
                    var cue = cueMap[StepNumber];
                    if (cue == null) {
                        throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                    }
                    fixturesInCue = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                    cueMask = cue.AttributeGroups;
                } else {
                    throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                }
            } else if (SelectedPlayback is UnfoldedPlaybackStepHandle) {
                var cue = CueLibrary.GetPlaybackMemory(SelectedPlayback.PlaybackId);
                fixturesInCue = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = cue.AttributeGroups;
            } else if (SelectedPlayback is PlaybackCueHandle) {
                var cue = CueLibrary.GetPlaybackCue(SelectedPlayback.PlaybackId, ((PlaybackCueHandle)SelectedPlayback).CueId);
                fixturesInCue = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = cue.AttributeGroups;
            } else {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        [MenuAction("LeaveMenu", typeof (VoidHandler))]
        public void LeaveMenu() {
            OffFixtureSelection.ClearRestrictedSelection();
            handleController.ClearEnabledHandles();
        }


        [MenuAction("EnterPaletteMenu", typeof (BooleanHandler))]
        public void EnterPaletteMenu(bool on) {
            List<int> fixturesInCue;
            AcwRecordMask cueMask;
            GetFixturesAndMaskForSelectedPalette(out fixturesInCue, out cueMask);
            if (onOffMask.AcwAttributeMask == 0) {
                onOffMask.AcwAttributeMask = on ? ~cueMask : cueMask;
                onOffMask.AcwAttributeMask &= ~(AcwRecordMask) 256;
            }
            var handles = new List<Handle>(fixturesInCue.Count);
            foreach (var titanId in fixturesInCue) {
                handles.Add(Fixtures.GetFixtureHandle(titanId));
            }
            OffFixtureSelection.SetRestrictedSelection(handles);
            handleController.SetEnabledHandles(handles);
            OffFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
        }

        private void GetFixturesAndMaskForSelectedPalette(out List<int> fixturesInCue, out AcwRecordMask cueMask) {
            cueMask = 0;
            var palette = CueLibrary.GetPlayback(SelectedPalette.PaletteId);
            // A palette is read as a playback, and only its first cue provides the fixture list.
            var cue = CueLibrary.GetPlaybackCue(SelectedPalette.PaletteId, palette.Cues[0]);
            fixturesInCue = cue.FixturesInThisCue.Select(loc => loc.Id).ToList();
            var handle = playbackController.Palettes.GetPaletteHandle(SelectedPalette.PaletteId);
            var paletteInfo = handle != null && handle.Info != null ? handle.Info.PaletteInfo : null;
            // The attribute groups come from the palette handle's PaletteInfo rather than from the
            // cue. If the handle, its Info or its PaletteInfo is missing, the mask is 0, which
            // seeds the whole complement when switching on.
            cueMask = paletteInfo != null ? paletteInfo.AttributeGroups : 0;
        }

        [MenuAction("OnOffPlaybackAdvanced", "Switch Playback")]
        public void OnOffPlaybackAdvanced(bool on) {
            var cueId = GetCueIdForSelectedStep();
            var token = handleController.Session.CreateToken(null);
            if (on) {
                CueLibrary.SwitchOnPlaybackCueFixtures(token, SelectedPlayback.PlaybackId, cueId, OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            } else {
                CueLibrary.SwitchOffPlaybackCueFixtures(token, SelectedPlayback.PlaybackId, cueId, OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }
            this.Provider.FireEvent("OnOff.Complete");
        }

        [MenuAction("OnOffPaletteAdvanced", "Switch Palettle")]
        public void OnOffPaletteAdvanced(bool on) {
            var palette = CueLibrary.GetPlayback(SelectedPalette.PaletteId);
            var token = handleController.Session.CreateToken(null);
            if (on) {
                CueLibrary.SwitchOnPlaybackCueFixtures(token, SelectedPalette.PaletteId, palette.Cues[0], OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            } else {
                CueLibrary.SwitchOffPlaybackCueFixtures(token, SelectedPalette.PaletteId, palette.Cues[0], OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }
            this.Provider.FireEvent("OnOff.Complete");
        }

        /// <summary>
        /// Maps the selected playback to a cue id. A playback cue uses its own CueId. A memory or
        /// an unfolded step uses the first cue of its playback. A stepped playback looks up
        /// StepNumber in its cue map and takes that cue's Id. Any other type throws.
        /// </summary>
        private int GetCueIdForSelectedStep() {
            if (SelectedPlayback is PlaybackCueHandle) {
                return ((PlaybackCueHandle) SelectedPlayback).CueId;
            }
            if (SelectedPlayback is MemoryHandle || SelectedPlayback is UnfoldedPlaybackStepHandle) {
                var playback = CueLibrary.GetPlayback(SelectedPlayback.PlaybackId);
                return playback.Cues[0];
            }
            if (SelectedPlayback is SteppedPlaybackHandle) {
                var info = ((SteppedPlaybackHandle) SelectedPlayback).Info;
                if (info != null) {
                    var cueMap = info.CueNumberMap;
                    return cueMap[StepNumber].Id;
                } else {
                    throw new ObvolinExpertPanelException("Error geting playback info to derive include cue id");
                }
            } else if (SelectedPlayback is PlaybackCueHandle) {
                return ((PlaybackCueHandle)SelectedPlayback).CueId;
            }
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Every cue lookup and switch call in this class goes through this virtual property, which
        /// by default returns the playback controller's Titan cue library.
        /// </summary>
        protected virtual ICueLibrary CueLibrary {
            get { return this.Playbacks.TitanCueLibrary; }
        }

        /// <summary>
        /// Virtual access to the Titan programmers held by the fixture controller's
        /// ProgrammerController.
        /// </summary>
        protected virtual IProgrammer TitanProgrammer {
            get { return this.Programmers.TitanProgrammers; }
        }
    }
}
