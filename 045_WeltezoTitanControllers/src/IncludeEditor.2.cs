/*
 * Runs the menu flow that includes a playback's cue into the current programmer. A playback, cue
 * or key-frame handle is chosen and kept in SelectedPlayback. Chases and cue lists with several
 * cues first fire Include.RequestStepNumber so the menu can supply StepNumber, which SelectStep
 * checks. In advanced mode the menu gets Include.EditAdvancedOptions and, through
 * EnterAdvancedMenu, a fixture selection limited to the cue's fixtures. Otherwise IncludePlayback
 * runs at once. IncludePlayback resolves the cue id and calls the private IncludePlaybackCue,
 * which sets a restore point, does the filtered include, refreshes the editors and reselects the
 * fixtures, then fires Include.Complete.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Include")]
    public class IncludeEditor : ProgrammerEditorItem
    {
        #region Constant String Values
        /// <summary>
        /// Key under which the include attribute mask is registered with the mask controller.
        /// </summary>
        public const string IncludeMaskId = "Include";
        #endregion

        #region Fields
        private HandleController handleController;
        /// <summary>
        /// Binary attribute mask chosen for the include; a value of 0 is treated as unset by both
        /// EnterAdvancedMenu and IncludePlayback.
        /// </summary>
        private IpcgbesMask includeMask;
        private FixtureEditor fixtureEditor;
        private ShapeEditor shapeEditor;
        private HistoryController history;
        #endregion

        #region Properties
        private ProgrammerController Programmers { get; set; }

        private PlaybackController Playbacks { get; set; }

        /// <summary>
        /// The session is reached through the playback controller and supplies the client id passed
        /// to the programmer include.
        /// </summary>
        private ITitanSession Session
        {
            get
            {
                return this.Playbacks.Session;
            }
        }

        /// <summary>
        /// A separate fixture selection, registered as "IncludeSelection", for choosing which of
        /// the cue's fixtures to include; it is distinct from the inherited Selection, which
        /// IncludePlaybackCue updates afterwards.
        /// </summary>
        protected Titan.Controllers.Editor.Selection.FixtureSelectionEditor IncludeFixtureSelection { get; set; }
        #endregion

        #region Menu Properties
        /// <summary>
        /// These menu-bound values start with the same defaults that RefreshProperties restores:
        /// step range 0 to 0, step 1, not valid, advanced mode off.
        /// </summary>
        [MenuProperty("MinAvailableStepNumber", false)] 
        readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(0);

        [MenuProperty("MaxAvailableStepNumber", false)] 
        readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(0);

        [MenuProperty("StepNumber", false)] 
        readonly MenuProperty<float> stepNumber = new MenuProperty<float>(1);

        [MenuProperty("StepNumberIsValid", false)] 
        readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);

        [MenuProperty("AdvancedMode", false)] 
        readonly MenuProperty<bool> advancedMode = new MenuProperty<bool>(false);

        /// <summary>
        /// The handle picked for the include; every later step reads it, and RefreshProperties does
        /// not clear it.
        /// </summary>
        [MenuProperty("SelectedPlayback", false)] 
        readonly MenuProperty<ITitanPlaybackItemHandle> selectedPlayback = new MenuProperty<ITitanPlaybackItemHandle>(null);
        #endregion

        /// <summary>
        /// Dependencies are stored first because RegisterInterfaces and Reset run from the
        /// constructor. The include mask and selection are then created and registered, and Reset
        /// puts the menu properties back to their defaults.
        /// </summary>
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
            RegisterInterfaces();
            this.includeMask = maskEditor.RegisterMask(IncludeMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            this.IncludeFixtureSelection = new FixtureSelectionEditor("Programmer.Include.Selection", handleController, fixtures, null);
            selectionController.RegisterSelection("IncludeSelection", this.IncludeFixtureSelection);
            Reset();
        }

        #region Public Methods
        /// <summary>
        /// Registers this editor as a menu provider together with the three events that the include
        /// flow fires.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterEvent("Include.RequestStepNumber");
            Provider.RegisterEvent("Include.EditAdvancedOptions");
            Provider.RegisterEvent("Include.Complete");
        }

        /// <summary>
        /// Resets the step range, step number, validity flag and advanced mode; the selected
        /// playback and the include mask keep their values.
        /// </summary>
        protected override void RefreshProperties()
        {
            this.AdvancedMode = false;
            this.MinAvailableStepNumber = 0;
            this.MaxAvailableStepNumber = 0;
            this.StepNumber = 1;
            this.StepNumberIsValid = false;
        }

        #region Menu Properties

        float MinAvailableStepNumber
        {
            get { return this.minAvailableStepNumber.Value; }
            set { this.minAvailableStepNumber.Value = value; }
        }

        float MaxAvailableStepNumber
        {
            get { return this.maxAvailableStepNumber.Value; }
            set { this.maxAvailableStepNumber.Value = value; }
        }

        float StepNumber
        {
            get { return this.stepNumber.Value; }
            set { this.stepNumber.Value = value; }
        }

        bool StepNumberIsValid
        {
            get { return this.stepNumberIsValid.Value; }
            set { this.stepNumberIsValid.Value = value; }
        }

        public bool AdvancedMode
        {
            get { return this.advancedMode.Value; }
            set { this.advancedMode.Value = value; }
        }
        public ITitanPlaybackItemHandle SelectedPlayback
        {
            get { return this.selectedPlayback.Value; }
            set { this.selectedPlayback.Value = value; }
        }
        #endregion

        #region Include Procedure

        /// <summary>
        /// Resolves the handle at the given group and index and hands it to the handle overload.
        /// </summary>
        [MenuAction("SelectPlayback", typeof(GroupItemSelectHandler))]
        public void SelectPlayback(string group, int index)
        {
            Handle handle = handleController.GetHandle(group, index);
            this.SelectPlayback(handle);
        }

        [MenuAction("SelectPlaybackHandle", "Include Playback")]
        public void SelectPlayback(Handle handle)
        {
            // MemoryHandle is tested before the chase and cue list types. A PlaybackHandle that
            // matches none of the branches is stored in SelectedPlayback and nothing else happens.
            if (handle is PlaybackHandle)
            {
                this.SelectedPlayback = (ITitanPlaybackItemHandle)handle;
                if (handle is MemoryHandle)
                {
                    if (this.AdvancedMode)
                    {
                        Provider.FireEvent("Include.EditAdvancedOptions");
                    }
                    else
                    {
                        IncludePlayback();
                    }
                }
                
                else if (handle is ChaseHandle || handle is CueListHandle)
                {
                    PlaybackCueInformation[] cues;
                    var steppedPlaybackInfo = ((SteppedPlaybackHandle)handle).Info;
                    if (steppedPlaybackInfo != null && steppedPlaybackInfo.Cues != null)
                    {
                        cues = steppedPlaybackInfo.Cues.ToArray();
                        if (cues.Length == 0)
                        {
                            throw new ObvolinMenuErrorReportException("There are no cues in that playback");
                        }
                        else if (cues.Length == 1)
                        {
                            float count = cues[0].CueNumber;
                            this.MinAvailableStepNumber = count;
                            this.MaxAvailableStepNumber = count;
                            this.StepNumber = count;
                            SelectStep();
                        }
                        else
                        {
                            // With several cues, the range runs from the first to the last entry
                            // in the cue list and the step starts at the minimum. The menu is then
                            // asked for a step number, and SelectStep finishes the flow.
                            this.MinAvailableStepNumber = cues[0].CueNumber;
                            this.MaxAvailableStepNumber = cues[cues.Length - 1].CueNumber;
                            this.StepNumber = this.MinAvailableStepNumber;
                            Provider.FireEvent("Include.RequestStepNumber");
                        }
                    }
                    else
                    {
                        throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
                    }
                }
                else if (handle is UnfoldedPlaybackStepHandle)
                {
                    if (this.AdvancedMode)
                    {
                        Provider.FireEvent("Include.EditAdvancedOptions");
                    }
                    else
                    {
                        IncludePlayback();
                    }
                }
            }
            else if(handle != null)
            {
                throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback handle");
            }
            else
            {
                throw new ObvolinMenuErrorReportException(string.Format("That handle is empty. Please select a playback."));
            }
        }

        [MenuAction("SelectPlaybackCue", "Include Playback Cue")]
        public void SelectPlaybackCue(Handle handle)
        {
            // A cue handle already names one cue, so no step number is needed and the flow moves
            // straight on to the advanced options or the include.
            if (handle is PlaybackCueHandle)
            {
                this.SelectedPlayback = (ITitanPlaybackItemHandle)handle;
                if (this.AdvancedMode)
                {
                    Provider.FireEvent("Include.EditAdvancedOptions");
                }
                else
                {
                    IncludePlayback();
                }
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

        [MenuAction("SelectKeyFrame", "Include Key Frame")]
        public void SelectKeyFrame(Handle handle)
        {
            // A key frame is turned into its playback cue handle through the cue controller, using
            // the key frame's playback and cue ids. A handle that is not a key frame, or one
            // without key-frame info, is ignored without an error.
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;
            if (keyFrameHandle != null)
            {
                KeyFrameStateInfo info = keyFrameHandle.Info;
                if (info != null && info.KeyFrameInfo != null)
                {
                    SelectedPlayback = Playbacks.CueController.GetHandle(info.KeyFrameInfo.PlaybackId, info.KeyFrameInfo.CueId);
                    if (this.AdvancedMode)
                    {
                        Provider.FireEvent("Include.EditAdvancedOptions");
                    }
                    else
                    {
                        IncludePlayback();
                    }
                }
            }
        }

        [MenuAction("StepNumberChanged")]
        public void StepNumberChanged()
        {
            // Recomputes the validity flag on every edit so the menu can show whether the typed
            // step exists.
            this.StepNumberIsValid = this.IsStepNumberValid(this.StepNumber, this.SelectedPlayback);
        }

        /// <summary>
        /// A step is valid only for a stepped playback whose info is available. Step 0 is accepted
        /// while the live info reports a live cue above 0, since GetCueIdForSelectedStep then uses
        /// that live cue. Any other step must be a key in CueNumberMap. Every other handle type
        /// gives false.
        /// </summary>
        private bool IsStepNumberValid(float stepNumber, ITitanPlaybackItemHandle handle)
        {
            var steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                SteppedPlaybackStateInfo info = steppedPlaybackHandle.Info;
                if (info != null)
                {
                    if (stepNumber == 0 && info.LivePlaybackInfo.LiveCue > 0)
                    {
                        return true;
                    }

                    var cueMap = info.CueNumberMap;
                    if (cueMap != null && cueMap.ContainsKey(stepNumber))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [MenuAction("SelectStep", "Include Playback Cue")]
        public void SelectStep()
        {
            // The same check as StepNumberChanged, repeated here so an invalid step cannot reach
            // the include even if the menu ignores the flag.
            if (!this.IsStepNumberValid(this.StepNumber, this.SelectedPlayback))
            {
                throw new ObvolinMenuErrorReportException(this.SelectedPlayback.Description + " doesn't have a step " + this.StepNumber);
            }
            
            if (this.AdvancedMode)
            {
                Provider.FireEvent("Include.EditAdvancedOptions");
            }
            else
            {
                IncludePlayback();
            }
        }

        /// <summary>
        /// Maps the selection to a cue id. A cue handle carries its own id. A memory or unfolded
        /// step uses the first cue of its playback. A stepped playback uses the live cue for step 0
        /// when one is live, otherwise the cue found under StepNumber. PlaybackCueHandle is tested
        /// first, so it wins over the later type checks, and any other type throws.
        /// </summary>
        private int GetCueIdForSelectedStep()
        {
            if (this.SelectedPlayback is PlaybackCueHandle)
            {
                return ((PlaybackCueHandle)this.SelectedPlayback).CueId;
            }
            
            else if (this.SelectedPlayback is MemoryHandle ||
                this.SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                PlaybackInformation playbackInfo = CueLibrary.GetPlayback(this.SelectedPlayback.PlaybackId);
                return playbackInfo.Cues[0];
            }
            
            else if (this.SelectedPlayback is SteppedPlaybackHandle)
            {
                var playbackInfo = (this.SelectedPlayback as SteppedPlaybackHandle).Info;
                if (playbackInfo != null)
                {
                    if (this.StepNumber == 0 && playbackInfo.LivePlaybackInfo.LiveCue > 0)
                    {
                        return playbackInfo.LivePlaybackInfo.LiveCue;
                    }
                    else
                    {
                        var cueMap = playbackInfo.CueNumberMap;
                        return cueMap[this.StepNumber].Id;
                    }
                }
                else
                {
                    throw new ObvolinExpertPanelException("Error getting playback info to derive include cue id");
                }
            }
            
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Prepares the advanced menu by limiting both the include selection and the enabled
        /// handles to the fixtures in the selected cue, then preselecting all of them.
        /// </summary>
        [MenuAction("EnterAdvancedMenu")]
        public void EnterAdvancedMenu()
        {
            List<int> fixturesInCue;
            AcwRecordMask cueMask;

            GetFixturesAndMaskForSelectedPlayback(out fixturesInCue, out cueMask);

            // if the include mask isn't set, use the mask from the playback
            if (this.includeMask.AcwAttributeMask == 0)
            {
                this.includeMask.AcwAttributeMask = cueMask;
            }

            // Fixture ids are turned into handles in the x-position order produced by
            // GetFixturesAndMaskForSelectedPlayback.
            var enabledFixtureHandles = new List<Handle>(fixturesInCue.Count);
            foreach (var fixtureId in fixturesInCue)
            {
                enabledFixtureHandles.Add(Fixtures.GetFixtureHandle(fixtureId));
            }

            this.IncludeFixtureSelection.SetRestrictedSelection(enabledFixtureHandles);
            this.handleController.SetEnabledHandles(enabledFixtureHandles);
            this.IncludeFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
            // Marked to start a new selection, as IncludePlaybackCue also does for the main
            // selection.
            this.IncludeFixtureSelection.StartNewSelection = true;
        }

        /// <summary>
        /// Returns the selected cue's fixture ids sorted by XPosition, along with its attribute
        /// groups as a record mask. The cue is found the same way as in GetCueIdForSelectedStep,
        /// and unsupported handle types throw.
        /// </summary>
        private void GetFixturesAndMaskForSelectedPlayback(out List<int> fixturesInCue, out AcwRecordMask cueMask)
        {
            // The mask is set to 0 before any branch; every branch that returns then overwrites it
            // with the cue's attribute groups.
            cueMask = 0;

            if (this.SelectedPlayback is MemoryHandle)
            {
                PlaybackCueInformation cueInfo = CueLibrary.GetPlaybackMemory(this.SelectedPlayback.PlaybackId);
                fixturesInCue = cueInfo.FixturesInThisCue.OrderBy(loc => loc.XPosition).Select(loc => loc.Id).ToList();
                cueMask = cueInfo.AttributeGroups;
            }
            else if(this.SelectedPlayback is SteppedPlaybackHandle)
            {
                SteppedPlaybackStateInfo info = (this.SelectedPlayback as SteppedPlaybackHandle).Info;
                if (info != null)
                {
                    PlaybackCueInformation cueInfo = null;
                    // Step 0 with a live cue reads that cue through the live playback id, not
                    // through the step map.
                    if (this.StepNumber == 0 && info.LivePlaybackInfo.LiveCue > 0)
                    {
                        cueInfo = CueLibrary.GetPlaybackCue(info.LivePlaybackInfo.Id, info.LivePlaybackInfo.LiveCue);
                    }
                    else
                    {
                        var cueMap = info.CueNumberMap;
                        // Otherwise the cue comes from the step-number map, keyed by the current
                        // StepNumber.
                        cueInfo = cueMap[this.StepNumber];
                    }

                    if (cueInfo == null)
                    {
                        throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                    }

                    fixturesInCue = cueInfo.FixturesInThisCue.OrderBy(loc => loc.XPosition).Select(loc => loc.Id).ToList();
                    cueMask = cueInfo.AttributeGroups;
                }
                else
                {
                    throw new ObvolinExpertPanelException("Couldn't get playback cue information");
                }
            }
            else if (this.SelectedPlayback is UnfoldedPlaybackStepHandle)
            {
                var cueInfo = CueLibrary.GetPlaybackMemory(this.SelectedPlayback.PlaybackId);
                fixturesInCue = cueInfo.FixturesInThisCue.OrderBy(loc => loc.XPosition).Select(loc => loc.Id).ToList();
                cueMask = cueInfo.AttributeGroups;
            }
            else if(this.SelectedPlayback is PlaybackCueHandle)
            {
                var cueInfo = CueLibrary.GetPlaybackCue(this.SelectedPlayback.PlaybackId, ((PlaybackCueHandle)this.SelectedPlayback).CueId);
                fixturesInCue = cueInfo.FixturesInThisCue.OrderBy(loc => loc.XPosition).Select(loc => loc.Id).ToList();
                cueMask = cueInfo.AttributeGroups;
            }
            else
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Undoes the restrictions that EnterAdvancedMenu put on the include selection and the
        /// enabled handles.
        /// </summary>
        [MenuAction("LeaveAdvancedMenu")]
        public void LeaveAdvancedMenu()
        {
            this.IncludeFixtureSelection.ClearRestrictedSelection();
            this.handleController.ClearEnabledHandles();
        }

        [MenuAction("IncludeAdvanced", "Include Cue")]
        public void IncludePlayback()
        {
            int cueId = GetCueIdForSelectedStep();
            if (this.AdvancedMode)
            {
                // Advanced mode uses the fixtures picked in the include selection, the include
                // mask as set, and the user's CueTimes setting.
                var cueTimes = Provider.GetPropertyBoolean("UserSettings.Setting.Include.CueTimes");
                IncludePlaybackCue(this.SelectedPlayback.PlaybackId, cueId, this.IncludeFixtureSelection.GetSelectedFixtureIds(), this.includeMask.AcwAttributeMask, cueTimes);
            }
            else
            {
                // Simple mode includes every fixture in the cue, and an unset mask (0) means all
                // attributes.
                AcwRecordMask mask = this.includeMask.AcwAttributeMask;
                if (mask == 0)
                {
                    mask = AcwRecordMask.All;
                }
                List<int> fixturesInCue;
                AcwRecordMask cueMask;
                GetFixturesAndMaskForSelectedPlayback(out fixturesInCue, out cueMask);
                // The include selection is also limited to and filled with the cue's fixtures, so
                // it matches what was included.
                this.IncludeFixtureSelection.SetRestrictedSelection(fixturesInCue);
                this.IncludeFixtureSelection.AddSelectFixturesWithTitanIds(fixturesInCue);
                // Cue times are included only when the mask contains the Speed bit. With the
                // default All mask they are included, while a mask without Speed leaves them out.
                bool cueTimes = ((mask & AcwRecordMask.Speed) == AcwRecordMask.Speed);
                IncludePlaybackCue(this.SelectedPlayback.PlaybackId, cueId, fixturesInCue, mask, cueTimes);
            }
            Provider.FireEvent("Include.Complete");
        }

        /// <summary>
        /// Includes every fixture of the given cue with all attributes and cue times, ignoring the
        /// include mask and selection. Nothing happens if the cue handle or its information is
        /// missing.
        /// </summary>
        [MenuAction("IncludePlaybackCue", "Include Cue")]
        public void IncludePlaybackCue(int playbackId, int cueId)
        {
            PlaybackCueHandle playbackCueHandle = this.Playbacks.CueController.GetHandle(playbackId, cueId);
            if (playbackCueHandle != null && playbackCueHandle.Info != null && playbackCueHandle.Info.Cue != null)
            {
                this.IncludePlaybackCue(playbackId, cueId, playbackCueHandle.Info.Cue.FixturesInThisCue.Select(location => location.Id).ToList(), AcwRecordMask.All, true);
            }
        }

        /// <summary>
        /// The common include step. A restore point is taken before the programmer changes. The cue
        /// is then included for the current programmer ids and this session's client, the attribute
        /// bank and shape selection are refreshed, and the included fixtures are selected.
        /// </summary>
        private void IncludePlaybackCue(int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask, bool cueTimes)
        {
            
            history.CreateRestorePoint( AcwRestoreType.Include, null );

            this.Programmer.IncludeCueFiltered(playbackId, cueId, fixtureIds, mask, cueTimes, this.Programmers.CurrentProgrammerIds, this.Session.ClientId);

            this.fixtureEditor.UpdateAttributeBank();

            this.shapeEditor.SelectLastShape();

            // select the fixtures in the cue and set start new selection so that subsequent key presses affect the handles
            this.Selection.StartNewSelection = true;
            this.Selection.SelectFixturesWithTitanIds(fixtureIds, new SelectionPattern(), false);
            // Set again after selecting, so the flag is still true once the selection call has
            // run.
            this.Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Reset only restores the menu property defaults through RefreshProperties.
        /// </summary>
        public override void Reset()
        {
            this.RefreshProperties();
        }
        #endregion

        /// <summary>
        /// Cue data comes from the playback controller's Titan cue library.
        /// </summary>
        public ICueLibrary CueLibrary
        {
            get
            {
                return Playbacks.TitanCueLibrary;
            }
        }

        /// <summary>
        /// The programmer that receives the include comes from the programmer controller.
        /// </summary>
        IProgrammer Programmer
        {
            get { return Programmers.TitanProgrammers; }
        }

        #endregion
    }
}
