/*
 * Turns menu actions into calls on the Titan programmer, fixture and cue services for the current
 * fixture selection, passing along the current programmer ids and usually the session client id.
 * Several commands take an undo restore point through history before the change and set
 * Selection.StartNewSelection after it. Highlight state persists between calls in
 * highlightFixtureIds, which Highlight, ClearHighlight and NextPreviousHighlight add to and remove
 * from, read together with showHighlightOrientation and the highlight property. Flash commands
 * gather the flashed fixture ids in flashedFixtures so that ClearFlash can release them in one
 * call. The wheel handlers turn Increase and Decrease presses into value steps, time steps, nudges
 * or moves to another attribute function.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        // Dimmer level control id
        private const int LevelControlId = 16;

        // Generic attribute function id
        private const int GenericFunctionId = 1;

        // Methods
        #region Locate States

        /// <summary>
        /// Locates the selected fixtures.
        /// </summary>
        [MenuAction("LocateSelectedFixtures", LocateMaskId, false)]
        public void LocateSelectedFixtures(bool allAttributes)
        {
            // The locate mask stored in the mask editor is the default; passing allAttributes
            // replaces it with every attribute.
            AcwRecordMask maskAttributes = this.maskEditor.GetAcwAttributeMask(LocateMaskId);
            if (allAttributes)
            {
                maskAttributes = AcwRecordMask.AllAttributes;
            }

            // The restore point is taken before the locate is sent, so undo returns the fixture
            // controls to their state before this command.
            this.history.CreateRestorePoint(AcwRestoreType.FixtureControls);
            TitanProgrammers.LocateFixtures(this.Selection.GetSelectedFixtureIds(), maskAttributes, AcwLocateMode.StandardLocate, this.Programmers.CurrentProgrammerIds);
            // The selection flag is set only after the locate has been sent, the same order the
            // other commands here use.
            this.Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Locates black.
        /// </summary>
        [MenuAction("LocateBlack", "Locate Black")]
        public void LocateBlack()
        {
            this.history.CreateRestorePoint(AcwRestoreType.FixtureControls);
            // Unlike LocateSelectedFixtures, the stored locate mask is not consulted: the mask is
            // fixed to intensity and beam shutter, and the mode is LocateToBlack.
            this.TitanProgrammers.LocateFixtures(this.Selection.GetSelectedFixtureIds(), AcwRecordMask.Intens | AcwRecordMask.BeamShutter, AcwLocateMode.LocateToBlack, this.Programmers.CurrentProgrammerIds);
            this.Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Locates the dimmer level of the selected fixtures.
        /// </summary>
        [MenuAction("LocateSelectedFixturesDimmer", "Locate Dimmer")]
        public void LocateSelectedFixturesDimmer()
        {
            // Wraps the single dimmer level control id in a sequence and reuses the per-control
            // locate, so it gets the same restore point and selection flag.
            LocateSelectedFixturesControls(LevelControlId.ToEnumerable());
        }

        /// <summary>
        /// Locates the selected fixtures for the specified controls.
        /// </summary>
        [MenuAction("LocateSelectedFixturesControls", "Locate Attributes")]
        public void LocateSelectedFixturesControls(IEnumerable<int> controlIds)
        {
            // The restore point comes first, so this control-level locate can be undone like the
            // mask-based ones.
            history.CreateRestorePoint(AcwRestoreType.FixtureControls);
            // controlIds is materialised with ToList, so a lazy sequence is enumerated once here.
            // An empty sequence still creates the restore point taken above.
            TitanProgrammers.LocateFixtureControls(this.Selection.GetSelectedFixtureIds(),
                                                   controlIds.ToList(),
                                                   this.Programmers.CurrentProgrammerIds);
            Selection.StartNewSelection = true;
        }
        #endregion

        // Other commands
        #region Other Operations

        /// <summary>
        /// Locates the selected fixtures' dimmer levels to the specified shape.
        /// Normally this would only make sense for a LampOff shape.
        /// </summary>
        [MenuAction("LocateShapeFixturesDimmer", typeof(IntHandler))]
        public void LocateShapeFixturesDimmer(int shapeId)
        {
            // Works from the shape id rather than from the selection and passes the session client
            // id. No restore point is taken here.
            this.TitanProgrammers.LocateShapeFixturesDimmer(shapeId, this.Programmers.CurrentProgrammerIds, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Gets the most likely desired record mode for the record intens mask.
        /// </summary>
        [MenuAction("GuessLocateShared", typeof(StringHandler))]
        public void GuessLocateShared(string isSharedPropertyId)
        {
            // Asks for the guess with all attributes in the first mask and None in the other two.
            AcwPaletteMode paletteMode = this.TitanProgrammers.GuessRecordPaletteMode(AcwRecordMask.AllAttributes, AcwRecordMask.None, AcwRecordMask.None, this.Programmers.CurrentProgrammerIds);
            // Writes a boolean to the named menu property. It is true for any guessed palette mode
            // other than Tracking and false for Tracking.
            this.Provider.SetProperty(isSharedPropertyId, paletteMode != AcwPaletteMode.Tracking);
        }

        /// <summary>
        /// Records the current fixture state to the current cue for the selected fixtures 
        /// only if they are palette references.
        /// </summary>
        [MenuAction("RecordLocateState", "Record Locate")]
        public void RecordLocateState(bool shared)
        {
            // Each call creates a new session token. All attributes are recorded, and the shared
            // flag from the menu is passed straight through.
            this.TitanProgrammers.RecordLocate(this.Session.CreateToken(), AcwRecordMask.AllAttributes, 0, shared, this.Programmers.CurrentProgrammerIds, this.Session.ClientId);
        }

        /// <summary>
        /// Records the inverse of the current fixture state to the current cue for the selected fixtures 
        /// only if they are palette references.
        /// </summary>
        [MenuAction("RecordReleaseState", "Record Release")]
        public void RecordReleaseState(bool shared)
        {
            // Mirrors RecordLocateState with the same arguments, but calls RecordRelease.
            this.TitanProgrammers.RecordRelease(this.Session.CreateToken(), AcwRecordMask.AllAttributes, 0, shared, this.Programmers.CurrentProgrammerIds, this.Session.ClientId);
        }


        /// <summary>
        /// Flips the pan and tilt channels for all selected fixtures.
        /// </summary>
        [MenuAction("FlipPanTilt", "Flip Pan and Tilt")]
        public void FlipPanTilt()
        {
            //Implementation simply calls the restore points and sets the 
            //selection flag, the rest is done in TFE and Titan.
            this.history.CreateRestorePoint(AcwRestoreType.PanTilt);
            // The flip is sent after a PanTilt restore point, so it can be undone as a pan/tilt
            // change rather than a general control change.
            this.TitanFixtures.FlipPanAndTilt(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds());
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Updates the offsets based upon the current locate state.
        /// </summary>
        [MenuAction("UpdateOffsetFromLocate", typeof(VoidHandler))]
        public void UpdateOffsetFromLocate()
        {
            // Ids come from the TitanId of each handle in AllSelectedFixtures rather than from
            // GetSelectedFixtureIds. No restore point is created before the offsets change.
            List<int> selectedFixtures = Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();
            Fixtures.SetOffsetsToCurrentFromLocate(Programmers.CurrentProgrammerIds, selectedFixtures);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Updates the offsets based upon the current release state.
        /// </summary>
        [MenuAction("UpdateOffsetFromRelease", typeof(VoidHandler))]
        public void UpdateOffsetFromRelease()
        {
            // Uses the same id collection as UpdateOffsetFromLocate; only the source state
            // differs, release instead of locate.
            List<int> selectedFixtures = Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();
            Fixtures.SetOffsetsToCurrentFromRelease(Programmers.CurrentProgrammerIds, selectedFixtures);
            Selection.StartNewSelection = true;
        }
        #endregion

        #region Highlight

        /// <summary>
        /// Gets a value indicating whether highlight is enabled.
        /// </summary>
        public bool HighlightEnabled
        {
            // The flag is held in the highlight property object, and reads and writes go through
            // its Value.
            get { return highlight.Value; }
            set { highlight.Value = value; }
        }

        /// <summary>
        /// Shows the orientation of highlighted fixtures.
        /// </summary>
        [MenuAction("ShowHighlightOrientation")]
        public void ShowHighlightOrientation()
        {
            // The flag is stored even while highlight is off, so the next UpdateHighlight uses it.
            // While highlight is on, the fixtures are refreshed at once.
            showHighlightOrientation = true;
            if (HighlightEnabled)
            {
                UpdateHighlight();
            }
        }

        /// <summary>
        /// Hides the orientation of highlighted fixtures.
        /// </summary>
        [MenuAction("HideHighlightOrientation")]
        public void HideHighlightOrientation()
        {
            // Counterpart of ShowHighlightOrientation: it clears the flag and refreshes only when
            // highlight is enabled.
            showHighlightOrientation = false;
            if (HighlightEnabled)
            {
                UpdateHighlight();
            }
        }

        #region Helpers

        /// <summary>
        /// Signals that the highlight state has changed.
        /// </summary>
        [MenuPropertyChanged("Highlight")]
        private void HighlightStateChanged(object sender, EventArgs e)
        {
            // When highlight is switched off, every tracked highlighted or lowlit fixture is cleared.
            if (HighlightEnabled)
            {
                // Switching on reapplies highlight to the current selection through
                // UpdateHighlight.
                UpdateHighlight();
            }
            else
            {
                // The parameterless overload is used so that highlightFixtureIds is emptied as
                // well as the fixtures being cleared in Titan.
                ClearHighlight();
            }
        }

        #endregion
        #endregion

        // Actions
        #region Highlight Operations

        /// <summary>
        /// Toggles the highlight state.
        /// </summary>
        [MenuAction("ToggleHighlight", typeof(VoidHandler))]
        public void ToggleHighlight()
        {
            // Goes through the HighlightEnabled setter, so the new value lands in the highlight
            // property object.
            HighlightEnabled = !HighlightEnabled;
        }

        /// <summary>
        /// Records the attributes in the highlight mask as the highlight state.
        /// </summary>
        [MenuAction("StoreHighlightState", typeof(VoidHandler))]
        public void StoreHighlightState()
        {
            // The highlight mask, not the locate mask, decides which attributes of the selected
            // fixtures are stored.
            AcwRecordMask maskAttributes = this.maskEditor.GetAcwAttributeMask(HighlightMaskId);
            this.TitanFixtures.StoreHighlightState(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), maskAttributes, 0, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Records the attributes in the highlight mask as the lowlight state.
        /// </summary>
        [MenuAction("StoreLowlightState", typeof(VoidHandler))]
        public void StoreLowlightState()
        {
            // Uses the same mask and fixture set as StoreHighlightState but stores them as the
            // lowlight state.
            AcwRecordMask maskAttributes = this.maskEditor.GetAcwAttributeMask(HighlightMaskId);
            this.TitanFixtures.StoreLowlightState(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), maskAttributes, 0, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Turns on higlight/lowlight on fixtures.
        /// </summary>
        public void Highlight(List<int> selectedFixtureIds, IEnumerable<int> newHighlightFixtureIds)
        {
            // Exclude selected and highlighted fixtures
            var oldFixtures = new HashSet<int>(highlightFixtureIds);
            // Worked case: tracked ids {1,2,3} and selected [2,3,4] leave oldFixtures as {1}, so
            // only fixture 1 is cleared before the new state is sent.
            foreach (var fixtureId in selectedFixtureIds)
            {
                oldFixtures.Remove(fixtureId);
            }

            // Clearing before the new HighlightLowlight call also removes these ids from
            // highlightFixtureIds, so fixtures that have left the selection drop out of the
            // tracking set.
            ClearHighlight(oldFixtures);

            // newHighlightFixtureIds is copied into a new list and passed first, with
            // selectedFixtureIds second. The blind state and the orientation flag are passed along
            // with them.
            TitanFixtures.HighlightLowlight(new List<int>(newHighlightFixtureIds), selectedFixtureIds, Programmers.BlindActive, showHighlightOrientation, Session.ClientId);
            // Tracks the ids just sent, so a later Highlight or ClearHighlight call can reach
            // them.
            highlightFixtureIds.AddMany(selectedFixtureIds);
        }

        /// <summary>
        /// Turns off highlight/lowlight on fixtures.
        /// </summary>
        public void ClearHighlight()
        {
            // Passes the tracking set itself to the overload, then empties it outright afterwards.
            ClearHighlight(highlightFixtureIds);
            highlightFixtureIds.Clear();
        }

        /// <summary>
        /// Turns off highlight/lowlight on fixtures.
        /// </summary>
        public void ClearHighlight(ICollection<int> fixtureIds)
        {
            // An empty collection makes no call to Titan and leaves the tracking set untouched.
            if (fixtureIds.Count > 0)
            {
                TitanFixtures.ClearHighlightLowlight(new List<int>(fixtureIds), Session.ClientId);
                // Keeps highlightFixtureIds in step with what Titan was told to clear.
                highlightFixtureIds.RemoveMany(fixtureIds);
            }
        }

        /// <summary>
        /// Updates the highlight state.
        /// </summary>
        private void UpdateHighlight()
        {
            // Also runs when highlight is off but highlightFixtureIds still holds ids.
            if (HighlightEnabled || highlightFixtureIds.Count > 0)
            {
                // GetAllSelectedFixtureIds is passed as the kept selection, and
                // GetSelectedFixtureIds as the new highlight ids.
                Highlight(Selection.GetAllSelectedFixtureIds(), Selection.GetSelectedFixtureIds());
            }
        }

        /// <summary>
        /// Updates the highlight state as next/previous are pressed.
        /// </summary>
        /// <param name="e"></param>
        private void NextPreviousHighlight(EventArgs e)
        {
            // Uses the same gate as UpdateHighlight, so stepping through the selection touches
            // highlight only while it is on or while fixtures are still tracked.
            if (HighlightEnabled || highlightFixtureIds.Count > 0)
            {
                // e is expected to be FixtureSelectionChangedEventArgs, and its four added/removed
                // lists are read below.
                FixtureSelectionChangedEventArgs args = e as FixtureSelectionChangedEventArgs;

                // Fixtures that joined either the pattern or the full selection form the first
                // list.
                List<int> startHighlighting = new List<int>();
                startHighlighting.AddRange(args.PatternAddedFixtures.Select(f => f.Handle.FixtureId).ToList());
                startHighlighting.AddRange(args.FullSelectionAddedFixtures.Select(f => f.Handle.FixtureId).ToList());

                // Fixtures that left either the pattern or the full selection form the second
                // list.
                List<int> stopHighlighting = new List<int>();
                stopHighlighting.AddRange(args.PatternRemovedFixtures.Select(f => f.Handle.FixtureId).ToList());
                stopHighlighting.AddRange(args.FullSelectionRemovedFixtures.Select(f => f.Handle.FixtureId).ToList());

                // Only the changed fixtures are sent, rather than the whole selection that
                // UpdateHighlight sends.
                TitanFixtures.HighlightLowlight(startHighlighting, stopHighlighting, Programmers.BlindActive, showHighlightOrientation, Session.ClientId);
                // Both lists are added to the tracking set, so a later ClearHighlight reaches the
                // fixtures that left the selection as well as those that joined it.
                highlightFixtureIds.AddMany(stopHighlighting);
                highlightFixtureIds.AddMany(startHighlighting);
            }
        }
        #endregion

        // Attribute manipulations
        #region Attribute Manipulations
        [MenuAction("RemainderDim", "Remainder Dim")]
        public void RemainderDim()
        {
            // One AttributeChange restore point covers the whole remainder dim.
            history.CreateRestorePoint(AcwRestoreType.AttributeChange);
            // Except compares handles using the equality defined for the handle type. A fixture is
            // left out only if its handle matches one in AllSelectedFixtures.
            var allFixtures = Fixtures.GetAllFixtureHandles(true);
            var unselectedFixtures = allFixtures.Except(Selection.AllSelectedFixtures);

            List<int> unselectedFixtureIds = new List<int>();
            foreach (var fixture in unselectedFixtures)
            {
                unselectedFixtureIds.Add(fixture.FixtureId);
            }

            // Sets the level control to zero, with the generic function id, on every unselected
            // fixture. The true argument sits where SetControlValue passes its programmer flag.
            // Example: with fixtures 1 to 5 and fixtures 2 and 3 selected, fixtures 1, 4 and 5 go
            // to zero.
            TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, unselectedFixtureIds,
                                LevelControlId, new ControlValue(GenericFunctionId, AcwRangeValue.Zero),
                                true, Session.ClientId);

            // Marks the dimmer as the last edited attribute on those same fixtures, as
            // SetControlValue does for its own changes.
            SetLastEditedAttribute(unselectedFixtureIds, LevelControlId);

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// FlashOn and FlashOut differ only in the level argument: 1 here and 0 in FlashOut. Both
        /// pass true in the position where ClearFlash passes false.
        /// </summary>
        [MenuAction("FlashOn", "Flash On")]
        public void FlashOn()
        {
            var selectedFixtureIds = Selection.GetSelectedFixtureIds();
            // The first flash keeps the selection list itself, and later flashes take the union,
            // so ids pile up until ClearFlash. Example: flashing [1,2] and then [2,3] leaves
            // [1,2,3].
            flashedFixtures = flashedFixtures != null ? flashedFixtures.Union(selectedFixtureIds).ToList() : selectedFixtureIds;
            this.TitanFixtures.FlashFixture(selectedFixtureIds, 1, true, Session.ClientId, Programmers.ABOutputStream);
        }

        [MenuAction("FlashOut", "Flash Out")]
        public void FlashOut()
        {
            var selectedFixtureIds = Selection.GetSelectedFixtureIds();
            // Shares the accumulation with FlashOn, so fixtures flashed out are also released by
            // ClearFlash.
            flashedFixtures = flashedFixtures != null ? flashedFixtures.Union(selectedFixtureIds).ToList() : selectedFixtureIds;
            this.TitanFixtures.FlashFixture(selectedFixtureIds, 0, true, Session.ClientId, Programmers.ABOutputStream);
        }

        /// <summary>
        /// Clear the current flash
        /// </summary>
        [MenuAction("ClearFlash", typeof(VoidHandler))]
        public void ClearFlash()
        {
            // Does nothing when nothing has been flashed since the last clear.
            if (flashedFixtures != null)
            {
                // Sends every accumulated fixture in one call with 0 and false, then resets the
                // list to null so the next flash starts a new one.
                this.TitanFixtures.FlashFixture(flashedFixtures, 0, false, Session.ClientId, Programmers.ABOutputStream);
                flashedFixtures = null;
            }
        }

        /// <summary>
        /// false clears the control, passing true to Clear. true calls IncrementAttributeFunction
        /// with a step of 0, a count of 1 and the active fan curve.
        /// </summary>
        [MenuAction("SetControlProgrammer", typeof(IntBooleanHandler))]
        public void SetControlProgrammer(int controlId, bool programmer)
        {
            if (!programmer)
                Clear(controlId, true);
            else IncrementAttributeFunction(controlId, 0, 1, false, ActiveFanCurve);
        }

        /// <summary>
        /// Annotates the script context with the control's name before any restore point or value
        /// change.
        /// </summary>
        [MenuAction("SetControlValue", "Set {0} Control")]
        public void SetControlValue(IFixtureAttribute control, int functionId, float value, bool programmer, bool createRestorePoint)
        {
            ActionScript.AnnotateContextDescription(control.Name);

            if (createRestorePoint)
            {
                history.CreateRestorePoint(AcwRestoreType.AttributeChange);
            }

            ControlValue rawValue = new ControlValue() { FunctionId = functionId };
            // A range with a display value but no scaled value maps the 0 to 1 input linearly
            // between StartValue and EndValue. The result is rounded to Precision decimal places.
            // Example: start 0, end 360 and value 0.25 give 90.
            if (control.SelectedFunction.Range.HasDisplayValue && !control.SelectedFunction.Range.HasScaledValue)
            {
                float displayValue = control.SelectedFunction.Range.StartValue
                    + (control.SelectedFunction.Range.EndValue - control.SelectedFunction.Range.StartValue) * value;

                displayValue = (float)Math.Round(displayValue, (int)control.SelectedFunction.Precision);
                rawValue.RangeValue = AcwRangeValue.FromDisplayValue(displayValue);
            }
            else
            {
                // In every other case the input is used directly as a scaled value.
                rawValue.RangeValue = AcwRangeValue.FromScaledValue(value);
            }

            // Delegates to the id-based overload, which applies the value to the current
            // selection.
            SetControlValue(control.ControlId, rawValue, programmer);
        }

        /// <summary>
        /// Sets the control value based directly on the control and function id.
        /// </summary>
        [MenuAction("SetControlValueById", "Set Control")]
        public void SetControlValueById(int controlId, int functionId, float value, bool programmer, bool createRestorePoint)
        {
            if (createRestorePoint)
            {
                history.CreateRestorePoint(AcwRestoreType.AttributeChange);
            }

            // Always treats value as scaled; it skips the display-range conversion that the
            // IFixtureAttribute overload performs.
            SetControlValue(controlId, new ControlValue(functionId, AcwRangeValue.FromScaledValue(value)), programmer);
        }

        public void SetControlValue(int controlId, ControlValue value, bool programmer)
        {
            // The value is applied to GetSelectedFixtureIds. The selection is read again below for
            // the last-edited record.
            TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(),
                controlId, value, programmer, Session.ClientId);

            // Register last edited attributes
            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), controlId);

            if (programmer)
            {
                // Do this _after_ otherwise screen does not show change to programmer values
                Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Builds one PlaybackCueControlInformation per fixture, bound to the current programmer's
        /// playback and cue. All entries are sent in a single call under the caller's token.
        /// </summary>
        public void SetControlTimes(AcwTransactionToken token, int controlId, List<int> fixtureIds, AcwTimeSpan value, AttributeElement option)
        {
            List<PlaybackCueControlInformation> fixtureControlInfo = new List<PlaybackCueControlInformation>();
            foreach (var fixtureId in fixtureIds)
            {
                var ctrlInfo = new PlaybackCueControlInformation();
                switch (option)
                {
                    case AttributeElement.Fade:
                        // The NotDefined time usage, cast to a span, marks the case that is
                        // swapped for an AttributeTime built from Last. Any other span is used as
                        // the time itself.
                        if (value == (AcwTimeSpan)AcwTimeUsage.NotDefined)
                        {
                            // A value of AcwTimeUsage.Last indicates default for the session.
                            ctrlInfo.Times.Fade = new AttributeTime(AcwTimeUsage.Last);
                        }
                        else
                        {
                            ctrlInfo.Times.Fade = new AttributeTime(value);
                        }
                        break;
                    case AttributeElement.Delay:
                        if (value == (AcwTimeSpan)AcwTimeUsage.NotDefined)
                        {
                            // A value of AcwTimeUsage.Last indicates default for the session.
                            ctrlInfo.Times.Delay = new AttributeTime(AcwTimeUsage.Last);
                        }
                        else
                        {
                            ctrlInfo.Times.Delay = new AttributeTime(value);
                        }
                        break;
                    case AttributeElement.Level:
                        // A Level option skips the fixture entirely, so with Level every fixture
                        // is skipped and the list that is sent is empty.
                        continue;
                }

                // Reached for Fade, Delay and any option the switch does not list. For unlisted
                // options the entry carries no new time.
                ctrlInfo.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                ctrlInfo.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                ctrlInfo.Id = controlId;
                ctrlInfo.FixtureId = fixtureId;

                fixtureControlInfo.Add(ctrlInfo);
            }

            // A single call covers all fixtures, so they share one token.
            CueLibrary.SetCueControlInformation(token, fixtureControlInfo, Programmers.ABOutputStream, Session.ClientId);

            Selection.StartNewSelection = true;
        }

        #region FixtureEditor

        /// <summary>
        /// Sets the fixture's control to freeze
        /// </summary>
        /// <param name="fixtures">List of fixtures</param>
        /// <param name="control">The control id</param>
        /// <param name="value"></param>
        [MenuAction("FreezeFixtureControl", "Freeze Fixture Control")]
        public void FreezeFixtureControl(List<int> fixtures, int control, bool value)
        {
            // Each call creates its own session token and acts on the fixture list it is given,
            // not on the selection.
            Fixtures.TitanFixtures.FreezeFixtureControl(Session.CreateToken(), fixtures, control, value);
        }

        /// <summary>
        /// Sets the fixture's control to invert
        /// </summary>
        /// <param name="fixtures">List of fixtures</param>
        /// <param name="control">The control id</param>
        /// <param name="value"></param>
        [MenuAction("InvertFixtureControl", "Invert Fixture Control")]
        public void InvertFixtureControl(List<int> fixtures, int control, bool value)
        {
            // Follows the same token and fixture-list pattern as FreezeFixtureControl.
            Fixtures.TitanFixtures.SetFixtureControlInverted(Session.CreateToken(), fixtures, control, value);
        }

        /// <summary>
        /// Sets the fixture's control limit
        /// </summary>
        /// <param name="fixtures">List of fixtures</param>
        /// <param name="control">The control id</param>
        /// <param name="value"></param>
        /// <param name="upperLimit"></param>
        [MenuAction("SetFixtureControlLimit", typeof(FixtureControlLimitHandler))] 
        public void SetFixtureControlLimit(List<int> fixtures, int control, float value, bool upperLimit)
        {
            // upperLimit is placed before value in the call on Fixtures, the reverse of this
            // method's parameter order.
            Fixtures.SetFixtureControlLimit(fixtures, control, upperLimit, value);
        }
        #endregion

        #endregion

        #region Wheels

        /// <summary>
        /// Wheel changes handling.
        /// </summary>
        [MenuAction("WheelViewValueChanged", typeof(GroupItemNewTimeStampLevelHandler))]
        public void WheelViewValueChanged(string areaName, int wheelIndex, int timeStamp)
        {
            // The wheel index picks the attribute. A missing attribute or a missing selected
            // function ends the handler.
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute == null || attribute.SelectedFunction == null)
            {
                return;
            }

            // Only Increase and Decrease are handled; any other area name does nothing.
            if (new[] { "Increase", "Decrease" }.Contains(areaName))
            {
                // flag records whether the value actually moved. When it stays false, control
                // reaches the function stepping at the end.
                bool flag = false;
                if (attribute.SelectedFunction.HasRange)
                {
                    var attributeMap = attribute as IFixtureAttribute;
                    if (attributeMap != null)
                    {
                        // Always use scaled value if possible, otherwise 100's of % and degrees don't work
                        bool scaledRange = attributeMap.SelectedFunction.Range.HasDisplayValue && !attributeMap.SelectedFunction.Range.HasScaledValue;

                        var startValue = scaledRange
                                             ? attributeMap.SelectedFunction.Range.DisplayValue
                                             : attributeMap.SelectedFunction.Range.ScaledValue;

                        var newValue = .0f;
                        switch (areaName)
                        {
                            case "Increase":
                                // IncrementAttribute returns the new value. The step is 0.01 on
                                // display-only ranges and 0.05 otherwise, negated for Decrease.
                                newValue = IncrementAttribute(attributeMap, scaledRange ? 0.01f : 0.05f);
                                break;
                            case "Decrease":
                                newValue = IncrementAttribute(attributeMap, scaledRange ? -0.01f : -0.05f);
                                break;
                            default:
                                return;
                        }

                        // Compared against the value read before the step, so an unchanged value
                        // leaves flag false.
                        flag = newValue != startValue;

                        var value = scaledRange ? attributeMap.SelectedFunction.GetControlValueFromDisplay(newValue) : attributeMap.SelectedFunction.GetControlValueFromScaled(newValue);
                        
                        // The value is written to the programmer whether or not it moved.
                        SetControlValue(attributeMap.ControlId, value, true);

                        if (flag)
                        {
                            // A moved value ends the handler. An unmoved one passes over the else
                            // branch and reaches the function step at the end.
                            return;
                        }
                    }
                    else
                    {
                        // For ranged attributes that are not IFixtureAttribute, the default step
                        // is 0.05 and is applied incrementally.
                        float incrementsPercent = 0.05f;
                        bool incremental = true;

                        if(ContextFixture != null && ContextFixture.Info != null && ContextFixture.Info.PhysicalInfo != null)
                        {
                            //Now use a property (if present) to override
                            ActionParameter pp;
                            if (ContextFixture.Info.PhysicalInfo.TryGetProperty(attribute.AttributeId, out pp))
                            {
                                MenuProperty<double> dp = pp as MenuProperty<double>;
                                if(dp != null)
                                {
                                    if(!String.IsNullOrEmpty(dp.FormatString))
                                    {
                                        // The format string of the physical-info property picks
                                        // the step: a degree sign gives 0.01, and otherwise any
                                        // "m" gives 5.0 applied non-incrementally. The degree
                                        // check runs first, so a string containing both gets 0.01.
                                        if (dp.FormatString.Contains("°"))
                                            incrementsPercent = 0.01f;
                                        else if (dp.FormatString.Contains("m"))
                                        {
                                            incrementsPercent = 5.0f;
                                            incremental = false;
                                        }
                                    }
                                }
                            }
                        }

                        float delta;
                        switch(areaName)
                        {
                            case "Increase":
                                delta = incrementsPercent;
                            break;
                            case "Decrease":
                                delta = -1 * incrementsPercent;
                            break;
                            default:
                            return;
                        }
                        // This branch always returns, so it never reaches the function stepping
                        // below.
                        IncrementAttributeFunction(attribute, delta, 1, incremental);
                        return;
                    }
                }
                else if(ContextFixture != null && ContextFixture.Info != null && ContextFixture.Info.PhysicalInfo != null)
                {                    
                    // A range-less attribute whose physical-info property is a boolean is nudged,
                    // with Decrease selecting the other direction. Any other attribute falls
                    // through to the function step.
                    ActionParameter pp;
                    if(ContextFixture.Info.PhysicalInfo.TryGetProperty(attribute.AttributeId, out pp))
                    {
                        MenuProperty<bool> bp = pp as MenuProperty<bool>;
                        if(bp != null)
                        {
                            NudgeAttribute(attribute, areaName == "Decrease");
                            return;
                        }
                    }
                }               

                // Reached when a ranged IFixtureAttribute did not move or a range-less attribute
                // was not nudged. Increase moves to the next function and Decrease to the previous
                // one.
                if (!flag)
                {
                    switch (areaName)
                    {
                        case "Increase":
                            NextAttributeFunction(wheelIndex, true, false);
                            break;
                        case "Decrease":
                            PreviousAttributeFunction(wheelIndex, true, false);
                            break;
                    }
                }
            }
        }

        [MenuAction("TimesWheelViewValueChanged", "Adjust Times")]
        public void TimesWheelViewValueChanged(string areaName, int wheelIndex, int timeStamp)
        {
            // Only wheel attributes that are IFixtureAttribute take time changes; others end the
            // handler.
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;
            if (attribute == null || attribute.SelectedFunction == null)
            {
                return;
            }

            // Four area names are handled; any other does nothing.
            if (new[] { "IncreaseFade", "IncreaseDelay", "DecreaseFade", "DecreaseDelay" }.Contains(areaName))
            {
                // One script token is created per press and passed to the time update.
                AcwTransactionToken token = this.Session.CreateScriptToken();
                var timeSpan = (AcwTimeSpan)TimeSpan.Zero;

                switch (areaName)
                {
                    case "IncreaseFade":
                        // Each press steps the chosen time by half a second.
                        // IncrementAttributeTime returns the new span, which SetControlTimes
                        // writes on this control for every selected fixture.
                        timeSpan = this.IncrementAttributeTime(attribute, TimeSpan.FromSeconds(0.5), AttributeElement.Fade);
                        this.SetControlTimes(token, attribute.ControlId, this.Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Fade);
                        break;
                    case "DecreaseFade":
                        timeSpan = this.IncrementAttributeTime(attribute, TimeSpan.FromSeconds(-0.5), AttributeElement.Fade);
                        this.SetControlTimes(token, attribute.ControlId, this.Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Fade);
                        break;
                    case "IncreaseDelay":
                        timeSpan = this.IncrementAttributeTime(attribute, TimeSpan.FromSeconds(0.5), AttributeElement.Delay);
                        this.SetControlTimes(token, attribute.ControlId, this.Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Delay);
                        break;
                    case "DecreaseDelay":
                        timeSpan = this.IncrementAttributeTime(attribute, TimeSpan.FromSeconds(-0.5), AttributeElement.Delay);
                        this.SetControlTimes(token, attribute.ControlId, this.Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Delay);
                        break;
                    default:
                        return;
                }
            }
        }
        #endregion
    }
}
