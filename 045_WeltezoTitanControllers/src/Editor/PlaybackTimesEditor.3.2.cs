/*
 * Edits the delay and fade times of lighting attributes for the context cue and for the
 * programmer, and keeps the time and tempo display converters in step with user settings. Menu
 * actions list the controls of the selected fixtures, keeping those that fall within the
 * edit-times mask plus Dimmer, and selecting an item pushes its control id into a selection.
 * Setting the context control handle swaps the watched control info, which re-subscribes its
 * update events and calls FillAttributeTimes to load delay and fade values for display. The
 * programmer delay and fade change handlers build AttributeTimes lists and send them in one call
 * to the cue library, but return early while FillingAttributeTimes is set. RegisterInterfaces must
 * run first so the provider and its event exist under the root namespace.
 */
namespace Weltezo.Titan.Controllers.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;

    using Weltezo.Menus;

    using Weltezo.Titan.Controllers.Editor.Playbacks;
    using Weltezo.Titan.Controllers.Handles.Acw;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;

    using Weltezo.Acw.Titan;


    public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
    {
        #region Times

        /// <summary>
        /// Runs when the tempo units user setting changes and reapplies the new units to the
        /// converters.
        /// </summary>
        private void UserSettingsTempoUnits_ValueChanged(object sender, EventArgs e) 
        {
            this.SetConverterTempoUnits();
        }

        private void SetConverterTempoUnits() 
        {
            // The setting is read by its string path through Provider; the direct cast throws if
            // the stored value is not a TempoUnitsSettings.
            TempoUnitsSettings tempoUnits = (TempoUnitsSettings)Provider.GetPropertyValue("UserSettings.TempoUnits");

            // The display converter and the input converter get the same units, so shown speeds
            // and typed speeds are read in one unit.
            this.speedConverter.OutputUnits = tempoUnits;
            this.speedInputConverter.OutputUnits = tempoUnits;
        }

        private void UserSettingsTimeCodeDisplayMode_ValueChanged(object sender, EventArgs e) 
        {
            // Runs when the time code display mode setting changes and pushes the new mode to
            // every time converter.
            this.SetConvertesrTimeCodeDisplayMode();
            
        }

        private void SetConvertesrTimeCodeDisplayMode() 
        {
            // The mode is stored in TimeCodeDisplayMode first and every converter pair below reads
            // that stored value; the (bool) cast throws if the setting is null or not a bool.
            this.TimeCodeDisplayMode = (bool)Provider.GetPropertyValue("UserSettings.TimeCodeDisplayMode");
            // Each kind of time (time, cue, cue in, cue out, autoload, flash out) has a display
            // converter and an input converter, and both are switched together so typed and shown
            // values use the same format.
            this.timeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.timeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);

            this.cueTimeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.cueTimeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);


            this.cueInTimeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.cueInTimeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);


            this.cueOutTimeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.cueOutTimeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);

            this.autoloadTimeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.autoloadTimeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);

            this.flashOutTimeConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);
            this.flashOutTimeInputConverter.SetTimeCodeMode(this.TimeCodeDisplayMode);

        }

        #endregion

        #region Registration

        /// <summary>
        /// Registers this instance.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Uses the default root "Playbacks.Editor.Times"; derived classes can call the virtual
            // overload with another root.
            this.RegisterInterfaces("Playbacks.Editor.Times");
        }

        /// <summary>
        /// Registers this instance.
        /// </summary>
        protected virtual void RegisterInterfaces(string rootNamespace)
        {
            // The provider and its event are both registered under the same root, so the default
            // root gives the event name "Playbacks.Editor.Times.ControlTimesUpdated".
            this.rootNamespace = rootNamespace;
            this.Provider.RegisterProvider(this, rootNamespace);

            this.Provider.RegisterEvent(rootNamespace + ".ControlTimesUpdated");
        }

        protected override void RefreshProperties()
        {
            // On property refresh the delay and fade time holders are both reset together.
            this.controlDelayTime.Reset();
            this.controlFadeTime.Reset();
        }

        [MenuAction("SetTimeToDisabled", typeof(StringHandler))]
        public void SetTimeToDisabled(string propertyName)
        {
            // The property is looked up by name through Provider, and its current value is
            // type-checked before the write.
            ActionParameter timeProperty = this.Provider.GetProperty(propertyName);

            // A property whose value is not an AcwTimeSpan is refused with an
            // InvalidOperationException naming it, instead of being overwritten.
            if (!(timeProperty.Value is AcwTimeSpan))
            {
                throw new InvalidOperationException(string.Format("The property '{0}' is not an AcwTimeSpan property.", propertyName));
            }
            // Writes the Disabled marker as the new time value.
            timeProperty.Value = AcwTimeSpan.Disabled;
        }

        [MenuAction("SetTimeToGlobal",typeof(StringHandler))]
        public void SetTimeToGlobal(string propertyName)
        {
            // Same lookup and check as SetTimeToDisabled, but writes the Global marker instead.
            ActionParameter timeProperty = this.Provider.GetProperty(propertyName);

            if (!(timeProperty.Value is AcwTimeSpan))
            {
                throw new InvalidOperationException(string.Format("The property '{0}' is not an AcwTimeSpan property.", propertyName));
            }
            timeProperty.Value = AcwTimeSpan.Global;
        }


        public AcwRecordMask EditTimesAttributeGroup
        {
            get
            {
                // The mask is read from Masks on every get, using the playback controller's
                // edit-times mask id, so callers always see its current value.
                return Masks.GetAcwAttributeMask(PlaybackController.EditTimesMaskId);
            }
        }

        #endregion


        [MenuAction("AttributeList", typeof(MenuItemsHandler))]
        public List<MenuItem> AttributeMenuList()
        {
            // Stays empty when there is no context cue, so the menu then shows no items.
            List<MenuItem> returnValue = new List<MenuItem>();

            if (this.ContextCueInfo != null)
            {
                // Collects the unique controls across every fixture id in the context cue.
                List<FixtureControlStateInfo> allControls = this.Fixtures.GetAllUniqueControls(this.ContextCueInfo.Fixtures.Keys);

                List<FixtureControlStateInfo> controls = new List<FixtureControlStateInfo>();

                AcwRecordMask maskToTest = this.EditTimesAttributeGroup;

                // Dimmer is OR-ed in so dimmer controls are listed even when the edit-times mask
                // lacks that bit.
                maskToTest |= AcwRecordMask.Dimmer;

                // HasFlag keeps a control only when every bit of its attribute mask is set in
                // maskToTest, so a control whose mask has one bit outside it is dropped; a control
                // whose mask is zero always passes.
                controls.AddRange(allControls.Where(i => maskToTest.HasFlag(i.ControlInfo.AttributeMask)));

                foreach (FixtureControlStateInfo info in controls)
                {
                    string caption = info.ControlInfo.Name;

                    // Looks up this control's times for its own fixture in the context cue; a null
                    // result leaves the caption as the name alone.
                    AttributeTimes times = this.GetAttributeTimes(this.ContextCueHandle.Info, info.FixtureId, info.ControlInfo.Id);

                    if (times != null)
                    {
                        // Adds the times text as a second caption line, using the same ToString
                        // flags as the programmer list so both menus format times alike.
                        caption += "\n" + times.ToString(true, true, false, false);
                    }

                    // The control id as a string identifies the item, with the plain name and the
                    // two-line caption.
                    MenuItem item = new MenuItem(info.ControlInfo.Id.ToString(),
                                                info.ControlInfo.Name,
                                                caption);

                    // The control info rides on the item so SetSelectedControl and
                    // SetSelectedProgrammerControl can recover it when the item is picked.
                    item.Tag = info;

                    returnValue.Add(item);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Walks from the cue's fixture map to the fixture's control map and returns the control's
        /// times, or null at the first missing key or null link (cue info, fixture map, fixture,
        /// fixture info, control, control info).
        /// </summary>
        private AttributeTimes GetAttributeTimes(PlaybackCueStateInfo playCueInfo, int fixtureId, int controlId)
        {
            if (playCueInfo != null && playCueInfo.Fixtures != null)
            {
                PlaybackCueFixtureHandle fixture = null;

                if (playCueInfo.Fixtures.TryGetValue(fixtureId, out fixture))
                {
                    if (fixture != null && fixture.Info != null)
                    {
                        PlaybackCueControlStateInfo info = null;

                        if (fixture.Info.ControlMap.TryGetValue(controlId, out info))
                        {
                            if (info != null && info.ControlInfo != null)
                            {
                                return info.ControlInfo.Times;
                            }
                        }

                    }
                }
            }

            return null;
        }

        [MenuAction("ProgrammerTimeAttributeList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgrammerTimeAttributeList()
        {
            List<MenuItem> returnValue = new List<MenuItem>();

            // Lists the unique controls of the fixtures selected in the context programmer
            // selection rather than those of a cue.
            List<FixtureControlStateInfo> allControls = this.Fixtures.GetAllUniqueControls(this.Playbacks.ContextProgrammerSelection.SelectedFixtures.Select(i => i.FixtureId));

            List<FixtureControlStateInfo> controls = new List<FixtureControlStateInfo>();

            AcwRecordMask maskToTest = this.EditTimesAttributeGroup;

            maskToTest |= AcwRecordMask.Dimmer;

            // Same mask filter as AttributeMenuList: edit-times mask plus Dimmer, and a control
            // passes only when all its mask bits are inside.
            controls.AddRange(allControls.Where(i => maskToTest.HasFlag(i.ControlInfo.AttributeMask)));

            // Times come from the programmer cue handle's info, not from the context cue.
            PlaybackCueStateInfo info = this.Playbacks.Programmers.GetProgrammerCueHandle().Info;

            // Every listed control looks up its times on this one context fixture, so the captions
            // show that fixture's times even when several fixtures are selected.
            int fixtureContextId = this.Playbacks.ContextProgrammerSelection.ContextFixtureId;

            foreach (FixtureControlStateInfo item in controls)
            {
                string caption = item.ControlInfo.Name;
                
                int itemId = item.ControlInfo.Id;

                AttributeTimes times = this.GetAttributeTimes(info, fixtureContextId, itemId);

                if (times != null)
                {
                    caption += "\n" + times.ToString(true, true, false, false);
                }

                MenuItem menuItem = new MenuItem(item.ControlInfo.Id.ToString(),
                                            item.ControlInfo.Name,
                                            caption);

                menuItem.Tag = item;

                MenuEvent setCommandModeFalse = new MenuEvent();
                setCommandModeFalse.EventTrigger = Menus.MenuEventTypes.OnChange;
                // When the item changes, this script switches the programmer's times command mode
                // off.
                setCommandModeFalse.Script = "ActionScript.SetProperty.Boolean(\"Programmer.Times.CommandMode\", false)";

                menuItem.AddEvent(setCommandModeFalse);

                MenuEvent fillAttributeTimes = new MenuEvent();
                fillAttributeTimes.EventTrigger = Menus.MenuEventTypes.OnChange;
                // A second on-change script sends this item's caption text to
                // UpdateCaptionTextString under the default "Playbacks.Editor.Times" root.
                fillAttributeTimes.Script = "Playbacks.Editor.Times.UpdateCaptionTextString(\"" + caption + "\")";

                menuItem.AddEvent(fillAttributeTimes);

                // The item is highlighted only when times exist and carry a delay or a fade.
                if (times != null)
                {
                    if (times.HasDelayTime || times.HasFadeTime)
                    {
                        menuItem.Highlight = true;
                    }
                }

                returnValue.Add(menuItem);
            }

            return returnValue;
        }


        [MenuAction("SetSelectedControl", typeof(MenuItemHandler))]
        public void SetSelectedControl(MenuItem menuItem)
        {
            ControlTime controlTime = null;

            // The ControlTime is built only to reach the control's info from the item's Tag; an
            // item with no Tag changes nothing.
            if (menuItem.Tag != null)
            {
                controlTime = new ControlTime(menuItem.Tag as FixtureControlStateInfo, ControlTimes.Fade);
            }

            if (controlTime != null)
            {
                int controlId = controlTime.Control.ControlInfo.Id;

                // The context cue's fixture selection gets the control id, and the control's name
                // is shown as the edited control.
                this.CueFixtureSelection.SetSelectedControl(controlId);

                this.EditControlName = controlTime.Control.ControlInfo.Name;
            }
        }

        [MenuAction("SetSelectedProgrammerControl", typeof(MenuItemHandler))]
        public void SetSelectedProgrammerControl(MenuItem menuItem)
        {
            ControlTime controlTime = null;

            if (menuItem.Tag != null)
            {
                controlTime = new ControlTime(menuItem.Tag as FixtureControlStateInfo, ControlTimes.Fade);
            }

            if (controlTime != null)
            {
                int controlId = controlTime.Control.ControlInfo.Id;

                // Same as SetSelectedControl, but the id goes to the context programmer selection.
                this.Playbacks.ContextProgrammerSelection.SetSelectedControl(controlId);

                this.EditControlName = controlTime.Control.ControlInfo.Name;
            }
        }

        [MenuAction("SetSelectedProgrammerControlId", typeof(IntHandler))]
        public void SetSelectedProgrammerControl(int controlId)
        {
            // The name is read back from the selection's context control after the call, so it
            // relies on SetSelectedControl having updated ContextControl.
            this.Playbacks.ContextProgrammerSelection.SetSelectedControl(controlId);

            this.EditControlName = this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Name;
        }

        [MenuAction("SetSelectedGroup", typeof(GroupMaskHandler))]
        public void SetSelectedGroup(AcwRecordMask group)
        {
            // Selects by attribute group mask; the two helpers below pass the full mask (All) and
            // the empty mask (None).
            this.CueFixtureSelection.SetSelectedGroup(group);
        }

        [MenuAction("SetSelectedGroupAll", typeof(VoidHandler))]
        public void SetSelectedGroupAll()
        {
            this.CueFixtureSelection.SetSelectedGroup(AcwRecordMask.All);
        }

        [MenuAction("SetSelectedGroupEmpty")]
        public void SetSelectedGroupEmpty()
        {
            this.CueFixtureSelection.SetSelectedGroup(AcwRecordMask.None);
        }

        public ControlTimes ActiveControlTime
        {
            // These properties wrap value holders so reads and writes go through their Value.
            get { return this.activeControlTime.Value; }
            set { this.activeControlTime.Value = value; }
        }


        public string EditControlName
        {
            get { return this.editControlName.Value; }
            set { this.editControlName.Value = value; }
        }



        public FixtureControlHandle ContextControlHandle
        {
            get { return this.contextControlHandle; }
            set
            {

                // Acts only when the handle really changes, so setting the same handle again does
                // not reload times or clear the token.
                if (this.contextControlHandle != value)
                {
                    this.contextControlHandle = value;

                    if (this.ContextControlHandle != null)
                    {
                        // The `as` cast yields null for a handle whose Info is not a
                        // PlaybackCueControlStateInfo, which then behaves like having no context
                        // control.
                        this.ContextControlInfo = this.contextControlHandle.Info as PlaybackCueControlStateInfo;
                    }
                    else
                    {
                        this.ContextControlInfo = null;
                    }

                    // Any change of context control clears the session's property edit script
                    // token.
                    this.Session.ClearPropertyEditScriptToken();
                }
            }
        }


        protected PlaybackCueControlStateInfo ContextControlInfo
        {
            get { return this.contextControlInfo; }
            set
            {
                // Only a real change re-subscribes and reloads the times.
                if (this.contextControlInfo != value)
                {
                    if (this.contextControlInfo != null)
                    {
                        // The old info is unhooked from both events first, so a replaced control
                        // no longer refreshes this editor.
                        this.contextControlInfo.SelfUpdated -= new EventHandler(this.contextControlInfo_SelfUpdated);
                        this.contextControlInfo.Updated -= new EventHandler(this.contextControlInfo_SelfUpdated);
                    }

                    this.contextControlInfo = value;

                    if (this.contextControlInfo != null)
                    {
                        // SelfUpdated and Updated both route to the same handler, so either kind
                        // of update reloads the times.
                        this.contextControlInfo.SelfUpdated += new EventHandler(this.contextControlInfo_SelfUpdated);
                        this.contextControlInfo.Updated += new EventHandler(this.contextControlInfo_SelfUpdated);
                    }

                    // Runs on every change, including a change to null, which makes both shown
                    // times Conflict.
                    this.FillAttributeTimes();
                }
            }
        }


        private void contextControlInfo_SelfUpdated(object sender, EventArgs e)
        {
            this.FillAttributeTimes();
        }


        [MenuAction("FillAttributeTimes", typeof(VoidHandler))]
        public void FillAttributeTimes()
        {
            try
            {
                // The flag is held for the whole fill so the programmer value-changed handlers
                // return early instead of writing the displayed values back; the finally block
                // clears it even if a lookup throws.
                this.FillingAttributeTimes = true;

                // Starts empty, so with no context control info both delay and fade fall through
                // to Conflict.
                List<AttributeTimes> mergedTimesLists = new List<AttributeTimes>();

                if (this.ContextControlInfo != null)
                {
                    if (this.EditingGroups)
                    {
                        // In group mode the times for the whole edit-times attribute group across
                        // all selected fixtures come from the cue library; otherwise only this
                        // control's own times are used.
                        mergedTimesLists = this.CueLibrary.GetCueAttributeGroupTimes(this.ContextCueHandle.CueId, this.CueFixtureSelection.SelectedFixtures.Select(item => item.FixtureId).ToList(), this.EditTimesAttributeGroup);
                    }
                    else
                    {
                        mergedTimesLists.Add(ContextControlInfo.ControlInfo.Times);
                    }

                    this.EditControlName = this.ContextControlInfo.ControlInfo.Name;
                }

                // The first entry with a non-null Delay wins; for a list of [null, times with no
                // delay, times with a delay] the third one is used, and with no match Conflict is
                // shown.
                AttributeTimes timesToUpdateDelay = mergedTimesLists.FirstOrDefault(item => item != null && item.Delay != null);

                this.ControlDelayTime = timesToUpdateDelay != null ? timesToUpdateDelay.Delay.Time : (AcwTimeSpan)AcwTimeUsage.Conflict;


                // Fade is chosen on its own, so the shown delay and fade may come from different
                // entries of the list.
                AttributeTimes timesToUpdateFade = mergedTimesLists.FirstOrDefault(item => item != null && item.Fade != null);

                this.ControlFadeTime = timesToUpdateFade != null ? timesToUpdateFade.Fade.Time : (AcwTimeSpan)AcwTimeUsage.Conflict;
            }
            finally
            {
                this.FillingAttributeTimes = false;
            }
        }

        private void selection_FirstSelectedChanged(object sender, EventArgs e)
        {
            // A change of first selection in the cue fixture selection sets the context control
            // handle, which chains through ContextControlInfo into FillAttributeTimes.
            this.ContextControlHandle = this.CueFixtureSelection.ContextControl;
        }

        /// <summary>
        /// True if churning through the control times to display them.
        /// </summary>
        private bool FillingAttributeTimes
        {
            // The flag is stored in the changingGroups field.
            get { return this.changingGroups; }
            set { this.changingGroups = value; }

        }

        public string CaptionText
        {
            get { return this.captionText.Value; }
            set { this.captionText.Value = value; }
        }

        [MenuAction("UpdateCaptionText", typeof(IntHandler))]
        public void UpdateCaptionText(int groupIndex)
        {
            // groupIndex is zero-based: index 0 maps to AttributeBankNames value 1, and the mask
            // is turned into its name and parsed back into AcwRecordMask, where Enum.Parse throws
            // if the name is not a member.
            string maskName = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)(groupIndex + 1)).ToString();
            // The caption becomes the mask's description from StringEnum.
            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), maskName));
        }

        [MenuAction("UpdateCaptionTextFromMask", typeof(IndexHandler))]
        public void UpdateCaptionTextFromMask(int groupIndex)
        {
            // Here the index is used directly as mask bits rather than as a bank position.
            this.CaptionText = StringEnum.GetDescription((AcwRecordMask)groupIndex);
        }

        [MenuAction("UpdateCaptionTextString", typeof(StringHandler))]
        public void UpdateCaptionTextString(string stringText)
        {
            this.CaptionText = stringText;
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

        public bool ControlTimesProgrammerChanged
        {
            get { return this.controlTimesProgrammerChanged.Value; }
            set { this.controlTimesProgrammerChanged.Value = value; }
        }

        public AcwTimeSpan ProgrammerControlDelayTime
        {
            get { return this.programmerControlDelayTime.Value; }
            set
            {
                this.programmerControlDelayTime.Value = value;

                // The changed flag is true for any value other than Global, so resetting to Global
                // clears it.
                this.ProgrammerControlDelayTimeChanged = this.programmerControlDelayTime.Value != (AcwTimeSpan)AcwTimeUsage.Global;
            }
        }

        public bool ProgrammerControlDelayTimeChanged
        {
            get { return this.programmerControlDelayTimeChanged.Value; }
            set { this.programmerControlDelayTimeChanged.Value = value; }
        }

        [MenuPropertyChanged("Programmer.ControlDelayTime", "Set Attribute Delay Time")]
        private void ProgrammerControlDelayTime_ValueChanged(object sender, EventArgs args)
        {
            // While FillingAttributeTimes is set the new value only reflects loaded data, so
            // nothing is sent back.
            if (this.FillingAttributeTimes)
            {
                return;
            }

            List<AttributeTimes> times = new List<AttributeTimes>();

            // In group mode one AttributeTime is shared by one AttributeTimes per selected
            // fixture, built with the edit-times mask; otherwise each selected control gets its
            // own AttributeTimes and AttributeTime.
            if (this.ProgrammerEditingGroups)
            {
                //NOTE: We do this work here so we're not creating 50 separate delays
                AttributeTime delay = new AttributeTime(this.ProgrammerControlDelayTime);
                AcwRecordMask mask = this.EditTimesAttributeGroup;

                // Each entry is keyed by the current programmer ids and the fixture's TitanId,
                // with the mask taken once before the loop.
                times.AddRange(this.Playbacks.ContextProgrammerSelection.SelectedFixtures.Select(fixtureHandle => new AttributeTimes(this.Playbacks.Programmers.CurrentProgrammerIds, fixtureHandle.TitanId, mask) { Delay = delay }));
            }
            else
            {
                foreach (FixtureControlHandle controlHandle in this.Playbacks.ContextProgrammerSelection.SelectedControls)
                {
                    AttributeTimes newTimes = new AttributeTimes(this.Playbacks.Programmers.CurrentProgrammerIds, controlHandle.FixtureId, controlHandle.ControlId);

                    newTimes.Delay = new AttributeTime(this.ProgrammerControlDelayTime);

                    times.Add(newTimes);
                }
            }

            // All entries go in one call, with an edit token tied to the programmer cue id and
            // "Delay", the programmer output stream and this session's client id.
            this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(this.Playbacks.Programmers.CurrentProgrammerIds.CueId, "Delay", null), times, this.Playbacks.Programmers.ABOutputStream, this.Session.ClientId);

            // Once the send is made, both the programmer-changed flag and the delay-changed flag
            // are raised and the selection's StartNewSelection is set.
            this.ControlTimesProgrammerChanged = true;

            this.ProgrammerControlDelayTimeChanged = true;

            this.Playbacks.ContextProgrammerSelection.StartNewSelection = true;
        }

        [MenuAction("Programmer.SetControlDelayTimeOff", typeof(VoidHandler))]
        public void SetProgrammerControlDelayTimeOff()
        {
            AcwTimeSpan currentTime = this.ProgrammerControlDelayTime;

            // Only the usage type changes; the magnitude is kept through TimeOrDefault, and the
            // write goes through the property setter so the changed flag is updated.
            if (currentTime.TimeType != AcwTimeUsage.DelayOff)
            {
                this.ProgrammerControlDelayTime = new AcwTimeSpan(AcwTimeUsage.DelayOff, this.ProgrammerControlDelayTime.TimeOrDefault);
            }
        }


        [MenuAction("Programmer.SetControlDelayTimeOn", typeof(VoidHandler))]
        public void SetProgrammerControlDelayTimeOn()
        {
            AcwTimeSpan currentTime = this.ProgrammerControlDelayTime;

            // Same as the Off variant, switching the usage type to DelayOn while keeping the
            // magnitude.
            if (currentTime.TimeType != AcwTimeUsage.DelayOn)
            {
                this.ProgrammerControlDelayTime = new AcwTimeSpan(AcwTimeUsage.DelayOn, this.ProgrammerControlDelayTime.TimeOrDefault);
            }
        }

        public AcwTimeSpan ProgrammerControlFadeTime
        {
            get { return this.programmerControlFadeTime.Value; }
            set
            {
                this.programmerControlFadeTime.Value = value;

                // As for delay, the fade changed flag is true for any value other than Global.
                this.ProgrammerControlFadeTimeChanged = this.programmerControlFadeTime.Value != (AcwTimeSpan)AcwTimeUsage.Global;
            }
        }

        public bool ProgrammerControlFadeTimeChanged
        {
            get { return this.programmerControlFadeTimeChanged.Value; }
            set { this.programmerControlFadeTimeChanged.Value = value; }
        }

        [MenuPropertyChanged("Programmer.ControlFadeTime", "Set Attribute Fade Time")]
        private void ProgrammerControlFadeTime_ValueChanged(object sender, EventArgs args)
        {
            // Mirrors the delay handler: skipped while filling, and otherwise it builds one shared
            // fade for groups or one per selected control.
            if (this.FillingAttributeTimes)
            {
                return;
            }

            List<AttributeTimes> times = new List<AttributeTimes>();



            if (this.ProgrammerEditingGroups)
            {
                //NOTE: We do this work here so we're not creating 50 separate fades
                AttributeTime fade = new AttributeTime(this.ProgrammerControlFadeTime);
                AcwRecordMask mask = this.EditTimesAttributeGroup;
            
                times.AddRange(this.Playbacks.ContextProgrammerSelection.SelectedFixtures.Select(fixtureHandle => new AttributeTimes(this.Playbacks.Programmers.CurrentProgrammerIds, fixtureHandle.TitanId, mask) { Fade = fade }));
           }
            else
            {
                foreach (FixtureControlHandle controlHandle in this.Playbacks.ContextProgrammerSelection.SelectedControls)
                {
                    AttributeTimes newTimes = new AttributeTimes(this.Playbacks.Programmers.CurrentProgrammerIds, controlHandle.FixtureId, controlHandle.ControlId);

                    newTimes.Fade = new AttributeTime(this.ProgrammerControlFadeTime);

                    times.Add(newTimes);
                }
            }

            // Sent in one call with an edit token tied to the programmer cue id and "Fade".
            this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(this.Playbacks.Programmers.CurrentProgrammerIds.CueId, "Fade", null), times, this.Playbacks.Programmers.ABOutputStream, this.Session.ClientId);

            this.ControlTimesProgrammerChanged = true;

            this.ProgrammerControlFadeTimeChanged = true;

            this.Playbacks.ContextProgrammerSelection.StartNewSelection = true;
        }

        [MenuAction("Programmer.SetControlFadeTimeOff", typeof(VoidHandler))]
        public void SetProgrammerControlFadeTimeOff()
        {
            AcwTimeSpan currentTime = this.ProgrammerControlFadeTime;

            // Rewrites the fade only when its usage type differs, keeping its magnitude through
            // TimeOrDefault.
            if (currentTime.TimeType != AcwTimeUsage.DelayOff)
            {
                this.ProgrammerControlFadeTime = new AcwTimeSpan(AcwTimeUsage.DelayOff, this.ProgrammerControlFadeTime.TimeOrDefault);
            }
        }


        [MenuAction("Programmer.SetControlFadeTimeOn", typeof(VoidHandler))]
        public void SetProgrammerControlFadeTimeOn()
        {
            AcwTimeSpan currentTime = this.ProgrammerControlFadeTime;

            // Switches the fade's usage type to DelayOn while keeping its magnitude.
            if (currentTime.TimeType != AcwTimeUsage.DelayOn)
            {
                this.ProgrammerControlFadeTime = new AcwTimeSpan(AcwTimeUsage.DelayOn, this.ProgrammerControlFadeTime.TimeOrDefault);
            }
        }

        [MenuAction("ResetProgrammerControlToGlobalTime", typeof(ControlTimesHandler))]
        public void ResetProgrammerToGlobalTime(ControlTimes time)
        {
            // Setting Global through the property also clears that time's changed flag; any
            // ControlTimes value other than Delay or Fade throws ObvolinExpertPanelException.
            switch (time)
            {
                case ControlTimes.Delay:
                    this.ProgrammerControlDelayTime = AcwTimeSpan.Global;
                    break;
                case ControlTimes.Fade:
                    this.ProgrammerControlFadeTime = AcwTimeSpan.Global;
                    break;
                default:
                    throw new ObvolinExpertPanelException("Unknown control time");
            }
        }
    }
}
