using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using Weltezo.Acw.Songs;
using LinqHandlerType = Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle;

using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Providers;
using Acw = Weltezo.Acw.Titan;
using AcwSetLevelFixture = Weltezo.Acw.Titan.SetLevelFixture;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Currents;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Groups;
using Weltezo.Acw.Titan.Programmers;
using Weltezo.Acw.Titan.Restore;
using Weltezo.Acw.Titan.Subscriptions;
using Weltezo.Acw.Titan.Titan2;

using Weltezo.Titan.Controllers.Keys;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.Physical;
using Weltezo.Titan.Controllers.Handles.Functional;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.Controllers.DistributedValues;

using Weltezo.Lanmark.Utilities;

#if !MONOANDROID
using Weltezo.Titan.Controllers.RemoteClient;
#endif


namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {

#region FixtureEditorControllerMenu

#region Plot Menu

        [MenuAction("SetSelectedControlsOn", "On Attribute", false)]
        public void SetSelectedControlsOn(bool onFlag)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.ProgrammerChange);

            foreach (KeyValuePair<int, ICollection<int>> selectedControls in GetSelectedControlsGroupedByControlId())
            {
                TitanFixtures.SetFixtureControlOn(Programmers.CurrentProgrammerIds,
                    selectedControls.Value.ToList(),
                    selectedControls.Key,
                    onFlag);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsFrozen", "Freeze Attributes", false)]
        public void SetSelectedControlsFrozen(bool frozen)
        {
            foreach (KeyValuePair<int, ICollection<int>> selectedControls in GetSelectedControlsGroupedByControlId())
            {
                FreezeFixtureControl(selectedControls.Value.ToList(), selectedControls.Key, frozen);
            }
            
            Selection.StartNewSelection = true;
        }

        [MenuAction("SetSelectedControlsBlockEffect", "Block or unblock attribute shapes", false)]
        public void SetSelectedControlsBlockEffect(bool block)
        {
            AcwTransactionToken transaction = Session.CreateScriptToken();
            foreach (KeyValuePair<int, ICollection<int>> selectedControls in GetSelectedControlsGroupedByControlId())
            {
                TitanFixtures.SetFixtureControlEffectBlocked(transaction,
                    Programmers.CurrentProgrammerIds,
                    selectedControls.Value.ToList(),
                    selectedControls.Key,
                    block);
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("SetAttributeToDefault", "Set Attribute to Default Value", false)]
        public void SetAttributeToDefault(string attributeId)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.SetPersonalityValues);

            var props = new List<Acw.UpdateStoreInfoProperty>();
            bool rotationReset = true;
            
            switch (attributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    this.rotateXProperty.SetValue(this.rotateXProperty.DefaultValue, MenuPropertyAuthorCredentials.User);
                    this.SetRelatedVisualiserProperties(this.rotateXProperty.DefaultValue, "PositionZ", "PositionY", props);
                    break;

                case "Programmer.Editor.Fixtures.RotateY":
                    this.rotateYProperty.SetValue(this.rotateYProperty.DefaultValue, MenuPropertyAuthorCredentials.User);
                    this.SetRelatedVisualiserProperties(this.rotateYProperty.DefaultValue, "PositionX", "PositionZ", props);
                    break;

                case "Programmer.Editor.Fixtures.RotateZ":
                    this.rotateZProperty.SetValue(this.rotateZProperty.DefaultValue, MenuPropertyAuthorCredentials.User);
                    this.SetRelatedVisualiserProperties(this.rotateZProperty.DefaultValue, "PositionX", "PositionY", props);
                    break;

                default:
                    rotationReset = false;
                    break;
            }

            if (!rotationReset)
            {
                Acw.Fixtures.FixtureSelection fixtureSelection = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(),
                    GroupOptions, SegmentCount, FanModeEnabled);

                foreach (Acw.FixtureLocation fixtureLocation in fixtureSelection.Fixtures)
                {
                    FixtureStateInfo info = Fixtures.GetFixtureInfo(fixtureLocation.Id);
                    if(info==null || info.PhysicalInfo==null)
                    {
                        continue;
                    }

                    ActionParameter v;
                    info.PhysicalInfo.TryGetProperty(attributeId, out v);
                    MenuProperty<double> pd = v as MenuProperty<double>;
                    if (pd != null)
                    {
                        double defaultValue = pd.DefaultValue;
                        Handle fixH = Fixtures.GetHandleFromId(info.FixtureId);
                        int index = fixH.Index + (fixH.Page * 100);
                        switch (attributeId)
                        {
                            case "PositionX":
                            case "PositionZ":
                                double h = -12.0;
                                double w = 0.0;
                                if (index > 0 && index < 900)
                                {
                                    w += (int)(index / 50) * 0.5;
                                    h += (index % 50) * 0.5;
                                }
                                defaultValue = attributeId == "PositionX" ? h : w;
                                break;

                            case "PositionY":
                                defaultValue = 8.0;
                                break;
                        }

                        pd.SetValue(defaultValue, MenuPropertyAuthorCredentials.User);
                        props.Add(new Acw.UpdateStoreInfoProperty(info.PhysicalInfo.PhysicalId, pd.Id, pd.Value));
                    }

                    MenuProperty<bool> pb = v as MenuProperty<bool>;
                    if (pb != null)
                    {
                        pb.SetValue(pb.DefaultValue, MenuPropertyAuthorCredentials.User);
                        props.Add(new Acw.UpdateStoreInfoProperty(info.PhysicalInfo.PhysicalId, pb.Id, pb.Value));
                    }
                }
            }

            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties"
                , new ActionParameter("physicalProperties", props)
                , new ActionParameter("newTransaction", true));

            Selection.StartNewSelection = true;
        }

        [MenuAction("NegateAttribute", null, false)]
        public void NegateAttribute(string attributeId)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.SetPersonalityValues);

            var props = new List<Acw.UpdateStoreInfoProperty>();
            Provider.FireEvent("Programmer.Editor.Fixtures.BeginChangeAttributes");
            Acw.Fixtures.FixtureSelection fixtureSelection = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(),
                GroupOptions, SegmentCount, FanModeEnabled);

            foreach (Acw.FixtureLocation fixtureLocation in fixtureSelection.Fixtures)
            {
                FixtureStateInfo info = Fixtures.GetFixtureInfo(fixtureLocation.Id);
                if(info==null || info.PhysicalInfo==null)
                {
                    continue;
                }

                ActionParameter v;
                info.PhysicalInfo.TryGetProperty(attributeId, out v);
                MenuProperty<double> pd = v as MenuProperty<double>;
                if (pd != null)
                {
                    pd.SetValue(pd.Value * -1, MenuPropertyAuthorCredentials.User);
                    props.Add(new Acw.UpdateStoreInfoProperty(info.PhysicalInfo.PhysicalId, pd.Id, pd.Value));
                }
            }

            Provider.FireEvent("Programmer.Editor.Fixtures.EndChangeAttributes"
                , new ActionParameter("physicalProperties", props)
                , new ActionParameter("newTransaction", true));

            Selection.StartNewSelection = true;
        }
