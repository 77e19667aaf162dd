/*
 * Turns edits made in a cue editor's menu properties into writes on the selected cues, and fills
 * per-fixture time displays from the cue library. Each ValueChanged handler is bound by name
 * through MenuPropertyChanged. It ignores changes whose Author is
 * MenuPropertyAuthorCredentials.Owner, and otherwise writes the new value through SetCueProperty
 * under a transaction token. FillProgrammerCueProperties sets values with Owner credentials, so
 * values pushed from a cue are not written back. The times-editing actions copy AttributeTimes and
 * time-group masks onto FixtureStateInfo objects, with the summary pass run through an
 * InvokeQueue. Programmer time editing subscribes to update events on the current programmer and
 * its cue, and refills the properties each time either one changes.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;

#endregion

namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    ///     The Playback Times Editor class.
    /// </summary>
    public partial class PlaybackTimesEditor : CueEditorItem, Playbacks.IPlaybackSelectionClient
    {
        #region Cue Playback Properties

        #region CueMode

        /// <summary>
        /// Unlike the other handlers, this one writes per playback rather than per cue: it visits
        /// every selected playback and updates the Mode property of each MemoryHandle's first cue.
        /// </summary>
        [MenuPropertyChanged("CueMode", "Set Playback Mode")]
        protected void CueMode_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            // Nothing happens when no playbacks are selected, so StartNew is only set after at
            // least one selected playback has been visited.
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
                if (SelectedPlaybacks.Count > 0)
                {
                    // Playback handles that are not MemoryHandle are skipped without any write.
                    foreach (PlaybackHandle selected in SelectedPlaybacks)
                        if (selected is MemoryHandle)
                        {
                            var info = selected.Info;
                            if (info != null)
                            {
                                // Only the first entry of info.Cues is used, so a memory playback
                                // with several cues has only that cue's mode changed.
                                int cueId = info.Cues.FirstOrDefault().Id;
                                // The value sent is this editor's CueMode property, not
                                // changedArgs.NewValue, wrapped in a TitanProperty keyed by the
                                // "Mode" cue property.
                                Playbacks.UpdatePlaybackCueProperty(Session.CreateScriptToken(null, false), selected.PlaybackId, cueId, new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)"Mode", CueMode));
                            }
                        }
                    // This is set even when none of the selected playbacks was a MemoryHandle.
                    CueSelection.CueSelection.StartNew = true;
                }
        }

        #endregion

        #region CueTracking

        public AcwTrackingType CueTracking
        {
            get => cueTracking.Value;
            set => cueTracking.Value = value;
        }

        /// <summary>
        /// Besides writing the cue's Tracking value, this resets the tracking of every fixture in
        /// the cue selection.
        /// </summary>
        [MenuPropertyChanged("CueTracking", "Set Cue Tracking")]
        protected void CueTracking_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The cue-level write happens before the fixture loop, so both run under the same
                // user change.
                SetCueProperty(Session.CreateScriptToken(), "Tracking", (AcwTrackingType)changedArgs.NewValue);
                // Loops over every handle in CueSelection.CueSelection, which may differ from
                // SelectedPlaybacks used by the mode handler.
                foreach (PlaybackCueHandle cueHandle in CueSelection.CueSelection)
                {
                    foreach (PlaybackCueFixtureHandle fixHandle in cueHandle.Info.Fixtures.Values)
                    {
                        // The bitwise complement sets every bit of AcwTrackingType except the
                        // Fixture bit, whatever the new cue-level value was.
                        fixHandle.Info.FixtureTracking = ~AcwTrackingType.Fixture;
                    }
                }
            }
        }

        #endregion

        #region Disabled

        public bool? Disabled
        {
            get => disabled.Value;
            set => disabled.Value = value;
        }

        /// <summary>
        /// Disabled is exposed as bool? but the new value is cast to bool before it is written.
        /// </summary>
        [MenuPropertyChanged("Disabled", "Set Cue Disabled")]
        protected void Disabled_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                SetCueProperty(Session.CreateScriptToken(), "Disabled", (bool)changedArgs.NewValue);
            }
        }

        #endregion

        #region Legend

        public string CueLegend
        {
            get => cueLegend.Value;
            set => cueLegend.Value = value;
        }

        /// <summary>
        /// The legend is written under a token from CreateToken("Legend") rather than a fresh
        /// script token from the session.
        /// </summary>
        [MenuPropertyChanged("CueLegend", "Set Cue Legend")]
        protected void CueLegend_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("Legend");
                SetCueProperty(token, "Legend", (string)changedArgs.NewValue);
            }
        }

        #endregion

        #region Preload

        public bool? CuePreload
        {
            get => cuePreload.Value;
            set => cuePreload.Value = value;
        }

        /// <summary>
        /// This attribute passes null as its description, unlike the other handlers here.
        /// </summary>
        [MenuPropertyChanged("CuePreload", null)]
        protected void CuePreload_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
                SetCueProperty(Session.CreateScriptToken(), "PreloadNextCue", (bool)changedArgs.NewValue);
        }

        #endregion

        #region Move In Dark

        public AcwMoveInDarkMode CueMoveInDark
        {
            get => cueMoveInDark.Value;
            set => cueMoveInDark.Value = value;
        }

        /// <summary>
        /// The attribute description carries a {0} placeholder, and this handler is the only one
        /// here that annotates the action script's context description with an argument.
        /// </summary>
        [MenuPropertyChanged("CueMoveInDark", "Set Move In Dark {0}")]
        protected void CueMoveInDark_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The new mode value is passed as the single annotation argument before the
                // property write.
                ActionScript.AnnotateContextDescription(new object[] { changedArgs.NewValue });
                SetCueProperty(Session.CreateScriptToken(), "MoveInDark", (AcwMoveInDarkMode)changedArgs.NewValue);
            }
        }

        #endregion

        #region Move In Dark Trigger

        public float CueMoveInDarkTrigger
        {
            get => cueMoveInDarkTrigger.Value;
            set => cueMoveInDarkTrigger.Value = value;
        }

        /// <summary>
        /// The trigger is written as a float, taken straight from the new value.
        /// </summary>
        [MenuPropertyChanged("CueMoveInDarkTrigger", "Set Move In Dark")]
        protected void CueMoveInDarkTrigger_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // The token is named after the property being changed, the same pattern used for
                // the other CreateToken calls in this file.
                AcwTransactionToken token = CreateToken("MoveInDarkTrigger");

                SetCueProperty(token, "MoveInDarkTrigger", (float)changedArgs.NewValue);
            }
        }

        #endregion

        #region Move In Dark Inhibit

        public bool? CueMoveInDarkInhibit
        {
            get => cueMoveInDarkInhibit.Value;
            set => cueMoveInDarkInhibit.Value = value;
        }

        /// <summary>
        /// Unlike most handlers here this one is private; the MenuPropertyChanged attribute still
        /// binds it by property name.
        /// </summary>
        [MenuPropertyChanged("CueMoveInDarkInhibit", "Set Move In Dark")]
        private void CueMoveInDarkInhibit_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                SetCueProperty(Session.CreateScriptToken(), "MoveInDarkInhibit", (bool)changedArgs.NewValue);
            }
        }

        #endregion

        #region Move In Dark Delay

        public AcwTimeSpan CueMoveInDarkDelay
        {
            get => cueMoveInDarkDelay.Value;
            set => cueMoveInDarkDelay.Value = value;
        }

        /// <summary>
        /// The new value is a single AcwTimeSpan that can also carry the special AcwTimeUsage
        /// values FromProgrammer or ShortTime, compared against directly.
        /// </summary>
        [MenuPropertyChanged("CueMoveInDarkDelay", "Set Move In Dark Delay")]
        protected void CueMoveInDarkDelay_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("MoveInDarkDelay");
                // There are three cases, all written under one token. FromProgrammer adds
                // Cue|Programmer to the source and leaves the stored delay alone. ShortTime
                // removes Programmer from the source and writes no time. Any other value removes
                // Programmer from the source and then stores its TimeValue.
                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeUsage.FromProgrammer)
                {
                    // This adds the flags; the other two cases remove Programmer.
                    SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.Cue | AcwControlSource.SourceProgrammer, bAdd: true);
                }
                else
                {
                    if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeUsage.ShortTime)
                    {
                        SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.SourceProgrammer, bAdd: false);
                    }
                    else
                    {
                        SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.SourceProgrammer, bAdd: false);
                        // Only TimeValue is stored for the delay, unlike the autoload handlers,
                        // which pass the whole AcwTimeSpan.
                        SetCueProperty(token, "MoveInDarkDelay", ((AcwTimeSpan)changedArgs.NewValue).TimeValue);
                    }
                }
            }
        }

        #endregion

        #region Move In Dark Fade

        public AcwTimeSpan CueMoveInDarkFade
        {
            get => cueMoveInDarkFade.Value;
            set => cueMoveInDarkFade.Value = value;
        }

        /// <summary>
        /// An AcwTimeSpan equal to FromProgrammer or ShortTime never reaches the MoveInDarkFade
        /// write, so the stored fade time stays as it was in those cases.
        /// </summary>
        [MenuPropertyChanged("CueMoveInDarkFade", "Set Move In Dark Fade")]
        protected void CueMoveInDarkFade_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("MoveInDarkFade");
                // This follows the same three cases as the move-in-dark delay handler:
                // FromProgrammer keeps the stored fade and adds Cue|Programmer to the
                // source; ShortTime only removes Programmer from the source; anything else
                // removes it and stores the fade time.
                if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeUsage.FromProgrammer)
                {
                    SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.Cue | AcwControlSource.SourceProgrammer, bAdd: true);
                }
                else
                {
                    if ((AcwTimeSpan)changedArgs.NewValue == AcwTimeUsage.ShortTime)
                    {
                        SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.SourceProgrammer, bAdd: false);
                    }
                    else
                    {
                        SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.SourceProgrammer, bAdd: false);
                        // The source write comes before the time write, both under the same token.
                        SetCueProperty(token, "MoveInDarkFade", ((AcwTimeSpan)changedArgs.NewValue).TimeValue);
                    }
                }
            }
        }

        #endregion

        #region PROGRAMMER TIME EDIT STUFF

        /// <summary>
        /// These flags report whether each cue time comes from the programmer;
        /// FillProgrammerCueProperties sets the first five from a ProgrammerCueTimeSourceProperties
        /// built for the cue.
        /// </summary>
        public bool FadeInProgrammer
        {
            get { return fadeInProgrammer.Value; }
            set { fadeInProgrammer.Value = value; }
        }

        public bool DelayInProgrammer
        {
            get { return delayInProgrammer.Value; }
            set { delayInProgrammer.Value = value; }
        }

        public bool FadeOutInProgrammer
        {
            get { return fadeOutInProgrammer.Value; }
            set { fadeOutInProgrammer.Value = value; }
        }

        public bool DelayOutInProgrammer
        {
            get { return delayOutInProgrammer.Value; }
            set { delayOutInProgrammer.Value = value; }
        }

        public bool FixtureOverlapInProgrammer
        {
            get { return fixtureOverlapInProgrammer.Value; }
            set { fixtureOverlapInProgrammer.Value = value; }
        }

        /// <summary>
        /// The move-in-dark flags follow the same pattern as the five above but are not set by
        /// FillProgrammerCueProperties.
        /// </summary>
        public bool MoveInDarkFadeInProgrammer
        {
            get { return moveInDarkFadeInProgrammer.Value; }
            set { moveInDarkFadeInProgrammer.Value = value; }
        }

        public bool MoveInDarkDelayInProgrammer
        {
            get { return moveInDarkDelayInProgrammer.Value; }
            set { moveInDarkDelayInProgrammer.Value = value; }
        }

        #endregion
        #endregion

        #region Auto Load Properties

        #region AutoloadDelay

        /// <summary>
        /// Each autoload time is a separate cue property written under its own named token.
        /// </summary>
        public AcwTimeSpan CueAutoloadDelay
        {
            get => cueAutoloadDelay.Value;
            set => cueAutoloadDelay.Value = value;
        }

        [MenuPropertyChanged("CueAutoloadDelay", "Set Autoload Delay")]
        protected void CueAutoloadDelay_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("AutoloadDelay");
                // The whole AcwTimeSpan is passed, with no special handling of FromProgrammer or
                // ShortTime as in the move-in-dark handlers.
                SetCueProperty(token, "AutoloadDelay", (AcwTimeSpan)changedArgs.NewValue);
            }
        }

        #endregion

        #region AutoloadFade

        public AcwTimeSpan CueAutoloadFade
        {
            get => cueAutoloadFade.Value;
            set => cueAutoloadFade.Value = value;
        }

        [MenuPropertyChanged("CueAutoloadFade", "Set Autoload Fade Time")]
        protected void CueAutoloadFade_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("AutoloadFade");
                SetCueProperty(token, "AutoloadFade", (AcwTimeSpan)changedArgs.NewValue);
            }
        }

        #endregion

        #region AutoloadFadeOut

        public AcwTimeSpan CueAutoloadFadeOut
        {
            get => cueAutoloadFadeOut.Value;
            set => cueAutoloadFadeOut.Value = value;
        }

        [MenuPropertyChanged("CueAutoloadFadeOut", "Set Autoload Fade Out Time")]
        protected void CueAutoloadFadeOut_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("AutoloadFadeOut");
                SetCueProperty(token, "AutoloadFadeOut", (AcwTimeSpan)changedArgs.NewValue);
            }
        }

        #endregion

        #endregion

        #region Playback Cue Properties

        #region Curve

        /// <summary>
        /// The curve is stored as an int id; CueCurveName holds the display name looked up for it.
        /// </summary>
        public int CueCurve
        {
            get => cueCurve.Value;
            set => cueCurve.Value = value;
        }

        public string CueCurveName
        {
            get => curveName.Value;
            set => curveName.Value = value;
        }

        /// <summary>
        /// This handler runs for every author, including Owner, so CueCurveName follows the id even
        /// when the change is a push from the cue. A new value of -1 is skipped entirely: no name
        /// lookup and no write.
        /// </summary>
        [MenuPropertyChanged("CueCurve", "Set Cue Curve")]
        private void CueCurve_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && (int)changedArgs.NewValue != -1)
            {
                // The name comes from Playbacks.GetCurveInfo for the new id, before the author
                // check, so it is refreshed whether or not the cue is written.
                CueCurveName = Playbacks.GetCurveInfo((int)changedArgs.NewValue).Name;
                if (changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
                    SetCueProperty(Session.CreateScriptToken(), "Curve", (int)changedArgs.NewValue);
            }
        }

        /// <summary>
        /// Menu action taking the curve id as a string; int.Parse throws FormatException for
        /// non-numeric text, so callers must pass a plain integer such as "3".
        /// </summary>
        [MenuAction("SetCueCurve", typeof(StringHandler))]
        public void SetCueCurve(string curveId)
        {
            // Assigning through CueCurve goes to cueCurve.Value, the property the
            // CueCurve_ValueChanged handler is bound to by name.
            CueCurve = int.Parse(curveId);
        }
        #endregion

        #region CueNotes
        public string CueNotes
        {
            get => cueNotes.Value;
            set => cueNotes.Value = value;
        }

        /// <summary>
        /// Notes are written as a string under a token named "Notes", the same way the legend is
        /// handled.
        /// </summary>
        [MenuPropertyChanged("CueNotes", "Set Cue Notes")]
        private void CueNotes_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("Notes");
                SetCueProperty(token, "Notes", (string)changedArgs.NewValue);
            }
        }
        #endregion

        #region Speed Multiplier

        public double CueSpeedMultiplier
        {
            get => cueSpeedMultiplierProperty.Value;
            set => cueSpeedMultiplierProperty.Value = value;
        }

        /// <summary>
        /// This handler takes ActionParameterChangedEventArgs directly instead of casting an
        /// EventArgs, so there is no null check before Author is read.
        /// </summary>
        [MenuPropertyChanged("CueSpeedMultiplier", "Set Effect Speed")]
        private void CueSpeedMultiplier_ValueChanged(object sender, ActionParameterChangedEventArgs changedArgs)
        {
            if (changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                AcwTransactionToken token = CreateToken("SpeedMultiplier");

                double speed = (double)changedArgs.NewValue;

                // A negative speed is stored as its magnitude, so -1.5 becomes 1.5; zero and
                // positive values are stored unchanged.
                SetCueProperty(token, "SpeedMultiplier", speed < 0 ? speed * -1 : speed);
            }
        }

        #endregion

        #endregion

        #region Times Editing
    /// <summary>
    /// The queue is held in infoTimeThread; SetInfoSummaryTimes posts work to it and ClearInfoTimes
    /// flushes and clears it.
    /// </summary>
    private InvokeQueue TimeEditorAsyncWorkQueue
    {
      get => infoTimeThread;
      set => infoTimeThread = value;
    }

    [MenuAction("SetInfoSummaryTimes", typeof(VoidHandler))]
    public void SetInfoSummaryTimes()
    {
      // The summary work is not run inline; it is queued with UniqueInvoke under key 1 and runs as
      // SetInfoSummaryTimesWork.
      TimeEditorAsyncWorkQueue.UniqueInvoke(1, new VoidHandler(SetInfoSummaryTimesWork));
    }

    /// <summary>
    /// Gives each fixture in the context cue its time-group mask from the cue library, then sets
    /// TimeGroups to null on every other known fixture so that stale masks from a previous cue are
    /// not shown.
    /// </summary>
    private void SetInfoSummaryTimesWork()
    {
      // With no context cue or no cue info, nothing is changed, so existing TimeGroups values stay
      // in place.
      if (ContextCueHandle == null)
        return;
      PlaybackCueStateInfo info = ContextCueHandle.Info;
      if (info == null)
        return;

      // The library is asked only for fixtures listed in FixturesInThisCue, and the result is
      // keyed by fixture id.
      var timeGroups = CueLibrary.GetCueTimeGroupsForFixtures(info.Cue.Id, info.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
      foreach (KeyValuePair<int, AcwRecordMask> timeGroup in timeGroups)
      {
        // Ids the fixture registry does not know are skipped without error.
        if (Fixtures.TryGetFixtureInfo(timeGroup.Key, out FixtureStateInfo fixtureInfo))
          fixtureInfo.TimeGroups = timeGroup.Value;
      }

      // Only handles with Info are counted. Except yields distinct ids, so for cue fixtures 3 and
      // 5 and handles 3, 5, 8 and 8, only fixture 8 is cleared, once.
      IEnumerable<int> fixturesNotInCue = Fixtures.GetAllFixtureHandles(true)
        .Where(handle => handle.Info != null)
        .Select(handle => handle.Info.FixtureId)
        .Except(info.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
      foreach (int fixtureId in fixturesNotInCue)
      {
        if (Fixtures.TryGetFixtureInfo(fixtureId, out FixtureStateInfo fixtureInfo))
          fixtureInfo.TimeGroups = null;
      }
    }

    /// <summary>
    /// Returns null both when no handle exists for the id and when the handle has no Info, so
    /// callers check only for null.
    /// </summary>
    private FixtureStateInfo GetFixtureInfo(int fixtureId)
    {
      FixtureHandle fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);
      FixtureStateInfo fixtureStateInfo = null;
      if (fixtureHandle != null)
        fixtureStateInfo = fixtureHandle.Info;
      return fixtureStateInfo;
    }

    /// <summary>
    /// Runs on the calling thread and loads per-fixture AttributeTimes either for the attribute
    /// group being edited or for the context control, then queues the summary refresh.
    /// </summary>
    [MenuAction("SetInfoAttributeTimes", typeof(VoidHandler))]
    public void SetInfoAttributeTimes()
    {
      // Returns before SetInfoSummaryTimes, so with no context cue the summary is not refreshed
      // either.
      if (ContextCueHandle == null)
        return;
      int cueId = ContextCueHandle.CueId;
      if (EditingGroups)
      {
        AcwRecordMask editTimesAttributeGroup = EditTimesAttributeGroup;
        // With no attribute group selected, the method returns before the summary refresh is
        // queued.
        if (editTimesAttributeGroup == AcwRecordMask.None)
          return;
                // Group mode reads times for every fixture in the cue for the selected attribute
                // group mask.
                List<AttributeTimes> attributeGroupTimesAllFixtures = CueLibrary.GetCueAttributeGroupTimesAllFixtures(cueId, editTimesAttributeGroup);
        if (attributeGroupTimesAllFixtures != null)
        {
          foreach (AttributeTimes attributeTimes in attributeGroupTimesAllFixtures)
          {
            FixtureStateInfo fixtureInfo = GetFixtureInfo(attributeTimes.FixtureId);
            // Fixtures that are missing from the returned list keep whatever Times they already
            // had; only listed fixtures are overwritten.
            if (fixtureInfo != null)
              fixtureInfo.Times = attributeTimes;
          }
        }
      }
      else if (ContextControlInfo != null)
      {
                // Control mode uses the id of the context control's ControlInfo instead of an
                // attribute group.
                List<AttributeTimes> cueAttributeTimesAllFixtures = CueLibrary.GetCueAttributeTimesAllFixtures(cueId, ContextControlInfo.ControlInfo.Id);
        if (cueAttributeTimesAllFixtures != null)
        {
          foreach (AttributeTimes attributeTimes in cueAttributeTimesAllFixtures)
          {
            FixtureStateInfo fixtureInfo = GetFixtureInfo(attributeTimes.FixtureId);
            if (fixtureInfo != null)
              fixtureInfo.Times = attributeTimes;
          }
        }
      }
      // Reached after either mode, or when neither group editing nor a context control applies, so
      // the summary refresh is queued in all those cases.
      SetInfoSummaryTimes();
    }

    [MenuAction("ClearInfoTimes", typeof(VoidHandler))]
    public void ClearInfoTimes()
    {
      // The queue is flushed and cleared before the loop, so summary work queued earlier is not
      // left pending to refill TimeGroups after the reset below.
      TimeEditorAsyncWorkQueue.Flush(100);
      TimeEditorAsyncWorkQueue.Clear();
      foreach (FixtureHandle allFixtureHandle in Fixtures.GetAllFixtureHandles(true))
      {
        FixtureStateInfo info = allFixtureHandle.Info;
        if (info != null)
        {
          info.Times = null;
          // new AcwRecordMask?() is a nullable with no value, the same state
          // SetInfoSummaryTimesWork gives fixtures outside the cue.
          info.TimeGroups = new AcwRecordMask?();
        }
      }
    }

    /// <summary>
    /// Virtual, so a derived editor can supply a different ICueLibrary; by default it is the
    /// playbacks' Titan cue library used by all the times-editing methods above.
    /// </summary>
    public virtual ICueLibrary CueLibrary => Playbacks.TitanCueLibrary;
    #endregion

    #region PROGRAMMER TIME STUFF

        public bool ProgrammerTimesEditMode { get => programmerTimesEditModeProperty.Value; set => programmerTimesEditModeProperty.Value = value; }

        /// <summary>
        /// The setter moves the PlaybackInformationUpdated subscription from the old programmer to
        /// the new one and fills the properties at once. The equality check keeps repeated
        /// assignments from subscribing the same handler twice.
        /// </summary>
        protected PlaybackHandle SelectedProgrammer
        {
            get => selectedProgrammer;
            set
            {
                if (selectedProgrammer != value)
                {
                    // The old handle is unsubscribed only if its Info is still present.
                    if (selectedProgrammer != null && selectedProgrammer.Info != null)
                        selectedProgrammer.Info.PlaybackInformationUpdated -= selectedProgrammerInfo_Updated;
                    selectedProgrammer = value;
                    if (selectedProgrammer != null && selectedProgrammer.Info != null)
                    {
                        selectedProgrammer.Info.PlaybackInformationUpdated += selectedProgrammerInfo_Updated;
                        // Fill runs immediately so the properties show the new programmer without
                        // waiting for its first update event.
                        FillProgrammerProperties(selectedProgrammer.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Refills from the current selection rather than from sender, so an event from a handle
        /// that is no longer selected cannot leave stale values.
        /// </summary>
        private void selectedProgrammerInfo_Updated(object sender, EventArgs e)
        {
            if (selectedProgrammer != null && selectedProgrammer.Info != null)
                FillProgrammerProperties(selectedProgrammer.Info);
        }

        /// <summary>
        /// Same subscription pattern as SelectedProgrammer, but on the cue info's SelfUpdated
        /// event, and it fills from Info.Cue.
        /// </summary>
        protected PlaybackCueHandle SelectedProgrammerCue
        {
            get => selectedProgrammerCue;
            set
            {
                if (selectedProgrammerCue != value)
                {
                    if (selectedProgrammerCue != null && selectedProgrammerCue.Info != null)
                        selectedProgrammerCue.Info.SelfUpdated -= selectedProgrammerCueInfo_SelfUpdated;
                    selectedProgrammerCue = value;
                    if (selectedProgrammerCue != null && selectedProgrammerCue.Info != null)
                    {
                        selectedProgrammerCue.Info.SelfUpdated += selectedProgrammerCueInfo_SelfUpdated;
                        FillProgrammerCueProperties(selectedProgrammerCue.Info.Cue);
                    }
                }
            }
        }

        /// <summary>
        /// Reads selectedProgrammerCue again, so it uses the cue that is selected when the event
        /// fires.
        /// </summary>
        private void selectedProgrammerCueInfo_SelfUpdated(object sender, EventArgs e)
        {
            if (selectedProgrammerCue != null && selectedProgrammerCue.Info != null)
                FillProgrammerCueProperties(selectedProgrammerCue.Info.Cue);
        }

        [MenuAction("BeginProgrammerTimesEdit")]
        public void BeginProgrammerTimesEdit()
        {
            // Both handles come from CurrentProgrammerIds, and assigning them subscribes and fills
            // the properties before the edit mode flag is raised.
            SelectedProgrammer = Playbacks.GetPlaybackHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId, true, true);
            SelectedProgrammerCue = Playbacks.CueController.GetHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId, Playbacks.Programmers.CurrentProgrammerIds.CueId);
            ProgrammerTimesEditMode = true;
        }

        [MenuAction("FinishProgrammerTimesEdit")]
        public void FinishProgrammerTimesEdit()
        {
            // Assigning null unsubscribes from the previous programmer and cue events without any
            // refill, since the setters fill only for a non-null handle with Info.
            SelectedProgrammer = null;
            SelectedProgrammerCue = null;
            ProgrammerTimesEditMode = false;
        }
        #endregion

        #region PROGRAMMER TIME STUFF CONTINUED
        /// <summary>
        /// Each time value is shown as AcwTimeUsage.FromProgrammer when its source has the
        /// SourceProgrammer flag, otherwise as the stored value. For example, a fade whose Source
        /// is Cue|SourceProgrammer shows FromProgrammer even if Fade.Value holds a real time. All
        /// values are set with Owner credentials, which every handler in this file returns early
        /// for.
        /// </summary>
        protected void FillProgrammerCueProperties(PlaybackCueInformation timeInfo)
        {
            // A null cue leaves every programmer property unchanged.
            if (timeInfo != null)
            {
                programmerCueDelayInTime.SetValue(timeInfo.Delay.Source.HasFlag(AcwControlSource.SourceProgrammer) ? AcwTimeUsage.FromProgrammer : timeInfo.Delay.Value, MenuPropertyAuthorCredentials.Owner);
                programmerCueFadeInTime.SetValue(timeInfo.Fade.Source.HasFlag(AcwControlSource.SourceProgrammer) ? AcwTimeUsage.FromProgrammer : timeInfo.Fade.Value, MenuPropertyAuthorCredentials.Owner);
                programmerCueDelayOutTime.SetValue(timeInfo.DelayOut.Source.HasFlag(AcwControlSource.SourceProgrammer) ? AcwTimeUsage.FromProgrammer : timeInfo.DelayOut.Value, MenuPropertyAuthorCredentials.Owner);
                programmerCueFadeOutTime.SetValue(timeInfo.FadeOut.Source.HasFlag(AcwControlSource.SourceProgrammer) ? AcwTimeUsage.FromProgrammer : timeInfo.FadeOut.Value, MenuPropertyAuthorCredentials.Owner);
                // FixtureOverlap holds an int, so the FromProgrammer marker is cast to int to
                // share the same property type.
                programmerCueFixtureOverlap.SetValue(timeInfo.FixtureOverlap.Source.HasFlag(AcwControlSource.SourceProgrammer) ? ((int)AcwTimeUsage.FromProgrammer) : timeInfo.FixtureOverlap.Value, MenuPropertyAuthorCredentials.Owner);

                // The five InProgrammer flags are derived from the same cue information by
                // ProgrammerCueTimeSourceProperties rather than from the HasFlag checks above.
                ProgrammerCueTimeSourceProperties source = new ProgrammerCueTimeSourceProperties(timeInfo);
                FadeInProgrammer = source.IsFadeTimeInProgrammer;
                DelayInProgrammer = source.IsDelayTimeInProgrammer;
                FadeOutInProgrammer = source.IsFadeOutTimeInProgrammer;
                DelayOutInProgrammer = source.IsDelayOutTimeInProgrammer;
                FixtureOverlapInProgrammer = source.IsFixtureOverlapInProgrammer;
            }
        }
        #endregion
    }
}
