/*
 * Loads and writes the per-attribute delay and fade times of cues, and keeps the menu properties
 * for playback-level settings in step with the selected playback and context cue: speed, release
 * time, flash times and chase settings. Values flow in through the Fill methods and flow out
 * through the MenuPropertyChanged handlers. Fill methods set values with the Owner credential, and
 * the playback handlers ignore Owner-authored changes, so loading never writes back. The
 * FillingAttributeTimes flag does the same job for the attribute-time handlers. The
 * SelectedPlaybackInfo and ContextCueInfo setters move event subscriptions between objects so that
 * outside updates refill the shown properties.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Entities.Library;
using Weltezo.Acw.Projection;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Scripting;
using Weltezo.Acw.Titan.Serialization;
using Weltezo.EasyMath;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Screens.Edit;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Models.Cue;
using Weltezo.Titan.Models.Type;
using Weltezo.Titan.Hardware.FaderWings;
using Weltezo.Titan.Common.Events;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// Controller for the playback times editor
    /// </summary>
    [MenuProvider("Playbacks.Editor.Times")]
    public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
    {
        #region Cue Control Time Editing

        /// <summary>
        /// Loads the programmer's context control times into ProgrammerControlDelayTime and
        /// ProgrammerControlFadeTime. With a context control, it collects candidate times: group
        /// times for every selected fixture in group mode, otherwise the single control's times. It
        /// then takes the first entry that has a delay and the first that has a fade. If nothing
        /// matches, or there is no context control so the list stays empty, each falls back to
        /// AcwTimeSpan.Global. Example: three fixtures where only the second has a 2s delay and
        /// none has a fade gives delay 2s and fade Global.
        /// </summary>
        [MenuAction("Programmer.FillProgrammerAttributeTimes", typeof(VoidHandler))]
        public void FillProgrammerAttributeTimes()
        {
            try
            {
                // Raised before any property is set and cleared in the finally block, so the flag
                // is reset even when a lookup throws.
                FillingAttributeTimes = true;

                List<AttributeTimes> existingAttributeTimes = new List<AttributeTimes>();


                if (Playbacks.ContextProgrammerSelection.ContextControl != null)
                {
                    if (ProgrammerEditingGroups == true)
                    {
                        // Group mode yields one entry per selected fixture, all for the current
                        // programmer cue and EditTimesAttributeGroup.
                        existingAttributeTimes = CueLibrary.GetCueAttributeGroupTimes(this.Playbacks.Programmers.CurrentProgrammerIds.CueId, Playbacks.ContextProgrammerSelection.SelectedFixtures.Select((item) => item.FixtureId).ToList(), this.EditTimesAttributeGroup);
                    }
                    else
                    {
                        // The fixture info may be null; the next check handles that before its
                        // ControlMap is read.
                        PlaybackCueFixtureStateInfo cueFixtureInfo = Playbacks.CueController.GetCueInfo(Playbacks.Programmers.CurrentProgrammerIds.CueId).GetFixtureInfo(Playbacks.ContextProgrammerSelection.ContextFixtureId);

                        // Times already held in the cue's fixture state are preferred when the
                        // control is in its ControlMap; otherwise the library is asked for the
                        // stored times.
                        if (cueFixtureInfo != null && cueFixtureInfo.ControlMap.ContainsKey(Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id))
                        {
                            existingAttributeTimes.Add(cueFixtureInfo.GetControl(Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id).ControlInfo.Times);
                        }
                        else
                        {
                            // This lookup may add a null entry; the FirstOrDefault predicates
                            // below skip null items, so such an entry does not fault.
                            existingAttributeTimes.Add(CueLibrary.GetCueAttributeTimes(Playbacks.Programmers.CurrentProgrammerIds.CueId, Playbacks.ContextProgrammerSelection.ContextFixtureId, Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id));
                        }
                    }

                    // Only updated when a context control exists; with none, the previous name
                    // stays.
                    EditControlName = Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Name;
                }

                // When fixtures differ in group mode, only the first one carrying a delay is
                // shown.
                AttributeTimes delayTime = existingAttributeTimes.FirstOrDefault((item) => item != null && item.Delay != null);
                this.ProgrammerControlDelayTime = delayTime != null ? delayTime.Delay.Time : AcwTimeSpan.Global;

                AttributeTimes fadeTime = existingAttributeTimes.FirstOrDefault((item) => item != null && item.Fade != null);
                this.ProgrammerControlFadeTime = fadeTime != null ? fadeTime.Fade.Time : AcwTimeSpan.Global;
            }
            finally
            {
                FillingAttributeTimes = false;
            }

        }

        /// <summary>
        /// Creates the attribute times for a control in the context cue
        /// </summary>
        /// <param name="controlHandle"></param>
        private AttributeTimes PrepareAttributeTime(FixtureControlHandle controlHandle)
        {
            // A CueId of zero or below gives an AttributeTimes built without the playback, cue,
            // fixture or control ids. Any positive id keys the times to the selected playback,
            // that cue and the handle's fixture and control.
            int cueId = this.CueFixtureSelection.ContextCue.CueId;
            AttributeTimes attributeTimes;

            if (cueId > 0)
            {
                attributeTimes = new AttributeTimes(this.SelectedPlayback.PlaybackId, cueId, controlHandle.FixtureId, controlHandle.ControlId);
            }
            else
            {
                attributeTimes = new AttributeTimes();
            }

            return attributeTimes;
        }

        /// <summary>
        /// Gets and sets the time delay for the controls that are selected
        /// </summary>
        public AcwTimeSpan ControlDelayTime
        {
            // Reads and writes go through the controlDelayTime menu property; the handler tagged
            // MenuPropertyChanged("ControlDelayTime") below reacts to its changes.
            get { return this.controlDelayTime.Value; }

            set
            {
                this.controlDelayTime.Value = value;
            }
        }

        /// <summary>
        /// Apply the time to the selected cue. 
        /// </summary>
        [MenuPropertyChanged("ControlDelayTime", "Set Attribute Delay Time")]
        private void ControlDelayTime_ValueChanged(object sender, EventArgs args)
        {
            // Set while FillProgrammerAttributeTimes loads values, so times are not written back
            // while they are being loaded.
            if (this.FillingAttributeTimes == true)
            {
                return;
            }

            List<AttributeTimes> timesCollection = new List<AttributeTimes>();

            // Group mode builds one entry per selected fixture, keyed by its TitanId and the
            // attribute group, for the context cue. Control mode builds one entry per selected
            // control through PrepareAttributeTime. In both modes every entry carries the same new
            // delay.
            if (this.EditingGroups == true)
            {
                AttributeTime delayTime = new AttributeTime(this.ControlDelayTime);
                // Copied to a local before the lambda; AddRange enumerates the Select at once, so
                // every fixture gets this value.
                AcwRecordMask attributeGroup = this.EditTimesAttributeGroup;
                timesCollection.AddRange(this.CueFixtureSelection.SelectedFixtures.Select((fixtureHandle) => new AttributeTimes(this.SelectedPlayback.PlaybackId, this.ContextCueInfo.Id, fixtureHandle.TitanId, attributeGroup) { Delay = delayTime }));

            }
            else
            {
                foreach (FixtureControlHandle controlHandle in this.CueFixtureSelection.SelectedControls)
                {
                    AttributeTimes attributeTimes = this.PrepareAttributeTime(controlHandle);

                    attributeTimes.Delay = new AttributeTime(this.ControlDelayTime);

                    timesCollection.Add(attributeTimes);
                }
            }

            // Nothing is written when the selection is empty. The edit token is built from the
            // first entry only. For example, a first entry with control 12 gives the name
            // "Delay12" and the cue id of that entry.
            if (timesCollection.Count > 0)
            {
                this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(timesCollection[0].CueId, "Delay" + timesCollection[0].ControlId), timesCollection, this.Playbacks.Programmers.ABOutputStream, this.Session.ClientId);
            }

            // Both steps run even when nothing was written, so the selection restarts and
            // listeners of ControlTimesUpdated refresh either way.
            this.CueFixtureSelection.StartNewSelection = true;
            this.Provider.FireEvent(rootNamespace + ".ControlTimesUpdated");
        }

        /// <summary>
        /// True switches the delay to FixedUse, keeping its current TimeOrDefault. False switches
        /// it to FixedDefault only when it is FixedUse now, so any other time type is left as it
        /// is. Each assignment goes through ControlDelayTime and so reaches its change handler.
        /// </summary>
        [MenuAction("SetControlDelayTimeOff", "Set Attribute Delay Off")]
        public void SetControlDelayTimeOff(bool OnOff)
        {
            if (OnOff)
            {
                this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.FixedUse, this.ControlDelayTime.TimeOrDefault);
            }
            else if (this.ControlDelayTime.TimeType == AcwTimeUsage.FixedUse)
            {
                this.ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.FixedDefault, this.ControlDelayTime.TimeOrDefault);
            }
        }

        /// <summary>
        /// Gets and sets the time fade for the controls that are selected
        /// </summary>
        public AcwTimeSpan ControlFadeTime
        {
            // Backed by the controlFadeTime menu property; its tagged change handler below writes
            // edits to the cue library.
            get { return this.controlFadeTime.Value; }

            set
            {
                this.controlFadeTime.Value = value;
            }
        }

        /// <summary>
        /// Apply the time to the selected cue. 
        /// </summary>
        [MenuPropertyChanged("ControlFadeTime", "Set Attribute Fade Time")]
        private void ControlFadeTime_ValueChanged(object sender, EventArgs args)
        {
            // Same guard as for the delay, so the fade is not written while attribute times are
            // being loaded.
            if (this.FillingAttributeTimes == true)
            {
                return;
            }

            List<AttributeTimes> timesCollection = new List<AttributeTimes>();

            // Mirrors the delay handler but sets Fade, with one entry per selected fixture in
            // group mode or one per selected control otherwise.
            if (this.EditingGroups == true)
            {
                AttributeTime fadeTime = new AttributeTime(this.ControlFadeTime);
                AcwRecordMask attributeGroup = this.EditTimesAttributeGroup;
                timesCollection.AddRange(this.CueFixtureSelection.SelectedFixtures.Select((fixtureHandle) => new AttributeTimes(this.SelectedPlayback.PlaybackId, this.ContextCueInfo.Id, fixtureHandle.TitanId, attributeGroup) { Fade = fadeTime }));

            }
            else
            {

                foreach (FixtureControlHandle controlHandle in this.CueFixtureSelection.SelectedControls)
                {
                    AttributeTimes attributeTimes = this.PrepareAttributeTime(controlHandle);

                    attributeTimes.Fade = new AttributeTime(this.ControlFadeTime);

                    timesCollection.Add(attributeTimes);
                }
            }

            // Skipped on an empty selection; the token name is "Fade" followed by the first
            // entry's ControlId.
            if (timesCollection.Count > 0)
            {
                this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(timesCollection[0].CueId, "Fade" + timesCollection[0].ControlId), timesCollection, this.Playbacks.Programmers.ABOutputStream, this.Session.ClientId);
            }

            // Runs even when no times were written.
            this.CueFixtureSelection.StartNewSelection = true;
            this.Provider.FireEvent(rootNamespace + ".ControlTimesUpdated");
        }

        /// <summary>
        /// Same switching rules as SetControlDelayTimeOff, applied to the fade time: on gives
        /// FixedUse, off gives FixedDefault only from FixedUse.
        /// </summary>
        [MenuAction("SetControlFadeTimeOff", "Set Attribute Time Off")]
        public void SetControlFadeTimeOff(bool OnOff)
        {
            if (OnOff)
            {
                this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.FixedUse, this.ControlFadeTime.TimeOrDefault);
            }
            else if (this.ControlFadeTime.TimeType == AcwTimeUsage.FixedUse)
            {
                this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.FixedDefault, this.ControlFadeTime.TimeOrDefault);
            }
        }
 
        /// <summary>
        /// Resets passed time to the global time
        /// </summary>
        /// <param name="time"></param>
        [MenuAction("ResetToGlobalTime", typeof(ControlTimesHandler))]
        public void ResetToGlobalTime(ControlTimes time)
        {
            // Only Delay and Fade are handled. Assigning Global goes through the property setters,
            // so the matching change handler writes it for the current selection. Any other
            // ControlTimes value throws ObvolinExpertPanelException.
            switch (time)
            {
                case ControlTimes.Delay:
                    this.ControlDelayTime = AcwTimeSpan.Global;
                    break;
                case ControlTimes.Fade:
                    this.ControlFadeTime = AcwTimeSpan.Global;
                    break;
                default:
                    throw new ObvolinExpertPanelException("Unknown control time");
            }
        }
        #endregion

        #region Playback Properties

        /// <summary>
        /// Gets and sets the currently selected playback handle 
        /// </summary>
        public PlaybackHandle SelectedPlayback
        {
            get { return this.selectedPlayback; }

            set
            {
                // Acts only on a real change. A new non-null handle rewires SelectedPlaybackInfo,
                // reloads the playback properties and, with at most one cue selected, refreshes
                // the context cue. Null detaches from the old info.
                if (this.selectedPlayback != value)
                {
                    this.selectedPlayback = value;

                    if (this.SelectedPlayback != null)
                    {
                        this.SelectedPlaybackInfo = this.SelectedPlayback.Info;

                        this.FillPlaybackProperties(this.SelectedPlayback);

                        // Must follow the field assignment, because with no cue selected
                        // ContextCueHandle takes the first cue of the newly selected playback.
                        if (this.ContextCueHandle != null && this.CueSelection.CueSelection.Count <= 1)
                        {
                            this.ContextCueInfo = this.ContextCueHandle.Info;
                        }
                    }
                    else
                        this.SelectedPlaybackInfo = null;
                }
            }
        }

        /// <summary>
        /// Gets and sets the currently selected Playback state
        /// </summary>
        protected PlaybackStateInfo SelectedPlaybackInfo
        {
            get { return this.selectedPlayabckInfo; }
            set
            {
                // Unsubscribes from the old info before subscribing to the new one, so at most one
                // subscription exists. Assigning the same value does nothing, which avoids double
                // subscription.
                if (this.selectedPlayabckInfo != value)
                {

                    if (this.selectedPlayabckInfo != null)
                    {
                        this.selectedPlayabckInfo.PlaybackInformationUpdated -= this.selectedPlayabckInfo_PlaybackInformationUpdated;
                    }

                    this.selectedPlayabckInfo = value;

                    if (this.selectedPlayabckInfo != null)
                    {
                        this.selectedPlayabckInfo.PlaybackInformationUpdated += this.selectedPlayabckInfo_PlaybackInformationUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// A playback has been updated, so update the properties
        /// </summary>
        void selectedPlayabckInfo_PlaybackInformationUpdated(object sender, EventArgs e)
        {
            // Reloads with Owner credentials inside FillPlaybackProperties, so the refresh does
            // not trigger writes back to the playback.
            this.FillPlaybackProperties(this.SelectedPlayback);
        }

        public CueProperties SelectedCueProperty
        {
            get { return this.contextCueProperty.Value; }

            set
            {
                this.contextCueProperty.Value = value;
            }
        }

        [MenuPropertyChanged("SelectedCueProperty")]
        protected void SelectedCueProperty_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Registers an undo step that restores the previous value, read from args.OldValue.
            this.History.AddCustomUndoAction(() =>
            {
                this.SelectedCueProperty = (CueProperties)args.OldValue;
            });

            if (this.CueSelection != null)
            {
                // Flags the cue selection to start anew; skipped when there is no cue selection
                // object.
                this.CueSelection.CueSelection.StartNew = true;
            }
        }

        /// <summary>
        /// Gets and sets the context playback property
        /// </summary>
        public EditorPlaybackProperties SelectedPlaybackProperty
        {
            get { return this.selectedPlaybackProperty.Value; }

            set
            {
                this.selectedPlaybackProperty.Value = value;
            }
        }

        #endregion

        #region Cue Selection

        /// <summary>
        /// Cue selection has been changed, so update everything
        /// </summary>
        private void CueSelection_Changed(object sender, Weltezo.Titan.Controllers.Handles.HandleSelectionChangedEventArgs<PlaybackCueHandle> e)
        {
            // Just grab the first of the selected cues if there's only one cue selected
            if (this.ContextCueHandle != null && this.CueSelection.CueSelection.Count <= 1)
            {
                // With zero or one cue selected, the context cue is the one ContextCueHandle
                // resolves.
                this.ContextCueInfo = this.ContextCueHandle.Info;
            }
            else
            {
                // The ContextCueInfo setter refills from ContextCueHandle only if the value
                // changed. The multiple-cue fill that follows runs after it, so its values are the
                // ones left in place.
                this.ContextCueInfo = null;

                if (this.cueSelection.CueSelection.Count > 1)
                {
                    this.FillCuePropertiesMultipleCues();
                }
            }
        }

        /// <summary>
        /// Gets the cue handle of the context cue
        /// </summary>
        protected PlaybackCueHandle ContextCueHandle
        {
            // Resolution order: with no cue selected and a playback that has cues, the playback's
            // first cue, at index 0 of Cues. With any selection, the selection's ContextHandle.
            // Otherwise, including when CueSelection is null, it returns null.
            get
            {
                if (this.CueSelection != null)
                {
                    if (this.CueSelection.CueSelection.Count == 0 && this.SelectedPlaybackInfo != null && this.SelectedPlaybackInfo.Cues.Count > 0)
                    {
                        return this.Playbacks.CueController.GetHandle(this.SelectedPlayback.PlaybackId, this.SelectedPlaybackInfo.Cues[0].Id);
                    }
                    else if (this.CueSelection.CueSelection.Count > 0)
                    {
                        return this.CueSelection.CueSelection.ContextHandle;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The state info of the cue being edited
        /// </summary>
        protected PlaybackCueStateInfo ContextCueInfo
        {
            get { return this.contextCueInfo; }
            set
            {
                // Same swap as SelectedPlaybackInfo: SelfUpdated moves to the new info. Properties
                // are refilled only on an actual change, and the refill uses ContextCueHandle
                // rather than the assigned value.
                if (this.contextCueInfo != value)
                {
                    if (this.contextCueInfo != null)
                    {
                        this.contextCueInfo.SelfUpdated -= contextCueInfo_SelfUpdated;
                    }

                    this.contextCueInfo = value;

                    if (this.contextCueInfo != null)
                    {
                        this.contextCueInfo.SelfUpdated += contextCueInfo_SelfUpdated;
                    }

                    FillCueProperties(ContextCueHandle);
                }
            }
        }

        /// <summary>
        /// The cue's info has been updated - update the context cue properties that we 
        /// are currently viewing
        /// </summary>
        void contextCueInfo_SelfUpdated(object sender, EventArgs e)
        {
            // Refills from ContextCueHandle, which is resolved again at event time.
            FillCueProperties(ContextCueHandle);
        }

        /// <summary>
        /// Populates all the property fields with associated properties
        /// </summary>
        /// <param name="playbackHandle"></param>
        private void FillPlaybackProperties(PlaybackHandle playbackHandle)
        {
            // A null handle or null state info leaves every property unchanged. Release time and
            // speed load for any playback with PlaybackInfo. Flash, x-fade, overlap, link, beat
            // count and speed multiplier load per handle type, all with Owner credentials so the
            // handlers below ignore them.
            if (playbackHandle != null)
            {
                PlaybackStateInfo playbackInfo = playbackHandle.Info;

                if (playbackInfo != null)
                {
                    if (playbackInfo.PlaybackInfo != null)
                    {
                        playbackReleaseTime.SetValue(playbackInfo.PlaybackInfo.ReleaseTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                        playbackSpeed.SetValue(playbackInfo.PlaybackInfo.Bpm, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner); ;
                    }

                    // The handle type is tested first and the info is cast with as. A mismatched
                    // or missing info gives null and that block is skipped, so handle types not
                    // listed here get only release time and speed.
                    if (playbackHandle is MemoryHandle)
                    {
                        MemoryStateInfo memoryInfo = playbackInfo as MemoryStateInfo;

                        if (memoryInfo != null && memoryInfo.PlaybackInfo != null)
                        {
                            flashInTime.SetValue(memoryInfo.PlaybackInfo.FlashInTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            flashOutTime.SetValue(memoryInfo.PlaybackInfo.FlashOutTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                        }
                    }
                    else if (playbackHandle is ChaseHandle)
                    {
                        ChaseStateInfo chaseInfo = playbackInfo as ChaseStateInfo;

                        if (chaseInfo != null && chaseInfo.ChaseInfo != null)
                        {
                            chaseXFade.SetValue(chaseInfo.ChaseInfo.XFade, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            chaseFixtureOverlap.SetValue(chaseInfo.ChaseInfo.FixtureOverlap, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            chaseGlobalLink.SetValue(chaseInfo.ChaseInfo.GlobalLink, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            chaseBeatCountProperty.SetValue(chaseInfo.ChaseInfo.BeatsPerCycle, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            chaseSpeedMultiplierProperty.SetValue(chaseInfo.ChaseInfo.SpeedMultiplier, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            flashInTime.SetValue(chaseInfo.ChaseInfo.FlashInTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            flashOutTime.SetValue(chaseInfo.ChaseInfo.FlashOutTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                        }
                    }
                    else if (playbackHandle is CueListHandle)
                    {
                        CueListStateInfo cueListInfo = playbackInfo as CueListStateInfo;

                        if (cueListInfo != null && cueListInfo.CueListInfo != null)
                        {
                            flashInTime.SetValue(cueListInfo.CueListInfo.FlashInTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                            flashOutTime.SetValue(cueListInfo.CueListInfo.FlashOutTime, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
                        }
                    }                   
                }
            }
        }

        private void SetPlaybackProperty(string property, object value)
        {
            // The property is addressed by its string name ("BPM", "Xfade", "BeatsPerCycle", …)
            // and applies to SelectedPlayback at the time of the call.
            this.Playbacks.UpdatePlaybackProperty(this.SelectedPlayback, new TitanProperty<PlaybackProperties>(property, value));
        }

        /// <summary>
        /// Gets or sets the playback speed
        /// </summary>
        public float PlaybackSpeed
        {
            get { return playbackSpeed.Value; }
            set { playbackSpeed.Value = value; }
        }

        /// <summary>
        /// Sets the playback speed
        /// </summary>
        [MenuPropertyChanged("PlaybackSpeed", "Set Playback Speed")]
        private void PlaybackSpeed_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            // Writes happen only for ActionParameterChangedEventArgs whose author is not Owner, so
            // values loaded by FillPlaybackProperties are not sent back.
            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                SetPlaybackProperty("BPM", this.PlaybackSpeed);
            }
        }

        /// <summary>
        /// Gets and sets the chase x-fade
        /// </summary>
        public float ChaseXFade
        {
            get { return chaseXFade.Value; }
            set { chaseXFade.Value = value; }
        }

        /// <summary>
        /// Set the chase x-fade
        /// </summary>
        [MenuPropertyChanged("ChaseXFade", "Set Chase X-Fade")]
        private void ChaseXFade_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Same author filter as the speed handler; the current ChaseXFade value is sent
                // under the name "Xfade".
                SetPlaybackProperty("Xfade", this.ChaseXFade);
            }
        }

        public AcwBeatCount ChaseBeatCount
        {
            get { return chaseBeatCountProperty.Value; }
            set { chaseBeatCountProperty.Value = value; }
        }

        /// <summary>
        /// Set the chase beat count
        /// </summary>
        [MenuPropertyChanged("ChaseBeatCount", "Set Chase Beat Count")]
        private void ChaseBeatCount_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Sends the current ChaseBeatCount under the name "BeatsPerCycle".
                SetPlaybackProperty("BeatsPerCycle", this.ChaseBeatCount);
            }
        }

        /// <summary>
        /// Gets and sets the chase Speed multiplier
        /// </summary>
        public double ChaseSpeedMultiplier
        {
            get { return chaseSpeedMultiplierProperty.Value; }
            set { chaseSpeedMultiplierProperty.Value = value; }
        }

        /// <summary>
        /// Set the chase Speed multiplier
        /// </summary>
        [MenuPropertyChanged("ChaseSpeedMultiplier", "Set Chase Speed")]
        private void ChaseSpeedMultiplierr_ValueChanged(object sender, ActionParameterChangedEventArgs changedArgs)
        {
            // This handler takes ActionParameterChangedEventArgs directly, so only the Owner check
            // is needed before the value is used.
            if (changedArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // The unboxing cast requires NewValue to be a boxed double; any other type throws
                // InvalidCastException.
                double newMultiplier = (double)changedArgs.NewValue;

                SetPlaybackProperty("SpeedMultiplier", newMultiplier < 0 ? newMultiplier * 1D : newMultiplier);
            }
        }

        /// <summary>
        /// Gets and sets the playback release time
        /// </summary>
        public AcwTimeSpan PlaybackReleaseTime
        {
            get { return playbackReleaseTime.Value; }
            set { playbackReleaseTime.Value = value; }
        }

        /// <summary>
        /// Sets the release time for a playback
        /// </summary>
        [MenuPropertyChanged("PlaybackReleaseTime", "Set Playback Release Time")]
        protected void PlaybackReleaseTime_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            // A null NewValue is also skipped, which keeps the unboxing cast from being reached
            // without a value.
            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                SetPlaybackProperty("ReleaseTime", (AcwTimeSpan)actionArgs.NewValue);
            }
        }
        
        /// <summary>
        /// Gets and sets the chase fixture overlap
        /// </summary>
        public float ChaseFixtureOverlap
        {
            get { return chaseFixtureOverlap.Value; }
            set { chaseFixtureOverlap.Value = value; }
        }

        /// <summary>
        /// Set the chase fixture overlap
        /// </summary>
        [MenuPropertyChanged("ChaseFixtureOverlap", "Set Playback Fixture Overlap")]
        private void ChaseFixtureOverlap_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Sends the current ChaseFixtureOverlap under the name "FixtureOverlap" after the
                // usual author check.
                this.SetPlaybackProperty("FixtureOverlap", this.ChaseFixtureOverlap);
            }
        }


        /// <summary>
        /// Gets and sets the global link property
        /// </summary>
        public AcwChaseGlobalLink ChaseGlobalLink
        {
            get { return chaseGlobalLink.Value; }
            set { chaseGlobalLink.Value = value; }
        }

        /// <summary>
        /// Set the global link
        /// </summary>
        [MenuPropertyChanged("ChaseGlobalLink", "Set Playback Global Link")]
        private void ChaseGlobalLink_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // One script token groups all the cue edits below. The playback's GlobalLink is
                // written only after every cue has been visited.
                AcwTransactionToken scriptToken = this.Session.CreateScriptToken();

                // Cue ids from the playback's PlaybackInfo are turned into handles through
                // CueController for the selected playback.
                foreach (PlaybackCueHandle cueHandle in this.SelectedPlaybackInfo.PlaybackInfo.Cues.Select((item) => this.Playbacks.CueController.GetHandle(this.SelectedPlayback.PlaybackId, item)))
                {
                    PlaybackCueStateInfo cueInfo = cueHandle.Info;

                    // A cue linked as Global has its trigger changed to Next. Both tests read
                    // cueInfo.Cue.Link, so a Global cue also meets the next test unless the first
                    // update has already changed that value.
                    if (cueInfo != null && cueInfo.Cue.Link == AcwLinkType.Global)
                    {
                        this.Playbacks.UpdatePlaybackCueProperty(scriptToken, cueHandle, new TitanProperty<PlaybackCueProperties>("Trigger", AcwLinkType.Next));
                    }

                    // Any cue not linked as Next gets a StartCueOffset of 0.
                    if (cueInfo != null && cueInfo.Cue.Link != AcwLinkType.Next)
                    {
                        this.Playbacks.UpdatePlaybackCueProperty(scriptToken, cueHandle, new TitanProperty<PlaybackCueProperties>("StartCueOffset", 0f));
                    }
                }

                this.SetPlaybackProperty("GlobalLink", this.ChaseGlobalLink);
            }
        }

        #region Timing

        /// <summary>
        /// Gets and sets the flash in time.
        /// </summary>
        public AcwTimeSpan FlashInTime
        {
            // Loaded from memory, chase or cue-list info in FillPlaybackProperties; user edits go
            // to the playback through the handler below.
            get { return flashInTime.Value; }
            set { flashInTime.Value = value; }
        }

        [MenuPropertyChanged("FlashInTime", "Set Flash Fade In Time")]
        protected void FlashInTime_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // Same author filter as the other playback handlers; NewValue is cast to
                // AcwTimeSpan before sending.
                SetPlaybackProperty("FlashInTime", (AcwTimeSpan)actionArgs.NewValue);
            }
        }

        /// <summary>
        /// Gets and sets the flash out time.
        /// </summary>
        public AcwTimeSpan FlashOutTime
        {
            get { return flashOutTime.Value; }
            set { flashOutTime.Value = value; }
        }

        [MenuPropertyChanged("FlashOutTime", "Set Flash Fade Out Time")]
        protected void FlashOutTime_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                // The value is sent first. Then, for a memory whose own cue is in Flash mode,
                // setting a flash-out time that has a value switches CueMode to Cue. Example: a
                // memory in Flash mode given a 1s flash-out ends in Cue mode, while a value
                // without HasValue leaves the mode alone.
                AcwTimeSpan newValue = (AcwTimeSpan)actionArgs.NewValue;

                this.SetPlaybackProperty("FlashOutTime", newValue);

                if (this.SelectedPlayback is MemoryHandle && newValue.HasValue == true)
                {
                    MemoryStateInfo memoryInfo = ((MemoryHandle)this.SelectedPlayback).Info;

                    if (memoryInfo != null && memoryInfo.CueInfo != null && memoryInfo.CueInfo.Cue.Mode == AcwCueMode.Flash)
                    {
                        this.CueMode = AcwCueMode.Cue;
                    }
                }
            }
        }
        #endregion

        #region ICue Information

        /// <summary>
        /// Fill the default values for the cue properties. This method goes through each cue property and fills in
        /// the correct value based on the cue information
        /// </summary>
        /// <param name="cueHandle"></param>
        private void FillCueProperties(PlaybackCueHandle cueHandle)
        {
            // A null handle or null state info changes nothing; otherwise the work goes to the
            // overload that takes the cue itself.
            if (cueHandle != null)
            {
                PlaybackCueStateInfo cueInfo = cueHandle.Info;

                if (cueInfo != null)
                {
                    FillCueProperties(cueInfo.Cue);
                }
            }
        }

        #endregion
        #endregion
    }
}
