/*
 * Turns wheel and menu input into changes on the selected fixture attributes, and keeps the
 * fixture editor's bank and group selection in step with undo and redo. WheelViewClick takes the
 * attribute on a wheel and records a restore point. A ranged fixture attribute jumps to a target
 * from NudgeAttributeUp/Down, which is sent through SetControlValue. Any other attribute goes
 * through NudgeAttribute, which changes menu properties and fires UpdatePhysicalProperties. When
 * the value does not move, the wheel steps to the next or previous function instead. Restore
 * points snapshot the selected bank and the per-bank attribute map, and Undo and Redo both apply
 * that snapshot and then refresh groups and bank.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Editor.Programmer.Timing;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Layouts.Attributes;
using Weltezo.Titan.Controllers.Layouts.FixtureEditor;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.Model;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Titan.Controllers.Events;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Editor to support the setting of fixture attributes on a per fixture basis.
    /// </summary>
public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
{
    #region Menu Actions

    /// <summary>
    /// Wheels view click.
    /// </summary>
    /// <param name="areaName">Name of the area.</param>
    /// <param name="wheelIndex">Index of the wheel.</param>
    [MenuAction("WheelViewClick", "Nudge {0}", false)]
    public void WheelViewClick(string areaName, int wheelIndex)
    {
        // The attribute is looked up fresh on each click, so the result follows whatever the wheel
        // shows at that moment.
        var selectedAttribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);

        // Check we have a valid attribute with a function
        if (selectedAttribute != null && selectedAttribute.SelectedFunction != null)
        {
            // Only the Increase and Decrease areas act; a click on any other area does nothing and
            // creates no restore point.
            if (new[] { "Increase", "Decrease" }.Contains(areaName))
            {
                ActionScript.AnnotateContextDescription(selectedAttribute.Name);

                //We have to ensure restore point is create as nudge sometimes doesnt prompt global prop change
                ForceCreateRestorePoint = true;
                history.CreateRestorePoint(AcwRestoreType.WheelNudge);

                var nudgedFurther = false;
                // The ranged path needs the fixture-level interface for FixtureId and ControlId,
                // so a ranged attribute without it falls to NudgeAttribute.
                var fixtureAttribute = selectedAttribute as IFixtureAttribute;

                if (selectedAttribute.SelectedFunction.HasRange && fixtureAttribute != null)
                {
                    float newValue;

                    switch (areaName)
                    {
                        case "Increase":
                            // The nudge jumps straight to a stop rather than stepping. With a
                            // locate value of 0.5 and a current value of 0.2, Increase gives 0.5;
                            // the next Increase sees 0.5 is not below 0.5 and gives 1.
                            newValue = NudgeAttributeUp(fixtureAttribute);
                            break;

                        case "Decrease":
                            newValue = NudgeAttributeDown(fixtureAttribute);
                            break;

                        default:
                            return;
                    }

                    // This is measured against the value the attribute holds before
                    // SetControlValue runs. A value already at 1 that gets Increase gives 1 == 1,
                    // so nudgedFurther is false and the wheel moves on to the next function.
                    nudgedFurther = newValue != fixtureAttribute.SelectedFunction.Range.ScaledValue;

                    // The scaled target is turned back into a control value by the selected
                    // function before it is applied.
                    SetControlValue(fixtureAttribute.ControlId, fixtureAttribute.SelectedFunction.GetControlValueFromScaled(newValue), true);
                }
                else
                {
                    // On this path nudgedFurther stays false, so the function step below also runs
                    // after every nudge made here.
                    switch (areaName)
                    {
                        case "Increase":
                            NudgeAttribute(selectedAttribute, false);
                            break;

                        case "Decrease":
                            NudgeAttribute(selectedAttribute, true);
                            break;

                        default:
                            return;
                    }
                }

                // If we didn't nudge any further, then switch attributes if we are at the start/end of the attribute
                if (!nudgedFurther)
                {
                    switch (areaName)
                    {
                        case "Increase":
                            NextAttributeFunction(wheelIndex, true);
                            break;

                        case "Decrease":
                            PreviousAttributeFunction(wheelIndex, true);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Times wheel wiew click.
    /// </summary>
    /// <param name="areaName">Name of the area.</param>
    [MenuAction("TimesWheelViewClick", typeof(GroupSelectHandler), null, false)]
    public void TimesWheelViewClick(string areaName)
    {
        // Any other area leaves WheelsControlAttribute as it was.
        if (new[] { "Fade", "Delay" }.Contains(areaName))
        {
            switch (areaName)
            {
                case "Fade":
                    WheelsControlAttribute = AttributeElement.Fade;
                    break;

                case "Delay":
                    WheelsControlAttribute = AttributeElement.Delay;
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the scaled value to nudge up to - the locate value when the locate function
    /// is selected and currently below it, otherwise the maximum.
    /// </summary>
    private float NudgeAttributeUp(IFixtureAttribute fixtureAttribute)
    {
        // The defaults belong to this fixture and control, so the locate stop is specific to each
        // fixture type.
        ControlDefaultValues controlDefaults = Fixtures.TitanFixtures.GetFixtureControlDefaultValues(fixtureAttribute.FixtureId, fixtureAttribute.ControlId);

        // The locate stop only applies while the selected function is the one the locate default
        // belongs to; any other function goes straight to the end of its range.
        if (fixtureAttribute.SelectedFunction.Id == controlDefaults.Locate.FunctionId &&
            fixtureAttribute.SelectedFunction.Range.ScaledValue < controlDefaults.Locate.RangeValue.ScaledValue)
        {
            return controlDefaults.Locate.RangeValue.ScaledValue;
        }

        return 1f;
    }

    /// <summary>
    /// Returns the scaled value to nudge down to - the locate value when the locate function
    /// is selected and currently above it, otherwise the minimum.
    /// </summary>
    private float NudgeAttributeDown(IFixtureAttribute fixtureAttribute)
    {
        // Mirrors NudgeAttributeUp: with a locate value of 0.5 and a current value of 0.8,
        // Decrease gives 0.5, and a further Decrease gives 0.
        ControlDefaultValues controlDefaults = Fixtures.TitanFixtures.GetFixtureControlDefaultValues(fixtureAttribute.FixtureId, fixtureAttribute.ControlId);

        if (fixtureAttribute.SelectedFunction.Id == controlDefaults.Locate.FunctionId &&
            fixtureAttribute.SelectedFunction.Range.ScaledValue > controlDefaults.Locate.RangeValue.ScaledValue)
        {
            return controlDefaults.Locate.RangeValue.ScaledValue;
        }

        return 0f;
    }

    /// <summary>
    /// The three rotate IDs change the editor-wide rotation properties and pass the two related
    /// position property names to NudgeRelatedVisualiserProperties, which adds to the same list.
    /// Any other ID is looked up as a physical property on each fixture. The collected changes are
    /// then sent in one event.
    /// </summary>
    private void NudgeAttribute(IAttribute attribute, bool nudgeDown)
    {
        var fixtureStoreProperties = new List<UpdateStoreInfoProperty>();

        switch (attribute.AttributeId)
        {
            case "Programmer.Editor.Fixtures.RotateX":
                NudgeDoubleMenuProperty(rotateXProperty, nudgeDown);
                NudgeRelatedVisualiserProperties(nudgeDown, "PositionZ", "PositionY", fixtureStoreProperties);
                break;

            case "Programmer.Editor.Fixtures.RotateY":
                NudgeDoubleMenuProperty(rotateYProperty, nudgeDown);
                NudgeRelatedVisualiserProperties(nudgeDown, "PositionX", "PositionZ", fixtureStoreProperties);
                break;

            case "Programmer.Editor.Fixtures.RotateZ":
                NudgeDoubleMenuProperty(rotateZProperty, nudgeDown);
                NudgeRelatedVisualiserProperties(nudgeDown, "PositionX", "PositionY", fixtureStoreProperties);
                break;

            default:
                // Fixtures are visited in fan order, built from the pattern-filtered handle order,
                // the group options, the segment count and the fan mode.
                FixtureSelection fixtureOrder = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);

                foreach (FixtureLocation location in fixtureOrder.Fixtures)
                {
                    FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(location.Id);

                    if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                    {
                        ActionParameter property;
                        // The bool returned here is not checked. A fixture whose property is
                        // neither a double nor a bool menu property fails both casts below and
                        // adds nothing to the list.
                        fixtureInfo.PhysicalInfo.TryGetProperty(attribute.AttributeId, out property);

                        var doubleProperty = property as MenuProperty<double>;
                        if (doubleProperty != null)
                        {
                            NudgeDoubleMenuProperty(doubleProperty, nudgeDown);
                            // Each entry records the physical ID, the property ID and the value
                            // after the nudge, so the event carries the final values.
                            fixtureStoreProperties.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                        }

                        var boolProperty = property as MenuProperty<bool>;
                        if (boolProperty != null)
                        {
                            NudgeBoolMenuProperty(boolProperty, nudgeDown);
                            fixtureStoreProperties.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, boolProperty.Id, boolProperty.Value));
                        }
                    }
                }
                break;
        }

        // This fires even when the list is empty. newTransaction is passed as true.
        Provider.BeginFireEvent(ProgrammerMenus.UpdatePhysicalProperties.FullName,
            new ActionParameter("physicalProperties", fixtureStoreProperties),
            new ActionParameter("newTransaction", true));
        Selection.StartNewSelection = true;

    }




    private float IncrementAttribute(IAttribute attribute, float value)
    {
        // Earlier in this Wheel Input processing we have already ensured that
        // attribute.SelectedFunction is not null and .HasRange is true.
        IFixtureAttribute fixAttr = attribute as IFixtureAttribute;
        if (fixAttr != null)
        {
            // The range exposes a display value but no scaled value, so the step is applied in
            // display units. With a display value of 40 and a value of 0.1, 40 + 10 = 50, clamped
            // between 0 and EndValue.
            if (fixAttr.SelectedFunction.Range.HasDisplayValue && !fixAttr.SelectedFunction.Range.HasScaledValue)
            {
                // E.g. Beam Position Control (DMX Value Position/scaled value)
                // Return display value between 0 and 100.
                return Math.Max(Math.Min(fixAttr.SelectedFunction.Range.DisplayValue + (value * 100), fixAttr.SelectedFunction.Range.EndValue), 0);
            }

            // Return scaled Value between 0 and 1.            
            return Math.Max(Math.Min(fixAttr.SelectedFunction.Range.ScaledValue + value, 1), 0);
        }

        // Used when the attribute is not a fixture attribute but its function carries its own
        // range value. That value is clamped to 0..1 in the same way.
        RangeAttributeFunction rangeFunc = attribute.SelectedFunction as RangeAttributeFunction;
        if (rangeFunc != null)
        {
            // Return scaledValue for RangeFunc between 0 and 1.
            return Math.Max(Math.Min(rangeFunc.RangeValue + value, 1), 0);
        }

        // If it is not a fixture Attribute nor a RangeAttribute then we return the raw value.
        return value;
    }

    private AcwTimeSpan IncrementAttributeTime(IFixtureAttribute fixtureAttribute, TimeSpan value, AttributeElement option)
    {
        // NotUsed is only returned if the option matches none of the cases below.
        AcwTimeSpan currentTime = AcwTimeSpan.NotUsed;

        switch (option)
        {
            case AttributeElement.Fade:
                {
                    if (fixtureAttribute.Fade != null)
                    {
                        currentTime = fixtureAttribute.Fade.Time;
                    }
                    else
                    {
                        // An attribute with no fade element gets zero time, not a step from an
                        // existing value.
                        return AcwTimeSpan.Zero;
                    }
                }
                break;

            case AttributeElement.Delay:
                {
                    if (fixtureAttribute.Delay != null)
                    {
                        currentTime = fixtureAttribute.Delay.Time;
                    }
                    else
                    {
                        return AcwTimeSpan.Zero;
                    }

                }
                break;

            case AttributeElement.Level:
                // Level has no time element, so zero is returned whatever the step.
                return AcwTimeSpan.Zero;
        }

        if (value > TimeSpan.Zero)
        {
            // These checks apply only to positive steps. A negative step on one of these markers
            // skips them and falls through to the HasValue test.
            if (currentTime == AcwTimeUsage.ADDED_TO_SELECTION)
            {
                //return no time since we can't increment incrementally - future css improvement
                return AcwTimeSpan.Zero;
            }
            else if (currentTime == AcwTimeUsage.CSS || currentTime == AcwTimeUsage.PREOVERRIDE)
            {
                //return min global time since there is no time to increment, it is set globally
                return AcwTimeSpan.Global;
            }
        }

        if (currentTime.HasValue)
        {
            // With a fade of 1.0 s and a step of +0.5 s, the result is 1.5 s. With 0.3 s and -0.5
            // s, the result is -0.2 s, which is below zero and becomes the ADDED_TO_SELECTION
            // marker.
            TimeSpan newValue = currentTime.TimeValue + value;

            AcwTimeSpan newAcwValue = (newValue < TimeSpan.Zero) ? AcwTimeUsage.ADDED_TO_SELECTION : new AcwTimeSpan(newValue);
            return newAcwValue;
        }

        //We have no time value so just return the current time unchanged
        return currentTime;
    }

    [MenuAction("IncrementAttributeFadeTime", "Increase Fade Time Attribute", false)]
    public void IncrementAttributeFadeTime(int wheelIndex, float value)
    {
        var selectedAttribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
        IFixtureAttribute fixtureAttribute = selectedAttribute as IFixtureAttribute;

        if (fixtureAttribute != null)
        {
            // Only the sign of value counts: each wheel event moves by a fixed 0.5 s, and a value
            // of exactly 0 counts as a decrease.
            var timeSpan = value > 0 ? TimeSpan.FromSeconds(0.5) : TimeSpan.FromSeconds(-0.5);
            var newTimeSpan = IncrementAttributeTime(fixtureAttribute, timeSpan, AttributeElement.Fade);

            // The new time is applied to the control on every selected fixture, under a new
            // session token.
            SetControlTimes(Session.CreateToken(), fixtureAttribute.ControlId, Selection.GetSelectedFixtureIds(), newTimeSpan, AttributeElement.Fade);
        }
    }

    [MenuAction("IncrementAttributeDelayTime", "Increase Delay Time Attribute", false)]
    public void IncrementAttributeDelayTime(int wheelIndex, float value)
    {
        var selectedAttribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
        IFixtureAttribute fixtureAttribute = selectedAttribute as IFixtureAttribute;

        if (fixtureAttribute != null)
        {
            var timeSpan = value > 0 ? TimeSpan.FromSeconds(0.5) : TimeSpan.FromSeconds(-0.5);
            // Same flow as the fade handler, but on the Delay element.
            var newTimeSpan = IncrementAttributeTime(fixtureAttribute, timeSpan, AttributeElement.Delay);

            SetControlTimes(Session.CreateToken(), fixtureAttribute.ControlId, Selection.GetSelectedFixtureIds(), newTimeSpan, AttributeElement.Delay);
        }
    }

    #endregion

    #region Rotation

    /// <summary>
    /// Gets or sets the X rotation.
    /// </summary>
    public double RotateX
    {
        // The rotation properties pass straight through to the menu properties that NudgeAttribute
        // nudges for the rotate IDs.
        get { return rotateXProperty.Value; }
        set { rotateXProperty.Value = value; }
    }

    /// <summary>
    /// Gets or sets the Y rotation.
    /// </summary>
    public double RotateY
    {
        get { return rotateYProperty.Value; }
        set { rotateYProperty.Value = value; }
    }

    /// <summary>
    /// Gets or sets the Z rotation.
    /// </summary>
    public double RotateZ
    {
        get { return rotateZProperty.Value; }
        set { rotateZProperty.Value = value; }
    }

    #endregion
   
    #region IPrivateSettingsLoad Members


    public string XmlNodeName
    {
        get
        {
            // Names the child element that LoadOldUserSettings looks for under the node it is
            // given.
            return "fixtureEditor";
        }
    }

    /// <summary>
    /// Writes nothing to the writer.
    /// </summary>
    public void SaveUserSettings(XmlWriter writer)
    {
    }

    public void LoadOldUserSettings(XmlNode node)
    {
        var settingsNode = node.SelectSingleNode(this.XmlNodeName);

        if (settingsNode != null)
        {
            var curveXml = settingsNode.SelectSingleNode("fan/@curve");
            if (curveXml != null)
            {
                // A curve ID with no matching definition is ignored, and the current curve stays
                // selected.
                var definition = AvailableCurveDefinitions.Find(item => item.Id == curveXml.Value);

                if (definition != null)
                {
                    SelectedFanCurve = definition;
                }
            }

            var groupsXml = settingsNode.SelectSingleNode("fan/@groups");
            if (groupsXml != null)
            {
                // Enum.Parse throws on a name that FanGroupOptions does not define.
                GroupOptions = (FanGroupOptions)Enum.Parse(typeof(FanGroupOptions), groupsXml.Value);
            }

            var segmentsXml = settingsNode.SelectSingleNode("fan/@segments");
            if (segmentsXml != null)
            {
                // int.Parse throws if the attribute is not an integer.
                SegmentCount = int.Parse(segmentsXml.Value);
            }
        }

        // These change notifications fire even when no settings node was found.
        Provider.FirePropertyChangedEvents(ProgrammerMenus.SelectedAttributeBank.FullName);
        Provider.FirePropertyChangedEvents(ProgrammerMenus.SelectedAttributeGroup.FullName);
    }



    #endregion

    #region DirectAccess

    public ActionProvider GetActionProvider()
    {
        return Provider;
    }

    #endregion


    /// <summary>
    /// Resets this instance.
    /// </summary>
    public override void Reset()
    {
        //Only select attribute bank after initialisation
        SelectAttributeBank(AttributeBankNames.Intensity);

        // Runs after the bank is selected, so the refreshed properties match the Intensity bank.
        RefreshProperties();

        MoreAttributesExist = false;

        //Set up the active and disabled fan curves
        ActiveFanCurve = disabledFanModeFanCurve;
        // Needs at least one available curve definition, because index 0 is read directly.
        SelectedFanCurve = AvailableCurveDefinitions[0];
        // The cached fan order is dropped because the fan curve and mode just changed, and the
        // next use rebuilds it.
        InvalidateCachedFanOrder();
    }

    /// <summary>
    /// Initialises the show.
    /// </summary>
    public override void InitialiseShow()
    {
        // The base class is initialised first, before this editor clears its own programmer state.
        base.InitialiseShow();

        //Clear everything on new show.        
        Clear(AcwRecordMask.ATTRIBUTES | AcwRecordMask.POST_ATTRIBUTES | AcwRecordMask.TIME, false, false, false, 0f);
        ClearFlash();

        UpdateEditorInUse();

        Provider.FirePropertyChangedEvents(ProgrammerMenus.SelectedAttributeBank.FullName);
        Provider.FirePropertyChangedEvents(ProgrammerMenus.SelectedAttributeGroup.FullName);
    }

    #region ITitanController Members

    /// <summary>
    /// These three properties expose the underlying programmer, fixture and cue library objects of
    /// the controllers this editor holds.
    /// </summary>
    public Weltezo.Acw.Titan.IProgrammer TitanProgrammers
    {
        get { return this.Programmers.TitanProgrammers; }
    }

    public Weltezo.Acw.Titan.IFixtures TitanFixtures
    {
        get { return this.Fixtures.TitanFixtures; }
    }

    public Weltezo.Acw.Titan.ICueLibrary CueLibrary
    {
        get { return this.Playbacks.TitanCueLibrary; }
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// Called when [fixture master playback changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="Weltezo.Titan.Controllers.PlaybackEventArgs"/> instance containing the event data.</param>
    private void OnPlaybackChanged(object sender, PlaybackEventArgs e)
    {
        // Exceptions are logged and not rethrown, so a failure here does not reach the code that
        // raised the playback event.
        try
        {
            //Update fader in use flag
            if (Programmers != null &&
                e.PlaybackId == Programmers.CurrentProgrammerIds.PlaybackId)
            {
                UpdateEditorInUse();
            }
        }
        catch (Exception ex)
        {
            ExceptionManager.LogException(ex, TraceEventType.Error);
        }
    }


    #endregion

    #region Dispose

    /// <summary>
    /// Respond to the Dispose Call, unhook all events and clean up internal state.
    /// </summary>
    /// <param name="disposing"></param>
    public override void Dispose(bool disposing)
    {
        // The disposed flag makes repeat calls do nothing. When disposing is false, neither the
        // flag nor base.Dispose is touched.
        if (!disposed)
        {
            if (disposing)
            {
                try
                {
                    //Finally ensure that we are unregistered for events
                    ContextAttribute = null;

                    disposed = true;
                }
                finally
                {
                    // Runs in finally, so the base class still cleans up if clearing
                    // ContextAttribute throws.
                    base.Dispose(disposing);
                }
            }
        }
    }



    #endregion

    #region recall restore: Attribute Bank, Groups, SubGroups, attribute settings

    /// <summary>
    /// A snapshot of the editor's selection state. The dictionary is copied in the constructor, so
    /// later changes to the editor's map do not alter a restore point already taken.
    /// </summary>
    class FixtureEditorUndoData : IUndoData
    {
        #region Constructors

        public FixtureEditorUndoData(FixtureEditor fixtureEditor)
        {
            SelectedAttributeBank = fixtureEditor.SelectedAttributeBank;

            SelectedAttributeWithinGroup = new Dictionary<AttributeBankNames, string>(fixtureEditor.SelectedAttributeWithinGroup);
        }

        #endregion

        #region Properties                

        private AttributeBankNames SelectedAttributeBank { get; set; }
        private Dictionary<AttributeBankNames, string> SelectedAttributeWithinGroup { get; set; }
        #endregion

        // Restore Data - in to FixtureEditor.
        public void Restore(FixtureEditor fixtureEditor)
        {
            // Only the bank and the per-bank attribute choices come back. Undo refreshes the
            // groups and the bank after this runs.
            fixtureEditor.SelectedAttributeBank = SelectedAttributeBank;

            fixtureEditor.SelectedAttributeWithinGroup = SelectedAttributeWithinGroup;
        }
    }

    #region Implementation of IUndoController

    /// <summary>
    /// The restore type is ignored: every kind of restore point records the same selection
    /// snapshot.
    /// </summary>
    public IUndoData CreateRestorePoint(AcwRestoreType type)
    {
        return new FixtureEditorUndoData(this);
    }

    public void Undo(IUndoData restorePointData)
    {
        // Data of any other type is skipped, but the refresh below still runs.
        var u = restorePointData as FixtureEditorUndoData;
        if (u != null)
        {
            u.Restore(this);
        }


        // Groups are refreshed before the bank is updated, so the bank update works from the
        // restored groups.
        RefreshAttributeGroups();

        UpdateAttributeBank();
    }

    public void Redo(IUndoData restorePointData)
    {
        // A snapshot holds full state rather than a difference, so redo applies the data it is
        // given in the same way undo does.
        Undo(restorePointData);
    }

    #endregion

    #endregion
}
}
