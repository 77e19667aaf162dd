/*
 * Wheel and nudge actions that change the physical properties of the selected fixtures, plus the
 * fan settings that shape how one change spreads across them. IncrementAttributeFunction reads the
 * wheel settings once. It then does one of three things: rotates the selection's positions about
 * their centre, scales positions or orientations away from their lowest value, or steps each
 * fixture's property through IncrementDoubleProperty with a fan-curve multiplier. Every changed
 * value goes into one list, which is sent in a single
 * Programmer.Editor.Fixtures.UpdatePhysicalProperties event. The fan properties wrap menu-property
 * fields, and changing the fan mode, curve choice or segment count invalidates the cached fan
 * order that every selection walk here depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The System by which Fixture Editor Actions are executed.
    /// </summary>
    public partial class FixtureEditor : Weltezo.Titan.Controllers.Undo.IUndoController, IDistributedMenuProperties
    {
        #region Private

        /// <summary>
        /// Every branch shares the wheel settings computed once at the start and appends to the
        /// same newValues list. The event at the end is fired even when no property changed, with
        /// an empty list.
        /// </summary>
        private void IncrementAttributeFunction(IAttribute attribute, double increment, double timeDelta, bool shiftEnabled, FanCurveDefinition fanCurve, int revolutions)
        {
            bool useAcceleration = false;
            double wheelMult = 0;
            double minStep = 0;
            double range = 0;
            // Turns the time since the last wheel tick and the shift state into the acceleration
            // flag, multiplier, minimum step and range that IncrementDoubleProperty uses.
            WheelController.GetWheelSettings(timeDelta, shiftEnabled, out useAcceleration, out wheelMult, out minStep, out range);
            
            List<UpdateStoreInfoProperty> newValues = new List<UpdateStoreInfoProperty>();
            // Each of the three rotate cases steps its own menu property and then rotates the pair
            // of position axes that lie in the plane of that rotation, about the centre of the
            // selection.
            switch(attribute.AttributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    // Passing null for the selection and fixture means no fan multiplier is
                    // applied to the rotate property itself.
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelMult, minStep, range, null, null, rotateXProperty);
                    // The raw increment is used as the angle in degrees; the acceleration and
                    // revolution values passed here do not affect the rotation.
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelMult, minStep, range, "PositionZ", "PositionY", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateY":
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelMult, minStep, range, null, null, rotateYProperty);
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelMult, minStep, range, "PositionX", "PositionZ", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateZ":
                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelMult, minStep, range, null, null, rotateZProperty);
                    IncrementRelatedVisualiserProperties(increment, revolutions, useAcceleration, wheelMult, minStep, range, "PositionX", "PositionY", newValues);
                    break;
                default:
                    // Scaling only happens in Scale mode with fan mode off, and only for the six
                    // position and orientation ids; every other attribute, or any attribute in
                    // another mode, falls through to the per-fixture step below.
                    if (EditPhysicalFixturesMode == FixtureActions.Scale && !FanModeEnabled && (attribute.AttributeId == "PositionX" || attribute.AttributeId == "PositionY" || attribute.AttributeId == "PositionZ" || attribute.AttributeId == "OrientationX" || attribute.AttributeId == "OrientationY" || attribute.AttributeId == "OrientationZ"))
                    {
                        var p = new List<PhysicalInfo>();
                        // The fan order decides which fixtures take part; fixtures with no state
                        // or no physical info are skipped when the list is built.
                        var selection = GetFixtureOrderForFan(this.Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
                        foreach (FixtureLocation fixtureLoc in selection.Fixtures)
                        {
                            var fInfo = this.Fixtures.GetFixtureInfo(fixtureLoc.Id);
                            if (fInfo != null && fInfo.PhysicalInfo != null)
                            {
                                p.Add(fInfo.PhysicalInfo.Info);
                            }
                        }

                        // sacle all of the physicals
                        var minVal = p.Count > 0 ? p.Min(l => (double)l.GetPropertyValue(attribute.AttributeId)) : 0d;
                        // Each increment unit changes the scale by 2%. For example, an increment
                        // of 1 gives 1.02 and an increment of -1 gives 0.98.
                        var scale = 1 + increment * 0.02; // 2% step
                        foreach (PhysicalInfo nextPhysicalObj in p)
                        {
                            PhysicalLocationInformation physInfo = nextPhysicalObj as PhysicalLocationInformation;
                            ActionParameter param;
                            // Fixtures whose property for this id is not a double menu property
                            // are left unchanged.
                            physInfo.TryGetProperty(attribute.AttributeId, out param);
                            MenuProperty<double> newProperty = param as MenuProperty<double>;

                            if (newProperty != null)
                            {
                                // Scales the distance from the lowest value, so the fixture at the
                                // minimum stays in place. With values 2 and 7 and a scale of 1.02,
                                // the results are 2 and 2 + 5 × 1.02 = 7.1.
                                var newVal = (newProperty.Value - minVal) * scale + minVal;
                                newProperty.SetValue(newVal, MenuPropertyAuthorCredentials.User);
                                // Records the value after SetValue, so whatever SetValue stored is
                                // what gets sent, keyed by physInfo.Id.
                                newValues.Add(new UpdateStoreInfoProperty(physInfo.Id, newProperty.Id, newProperty.Value));
                            }
                        }
                    }
                    else // Do the Spread, etc.
                    {
                        // Fan mode, group options and segment count decide the order; each
                        // fixture's place in that order feeds the fan multiplier in
                        // IncrementDoubleProperty.
                        var selection = GetFixtureOrderForFan(this.Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
                        foreach (FixtureLocation fixtureLoc in selection.Fixtures)
                        {
                            FixtureStateInfo state = this.Fixtures.GetFixtureInfo(fixtureLoc.Id);
                            if (state != null && state.PhysicalInfo != null)
                            {
                                ActionParameter param;
                                state.PhysicalInfo.TryGetProperty(attribute.AttributeId, out param);
                                MenuProperty<double> newProperty = param as MenuProperty<double>;
                                if (newProperty != null)
                                {
                                    // Passing the selection and this fixture's location makes the
                                    // step scale with the fan curve at the fixture's position.
                                    IncrementDoubleMenuProperty(increment, fanCurve, revolutions, useAcceleration, wheelMult, minStep, range, selection, fixtureLoc, newProperty);
                                    // This branch keys the update by PhysicalInfo.PhysicalId and
                                    // stores the property's value as read back after the
                                    // increment.
                                    newValues.Add(new UpdateStoreInfoProperty(state.PhysicalInfo.PhysicalId, newProperty.Id, newProperty.Value));
                                }
                                else
                                {
                                    // Bool properties ignore the size of the increment: a negative
                                    // increment sets false, and zero or positive sets true.
                                    MenuProperty<bool> newBoolProperty = param as MenuProperty<bool>;
                                    if (newBoolProperty != null)
                                    {
                                        NudgeBoolMenuProperty(newBoolProperty, increment < 0);
                                        newValues.Add(new UpdateStoreInfoProperty(state.PhysicalInfo.PhysicalId, newBoolProperty.Id, newBoolProperty.Value));
                                    }
                                }
                            }
                        } 
                    }
                    break;
            }

            
            
            // A pause of at least WheelTimeDeltaToCreateRestorePoint before this tick marks the
            // update as a new transaction. Faster ticks leave newTransaction false.
            ActionParameter[] actionParams = { new ActionParameter("physicalProperties", newValues), new ActionParameter("newTransaction", timeDelta >= WheelTimeDeltaToCreateRestorePoint) };
            this.Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", actionParams);
        }

        /// <summary>
        /// Rotates every selected fixture's pair of linear positions by increment degrees about the
        /// average point of the selection, treating the first id as the x axis and the second as
        /// the y axis.
        /// </summary>
        private void IncrementRelatedVisualiserProperties(double increment, int revolutions, bool useAcceleration, double wheelMult, double minStep, double range, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            var p = new List<PhysicalInfo>();
            // Builds the same fan-ordered list of physical infos as the scale branch, skipping
            // fixtures without state or physical info.
            var selection = GetFixtureOrderForFan(this.Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
            foreach (FixtureLocation nextFixtureLocation in selection.Fixtures)
            {
                var fInfo = this.Fixtures.GetFixtureInfo(nextFixtureLocation.Id);
                if (fInfo != null && fInfo.PhysicalInfo != null)
                {
                    p.Add(fInfo.PhysicalInfo.Info);
                }
            }

            // The early return is needed because LINQ Average throws on an empty sequence.
            if (p.Count == 0)
            {
                return;
            }

            // find center of selection
            var midPoint1 = p.Average(l => (double)l.GetPropertyValue(linearPropertry1Id)); // x axis
            // The centre is the plain mean of each axis, so every fixture counts equally whatever
            // its fan position.
            var midPoint2 = p.Average(l => (double)l.GetPropertyValue(linearPropertry2Id)); // y axis

            // calculate new spread positions
            var angle = increment.DegreesToRadians();
            // Cosine and sine are computed once and shared by every fixture. Positive angles turn
            // counter-clockwise in the (first, second) plane.
            var xAngle = Math.Cos(angle);
            var yAngle = Math.Sin(angle);

            foreach (PhysicalInfo nextPhysicalObj in p)
            {
                PhysicalLocationInformation physInfo = nextPhysicalObj as PhysicalLocationInformation;
                ActionParameter param;
                // Fixtures missing either axis as a double property are skipped entirely, so a
                // pair is never half-rotated.
                physInfo.TryGetProperty(linearPropertry1Id, out param); // x axis
                MenuProperty<double> newProperty1 = param as MenuProperty<double>;

                physInfo.TryGetProperty(linearPropertry2Id, out param); // y axis
                MenuProperty<double> newProperty2 = param as MenuProperty<double>;

                if (newProperty1 != null && newProperty2 != null)
                {
                    // Standard 2D rotation about the centre. Both new values are computed from the
                    // old values before either is set; setting the first one before computing the
                    // second would skew the result. For example, centre (0,0), point (1,0) and 90°
                    // give (0,1).
                    var newValue1 = xAngle * (newProperty1.Value - midPoint1) - yAngle * (newProperty2.Value - midPoint2) + midPoint1;
                    var newValue2 = yAngle * (newProperty1.Value - midPoint1) + xAngle * (newProperty2.Value - midPoint2) + midPoint2;

                    newProperty1.SetValue(newValue1, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physInfo.Id, newProperty1.Id, newProperty1.Value));

                    newProperty2.SetValue(newValue2, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physInfo.Id, newProperty2.Id, newProperty2.Value));
                }
            }
        }

        /// <summary>
        /// Nudges the selection by a fixed 45 degrees, negative when nudgeDown is true.
        /// </summary>
        private void NudgeRelatedVisualiserProperties(bool nudgeDown, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            NudgeRelatedVisualiserProperties(linearPropertry1Id, linearPropertry2Id, newValues, 45d, nudgeDown);
        }

        /// <summary>
        /// Same centre-based rotation as IncrementRelatedVisualiserProperties, but the angle is
        /// plus or minus degrees instead of a wheel increment.
        /// </summary>
        private void NudgeRelatedVisualiserProperties(string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues, double degrees, bool nudgeDown)
        {
            var p = new List<PhysicalInfo>();
            var selection = GetFixtureOrderForFan(this.Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
            foreach (FixtureLocation nextFixtureLocation in selection.Fixtures)
            {
                var fInfo = this.Fixtures.GetFixtureInfo(nextFixtureLocation.Id);
                if (fInfo != null && fInfo.PhysicalInfo != null)
                {
                    p.Add(fInfo.PhysicalInfo.Info);
                }
            }

            // The sign is chosen before the empty check, so nothing else is affected when the
            // selection has no physical info.
            var increment = nudgeDown ? -degrees : degrees;
            if (p.Count == 0)
            {
                return;
            }

            // find center of selection
            var midPoint1 = p.Average(l => (double)l.GetPropertyValue(linearPropertry1Id)); // x axis
            var midPoint2 = p.Average(l => (double)l.GetPropertyValue(linearPropertry2Id)); // y axis

            // calculate new spread positions
            var angle = increment.DegreesToRadians();
            var xAngle = Math.Cos(angle);
            var yAngle = Math.Sin(angle);

            foreach (PhysicalInfo nextPhysicalObj in p)
            {
                PhysicalLocationInformation physInfo = nextPhysicalObj as PhysicalLocationInformation;
                ActionParameter param;
                physInfo.TryGetProperty(linearPropertry1Id, out param); // x axis
                MenuProperty<double> newProperty1 = param as MenuProperty<double>;

                physInfo.TryGetProperty(linearPropertry2Id, out param); // y axis
                MenuProperty<double> newProperty2 = param as MenuProperty<double>;

                if (newProperty1 != null && newProperty2 != null)
                {
                    var newValue1 = xAngle * (newProperty1.Value - midPoint1) - yAngle * (newProperty2.Value - midPoint2) + midPoint1;
                    var newValue2 = yAngle * (newProperty1.Value - midPoint1) + xAngle * (newProperty2.Value - midPoint2) + midPoint2;

                    newProperty1.SetValue(newValue1, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physInfo.Id, newProperty1.Id, newProperty1.Value));

                    newProperty2.SetValue(newValue2, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physInfo.Id, newProperty2.Id, newProperty2.Value));
                }
            }
        }

        /// <summary>
        /// Pure calculation of the next value; it changes nothing and returns currentValue plus the
        /// adjusted step. Adjustments apply in order: precision scaling, then either the
        /// revolutions rule or acceleration, then the fan multiplier, then the percent division.
        /// </summary>
        public static double IncrementDoubleProperty(double increment, FanCurveDefinition fanCurve, int revolutions, bool useAcceleration, double wheelMult, double minStep, double range, FixtureSelection selection, FixtureLocation fixtureLoc, double maxValue, double minValue, double currentValue, string formatString)
        {
            // Takes the precision from the format string; a precision of zero or less leaves the
            // raw increment unchanged.
            int precision = FormatedMenuPropertyConverter.GetPrecision(formatString);
            // Divides by ten times the precision, so precision 1 gives increment/10 and precision
            // 2 gives increment/20.
            double actualIncrement = precision > 0 ?
                                        increment / ((precision) * 10) :
                                        increment;

            // With revolutions set, the step becomes the share of maxValue per revolution times
            // the increment. For example, maxValue 255, 4 revolutions and 0.1 give 6.375. Any
            // non-zero step smaller than 1 in size is raised to ±1, so 100 over 500 revolutions at
            // 1 becomes 1 instead of 0.2.
            if (revolutions > 0)
            {
                actualIncrement = maxValue / revolutions * actualIncrement;
                if (actualIncrement < 1 && actualIncrement > 0)
                {
                    actualIncrement = 1;
                }
                else if (actualIncrement < 0 && actualIncrement > -1)
                {
                    actualIncrement = -1;
                }
            }
            else if (useAcceleration)
            {
                // The sign is saved because the step is made positive for the acceleration formula
                // and restored afterwards.
                var negative = actualIncrement < 0;

                // Steps smaller than 1 in size, or properties with maxValue of 499 or less, keep
                // the precision-scaled increment unchanged.
                if (actualIncrement <= -1 || actualIncrement >= 1)
                {
                    if (maxValue > 499) // don't do the special acceleration, just make smaller steps
                    {
                        actualIncrement = Math.Abs(actualIncrement);
                        
                        // Below minStep the step grows with the square of its ratio to minStep.
                        // For example, a step of 2, minStep 4, maxValue 1000, range 10 and
                        // wheelMult 2 give 0.25 × 200 + 1 = 51.
                        if (actualIncrement < minStep)
                        {
                            actualIncrement = (double) actualIncrement/minStep*
                                              (double) ((double) actualIncrement/minStep)*
                                              ((double) (minStep*maxValue)/(range*wheelMult)) + 1;
                        }
                        else
                        {
                            // At or above minStep the step is fixed at maxValue × minStep / (range
                            // × wheelMult), which is 200 with the numbers above.
                            actualIncrement = (maxValue*minStep)/(range*wheelMult);
                        } 

                        if (negative)
                        {
                            actualIncrement *= -1;
                        }
                    }
                }
            }

            // A null selection, as used for the rotate properties, skips the fan multiplier
            // entirely.
            if (selection != null)
            {
                int numFixtures = selection.Fixtures.Count;
                float multiplier = 1;

                // A single fixture keeps a multiplier of 1. With more than one, the position is
                // XPosition divided by MaxOrder, for example 2 of 4 gives 0.5. When MaxOrder is 0
                // the position defaults to 1.
                if (numFixtures > 1)
                {
                    float position = 1;
                    if (selection.MaxOrder > 0)
                    {
                        position = fixtureLoc.XPosition/selection.MaxOrder;
                    }

                    // The curve returns the scale at that fraction along the fan order, so each
                    // fixture gets a different share of the same step.
                    multiplier = fanCurve.FanCurve.GetScale(position);
                }

                actualIncrement = actualIncrement * multiplier;

            }

            // handle VisualisationModelScaleFractionPropertyId
            if (actualIncrement != 0 && formatString.Contains("%"))
            {
                // Percent formats store fractions, so a step of 5 becomes 0.05.
                actualIncrement = actualIncrement / 100;
            }

            var newValue = currentValue + actualIncrement;

            return newValue;
        }

        /// <summary>
        /// Reads max, min, current value and format from the property, computes the next value and
        /// writes it back with user credentials.
        /// </summary>
        private static void IncrementDoubleMenuProperty(double increment, FanCurveDefinition fanCurve, int revolutions, bool useAcceleration, double wheelMult, double minStep, double range, FixtureSelection selection, FixtureLocation fixtureLoc, MenuProperty<double> property)
        {
            var newValue = IncrementDoubleProperty(increment, fanCurve, revolutions, useAcceleration, wheelMult, minStep, range, selection, fixtureLoc, property.MaxValue, property.MinValue, property.Value, property.FormatString);
            property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// Default nudge sizes: 45 degrees, 1 metre, no plain step, and a jump to the minimum or
        /// maximum for any other format.
        /// </summary>
        private static void NudgeDoubleMenuProperty(MenuProperty<double> property, bool nudgeDown)
        {
            NudgeDoubleMenuProperty(property, 45d, 1d, 0d, true, nudgeDown);
        }

        /// <summary>
        /// The first matching case wins: a degree sign in the format steps by degrees, then an "m"
        /// anywhere in the format steps by meters. Otherwise minMax jumps to MinValue or MaxValue,
        /// or the value steps by rest.
        /// </summary>
        private static void NudgeDoubleMenuProperty(MenuProperty<double> property, double degrees, double meters, double rest, bool minMax, bool nudgeDown)
        {
            var newValue = property.Value;
            if (!string.IsNullOrEmpty(property.FormatString))
            {
                // Checked before "m", so a format containing both symbols is treated as degrees.
                if (property.FormatString.Contains("°"))
                {
                    newValue = property.Value + (nudgeDown ? -degrees : degrees);
                    property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
                    return;
                }
                if (property.FormatString.Contains("m"))
                {
                    newValue = property.Value + (nudgeDown ? -meters : meters);
                    property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
                    return;
                }
            }

            if (minMax)
            {
                // Moves straight to the bound: nudging down sets MinValue and nudging up sets
                // MaxValue, whatever the current value.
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
            // Sets false when nudging down and true otherwise, whatever the current value, so
            // repeated nudges in one direction do not toggle it.
            var newValue = !nudgeDown;
            property.SetValue(newValue, MenuPropertyAuthorCredentials.User);
        }

        #endregion

        #region Public

        /// <summary>
        /// Executes the action to modify the specified Attribute with the given value with a faster delta increment.
        /// </summary>
        /// <param name="wheelIndex">The ID of the attribute being modified, as given by the enum in AttributeIds</param>
        /// <param name="value">The amount ot modify the attribue by</param>
        [MenuAction("IncrementAttributeFunctionFast", "Wheel Attribute")]
        public void IncrementAttributeFunctionFast(int wheelIndex, float value, double timeDelta)
        {
            // Delegates to the four-argument overload with shift forced on.
            IncrementAttributeFunction(wheelIndex, value, timeDelta, true);
        }

        /// <summary>
        /// Executes the action to modify the specified Attribute with the given value.
        /// </summary>
        /// <param name="controlId">The ID of the attribute being modified, as given by the enum in AttributeIds</param>
        /// <param name="value">The amount ot modify the attribue by</param>
        /// <param name="timeDelta">Time that has elapsed from last increment</param>
        [MenuAction("IncrementAttribute", "Wheel attribute")]
        public void IncrementAttribute(int controlId, float value, double timeDelta, bool shiftEnabled)
        {
            // Shift passes SingleWheelRotationTurnCount as revolutions, which selects the
            // revolutions rule in IncrementDoubleProperty. Without shift, revolutions is 0, so
            // acceleration can apply. StartNewSelection is set and FixtureAtrributeChanged is
            // fired only after the update.
            IncrementAttributeFunction(controlId, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            this.Selection.StartNewSelection = true;
            this.Provider.FireEvent("Fixtures.FixtureAtrributeChanged", new ActionParameter[0]);
        }

        /// <summary>
        /// Executes the action to modify the Dimmer attribute with the given value.
        /// </summary>
        /// <param name="value">The amount ot modify the attribue by</param>
        /// <param name="timeDelta">Time that has elapsed from last increment</param>
        [MenuAction("IncrementDimmer", "Wheel Dimmer")]
        public void IncrementDimmer(float value, double timeDelta, bool shiftEnabled)
        {
            // Same sequence as IncrementAttribute, with a fixed control id.
            IncrementAttributeFunction(0x10, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            this.Selection.StartNewSelection = true;
            this.Provider.FireEvent("Fixtures.FixtureAtrributeChanged", new ActionParameter[0]);
        }

        /// <summary>
        /// Executes the action to modify the Pan attribute with the given value.
        /// </summary>
        /// <param name="value">The amount ot modify the attribue by</param>
        /// <param name="timeDelta">Time that has elapsed from last increment</param>
        [MenuAction("IncrementPan", "Wheel Pan")]
        public void IncrementPan(float value, double timeDelta, bool shiftEnabled)
        {
            // Same sequence as IncrementAttribute, with a fixed control id.
            IncrementAttributeFunction(32, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            this.Selection.StartNewSelection = true;
            this.Provider.FireEvent("Fixtures.FixtureAtrributeChanged", new ActionParameter[0]);
        }

        /// <summary>
        /// Executes the action to modify the Tilt attribute with the given value.
        /// </summary>
        /// <param name="value">The amount ot modify the attribue by</param>
        /// <param name="timeDelta">Time that has elapsed from last increment</param>
        [MenuAction("IncrementTilt", "Wheel Tilt")]
        public void IncrementTilt(float value, double timeDelta, bool shiftEnabled)
        {
            // Same sequence as IncrementAttribute, with a fixed control id.
            IncrementAttributeFunction(0x30, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ?  SingleWheelRotationTurnCount : 0);
            this.Selection.StartNewSelection = true;
            this.Provider.FireEvent("Fixtures.FixtureAtrributeChanged", new ActionParameter[0]);
        }

        #region Fan Mode

        /// <summary>
        /// Reads and writes the backing fanModeEnabled menu property; the handler below is marked
        /// for the Fan.FanModeEnabled change.
        /// </summary>
        public bool FanModeEnabled { get { return this.fanModeEnabled.Value; } set { this.fanModeEnabled.Value = value; } }
        [MenuPropertyChanged("Fan.FanModeEnabled", null)]
        private void PrepareFanOnFanModeChanged(object sender, EventArgs e)
        {
            // Refreshes the active curve and the cached fan order whenever the fan mode changes.
            UpdateFanFixtureOrder();
        }

        /// <summary>
        /// The active curve is the selected one only while fan mode is on; otherwise
        /// disabledFanModeFanCurve is used. The cached order is then invalidated so the next
        /// GetFixtureOrderForFan call recomputes it under the new settings.
        /// </summary>
        private void UpdateFanFixtureOrder()
        {
            if (FanModeEnabled)
            {
                ActiveFanCurve = SelectedFanCurve;
            }
            else
            {
                ActiveFanCurve = disabledFanModeFanCurve;
            }

            InvalidateCachedFanOrder();
        }

        /// <summary>
        /// Reads and writes the backing selectedFanCurve menu property, whose change runs the
        /// handler below.
        /// </summary>
        public FanCurveDefinition SelectedFanCurve { get { return selectedFanCurve.Value; } set { selectedFanCurve.Value = value; } }
        [MenuPropertyChanged("Fan.SelectedFanCurve", null)]
        private void OnSelectedFanCurveChanged(object sender, EventArgs e)
        {
            // Keeps the name and id properties in step with the selected curve. With no curve, the
            // name is empty and the id falls back to "line".
            if (SelectedFanCurve != null)
            {
                this.SelectedFanCurveName = SelectedFanCurve.DisplayName;
                this.SelectedFanCurveId = SelectedFanCurve.Id;
            }
            else
            {
                this.SelectedFanCurveName = string.Empty;
                this.SelectedFanCurveId = "line";
            }

            // The cached order is cleared on every curve change, even when the new curve is null.
            InvalidateCachedFanOrder();
        }

        public string SelectedFanCurveId { get { return this.selectedFanCurveId.Value; } set { this.selectedFanCurveId.Value = value; } }
        public string SelectedFanCurveName { get { return this.selectedFanCurveName.Value; } set { this.selectedFanCurveName.Value = value; } }
        public FanCurveDefinition ActiveFanCurve { get { return this.activeFanCurve.Value; } set { this.activeFanCurve.Value = value; } }

        /// <summary>
        /// Fan grouping option passed to GetFixtureOrderForFan on every selection walk.
        /// </summary>
        public FanGroupOptions GroupOptions { get { return this.fanGroupOptions.Value; } set { this.fanGroupOptions.Value = value; } }

        public FanMidPointOptions MidPointOptions { get { return this.fanMidPointOptions.Value; } set { this.fanMidPointOptions.Value = value; } }

        /// <summary>
        /// Reads and writes the backing segment count, which is also an input to
        /// GetFixtureOrderForFan.
        /// </summary>
        public int SegmentCount { get { return this.fanSegmentCount.Value; } set { this.fanSegmentCount.Value = value; } }
        [MenuPropertyChanged("Fan.SegmentCount", null)]
        private void UpdateSegmentCountOnSegmentCountChanged(object sender, EventArgs e)
        {
            // A segment count change only needs the cached fan order cleared.
            UpdateSegmentCount();
        }

        public List<FanCurveDefinition> AvailableCurveDefinitions { get { return this.availableFanCurveDefinitions.Value; } set { this.availableFanCurveDefinitions.Value = value; } }

        [MenuAction("Fan.GetCurveDefinitions", typeof(Weltezo.Menus.MenuItemsHandler))]
        public List<MenuItem> GetCurveDefinitions()
        {
            // Builds one menu item per available curve, in list order.
            var newList = new List<MenuItem>();

            MenuItem nextItem;
            foreach (FanCurveDefinition nextCurveDef in AvailableCurveDefinitions)
            {
                nextItem = new MenuItem(nextCurveDef.Id, nextCurveDef.Id, nextCurveDef.DisplayName);
                // Only the item whose id matches SelectedFanCurveId is highlighted, and only while
                // a curve is selected.
                if (SelectedFanCurve != null && nextCurveDef.Id == SelectedFanCurveId)
                {
                    nextItem.Highlight = true;
                }

                newList.Add(nextItem);
            }

            return newList;
        }

        [MenuAction("Fan.SelectCurve", typeof(StringHandler))]
        public void SelectCurve(string curveId)
        {
            // An id that matches no available curve changes nothing. A match sets both the
            // selected and the active curve, even while fan mode is off.
            foreach (FanCurveDefinition nextCurveDef in AvailableCurveDefinitions)
            {
                if (curveId == nextCurveDef.Id)
                {
                    SelectedFanCurve = nextCurveDef;
                    ActiveFanCurve = nextCurveDef;
                    break;
                }
            }
        }

        [MenuAction("Fan.ToggleFan", typeof(Weltezo.Menus.VoidHandler))]
        public void ToggleFan()
        {
            // Flips the mode and clears the cached order here as well.
            FanModeEnabled = !FanModeEnabled;
            InvalidateCachedFanOrder();
        }

        public void SetMidPoint()
        {
            // Sets midPoint as a fraction along the fan order: 0 for the first fixture, 0.5 for
            // the middle and 1 for the last. Other option values leave midPoint unchanged.
            switch (MidPointOptions)
            {
                case FanMidPointOptions.First:
                    midPoint = 0f;
                    break;
                case FanMidPointOptions.Middle:
                    midPoint = 0.5f;
                    break;
                case FanMidPointOptions.Last:
                    midPoint = 1f;
                    break;
                case FanMidPointOptions.Custom:
                    // The handle is cast with as, so a handle of another type reaches
                    // DetermineMidPointFromFixtureHandle as null.
                    DetermineMidPointFromFixtureHandle(MidPointFixtureHandle as Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle);
                    break;
            }
        }

        /// <summary>
        /// Reads and writes the backing fanMidPointFixtureHandle property; changing it recomputes
        /// midPoint through SetMidPoint.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Handle MidPointFixtureHandle { get { return this.fanMidPointFixtureHandle.Value; } set { this.fanMidPointFixtureHandle.Value = value; } }
        [MenuPropertyChanged("Fan.MidPointFixtureHandle", null)]
        private void SetMidPointOnFanMidPointHandleChanged(object sender, EventArgs e)
        {
            SetMidPoint();
        }

        /// <summary>
        /// Clearing the cached fan order is the only work done here.
        /// </summary>
        public void UpdateSegmentCount()
        {
            InvalidateCachedFanOrder();
        }

        /// <summary>
        /// Returns a new list of four curve definitions on each call: the built-in linear curve,
        /// followed by three custom curves with three FanBezierAnchor entries each.
        /// </summary>
        public List<FanCurveDefinition> CreateCurveDefinitions()
        {
            var newList = new List<FanCurveDefinition>();

            // Wraps the built-in FanCurve.Linear curve.
            FanCurveDefinition linear = new FanCurveDefinition("Line", "Line");
            linear.FanCurve = FanCurve.Linear;
            newList.Add(linear);

            // First custom curve, built anchor by anchor.
            FanCurveDefinition arrow = new FanCurveDefinition("Arrow", "Arrow");
            FanCurve arrowCurve = new FanCurve();
            arrowCurve.Anchors.Add(new FanBezierAnchor(0.0f, 1.0f, 0.0f, 1.0f, 0.16f, 0.33f));
            arrowCurve.Anchors.Add(new FanBezierAnchor(0.5f, -1.0f, 0.33f, -0.33f, 0.66f, -0.33f));
            arrowCurve.Anchors.Add(new FanBezierAnchor(1.0f, 1.0f, 0.84f, 0.33f, 1.0f, -1.0f));
            arrow.FanCurve = arrowCurve; 
            newList.Add(arrow);

            // Second custom curve, built from three anchors.
            FanCurveDefinition pullmidlle = new FanCurveDefinition("Pull Middle", "Pull Middle");
            FanCurve pullmiddleCurve = new FanCurve();
            pullmiddleCurve.Anchors.Add(new FanBezierAnchor(0.0f, 0.0f, 0.0f, 1.0f, 0.16f, 0.33f));
            pullmiddleCurve.Anchors.Add(new FanBezierAnchor(0.5f, 1f, 0.33f, 0.66f, 0.66f, 0.66f));
            pullmiddleCurve.Anchors.Add(new FanBezierAnchor(1.0f, 0.0f, 0.84f, 0.33f, 1.0f, -1.0f));
            pullmidlle.FanCurve = pullmiddleCurve; 
            newList.Add(pullmidlle);

            // Third custom curve, built from three anchors.
            FanCurveDefinition pullEnds = new FanCurveDefinition("Pull Ends", "Pull Ends");
            FanCurve pullendsCurve = new FanCurve();
            pullendsCurve.Anchors.Add(new FanBezierAnchor(0.0f, 1.0f, 0.0f, 1.0f, 0.16f, 0.66f));
            pullendsCurve.Anchors.Add(new FanBezierAnchor(0.5f, 0f, 0.33f, 0.33f, 0.66f, 0.33f));
            pullendsCurve.Anchors.Add(new FanBezierAnchor(1.0f, 1.0f, 0.84f, 0.66f, 1.0f, -1.0f));
            pullEnds.FanCurve = pullendsCurve; 
            newList.Add(pullEnds);

            // The order here is the order GetCurveDefinitions shows once this list is assigned to
            // AvailableCurveDefinitions.
            return newList;
        }

        #endregion

        #endregion
    }
}
