/*
 * Implements the fixture editor's menu actions that write attribute values, fade and delay times,
 * flash states and per-fixture flags. Most actions read the selected fixture ids from Selection
 * and can first save an undo restore point through history. They then send the change to
 * TitanFixtures or CueLibrary under Programmers.CurrentProgrammerIds and Session.ClientId, and
 * afterwards record the last edited attribute or set Selection.StartNewSelection. Wheel handlers
 * turn an on-screen area name into a nudge, a function step, or a 500 ms change of fade or delay.
 * The flash actions share the flashedFixtures list, which ClearFlash consumes and resets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Sends a selection change to the highlight system. Fixture ids added or removed by either
        /// the pattern or the full selection are gathered into two lists and passed to
        /// HighlightLowlight. It runs while highlight is enabled, and also while any id remains in
        /// highlightFixtureIds, so removals are still sent after highlight is switched off.
        /// </summary>
        private void NextPreviousHighlight(EventArgs e)
        {
            if (HighlightEnabled || highlightFixtureIds.Count > 0)
            {
                // The result of the as cast is dereferenced without a check, so e must be a
                // FixtureSelectionChangedEventArgs here.
                var ae = e as FixtureSelectionChangedEventArgs;
                var added = ae.PatternAddedFixtures.Select(f => f.Handle.FixtureId).ToList();
                added.AddRange(ae.FullSelectionAddedFixtures.Select(f => f.Handle.FixtureId).ToList());

                var removed = ae.PatternRemovedFixtures.Select(f => f.Handle.FixtureId).ToList();
                removed.AddRange(ae.FullSelectionRemovedFixtures.Select(f => f.Handle.FixtureId).ToList());
                TitanFixtures.HighlightLowlight(added, removed, Programmers.BlindActive, showHighlightOrientation, Session.ClientId);
                // Both lists are added to the tracked ids. This method never takes ids out of
                // highlightFixtureIds.
                highlightFixtureIds.AddMany(removed);
                highlightFixtureIds.AddMany(added);
            }
        }

        /// <summary>
        /// Sets control 16 to zero on every fixture that is not selected, after saving a restore
        /// point. The list starts from all fixture handles and drops the selected handles. It then
        /// drops the super ids of selected fixtures, so the parent of a selected sub-fixture is
        /// left alone too. Example: fixtures 1 to 4, with 2 selected and its super id 4, gives the
        /// list {1, 3}.
        /// </summary>
        [MenuAction("RemainderDim", "Remainder Dim", true)]
        public void RemainderDim()
        {
            history.CreateRestorePoint(AcwRestoreType.RestoreTypeNone, null);

            var list = Fixtures.GetAllFixtureHandles(true).Except(Selection.AllSelectedFixtures).Select(item => item.FixtureId).Except(Selection.AllSelectedFixtures.Select(item => item.Info.SuperId)).ToList();
            
            // Function id 1 with a zero range value. The true is in the same argument place as the
            // programmer flag in SetControlValue, so the zero goes into the programmer.
            TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, list, 16, new ControlValue(1, AcwRangeValue.Zero), true, Session.ClientId);
            SetLastEditedAttribute(list, 16);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Flashes the selected fixtures at level 1.0 and adds them to flashedFixtures so that
        /// ClearFlash can release them later. Union keeps each id only once when the same fixtures
        /// are flashed again.
        /// </summary>
        [MenuAction("FlashOn", "Flash On", true)]
        public void FlashOn()
        {
            var fixtureIds = Selection.GetSelectedFixtureIds();
            flashedFixtures = flashedFixtures == null ? fixtureIds : flashedFixtures.Union(fixtureIds).ToList();
            TitanFixtures.FlashFixture(fixtureIds, 1.0f, true, false, Session.ClientId, Programmers.ABOutputStream);
        }

        /// <summary>
        /// Same bookkeeping as FlashOn, but flashes at level 0 and passes true as the fourth
        /// argument where FlashOn passes false.
        /// </summary>
        [MenuAction("FlashOut", "Flash Out", true)]
        public void FlashOut()
        {
            var fixtureIds = Selection.GetSelectedFixtureIds();
            flashedFixtures = flashedFixtures == null ? fixtureIds : flashedFixtures.Union(fixtureIds).ToList();
            TitanFixtures.FlashFixture(fixtureIds, 0f, true, true, Session.ClientId, Programmers.ABOutputStream);
        }

        /// <summary>
        /// Releases every fixture flashed since the last clear in one call. It passes false as the
        /// third argument where the flash actions pass true, then drops the list. With nothing
        /// flashed it does nothing.
        /// </summary>
        [MenuAction("ClearFlash", "Clear Flash", true)]
        public void ClearFlash()
        {
            if (flashedFixtures != null)
            {
                TitanFixtures.FlashFixture(flashedFixtures, 0f, false, false, Session.ClientId, Programmers.ABOutputStream);
                flashedFixtures = null;
            }
        }

        /// <summary>
        /// With programmer false the control is cleared from the programmer. With true it calls
        /// IncrementAttributeFunction with an increment of 0 on the active fan curve.
        /// </summary>
        [MenuAction("SetControlProgrammer", typeof(IntBooleanHandler))]
        public void SetControlProgrammer(int controlId, bool programmer)
        {
            if (programmer == false)
            {
                Clear(controlId, true);
            }
            else
            {
                IncrementAttributeFunction(controlId, 0f, 1.0f, false, ActiveFanCurve, 0);
            }
        }

        /// <summary>
        /// Turns a normalised 0 to 1 value into a ControlValue for functionId and writes it to the
        /// selection. When the selected function's range has display values but no scaled value,
        /// the value is mapped linearly from StartValue to EndValue and rounded. Otherwise it is
        /// passed on as a scaled value. Example: start 0, end 360, value 0.25 gives a display value
        /// of 90.
        /// </summary>
        [MenuAction("SetControlValue", "Set {0}", false)]
        public void SetControlValue(IFixtureAttribute control, int functionId, float value, bool programmer, bool createRestorePoint)
        {
            ActionScript.AnnotateContextDescription(control.Name);

            // The restore point is taken before the write, so undo returns to the value held
            // before this call.
            if (createRestorePoint)
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeNone, null);

            var attribute = new ControlValue();

            attribute.FunctionId = functionId;

            if (control.SelectedFunction.Range.HasDisplayValue && !control.SelectedFunction.Range.HasScaledValue)
            {
                //This ironically assumes that all HasDisplayValue have a Start And End Value
                float val = control.SelectedFunction.Range.StartValue + (control.SelectedFunction.Range.EndValue - control.SelectedFunction.Range.StartValue) * value;
                // Precision is cast to int and used as the number of decimal places to keep.
                val = (float)Math.Round(val, (int)control.SelectedFunction.Precision);
                attribute.RangeValue = AcwRangeValue.FromDisplayValue(val);
            }
            else
                attribute.RangeValue = AcwRangeValue.FromScaledValue(value);

            SetControlValue(control.ControlId, attribute, programmer);
        }

        /// <summary>
        /// Finds the control by display name among ContextAttributes; an unknown name does nothing
        /// and a duplicate name takes the first match. The function is chosen by name, falling back
        /// to the control's selected function and then to id 1. The value always goes through
        /// SetControlValueById, so it is treated as scaled with no display-value mapping.
        /// </summary>
        [MenuAction("SetControlValueByName", "Set {0}", true)]
        public void SetControlValueByName(string controlName, string functionName, float value, bool programmer, bool createRestorePoint)
        {
            ActionScript.AnnotateContextDescription(controlName);
            var control = ContextAttributes.Values.FirstOrDefault(a => a.Name == controlName) as IFixtureAttribute;

            if (control != null)
            {
                int controlId = control.ControlId;

                var function = control.Functions.FirstOrDefault(f => f.Name == functionName);

                int functionId = 1;

                if (function != null)
                    functionId = function.Id;
                else if (control.SelectedFunction != null)
                    functionId = control.SelectedFunction.Id;

                SetControlValueById(controlId, functionId, value, programmer, createRestorePoint);
            }
        }

        /// <summary>
        /// Returns 0 when no context attribute has that name or the match is not an
        /// IFixtureAttribute.
        /// </summary>
        [MenuAction("GetControlIdFromName", (string)null)]
        public int GetControlIdFromName(string controlName)
        {
            var control = ContextAttributes.Values.FirstOrDefault(a => a.Name == controlName) as IFixtureAttribute;

            return (control == null) ? 0 : control.ControlId;
        }

        /// <summary>
        /// Writes value as a scaled range value for functionId, with no display-value conversion.
        /// </summary>
        [MenuAction("SetControlValueById", "Set Attribute")]
        public void SetControlValueById(int controlId, int functionId, float value, bool programmer, bool createRestorePoint)
        {
            if (createRestorePoint)
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeNone, null);

            SetControlValue(controlId, new ControlValue(functionId, AcwRangeValue.FromScaledValue(value)), programmer);
        }

        /// <summary>
        /// Spreads an increment across the selection. Fixtures are ordered by the pattern-filtered
        /// handle order, GroupOptions and SegmentCount, with fan ordering forced on, whereas
        /// NudgeAttribute passes FanModeEnabled. IncrementFixtureControlValue then applies the
        /// level along the selected fan curve.
        /// </summary>
        [MenuAction("FanControlValueById", "Fan Attribute")]
        public void FanControlValueById(int controlId, int functionId, LevelAdjust value, bool createRestorePoint)
        {
            if (createRestorePoint)
            {
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeNone, null);
            }
            var fanDef = SelectedFanCurve;

            // The editor's current midPoint is copied onto fanDef before its FanCurve is passed
            // on.
            fanDef.MidPoint = midPoint;

            // The level is multiplied by 10000 before it is sent; for example, 0.5 becomes 5000.
            TitanFixtures.IncrementFixtureControlValue(Session.ClientId, Programmers.CurrentProgrammerIds,
                GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, true),
                controlId, value.Level * 10000f, 1.0, true, fanDef.FanCurve, 0, AcwAccelerationOptions.None);

            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), controlId);
        }

        /// <summary>
        /// The common write path. The value goes to the currently selected fixtures under the
        /// current programmer ids, and the control is noted as last edited. StartNewSelection is
        /// set only when the value went into the programmer.
        /// </summary>
        public void SetControlValue(int controlId, ControlValue value, bool programmer)
        {
            TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), controlId, value, programmer, Session.ClientId);
            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), controlId);
            if (programmer)
                Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Builds one PlaybackCueControlInformation per fixture, carrying either a fade time or a
        /// delay time for the control. It then sends all of them in one call under token.
        /// AcwTimeSpan.Next is stored as the SameAsUp usage instead of as a time. With option Level
        /// every fixture is skipped by continue, so an empty list is sent; the call and
        /// StartNewSelection still happen.
        /// </summary>
        public void SetControlTimes(AcwTransactionToken token, int controlId, List<int> fixtureIds, AcwTimeSpan value, AttributeElement option)
        {
            var controlInformation = new List<PlaybackCueControlInformation>();

            foreach (var fid in fixtureIds)
            {
                var control = new PlaybackCueControlInformation();

                switch (option)
                {
                    case AttributeElement.Fade:
                        if (value == AcwTimeSpan.Next)
                        {
                            control.Times.Fade = new AttributeTime(AcwTimeUsage.SameAsUp);
                        }
                        else
                        {
                            control.Times.Fade = new AttributeTime(value);
                        }
                        break;
                    case AttributeElement.Delay:
                        if (value == AcwTimeSpan.Next)
                        {
                            control.Times.Delay = new AttributeTime(AcwTimeUsage.SameAsUp);
                        }
                        else
                        {
                            control.Times.Delay = new AttributeTime(value);
                        }
                        break;
                    case AttributeElement.Level:
                        continue;
                }

                // Each entry is keyed by the current programmer's playback and cue plus the
                // control and fixture, so the time applies to that one fixture's control in the
                // active cue.
                control.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                control.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                control.Id = controlId;
                control.FixtureId = fid;

                controlInformation.Add(control);

            }

            CueLibrary.SetCueControlInformation(token, controlInformation, Programmers.ABOutputStream, Session.ClientId);

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Passes the fixture list, control and flag straight on. No restore point is taken and the
        /// selection is not read.
        /// </summary>
        [MenuAction("FreezeFixtureControl", "Freeze Attribute")]
        public void FreezeFixtureControl(List<int> fixtures, int control, bool value)
        {
            Fixtures.TitanFixtures.FreezeFixtureControl(fixtures, control, value);
        }

        [MenuAction("InvertFixtureControl", "Invert Attribute")]
        public void InvertFixtureControl(List<int> fixtures, int control, bool value)
        {
            Fixtures.TitanFixtures.SetFixtureControlInverted(fixtures, control, value);
        }

        /// <summary>
        /// The argument order changes in the call: upperLimit comes before value in
        /// Fixtures.SetFixtureControlLimit.
        /// </summary>
        [MenuAction("SetFixtureControlLimit", typeof(FixtureControlLimitHandler))]
        public void SetFixtureControlLimit(List<int> fixtures, int control, float value, bool upperLimit)
        {
            Fixtures.SetFixtureControlLimit(fixtures, control, upperLimit, value);
        }

        /// <summary>
        /// Handles a value change on the times wheel. Each of the four area names moves the fade or
        /// the delay of that wheel's attribute by half a second, up or down. The new time is
        /// written to all selected fixtures. Any other area name, or a wheel with no fixture
        /// attribute or no selected function, does nothing.
        /// </summary>
        [MenuAction("TimesWheelViewValueChanged", "Adjust Times")]
        public void TimesWheelViewValueChanged(string areaName, int wheelIndex, double timeStamp)
        {
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;

            if (attribute != null && attribute.SelectedFunction != null)
            {
                if (new[] { "IncreaseFade", "IncreaseDelay", "DecreaseFade", "DecreaseDelay" }.Contains(areaName))
                {
                    // A script token is created only once the area name is known to be one of the
                    // four, and it is passed into SetControlTimes.
                    var token = Session.CreateScriptToken(null, false);
                    var timeSpan = AcwTimeSpan.Zero;
                    switch (areaName)
                    {
                        case "IncreaseFade":
                            timeSpan = IncrementAttributeTime(attribute, new TimeSpan(0, 0, 0, 0, 500), AttributeElement.Fade);
                            SetControlTimes(token, attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Fade);
                            break;
                        case "DecreaseFade":
                            timeSpan = IncrementAttributeTime(attribute, new TimeSpan(0, 0, 0, 0, -500), AttributeElement.Fade);
                            SetControlTimes(token, attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Fade);
                            break;
                        case "IncreaseDelay":
                            timeSpan = IncrementAttributeTime(attribute, new TimeSpan(0, 0, 0, 0, 500), AttributeElement.Delay);
                            SetControlTimes(token, attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Delay);
                            break;
                        case "DecreaseDelay":
                            timeSpan = IncrementAttributeTime(attribute, new TimeSpan(0, 0, 0, 0, -500), AttributeElement.Delay);
                            SetControlTimes(token, attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Delay);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Handles the Increase and Decrease arrows on an attribute wheel, after forcing a restore
        /// point. For a fixture attribute with a range, the value jumps to the target from
        /// NudgeAttributeUp or NudgeAttributeDown. If that target equals the current scaled value,
        /// nothing moved and the click steps to the next or previous function instead. Other
        /// attributes go through NudgeAttribute, and because valueChanged stays false for them they
        /// also step the function.
        /// </summary>
        [MenuAction("WheelViewClick", "Nudge {0}")]
        public void WheelViewClick(string areaName, int wheelIndex)
        {
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);

            if (attribute != null && attribute.SelectedFunction != null)
            {
                if (new[] { "Increase", "Decrease" }.Contains(areaName))
                {
                    ActionScript.AnnotateContextDescription(attribute.Name);

                    ForceCreateRestorePoint = true;
                    history.CreateRestorePoint(AcwRestoreType.RestoreTypeNone, null);

                    bool valueChanged = false;

                    if (attribute.SelectedFunction.HasRange)
                    {
                        var attr = attribute as IFixtureAttribute;

                        if (attr != null)
                        {
                            float val = 0f;

                            switch (areaName)
                            {
                                case "Increase":
                                    val = NudgeAttributeUp(attr);
                                    break;
                                case "Decrease":
                                    val = NudgeAttributeDown(attr);
                                    break;
                                default:
                                    return;
                            }

                            // This compares the target with the value read before the write below.
                            // Example: a current value of 1.0 with an Increase target of 1.0
                            // leaves valueChanged false, so the wheel moves to the next function.
                            valueChanged = val != attr.SelectedFunction.Range.ScaledValue; // difference here to other attribute types

                            // GetControlValueFromScaled turns the target into a ControlValue for
                            // the selected function, and the write always goes into the
                            // programmer.
                            SetControlValue(attr.ControlId, attr.SelectedFunction.GetControlValueFromScaled(val), true);
                        }
                        else // non fixture attribute - no within range scroll
                        {
                            switch (areaName)
                            {
                                case "Increase":
                                    NudgeAttribute(attribute, false);

                                    break;
                                case "Decrease":
                                    NudgeAttribute(attribute, true);
                                    break;
                                default:
                                    return;
                            }
                        }
                    }
                    else
                    {
                        switch (areaName)
                        {
                            case "Increase":
                                NudgeAttribute(attribute, false);

                                break;
                            case "Decrease":
                                NudgeAttribute(attribute, true);
                                break;
                            default:
                                return;
                        }
                    }

                    if (!valueChanged)
                    {
                        switch (areaName)
                        {
                            case "Increase":
                                NextAttributeFunction(wheelIndex, true, false);
                                break;
                            case "Decrease":
                                PreviousAttributeFunction(wheelIndex, true, false);
                                break;
                            default:
                                return;
                        }
                    }

                }
            }
        }

        [MenuAction("TimesWheelViewClick", typeof(GroupSelectHandler))]
        public void TimesWheelViewClick(string areaName)
        {
            // picks on the wheel which is fade and which is delay so that if you hit the next wheel faders the programmer keeps the same recording type
            if (new[] { "Fade", "Delay" }.Contains(areaName))
            {
                // Any other area name leaves WheelsControlAttribute unchanged.
                switch (areaName)
                {
                    case "Fade":
                        WheelsControlAttribute = AttributeElement.Fade;
                        break;
                    case "Delay":
                        WheelsControlAttribute = AttributeElement.Delay;
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Returns the scaled target for an Increase click. When the selected function is the
        /// locate function and sits below the locate value, the target is the locate value;
        /// otherwise it is 1.0. Example: with locate 0.5, a current value of 0.2 gives 0.5, and the
        /// next click from 0.5 gives 1.0.
        /// </summary>
        private float NudgeAttributeUp(IFixtureAttribute fixtureAttribute)
        {
            var val = 0f;

            // Defaults are read per fixture and control, and only the Locate entry is used.
            var controlDefaultValues = Fixtures.TitanFixtures.GetFixtureControlDefaultValues(fixtureAttribute.FixtureId,
                            fixtureAttribute.ControlId);

            if ((fixtureAttribute.SelectedFunction.Id == controlDefaultValues.Locate.FunctionId) &&
                (fixtureAttribute.SelectedFunction.Range.ScaledValue < controlDefaultValues.Locate.RangeValue.ScaledValue))
            {
                val = controlDefaultValues.Locate.RangeValue.ScaledValue;
            }
            else
            {
                val = 1.0f;
            }

            return val;
        }

        /// <summary>
        /// The mirror of NudgeAttributeDown's counterpart, NudgeAttributeUp. With locate 0.5, a
        /// current value of 0.8 gives 0.5, and from 0.5 the next click gives 0. A press therefore
        /// stops at the locate value before reaching the end.
        /// </summary>
        private float NudgeAttributeDown(IFixtureAttribute fixtureAttribute)
        {
            var val = 0f;

            var controlDefaultValues = Fixtures.TitanFixtures.GetFixtureControlDefaultValues(fixtureAttribute.FixtureId,
                            fixtureAttribute.ControlId);

            if ((fixtureAttribute.SelectedFunction.Id == controlDefaultValues.Locate.FunctionId) &&
                (fixtureAttribute.SelectedFunction.Range.ScaledValue > controlDefaultValues.Locate.RangeValue.ScaledValue))
            {
                val = controlDefaultValues.Locate.RangeValue.ScaledValue;
            }
            else
            {
                val = 0f;
            }

            return val;
        }

        /// <summary>
        /// Nudges attributes that take no in-range value. The three rotate attributes move the
        /// editor's own rotate properties plus two related visualiser position properties. Any
        /// other attribute id is looked up as a physical property on each fixture and nudged if it
        /// is a double or bool menu property. The changes gathered in updatedValues are sent in one
        /// UpdatePhysicalProperties event with newTransaction true.
        /// </summary>
        private void NudgeAttribute(IAttribute attribute, bool nudgeDown)
        {
            var updatedValues = new List<UpdateStoreInfoProperty>();
            switch (attribute.AttributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    NudgeDoubleMenuProperty(rotateXProperty, nudgeDown);
                    NudgeRelatedVisualiserProperties(nudgeDown, "PositionZ", "PositionY", updatedValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateY":
                    NudgeDoubleMenuProperty(rotateYProperty, nudgeDown);
                    NudgeRelatedVisualiserProperties(nudgeDown, "PositionX", "PositionZ", updatedValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateZ":
                    NudgeDoubleMenuProperty(rotateZProperty, nudgeDown);
                    NudgeRelatedVisualiserProperties(nudgeDown, "PositionX", "PositionY", updatedValues);
                    break;
                default:
                    // Fixtures are visited in fan order, honouring FanModeEnabled. Fixtures
                    // without info or physical info are skipped.
                    var pattern = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
                    foreach (var fl in pattern.Fixtures)
                    {
                        var info = Fixtures.GetFixtureInfo(fl.Id);
                        if (info != null && info.PhysicalInfo != null)
                        {
                            ActionParameter param;
                            info.PhysicalInfo.TryGetProperty(attribute.AttributeId, out param);

                            // A parameter that is neither a double nor a bool menu property gets
                            // no nudge and no entry in updatedValues.
                            var doubleValue = param as MenuProperty<double>;
                            if (doubleValue != null)
                            {
                                NudgeDoubleMenuProperty(doubleValue, nudgeDown);
                                // Each change is recorded by physical id, property id and new
                                // value, so one event carries the edits for all fixtures.
                                updatedValues.Add(new UpdateStoreInfoProperty(info.PhysicalInfo.PhysicalId, doubleValue.Id, doubleValue.Value));
                            }

                            var boolValue = param as MenuProperty<bool>;
                            if (boolValue != null)
                            {
                                NudgeBoolMenuProperty(boolValue, nudgeDown);
                                updatedValues.Add(new UpdateStoreInfoProperty(info.PhysicalInfo.PhysicalId, boolValue.Id, boolValue.Value));
                            }
                        }
                    }
                    break;
            }
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", new ActionParameter("physicalProperties", updatedValues), new ActionParameter("newTransaction", true));

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Returns a new clamped value without writing it. For fixture attributes with display
        /// values but no scaled value, value times 100 is added to the display value and clamped
        /// between 0 and EndValue. Example: display 40, value 0.1, end 100 gives 50. Otherwise
        /// value is added to the scaled value, or to a RangeAttributeFunction's RangeValue, and
        /// clamped to 0 to 1. For any other attribute, value is returned unchanged.
        /// </summary>
        private float IncrementAttribute(IAttribute attribute, float value)
        {
            var attr = attribute as IFixtureAttribute;

            if (attr != null)
            {
                return attr.SelectedFunction.Range.HasDisplayValue && !attr.SelectedFunction.Range.HasScaledValue
                    ? Math.Max(Math.Min(attr.SelectedFunction.Range.DisplayValue + (value * 100), attr.SelectedFunction.Range.EndValue), 0f)
                    : Math.Max(Math.Min(attr.SelectedFunction.Range.ScaledValue + value, 1.0f), 0f);
            }

            var attrFunction = attribute.SelectedFunction as RangeAttributeFunction;

            if (attrFunction != null)
            {
                return Math.Max(Math.Min(attrFunction.RangeValue + value, 1.0f), 0f);
            }

            return value;
        }

        /// <summary>
        /// Computes the new fade or delay time after adding value to the current one. A missing
        /// fade or delay, or option Level, gives Zero. On an increase, SameAsUp starts from Zero,
        /// and a global or unknown setting becomes Global. A concrete time has value added, and a
        /// result below zero becomes SameAsUp; for example, 1.0 s + 0.5 s gives 1.5 s, but 0.3 s -
        /// 0.5 s gives SameAsUp. Any other time without a value is returned as it was.
        /// </summary>
        private AcwTimeSpan IncrementAttributeTime(IFixtureAttribute fixtureAttribute, TimeSpan value, AttributeElement option)
        {
            var timeSpan = AcwTimeSpan.NotUsed;
            switch (option)
            {
                case AttributeElement.Fade:
                    if (fixtureAttribute.Fade == null)
                    {
                        return AcwTimeSpan.Zero;
                    }

                    timeSpan = fixtureAttribute.Fade.Time;
                    break;
                case AttributeElement.Delay:
                    if (fixtureAttribute.Delay == null)
                    {
                        return AcwTimeSpan.Zero;
                    }

                    timeSpan = fixtureAttribute.Delay.Time;
                    break;
                case AttributeElement.Level:
                    {
                        return AcwTimeSpan.Zero;
                    }
            }

            if (value > TimeSpan.Zero)
            {
                if (timeSpan == AcwTimeUsage.SameAsUp)
                {
                    return AcwTimeSpan.Zero;
                }
                if (timeSpan == AcwTimeUsage.KeepGlobalSetting || timeSpan == AcwTimeUsage.Unknown)
                {
                    return AcwTimeSpan.Global;
                }
            }

            if (timeSpan.HasValue)
            {
                var time = timeSpan.TimeValue + value;

                if (time >= TimeSpan.Zero)
                {
                    return new AcwTimeSpan(time);
                }
                return AcwTimeUsage.SameAsUp;
            }
            return timeSpan;
        }

        /// <summary>
        /// Only the sign of value matters: any positive value adds 500 ms, and zero or a negative
        /// value subtracts 500 ms. It uses Session.CreateToken and takes no restore point.
        /// </summary>
        [MenuAction("IncrementAttributeFadeTime", "Increase Fade Time Attribute")]
        public void IncrementAttributeFadeTime(int wheelIndex, float value)
        {
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;

            if (attribute != null)
            {
                var time = value > 0 ? new TimeSpan(0, 0, 0, 0, 500) : new TimeSpan(0, 0, 0, 0, -500);
                var timeSpan = IncrementAttributeTime(attribute, time, AttributeElement.Fade);
                SetControlTimes(this.Session.CreateToken(null), attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Fade);
            }
        }

        /// <summary>
        /// The delay counterpart of IncrementAttributeFadeTime, with the same sign rule.
        /// </summary>
        [MenuAction("IncrementAttributeDelayTime", "Increase Delay Time Attribute")]
        public void IncrementAttributeDelayTime(int wheelIndex, float value)
        {
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;

            if (attribute != null)
            {
                var time = value > 0 ? new TimeSpan(0, 0, 0, 0, 500) : new TimeSpan(0, 0, 0, 0, -500);
                var timeSpan = IncrementAttributeTime(attribute, time, AttributeElement.Delay);
                SetControlTimes(this.Session.CreateToken(null), attribute.ControlId, Selection.GetSelectedFixtureIds(), timeSpan, AttributeElement.Delay);
            }
        }

        /// <summary>
        /// Saves a SetAttributeXFade restore point, then sets the cross fade flag on control 16,
        /// the same control RemainderDim writes, for the selected fixtures.
        /// </summary>
        [MenuAction("SetSelectedDimmerxFade", "Cross Fade Dimmer")]
        public void SetSelectedDimmerxFade(bool xFadeOn)
        {
            history.CreateRestorePoint(AcwRestoreType.SetAttributeXFade, null);

            TitanFixtures.SetFixtureControlxFade(Programmers.CurrentProgrammerIds,
                Selection.GetSelectedFixtureIds(),
                16,
                xFadeOn);

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Reads and writes go straight to rotateXProperty, the same property NudgeAttribute moves
        /// for the RotateX attribute.
        /// </summary>
        public double RotateX
        {
            get { return rotateXProperty.Value; }
            set { rotateXProperty.Value = value; }
        }

        /// <summary>
        /// Reads and writes go straight to rotateYProperty, the same property NudgeAttribute moves
        /// for the RotateY attribute.
        /// </summary>
        public double RotateY
        {
            get { return rotateYProperty.Value; }
            set { rotateYProperty.Value = value; }
        }
    }
}