#endregion
#region Level
        private void SetLastEditedAttribute(List<int> fixtureIds, int controlId)
        {
            foreach (int id in fixtureIds)
                SetLastEditedAttribute(id, controlId);
        }

        private void SetLastEditedAttribute(int fixtureId, int controlId)
        {
            var fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);
            if (fixtureHandle != null)
                SetLastEditedAttribute(fixtureHandle, controlId);
        }

        private void SetLastEditedAttribute(List<LinqHandlerType> fixtureHandles, int controlId)
        {
            foreach (LinqHandlerType handle in fixtureHandles)
            {
                SetLastEditedAttribute(handle, controlId);
            }
        }

        private void SetLastEditedAttribute(LinqHandlerType fixtureHandle, int controlId)
        {
            if (controlId != 0 && fixtureHandle.Info is var fixtureInfo && fixtureInfo != null)
            {
                fixtureHandle.Info.LastEditedFixtureControlId = controlId;
            }
        }

#region Wheel Attributes

        private Weltezo.Menus.ActionParameter WheelPageStrideProperty
        {
            set
            {
                if (wheelPageStrideProperty != value)
                {
                    if (wheelPageStrideProperty != null)
                        wheelPageStrideProperty.ValueChanged -= wheelProperty_ValueChanged;

                    wheelPageStrideProperty = value;

                    if (wheelPageStrideProperty != null)
                        wheelPageStrideProperty.ValueChanged += wheelProperty_ValueChanged;
                }
            }
        }

        public int WheelPageStride
        {
            get
            {
                if (wheelPageStrideProperty != null)
                    return (int)wheelPageStrideProperty.Value;

                return 2;
            }

            set
            {
                if (wheelPageStrideProperty != null)
                    wheelPageStrideProperty.Value = value;
            }
        }

        private Weltezo.Menus.ActionParameter WheelAllocationProperty
        {
            set
            {
                if (wheelAllocationProperty != value)
                {
                    if (wheelAllocationProperty != null)
                        wheelAllocationProperty.ValueChanged -= wheelProperty_ValueChanged;
                    wheelAllocationProperty = value;
                    if (wheelAllocationProperty != null)
                        wheelAllocationProperty.ValueChanged += wheelProperty_ValueChanged;
                }
            }
        }


        public int WheelAllocation
        {
            get
            {
                if (wheelAllocationProperty != null)
                    return (int)wheelAllocationProperty.Value - 1;

                return -1;
            }

            set
            {
                if (wheelAllocationProperty != null)
                    wheelAllocationProperty.Value = value + 1;
            }
        }

        void wheelProperty_ValueChanged(object sender, EventArgs e)
        {
            UpdateAttributeBank();
        }
