/*
 * Applies fixture-editor menu actions to the programmer: switching wheel attributes and their fade
 * or delay times on or off, flagging, freezing or effect-blocking selected controls, resetting or
 * negating physical properties, setting levels, previewing wheel values, and clearing the
 * programmer. Many actions follow the same path: they create a history restore point, read the
 * fixture ids from Selection, and pass them with Programmers.CurrentProgrammerIds and the session
 * client id to TitanFixtures, CueLibrary or TitanProgrammers. They then record the last edited
 * control on each handle and set Selection.StartNewSelection so the next fixture pick starts a
 * fresh selection. The wheel page-stride and allocation properties share one change handler that
 * rebuilds the attribute bank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.Controllers.Handles.Custom;


namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        #region Actions

        #region Attribute Wheel Actions

        /// <summary>
        /// Sets the wheel function on or off
        /// </summary>
        /// <param name="wheelIndex">The index of the attribute wheel (0-2)</param>
        /// <param name="on">Switch the function on or off</param>
        [MenuAction("SetWheelControlOnOff", "Switch {0} {1}", Operations = MenuAPIVisibility.None)]
        public void SetWheelControlOnOff(int wheelIndex, bool on)
        {
            // The wheel index picks one of the wheel slots. A non-fixture attribute fails the
            // cast, and an attribute with no selected function is skipped, so either case only
            // reaches the StartNewSelection line.
            var wheelAttribute = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;
            if (wheelAttribute != null && wheelAttribute.SelectedFunction != null)
            {
                // Fills the menu action's "Switch {0} {1}" description with the attribute name and
                // "On" or "Off".
                ActionScript.AnnotateContextDescription(wheelAttribute.Name, on ? "On" : "Off");

                // Create history restore point
                history.CreateRestorePoint(on ? AcwRestoreType.WheelValueOn : AcwRestoreType.WheelValueOff);
                // Only the Fade and Delay branches fill this list. Each entry carries one
                // fixture's timing for this control in the current programmers.
                var changedCues = new List<AttributeTimes>();

                // WheelsControlAttribute chooses what "on" means. Level flags the control itself,
                // while Fade and Delay switch the control's cue timing. Any other value leaves
                // only the restore point behind.
                switch (WheelsControlAttribute)
                {
                    case AttributeElement.Level:
                        // Both calls get the same programmer ids, fixture ids and control id. Only
                        // the method chosen differs between on and off.
                        if (on)
                            TitanFixtures.SetFixtureControlOn(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), wheelAttribute.ControlId, true);
                        else
                            TitanFixtures.SetFixtureControlOff(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), wheelAttribute.ControlId, true);
                        break;
                    case AttributeElement.Fade:
                        foreach (var fixtureId in Selection.GetSelectedFixtureIds())
                        {
                            // A fresh AttributeTimes object is built for each fixture, so only the
                            // Fade member set below is given a value here.
                            var times = new AttributeTimes(Programmers.CurrentProgrammerIds, fixtureId, wheelAttribute.ControlId);
                            // If the attribute has no fade, it gets AcwTimeSpan.On or Off.
                            // Otherwise its stored duration is kept, and only the usage changes:
                            // Time when on, FollowMaster when off. A fade with no time value falls
                            // back to TimeSpan.Zero. For example, an existing 3-second fade
                            // switched off becomes FollowMaster with 3 seconds.
                            times.Fade = new AttributeTime(wheelAttribute.Fade == null
                                ? (on ? AcwTimeSpan.On : AcwTimeSpan.Off)
                                : new AcwTimeSpan(on ? AcwTimeUsage.Time : AcwTimeUsage.FollowMaster, wheelAttribute.Fade.Time.HasValue ? wheelAttribute.Fade.Time.TimeValue : TimeSpan.Zero));
                            changedCues.Add(times);
                        }

                        // All fixtures' times go out in one call, using a new session token and
                        // the AB output stream.
                        CueLibrary.SetCueAttributeTimes(this.Session.CreateToken(), changedCues, Programmers.ABOutputStream, this.Session.ClientId);

                        break;
                    case AttributeElement.Delay:
                        foreach (var fixtureId in Selection.GetSelectedFixtureIds())
                        {
                            var times = new AttributeTimes(Programmers.CurrentProgrammerIds, fixtureId, wheelAttribute.ControlId);
                            // This mirrors the Fade branch, but reads and writes the Delay member.
                            times.Delay = new AttributeTime(wheelAttribute.Delay == null
                                ? (on ? AcwTimeSpan.On : AcwTimeSpan.Off)
                                : new AcwTimeSpan(on ? AcwTimeUsage.Time : AcwTimeUsage.FollowMaster, wheelAttribute.Delay.Time.HasValue ? wheelAttribute.Delay.Time.TimeValue : TimeSpan.Zero));
                            changedCues.Add(times);
                        }

                        CueLibrary.SetCueAttributeTimes(this.Session.CreateToken(), changedCues, Programmers.ABOutputStream, this.Session.ClientId);
                        break;
                }
                
            }
            
            // Set even when the wheel had no usable attribute.
            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsOn", "On Attribute", Operations = MenuAPIVisibility.None)]
        public void SetSelectedControlsOn(bool onFlag)
        {
            // Create history restore point
            history.CreateRestorePoint(AcwRestoreType.WheelValueOn);

            // GetSelectedControlsGroupedByControlId maps each control id to the fixture ids that
            // have it selected. This allows one call per control instead of one per fixture.
            foreach (KeyValuePair<int, ICollection<int>> attributeById in GetSelectedControlsGroupedByControlId())
            {
                // Passing onFlag sets or clears the flag, even though the restore point type is
                // always WheelValueOn.
                TitanFixtures.SetFixtureControlOn(Programmers.CurrentProgrammerIds, attributeById.Value.ToList(),  attributeById.Key, onFlag);
            }

            Selection.StartNewSelection = true; // start a new selection as the fixtures are now on output and can't be changed
        }

        [MenuAction("SetSelectedControlsFrozen", "Freeze Attributes", Operations = MenuAPIVisibility.None)]
        public void SetSelectedControlsFrozen(bool frozen)
        {
            // FreezeFixtureControl gets a list copy of each control's fixture ids, along with the
            // requested frozen state.
            foreach (KeyValuePair<int, ICollection<int>> attributeById in GetSelectedControlsGroupedByControlId())
            {
                FreezeFixtureControl(attributeById.Value.ToList(), attributeById.Key, frozen);
            }

            Selection.StartNewSelection = true; // start a new selection as the fixtures are now on output and can't be changed
        }

        [MenuAction("SetSelectedControlsBlockEffect", "Block or unblock attribute shapes", Operations = MenuAPIVisibility.None)]
        public void SetSelectedControlsBlockEffect(bool block)
        {
            // One script token is created up front and shared by every per-control call in the
            // loop.
            var token = Session.CreateScriptToken();

            foreach (KeyValuePair<int, ICollection<int>> attributeById in GetSelectedControlsGroupedByControlId())
            {
                // The block flag is applied per control id to that control's fixtures in the
                // current programmers.
                TitanFixtures.SetFixtureControlEffectBlocked(token, Programmers.CurrentProgrammerIds, attributeById.Value.ToList(), attributeById.Key, block);
            }

            Selection.StartNewSelection = true; // start a new selection as the fixtures are now on output and can't be changed
        }

        #region Attribute Reset Actions

        /// <summary>
        /// Sets the level of the selected attribute to its default value at the generator level (e.g. center position or white)
        /// This is generally used by the attribute reset buttons on the programmer
        /// </summary>
        /// <param name="attributeId">The attribute id</param>
        [MenuAction("SetAttributeToDefault", "Set Attribute to Default Value", Operations = MenuAPIVisibility.None)]
        public void SetAttributeToDefault(string attributeId)
        {
            // Taken before any property is changed, so the reset can be undone as one LiveValue
            // step.
            history.CreateRestorePoint(AcwRestoreType.LiveValue);

            // Collects one entry per changed physical property. The list is then sent in a single
            // UpdatePhysicalProperties event after the switch.
            var changingProperties = new List<UpdateStoreInfoProperty>();

            // The three Rotate ids reset an editor-level rotation property. Any other id is
            // treated as a physical property id and reset on each fixture in fan order.
            switch (attributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    // Written with User credentials, like the other property writes in this
                    // method.
                    rotateXProperty.SetValue(rotateXProperty.DefaultValue, Menus.Property.MenuPropertyAuthorCredentials.User);
                    // Passes the rotation's default value and two position property ids to
                    // SetRelatedVisualiserProperties, which adds its changes to
                    // changingProperties.
                    SetRelatedVisualiserProperties(rotateXProperty.DefaultValue, "PositionZ", "PositionY", changingProperties);
                    break;

                case "Programmer.Editor.Fixtures.RotateY":
                    rotateYProperty.SetValue(rotateYProperty.DefaultValue, Menus.Property.MenuPropertyAuthorCredentials.User);
                    SetRelatedVisualiserProperties(rotateYProperty.DefaultValue, "PositionX", "PositionZ", changingProperties);
                    break;

                case "Programmer.Editor.Fixtures.RotateZ":
                    rotateZProperty.SetValue(rotateZProperty.DefaultValue, Menus.Property.MenuPropertyAuthorCredentials.User);
                    SetRelatedVisualiserProperties(rotateZProperty.DefaultValue, "PositionX", "PositionY", changingProperties);
                    break;

                default:

                    // Fixtures are visited in the order produced by the current fan grouping,
                    // segment count and fan mode over the pattern-filtered selection.
                    foreach (var location in this.GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled).Fixtures)
                    {
                        // Fixtures with no info or no physical info are skipped.
                        var fixtureInfo = Fixtures.GetFixtureInfo(location.Id);

                        if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                        {
                            ActionParameter property;

                            // The return value is ignored. If the property is missing, property
                            // stays null, both casts below fail, and the fixture is left
                            // untouched.
                            fixtureInfo.PhysicalInfo.TryGetProperty(attributeId, out property);

                            var doubleProperty = property as MenuProperty<double>;
                            if (doubleProperty != null)
                            {
                                var handle = Fixtures.GetHandleFromId(fixtureInfo.FixtureId);
                                // Combines page and index into one number, with 100 slots per
                                // page. For example, page 1, index 23 gives 123.
                                var index = (handle.Index + (handle.Page * 100));

                                // Most double properties take their declared default. The three
                                // Position ids are replaced below by a computed layout.
                                double value = doubleProperty.DefaultValue;

                                if (attributeId == "PositionX" || attributeId == "PositionZ")
                                {
                                    double xPosition = -12;
                                    double zPosition = 0;

                                        // Indexes outside 1 to 899 keep the starting point x =
                                        // -12, z = 0. Inside that range the index is split into
                                        // rows of 50 at 0.5 spacing. For example, index 123 gives
                                        // z = 2 * 0.5 = 1.0 and x = -12 + 23 * 0.5 = -0.5.
                                        if (index > 0 && index < 900) //Fixtures are laid out in a grid 18x50 (900 total fixtures)
                                        {
                                            zPosition += (int)(index / 50.0) * 0.5;
                                            xPosition += (index % 50.0) * 0.5;
                                        }


                                    // X and Z are both computed every time, and the one matching
                                    // attributeId is used.
                                    value = attributeId == "PositionX" ? xPosition : zPosition;
                                }
                                else if (attributeId == "PositionY")
                                {
                                    // PositionY resets to a fixed value of 8, not to its property
                                    // default.
                                    value = 8;
                                }

                                doubleProperty.SetValue(value, Menus.Property.MenuPropertyAuthorCredentials.User);
                                // Records the value actually stored, which is read back from the
                                // property, for the batch event.
                                changingProperties.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                            }

                            // A property that is neither double nor bool matches neither cast and
                            // is not reset.
                            var boolProperty = property as MenuProperty<bool>;
                            if (boolProperty != null)
                            {
                                // Bool properties always return to their declared default, and
                                // nothing is computed for them.
                                boolProperty.SetValue(boolProperty.DefaultValue, Menus.Property.MenuPropertyAuthorCredentials.User);
                                changingProperties.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, boolProperty.Id, boolProperty.Value));
                            }
                        }
                    }

                    break;
            }

            // Fired as an event as updating a lot of fixtures directly can freeze the UI
            this.Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties", new ActionParameter("physicalProperties", changingProperties), new ActionParameter("newTransaction", true));

            // The event is started before this line, so the next selection starts fresh even while
            // the update event is still running.
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Negates the specified attribute
        /// </summary>
        /// <param name="attributeId">The physical property id</param>
        [MenuAction("NegateAttribute", null, Operations = MenuAPIVisibility.None)]
        public void NegateAttribute(string attributeId)
        {
            // One restore point covers the whole negation, so it can be undone as a single step.
            history.CreateRestorePoint(AcwRestoreType.LiveValue);
           
            var changingProperties = new List<UpdateStoreInfoProperty>();
            
            // Fired before any property changes. It is paired with EndChangeAttributes below,
            // which carries the collected changes.
            this.Provider.FireEvent("Programmer.Editor.Fixtures.BeginChangeAttributes");

            // Uses the same fan-ordered fixture walk as SetAttributeToDefault.
            foreach (var location in this.GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled).Fixtures)
            {
                var fixtureInfo = Fixtures.GetFixtureInfo(location.Id);

                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                {
                    ActionParameter property;

                    // A missing property leaves property null. A non-double property fails the
                    // cast. Either way the fixture is unchanged.
                    fixtureInfo.PhysicalInfo.TryGetProperty(attributeId, out property);

                    var doubleProperty = property as MenuProperty<double>;
                    if (doubleProperty != null)
                    {
                        // Multiplies the current value by -1. For example, 2.5 becomes -2.5, and 0
                        // stays 0. Calling it twice restores the original value.
                        doubleProperty.SetValue((double)doubleProperty.Value * -1, Menus.Property.MenuPropertyAuthorCredentials.User);
                        changingProperties.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                    }
                }
            }

            // The collected changes and the new-transaction flag are passed with the closing
            // event, not with BeginChangeAttributes.
            this.Provider.FireEvent("Programmer.Editor.Fixtures.EndChangeAttributes", new ActionParameter("physicalProperties", changingProperties), new ActionParameter("newTransaction", true));

            Selection.StartNewSelection = true;
        }

        #endregion Attribute Reset Actions
        #endregion Attribute Wheel Actions

        /// <summary>
        /// Overloads chain from fixture ids to handles and end in the FixtureHandle version, where
        /// the id is actually stored.
        /// </summary>
        void SetLastEditedAttribute(List<int> fixtureIds, int controlId)
        {
            foreach (var fixtureId in fixtureIds)
            {
                SetLastEditedAttribute(fixtureId, controlId);
            }
        }
        
        /// <summary>
        /// Fixture ids with no handle are skipped silently.
        /// </summary>
        void SetLastEditedAttribute(int fixtureId, int controlId)
        {
            var handle = Fixtures.GetFixtureHandle(fixtureId);
            if (handle != null)
            {
                SetLastEditedAttribute(handle, controlId);
            }
        }

        void SetLastEditedAttribute(List<FixtureHandle> fixtureHandles, int controlId)
        {
            foreach (var handle in fixtureHandles)
            {
                SetLastEditedAttribute(handle, controlId);
            }
        }

        /// <summary>
        /// A control id of 0 is ignored, so it never overwrites the last edited control. Handles
        /// with no Info are skipped as well.
        /// </summary>
        void SetLastEditedAttribute(FixtureHandle fixtureHandle, int controlId)
        {
            if (controlId != 0 && fixtureHandle.Info != null)
            {
                fixtureHandle.Info.LastEditedFixtureControlId = controlId;
            }
        }

        #region Wheel Page and Alloc
        /// <summary>
        /// Write-only setter that binds the backing property. It unhooks the old property's
        /// ValueChanged before hooking the new one, so only the current property triggers an
        /// attribute-bank update. Assigning the same instance again does nothing, which avoids a
        /// second subscription.
        /// </summary>
        ActionParameter WheelPageStrideProperty
        {
            set
            {
                if (wheelPageStrideProperty != value)
                {
                    if (wheelPageStrideProperty != null)
                    {
                        wheelPageStrideProperty.ValueChanged -= wheelProperty_ValueChanged;
                    }

                    wheelPageStrideProperty = value;

                    if (wheelPageStrideProperty != null)
                    {
                        wheelPageStrideProperty.ValueChanged += wheelProperty_ValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reads 2 when no property is bound. Writes are dropped in that case.
        /// </summary>
        public int WheelPageStride
        {
            get
            {
                if (wheelPageStrideProperty != null)
                {
                    return (int)wheelPageStrideProperty.Value;
                }

                return 2;
            }

            set
            {
                if (wheelPageStrideProperty != null)
                {
                    wheelPageStrideProperty.Value = value;
                }
            }
        }

        /// <summary>
        /// Binds the allocation property with the same unhook-then-hook pattern as
        /// WheelPageStrideProperty, and uses the same shared handler.
        /// </summary>
        ActionParameter WheelAllocationProperty
        {
            set
            {
                if (wheelAllocationProperty != value)
                {
                    if (wheelAllocationProperty != null)
                    {
                        wheelAllocationProperty.ValueChanged -= wheelProperty_ValueChanged;
                    }

                    wheelAllocationProperty = value;

                    if (wheelAllocationProperty != null)
                    {
                        wheelAllocationProperty.ValueChanged += wheelProperty_ValueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Converts between the 1-based stored value and a 0-based allocation. A stored 1 reads as
        /// 0, and writing 0 stores 1. With no property bound it reads -1, and writes are dropped.
        /// </summary>
        public int WheelAllocation
        {
            get
            {
                if (wheelAllocationProperty != null)
                {
                    //This is 1 indexed in skins
                    return (int)wheelAllocationProperty.Value - 1;
                }

                return -1;
            }

            set
            {
                if (wheelAllocationProperty != null)
                {
                    //This is a 1 indexed property so add 1
                    wheelAllocationProperty.Value = value + 1;
                }
            }
        }

        /// <summary>
        /// Shared by both wheel properties, so a change to either one rebuilds the attribute bank.
        /// </summary>
        void wheelProperty_ValueChanged(object sender, EventArgs e)
        {
            UpdateAttributeBank();
        }
        #endregion Wheel Page 

        #region Level Actions

        #region PresetLevel
        /// <summary>
        /// Looks up the handle by group and index, then builds a LevelAdjust from the old and new
        /// fader values. It returns early when TitanProgrammers is null or the lookup finds
        /// nothing.
        /// </summary>
        [MenuAction("PresetLevel", typeof(GroupItemNewOldLevelHandler), Operations = MenuAPIVisibility.None), Obsolete("Use PresetHandleFaderLevel instead")]
        public void PresetLevel(string group, int index, float value, float oldValue)
        {
            if (TitanProgrammers == null)
            {
                return;
            }

            var handle = Fixtures.LookupFixtureHandle(group, index);

            if (handle != null)
            {
                PresetLevel(handle, LevelAdjust.LevelMatch(oldValue, value));
            }
        }
        [MenuAction("PresetHandleFaderLevel", Operations = MenuAPIVisibility.None)]
        public void PresetLevel(Handle handle, Weltezo.Menus.Maths.LevelAdjust levelAdjust)
        {
            // Handles that are not FixtureHandles are ignored.
            var staticHandle = handle as FixtureHandle;

            if (staticHandle == null)
            {
                return;
            }

            // The handle's ZeroedSinceClear flag goes into the call, and the returned
            // HasBeenZeroed replaces it whether or not the call succeeds. This carries zeroed
            // state from one fader move to the next.
            var setLevelResult = TitanFixtures.SetLevelIfMatched(Programmers.CurrentProgrammerIds, staticHandle.FixtureId, levelAdjust, false, staticHandle.ZeroedSinceClear, Programmers.BlindActive, this.Session.ClientId);
            staticHandle.ZeroedSinceClear = setLevelResult.HasBeenZeroed;

            // Only a successful set stores the level in the fixture info and raises
            // Info.OnUpdated.
            if (setLevelResult.Success)
            {
                staticHandle.Info.FixtureInfo.PresetLevel = levelAdjust.Level;
                handle.Info.OnUpdated();
            }
        }
        #endregion PresetLevel
        [MenuAction("SetProgrammerLevel", typeof(ItemHandleFloatHandler), Operations = MenuAPIVisibility.None)]
        public void SetProgrammerLevel(Handle handle, float value)
        {
            FixtureHandle staticHandle = handle as FixtureHandle;
            if (staticHandle != null)
            {
                // Sets control 16 on this one fixture. The float is turned into a range value with
                // FromScaledValue. No restore point is created here.
                TitanFixtures.SetFixtureControlFunctionValue(Programmers.CurrentProgrammerIds, Enumerable.Repeat(staticHandle.FixtureId, 1).ToList(), 16, AcwRangeValue.FromScaledValue(value), true, this.Session.ClientId);
                this.SetLastEditedAttribute(staticHandle, 16);
            }
        }

        [MenuAction("SetDimmerLevel", "Set Dimmer Level", true, MenuAPIVisibility.None)]
        public void SetDimmerLevel(float level)
        {
            this.history.CreateRestorePoint(AcwRestoreType.LiveValue);
            this.Fixtures.CompleteSubscription();
            // Divides the level by 100 before scaling, so an input of 50 is sent as 0.5.
            // CompleteSubscription is called first, before the value is written to the selected
            // fixtures.
            this.TitanFixtures.SetFixtureControlCurrentValue(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), 16, new ControlValue(1, AcwRangeValue.FromScaledValue(level / 100.0f)), true, this.Session.ClientId);
            this.SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), 16);
            this.Selection.StartNewSelection = true;
        }

        public void ChangeDimmerLevel(float level)
        {
            history.CreateRestorePoint(AcwRestoreType.LiveValue);
            // Passes the level as a delta to SetFixtureControlValueDelta instead of setting an
            // absolute value as SetDimmerLevel does.
            TitanFixtures.SetFixtureControlValueDelta(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), 16, level, true, this.Session.ClientId);
            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), 16);
            Selection.StartNewSelection = true;
        }

        [MenuAction("LatchLevel", typeof(ItemHandleHandler), Operations = MenuAPIVisibility.None)]
        public void LatchLevel(Handle handle)
        {
            FixtureHandle staticHandle = handle as FixtureHandle;
            if (staticHandle != null)
            {
                // We toggle on and off the fixture level (i.e. it is like a button), although a button with memory
                var fixtureLevel = new FixtureLevel(staticHandle.FixtureId, LevelAdjust.Absolute(1.0f));

                // Acts as a toggle. Any intensity above zero latches to 0. Zero intensity latches
                // to full, 1.0.
                if (staticHandle.Info.FixtureInfo.Intensity > 0.0f)
                {
                    fixtureLevel.Level = LevelAdjust.Absolute(0.0f);
                }

                // Marked as a programmer level before it is sent as a one-item preset-level list.
                fixtureLevel.Programmer = true;

                TitanFixtures.SetPresetLevel(Programmers.CurrentProgrammerIds, new List<FixtureLevel> { fixtureLevel }, Session.ClientId);
                SetLastEditedAttribute(staticHandle, 16);
                Selection.StartNewSelection = true;
            }
        }
        #endregion Level Actions

        #region WheelLevel
        [MenuAction("SetAttributeLevel", "Set Attribute Value {0}", Operations = MenuAPIVisibility.None)]
        public void SetAttributeLevel(int index, float displayValue)
        {
            // Fills the "Set Attribute Value {0}" description with the value as the user entered
            // it.
            ActionScript.AnnotateContextDescription(displayValue);

            // Non-fixture attributes on the wheel fail the cast and are ignored.
            IFixtureAttribute wheelAttribute = WheelAttributes.SelectedWheelAttribute(index) as IFixtureAttribute;
            if (wheelAttribute != null)
            {
                SetAttributeLevel(wheelAttribute, displayValue);
            }
        }

        public void SetAttributeLevel(IFixtureAttribute fixtureAttribute, float displayValue)
        {
            // Created before the branch, so a restore point is also taken when the value only
            // picks a function.
            history.CreateRestorePoint(AcwRestoreType.LiveValue);
           
            // Retrieve the attribute value range and determine the new value
            var attributeRange = fixtureAttribute.SelectedFunction;

            // Ranged functions turn the display value into a control value for all selected
            // fixtures. Without a range, the value is read as a function index.
            if (attributeRange != null && attributeRange.HasRange)
            {
                TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), fixtureAttribute.ControlId, attributeRange.GetControlValueFromDisplay(displayValue), true, this.Session.ClientId);
                this.SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), fixtureAttribute.ControlId);
            }
            else
            {
                // Truncates toward zero, so 2.7 selects function 2. An index outside 0 to
                // Functions.Count - 1 is ignored and nothing changes.
                var value = (int)displayValue;
                if (value >= 0 && value < fixtureAttribute.Functions.Count)
                {
                    fixtureAttribute.SelectedFunctionIndex = value;
                }
            }
           
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Refreshes the attribute values the three wheel attributes would show for the supplied level
        /// on the currently selected fixtures.
        /// </summary>
        [MenuAction("RefreshPotentialAttributeValues", typeof(FloatHandler), Operations = MenuAPIVisibility.None)]
        public void RefreshPotentialAttributeValues(float level)
        {
            // Reassigned for each wheel at the top of the loop.
            IAttribute selectedAttribute = null;

            for (int attributeIndex = 0; attributeIndex < 3; attributeIndex++)
            {
                // These defaults are reset for each wheel. A wheel with no attribute, or a level
                // out of range, publishes id 0, an empty name, invalid, and an empty value.
                int attributeId = 0;
                string attributeName = string.Empty;
                string attributeValue = string.Empty;
                bool attributeValid = false;

                selectedAttribute = WheelAttributes.SelectedWheelAttribute(attributeIndex);

                if (selectedAttribute != null)
                {
                    attributeName = selectedAttribute.Name;
                    var attribute = selectedAttribute as IFixtureAttribute;

                    if (attribute != null)
                    {
                        attributeId = attribute.ControlId;

                        // Ranged functions format the level only when it lies within MinValue and
                        // MaxValue, inclusive.
                        if (attribute.SelectedFunction != null && attribute.SelectedFunction.HasRange)
                        {
                            if (level >= attribute.SelectedFunction.MinValue && level <= attribute.SelectedFunction.MaxValue)
                            {
                                attributeValue = CFormatString.SPrintfUltraLight(attribute.SelectedFunction.DisplayFormat, level);
                                attributeValid = true;
                            }
                        }
                        else
                        {
                            // Unranged attributes treat the level as a function index, as
                            // SetAttributeLevel does, and format with that function's
                            // DisplayFormat.
                            int value = (int)level;
                            if (value >= 0 && value < attribute.Functions.Count)
                            {
                                attributeValue = CFormatString.SPrintfUltraLight(attribute.Functions[value].DisplayFormat, level);
                                attributeValid = true;
                            }
                        }
                    }
                    else
                    {
                        // Non-fixture attributes only produce a value when their selected function
                        // is a RangeAttributeFunction and the level is within its range. The shown
                        // text is its caption, not a formatted level.
                        var matrixAttribute = selectedAttribute.SelectedFunction as RangeAttributeFunction;

                        if (matrixAttribute != null && level >= matrixAttribute.MinValue && level <= matrixAttribute.MaxValue)
                        {
                            attributeValue = matrixAttribute.GetCaption(false);
                            attributeValid = true;
                        }
                    }
                }

                // Wheel 0, 1 and 2 map to the letters A, B and C, so each wheel writes its own
                // four properties.
                Provider.SetProperty($"Programmer.Editor.Fixtures.Attribute{(char)('A' + attributeIndex)}Id", attributeId);
                Provider.SetProperty($"Programmer.Editor.Fixtures.Attribute{(char)('A' + attributeIndex)}Name", attributeName);
                Provider.SetProperty($"Programmer.Editor.Fixtures.Attribute{(char)('A' + attributeIndex)}IsValid", attributeValid);
                Provider.SetProperty($"Programmer.Editor.Fixtures.Attribute{(char)('A' + attributeIndex)}Value", attributeValue);
            }
        }
        #endregion Wheel Level

        public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
            // Turns the playback controller's ReleaseToHome setting into the matching default
            // override: NoneWithHome or None.
            Clear(mask, presets, selected, playbackController.ReleaseToHome ? AcwReleaseOverride.NoneWithHome : AcwReleaseOverride.None, clearAllProgrammers, fadeTime);
        }

        public void Clear(AcwRecordMask mask, bool presets, bool selected, AcwReleaseOverride releaseOverride, bool clearAllProgrammers, float fadeTime)
        {
            // Cleared before the try block, so highlight is turned off even when there is no valid
            // current programmer or the clear fails.
            HighlightEnabled = false;

            try
            {
                if (TitanProgrammers != null && Programmers.IsCurrentProgrammerValid())
                {
                    var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();
                    clearOptions.Mask = mask;
                    clearOptions.ClearAllProgrammers = clearAllProgrammers;

                    // None and NoneWithHome both mean the user settings decide. The home variant
                    // is chosen again from playbackController.ReleaseToHome, not from the
                    // override.
                    if (releaseOverride == AcwReleaseOverride.None || releaseOverride == AcwReleaseOverride.NoneWithHome)
                    {
                        if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release")) // Fade down and clear programmer
                        {
                            clearOptions.Release = playbackController.ReleaseToHome ? AcwReleaseOverride.ReleaseToHomeFadeTime : AcwReleaseOverride.FadeTime;
                            // A fade time of zero or less falls back to the master release time in
                            // seconds. For example, 0 with a 2-second master release fades over 2
                            // seconds.
                            clearOptions.FadeTime = fadeTime > 0 ? fadeTime : Provider.GetPropertyValue<AcwTimeSpan>("Playbacks.MasterReleaseTime").TotalSeconds;
                        }
                        else // Fade out and clear sequence
                        {
                            // A positive fade time selects the timed sequence clear. Otherwise the
                            // clear is immediate, and the fade time is stored unchanged.
                            clearOptions.Release = fadeTime > 0 ? AcwReleaseOverride.ClearSequenceFadeTime : AcwReleaseOverride.ClearSequence;
                            clearOptions.FadeTime = fadeTime;
                        }

                        clearOptions.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                        clearOptions.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");
                    }
                    else // If override is a user setting use that otherwise use the one requested
                    {
                        // An explicit override is used as given. Fade time, cue-time and
                        // rate-setting options keep the values
                        // CreateClearOptionsForCurrentProgrammer gave them.
                        clearOptions.Release = releaseOverride;
                    }

                    if (selected)
                    {
                        // Only the selected fixture ids are added to the options.
                        clearOptions.FixtureIds.AddRange(Selection.GetSelectedFixtureIds());

                        this.TitanProgrammers.ClearProgrammer(clearOptions, this.Session.ClientId);

                        // After clearing, the zeroed flag is reset so the next PresetLevel call on
                        // these fixtures starts over.
                        foreach (var fixture in Selection.SelectedFixtures)
                        {
                            fixture.ZeroedSinceClear = false;
                        }

                        RefreshAttributeGroups();
                        UpdateAttributeBank();
                    }
                    else
                    {
                        // FixtureIds is left as the options were created. Afterwards the zeroed
                        // flag is reset on every handle returned by GetAllFixtureHandles(true).
                        this.TitanProgrammers.ClearProgrammer(clearOptions, this.Session.ClientId);

                        foreach (var fixtureHandle in Fixtures.GetAllFixtureHandles(true))
                        {
                            fixtureHandle.ZeroedSinceClear = false;
                        }
                    }
                }
            }
            catch (FaultException exception)
            {
                // A service fault is logged as a warning and absorbed, and the preset zeroing
                // below still runs.
                ExceptionManager.LogException(exception, TraceEventType.Warning);
            }

            // Runs outside the try block, whether the programmer clear ran, was skipped, or
            // faulted.
            if (presets)
            {
                //Note this only needs to zero the first level by fixture id
                this.TitanFixtures.ZeroPresetLevels(new List<int>(), Session.ClientId);
            }
        }

        /// <summary>
        /// Collects the handles' fixture ids, then clears them with the same user-setting release
        /// rules as Clear, with no caller override.
        /// </summary>
        public override void ClearFixtures(List<FixtureHandle> fixtures, float fadeTime)
        {
            if (TitanProgrammers != null)
            {
                var fixtureIds = new List<int>();

                foreach (var handle in fixtures)
                {
                    fixtureIds.Add(handle.FixtureId);
                }

                var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();

                // Will always clear the programmer by default but will either fade down or clear of the fade time is up to the user
                if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release")) // Fade down and clear programmer
                {
                    clearOptions.Release = playbackController.ReleaseToHome ? AcwReleaseOverride.ReleaseToHomeFadeTime : AcwReleaseOverride.FadeTime;
                    // Uses the same fallback as Clear: a fade time of zero or less uses the master
                    // release time.
                    clearOptions.FadeTime = fadeTime > 0 ? fadeTime : Provider.GetPropertyValue<AcwTimeSpan>("Playbacks.MasterReleaseTime").TotalSeconds;
                }
                else // Fade out and clear sequence
                {
                    clearOptions.Release = fadeTime > 0 ? AcwReleaseOverride.ClearSequenceFadeTime : AcwReleaseOverride.ClearSequence;
                    clearOptions.FadeTime = fadeTime;
                }

                clearOptions.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                clearOptions.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");
                clearOptions.FixtureIds.AddRange(fixtureIds);

                this.TitanProgrammers.ClearProgrammer(clearOptions, this.Session.ClientId);

                // Resets the zeroed flag only on the handles passed in, then refreshes attribute
                // groups and the bank.
                foreach (var handle in fixtures)
                {
                    handle.ZeroedSinceClear = false;
                }

                RefreshAttributeGroups();
                UpdateAttributeBank();
            }
        }

        /// <summary>
        /// Delegates with AcwReleaseOverride.None, so the other overload decides the release.
        /// </summary>
        public override void Clear(int controlId, bool selected)
        {
            Clear(controlId, selected, AcwReleaseOverride.None);
        }
        #endregion Actions
    }
}
