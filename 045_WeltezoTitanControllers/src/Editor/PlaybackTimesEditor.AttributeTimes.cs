/*
 * Lets menus view and edit per-attribute delay and fade times, for cue fixtures and for the
 * programmer selection. Changes to user settings are pushed into the speed and time converters.
 * Attribute menu lists are built from the fixtures in the context cue or the programmer selection,
 * keeping only controls whose group fits the edit-times mask and appending any stored times. The
 * context control's info events call FillAttributeTimes, which sets the shown delay and fade.
 * Programmer delay or fade changes become AttributeTimes records sent to the cue library, except
 * while FillingAttributeTimes is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// Handles editing of fixture attribute times for playbacks and all their cues.
    /// </summary>
    public partial class PlaybackTimesEditor : CueEditorItem, Weltezo.Titan.Controllers.Editor.Playbacks.IPlaybackSelectionClient
    {
        #region Event Handlers

        /// <summary>
        /// Only a chase handle refills its properties when the chase speed is incremented; other
        /// playback types are ignored.
        /// </summary>
        private void Chases_ChaseSpeedIncremented(object sender, EventArgs e)
        {
            if (SelectedPlayback is Handles.Custom.ChaseHandle)
            {
                FillPlaybackProperties(SelectedPlayback);
            }
        }

        private void UserSettingsTempoUnits_ValueChanged(object sender, EventArgs e)
        {
            SetConverterTempoUnits();
        }

        /// <summary>
        /// Applies the tempo units from the user settings to the speed converters and the selected chase.
        /// </summary>
        private void SetConverterTempoUnits()
        {
            // Reads the current tempo units by property path; the cast assumes the stored value is
            // a TempoUnitsSettings.
            TempoUnitsSettings tempoUnits = (TempoUnitsSettings)Provider.GetPropertyValue("UserSettings.TempoUnits");
            // Display and input speed converters get the same units, so shown and typed speeds use
            // one scale.
            speedConverter.OutputUnits = tempoUnits;
            speedInputConverter.OutputUnits = tempoUnits;
            // Refills the playback properties so values already shown are redrawn in the new
            // units.
            FillPlaybackProperties(SelectedPlayback);
            // Only a chase whose info is a ChaseStateInfo with a non-null ChaseInfo has its stored
            // speed rewritten; every other playback only gets the refill above.
            if (SelectedPlayback != null && SelectedPlayback is Handles.Custom.ChaseHandle && SelectedPlayback.Info != null)
            {
                ChaseStateInfo chaseInfo = SelectedPlayback.Info as ChaseStateInfo;
                if (chaseInfo != null && chaseInfo.ChaseInfo != null)
                {
                    chaseInfo.SpeedUnits = speedInputConverter.OutputUnits;
                    // The speed passes through the input converter, is turned into text and parsed
                    // back with float.Parse, which uses the current culture and throws
                    // FormatException if the text is not a number.
                    chaseInfo.Speed = float.Parse(speedInputConverter.Convert(PlaybackSpeed, (ConvertedActionParameter)null, null).ToString());
                    // Called only after both SpeedUnits and Speed have been assigned.
                    chaseInfo.OnSelfUpdated();
                }
            }
        }

        private void UserSettingsTimeCodeDisplayMode_ValueChanged(object sender, EventArgs e)
        {
            SetConvertesrTimeCodeDisplayMode();
        }

        /// <summary>
        /// Applies the time code display mode from the user settings to all time converters.
        /// </summary>
        private void SetConvertesrTimeCodeDisplayMode()
        {
            // The cast assumes the setting holds a bool. That one flag is stored on
            // TimeCodeDisplayMode and then given to every display/input converter pair below:
            // playback, cue, cue in, cue out, autoload, flash-out and group-release times.
            TimeCodeDisplayMode = (bool)Provider.GetPropertyValue("UserSettings.TimeCodeDisplayMode");
            timeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            timeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueInTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueInTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueOutTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            cueOutTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            autoloadTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            autoloadTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            flashOutTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            flashOutTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            playbackGroupReleaseTimeConverter.SetTimeCodeMode(TimeCodeDisplayMode);
            playbackGroupReleaseTimeInputConverter.SetTimeCodeMode(TimeCodeDisplayMode);
        }
        #endregion

        /// <summary>
        /// All instances of this menu provider are automatically registered at this root, so
        /// MenuAPI routing is able to updated and add menu items as approriate to each type
        /// of playback the we use this menu for.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers under the fixed root "Playbacks.Editor.Times"; the overload below does the
            // work.
            RegisterInterfaces("Playbacks.Editor.Times");
        }
        /// <summary>
        /// The common registration element for Playback Controls and Speeds
        /// </summary>
        protected virtual void RegisterInterfaces(string rootNamespace)
        {
            // The root is kept in a field before registration so the instance remembers which
            // namespace it serves.
            this.rootNamespace = rootNamespace;
            Provider.RegisterProvider(this, rootNamespace);
            // Event names are the root plus a suffix, e.g.
            // "Playbacks.Editor.Times.ControlTimesUpdated" when called from RegisterInterfaces().
            Provider.RegisterEvent(rootNamespace + ".ControlTimesUpdated");
            Provider.RegisterEvent(rootNamespace + ".SelectedCueChanged");
        }
        /// <summary>
        /// Resets the control delay and fade time properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Only the control delay and fade time values are reset here.
            controlDelayTime.Reset();
            controlFadeTime.Reset();
        }

        #region MenuActions

        [MenuAction("SetTimeToDisabled", typeof(StringHandler))]
        public void SetTimeToDisabled(string propertyName)
        {
            // Each of these three actions looks up the property by name and replaces the value
            // only if it currently holds an AcwTimeSpan.
            ActionParameter p = Provider.GetProperty(propertyName);
            // The test is on the current value, so a property whose value is null or of another
            // type throws InvalidOperationException naming the property.
            if (p.Value is AcwTimeSpan)
                p.Value = AcwTimeSpan.Disabled;
            else
                throw new InvalidOperationException(string.Format("The property '{0}' is not an AcwTimeSpan property.", propertyName));
        }
        [MenuAction("SetTimeToGlobal", typeof(StringHandler))]
        public void SetTimeToGlobal(string propertyName)
        {
            ActionParameter p = Provider.GetProperty(propertyName);
            if (p.Value is AcwTimeSpan)
                p.Value = AcwTimeSpan.Global;
            else
                throw new InvalidOperationException(string.Format("The property '{0}' is not an AcwTimeSpan property.", propertyName));
        }
        [MenuAction("SetTimeToNotUsed", typeof(StringHandler))]
        public void SetTimeToNotUsed(string propertyName)
        {
            ActionParameter p = Provider.GetProperty(propertyName);
            if (p.Value is AcwTimeSpan)
                p.Value = AcwTimeSpan.NotUsed;
            else
                throw new InvalidOperationException(string.Format("The property '{0}' is not an AcwTimeSpan property.", propertyName));
        }

        /// <summary>
        /// The attribute mask used when editing times.
        /// </summary>
        public AcwRecordMask EditTimesAttributeGroup
        {
            // Looked up from Masks on every read, so a change to the mask behind EditTimesMaskId
            // shows up on the next read.
            get { return Masks.GetAcwAttributeMask(PlaybackController.EditTimesMaskId); }
        }

        /// <summary>
        /// Generates menu items for the attribute dropdowns.
        /// </summary>
        /// <remarks>
        /// This is because Title currently has no fixture library and we need to use what is in the
        /// current cue to work out what attributes are in use.
        ///
        /// This is also the reason why it is not possible to add attribute times to attributes
        /// that are not used in the cue that is being editted.
        /// </remarks>
        [MenuAction("AttributeList", typeof(MenuItemsHandler))]
        public List<MenuItem> AttributeMenuList()
        {
            // Stays empty when there is no context cue, so the menu shows no attributes.
            List<MenuItem> menuList = new List<MenuItem>();
            if (ContextCueInfo != null)
            {
                // Collects unique controls across every fixture key in the context cue.
                List<FixtureControlStateInfo> allControls = Fixtures.GetAllUniqueControls(ContextCueInfo.Fixtures.Keys);

                List<FixtureControlStateInfo> sortedControls = new List<FixtureControlStateInfo>();
                // A control is kept only if all bits of its group lie inside maskToTest: group &
                // mask == group. A group with a bit outside the mask loses that bit in the AND and
                // is dropped. A group of zero bits always passes. ChannelControl is added, so a
                // control whose group is exactly ChannelControl passes whatever the edit-times
                // mask holds.
                AcwRecordMask maskToTest = this.EditTimesAttributeGroup | AcwRecordMask.ChannelControl;
                sortedControls.AddRange(allControls.Where(att => (att.ControlInfo.Group & maskToTest) == att.ControlInfo.Group));
                foreach (FixtureControlStateInfo controlInfo in sortedControls)
                {
                    string menuItemDescription = controlInfo.ControlInfo.Name;
                    // Times come from the context cue handle's info. Null means the fixture or
                    // control is not in that cue, and then the description is just the control
                    // name.
                    AttributeTimes times = GetAttributeTimes(ContextCueHandle.Info, controlInfo.FixtureId, controlInfo.ControlInfo.Id);
                    if (times != null)
                        menuItemDescription += "\n" + times.ToString(true, true, false, false);

                    // The control id as text is the item key, the name is the title, and the
                    // description may hold a second times line.
                    var item = new MenuItem(
                                    controlInfo.ControlInfo.Id.ToString(),
                                    controlInfo.ControlInfo.Name,
                                    menuItemDescription);
                    // The control info is stored in Tag so SetSelectedControl can rebuild the
                    // selection from the chosen item.
                    item.Tag = controlInfo;
                    menuList.Add(item);
                }
            }
            return menuList;
        }

        /// <summary>
        /// Walks cue info to fixture by id, then to control by id. It returns null at the first
        /// missing or null link instead of throwing, so callers only need a null check.
        /// </summary>
        private AttributeTimes GetAttributeTimes(PlaybackCueStateInfo playCueInfo, int fixtureId, int controlId)
        {
            if (playCueInfo != null && playCueInfo.Fixtures != null)
            {
                PlaybackCueFixtureHandle fixture = null;
                if (playCueInfo.Fixtures.TryGetValue(fixtureId, out fixture) && fixture != null && fixture.Info != null)
                {
                    PlaybackCueControlStateInfo control = null;
                    if (fixture.Info.ControlMap.TryGetValue(controlId, out control) && control != null && control.ControlInfo != null)
                    {
                        return control.ControlInfo.Times;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same mask filter as AttributeMenuList, but the controls come from the fixtures
        /// selected in the programmer, and times are read from the programmer's cue.
        /// </summary>
        [MenuAction("ProgrammerTimeAttributeList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgrammerTimeAttributeList()
        {
            List<MenuItem> menuList = new List<MenuItem>();
            List<FixtureControlStateInfo> allControls = Fixtures.GetAllUniqueControls(
                this.Playbacks.ContextProgrammerSelection.SelectedFixtures.Select(i => i.FixtureId));
            List<FixtureControlStateInfo> sortedControls = new List<FixtureControlStateInfo>();
            AcwRecordMask maskToTest = this.EditTimesAttributeGroup | AcwRecordMask.ChannelControl;
            sortedControls.AddRange(allControls.Where(att => (att.ControlInfo.Group & maskToTest) == att.ControlInfo.Group));

            PlaybackCueStateInfo cueInfo = this.Playbacks.Programmers.GetProgrammerCueHandle().Info;
            // One fixture id, the programmer's context fixture, is used for every row. So each
            // row's times and highlight reflect that fixture only, even when more fixtures are
            // selected.
            int fixtureId = this.Playbacks.ContextProgrammerSelection.ContextFixtureId;
            foreach (FixtureControlStateInfo controlInfo in sortedControls)
            {
                string menuItemDescription = controlInfo.ControlInfo.Name;
                int controlId = controlInfo.ControlInfo.Id;
                AttributeTimes times = GetAttributeTimes(cueInfo, fixtureId, controlId);
                if (times != null)
                    menuItemDescription += "\n" + times.ToString(true, true, false, false);

                var item = new MenuItem(
                                controlInfo.ControlInfo.Id.ToString(),
                                controlInfo.ControlInfo.Name,
                                menuItemDescription);
                item.Tag = controlInfo;
                // Selecting the item runs two scripts. The first switches
                // Programmer.Times.CommandMode off, and the second routes the description back to
                // UpdateCaptionTextString as the caption.
                MenuEvent eventAction = new MenuEvent();
                eventAction.EventTrigger = MenuEventTypes.OnSelect;
                eventAction.Script = "ActionScript.SetProperty.Boolean(\"Programmer.Times.CommandMode\", false)";
                item.AddEvent(eventAction);

                MenuEvent eventAction2 = new MenuEvent();
                eventAction2.EventTrigger = MenuEventTypes.OnSelect;
                // The description, including the times line when there is one, becomes the caption
                // text on select.
                eventAction2.Script = "Playbacks.Editor.Times.UpdateCaptionTextString(\"" + menuItemDescription + "\")";
                item.AddEvent(eventAction2);

                // Highlighted only when times exist for this control and hold a delay or a fade
                // time.
                if (times != null)
                {
                    if (times.HasDelayTime || times.HasFadeTime)
                    {
                        item.Highlight = true;
                    }
                }

                menuList.Add(item);
            }
            return menuList;
        }

        /// <summary>
        /// Wraps the tagged control info in a ControlTime. Only its control id and name are then
        /// used: the id selects the control in the cue fixture selection and the name becomes
        /// EditControlName. A null Tag does nothing.
        /// </summary>
        [MenuAction("SetSelectedControl", typeof(MenuItemHandler))]
        public void SetSelectedControl(MenuItem menuItem)
        {
            ControlTime control = null;
            if (menuItem.Tag != null)
            {
                control = new ControlTime(menuItem.Tag as FixtureControlStateInfo, ControlTimes.Fade);
            }
            if (control != null)
            {
                int attributeId = control.Control.ControlInfo.Id;
                CueFixtureSelection.SetSelectedControl(attributeId);
                EditControlName = control.Control.ControlInfo.Name;
            }
        }

        /// <summary>
        /// Same as SetSelectedControl, but the id is selected in the programmer selection instead
        /// of the cue fixture selection.
        /// </summary>
        [MenuAction("SetSelectedProgrammerControl", typeof(MenuItemHandler))]
        public void SetSelectedProgrammerControl(MenuItem menuItem)
        {
            ControlTime control = null;
            if (menuItem.Tag != null)
            {
                control = new ControlTime(menuItem.Tag as FixtureControlStateInfo, ControlTimes.Fade);
            }
            if (control != null)
            {
                int attributeId = control.Control.ControlInfo.Id;
                this.Playbacks.ContextProgrammerSelection.SetSelectedControl(attributeId);
                EditControlName = control.Control.ControlInfo.Name;
            }
        }

        /// <summary>
        /// Selects by id, then reads the name back from the selection's ContextControl. This needs
        /// the selection to have a context control with info after the call.
        /// </summary>
        [MenuAction("SetSelectedProgrammerControlId", typeof(IntHandler))]
        public void SetSelectedProgrammerControl(int controlId)
        {
            this.Playbacks.ContextProgrammerSelection.SetSelectedControl(controlId);
            EditControlName = this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Name;
        }



        /// <summary>
        /// Group selections go to the cue fixture selection; the two actions below use the All and
        /// None masks.
        /// </summary>
        [MenuAction("SetSelectedGroup", typeof(GroupMaskHandler))]
        public void SetSelectedGroup(AcwRecordMask group)
        {
            CueFixtureSelection.SetSelectedGroup(group);
        }
        [MenuAction("SetSelectedGroupAll", typeof(VoidHandler))]
        public void SetSelectedGroupAll()
        {
            CueFixtureSelection.SetSelectedGroup(AcwRecordMask.All);
        }
        [MenuAction("SetSelectedGroupEmpty")]
        public void SetSelectedGroupEmpty()
        {
            CueFixtureSelection.SetSelectedGroup(AcwRecordMask.None);
        }

        #endregion

        #region Properties

        /// <summary>
        /// These properties pass through to the Value of their backing fields.
        /// </summary>
        public ControlTimes ActiveControlTime
        {
            get { return this.activeControlTime.Value; }
            set { this.activeControlTime.Value = value; }
        }
        public string EditControlName
        {
            get { return this.editControlName.Value; }
            set { this.editControlName.Value = value; }
        }

        /// <summary>
        /// Acts only when the handle really changes.
        /// </summary>
        public FixtureControlHandle ContextControlHandle
        {
            get { return contextControlHandle; }
            set
            {
                if (contextControlHandle != value)
                {
                    // The context info comes from the new handle's Info, or is null if that is not
                    // a PlaybackCueControlStateInfo, or is null when the handle is null. The edit
                    // script token is then cleared.
                    contextControlHandle = value;
                    if (ContextControlHandle != null)
                        ContextControlInfo = contextControlHandle.Info as PlaybackCueControlStateInfo;
                    else
                        ContextControlInfo = null;
                    // Reset the edit token because the fader selection has changed
                    this.Session.ClearPropertyEditScriptToken();
                }
            }
        }
        /// <summary>
        /// Acts only when the info changes.
        /// </summary>
        protected PlaybackCueControlStateInfo ContextControlInfo
        {
            get { return contextControlInfo; }
            set
            {
                if (contextControlInfo != value)
                {
                    if (contextControlInfo != null)
                    {
                        // Both events are detached from the old info before it is replaced, so an
                        // info that is no longer in context stops calling FillAttributeTimes.
                        contextControlInfo.SelfUpdated -= new EventHandler(contextControlInfo_SelfUpdated);
                        // So we get the property changed events even on collection item updates
                        contextControlInfo.Updated -= new EventHandler(contextControlInfo_SelfUpdated);
                    }
                    contextControlInfo = value;
                    if (contextControlInfo != null)
                    {
                        // Both events on the new info route to the same handler, so an update from
                        // either one refills the times.
                        contextControlInfo.SelfUpdated += new EventHandler(contextControlInfo_SelfUpdated);
                        // So we get the property changed events even on collection item updates
                        contextControlInfo.Updated += new EventHandler(contextControlInfo_SelfUpdated);
                    }
                    // Runs even when the new info is null, which resets the shown delay and fade
                    // to the default.
                    FillAttributeTimes();
                }
            }
        }

        /// <summary>
        /// Called when the info of the context control is updated.
        /// </summary>
        void contextControlInfo_SelfUpdated(object sender, EventArgs e)
        {
            FillAttributeTimes();
        }

        /// <summary>
        /// Fills the attribute times for the current context control.
        /// <remarks>When editing groups the attribute times are filled from all selected fixtures for the edited attribute group</remarks>
        /// </summary>
        [MenuAction("FillAttributeTimes", typeof(VoidHandler))]
        public void FillAttributeTimes()
        {
            // The finally block clears the flag even if a lookup throws, so the programmer time
            // handlers are not left blocked.
            try
            {
                // While this flag is set, the programmer delay and fade change handlers return
                // early instead of writing times back to the cue library.
                FillingAttributeTimes = true;
                List<AttributeTimes> sharedTimes = new List<AttributeTimes>();

                if (ContextControlInfo != null)
                {
                    if (EditingGroups)
                    {
                        // In group mode, asks the cue library for the times of every selected
                        // fixture in the context cue, limited to the edit-times attribute group.
                        sharedTimes = CueLibrary.GetCueAttributeGroupTimes(ContextCueHandle.CueId, CueFixtureSelection.SelectedFixtures.Select(item => item.FixtureId).ToList(), EditTimesAttributeGroup);
                    }
                    else
                    {
                        // In single-control mode, the list holds just this control's times, which
                        // may be null; null entries are skipped below.
                        sharedTimes.Add(ContextControlInfo.ControlInfo.Times);
                    }

                    // Set the control name to force a refresh of the attribute times
                    EditControlName = ContextControlInfo.ControlInfo.Name;
                }
                // The first entry with a delay wins. For selected fixtures with [no delay, 1s,
                // 3s], 1s is shown. When no entry has a delay, or there is no context control so
                // the list is empty, the value falls back to the cast _2Seconds_Default.
                AttributeTimes sharedDelays = sharedTimes.FirstOrDefault(item => item != null && item.Delay != null);
                ControlDelayTime = sharedDelays != null ? sharedDelays.Delay.Time : (AcwTimeSpan)AcwTimeUsage._2Seconds_Default;
                // Fade is chosen on its own, so the shown delay and fade can come from different
                // fixtures.
                AttributeTimes sharedFades = sharedTimes.FirstOrDefault(item => item != null && item.Fade != null);
                ControlFadeTime = sharedFades != null ? sharedFades.Fade.Time : (AcwTimeSpan)AcwTimeUsage._2Seconds_Default;
            }
            finally
            {
                FillingAttributeTimes = false;
            }
        }
        #region Selection Model Changed
        private void selection_FirstSelectedChanged(object sender, EventArgs e)
        {
            // Follows the cue fixture selection: its context control becomes this editor's context
            // control handle, which chains through to the info and the refill.
            ContextControlHandle = CueFixtureSelection.ContextControl;
        }
        #endregion
        bool FillingAttributeTimes
        {
            get { return changingGroups; }
            set { changingGroups = value; }
        }

        public string CaptionText
        {
            get { return this.captionText.Value; }
            set { this.captionText.Value = value; }
        }
        [MenuAction("UpdateCaptionText", typeof(IntHandler))]
        public void UpdateCaptionText(int groupIndex)
        {
            // groupIndex is zero-based and becomes a bank value one higher, e.g. index 0 gives
            // bank 1. The mask's name is parsed back into an AcwRecordMask for its description;
            // Enum.Parse throws ArgumentException if the name is not a member.
            string maskName = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)(groupIndex + 1)).ToString();
            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), maskName));
        }
        [MenuAction("UpdateCaptionTextFromMask", typeof(IndexHandler))]
        public void UpdateCaptionTextFromMask(int groupIndex)
        {
            // Here the index is cast straight to a mask value, with no offset.
            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)groupIndex);
        }
        [MenuAction("UpdateCaptionTextString", typeof(StringHandler))]
        public void UpdateCaptionTextString(string stringText)
        {
            // Sets the caption text exactly as given; ProgrammerTimeAttributeList uses this path
            // for its caption scripts.
            CaptionText = stringText;
        }
        public bool EditingGroups
        {
            get { return this.editingGroups.Value; }
            set { this.editingGroups.Value = value; }
        }
        public bool ProgrammerEditingGroups
        {
            get { return this.programmerEditingGroups.Value; }
            set { this.programmerEditingGroups.Value = value; }
        }

        public AcwTimeSpan ProgrammerControlDelayTime
        {
            get { return programmerControlDelayTime.Value; }
            set
            {
                programmerControlDelayTime.Value = value;
                // The changed flag follows the value: any value other than AcwTimeSpan.Default
                // sets it, and setting Default clears it.
                ProgrammerControlDelayTimeChanged = programmerControlDelayTime.Value != AcwTimeSpan.Default;
            }
        }
        public bool ProgrammerControlDelayTimeChanged
        {
            get { return programmerControlDelayTimeChanged.Value; }
            set
            {
                programmerControlDelayTimeChanged.Value = value;
            }
        }


        [MenuPropertyChanged("Programmer.ControlDelayTime", "Set Attribute Delay Time")]
        private void ProgrammerControlDelayTime_ValueChanged(object sender, EventArgs args)
        {
            // Skipped during FillAttributeTimes, so refreshing the display is not written back as
            // an edit.
            if (FillingAttributeTimes)
                return;
            List<AttributeTimes> timesToSet = new List<AttributeTimes>();
            // In group mode, each selected fixture gets one AttributeTimes for the whole
            // edit-times mask, and all of them share the same delay object.
            if (ProgrammerEditingGroups)
            {
                AttributeTime delay = new AttributeTime(ProgrammerControlDelayTime);
                AcwRecordMask mask = this.EditTimesAttributeGroup;
                timesToSet.AddRange(
                    this.Playbacks.ContextProgrammerSelection.SelectedFixtures
                    .Select(fixtureHandle =>
                        new AttributeTimes(
                            this.Playbacks.Programmers.CurrentProgrammerIds,
                            fixtureHandle.TitanId,
                            mask)
                        {
                            Delay = delay
                        }));
            }
            else
            {
                // Otherwise each selected control gets its own AttributeTimes, keyed by programmer
                // ids, fixture id and control id.
                foreach (var controlHandle in this.Playbacks.ContextProgrammerSelection.SelectedControls)
                {
                    AttributeTimes times = new AttributeTimes(
                        this.Playbacks.Programmers.CurrentProgrammerIds,
                        controlHandle.FixtureId,
                        controlHandle.ControlId);
                    times.Delay = new AttributeTime(ProgrammerControlDelayTime);
                    timesToSet.Add(times);
                }
            }
            // All records go in one call with an edit token built from the programmer cue id and
            // the key "Delay", together with the programmer output stream and this session's
            // client id.
            CueLibrary.SetCueAttributeTimes(
                this.Session.CreatePropertyEditToken(this.Playbacks.Programmers.CurrentProgrammerIds.CueId, "Delay", null),
                timesToSet,
                this.Playbacks.Programmers.ABOutputStream,
                this.Session.ClientId);

            // Set true after every write, so unlike the setter, a delay set back to Default still
            // counts as changed here.
            ProgrammerControlDelayTimeChanged = true;
            // Flags the programmer selection to start a new selection after the times have been
            // written.
            this.Playbacks.ContextProgrammerSelection.StartNewSelection = true;
        }

        [MenuAction("Programmer.SetControlDelayTimeOff", typeof(VoidHandler))]
        public void SetProgrammerControlDelayTimeOff()
        {
            // Only reassigns when the type changes, and keeps the time through TimeOrDefault, so
            // repeated Off or On calls do not fire the setter again.
            if (ProgrammerControlDelayTime.TimeType != AcwTimeUsage.Off)
                ProgrammerControlDelayTime = new AcwTimeSpan(AcwTimeUsage.Off, ProgrammerControlDelayTime.TimeOrDefault);
        }
        [MenuAction("Programmer.SetControlDelayTimeOn", typeof(VoidHandler))]
        public void SetProgrammerControlDelayTimeOn()
        {
            if (ProgrammerControlDelayTime.TimeType != AcwTimeUsage.On)
                ProgrammerControlDelayTime = new AcwTimeSpan(AcwTimeUsage.On, ProgrammerControlDelayTime.TimeOrDefault);
        }

        /// <summary>
        /// Mirrors ProgrammerControlDelayTime for the fade time, with its own changed flag.
        /// </summary>
        public AcwTimeSpan ProgrammerControlFadeTime
        {
            get { return programmerControlFadeTime.Value; }
            set
            {
                programmerControlFadeTime.Value = value;
                ProgrammerControlFadeTimeChanged = programmerControlFadeTime.Value != AcwTimeSpan.Default;
            }
        }
        public bool ProgrammerControlFadeTimeChanged
        {
            get { return programmerControlFadeTimeChanged.Value; }
            set
            {
                programmerControlFadeTimeChanged.Value = value;
            }
        }

        [MenuPropertyChanged("Programmer.ControlFadeTime", "Set Attribute Fade Time")]
        private void ProgrammerControlFadeTime_ValueChanged(object sender, EventArgs args)
        {
            // Fade follows the same flow as the delay handler above: skip while filling, build
            // records per fixture in group mode or per control otherwise, send them in one call,
            // then mark changed.
            if (FillingAttributeTimes)
                return;

            List<AttributeTimes> timesToSet = new List<AttributeTimes>();
            if (ProgrammerEditingGroups)
            {
                AttributeTime fade = new AttributeTime(ProgrammerControlFadeTime);
                AcwRecordMask mask = this.EditTimesAttributeGroup;
                timesToSet.AddRange(
                    this.Playbacks.ContextProgrammerSelection.SelectedFixtures
                    .Select(fixtureHandle =>
                        new AttributeTimes(
                            this.Playbacks.Programmers.CurrentProgrammerIds,
                            fixtureHandle.TitanId,
                            mask)
                        {
                            Fade = fade
                        }));
            }
            else
            {
                foreach (var controlHandle in this.Playbacks.ContextProgrammerSelection.SelectedControls)
                {
                    AttributeTimes times = new AttributeTimes(
                        this.Playbacks.Programmers.CurrentProgrammerIds,
                        controlHandle.FixtureId,
                        controlHandle.ControlId);
                    times.Fade = new AttributeTime(ProgrammerControlFadeTime);
                    timesToSet.Add(times);
                }
            }
            // Fade edits use the token key "Fade", which keeps them apart from delay edits on the
            // same programmer cue.
            CueLibrary.SetCueAttributeTimes(
            this.Session.CreatePropertyEditToken(this.Playbacks.Programmers.CurrentProgrammerIds.CueId, "Fade", null),
            timesToSet,
            this.Playbacks.Programmers.ABOutputStream,
            this.Session.ClientId);

            ProgrammerControlFadeTimeChanged = true;
            this.Playbacks.ContextProgrammerSelection.StartNewSelection = true;
        }

        [MenuAction("Programmer.SetControlFadeTimeOff", typeof(VoidHandler))]
        public void SetProgrammerControlFadeTimeOff()
        {
            // Same Off/On switching as for the delay time: the stored time is kept and only the
            // usage type changes.
            if (this.ProgrammerControlFadeTime.TimeType != AcwTimeUsage.Off)
                ProgrammerControlFadeTime = new AcwTimeSpan(AcwTimeUsage.Off, ProgrammerControlFadeTime.TimeOrDefault);
        }
        [MenuAction("Programmer.SetControlFadeTimeOn", typeof(VoidHandler))]
        public void SetProgrammerControlFadeTimeOn()
        {
            if (ProgrammerControlFadeTime.TimeType != AcwTimeUsage.On)
                ProgrammerControlFadeTime = new AcwTimeSpan(AcwTimeUsage.On, ProgrammerControlFadeTime.TimeOrDefault);
        }
        #endregion
    }
}
