/*
 * Backs the palette editing menu: it builds four sub-editors around one shared
 * CueFixtureSelectionEditor and exposes menu properties and actions that read and write
 * per-attribute delay and fade times. Selecting a palette records its name, subscribes to its info
 * updates and makes the palette's cue the context cue of the shared selection. FillAttributeTimes
 * loads times into ControlDelayTime and ControlFadeTime while a flag keeps their change handlers
 * from writing back. Outside that, changing either property builds one AttributeTimes entry per
 * selected control and sends the list to the cue library. Dispose detaches the palette info
 * subscription before base teardown.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Entities;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Personality;
    using Weltezo.Titan.Controllers.Editor;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;

    /// <summary>
    /// The same "Palettes.Editor" name is passed to RegisterProperty in RegisterInterfaces and is
    /// the prefix of every sub-editor name built in the constructor.
    /// </summary>
    [MenuProvider("Palettes.Editor")]
    public class PaletteEditorController : EditorBase
    {
        #region Members

        /// <summary>
        /// Source of the session, the cue controller, the cue library and the programmers' output
        /// stream used when writing times.
        /// </summary>
        private PlaybackController playbackController;

        /// <summary>
        /// The one selection object shared by CueEditor and FixtureEditor; it holds the context
        /// cue, context control, selected fixtures and selected controls that the time methods
        /// read.
        /// </summary>
        private CueFixtureSelectionEditor cueFixtureSelection;

        /// <summary>
        /// Backing field for SelectedPaletteInfo; only that setter should change it, so that the
        /// Updated subscription moves with the value.
        /// </summary>
        private PaletteStateInfo selectedPaletteInfo;

        /// <summary>
        /// True only while FillAttributeTimes runs, so that its assignments to the time properties
        /// do not trigger a write back to the cue library.
        /// </summary>
        private bool fillingAttributeTimes;

        /// <summary>
        /// Set once teardown has run, so that repeated Dispose calls do nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Implements the readonly Cue editor.
        /// </summary>
        [MenuProperty("CueEditor")]
        private readonly MenuProperty<CueEditor> cueEditor = new MenuProperty<CueEditor>(null);

        /// <summary>
        /// Implements the Cue selection editor.
        /// </summary>
        [MenuProperty("CueSelectionEditor")]
        private readonly MenuProperty<PlaybackCueSelectionEditor> cueSelectionEditor = new MenuProperty<PlaybackCueSelectionEditor>(null);

        /// <summary>
        /// Implements the readonly Palette fixture editor.
        /// </summary>
        [MenuProperty("FixtureEditor")]
        private readonly MenuProperty<PlaybackFixtureEditor> fixtureEditor = new MenuProperty<PlaybackFixtureEditor>(null);

        /// <summary>
        /// Implements the SelectedPalette property.
        /// </summary>
        [MenuProperty("SelectedPalette")]
        private readonly MenuProperty<PaletteHandle> selectedPalette = new MenuProperty<PaletteHandle>(null);

        /// <summary>
        /// Implements the SelectedPaletteName property.
        /// </summary>
        [MenuProperty("SelectedPaletteName")]
        private readonly MenuProperty<string> selectedPaletteNameProperty = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Implements the EditingGroups property
        /// </summary>
        [MenuProperty("EditingGroups")]
        private readonly MenuProperty<bool> editingGroups = new MenuProperty<bool>(false);

        /// <summary>
        /// Implements the CaptionText property
        /// </summary>
        [MenuProperty("CaptionText")]
        private readonly MenuProperty<string> captionText = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Implements the EditControlName property
        /// </summary>
        [MenuProperty("EditControlName")]
        private readonly MenuProperty<string> editControlName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Implements the Control Delay times property
        /// </summary>
        [MenuProperty("ControlDelayTime")]
        private readonly MenuProperty<AcwTimeSpan> controlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.NoAttributeTimingDefaultTime);

        /// <summary>
        /// Implements the Control Fade times property
        /// </summary>
        [MenuProperty("ControlFadeTime")]
        private readonly MenuProperty<AcwTimeSpan> controlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.NoAttributeTimingDefaultTime);

        #endregion

        #region Constructors

        /// <summary>
        /// Construction order matters: CueFixtureSelection must exist before CueEditor and
        /// FixtureEditor, which both receive it.
        /// </summary>
        public PaletteEditorController(HandleController handles, PlaybackController playbacks, FixtureController fixtures, SettingsController settings, MaskController maskController, Weltezo.Titan.Controllers.Editor.Selection.FixtureSelectionController selection, HistoryController history)
            : base(fixtures, settings, maskController, selection, history)
        {
            playbackController = playbacks;
            // SelectionManager comes from the base constructor, so its History is available here
            // and is shared by both selection editors.
            this.CueSelectionEditor = new Weltezo.Titan.Controllers.Editor.PlaybackCueSelectionEditor("Palettes.Editor.CueSelection", fixtures, playbacks.CueController, this.SelectionManager.History);
            this.CueFixtureSelection = new CueFixtureSelectionEditor("Palettes.Editor.Selection", handles, fixtures, playbacks, this.SelectionManager.History);
            this.CueEditor = new CueEditor("Palettes.Editor.CueEditor", fixtures, playbacks, this.CueFixtureSelection);
            this.FixtureEditor = new PlaybackFixtureEditor("Palettes.Editor.Fixtures", fixtures, playbacks, this.CueFixtureSelection);

            
            // All four sub-editors are also added to the base class's EditorItems collection.
            this.EditorItems.Add(this.CueSelectionEditor);
            this.EditorItems.Add(this.CueFixtureSelection);
            this.EditorItems.Add(this.CueEditor);
            this.EditorItems.Add(this.FixtureEditor);

            // RefreshProperties is empty in this class, so only the registration has an effect
            // here.
            this.RegisterInterfaces();
            this.RefreshProperties();
        }


        #endregion

        #region Properties

        /// <summary>
        /// Supplies the tokens and the client id passed with every cue-time write.
        /// </summary>
        public ITitanSession Session
        {
            get { return playbackController.Session; }
        }

        /// <summary>
        /// Gets the CueFixtureSelection property.
        /// </summary>
        public CueFixtureSelectionEditor CueFixtureSelection
        {
            // Unlike the other sub-editors, this one is kept in a plain field rather than a
            // MenuProperty.
            get { return cueFixtureSelection; }
            protected set { cueFixtureSelection = value; }
        }

        /// <summary>
        /// Gets or sets the CueEditor property.
        /// </summary>
        public CueEditor CueEditor
        {
            get { return this.cueEditor.Value; }
            set { this.cueEditor.Value = value; }
        }
        /// <summary>
        /// Gets or sets the CueSelectionEditor
        /// </summary>
        public Weltezo.Titan.Controllers.Editor.PlaybackCueSelectionEditor CueSelectionEditor
        {
            get { return this.cueSelectionEditor.Value; }
            set { this.cueSelectionEditor.Value = value; }
        }
        /// <summary>
        /// Gets or sets the FixtureEditor property.
        /// </summary>
        public PlaybackFixtureEditor FixtureEditor
        {
            get { return this.fixtureEditor.Value; }
            protected set { this.fixtureEditor.Value = value; }
        }
        /// <summary>
        /// Gets or sets the SelectedPalette property.
        /// </summary>
        public PaletteHandle SelectedPalette
        {
            get { return this.selectedPalette.Value; }
            set { this.selectedPalette.Value = value; }
        }

        /// <summary>
        /// Runs when SelectedPalette changes. A non-null palette sets the name from its
        /// Description, moves the info subscription and resolves its cue. A null palette clears the
        /// name, the context cue and the info.
        /// </summary>
        [MenuPropertyChanged("SelectedPalette")]
        private void SelectedPalette_ValueChanged(object sender, EventArgs args)
        {
            if (this.SelectedPalette != null)
            {
                this.SelectedPaletteName = this.SelectedPalette.Description;
                this.SelectedPaletteInfo = this.SelectedPalette.Info;

                // The cue is looked up by the palette id together with the id of the cue held in
                // the palette's info, so Info.Cue must be set.
                PlaybackCueHandle cue = this.playbackController.CueController.GetHandle(this.SelectedPalette.PaletteId, this.SelectedPalette.Info.Cue.Id);

                this.CueFixtureSelection.ContextCue = cue;
            }
            else
            {
                this.SelectedPaletteName = string.Empty;
                this.CueFixtureSelection.ContextCue = null;
                this.SelectedPaletteInfo = null;
            }
        }

        /// <summary>
        /// The reference comparison makes setting the same info a no-op, which avoids subscribing
        /// twice. The old info is unsubscribed first so that it can no longer overwrite the name.
        /// </summary>
        protected PaletteStateInfo SelectedPaletteInfo 
        {
            get { return this.selectedPaletteInfo;  }
            set 
            {
                if (this.selectedPaletteInfo != value)
                {
                    if (this.selectedPaletteInfo != null)
                        this.selectedPaletteInfo.Updated -= new EventHandler(this.PaletteInfo_Updated);

                    this.selectedPaletteInfo = value;

                    if (this.selectedPaletteInfo != null)
                        this.selectedPaletteInfo.Updated += new EventHandler(this.PaletteInfo_Updated);
                }
            }

        }

        /// <summary>
        /// The name is first taken from the handle's Description; later updates take it from the
        /// info's PaletteInfo.Name instead.
        /// </summary>
        private void PaletteInfo_Updated(object sender, EventArgs e)
        {
            this.SelectedPaletteName = this.SelectedPaletteInfo.PaletteInfo.Name;
        }


        /// <summary>
        /// Gets or sets the SelectedPaletteName property.
        /// </summary>
        public string SelectedPaletteName
        {
            get { return this.selectedPaletteNameProperty.Value; }
            set { this.selectedPaletteNameProperty.Value = value; }
        }

        /// <summary>
        /// Assigning the property runs SelectedPalette_ValueChanged, which does the real work.
        /// </summary>
        [MenuAction("SelectPalette", typeof(SelectPaletteHandle), null, false)]
        public void SelectPalette(PaletteHandle palette)
        {
            this.SelectedPalette = palette;
        }

        /// <summary>
        /// Gets or sets the EditingGroups Property
        /// </summary>
        public bool EditingGroups 
        {
            get { return this.editingGroups.Value; }
            set { this.editingGroups.Value = value; }
        }

        [MenuAction("SetSelectedGroup", typeof(GroupMaskHandler), null, false)]
        public void SetSelectedGroup(AcwRecordMask group)
        {
            // Delegated to the shared selection; passing null is left to that editor.
            this.CueFixtureSelection.SetSelectedGroup(group);
        }

        [MenuAction("SetSelectedGroupAll", typeof(VoidHandler), null, false)]
        public void SetSelectedGroupAll()
        {
            // Selects every group by passing the All mask.
            this.CueFixtureSelection.SetSelectedGroup(AcwRecordMask.All);
        }

        /// <summary>
        /// Gets or sets the CaptionText Property
        /// </summary>
        public string CaptionText
        {
            get { return this.captionText.Value; }
            set { this.captionText.Value = value; }
        }

        [MenuAction("UpdateCaptionText", typeof(IntHandler), null, false)]
        public void UpdateCaptionText(int groupIndex)
        {
            // The index is shifted by one before it becomes a bank name; for example groupIndex 2
            // is cast to bank value 3. The resulting mask's name is then parsed back into an
            // AcwRecordMask, so Enum.Parse throws ArgumentException if that name is not a member
            // of AcwRecordMask.
            string name = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames) (groupIndex + 1)).ToString();

            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), name));
        }
        [MenuAction("UpdateCaptionTextFromMask", typeof(IndexHandler), null, false)]
        public void UpdateCaptionTextFromMask(int groupIndex)
        {
            // Here the index is cast straight to a mask value, with no +1 offset and no name
            // lookup.
            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)groupIndex);
        }
        [MenuAction("UpdateCaptionTextString", typeof(StringHandler), null, false)]
        public void UpdateCaptionTextString(string stringText)
        {
            this.CaptionText = stringText;
        }

        [MenuAction("SetSelectedControl", typeof(MenuItemHandler), null, false)]
        public void SetSelectedControl(MenuItem menuItem)
        {
            ControlTime control = null;
            // A menu item without a Tag leaves the selected control and EditControlName unchanged.
            if (menuItem.Tag != null)
            {
                control = new ControlTime(menuItem.Tag as FixtureControlStateInfo, ControlTimes.Fade);
            }

            if (control != null)
            {
                // The control's id drives the shared selection, while its name is shown as
                // EditControlName.
                int selectedControl = control.Control.ControlInfo.Id;
                this.CueFixtureSelection.SetSelectedControl(selectedControl);
                this.EditControlName = control.Control.ControlInfo.Name;
            }
        }

        public AcwRecordMask EditTimesAttributeGroup
        {
            // Read from MaskController on every get, so it reflects the current edit-times mask;
            // FillAttributeTimes uses it for group queries.
            get { return this.MaskController.GetAcwAttributeMask(PlaybackController.EditTimesMaskId); }
        }

        
        /// <summary>
        /// Gets or sets the EditControl Property
        /// </summary>
        public string EditControlName
        {
            get { return this.editControlName.Value; }
            set { this.editControlName.Value = value; }
        }


        [MenuAction("FillAttributeTimes", typeof(VoidHandler), null, false)]
        public void FillAttributeTimes()
        {
            try
            {
                // Set before any time property is assigned below; the finally block clears it even
                // if a lookup throws.
                this.FillingAttributeTimes = true;

                List<AttributeTimes> controlTimes = new List<AttributeTimes>();

                // With no palette selected the list stays empty, so both times fall back to
                // NoAttributeTimingDefaultTime.
                if (this.SelectedPalette != null)
                {
                    // Group mode asks the library for the times of the context cue, limited to the
                    // ids of the selected fixtures and to the edit-times mask.
                    if (this.EditingGroups)
                    {
                        // We need to call the frontend and find the times
                        controlTimes = this.CueLibrary.GetCueAttributeGroupTimes(this.CueFixtureSelection.ContextCue.CueId, 
                            this.CueFixtureSelection.SelectedFixtures.Select(item => item.FixtureId).ToList(), this.EditTimesAttributeGroup);
                    }
                    else
                    {
                        // Get the times from the control
                        controlTimes.Add(this.CueFixtureSelection.ContextControl.Info.ControlInfo.Times);
                    }
                }

                // Delay and fade are picked independently, so they can come from different
                // entries. For example, with entries A (no Delay, Fade set) and B (Delay set, Fade
                // set), the delay comes from B and the fade from A.
                AttributeTimes controlTime = controlTimes.FirstOrDefault(item => item != null && item.Delay != null);
                this.ControlDelayTime = (controlTime != null) ? controlTime.Delay.Time : (AcwTimeSpan)AcwTimeUsage.NoAttributeTimingDefaultTime;

                AttributeTimes controlTime2 = controlTimes.FirstOrDefault(item => item != null && item.Fade != null);
                this.ControlFadeTime = (controlTime2 != null) ? controlTime2.Fade.Time : (AcwTimeSpan)AcwTimeUsage.NoAttributeTimingDefaultTime;

                // ContextControl must be set whenever this runs, including in group mode and when
                // no palette is selected.
                this.EditControlName = this.CueFixtureSelection.ContextControl.Info.ControlInfo.Name;
            }
            finally
            {
                this.FillingAttributeTimes = false;
            }
        }

        private bool FillingAttributeTimes
        {
            get { return this.fillingAttributeTimes; }
            set { this.fillingAttributeTimes = value; }
        }

        /// <summary>
        /// Requires both SelectedPalette and the context cue to be set.
        /// </summary>
        private AttributeTimes PrepareAttributeTime(FixtureControlHandle controlHandle)
        {
            int paletteId = this.SelectedPalette.PaletteId;
            int cueId = this.CueFixtureSelection.ContextCue.CueId;
            AttributeTimes attTime;
            // A positive cue id gives an entry keyed by palette, cue, fixture and control. A zero
            // or negative id gives a default-constructed entry with none of these ids.
            if (cueId > 0)
            {
                attTime = new AttributeTimes(paletteId, cueId, controlHandle.FixtureId, controlHandle.ControlId);
            }
            else
            {
                // We are in block mode!
                attTime = new AttributeTimes();
            }
            return attTime;
        }

        /// <summary>
        /// Gets or sets the ControlDelayTime Property
        /// </summary> 
        public AcwTimeSpan ControlDelayTime
        {
            get { return this.controlDelayTime.Value; }
            set { this.controlDelayTime.Value = value;}
        }

        [MenuPropertyChanged("ControlDelayTime")]
        private void ControlDelayTime_ValueChanged(object sender, EventArgs args)
        {
            // Skipped while FillAttributeTimes is loading values, so that reading times does not
            // write them back.
            if (this.FillingAttributeTimes)
                return;

            List<AttributeTimes> cueTimes = new List<AttributeTimes>();
            // Each entry has only its Delay set here; Fade is left as the new entry has it.
            foreach (var item in this.CueFixtureSelection.SelectedControls)
            {
                AttributeTimes attTime = this.PrepareAttributeTime(item);

                attTime.Delay = new AttributeTime(this.ControlDelayTime);

                cueTimes.Add(attTime);
            }

            // Update Cue Times 
            CueLibrary.SetCueAttributeTimes(this.Session.CreateToken(), cueTimes, playbackController.Programmers.ABOutputStream, Session.ClientId);

            // The selection is flagged after every delay write.
            this.CueFixtureSelection.StartNewSelection = true;
        }

        [MenuAction("SetControlDelayTimeOff", typeof(BooleanHandler), null, false)]
        public void SetControlDelayTimeOff(bool OnOff)
        {
            // Turning on switches to Manual and keeps the current value, or zero if none is set.
            // Turning off switches only a Manual time to NoAttributeTiming and keeps its value, so
            // a Global time stays Global. Each assignment runs the change handler, which writes to
            // the library.
            if (OnOff == true)
            {
                this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.Manual, ControlDelayTime.HasValue ? ControlDelayTime.TimeValue : TimeSpan.Zero);
            }
            else
            {
                if (ControlDelayTime.TimeType == AcwTimeUsage.Manual)
                {
                    this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.NoAttributeTiming, ControlDelayTime.HasValue ? ControlDelayTime.TimeValue : TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ControlFadeTime Property
        /// </summary> 
        public AcwTimeSpan ControlFadeTime
        {
            get { return this.controlFadeTime.Value; }
            set { this.controlFadeTime.Value = value;}
        }

        [MenuPropertyChanged("ControlFadeTime", "Set Attribute Fade Time")]
        private void ControlFadeTime_ValueChanged(object sender, EventArgs args)
        {
            if (this.FillingAttributeTimes)
                return;

            List<AttributeTimes> cueTimes = new List<AttributeTimes>();
            foreach (var item in this.CueFixtureSelection.SelectedControls)
            {
                AttributeTimes attTime = this.PrepareAttributeTime(item);
                attTime.Fade = new AttributeTime(this.ControlFadeTime);
                cueTimes.Add(attTime);
            }
            // With no selected controls nothing is written and the selection is not flagged; this
            // also keeps cueTimes[0] below in range.
            if (cueTimes.Count > 0)
            {
                // The edit token is keyed by the context cue id and "Fade" plus the first
                // control's id; for example control 12 gives "Fade12".
                CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(this.CueFixtureSelection.ContextCue.CueId, "Fade" + cueTimes[0].ControlId), cueTimes, playbackController.Programmers.ABOutputStream, Session.ClientId);
              
                this.CueFixtureSelection.StartNewSelection = true;
            }
        }

        [MenuAction("SetControlFadeTimeOff", typeof(BooleanHandler), null, false)]
        public void SetControlFadeTimeOff(bool OnOff)
        {
            // Mirrors SetControlDelayTimeOff for the fade time.
            if (OnOff == true)
            {
                this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.Manual, ControlFadeTime.HasValue ? ControlFadeTime.TimeValue : TimeSpan.Zero);
            }
            else
            {
                if (ControlFadeTime.TimeType == AcwTimeUsage.Manual)
                {
                    this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.NoAttributeTiming, ControlFadeTime.HasValue ? ControlFadeTime.TimeValue : TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Signature used by the ResetToGlobalTime menu action.
        /// </summary>
        private delegate void ControlTimesHandler(ControlTimes time);

        /// <summary>
        /// Signature used by the SelectPalette menu action.
        /// </summary>
        public delegate void SelectPaletteHandle(PaletteHandle palette);

        [MenuAction("ResetToGlobalTime", typeof(ControlTimesHandler), null, false)]
        public void ResetToGlobalTime(ControlTimes time)
        {

            // Assigning Global runs the matching change handler, which writes it to every selected
            // control; any value other than Delay or Fade throws.
            switch (time)
            {
                case ControlTimes.Delay:
                    ControlDelayTime = (AcwTimeSpan)AcwTimeUsage.Global;
                    break;
                case ControlTimes.Fade:
                    ControlFadeTime = (AcwTimeSpan)AcwTimeUsage.Global;
                    break;
                default:
                    throw new ObvolinExpertPanelException("Unknown control time");
            }
        }
        [MenuAction("ResetFadeAndDelayToGlobalTime", typeof(VoidHandler), null, false)]
        public void ResetFadeAndDelayToGlobalTime()
        {
            // These are two separate writes, delay first, each going through its own change
            // handler.
            ControlDelayTime = (AcwTimeSpan)AcwTimeUsage.Global;
            ControlFadeTime = (AcwTimeSpan)AcwTimeUsage.Global;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Registers this controller with the menu provider.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers under the same name as the MenuProvider attribute on the class.
            this.Provider.RegisterProperty("Palettes.Editor", this);
            this.Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Nothing to refresh here; the constructor still calls it.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Provides for destruction of the object.
        /// </summary>
        /// <param name="disposing">True to dispose of the object.</param>
        public override void Dispose(bool disposing)
        {
            // Teardown happens only when disposing is true; a false argument does nothing and
            // leaves disposed false.
            if (!this.disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Setting the info to null goes through the setter, which detaches the
                        // Updated handler.
                        this.SelectedPaletteInfo = null;

                        this.disposed = true;
                    }
                    finally
                    {
                        // Base teardown runs in finally, so it still happens if detaching throws.
                        base.Dispose(disposing);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the CueLibrary interface.
        /// </summary>
        public virtual ICueLibrary CueLibrary
        {
            // Used by both FillAttributeTimes and the time change handlers; the property is
            // virtual, so a subclass can return a different library.
            get { return this.playbackController.TitanCueLibrary; }
        }
        /// <summary>
        /// Gets the name of this XML node.
        /// </summary>
        public override string XmlNodeName
        {
            // Constant element name used for this controller.
            get { return "paletteEditor"; }
        }

        #endregion
    }
}
