/*
 * Wheel and button actions of the fixture editor that step, shift and increment fixture
 * attributes. Attributes that implement IFixtureAttribute are identified by a control id and
 * changed through TitanFixtures.IncrementFixtureControlValue over the pattern-filtered selection.
 * Other attributes are visualiser physical properties: they are edited locally as MenuProperty
 * values per fixture, collected into a list of UpdateStoreInfoProperty, and sent with the
 * "Programmer.Editor.Fixtures.UpdatePhysicalProperties" event. The Rotate X/Y/Z attributes change
 * a global rotate property and also rotate the two matching position axes of every selected
 * fixture around the selection's centre. Undo grouping depends on timeDelta compared with
 * WheelTimeDeltaToCreateRestorePoint, and most actions end by setting Selection.StartNewSelection.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Handles the Fixture buttons on the Programmer Editor
	/// </summary>
	public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
	{

        /// <summary>
        /// The int group is cast to an AcwRecordMask and compared with the group of the selected
        /// bank. If the group differs, the first bank of the new group is selected and then cycled.
        /// If the group is the same, the current bank is cycled instead, with different flags. The
        /// cycle call reads the WheelPageStride property after SelectAttributeBank has received the
        /// wheelPageStride string.
        /// </summary>
        [MenuAction("CycleSelectAttributeGroup", "Change Attribute Bank", visibility: MenuAPIVisibility.Hidden)]
        public void CycleSelectAttributeGroup(int group, string wheelPageStride, string wheelAllocation)
        {
            var groupMask = (AcwRecordMask)group;
            // A null or empty wheelAllocation leaves WheelAllocationProperty unchanged.
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            if (AttributeGroup.AcwAttributeMaskFromAttributeGroup(SelectedAttributeBank) != groupMask)
            {
                var bank = AttributeGroup.FirstBankFromGroup(groupMask);
                SelectAttributeBank(bank, wheelPageStride, wheelAllocation);
                CycleAttributeBank(bank, WheelPageStride, false, true, true);
            }
            else
            {
                CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, true, false);
            }
        }

        /// <summary>
        /// Wheel button action. It steps forward only when the function is at the end of its range
        /// (ignoreRange false). Shift is off, so visualiser attributes do not react.
        /// </summary>
        [MenuAction("NextAttributeFunction", typeof(IndexHandler), visibility: MenuAPIVisibility.Hidden)]
        public void NextAttributeFunction(int wheelIndex)
        {
            NextAttributeFunction(wheelIndex, false, false);
        }

        /// <summary>
        /// Same as NextAttributeFunction, but with shift on, so a visualiser attribute on this
        /// wheel is shifted up instead of being ignored.
        /// </summary>
        [MenuAction("NextAttributeFunctionFast", typeof(IndexHandler), visibility: MenuAPIVisibility.Hidden)]
        public void NextAttributeFunctionFast(int wheelIndex)
        {
            NextAttributeFunction(wheelIndex, false, true);
        }

        public void NextAttributeFunction(int wheelIndex, bool ignoreRange, bool shiftEnabled)
        {
            // A wheel with no attribute gives null, and the press is then ignored.
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                NextAttributeFunction(attribute, ignoreRange, shiftEnabled);
            }
        }

        [MenuAction("NextAttributeFunctionById", visibility: MenuAPIVisibility.Hidden)]
        public void NextAttributeFunctionById(String attributeId, bool ignoreRange, bool shiftEnabled)
        {
            IAttribute attribute;
            // Ids that are not in ContextAttributes are ignored silently.
            if (ContextAttributes.TryGetValue(attributeId, out attribute))
                NextAttributeFunction(attribute, ignoreRange, shiftEnabled);
        }

        /// <summary>
        /// Fixture attributes move to the next function only when the current function reports
        /// EndOfRange or ignoreRange is set, so a press in the middle of a range changes nothing
        /// but still marks a new selection. Non-fixture attributes are shifted up only when
        /// shiftEnabled is true; otherwise the call has no effect.
        /// </summary>
        private void NextAttributeFunction(IAttribute attribute, bool ignoreRange, bool shiftEnabled)
        {
            IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
            if (fixtureAttribute != null)
            {
                Selection.StartNewSelection = true;
                if (fixtureAttribute.SelectedFunction.EndOfRange() || ignoreRange)
                {
                    // The bounds of SelectedFunctionIndex are left to the IFixtureAttribute
                    // implementation.
                    fixtureAttribute.SelectedFunctionIndex++;
                }
            }
            else if (shiftEnabled)
            {
                ShiftAttribute(attribute, false);
            }
        }

        /// <summary>
        /// Mirror of NextAttributeFunction: it steps back only at the start of the current range,
        /// and shift is off.
        /// </summary>
        [MenuAction("PreviousAttributeFunction", typeof(IndexHandler), visibility: MenuAPIVisibility.Hidden)]
        public void PreviousAttributeFunction(int wheelIndex)
        {
            PreviousAttributeFunction(wheelIndex, false, false);
        }

        /// <summary>
        /// Mirror of NextAttributeFunctionFast: a visualiser attribute is shifted down.
        /// </summary>
        [MenuAction("PreviousAttributeFunctionFast", typeof(IndexHandler), visibility: MenuAPIVisibility.Hidden)]
        public void PreviousAttributeFunctionFast(int wheelIndex)
        {
            PreviousAttributeFunction(wheelIndex, false, true);
        }

        public void PreviousAttributeFunction(int wheelIndex, bool ignoreRange, bool shiftEnabled)
        {
            // An empty wheel gives null, and the press is then ignored.
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                PreviousAttributeFunction(attribute, ignoreRange, shiftEnabled);
            }
        }

        [MenuAction("PreviousAttributeFunctionById", visibility: MenuAPIVisibility.Hidden)]
        public void PreviousAttributeFunctionById(String attributeId, bool ignoreRange, bool shiftEnabled)
        {
            IAttribute attribute;
            // Ids that are not in ContextAttributes are ignored.
            if (ContextAttributes.TryGetValue(attributeId, out attribute))
                PreviousAttributeFunction(attribute, ignoreRange, shiftEnabled);
        }

        /// <summary>
        /// Fixture attributes step back only when the current function reports StartOfRange or
        /// ignoreRange is set. Non-fixture attributes are shifted down only with shiftEnabled.
        /// </summary>
        private void PreviousAttributeFunction(IAttribute attribute, bool ignoreRange, bool shiftEnabled)
        {
            IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
            if (fixtureAttribute != null)
            {
                Selection.StartNewSelection = true;
                if (fixtureAttribute.SelectedFunction.StartOfRange() || ignoreRange)
                {
                    fixtureAttribute.SelectedFunctionIndex--;
                }
            }
            else if (shiftEnabled)
            {
                ShiftAttribute(attribute, true);
            }
        }

        /// <summary>
        /// One button press applies a fixed-size step to a visualiser attribute and sends it as its
        /// own transaction. For the three rotate ids, the global rotate property moves by 5 degrees
        /// and the two position axes perpendicular to that axis are rotated by 5 degrees around the
        /// selection centre. In these cases newValues holds only the position updates, not the
        /// global property. Any other id is looked up as a physical property on each selected
        /// fixture.
        /// </summary>
        private void ShiftAttribute(IAttribute attribute, bool shiftdown)
        {
            List<UpdateStoreInfoProperty> newValues = new List<UpdateStoreInfoProperty>();

            String attributeId = attribute.AttributeId;
            switch (attributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    // Shift global
                    ShiftDoubleMenuProperty(rotateXProperty, shiftdown);
                    // Shift related visualiser properties
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionZ", "PositionY", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateY":
                    // Shift global
                    ShiftDoubleMenuProperty(rotateYProperty, shiftdown);
                    // Shift related visualiser properties
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionX", "PositionZ", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateZ":
                    // Shift global
                    ShiftDoubleMenuProperty(rotateZProperty, shiftdown);
                    // Shift related visualiser properties
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionX", "PositionY", newValues);
                    break;
                default:
                    // Fixtures are visited in fan order. This is the same ordering the wheel
                    // increments use.
                    FixtureSelection fixtureOrder = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
                    foreach (var fixtureLoc in fixtureOrder.Fixtures)
                    {
                        FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixtureLoc.Id);
                        // Fixtures without state or physical info are skipped and send no update.
                        if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                        {
                            ActionParameter property;
                            fixtureInfo.PhysicalInfo.TryGetProperty(attribute.AttributeId, out property);
                            // A property that is neither a double nor a bool MenuProperty adds
                            // nothing to newValues.
                            MenuProperty<double> doubleProperty = property as MenuProperty<double>;
                            if (doubleProperty != null)
                            {
                                ShiftDoubleMenuProperty(doubleProperty, shiftdown);
                                // The value is read after the shift, so the event carries the new
                                // value.
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                            }
                            MenuProperty<bool> boolProperty = property as MenuProperty<bool>;
                            if (boolProperty != null)
                            {
                                // Bool properties are set rather than toggled: shifting down gives
                                // false and shifting up gives true.
                                NudgeBoolMenuProperty(boolProperty, shiftdown);
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, boolProperty.Id, boolProperty.Value));
                            }
                        }
                    }
                    break;
            };

            // newTransaction is always true here, so each shift becomes its own transaction,
            // unlike wheel increments, which can merge.
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", new ActionParameter("physicalProperties", newValues), new ActionParameter("newTransaction", true));
            // Set after the event is started, as in the other edit paths.
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Steps a property by 5 for degree formats, 1 for formats containing "m", and 10
        /// otherwise, up or down. For example, 30° shifted down becomes 25°, and a plain value of
        /// 40 shifted up becomes 50.
        /// </summary>
        private static void ShiftDoubleMenuProperty(MenuProperty<double> property, bool shiftDown)
        {
            NudgeDoubleMenuProperty(property, 5, 1, 10, false, shiftDown);
        }

        /// <summary>
        /// Rotates the two named position axes of the selection by 5 degrees; shiftDown makes the
        /// angle -5.
        /// </summary>
        private void ShiftRelatedVisualiserProperties(bool shiftDown, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            NudgeRelatedVisualiserProperties(linearPropertry1Id, linearPropertry2Id, newValues, 5, shiftDown);
        }

		/// <summary>
		/// Uses the wheelIndex to grab the current attribute from WheelAttributes, then increments
		/// the attribute using the same parameters as the menu actions IncrementAttributeFunction and
		/// IncrementAttributeFunctionFast
		/// </summary>
        [MenuAction("IncrementAttributeFunction", "Wheel Attribute", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementAttributeFunction(int wheelIndex, float value, double timeDelta)
        {
            IncrementAttributeFunction(wheelIndex, value, timeDelta, false);
        }

        /// <summary>
        /// Fixture attributes are always incremented. Non-fixture attributes are incremented only
        /// when shiftEnabled is false, so the fast wheel action has no effect on visualiser
        /// attributes.
        /// </summary>
        public void IncrementAttributeFunction(int wheelIndex, float value, double timeDelta, bool shiftEnabled)
        {
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                if (attribute is IFixtureAttribute)
                    IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled);
                else if (!shiftEnabled)
                    IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled);
            }
        }

        /// <summary>
        /// Threshold in seconds. A fixture-attribute increment creates a restore point when
        /// timeDelta is greater than it. A visualiser increment starts a new transaction when
        /// timeDelta is at least equal to it. Quick successive wheel ticks below the threshold are
        /// therefore grouped into one undo step.
        /// </summary>
        public double WheelTimeDeltaToCreateRestorePoint { get; set; }

        /// <summary>
        /// One-shot request for a restore point on the next fixture-attribute increment. It is
        /// cleared as soon as it is used.
        /// </summary>
        protected bool ForceCreateRestorePoint { get; set; }

		/// <summary>
		/// Change the value of an attribute based on one of the wheel's being rotated.
		/// </summary>
		/// <param name="attribute">The attribute to which the inc/dec action has been applied.</param>
		/// <param name="value">The spin value describing the speed and sign of the wheel's movement. Use value>0 to increment and value<0 to decrement.</param>
		/// <param name="timeDelta">Interval in seconds since the last fast wheel movement was recorded.</param>
		/// <param name="shiftEnabled">True if the shift button is pressed, i.e. "fast" version of wheel actions.</param>
        public void IncrementAttributeFunction(IAttribute attribute, float value, double timeDelta, bool shiftEnabled)
        {
            // Fixture attributes go to the control-id path, and other attributes go to the local
            // physical-property path.
            if (attribute is IFixtureAttribute)
            {
                if (ForceCreateRestorePoint || timeDelta > WheelTimeDeltaToCreateRestorePoint)
                {
                    // Cleared before the restore point is created, so the forced restore point
                    // happens only once.
                    ForceCreateRestorePoint = false;
                    // Restore state so edits can be undone
                    history.CreateRestorePoint(AcwRestoreType.IncrementFixtureAttribute);
                }

                // With shift, revolutions is SingleWheelRotationTurnCount, which sizes each step
                // against a full-range turn count. Without shift, revolutions is 0, which enables
                // the acceleration path.
                IncrementAttributeFunction(
                    ((IFixtureAttribute)attribute).ControlId,
                    value,
                    timeDelta,
                    shiftEnabled,
                    ActiveFanCurve,
                    shiftEnabled ? SingleWheelRotationTurnCount : 0);
            }
            else
            {
                // The active curve gets the current midPoint before use. In visualiser wheel mode
                // with fan mode off, disabledFanModeFanCurve is used instead, and midPoint is not
                // set on it here.
                FanCurveDefinition curve = ActiveFanCurve;
                curve.MidPoint = midPoint;

                if (WheelsControlAttribute == AttributeElement.Visualiser && !FanModeEnabled)
                    curve = disabledFanModeFanCurve;

                IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled, curve,
                                           shiftEnabled ? SingleWheelRotationTurnCount : 0);
            }

            // Runs after either branch, so both paths mark a new selection and fire the change
            // event.
            Selection.StartNewSelection = true;
			Provider.FireEvent("Fixtures.FixtureAtrributeChanged");
        }

        /// <summary>
        /// Nothing happens when the pattern-filtered selection is empty. In that case no
        /// last-edited attribute is recorded either.
        /// </summary>
        private void IncrementAttributeFunction(int controlId, float value, double timeDelta, bool shiftEnabled, FanCurveDefinition fanCurve, int revolutions)
        {
            if (Selection.PatternFilteredSelection.Any())
            {
                // The fan curve gets the current midPoint here as well, because IncrementAttribute
                // and the fixed-id actions reach this method without going through the public
                // overload.
                fanCurve.MidPoint = midPoint;
                // The whole selection is sent in fan order in one call, together with the client
                // id, the current programmer ids and the wheel acceleration options. The
                // per-fixture scaling happens in TitanFixtures.
                TitanFixtures.IncrementFixtureControlValue(this.Session.ClientId, Programmers.CurrentProgrammerIds, GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled), controlId, value, timeDelta, true, fanCurve.FanCurve, revolutions, Settings.WheelAccelerationOptions);
                // Records the control id for the selected fixtures after the increment call.
                SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), controlId);
            }
        }

        /// <summary>
        /// Increments a visualiser attribute on the selected fixtures and sends all changed values
        /// in one update event. The float wheel value arrives widened to a double increment. The
        /// acceleration settings come from WheelController for this timeDelta and shift state, and
        /// are then passed to IncrementDoubleProperty for each value.
        /// </summary>
        private void IncrementAttributeFunction(IAttribute attribute, double increment, double timeDelta, bool shiftEnabled, FanCurveDefinition fanCurve, int revolutions)
        {
            bool useAcceleration;
            double wheelTicks;
            double var_c;
            double r_min;
            WheelController.GetWheelSettings(timeDelta, shiftEnabled, out useAcceleration, out wheelTicks, out var_c, out r_min);

            List<UpdateStoreInfoProperty> newValues = new List<UpdateStoreInfoProperty>();

            String attributeId = attribute.AttributeId;
            switch (attributeId)
            {
                // The global rotate property is incremented with a null selection, so no fan
                // scaling applies. The two position axes are then rotated by an angle in degrees
                // equal to the raw increment.
                case "Programmer.Editor.Fixtures.RotateX":
                    // Rotate global
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelTicks, var_c, r_min, null, null, rotateXProperty);
                    // Shift related visualiser properties
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelTicks, var_c, r_min, "PositionZ", "PositionY", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateY":
                    // Rotate global
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelTicks, var_c, r_min, null, null, rotateYProperty);
                    // Shift related visualiser properties
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelTicks, var_c, r_min, "PositionX", "PositionZ", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateZ":
                    // Rotate global
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelTicks, var_c, r_min, null, null, rotateZProperty);
                    // Shift related visualiser properties
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelTicks, var_c, r_min, "PositionX", "PositionY", newValues);
                    break;
                default:
                    // Computed once and shared by the scale branch and the per-fixture loop.
                    FixtureSelection fixtureOrder = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
                    // Scale mode applies only when fan mode is off, more than one fixture is
                    // selected, and the attribute is one of the six position or orientation axes.
                    // Other attributes, and a single fixture, fall through to the normal increment
                    // loop.
                    if (EditPhysicalFixturesMode == FixtureActions.Scale && !FanModeEnabled && fixtureOrder.Fixtures.Count > 1)
                    {
                        // Scale selected positions in relation to the minimum for more than 1 fixture selected (for non fan mode)
                        if (attribute.AttributeId == "PositionX" || attribute.AttributeId == "PositionY" || attribute.AttributeId == "PositionZ"
                            || attribute.AttributeId == "OrientationX" || attribute.AttributeId == "OrientationY" || attribute.AttributeId == "OrientationZ")
                        {
                            // Get all PhysicalInfos
                            List<PhysicalInfo> infos = new List<PhysicalInfo>();
                            foreach (var fixtureLoc in fixtureOrder.Fixtures)
                            {
                                FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixtureLoc.Id);
                                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                                    infos.Add(fixtureInfo.PhysicalInfo.Info);
                            }

                            // Calculate minimum of all selected fixture positions
                            double min = infos.Count > 0 ? infos.Min(l => (double)l.GetPropertyValue(attribute.AttributeId)) : 0d;

                            // Calculate factor of increment
                            double factor = 1 + (increment * 0.02);

                            // Stretch/Scale all fixtures from the minimum
                            foreach (var info in infos)
                            {
                                // Every collected info must be a PhysicalLocationInformation,
                                // because a direct cast throws on any other type.
                                PhysicalLocationInformation pinfo = (PhysicalLocationInformation)info;
                                ActionParameter property;
                                pinfo.TryGetProperty(attribute.AttributeId, out property);
                                MenuProperty<double> doubleProperty = property as MenuProperty<double>;
                                if (doubleProperty != null)
                                {
                                    // Calculate pointOnLine with coordinates relative to the minimum
                                    double pointOnLine = ((doubleProperty.Value - min) * factor) + min;

                                    // Scale
                                    doubleProperty.SetValue(pointOnLine, MenuPropertyAuthorCredentials.User);
                                    newValues.Add(new UpdateStoreInfoProperty(pinfo.Id, doubleProperty.Id, doubleProperty.Value));
                                }
                            }

                            // Leaves the switch, so the per-fixture increment loop below is
                            // skipped and only the scaled values are sent.
                            break;
                        }
                    }

                    // Normal path: each fixture's own property is incremented. The fan order and
                    // the fixture location are passed so that IncrementDoubleProperty can scale
                    // the step along the fan curve.
                    foreach (var fixtureLoc in fixtureOrder.Fixtures)
                    {
                        FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixtureLoc.Id);
                        if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                        {
                            ActionParameter property;
                            fixtureInfo.PhysicalInfo.TryGetProperty(attribute.AttributeId, out property);
                            MenuProperty<double> doubleProperty = property as MenuProperty<double>;
                            if (doubleProperty != null)
                            {
                                IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelTicks, var_c, r_min, fixtureOrder, fixtureLoc, doubleProperty);
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                            }
                            MenuProperty<bool> boolProperty = property as MenuProperty<bool>;
                            if (boolProperty != null)
                            {
                                // A negative increment sets the bool to false, and a zero or
                                // positive increment sets it to true.
                                NudgeBoolMenuProperty(boolProperty, increment < 0);
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, boolProperty.Id, boolProperty.Value));
                            }
                        }
                    }
                    break;
            }
            // The transaction flag follows timeDelta, so a fast run of ticks edits one transaction
            // and a pause starts a new one.
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", new ActionParameter("physicalProperties", newValues), new ActionParameter("newTransaction", timeDelta >= WheelTimeDeltaToCreateRestorePoint));
        }

        /// <summary>
        /// Rotates the two named coordinates of every selected fixture around their average point
        /// by an angle in degrees equal to increment. The rotation is counter-clockwise in the
        /// plane of the first id against the second. For example, with a centre at (0,0), a point
        /// (1,0) turned by 90 degrees goes to (0,1).
        /// </summary>
        private void IncrementRelatedVisualiserProperties(double increment, int revolutions, bool useAcceleration, double wheelTicks, double var_c, double r_min, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            // Get all PhysicalInfos
            List<PhysicalInfo> infos = new List<PhysicalInfo>();
            foreach (var fixtureLoc in GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled).Fixtures)
            {
                FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixtureLoc.Id);
                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                    infos.Add(fixtureInfo.PhysicalInfo.Info);
            }

            // Returning on an empty list is needed because Average throws on an empty sequence.
            if (infos.Count == 0)
                return;

            // Calculate centerpoint
            double sinusX = infos.Average(l => (double)l.GetPropertyValue(linearPropertry1Id));
            double sinusY = infos.Average(l => (double)l.GetPropertyValue(linearPropertry2Id));

            // convert degrees to radians and calculate transformation matrix
            double degreeRadians = NumericExtensions.DegreesToRadians(increment);
            // Cosine and sine are computed once and reused for every fixture.
            double var_cos = Math.Cos(degreeRadians);
            double var_sin = Math.Sin(degreeRadians);

            // Shift all related visualiser properties
            foreach (var info in infos)
            {
                var localInfo = (PhysicalLocationInformation)info;
                ActionParameter property;
                localInfo.TryGetProperty(linearPropertry1Id, out property);
                MenuProperty<double> pz = property as MenuProperty<double>;
                localInfo.TryGetProperty(linearPropertry2Id, out property);
                MenuProperty<double> py = property as MenuProperty<double>;
                // Fixtures that lack either property keep their values, yet they still count
                // toward the centre computed above.
                if (pz != null && py != null)
                {
                    // Both new coordinates are computed from the old values before either is
                    // written. Writing pz first would change the input to the second line.
                    double pruetZ = var_cos * (pz.Value - sinusX) - var_sin * (py.Value - sinusY) + sinusX;
                    double pruetY = var_sin * (pz.Value - sinusX) + var_cos * (py.Value - sinusY) + sinusY;

                    pz.SetValue(pruetZ, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(localInfo.Id, pz.Id, pz.Value));

                    py.SetValue(pruetY, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(localInfo.Id, py.Id, py.Value));
                }
            }
        }

        private void NudgeRelatedVisualiserProperties(bool nudgeDown, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            // Fixed 45-degree variant of the rotation below.
            NudgeRelatedVisualiserProperties(linearPropertry1Id, linearPropertry2Id, newValues, 45, nudgeDown);
        }

        /// <summary>
        /// Same centre rotation as IncrementRelatedVisualiserProperties, but with a fixed angle
        /// whose sign comes from nudgeDown. For example, with degrees 5 and nudgeDown true, the
        /// fixtures turn by -5 degrees.
        /// </summary>
        private void NudgeRelatedVisualiserProperties(string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues, double degrees, bool nudgeDown)
        {
            // Get all PhysicalInfos
            List<PhysicalInfo> infos = new List<PhysicalInfo>();
            foreach (var fixtureLoc in GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled).Fixtures)
            {
                FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixtureLoc.Id);
                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                    infos.Add(fixtureInfo.PhysicalInfo.Info);
            }

            // The signed angle is computed before the empty check; an empty selection still
            // returns without changes.
            double increment = nudgeDown ? -degrees : degrees;

            if (infos.Count == 0)
                return;

            // Calculate centerpoint
            double sinusX = infos.Average(l => (double)l.GetPropertyValue(linearPropertry1Id));
            double sinusY = infos.Average(l => (double)l.GetPropertyValue(linearPropertry2Id));

            // convert degrees to radians and calculate transformation matrix
            double degreeRadians = NumericExtensions.DegreesToRadians(increment);
            double var_cos = Math.Cos(degreeRadians);
            double var_sin = Math.Sin(degreeRadians);

            // Shift all related visualiser properties
            foreach (var info in infos)
            {
                // The same direct cast rule applies: each info must be a
                // PhysicalLocationInformation.
                var localInfo = (PhysicalLocationInformation)info;
                ActionParameter property;
                localInfo.TryGetProperty(linearPropertry1Id, out property);
                MenuProperty<double> pz = property as MenuProperty<double>;
                localInfo.TryGetProperty(linearPropertry2Id, out property);
                MenuProperty<double> py = property as MenuProperty<double>;
                if (pz != null && py != null)
                {
                    // Both coordinates are derived from the old values before either is set, as in
                    // the increment version.
                    double pruetZ = var_cos * (pz.Value - sinusX) - var_sin * (py.Value - sinusY) + sinusX;
                    double pruetY = var_sin * (pz.Value - sinusX) + var_cos * (py.Value - sinusY) + sinusY;

                    pz.SetValue(pruetZ, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(localInfo.Id, pz.Id, pz.Value));

                    py.SetValue(pruetY, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(localInfo.Id, py.Id, py.Value));
                }
            }
        }

        /// <summary>
        /// Turns a wheel value into a new property value in four stages: precision scaling, then
        /// either a revolution-based step or acceleration, then fan-curve scaling, then percent
        /// scaling. The result is currentValue plus that step, with no clamping to maxValue in this
        /// method.
        /// </summary>
        public static double IncrementDoubleProperty(double increment, FanCurveDefinition fanCurve, int revolutions, bool useAcceleration, double wheelTicks, double var_c, double r_min, FixtureSelection selection, AcwFixtureLocation fixtureLoc, double maxValue, double minValue, double currentValue, String formatString)
        {
            int precision = FormatedMenuPropertyConverter.GetPrecision(formatString);
            // Precision p divides the raw value by p*10, so precision 2 turns 5 into 0.25 and
            // precision 0 leaves it unchanged.
            double incrementPrecision = precision > 0 ? increment / (precision * 10) : increment;
            if (revolutions > 0)
            {
                // Shift mode sizes the step from the full range. With maxValue 540, revolutions 3
                // and a step of 0.5, the result is 90. Magnitudes between 0 and 1 are raised to
                // exactly 1 or -1, so a tick always moves a whole unit.
                incrementPrecision = maxValue / revolutions * incrementPrecision;
                if (incrementPrecision < 1 && incrementPrecision > 0)
                    incrementPrecision = 1;
                else if (incrementPrecision < 0 && incrementPrecision > -1)
                    incrementPrecision = -1;
            }
            else if (useAcceleration)
            {
                bool sign = incrementPrecision < 0;
                // Acceleration applies only when the step is at least 1 in magnitude and maxValue
                // exceeds 499. Small ranges and sub-unit steps keep the linear value.
                if (incrementPrecision <= -1 || incrementPrecision >= 1)
                {
                    if (maxValue > 499)
                    {
                        incrementPrecision = Math.Abs(incrementPrecision);
                        // Below var_c the step grows with the square of the speed, and at or above
                        // var_c it is a constant. For example, with maxValue 540, var_c 4, r_min 2
                        // and wheelTicks 27, the constant is 40, and a speed of 2 gives 0.25*40+1
                        // = 11.
                        if (incrementPrecision < var_c) 
                            // Acceleration scaled to a polynom 2nd degree; if the user turns fast more fine ticks are added under the constant line
                            incrementPrecision = incrementPrecision / var_c * (incrementPrecision / var_c) * ((var_c * maxValue) / (r_min * wheelTicks)) + 1;
                        else 
                            // Constant - it does not make sense faster than through a full wheel per second - editor hangs up 
                            incrementPrecision = maxValue * var_c / (r_min * wheelTicks);
                        // Acceleration works on the magnitude, so the saved sign is applied again
                        // here.
                        if (sign) incrementPrecision *= -1;
                    }
                }
            }
            // A null selection, as used for the global rotate properties, skips fan scaling.
            if (selection != null)
            {
                // Scaling of fan modus
                int count = selection.Fixtures.Count;
                float factor = 1;
                // With one fixture the factor stays 1. With more, the fixture's XPosition relative
                // to MaxOrder picks a point on the fan curve. A MaxOrder of 0 or less uses
                // position 1.
                if (count > 1)
                {
                    float xProportion = 1;
                    if (selection.MaxOrder > 0)
                        xProportion = fixtureLoc.XPosition / selection.MaxOrder;
                    factor = fanCurve.FanCurve.GetScale(xProportion);
                }
                incrementPrecision *= factor;
            }

            // Percent formats divide the step by 100, so a step of 5 becomes 0.05.
            if (incrementPrecision != 0 && formatString.Contains("%"))
                incrementPrecision = incrementPrecision / 100;

            return currentValue + incrementPrecision;
        }

        /// <summary>
        /// Uses the property's own range, value and format string, then writes the result with User
        /// credentials.
        /// </summary>
        private static void IncrementDoubleMenuProperty(double increment, FanCurveDefinition fanCurve, int revolutions, bool useAcceleration, double wheelTicks, double var_c, double r_min, FixtureSelection selection, AcwFixtureLocation fixtureLoc, MenuProperty<double> property)
        {
            double newValue = IncrementDoubleProperty(increment, fanCurve, revolutions, useAcceleration, wheelTicks, var_c, r_min, selection, fixtureLoc,
                                                      property.MaxValue, property.MinValue, property.Value, property.FormatString);

            property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// Nudges by 45 degrees for degree formats or 1 for meter formats. Any other format jumps
        /// straight to MinValue when going down or to MaxValue when going up.
        /// </summary>
        private static void NudgeDoubleMenuProperty(MenuProperty<double> property, bool nudgeDown)
        {
            NudgeDoubleMenuProperty(property, 45, 1, 0, true, nudgeDown);
        }

        /// <summary>
        /// The format string decides the step. A degree sign is checked first, then any "m" counts
        /// as meters. If there is neither, or the format is null or empty, the step is either a
        /// jump to the range limit (minMax) or a fixed rest step.
        /// </summary>
        private static void NudgeDoubleMenuProperty(MenuProperty<double> property, double degrees, double meters, double rest, bool minMax, bool nudgeDown)
        {
            double newValue = property.Value;
            if (!string.IsNullOrEmpty(property.FormatString))
            {
                if (property.FormatString.Contains("°"))
                {
                    // these are degrees
                    newValue = property.Value + (nudgeDown ? -degrees : degrees);
                    property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
                    return;
                }
                else if (property.FormatString.Contains("m"))
                {
                    // these are meters
                    newValue = property.Value + (nudgeDown ? -meters : meters);
                    property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
                    return;
                }
            }
            // With minMax, the current value is ignored and the range end is written.
            if (minMax)
            {
                newValue = nudgeDown ? property.MinValue : property.MaxValue;
            }
            else
            {
                newValue = property.Value + (nudgeDown ? -rest : rest);
            }
            property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
        }

        private static void NudgeBoolMenuProperty(MenuProperty<bool> property, bool nudgeDown)
        {
            // The value is set, not toggled: nudging down always gives false and nudging up always
            // gives true.
            property.SetValue(!nudgeDown, MenuPropertyAuthorCredentials.User);
        }
        
        /// <summary>
        /// Same as IncrementAttributeFunction, but shiftEnabled passed as true by default.
        /// </summary>
        [MenuAction("IncrementAttributeFunctionFast", "Wheel Attribute", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementAttributeFunctionFast(int wheelIndex, float value, double timeDelta)
        {
            // Fast wheel action: shift on, so fixture attributes take revolution-sized steps and
            // visualiser attributes are ignored.
            IncrementAttributeFunction(wheelIndex, value, timeDelta, true);
        }

		/// <summary>
		/// Increments an attribute based on the wheel's movement, given the attribute's control ID.
		/// </summary>
		/// <param name="controlId">The control ID associated with the attribute to be incremented.</param>
		/// <param name="value">The spin value describing the speed and sign of the wheel's movement. Use value>0 to increment and value<0 to decrement.</param>
		/// <param name="timeDelta">Interval in seconds since the last fast wheel movement was recorded.</param>
		/// <param name="shiftEnabled">True if the shift button is pressed, i.e. "fast" version of wheel actions.</param>
        [MenuAction("IncrementAttribute", "Wheel attribute", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementAttribute(int controlId, float value, double timeDelta, bool shiftEnabled)
        {
            // Goes straight to the control-id path, so unlike the wheel-index actions no restore
            // point is created here.
            IncrementAttributeFunction(controlId, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            Selection.StartNewSelection = true;
			Provider.FireEvent("Fixtures.FixtureAtrributeChanged");
        }

        /// <summary>
        /// Increments the dimmer of the fixture based on the wheel's movement
        /// </summary>
		/// <param name="value">The spin value describing the speed and sign of the wheel's movement. Use value>0 to increment and value<0 to decrement.</param>
		/// <param name="timeDelta">Interval in seconds since the last fast wheel movement was recorded.</param>
		/// <param name="shiftEnabled">True if the shift button is pressed, i.e. "fast" version of wheel actions.</param>
        [MenuAction("IncrementDimmer", "Wheel Dimmer", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementDimmer(float value, double timeDelta, bool shiftEnabled)
        {
            // Same flow as IncrementAttribute with a fixed control id of 16.
            IncrementAttributeFunction(16, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            Selection.StartNewSelection = true;
			Provider.FireEvent("Fixtures.FixtureAtrributeChanged");
        }

        /// <summary>
        /// Increments the pan attribute of the fixture based on the wheel's movement.
        /// </summary>
        [MenuAction("IncrementPan", "Wheel Pan", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementPan(float value, double timeDelta, bool shiftEnabled)
        {
            // Same flow as IncrementAttribute with a fixed control id of 32.
            IncrementAttributeFunction(32, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            Selection.StartNewSelection = true;
			Provider.FireEvent("Fixtures.FixtureAtrributeChanged");
        }

        /// <summary>
        /// Wheel handler for the fixed control id 48. It follows the same flow as IncrementPan,
        /// with revolution-sized steps when shift is held and no restore point.
        /// </summary>
        [MenuAction("IncrementTilt", "Wheel Tilt", visibility: MenuAPIVisibility.Hidden)]
        public void IncrementTilt(float value, double timeDelta, bool shiftEnabled)
        {
            IncrementAttributeFunction(48, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            Selection.StartNewSelection = true;
			Provider.FireEvent("Fixtures.FixtureAtrributeChanged");
        }
    }
}