#endregion Wheel Attributes

        [MenuAction("PresetLevel", typeof(GroupItemNewOldLevelHandler), null, false)]
        public void PresetLevel(string group, int index, float value, float oldValue)
        {
            if (TitanProgrammers == null)
                return;

            var fixtureHandle = Fixtures.LookupFixtureHandle(group, index);

            if (fixtureHandle != null)
            {
                var setLevelReturn = TitanFixtures.SetLevelIfMatched(Programmers.CurrentProgrammerIds, fixtureHandle.FixtureId,
                    oldValue, value, false, fixtureHandle.ZeroedSinceClear,
                    Programmers.BlindActive, Session.ClientId);
                fixtureHandle.ZeroedSinceClear = setLevelReturn.HasBeenZeroed;

                if (setLevelReturn.Success)
                {
                    fixtureHandle.Info.FixtureInfo.PresetLevel = value;
                    fixtureHandle.Info.OnUpdated();
                }
            }
        }

        [MenuAction("SetProgrammerLevel", typeof(ItemHandleFloatHandler), null, false)]
        public void SetProgrammerLevel(Handle handle, float value)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                TitanFixtures.SetFixtureControlFunctionValue(Programmers.CurrentProgrammerIds,
                    Enumerable.Repeat(fixtureHandle.FixtureId, 1).ToList(),
                    16,
                    AcwRangeValue.FromScaledValue(value),
                    true, Session.ClientId);
                SetLastEditedAttribute(fixtureHandle, 16);
            }
        }

        [MenuAction("SetDimmerLevel", "Set Dimmer Level", true)]
        public void SetDimmerLevel(float level)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.SetPersonalityValues);

            Fixtures.CompleteSubscription();

            TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds,
                Selection.GetSelectedFixtureIds(),
                16,
                new ControlValue(1, AcwRangeValue.FromScaledValue(level / 100.0f)),
                true,
                Session.ClientId);

            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), 16);

            Selection.StartNewSelection = true;
        }

        public void ChangeDimmerLevel(float level)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.SetPersonalityValues);

            TitanFixtures.SetFixtureControlValueDelta(Programmers.CurrentProgrammerIds,
                Selection.GetSelectedFixtureIds(),
                16,
                level,
                true,
                Session.ClientId);

            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), 16);

            Selection.StartNewSelection = true;
        }

        [MenuAction("LatchLevel", typeof(ItemHandleHandler), null, false)]
        public void LatchLevel(Handle handle)
        {
            if (handle is FixtureHandle fixtureHandle)
            {
                var setLevelFixtures = new List<FixtureLevel> { new FixtureLevel(fixtureHandle.FixtureId, 1.0f) };
                if (fixtureHandle.Info.FixtureInfo.Intensity > 0.0f)
                {
                    setLevelFixtures[0].Level = 0.0f;
                }
                setLevelFixtures[0].Programmer = true;

                TitanFixtures.SetPresetLevel(Programmers.CurrentProgrammerIds, setLevelFixtures, Session.ClientId);
                SetLastEditedAttribute(fixtureHandle, 16);

                Selection.StartNewSelection = true;
            }
        }

        [MenuAction("SetAttributeLevel", "Set Attribute Value {0}", false)]
        public void SetAttributeLevel(int index, float displayValue)
        {
            ActionScript.AnnotateContextDescription(displayValue);

            if (WheelAttributes.SelectedWheelAttribute(index) is IFixtureAttribute attribute)
            {
                SetAttributeLevel(attribute, displayValue);
            }
        }

        public void SetAttributeLevel(IFixtureAttribute fixtureAttribute, float displayValue)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.SetPersonalityValues);

            if (fixtureAttribute.SelectedFunction.HasRange)
            {
                TitanFixtures.SetFixtureControlCurrentValue(Programmers.CurrentProgrammerIds,
                    Selection.GetSelectedFixtureIds(),
                    fixtureAttribute.ControlId,
                    fixtureAttribute.SelectedFunction.GetControlValueFromDisplay(displayValue),
                    true,
                    Session.ClientId);

                SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), fixtureAttribute.ControlId);
            }
            else
            {
                int index = (int)displayValue;
                if (index >= 0 && index < fixtureAttribute.Functions.Count)
                {
                    fixtureAttribute.SelectedFunctionIndex = index;
                }
            }

            Selection.StartNewSelection = true;
        }

        [MenuAction("RefreshPotentialAttributeValues", typeof(FloatHandler), null, false)]
        public void RefreshPotentialAttributeValues(float level)
        {
            IAttribute attr = null;
            for (int i = 0; i < 3; i++)
            {
                int avId = 0;
                string avName = "";
                string avValue = "";
                bool avIsValid = false;

                attr = WheelAttributes.SelectedWheelAttribute(i);
                if (attr != null)
                {
                    avName = attr.Name;
                    IFixtureAttribute fixtureAttr= attr as IFixtureAttribute;
                    if (fixtureAttr != null)
                    {
                        avId = fixtureAttr.ControlId;
                        if (fixtureAttr.SelectedFunction.HasRange)
                        {
                            if ((level >= fixtureAttr.SelectedFunction.MinValue) &&
                                (level <= fixtureAttr.SelectedFunction.MaxValue))
                            {
                                avValue = CFormatString.SPrintfUltraLight(fixtureAttr.SelectedFunction.DisplayFormat, level);
                                avIsValid = true;
                            }
                        }
                        else
                        {
                            int index = (int)level;
                            if ((index >= 0) && (index < fixtureAttr.Functions.Count))
                            {
                                avValue = CFormatString.SPrintfUltraLight(fixtureAttr.Functions[index].DisplayFormat, level);
                                avIsValid = true;
                            }
                        }
                    }
                    else
                    {
                        RangeAttributeFunction attrRange = attr.SelectedFunction as RangeAttributeFunction;
                        if(attrRange != null && (level >= attrRange.MinValue && level <= attrRange.MaxValue))
                        {
                            avValue = attrRange.GetCaption();
                            avIsValid = true;
                        }
                    }
                }


                Provider.SetProperty(String.Format("Programmer.Editor.Fixtures.Attribute{0}Id", (char)('A' + i)), avId);
                Provider.SetProperty(String.Format("Programmer.Editor.Fixtures.Attribute{0}Name", (char)('A' + i)), avName);
                Provider.SetProperty(String.Format("Programmer.Editor.Fixtures.Attribute{0}IsValid", (char)('A' + i)), avIsValid);
                Provider.SetProperty(String.Format("Programmer.Editor.Fixtures.Attribute{0}Value", (char)('A' + i)), avValue);
            }
        }
