/*
 * Menu-exposed palette editor that builds four sub-editors around one shared cue fixture selection
 * and the base selection history, then registers itself under "Palettes.Editor". Choosing a
 * palette sets its name and state info and points the shared selection at the palette's cue; later
 * info updates refresh the name. Fade and delay times for selected controls flow both ways.
 * FillAttributeTimes reads existing times into ControlDelayTime and ControlFadeTime while a guard
 * flag is raised, and outside a fill, changes to those properties write times for each selected
 * control to the cue library. The reset and on/off actions only assign those two properties.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.General.Utilities;
    using Weltezo.Acw.Titan;
    using Weltezo.Titan.Controllers.Session;
    using Weltezo.Acw.Titan.Entities;
    using Weltezo.Titan;
    using System.Collections.Generic;
    using System.Linq;

    [MenuProvider("Palettes.Editor")]
    public class PaletteEditorController : EditorBase
    {
        #region Private Fields

        /// <summary>
        /// Supplies the session, the cue controller, the cue library and the programmers' output
        /// stream used by the time writes.
        /// </summary>
        private PlaybackController playbackController;
        /// <summary>
        /// Backing field for the selection that is shared by the cue editor and the fixture editor
        /// and used for every control-time read and write.
        /// </summary>
        private CueFixtureSelectionEditor cueFixtureSelection;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Creates the palette editor together with its cue selection, fixture selection, cue and fixture editors.
        /// </summary>
        /// <param name="handles"></param>
        /// <param name="playbacks"></param>
        /// <param name="fixtures"></param>
        /// <param name="settings"></param>
        /// <param name="maskController"></param>
        /// <param name="selection"></param>
        /// <param name="history"></param>
        public PaletteEditorController(HandleController handles,
                                       PlaybackController playbacks,
                                       FixtureController fixtures,
                                       SettingsController settings,
                                       MaskController maskController,
                                       Weltezo.Titan.Controllers.Editor.Selection.FixtureSelectionController selection,
                                       HistoryController history)
            : base(fixtures, settings, maskController, selection, history)
        {
            // The selection editors all share the base SelectionManager's History, so their
            // changes go into one history.
            this.playbackController = playbacks;
            this.CueSelectionEditor = new PlaybackCueSelectionEditor("Palettes.Editor.CueSelection", fixtures, playbacks.CueController, this.SelectionManager.History);
            this.CueFixtureSelection = new CueFixtureSelectionEditor("Palettes.Editor.Selection", handles, fixtures, playbacks, this.SelectionManager.History);
            // CueFixtureSelection must be assigned on the line above first, because the cue editor
            // and the fixture editor both receive that same instance.
            this.CueEditor = new CueEditor("Palettes.Editor.CueEditor", fixtures, playbacks, this.CueFixtureSelection);
            this.FixtureEditor = new PlaybackFixtureEditor("Palettes.Editor.Fixtures", fixtures, playbacks, this.CueFixtureSelection);

            // The children are added to EditorItems in creation order: cue selection, fixture
            // selection, cue editor, fixture editor.
            this.EditorItems.Add(this.CueSelectionEditor);
            this.EditorItems.Add(this.CueFixtureSelection);
            this.EditorItems.Add(this.CueEditor);
            this.EditorItems.Add(this.FixtureEditor);

            // Registration happens only after all sub-editors exist, so the registered object is
            // already complete.
            this.RegisterInterfaces();

            this.RefreshProperties();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// The session is read through the playback controller on each access and is not stored
        /// here.
        /// </summary>
        public ITitanSession Session => this.playbackController.Session;

        public CueFixtureSelectionEditor CueFixtureSelection
        {
            get { return this.cueFixtureSelection; }
            protected set { this.cueFixtureSelection = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Register this object instance as an instance of this <see cref="T:Weltezo.Menus.ICompositeMenuItem"/>.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // The property name matches the name given in the MenuProvider attribute on this
            // class.
            this.Provider.RegisterProperty("Palettes.Editor", this);
            this.Provider.RegisterProvider(this);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Refreshes all properties visible in the menu tree.
        /// </summary>
        protected override void RefreshProperties()
        { }
        #endregion

        #region Cue Editor
        /// <summary>
        /// Backed by a MenuProperty that starts as null and is exposed under the name given in the
        /// attribute. The constructor fills it.
        /// </summary>
        [MenuProperty("CueEditor", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<CueEditor> cueEditor = new MenuProperty<CueEditor>(null);

        /// <summary>
        /// The editor for the cue of the selected palette.
        /// </summary>
        /// <value>The cue editor</value>
        public CueEditor CueEditor
        {
            get { return this.cueEditor.Value; }
            set { this.cueEditor.Value = value; }
        }
        #endregion

        #region CueSelection Editor
        [MenuProperty("CueSelectionEditor", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<PlaybackCueSelectionEditor> cueSelectionEditor = new MenuProperty<PlaybackCueSelectionEditor>(null);

        /// <summary>
        /// The editor for the cue selection.
        /// </summary>
        /// <value>The cue selection editor</value>
        public PlaybackCueSelectionEditor CueSelectionEditor
        {
            get { return this.cueSelectionEditor.Value; }
            set { this.cueSelectionEditor.Value = value; }
        }
        #endregion

        #region Fixture Editor
        [MenuProperty("FixtureEditor", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<PlaybackFixtureEditor> fixtureEditor = new MenuProperty<PlaybackFixtureEditor>(null);

        /// <summary>
        /// The editor for the fixtures of the selected cue.
        /// </summary>
        /// <value>The fixture editor</value>
        public PlaybackFixtureEditor FixtureEditor
        {
            get { return this.fixtureEditor.Value; }
            protected set { this.fixtureEditor.Value = value; }
        }
        #endregion

        #region Selected Palette
        /// <summary>
        /// Starts as null, meaning no palette is selected. SelectPalette writes it, and the change
        /// handler below reacts to it.
        /// </summary>
        [MenuProperty("SelectedPalette", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<PaletteHandle> selectedPalette = new MenuProperty<PaletteHandle>(null);

        /// <summary>
        /// The currently selected palette.
        /// </summary>
        /// <value>The handle of the selected palette</value>
        public PaletteHandle SelectedPalette
        {
            get
            { return this.selectedPalette.Value; }
            set { this.selectedPalette.Value = value; }
        }

        #region SelectedPaletteChanged
        /// <summary>
        /// Keeps the derived state in step with SelectedPalette: the display name, the subscribed
        /// state info and the cue that the shared selection works on.
        /// </summary>
        [MenuPropertyChangedAttribute("SelectedPalette")]
        private void SelectedPalette_ValueChanged(object sender, EventArgs args)
        {
            if (this.SelectedPalette != null)
            {
                this.SelectedPaletteName = this.SelectedPalette.Description;
                this.SelectedPaletteInfo = this.SelectedPalette.Info;
                // The cue handle is looked up by the palette id together with the id of the info's
                // cue, which is cast to AcwTitanEntityInformation.
                PlaybackCueHandle cueHandle = this.playbackController.CueController.GetHandle(this.SelectedPalette.PaletteId, ((AcwTitanEntityInformation)this.SelectedPalette.Info.Cue).Id);
                this.CueFixtureSelection.ContextCue = cueHandle;
            }
            else
            {
                // Clearing the selection resets the name to an empty string, drops the context cue
                // and unsubscribes from the old info through the SelectedPaletteInfo setter.
                this.SelectedPaletteName = string.Empty;
                this.CueFixtureSelection.ContextCue = null;
                this.SelectedPaletteInfo = null;
            }
        }
        #endregion


        #endregion

        #region SelectedPaletteInfo and Name
        /// <summary>
        /// Holds the state info whose Updated event is currently subscribed. The setter below moves
        /// that subscription when the value changes.
        /// </summary>
        private Info.PaletteStateInfo selectedPaletteInfo;

        protected Weltezo.Titan.Controllers.Info.PaletteStateInfo SelectedPaletteInfo
        {
            get { return this.selectedPaletteInfo; }
            set
            {
                // Subscriptions change only when the value differs, so setting the same info again
                // does not add a second handler. The old info is unhooked before the new one is
                // hooked, so only the current palette refreshes the name. Setting null leaves
                // nothing subscribed.
                if (this.selectedPaletteInfo != value)
                {
                    if (this.selectedPaletteInfo != null)
                    {
                        this.selectedPaletteInfo.Updated -= this.PaletteInfo_Updated;
                    }
                    this.selectedPaletteInfo = value;
                    if (this.selectedPaletteInfo != null)
                    {
                        this.selectedPaletteInfo.Updated += this.PaletteInfo_Updated;
                    }
                }
            }
        }

        /// <summary>
        /// After an update, the name comes from PaletteInfo.Name, whereas selecting a palette first
        /// sets it from the handle's Description.
        /// </summary>
        private void PaletteInfo_Updated(object sender, EventArgs e)
        {
            this.SelectedPaletteName = this.SelectedPaletteInfo.PaletteInfo.Name;
        }

        [MenuProperty("SelectedPaletteName", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<string> selectedPaletteNameProperty = new MenuProperty<string>(string.Empty);

        public string SelectedPaletteName
        {
            get { return this.selectedPaletteNameProperty.Value; }
            set { this.selectedPaletteNameProperty.Value = value; }
        }

        /// <summary>
        /// This only assigns SelectedPalette. The name, the info and the context cue are set by the
        /// change handler for that property.
        /// </summary>
        [MenuAction("SelectPalette", typeof(SelectPaletteHandle))]
        public void SelectPalette(PaletteHandle palette)
        {
            this.SelectedPalette = palette;
        }

        /// <summary>
        /// Gives the parameter signature that the MenuAction attribute on SelectPalette refers to.
        /// </summary>
        public delegate void SelectPaletteHandle(Weltezo.Titan.Controllers.Handles.Custom.PaletteHandle palette);
        #endregion


        #region EditingGroup
        /// <summary>
        /// A flag that FillAttributeTimes checks to decide between per-group times for every
        /// selected fixture and the single context control's own times.
        /// </summary>
        [MenuProperty("EditingGroups", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> editingGroups = new MenuProperty<bool>(false);

        public bool EditingGroups
        {
            get
            { return this.editingGroups.Value; }
            set { this.editingGroups.Value = value; }
        }

        #region SetSelectedGroup
        /// <summary>
        /// Forwards the group mask to the shared cue fixture selection without changing it.
        /// </summary>
        [MenuAction("SetSelectedGroup", typeof(GroupMaskHandler))]
        public void SetSelectedGroup(AcwRecordMask group)
        {
            this.CueFixtureSelection.SetSelectedGroup(group);
        }

        /// <summary>
        /// Same as SetSelectedGroup, but always passes AcwRecordMask.All.
        /// </summary>
        [MenuAction("SetSelectedGroupAll", typeof(VoidHandler))]
        public void SetSelectedGroupAll()
        {
            this.CueFixtureSelection.SetSelectedGroup(AcwRecordMask.All);
        }
        #endregion
        #endregion

        #region CaptionText
        [MenuProperty("CaptionText", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<string> captionText = new MenuProperty<string>(string.Empty);

        public string CaptionText
        {
            get
            { return this.captionText.Value; }
            set { this.captionText.Value = value; }
        }

        #region UpdateCaption
        /// <summary>
        /// The caption comes from the description of the record mask that corresponds to an
        /// attribute bank.
        /// </summary>
        [MenuAction("UpdateCaptionText", typeof(IntHandler))]
        public void UpdateCaptionText(int groupIndex)
        {
            // The index is shifted by one before it is cast, so groupIndex 0 becomes
            // AttributeBankNames value 1. That bank's attribute mask is turned into its name, and
            // the name is parsed as an AcwRecordMask. Enum.Parse throws ArgumentException if that
            // name is not a member of AcwRecordMask.
            var res = AttributeGroup.AcwAttributeMaskFromAttributeGroup(((AttributeBankNames)(groupIndex + 1))).ToString();
            this.CaptionText = Weltezo.General.Utilities.StringEnum.GetDescription(((AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), res)));
        }

        [MenuAction("UpdateCaptionTextFromMask", typeof(IndexHandler))]
        public void UpdateCaptionTextFromMask(int groupIndex)
        {
            // Unlike UpdateCaptionText, the integer here is cast straight to AcwRecordMask with no
            // offset.
            this.CaptionText = Weltezo.General.Utilities.StringEnum.GetDescription(((AcwRecordMask)groupIndex));
        }

        [MenuAction("UpdateCaptionTextString", typeof(StringHandler))]
        public void UpdateCaptionTextString(string stringText)
        {
            this.CaptionText = stringText;
        }
        #endregion

        #endregion

        #region  Edit Control
        #region Selected Control
        /// <summary>
        /// Selects the fixture control held in the tag of the given menu item for editing its times.
        /// </summary>
        [MenuAction("SetSelectedControl", typeof(MenuItemHandler))]
        public void SetSelectedControl(MenuItem menuItem)
        {
            // A ControlTime is built only when the menu item carries a tag, and it uses
            // ControlTimes.Fade. Without a tag, nothing is selected and the name is left
            // unchanged.
            ControlTime newTime = null;
            if (menuItem.Tag != null)
            {
                newTime = new ControlTime(menuItem.Tag as Info.FixtureControlStateInfo, ControlTimes.Fade);
            }

            // The control id is taken from the built ControlTime, the selection selects that
            // control, and the control's name is shown.
            if (newTime != null)
            {
                var controlId = newTime.Control.ControlInfo.Id;
                this.CueFixtureSelection.SetSelectedControl(controlId);

                this.EditControlName = newTime.Control.ControlInfo.Name;
            }
        }

        #region  Handle Times
        /// <summary>
        /// Raised while FillAttributeTimes copies stored times into the properties, so that the
        /// change handlers do not write those same values back.
        /// </summary>
        private bool fillingAttributeTimes = false;
        /// <summary>
        /// Set once Dispose has run with disposing true, so a second call does no work.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Returns the attribute mask chosen for editing times.
        /// </summary>
        /// <value>The current edit times <see cref="AcwRecordMask"/></value>
        public AcwRecordMask EditTimesAttributeGroup
        {
            // Read from the mask controller on every access using
            // PlaybackController.EditTimesMaskId, so it follows the current mask.
            get { return this.MaskController.GetAcwAttributeMask(PlaybackController.EditTimesMaskId); }
        }
        #endregion

        #region EditControlName
        [MenuProperty("EditControlName", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<string> editControlName = new MenuProperty<string>(string.Empty);

        public string EditControlName
        {
            get { return this.editControlName.Value; }
            set { this.editControlName.Value = value; }
        }
        #endregion

        #region Filling Control Times
        /// <summary>
        /// To fill the Attribute Catagory with existing times for the selected attribute and delegator
        /// </summary>
        [MenuAction("FillAttributeTimes", typeof(VoidHandler))]
        public void FillAttributeTimes()
        {
            // The try/finally lowers the fill flag even if reading times throws, so later edits
            // are not silently ignored.
            try
            {
                this.FillingAttributeTimes = true;
                // Stays empty when no palette is selected, and then both times fall back to NotSet
                // below.
                var times = new List<Acw.Titan.AttributeTimes>();

                if (this.SelectedPalette != null)
                {
                    // Group editing asks the cue library for times on the context cue for each
                    // selected fixture, limited to EditTimesAttributeGroup. Otherwise the list
                    // holds only the context control's own times.
                    if (EditingGroups) 
                    {
                        times = CueLibrary.GetCueAttributeGroupTimes(this.CueFixtureSelection.ContextCue.CueId,
                                        (this.CueFixtureSelection.SelectedFixtures.Select(item => item.FixtureId)).ToList(),
                                        EditTimesAttributeGroup);
                    }
                    else
                    {
                        times.Add(this.CueFixtureSelection.ContextControl.Info.ControlInfo.Times);
                    }
                }

                // Delay and fade are each taken from the first entry that has them. For example,
                // with A (no delay, fade 2s) and B (delay 1s), delay is 1s from B and fade is 2s
                // from A. Null entries are skipped.
                AttributeTimes timesDelay = times.FirstOrDefault(item => item != null && item.Delay != null);
                this.ControlDelayTime = (timesDelay != null) ? timesDelay.Delay.Time : (AcwTimeSpan)AcwTimeUsage.NotSet;

                AttributeTimes timesFade = times.FirstOrDefault(item => item != null && item.Fade != null);
                this.ControlFadeTime = (timesFade != null) ? timesFade.Fade.Time : (AcwTimeSpan)AcwTimeUsage.NotSet;

                // The control name is refreshed on every fill, including when no palette is
                // selected.
                this.EditControlName = this.CueFixtureSelection.ContextControl.Info.ControlInfo.Name;
            }
            finally
            {
                // Lowered only after both properties are assigned, so neither assignment reached
                // the write-back handlers.
                this.FillingAttributeTimes = false;
            }
        }
        #endregion

        #endregion

        #region Delay Time

        /// <summary>
        /// Builds the time record for one selected control, keyed by palette, cue, fixture and
        /// control when the context cue id is positive.
        /// </summary>
        private AttributeTimes PrepareAttributeTime(FixtureControlHandle controlHandle)
        {
            int paletteId = this.SelectedPalette.PaletteId;
            int cueId = this.CueFixtureSelection.ContextCue.CueId;

            AttributeTimes result;
            // When the cue id is 0 or negative, the result is an empty AttributeTimes that carries
            // no palette, cue, fixture or control ids.
            if (cueId > 0)
            {
                result = new AttributeTimes(paletteId, cueId, controlHandle.FixtureId, controlHandle.ControlId);
            }
            else
            {
                result = new AttributeTimes();
            }
            return result;
        }

        private bool FillingAttributeTimes
        {
            get { return this.fillingAttributeTimes; }
            set { this.fillingAttributeTimes = value; }
        }

        #region Control Delay Time
        [MenuProperty("ControlDelayTime", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> controlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.NotSet);

        public AcwTimeSpan ControlDelayTime
        {
            get
            { return this.controlDelayTime.Value; }
            set { this.controlDelayTime.Value = value; }
        }

        [MenuPropertyChanged("ControlDelayTime")]
        private void ControlDelayTime_ValueChanged(object sender, EventArgs args)
        {
            // Returns early during a fill. Otherwise each selected control gets its own record,
            // and every record carries the same delay.
            if (this.FillingAttributeTimes) { return; }
            var attTimes = new List<AttributeTimes>();
            foreach (FixtureControlHandle fixtureControl in this.CueFixtureSelection.SelectedControls)
            {
                AttributeTimes times = this.PrepareAttributeTime(fixtureControl);
                times.Delay = new AttributeTime(this.ControlDelayTime);
                attTimes.Add(times);
            }
            // The delay write uses a plain token from CreateToken(null) and is sent even when no
            // controls are selected. StartNewSelection is then set on the shared selection.
            this.CueLibrary.SetCueAttributeTimes(this.Session.CreateToken(null), attTimes, this.playbackController.Programmers.ABOutputStream, Session.ClientId);
            this.CueFixtureSelection.StartNewSelection = true;
        }

        [MenuAction("SetControlDelayTimeOff", typeof(BooleanHandler))]
        public void SetControlDelayTimeOff(bool OnOff)
        {
            // Turning off keeps the current time value, or zero when there is none, and marks it
            // ContextTimesOff. Turning on only changes a value that is currently ContextTimesOff,
            // back to ContextTimes with the same time; any other value is left as it is.
            if (OnOff)
            {
                this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.ContextTimesOff, this.ControlDelayTime.HasValue ? this.ControlDelayTime.TimeValue : TimeSpan.Zero);
            }
            else if (this.ControlDelayTime.TimeType == AcwTimeUsage.ContextTimesOff)
            {
                this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.ContextTimes, this.ControlDelayTime.HasValue ? this.ControlDelayTime.TimeValue : TimeSpan.Zero);
            }
        }
        #endregion

        #region Control Fade Time
        [MenuProperty("ControlFadeTime", false, MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> controlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.NotSet);

        public AcwTimeSpan ControlFadeTime
        {
            get { return this.controlFadeTime.Value; }
            set { this.controlFadeTime.Value = value; }
        }

        [MenuPropertyChanged("ControlFadeTime", "Set Attribute Fade Time")]
        private void ControlFadeTime_ValueChanged(object sender, EventArgs args)
        {
            if (this.FillingAttributeTimes) { return; }
            var attTimes = new List<AttributeTimes>();
            foreach (FixtureControlHandle fixtureControl in this.CueFixtureSelection.SelectedControls)
            {
                AttributeTimes times = this.PrepareAttributeTime(fixtureControl);
                times.Fade = new AttributeTime(this.ControlFadeTime);
                attTimes.Add(times);
            }

            // Unlike the delay handler, the fade write and the StartNewSelection flag are both
            // skipped when no controls are selected.
            if (attTimes.Count > 0)
            {
                // The edit token is keyed by the context cue id and "Fade" plus the first record's
                // control id; for example, control id 12 gives "Fade12".
                this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(this.CueFixtureSelection.ContextCue.CueId, "Fade" + attTimes[0].ControlId.ToString(),null), attTimes,
                    this.playbackController.Programmers.ABOutputStream, Session.ClientId);
                this.CueFixtureSelection.StartNewSelection = true;
            }
        }

        [MenuAction("SetControlFadeTimeOff", typeof(BooleanHandler))]
        public void SetControlFadeTimeOff(bool OnOff)
        {
            // Follows the same rule as SetControlDelayTimeOff, applied to the fade time.
            if (OnOff)
            {
                this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.ContextTimesOff, this.ControlFadeTime.HasValue ? this.ControlFadeTime.TimeValue : TimeSpan.Zero);
            }
            else if (this.ControlFadeTime.TimeType == AcwTimeUsage.ContextTimesOff)
            {
                this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.ContextTimes, this.ControlFadeTime.HasValue ? this.ControlFadeTime.TimeValue : TimeSpan.Zero);
            }
        }
        #endregion


        #region Reset times to Default

        /// <summary>
        /// Gives the parameter signature that the MenuAction attribute on ResetToGlobalTime refers
        /// to.
        /// </summary>
        private delegate void ControlTimesHandler(ControlTimes time);
        [MenuAction("ResetToGlobalTime", typeof(ControlTimesHandler))]
        public void ResetToGlobalTime(ControlTimes time)
        {
            // Resets one of the two times to UseContextTimes. Any value other than Delay or Fade
            // throws.
            switch (time)
            {
                case ControlTimes.Delay:
                    this.ControlDelayTime = (AcwTimeSpan)AcwTimeUsage.UseContextTimes;
                    break;

                case ControlTimes.Fade:
                    this.ControlFadeTime = (AcwTimeSpan)AcwTimeUsage.UseContextTimes;
                    break;

                default:
                    throw new ObvolinExpertPanelException("Unknown control time");
            }
        }

        /// <summary>
        /// Delay is assigned before fade, as two separate property assignments.
        /// </summary>
        [MenuAction("ResetFadeAndDelayToGlobalTime", typeof(VoidHandler))]
        public void ResetFadeAndDelayToGlobalTime()
        {
            this.ControlDelayTime = (AcwTimeSpan)AcwTimeUsage.UseContextTimes;
            this.ControlFadeTime = (AcwTimeSpan)AcwTimeUsage.UseContextTimes;
        }

        #endregion

        #endregion

        #endregion
        /// <summary>
        /// Runs its own cleanup only once, and only when disposing is true. With disposing false,
        /// nothing here runs, including the base call.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                try
                {
                    // Assigning null goes through the setter, which unhooks PaletteInfo_Updated
                    // from the current info.
                    this.SelectedPaletteInfo = null;

                    this.disposed = true;
                }
                finally
                {
                    // The base dispose runs in finally, so it still runs if the cleanup above
                    // throws.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Virtual, and read from the playback controller's TitanCueLibrary on each access. Both
        /// the fill and the time writes go through it.
        /// </summary>
        public virtual ICueLibrary CueLibrary { get { return this.playbackController.TitanCueLibrary; } }

        public override string XmlNodeName => "paletteEditor";
    }
}
