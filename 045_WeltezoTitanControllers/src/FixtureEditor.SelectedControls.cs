/*
 * Edits the fixture controls in the current selection and keeps a set of ContextAttribute
 * properties in step with the attribute the menus are focused on. The event handlers refresh those
 * properties: UpdateContextAttributeInfo sets the function details, then calls the
 * programmer-state handler and the value formatter, so one call refreshes everything. Most menu
 * actions follow one pattern: make an undo restore point, group the selected controls by control
 * id, make one Titan or cue call per group, record the last edited attribute, then set
 * Selection.StartNewSelection. SetSelectedAttributesValue instead edits physical properties and
 * reports them in one UpdatePhysicalProperties event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.PixelMapper.Info;
using Wintellect.PowerCollections;
using EventArgs = System.EventArgs;
using UpProp = Weltezo.Acw.Titan.UpdateStoreInfoProperty;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Reads and writes go through the Value of a backing holder rather than a plain bool. The
        /// private setter means only this class's handlers change it, and the same holds for the
        /// four properties below.
        /// </summary>
        public bool ContextAttributeIsEffectBlocked
        {
            get { return contextAttributeIsEffectBlocked.Value; }
            private set { contextAttributeIsEffectBlocked.Value = value; }
        }

        public bool ContextAttributeIsEffectUnblocked
        {
            get { return contextAttributeIsEffectUnblocked.Value; }
            private set { contextAttributeIsEffectUnblocked.Value = value; }
        }

        public bool ContextAttributeHasNegativeRange
        {
            get { return contextAttributeHasNegativeRange.Value; }
            private set { contextAttributeHasNegativeRange.Value = value; }
        }

        public bool ContextAttributeIsBooleanValue
        {
            get { return contextAttributeIsBooleanValue.Value; }
            private set { contextAttributeIsBooleanValue.Value = value; }
        }

        public bool ContextAttributeIsxFade
        {
            get { return contextAttributeIsxFade.Value; }
            private set { contextAttributeIsxFade.Value = value; }
        }

        /// <summary>
        /// A function change can alter the type, range and value, so the full info refresh runs
        /// rather than only the value refresh.
        /// </summary>
        private void ContextAttribute_SelectedFunctionChanged(object sender, Handles.EventArgs<bool> e)
        {
            UpdateContextAttributeInfo();
        }

        /// <summary>
        /// A range move leaves the function unchanged, so only the displayed value string is
        /// rebuilt.
        /// </summary>
        private void ContextAttribute_RangeValueChanged(object sender, EventArgs e)
        {
            UpdateContextAttributeValue();
        }

        /// <summary>
        /// Only IFixtureAttribute carries programmer state. Any other attribute, or none, resets
        /// every flag to false and the id to 0, so flags from a previous attribute never carry
        /// over. HasNegativeRange and IsBooleanValue are not touched here;
        /// UpdateContextAttributeInfo sets them.
        /// </summary>
        private void ContextAttribute_ProgrammerChanged(object sender, EventArgs e)
        {
            if (ContextAttribute is IFixtureAttribute fixtureAttribute)
            {
                ContextAttributeId = fixtureAttribute.ControlId;
                ContextAttributeInProgrammer = fixtureAttribute.LevelInContextProgrammer;
                ContextAttributeIsOff = fixtureAttribute.LevelOff;
                ContextAttributeIsOn = fixtureAttribute.LevelOn;
                ContextAttributeIsFrozen = fixtureAttribute.Frozen;
                ContextAttributeIsEffectBlocked = fixtureAttribute.IsEffectBlocked;
                ContextAttributeIsEffectUnblocked = fixtureAttribute.IsEffectUnblocked;
                ContextAttributeIsxFade = fixtureAttribute.XFade;
            }
            else
            {
                ContextAttributeId = 0;
                ContextAttributeInProgrammer = false;
                ContextAttributeIsOff = false;
                ContextAttributeIsOn = false;
                ContextAttributeIsFrozen = false;
                ContextAttributeIsEffectBlocked = false;
                ContextAttributeIsEffectUnblocked = false;
                ContextAttributeIsxFade = false;
            }
        }

        private void UpdateContextAttributeInfo()
        {
            // The attribute is read once so both branches and the checks work on the same
            // instance, even if ContextAttribute is replaced during the update.
            var attribute = ContextAttribute;

            if (attribute != null && attribute.SelectedFunction != null)
            {
                ContextAttributeFunctionType = attribute.SelectedFunction.GetFunctionType();
                ContextAttributeFunctionId = attribute.SelectedFunction.Id;
                // The wheel index is looked up from the attribute itself, so it follows the
                // focused attribute and not a stored position.
                CurrentWheel = WheelAttributes.FindWheelIndex(attribute);
                ContextAttributeDescription = attribute.Name;
                ContextAttributeAttributeId = attribute.AttributeId;
                ContextAttributeHasNegativeRange = attribute.HasNegativeRange;
                // Whether the value is boolean is decided by the attribute's runtime type, not by
                // its function type.
                ContextAttributeIsBooleanValue = attribute is MenuPropertyBoolAttribute;
            }
            else
            {
                // -1 is the no-wheel value used whenever there is no attribute or no selected
                // function.
                CurrentWheel = -1;
                ContextAttributeFunctionType = FixtureFunctionTypes.None;
                ContextAttributeFunctionId = 0;
                ContextAttributeAttributeId = string.Empty;
                ContextAttributeDescription = string.Empty;
                ContextAttributeHasNegativeRange = false;
                ContextAttributeIsBooleanValue = false;
            }

            // Called directly, not through an event, so the programmer flags match the new
            // attribute before the value string is rebuilt from it.
            ContextAttribute_ProgrammerChanged(this, EventArgs.Empty);
            UpdateContextAttributeValue();
        }

        private void UpdateContextAttributeValue()
        {
            var attribute = ContextAttribute;

            // Without an attribute and a selected function, there is nothing to format and the
            // value is cleared.
            if (attribute == null || attribute.SelectedFunction == null)
            {
                ContextAttributeValue = string.Empty;
                return;
            }

            // Ranged fixture functions are formatted with fixed-point digits equal to Precision.
            // For example, Precision 2 and display value 37.5 give "37.50". The invariant culture
            // keeps the decimal point as '.' whatever the machine locale.
            var pixel = attribute as IFixtureAttribute;
            if (pixel != null && pixel.SelectedFunction.HasRange)
            {
                ContextAttributeValue = pixel.SelectedFunction.Range.DisplayValue.ToString(
                    string.Format($"F{(int) pixel.SelectedFunction.Precision}"), CultureInfo.InvariantCulture);
            }
            else
            {
                // Functions without a range, and non-fixture attributes, supply their own string
                // form.
                ContextAttributeValue = attribute.SelectedFunction.ValueAsString;
            }
        }

        [MenuAction("ContextAttribute.GetFunctionOptions", typeof(MenuItemsStringHandler))]
        public List<MenuItem> ContextAttributeGetFunctionOptions(string filterText)
        {
            var options = new List<MenuItem>();

            // A multi-function fixture attribute lists its functions; a single-function one falls
            // through to the percentage check instead.
            if (ContextAttribute is IFixtureAttribute pixel && pixel.Functions.Count > 1)
            {
                // The escaped filter must start at a word boundary or right where a letter meets a
                // digit, case-insensitively. "2" matches "Gobo2" and "Color 2" but not "Color 12",
                // because no boundary or letter precedes that '2'.
                var pattern = new Regex(@"(\b|(?<=[a-zA-Z])(?=[0-9]))" + Regex.Escape(filterText), RegexOptions.IgnoreCase);
                // An empty filter skips the regex and lists every function.
                var includeAll = filterText == string.Empty;

                foreach (var function in pixel.Functions)
                {
                    if (includeAll || pattern.Match(function.Name).Success)
                    {
                        // The Tag is the int function id, which SetSelectedControlsValueByMenuItem
                        // casts back to int. Highlight marks the function that is currently
                        // selected.
                        options.Add(new MenuItem(function.Id.ToString(), function.Name, function.Name)
                        {
                            SortIndex = 50,
                            Highlight = function == pixel.SelectedFunction,
                            Tag = function.Id
                        });
                    }
                }
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                // The steps give five presets: 0, 25, 50, 75 and 100. Each tag is an
                // invariant-culture string, because SetSelectedControlsValueByMenuItem passes it
                // to SetSelectedControlsValue for parsing.
                for (var percentage = 0; percentage <= 100; percentage += 25)
                {
                    var label = $"Percent_{percentage}";
                    options.Add(new MenuItem(label, label, $"{percentage}%")
                    {
                        SortIndex = 50,
                        Tag = percentage.ToString(CultureInfo.InvariantCulture)
                    });
                }
            }

            // The list is empty when the attribute is neither multi-function nor a percentage
            // type.
            return options;
        }

        /// <summary>
        /// Maps each control id to the fixture ids selected for it, so each action makes one API
        /// call per control id. Selection (5,1), (5,2), (7,1) gives 5→{1,2} and 7→{1}. With false,
        /// the same fixture id is not stored twice under one key.
        /// </summary>
        private MultiDictionary<int, int> GetSelectedControlsGroupedByControlId()
        {
            var map = new MultiDictionary<int, int>(false);

            foreach (var c in Selection.SelectedControls)
            {
                map.Add(c.ControlId, c.FixtureId);
            }

            return map; 
        }

        [MenuAction("SetSelectedControlsValue", "Set Attribute Value")]
        public void SetSelectedControlsValue(string stringValue)
        {
            // The restore point is made before parsing, so text that does not parse still leaves a
            // restore point but changes nothing.
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            // NumberStyles.Any with the invariant culture treats ',' as a thousands separator, so
            // "12,5" parses as 125, not 12.5. The parsed number is taken as a display value, not a
            // scaled one.
            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var level))
            {
                foreach (var kp in GetSelectedControlsGroupedByControlId())
                {
                    TitanFixtures.SetFixtureControlFunctionValue(Programmers.CurrentProgrammerIds, kp.Value.ToList(),
                        kp.Key, AcwRangeValue.FromDisplayValue(level), true, Session.ClientId);

                    SetLastEditedAttribute(kp.Value.ToList(), kp.Key);
                }

                // Flags the selection so the next selection starts fresh instead of adding to the
                // one just edited.
                Selection.StartNewSelection = true;
            }
        }

        [MenuAction("SetSelectedControlsValueByMenuItem", "Set Attribute Value")]
        public void SetSelectedControlsValueByMenuItem(object menuItemTag)
        {
            // This repeats the branch order of ContextAttributeGetFunctionOptions, so the tag's
            // type matches the branch: an int function id here, a percentage string below.
            // Switching function sets the new function's scaled value to 0.
            if (ContextAttribute is IFixtureAttribute pixel && pixel.Functions.Count > 1)
            {
                SetSelectedControlsFunction((int) menuItemTag, 0.0F);
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                SetSelectedControlsValue((string) menuItemTag);
            }
        }

        [MenuAction("SetSelectedControlsToScaledValue", "Set Attribute {0:P0}")]
        public void SetSelectedControlsToScaledValue(float scaledValue)
        {
            // The annotation is made before the restore point and the edits, with the raw scaled
            // value.
            ActionScript.AnnotateContextDescription(scaledValue);
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            foreach (var kp in GetSelectedControlsGroupedByControlId())
            {
                var fixtureIds = kp.Value.ToList();
                // The value is scaled rather than a display value. The menu label's P0 format
                // shows 0.5 as "50%".
                TitanFixtures.SetFixtureControlFunctionValue(Programmers.CurrentProgrammerIds, fixtureIds, kp.Key,
                    AcwRangeValue.FromScaledValue(scaledValue), true, Session.ClientId);

                SetLastEditedAttribute(fixtureIds, kp.Key);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsFunction", "Set Attribute Function")]
        public void SetSelectedControlsFunction(int functionId, float value)
        {
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            foreach (var kp in GetSelectedControlsGroupedByControlId())
            {
                var fixtureIds = kp.Value.ToList();
                // Function and value are set together as one ControlValue, so the function switch
                // and its level arrive in a single call per control id.
                TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, fixtureIds, kp.Key,
                    new ControlValue(functionId, AcwRangeValue.FromScaledValue(value)), true, Session.ClientId);

                SetLastEditedAttribute(fixtureIds, kp.Key);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsFade", "Set Attribute Fade Time")]
        public void SetSelectedControlsFade(string stringValue)
        {
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            // An input of exactly -1 means track the time instead of a fixed fade. The epsilon
            // test compares the float to -1 without relying on a direct equality test.
            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var fade))
            {
                // One script token is shared by the cue writes for all control groups made in this
                // call.
                var token = Session.CreateScriptToken();

                foreach (var kp in GetSelectedControlsGroupedByControlId())
                {
                    // The template holds the time, cue and control id. It is copied once per
                    // fixture below, with only FixtureId changed.
                    var controlInformation = new PlaybackCueControlInformation();

                    if (Math.Abs(fade - (-1)) < float.Epsilon)
                    {
                        controlInformation.Times.Fade = new AttributeTime(AcwTimeUsage.TrackTime);
                    }
                    else
                    {
                        controlInformation.Times.Fade = new AttributeTime(fade);
                    }

                    // The target is the playback and cue of the current programmer, so the times
                    // go into that cue rather than into live programmer values.
                    controlInformation.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                    controlInformation.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                    controlInformation.Id = kp.Key;

                    var fixtures = new List<PlaybackCueControlInformation>();
                    foreach (var fixtureId in kp.Value.ToList())
                    {
                        var f = new PlaybackCueControlInformation(controlInformation) { FixtureId = fixtureId };
                        fixtures.Add(f);
                    }

                    // All fixtures of one control id are written in a single call.
                    CueLibrary.SetCueControlInformation(token, fixtures, Programmers.ABOutputStream, Session.ClientId);

                    SetLastEditedAttribute(kp.Value.ToList(), kp.Key);
                }

                Selection.StartNewSelection = true;
            }
        }

        [MenuAction("SetSelectedControlsDelay", "Set Attribute Delay Time")]
        public void SetSelectedControlsDelay(string stringValue)
        {
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var delay))
            {
                var token = Session.CreateScriptToken();

                foreach (var kp in GetSelectedControlsGroupedByControlId())
                {
                    var controlInformation = new PlaybackCueControlInformation();

                    // The delay path mirrors the fade path, but its track-time input is -3 rather
                    // than -1.
                    if (Math.Abs(delay - (-3)) < float.Epsilon)
                    {
                        controlInformation.Times.Delay = new AttributeTime(AcwTimeUsage.TrackTime);
                    }
                    else
                    {
                        controlInformation.Times.Delay = new AttributeTime(delay);
                    }

                    controlInformation.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                    controlInformation.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                    controlInformation.Id = kp.Key;

                    var fixtures = new List<PlaybackCueControlInformation>();
                    foreach (var fixtureId in kp.Value.ToList())
                    {
                        var f = new PlaybackCueControlInformation(controlInformation) {FixtureId = fixtureId };
                        fixtures.Add(f);
                    }

                    // Written through the same token and output stream as the fade path.
                    CueLibrary.SetCueControlInformation(token, fixtures, Programmers.ABOutputStream, Session.ClientId);

                    SetLastEditedAttribute(kp.Value.ToList(), kp.Key);
                }

                Selection.StartNewSelection = true;
            }
        }

        [MenuAction("SetSelectedAttributesValue", "Set Attribute Value")]
        public void SetSelectedAttributesValue(string attributeId, string stringValue)
        {

            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            var newValues = new List<UpProp>();
            float attributeValue = 0;
            // Both parses are done up front because the branches below choose float or bool by the
            // property's type. An unparsed value leaves that kind of property unchanged.
            var isFloat = float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out attributeValue);
            bool isBool = false;
            var isBoolSuccess = bool.TryParse(stringValue, out isBool);

            // When the editor's provider owns a property with this id, it is an editor-level
            // property. Only the three rotate ids are acted on; any other id found here changes
            // nothing.
            Provider.TryGetProperty(attributeId, out ActionParameter prop);
            if (prop != null)
            {   
                if (prop is MenuProperty<double> propValue && isFloat)
                {                    
                    switch (attributeId)
                    {
                        case "Programmer.Editor.Fixtures.RotateX":
                            propValue.SetValue(attributeValue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User);
                            // Rotating about X moves positions in the Z–Y plane. The next two
                            // cases use X–Z for Y and X–Y for Z.
                            SetRelatedVisualiserProperties(attributeValue, "PositionZ", "PositionY", newValues);
                            break;
                        case "Programmer.Editor.Fixtures.RotateY":
                            propValue.SetValue(attributeValue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User);
                            SetRelatedVisualiserProperties(attributeValue, "PositionX", "PositionZ", newValues);
                            break;
                        case "Programmer.Editor.Fixtures.RotateZ":
                            propValue.SetValue(attributeValue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User);                            
                            SetRelatedVisualiserProperties(attributeValue, "PositionX", "PositionY", newValues);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {

                double? changeValue = null;

                // Otherwise the id names a physical property on each fixture, visited in the fan
                // order of the pattern-filtered selection.
                foreach (var handle in GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled).Fixtures)
                {
                    var fixtureInfo = Fixtures.GetFixtureInfo(handle.Id);
                    if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                    {
                        fixtureInfo.PhysicalInfo.TryGetProperty(attributeId, out prop);
                        if (prop is MenuProperty<double> propValue2)
                        {
                            if (isFloat)
                            {
                                // The adjusted value is worked out once, from the first matching
                                // double property, and reused for all later fixtures. The percent
                                // check is therefore made only against that first property's
                                // format.
                                if (!changeValue.HasValue)
                                {
                                    if (attributeValue != 0 && propValue2.FormatString.Contains("%"))
                                    {
                                        // If value is 0 then there is no need to adjust as it will be 0 regardless.
                                        // If formatString * Contains % need to divide by 100 as displayable value is 100x actual value.
                                        changeValue = attributeValue / 100.0;
                                    }
                                    else
                                    {
                                        // An input of 50 becomes 0.5 when the format contains '%',
                                        // and stays 50 otherwise. An input of 0 is never divided.
                                        changeValue = attributeValue;
                                    }
                                }

                                propValue2.SetValue((double)changeValue, MenuPropertyAuthorCredentials.User);
                                // Each changed value is collected so the event below can report
                                // every physical change together.
                                newValues.Add(new UpProp(fixtureInfo.PhysicalInfo.PhysicalId, prop.Id, propValue2.Value));
                            }
                        }

                        // This reads the same prop set by TryGetProperty above, so a boolean
                        // physical property is handled in the same pass.
                        if (prop is MenuProperty<bool> propValue3)
                        {
                            
                            if (isBoolSuccess)
                            {
                                propValue3.SetValue(isBool, MenuPropertyAuthorCredentials.User);
                                newValues.Add(new UpProp(fixtureInfo.PhysicalInfo.PhysicalId, prop.Id, propValue3.Value));
                            }
                        }
                    }
                }
            }

            // Fired with newTransaction true, and fired even when no values were collected.
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", new ActionParameter[]{new ActionParameter("physicalProperties", newValues), new ActionParameter("newTransaction", true)});
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Rotates each selected fixture's pair of linear positions about their average by the
        /// given angle. At 90° with an average of (0,0), a fixture at (1,0) moves to (0,1). The
        /// rotation is applied to the current positions each call, so entering 10 twice turns
        /// positions by 20° while the rotate property is only set to 10. At least one fixture with
        /// physical info is needed, since Average on an empty sequence throws.
        /// </summary>
        private void SetRelatedVisualiserProperties(double angleValue, string linearPropertry1Id, string linearPropertry2Id, List<UpProp> newValues)
        {
            var fixturesInOrder = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);

            var fixturesInfo = new List<PhysicalInfo>();
            foreach (var handle in fixturesInOrder.Fixtures)
            {
                var fixtureInfo = Fixtures.GetFixtureInfo(handle.Id);
                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                {
                    fixturesInfo.Add(fixtureInfo.PhysicalInfo.Info);
                }
            }

            // Despite the Min in their names, these hold the averages of the two properties over
            // all listed fixtures. They are the centre of the rotation.
            var LinearPositionXMin = fixturesInfo.Average(p => (double)p.GetPropertyValue(linearPropertry1Id));
            var LinearPositionYMin = fixturesInfo.Average(p => (double)p.GetPropertyValue(linearPropertry2Id));

            var angle = NumericExtensions.DegreesToRadians(angleValue);
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);

            foreach (var physicalInfo in fixturesInfo)
            {
                // This cast throws if a fixture's physical info is not a
                // PhysicalLocationInformation.
                var effectInfo = (PhysicalLocationInformation) physicalInfo;
                                                                       
                effectInfo.TryGetProperty(linearPropertry1Id, out ActionParameter actionParameterMaxX);
                var prop1 = actionParameterMaxX as MenuProperty<double>;
                effectInfo.TryGetProperty(linearPropertry2Id, out ActionParameter actionParameterMaxY);
                var prop2 = actionParameterMaxY as MenuProperty<double>;

                // A fixture lacking either double property is skipped but still counts in the
                // averages above.
                if (prop1 != null && prop2 != null)
                {
                    // A standard 2D rotation about the centre: subtract the centre, rotate by cos
                    // and sin, then add the centre back.
                    var value1 = cos * (prop1.Value - LinearPositionXMin) - sin * (prop2.Value - LinearPositionYMin) + LinearPositionXMin ;
                    var value2 = sin * (prop1.Value - LinearPositionXMin) + cos * (prop2.Value - LinearPositionYMin) + LinearPositionYMin;

                    prop1.SetValue(value1, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpProp(effectInfo.Id, prop1.Id, prop1.Value));
                    prop2.SetValue(value2, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpProp(effectInfo.Id, prop2.Id, prop2.Value));
                }
            }

        }

        [MenuAction("TouchSelectedControls", "Touch Attribute")]
        public void TouchSelectedControls()
        {
            history.CreateRestorePoint(AcwRestoreType.EditSelected);

            foreach (var kp in GetSelectedControlsGroupedByControlId())
            {
                // Asks for an increment of zero with a flat fan curve and no acceleration, so the
                // call changes the value by no amount.
                TitanFixtures.IncrementFixtureControlValue(Session.ClientId, Programmers.CurrentProgrammerIds,
                    new FixtureSelection(kp.Value), kp.Key, 0.0F, 1.0, true, FanCurve.Flat, 0, AcwAccelerationOptions.None);

                SetLastEditedAttribute(kp.Value.ToList(), kp.Key);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("ClearSelectedControls", "Clear Attributes")]
        public void ClearSelectedControls(bool release, AcwTimeSpan releaseTime)
        {
            // Uses the FirstProgCommand restore type, unlike the EditSelected type of the other
            // edit actions.
            history.CreateRestorePoint(AcwRestoreType.FirstProgCommand);

            var selectedControlMap = GetSelectedControlsGroupedByControlId();

            foreach (var kp in selectedControlMap)
            {
                // New options are made per control id, so each clear covers only that control on
                // its own fixtures.
                var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();
                clearOptions.ControlIds.Add(kp.Key);

                if (release)
                {
                    // A release fades to home or to null according to the playback controller's
                    // setting and uses releaseTime. Otherwise the control is cleared at once with
                    // zero fade.
                    clearOptions.Release = (playbackController.ReleaseToHome ? AcwReleaseOverride.FadeToHome : AcwReleaseOverride.FadeToNull);
                }
                else
                {
                    clearOptions.Release = AcwReleaseOverride.Clear;
                }

                clearOptions.FadeTime = (release ? releaseTime.TotalSeconds : 0.0F);
                clearOptions.FixtureIds.AddRange(kp.Value);

                TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
            }

            // Distinct, because a fixture selected under several control ids would otherwise be
            // reset once per id.
            foreach (var fixture in Fixtures.GetFixtureHandles(selectedControlMap.Values.Distinct()))
            {
                fixture.ZeroedSinceClear = false;
            }

            // The editor's in-use state is refreshed after clearing.
            UpdateEditorInUse();
            Selection.StartNewSelection = true;
        }

        [MenuAction("LocateSelectedControls", "Locate Attribute")]
        public void LocateSelectedControls()
        {
            history.CreateRestorePoint(AcwRestoreType.LocateSelectedIntens);

            foreach (var kp in GetSelectedControlsGroupedByControlId())
            {
                var fixtureIds = kp.Value.ToList();

                // Each fixture gets its index in the list as its position, and every fixture gets
                // -1.0. The control list holds just this group's control id.
                TitanProgrammers.LocateFixtureControls(Session.ClientId,
                    fixtureIds.Select((id, pos) => new AcwFixtureLocation(id, pos, -1.0F)).ToList(), 
                    kp.Key.ToEnumerable().ToList(),
                    Programmers.CurrentProgrammerIds);

                SetLastEditedAttribute(fixtureIds, kp.Key);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsOff", "Off Attribute")]
        public void SetSelectedControlsOff(bool offFlag)
        {
            history.CreateRestorePoint(AcwRestoreType.OffSelected);

            foreach (var kp in GetSelectedControlsGroupedByControlId())
            {
                // The off flag is passed straight through for each group. Unlike the other
                // actions, no last edited attribute is recorded here.
                TitanFixtures.SetFixtureControlOff(Programmers.CurrentProgrammerIds, kp.Value.ToList(), kp.Key, offFlag);
            }

            Selection.StartNewSelection = true;
        }
    }
}
