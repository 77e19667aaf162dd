namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    
    /// <summary>
    /// Editor to manage the 'OnOff' editing features.
    /// (This is at the moment a sort of temporary location for them until we work out exactly how they should be integrated into the UI
    /// and who handles what).
    /// This manages a limited programmer/selection editor, and also various options that are available when a playback step is
    /// selected (as the target) and when the limited programmer in this class has something selected.
    /// </summary>
    


    [MenuProvider("OnOff")]
    public class OnOffEditor : ProgrammerEditorItem
    {
        
        /// <summary>
        ///     <see cref="OnOffEditor"/>
        /// </summary>
        public const string OnOffMaskId = "OnOffPlayback";

        #region Private Members
        private readonly Weltezo.Titan.Controllers.Handles.HandleController handleController;
        private readonly IpcgbesMask onOffMask;
        
        /// <summary>The fixture editor.</summary>
        private FixtureEditor fixtureEditor;

        private ShapeEditor shapeEditor;

        private PlaybackController playbackController;
        #endregion

        #region Editors
        /// <summary>
        /// Gets the programmers.
        /// </summary>
        /// <value>The programmers.</value>
        private ProgrammerController Programmers
        {
            get { return Fixtures.Programmers; }
        }

        /// <summary>
        /// The Playbacks.
        /// </summary>
        protected PlaybackController Playbacks
        {
            get { return playbackController; }
        }


        /// <summary>
        /// Gets or sets the off fixture selection.
        /// </summary>
        /// <value>The off fixture selection.</value>
        protected FixtureSelectionEditor OffFixtureSelection { get; set; }
        #endregion

        #region Public Properties

        [MenuProperty("MinAvailableStepNumber")]
        private readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(1);

        [MenuProperty("MaxAvailableStepNumber")]
        private readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(1);

        [MenuProperty("StepNumber")]
        private readonly MenuProperty<float> stepNumber = new MenuProperty<float>(1);

        [MenuProperty("StepNumberIsValid")]
        private readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);

        [MenuProperty("SelectedPlayback")]
        private readonly MenuProperty<ITitanPlaybackItemHandle> selectedPlayback = new MenuProperty<ITitanPlaybackItemHandle>(null);

        [MenuProperty("SelectedPalette")]
        private readonly MenuProperty<PaletteHandle> selectedPalette = new MenuProperty<PaletteHandle>(null);

        public float MinAvailableStepNumber
        {
            get { return minAvailableStepNumber.Value; }
            set { minAvailableStepNumber.Value = value; }
        }

        public float MaxAvailableStepNumber
        {
            get { return maxAvailableStepNumber.Value; }
            set { maxAvailableStepNumber.Value = value; }
        }

        public float StepNumber
        {
            get { return stepNumber.Value; }
            set { stepNumber.Value = value; }
        }

        public bool StepNumberIsValid
        {
            get { return stepNumberIsValid.Value; }
            set { stepNumberIsValid.Value = value; }
        }

        public ITitanPlaybackItemHandle SelectedPlayback
        {
            get { return selectedPlayback.Value; }
            set { selectedPlayback.Value = value; }
        }

        public PaletteHandle SelectedPalette
        {
            get { return selectedPalette.Value; }
            set { selectedPalette.Value = value; }
        }
        #endregion
        
        /// <summary>
        /// <see cref="OnOffEditor"/>
        /// </summary>
        /// <param name="fixtures">
        /// the fixture controller.
        /// </param>
        /// <param name="selection">
        /// the selection
        /// </param>
        /// <param name="handleController">
        /// The handle Controller.
        /// </param>
        /// <param name="fixtureEditor">
        /// The fixture Editor.
        /// </param>

        public OnOffEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection, HandleController handleController, MaskController maskEditor, FixtureEditor fixtureEditor, FixtureSelectionController selectionController, ShapeEditor shapeEditor, PlaybackController playbackController)
            : base(fixtures, selection)
        {
            this.handleController = handleController;
            this.fixtureEditor = fixtureEditor;
            this.shapeEditor = shapeEditor;
            this.playbackController = playbackController;

            RegisterInterfaces();

            // Binary mode for this mask; the mask's attribute bits are set on the first entry to
            // an on/off menu and then kept until something else resets them.
            onOffMask = maskEditor.RegisterMask(OnOffMaskId, IpcgbesMask.MaskSelectionModes.Binary);

            // A selection editor separate from the main programmer selection, so choosing fixtures
            // to switch leaves the programmer's own selection alone.
            OffFixtureSelection = new FixtureSelectionEditor("Programmer.OnOff.Selection", handleController, fixtures, selectionController.History);            
            selectionController.RegisterSelection("OnOffSelection", OffFixtureSelection);

            // Runs last so the step properties start from their defaults once the mask and
            // selection are registered.
            Reset();
        }

        #region Registration
        /// <summary>
        /// Registers the interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);

            Provider.RegisterEvent("OnOff.RequestStepNumber");      // Asks the user for the step number for an on/off edit.
            Provider.RegisterEvent("OnOff.EditAdvancedOptions");    // Asks the user what they want to do with the on/off fixtures in a cue.
            Provider.RegisterEvent("OnOff.EditPaletteAdvancedOptions");    // Asks the user what they want to do with the on/off fixtures in a palette.
            Provider.RegisterEvent("OnOff.Complete");               // The on/off has successfully executed.
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// <see cref="ProgrammerEditorItem.Reset"/>
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

        /// <summary>
        /// Refresh Properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // No playback is selected yet, so the step range starts at zero to zero.
            MinAvailableStepNumber = 0;
            MaxAvailableStepNumber = 0;
            StepNumber = 1;
            // Set after StepNumber so that this value stands even if the StepNumber change handler
            // has just reported no matching step.
            StepNumberIsValid = true;
        }
        #endregion

        #region Static Properties

        /// <summary>
        /// Validity is recomputed against whatever SelectedPlayback holds when the step number
        /// changes, so the playback must be selected before the step number is edited.
        /// </summary>
        [MenuPropertyChanged("StepNumber")]
        private void StepNumberChanged(object sender, EventArgs eventArgs)
        {
            StepNumberIsValid = IsStepNumberValid(StepNumber, SelectedPlayback);
        }

        /// <summary>
        /// True only for a stepped playback whose cue map has this exact float key, e.g. 2.5 passes
        /// only if a step 2.5 exists. A null handle, a memory, a cue handle, or missing Info or map
        /// all give false.
        /// </summary>
        private bool IsStepNumberValid(float stepNumber, ITitanPlaybackItemHandle handle)
        {
            var steppedPlayback = handle as SteppedPlaybackHandle;

            if (steppedPlayback != null)
            {
                var steppedPlaybackInfo = steppedPlayback.Info;

                if (steppedPlaybackInfo != null)
                {
                    var stepDictionary = steppedPlaybackInfo.CueNumberMap;
                    if (stepDictionary != null && stepDictionary.ContainsKey(stepNumber))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        [MenuAction("SelectStep", typeof(VoidHandler))]
        public void SelectStep()
        {
            // Only a stepped playback holding a step with this number can pass, so memories and
            // cue handles never reach the options event through here.
            if (!IsStepNumberValid(StepNumber, SelectedPlayback))
            {
                throw new ObvolinMenuErrorReportException(SelectedPlayback.Description + " doesn't have a step " + StepNumber);
            }

            Provider.FireEvent("OnOff.EditAdvancedOptions");
        }

        [MenuAction("SelectPlayback", typeof(GroupItemSelectHandler))]
        public void SelectPlayback(string group, int index)
        {
            var handle = handleController.GetHandle(group, index);
            SelectPlayback(handle);
        }

        [MenuAction("SelectPlaybackHandle", typeof(ItemHandleHandler))]
        public void SelectPlayback(Handle handle)
        {
            // SelectedPlayback is assigned before the cue checks because SelectStep validates
            // against it. The selection stays even if a later check throws.
            if (handle is PlaybackHandle)
            {
                SelectedPlayback = handle as ITitanPlaybackItemHandle;

                if (handle is MemoryHandle)
                {
                    Provider.FireEvent("OnOff.EditAdvancedOptions");
                }
                else if (handle is ChaseHandle || handle is CueListHandle)
                {
                    SteppedPlaybackStateInfo playbackInfo = (handle as SteppedPlaybackHandle).Info;
                    if (playbackInfo != null && playbackInfo.Cues != null)
                    {
                        List<PlaybackCueInformation> cues = playbackInfo.Cues;
                        int cueCount = cues.Count;
                        // Chases and cue lists must have at least one cue to switch. The count
                        // decides whether the operator is asked for a step.
                        if (cueCount == 0)
                        {
                            // We don't have any cues, so we can't switch steps on/off.
                            throw new ObvolinMenuErrorReportException("There are no cues in that playback");
                        }
                        else if (cues.Count == 1)
                        {
                            // There's only one cue, so it's obviously that.
                            float cueNumber = cues[0].CueNumber;

                            // Minimum, maximum and current step all collapse to the only cue
                            // number. StepNumber must be set before SelectStep, which validates
                            // it.
                            MinAvailableStepNumber = cueNumber;
                            MaxAvailableStepNumber = cueNumber;
                            StepNumber = cueNumber;

                            // Just treat this like an Integrate - go directly to the switch part.
                            SelectStep();
                        }
                        else
                        {
                            // More than one cue, so ask the user which one they want
                            MinAvailableStepNumber = cues[0].CueNumber;
                            // The range runs from the first to the last cue in list order, e.g.
                            // cues 1, 2.5 and 4 give 1 to 4, starting on 1.
                            MaxAvailableStepNumber = cues[cueCount - 1].CueNumber;
                            StepNumber = MinAvailableStepNumber;

                            Provider.FireEvent("OnOff.RequestStepNumber");
                        }
                    }
                    else
                    {
                        // Reached when the stepped playback has no Info or no cue list.
                        throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
                    }
                }
                else if (handle is UnfoldedPlaybackStepHandle)
                {
                    // An unfolded step is already a single step, so no step number is asked for.
                    // Any other playback handle type is stored but fires no event.
                    Provider.FireEvent("OnOff.EditAdvancedOptions");
                }
            }
            else if (handle != null)
            {
                // Non-playback handles are rejected before SelectedPlayback changes, so the
                // earlier selection stays.
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }


        [MenuAction("SelectPlaybackCue", typeof(ItemHandleHandler))]
        public void SelectPlaybackCue(Handle handle)
        {
            if (handle is PlaybackCueHandle)
            {
                // A cue handle names its cue directly, so it goes straight to the options with no
                // step number.
                SelectedPlayback = handle as ITitanPlaybackItemHandle;
                Provider.FireEvent("OnOff.EditAdvancedOptions");
            }
            else if (handle != null)
            {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback cue handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }

        [MenuAction("SelectPalette", typeof(ItemHandleHandler))]
        public void SelectPalette(Handle handle)
        {

            // Palettes are stored in SelectedPalette, not SelectedPlayback, and lead to their own
            // options event.
            if (handle is PaletteHandle){

                SelectedPalette = handle as PaletteHandle;

                Provider.FireEvent("OnOff.EditPaletteAdvancedOptions");
            }
            else if (handle != null)
            {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a palette handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
            }
        }


        /// <summary>
        /// Enter the menu.
        /// </summary>
        /// <param name="on">
        /// if set to <c>true</c> [this instance].
        /// </param>
        [MenuAction("EnterMenu", typeof(BooleanHandler))]
        public void EnterMenu(bool on)
        {
            // Find out what fixtures we need for this cue.
            List<int> fixturesInCue;
            AcwRecordMask cueMask;

            GetFixturesAndMaskForSelectedPlayback(out fixturesInCue, out cueMask);

            // The attribute mask is only derived when it is still None, so a mask chosen on an
            // earlier entry is kept. Switching on covers the attribute groups the cue does not
            // record, and switching off covers those it does. Colour is then always taken out.
            if (onOffMask.AcwAttributeMask == AcwRecordMask.None)
            {
                onOffMask.AcwAttributeMask = on ? ~cueMask : cueMask;

                // We don't *ever* want to use palettes for changing colour on/off at this point in time.
                onOffMask.AcwAttributeMask = onOffMask.AcwAttributeMask & ~AcwRecordMask.Colour;
            }

            // Switch the handle controller to only those fixtures.
            List<Handle> fixtureHandles = new List<Handle>(fixturesInCue.Count);
            // Handles follow the order of the cue's fixture list.
            foreach (int fixtureId in fixturesInCue)
            {
                fixtureHandles.Add(Fixtures.GetFixtureHandle(fixtureId));                
            }

            // Only the cue's fixtures can be picked or used on the handles. All of them start
            // selected, so the operator narrows the choice down from there.
            OffFixtureSelection.SetRestrictedSelection(fixtureHandles);
            handleController.SetEnabledHandles(fixtureHandles);
            OffFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
        }

        /// <summary>
        /// Fills the output paramaters with the fixtureIds and mask fro the currently selected playback step.
        /// </summary>
        /// <param name="fixturesInCue"></param>
        /// <param name="cueMask"></param>
        private void GetFixturesAndMaskForSelectedPlayback(out List<int> fixturesInCue, out AcwRecordMask cueMask)
        {
            // Find out what fixtures we need for this cue.
            cueMask = AcwRecordMask.None;

            // The fixture list and mask come from a different source for each handle type. Any
            // type not listed here throws.
            if (SelectedPlayback is MemoryHandle)
            {
                PlaybackCueInformation cueInfo = CueLibrary.GetPlaybackMemory(SelectedPlayback.PlaybackId);
                fixturesInCue = cueInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = cueInfo.AttributeGroups;
            }
            else if (SelectedPlayback is SteppedPlaybackHandle)
            {
                // Get the steps
                SteppedPlaybackStateInfo playbackInfo = (SelectedPlayback as SteppedPlaybackHandle).Info;
                if (playbackInfo != null)
                {
                    // StepNumber is looked up as an exact key, so it is expected to have passed
                    // IsStepNumberValid through SelectStep first.
                    PlaybackCueInformation selectedCue = playbackInfo.CueNumberMap[StepNumber];
                    if (selectedCue == null)
                    {
                        throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                    }

                    fixturesInCue = selectedCue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                    cueMask = selectedCue.AttributeGroups;
                }
                else
                {
                    throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                }
            }
            else if (SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                PlaybackCueInformation playbackCue = CueLibrary.GetPlaybackMemory(SelectedPlayback.PlaybackId);

                fixturesInCue = playbackCue.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = playbackCue.AttributeGroups;
            }
            else if (SelectedPlayback is PlaybackCueHandle)
            {
                PlaybackCueHandle handle = (SelectedPlayback as PlaybackCueHandle);
                // A cue handle is read by its playback id together with its own cue id, not by
                // step number.
                PlaybackCueInformation playbackInfo = CueLibrary.GetPlaybackCue(SelectedPlayback.PlaybackId, handle.CueId);

                fixturesInCue = playbackInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();
                cueMask = playbackInfo.AttributeGroups;
            }
            else
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Leaves the menu.
        /// </summary>
        [MenuAction("LeaveMenu", typeof(VoidHandler))]
        public void LeaveMenu()
        {
            // Undoes the fixture restrictions set on entry. The on/off mask is not cleared here,
            // so its bits carry over to the next entry.
            OffFixtureSelection.ClearRestrictedSelection();
            handleController.ClearEnabledHandles();        
        }

        /// <summary>
        /// Enter the palette menu.
        /// </summary>
        /// <param name="on">
        /// if set to <c>true</c> [this instance].
        /// </param>
        [MenuAction("EnterPaletteMenu", typeof(BooleanHandler))]
        public void EnterPaletteMenu(bool on)
        {
            // Find out what fixtures we need for this cue.
            List<int> fixturesInCue;
            AcwRecordMask cueMask;

            GetFixturesAndMaskForSelectedPalette(out fixturesInCue, out cueMask);

            // Same rule as for playbacks: derive only when the mask is None, and always leave
            // colour out.
            if (onOffMask.AcwAttributeMask == AcwRecordMask.None)
            {
                onOffMask.AcwAttributeMask = on ? ~cueMask : cueMask;

                // We don't *ever* want to use palettes for changing colour on/off at this point in time.
                onOffMask.AcwAttributeMask = onOffMask.AcwAttributeMask & ~AcwRecordMask.Colour;
            }

            // Switch the handle controller to only those fixtures.
            List<Handle> fixtureHandles = new List<Handle>(fixturesInCue.Count);
            foreach (int fixtureId in fixturesInCue)
            {
                fixtureHandles.Add(Fixtures.GetFixtureHandle(fixtureId));
            }

            OffFixtureSelection.SetRestrictedSelection(fixtureHandles);
            handleController.SetEnabledHandles(fixtureHandles);
            OffFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
        }



        /// <summary>
        /// Fills the output paramaters with the fixtureIds and mask for the currently selected palette.
        /// </summary>
        /// <param name="fixturesInCue"></param>
        /// <param name="cueMask"></param>
        private void GetFixturesAndMaskForSelectedPalette(out List<int> fixturesInCue, out AcwRecordMask cueMask)
        {
                        // Find out what fixtures we need for this cue.
            cueMask = AcwRecordMask.None;


                // A palette is read as a playback, and its fixtures come from its first cue.
                PlaybackInformation palette = CueLibrary.GetPlayback(SelectedPalette.PaletteId);
                PlaybackCueInformation playbackCue = CueLibrary.GetPlaybackCue(SelectedPalette.PaletteId, palette.Cues[0]);

                fixturesInCue = playbackCue.FixturesInThisCue.Select(loc => loc.Id).ToList();

                PaletteHandle paletteHandle = playbackController.Palettes.GetPaletteHandle(SelectedPalette.PaletteId);
                // Falls back to None when the palette handle or its info is missing. Switching on
                // then takes every attribute group except colour.
                PaletteInformation paletteInformation = paletteHandle != null && paletteHandle.Info != null ? paletteHandle.Info.PaletteInfo : null;
                cueMask = paletteInformation != null ? (AcwRecordMask)paletteInformation.AttributeGroups : AcwRecordMask.None;
                
        }

        /// <summary>
        /// <see cref="EnterMenu"/>
        /// </summary>
        /// <param name="on"></param>
        [MenuAction("OnOffPlaybackAdvanced", "Switch Playback")]
        public void OnOffPlaybackAdvanced(bool on)
        {
            // Now build the parameters necessary to key a cue on or off.
            int cueId = GetCueIdForSelectedStep();
            // Build a transaction token of a new type.
            AcwTransactionToken paramToken = handleController.Session.CreateToken(null);

            // The fixture ids and mask are read at the moment of switching, so any change the
            // operator made after entering the menu applies.
            if (on)
            {
                CueLibrary.SwitchOnPlaybackCueFixtures(paramToken, SelectedPlayback.PlaybackId, cueId, OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }
            else
            {
                CueLibrary.SwitchOffPlaybackCueFixtures(paramToken, SelectedPlayback.PlaybackId, cueId, OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }

            Provider.FireEvent("OnOff.Complete");
        }

        [MenuAction("OnOffPaletteAdvanced", "Switch Palettle")]
        public void OnOffPaletteAdvanced(bool on)
        {
            // Now build the parameters necessary to key a cue on or off.

            PlaybackInformation palette = CueLibrary.GetPlayback(SelectedPalette.PaletteId);
            // Build a transaction token of a new type.
            AcwTransactionToken paramToken = handleController.Session.CreateToken(null);

            if (on)
            {
                // Palettes are switched in their first cue, matching where their fixtures were
                // read from.
                CueLibrary.SwitchOnPlaybackCueFixtures(paramToken, SelectedPalette.PaletteId, palette.Cues[0], OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }
            else
            {
                CueLibrary.SwitchOffPlaybackCueFixtures(paramToken, SelectedPalette.PaletteId, palette.Cues[0], OffFixtureSelection.GetSelectedFixtureIds(), onOffMask.AcwAttributeMask);
            }

            Provider.FireEvent("OnOff.Complete");
        }

        /// <summary>
        /// Resolves the cue to switch: a cue handle gives its own id, a memory or unfolded step
        /// gives the playback's first cue, and a stepped playback maps StepNumber to its cue.
        /// </summary>
        private int GetCueIdForSelectedStep()
        {
            if (SelectedPlayback is PlaybackCueHandle)
            {
                PlaybackCueHandle cueHandle = (SelectedPlayback as PlaybackCueHandle);
                return cueHandle.CueId;
            }
            else if (SelectedPlayback is MemoryHandle || SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                return CueLibrary.GetPlayback(SelectedPlayback.PlaybackId).Cues[0];
            }
            else if (SelectedPlayback is SteppedPlaybackHandle)
            {
                SteppedPlaybackHandle playbackHandle = SelectedPlayback as SteppedPlaybackHandle;

                SteppedPlaybackStateInfo playbackInfo = playbackHandle.Info;
                if (playbackInfo != null)
                {
                    // Relies on StepNumber being a key of the cue map, as checked by SelectStep.
                    return playbackInfo.CueNumberMap[StepNumber].Id;
                }
                else
                {
                    throw new ObvolinExpertPanelException("Error geting playback info to derive include cue id");
                }
            }
            else
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        
        /// <summary>
        /// Gets the cue Library.
        /// </summary>
        /// <value>The cue library.</value>
        protected virtual ICueLibrary CueLibrary
        {
            // Virtual, so a subclass can supply a different cue library.
            get { return Playbacks.TitanCueLibrary; }
        }

        /// <summary>
        /// Gets the titan programmer.
        /// </summary>
        /// <value>The titan programmer.</value>
        protected virtual IProgrammer TitanProgrammer
        {
            get { return Programmers.TitanProgrammers; }
        }

    }
}