#endregion
#region Programmer

        public override void Clear(AcwRecordMask mask, bool presets, bool selected,
            bool clearAllProgrammers, float fadeTime)
        {
            var release = playbackController.ReleaseToHome ? AcwReleaseOverride.PreserveFixtureState : AcwReleaseOverride.Default;
            Clear(mask, presets, selected, release, clearAllProgrammers, fadeTime);
        }

        public void Clear(AcwRecordMask mask, bool presets, bool selected,
            AcwReleaseOverride releaseOverride, bool clearAllProgrammers, float fadeTime)
        {
            HighlightEnabled = false;
            try
            {
                if (TitanProgrammers != null && Programmers.IsCurrentProgrammerValid())
                {
                    var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();
                    clearOptions.Mask = mask;
                    clearOptions.ClearAllProgrammers = clearAllProgrammers;

                    if (releaseOverride == AcwReleaseOverride.Default || releaseOverride == AcwReleaseOverride.PreserveFixtureState)
                    {
                        if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release"))
                        {
                            clearOptions.Release = playbackController.ReleaseToHome
                                ? AcwReleaseOverride.ForceReleaseToHome
                                : AcwReleaseOverride.UpdateMastersToPreset;
                            clearOptions.FadeTime = fadeTime > 0 ? fadeTime :
                                ((AcwTimeSpan)Provider.GetPropertyValue("Playbacks.MasterReleaseTime")).TotalSeconds;
                        }
                        else
                        {
                            clearOptions.Release = (fadeTime > 0.0) ? AcwReleaseOverride.ForceReleaseToCleared : AcwReleaseOverride.LetGoOfMaster;
                            clearOptions.FadeTime = fadeTime;
                        }

                        clearOptions.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                        clearOptions.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");
                    }
                    else
                    {
                        clearOptions.Release = releaseOverride;
                    }

                    if (selected)
                    {
                        clearOptions.FixtureIds.AddRange(Selection.GetSelectedFixtureIds());
                        TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                        foreach (var handle in Selection.SelectedFixtures)
                        {
                            handle.ZeroedSinceClear = false;
                        }

                        RefreshAttributeGroups();
                        UpdateAttributeBank();
                    }
                    else
                    {
                        TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                        foreach (var handle in Fixtures.GetAllFixtureHandles(true))
                        {
                            handle.ZeroedSinceClear = false;
                        }
                    }
                }
            }
            catch (FaultException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }

            if (presets)
            {
                TitanFixtures.ZeroPresetLevels(new List<int>(), Session.ClientId);
            }
        }

        public override void ClearFixtures(List<FixtureHandle> fixtures, float fadeTime)
        {
            if (TitanProgrammers != null)
            {
                var fixtureIds = new List<int>();

                foreach (Handle handle in fixtures)
                {
                    FixtureHandle fixH = handle as FixtureHandle;
                    fixtureIds.Add(fixH.FixtureId);
                }
                {
                    var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();
                    if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release"))
                    {
                        clearOptions.Release = playbackController.ReleaseToHome
                            ? AcwReleaseOverride.ForceReleaseToHome
                            : AcwReleaseOverride.UpdateMastersToPreset;
                        clearOptions.FadeTime = fadeTime > 0 ? fadeTime :
                            ((AcwTimeSpan)Provider.GetPropertyValue("Playbacks.MasterReleaseTime")).TotalSeconds;
                    }
                    else
                    {
                        clearOptions.Release = (fadeTime > 0.0) ? AcwReleaseOverride.ForceReleaseToCleared : AcwReleaseOverride.LetGoOfMaster;
                        clearOptions.FadeTime = fadeTime;
                    }

                    clearOptions.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                    clearOptions.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");

                    clearOptions.FixtureIds.AddRange(fixtureIds);
                    TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                    foreach (var handle in fixtures)
                    {
                        handle.ZeroedSinceClear = false;
                    }

                    RefreshAttributeGroups();
                    UpdateAttributeBank();
                }
            }
        }

        public override void Clear(int controlId, bool selected)
        {
            Clear(controlId, selected, AcwReleaseOverride.Default);
        }

        public void Clear(int controlId, bool selected, AcwReleaseOverride releaseOverride)
        {
            HighlightEnabled = false;
            if (TitanProgrammers != null)
            {
                var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();
                clearOptions.ControlIds.Add(controlId);

                if (releaseOverride == AcwReleaseOverride.Default)
                {
                    if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release"))
                    {
                        clearOptions.Release = playbackController.ReleaseToHome
                            ? AcwReleaseOverride.ForceReleaseToHome
                            : AcwReleaseOverride.UpdateMastersToPreset;
                    }
                    else
                    {
                        clearOptions.Release = AcwReleaseOverride.LetGoOfMaster;
                    }

                    clearOptions.FadeTime = ((AcwTimeSpan)Provider.GetPropertyValue("Playbacks.MasterReleaseTime")).TotalSeconds;
                    clearOptions.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                    clearOptions.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");
                }
                else
                {
                    clearOptions.Release = releaseOverride;
                }

                if (selected)
                {
                    clearOptions.FixtureIds.AddRange(Selection.GetSelectedFixtureIds());
                    TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                    foreach (var handle in Selection.SelectedFixtures)
                    {
                        handle.ZeroedSinceClear = false;
                    }
                }
                else
                {
                    TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                    foreach (var handle in Fixtures.GetAllFixtureHandles(true))
                    {
                        handle.ZeroedSinceClear = false;
                    }
                }
            }
        }

        [MenuAction("Release", "Release Programmer", false)]
        public void Release(Acw.AcwTimeSpan fadeTime)
        {
            history.CreateRestorePoint(Acw.AcwRestoreType.Release);
            if (TitanProgrammers != null)
            {
                var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();

                clearOptions.Release = playbackController.ReleaseToHome
                    ? AcwReleaseOverride.ForceReleaseToHome
                    : AcwReleaseOverride.UpdateMastersToPreset;
                clearOptions.FadeTime = fadeTime.TotalSeconds;
                TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
                foreach(var handle in Selection.SelectedFixtures)
                {
                    handle.ZeroedSinceClear = false;
                }
            }
        }
        #endregion

        //Helper Properties
        public int AttributeAId { get { return attrbuteAId.Value; } set { attrbuteAId.Value = value; } }
        public string AttributeAName { get { return attrbuteAName.Value; } set { attrbuteAName.Value = value; } }
        public string AttributeAValue { get { return attributeAValue.Value; } set { attributeAValue.Value = value; } }
        public bool AttributeAIsValid { get { return attributeAIsValid.Value; } set { attributeAIsValid.Value = value; } }
        public int AttributeBId { get { return attrbuteBId.Value; } set { attrbuteBId.Value = value; } }
        public string AttributeBName { get { return attrbuteBName.Value; } set { attrbuteBName.Value = value; } }
        public string AttributeBValue { get { return attributeBValue.Value; } set { attributeBValue.Value = value; } }
        public bool AttributeBIsValid { get { return attributeBIsValid.Value; } set { attributeBIsValid.Value = value; } }
        public int AttributeCId { get { return attrbuteCId.Value; } set { attrbuteCId.Value = value; } }
        public string AttributeCName { get { return attrbuteCName.Value; } set { attrbuteCName.Value = value; } }
        public string AttributeCValue { get { return attributeCValue.Value; } set { attributeCValue.Value = value; } }
        public bool AttributeCIsValid { get { return attributeCIsValid.Value; } set { attributeCIsValid.Value = value; } }

        public SortedDictionary<AttributeBankNames, AttributeGroup> ContextAttributeGroups { get { return contextAttributeGroups; } }
        public Dictionary<string, IAttribute> ContextAttributes { get { return contextAttributes; } }
        public Dictionary<AttributeBankNames, string> SelectedAttributeWithinGroup { get { return selectedAttributeWithinGroup; } 
            set { selectedAttributeWithinGroup = value; } }

        public void AddAttribute(AttributeBankNames type, IAttribute attribute, int fixtureId, int priority)
        {
            AttributeGroup attributeGroup = CreateAttributeGroup(type, fixtureId);

            if (attributeGroup.ContainsKey(priority))
            {
                throw new ObvolinMenuErrorReportException("Error in fixture personality. The Attributes will not be displayed correctly.");
            }
            attributeGroup.Add(priority, attribute);
            ContextAttributes.Add(attribute.AttributeId, attribute);
        }

        public void ClearContextAttributes()
        {
            lock (attributesLock)
            {
                ContextAttributeGroups.Clear();

                foreach (IAttribute attribute in ContextAttributes.Values)
                    attribute.Dispose();

                ContextAttributes.Clear();
            }
        }
#endregion
    }
}
