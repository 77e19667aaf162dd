/*
 * Clears and releases the current programmer and manages the fixture editor's attribute banks.
 * Clear, ClearEffects and Release each build clear options for the current programmer and send
 * them with the session's client id. FillAttributeGroups rebuilds two shared collections under
 * attributesLock: ContextAttributeGroups, which holds banks keyed by AttributeBankNames with
 * members keyed by a priority, and ContextAttributes, which is keyed by attribute id. A bank can
 * be selected directly, by index, by control, or through a push/pop stack of stashed banks.
 * Selecting a new bank sets SelectedAttributeBank and then calls UpdateAttributeBank, which lays
 * that bank's attributes onto the wheels, publishes counts through Provider properties and ends in
 * UpdateAttributeGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;

using Weltezo.General.ExceptionHandling;

using Weltezo.Menus;

using Weltezo.Screens.Layout;

using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Undo;
namespace Weltezo.Titan.Controllers
{
	public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Clears one control on either the selected fixtures or the whole programmer. Default
        /// release reads the user settings for release, fade, cue-time and rate behaviour, and any
        /// other override value is passed through as given. Afterwards the ZeroedSinceClear flag is
        /// reset on each fixture the clear touched.
        /// </summary>
        public void Clear(Int32 controlId, Boolean selected, AcwReleaseOverride releaseOverride)
        {
            // Highlight is turned off before the null check, so it goes off even when there is no
            // programmer service to send the clear to.
            HighlightEnabled = false;
            if (TitanProgrammers != null)
            {
                var options = Programmers.CreateClearOptionsForCurrentProgrammer();
                options.ControlIds.Add(controlId);
                if (releaseOverride == AcwReleaseOverride.Default)
                {
                    // With the release setting on, ReleaseToHome on the playback controller
                    // chooses between OnWithHome and On.
                    if (Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Release"))
                    {
             			options.Release = this.playbackController.ReleaseToHome ? AcwReleaseOverride.OnWithHome : AcwReleaseOverride.On;   
                    }
                    else
                    {
                        options.Release = AcwReleaseOverride.Off;
                    }
                    // The master release time is stored as an AcwTimeSpan, but the options take
                    // the fade as a number of seconds.
                    options.FadeTime = ((AcwTimeSpan)Provider.GetPropertyValue("Playbacks.MasterReleaseTime")).TotalSeconds;
                    options.ClearProgrammerCueTimes = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.CueTimes");
                    options.ClearProgrammerRateSettings = Provider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.RateSettings");
                }
                else
                {
                    // Only Release is set on this path, so fade time and the cue-time and rate
                    // flags keep whatever CreateClearOptionsForCurrentProgrammer gave them.
                    options.Release = releaseOverride;
                }
                if (selected)
                {
                    // Selected ids are appended to the list that already exists on the options,
                    // unlike ClearEffects, which replaces the list.
                    options.FixtureIds.AddRange(Selection.GetSelectedFixtureIds());
                    TitanProgrammers.ClearProgrammer(options, Session.ClientId);
                    foreach (FixtureHandle fixture in Selection.SelectedFixtures)
                    {
                        fixture.ZeroedSinceClear = false;
                    }
                }
                else
                {
                    TitanProgrammers.ClearProgrammer(options, Session.ClientId);
                    // No fixture ids are added on this path, so the reset has to cover every
                    // fixture handle and not only the selection.
                    foreach (FixtureHandle fixture in Fixtures.GetAllFixtureHandles(true))
                    {
                        fixture.ZeroedSinceClear = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears only effect records whose shape matches mask. When selected is false the fixture
        /// list from the options factory is left unchanged.
        /// </summary>
        public override void ClearEffects(AcwShapeType mask, Boolean selected)
        {
            if (TitanProgrammers != null)
            {
                var options = Programmers.CreateClearOptionsForCurrentProgrammer();
                options.Mask = AcwRecordMask.Effect;
                options.EffectMask = mask;
                if (selected)
                {
                    options.FixtureIds = Selection.GetSelectedFixtureIds();
                }
                TitanProgrammers.ClearProgrammer(options, Session.ClientId);
            }
        }

        #region Menu Controls

        /// <summary>
        /// Menu action that releases the whole programmer over the given fade and then drops the
        /// selection. An undo restore point is recorded first.
        /// </summary>
        [MenuAction(Caption = "Release Programmer")]
        public void Release(AcwTimeSpan fadeTime)
        {
            // The restore point is recorded before the null check, so one is made even when
            // nothing is sent.
            history.CreateRestorePoint(AcwRestoreType.UnknownAction, null);
            
            if (TitanProgrammers != null)
            {
                var options = Programmers.CreateClearOptionsForCurrentProgrammer();
                // No fixture ids are added to these options. The flag reset below covers the
                // selected fixtures, and the selection is cleared afterwards.
                options.Release = this.playbackController.ReleaseToHome ? AcwReleaseOverride.OnWithHome : AcwReleaseOverride.On;
                options.FadeTime = fadeTime.TotalSeconds;
                TitanProgrammers.ClearProgrammer(options, Session.ClientId);

                foreach (FixtureHandle fixture in Selection.SelectedFixtures)
                {
                    fixture.ZeroedSinceClear = false;
                }

                Selection.Clear(false);
            }
        }

        [MenuAction]
        public Boolean CheckAnyWheelHasAttributeAssigned()
        {
            // Tests wheel indices 0 to WheelPageStride - 1, so a stride of zero always gives
            // false.
            return Enumerable.Range(0, WheelPageStride).Any(idx => WheelHasAttribute(idx));
        }

        #endregion

        #region Attributes

        #region Full Space Attributes
        /// <summary>
        /// Each of the five attribute slots A to E exposes an id, name, value and validity flag,
        /// and each property only forwards to the Value of its backing field.
        /// </summary>
        public Int32 AttributeAId { get { return attrbuteAId.Value; } set { attrbuteAId.Value = value; } }
        public String AttributeAName { get { return attrbuteAName.Value; } set { attrbuteAName.Value = value; } }
        public String AttributeAValue { get { return attributeAValue.Value; } set { attributeAValue.Value = value; } }
        public Boolean AttributeAIsValid { get { return attributeAIsValid.Value; } set { attributeAIsValid.Value = value; } }

        public Int32 AttributeBId { get { return attrbuteBId.Value; } set { attrbuteBId.Value = value; } }
        public String AttributeBName { get { return attrbuteBName.Value; } set { attrbuteBName.Value = value; } }
        public String AttributeBValue { get { return attributeBValue.Value; } set { attributeBValue.Value = value; } }
        public Boolean AttributeBIsValid { get { return attributeBIsValid.Value; } set { attributeBIsValid.Value = value; } }

        public Int32 AttributeCId { get { return attrbuteCId.Value; } set { attrbuteCId.Value = value; } }
        public String AttributeCName { get { return attrbuteCName.Value; } set { attrbuteCName.Value = value; } }
        public String AttributeCValue { get { return attributeCValue.Value; } set { attributeCValue.Value = value; } }
        public Boolean AttributeCIsValid { get { return attributeCIsValid.Value; } set { attributeCIsValid.Value = value; } }

        public Int32 AttributeDId { get { return attrbuteDId.Value; } set { attrbuteDId.Value = value; } }
        public String AttributeDName { get { return attrbuteDName.Value; } set { attrbuteDName.Value = value; } }
        public String AttributeDValue { get { return attributeDValue.Value; } set { attributeDValue.Value = value; } }
        public Boolean AttributeDIsValid { get { return attributeDIsValid.Value; } set { attributeDIsValid.Value = value; } }

        public Int32 AttributeEId { get { return attrbuteEId.Value; } set { attrbuteEId.Value = value; } }
        public String AttributeEName { get { return attrbuteEName.Value; } set { attrbuteEName.Value = value; } }
        public String AttributeEValue { get { return attributeEValue.Value; } set { attributeEValue.Value = value; } }
        public Boolean AttributeEIsValid { get { return attributeEIsValid.Value; } set { attributeEIsValid.Value = value; } }
        #endregion

        /// <summary>
        /// Sorted by bank enum value, so its first key is the lowest-numbered bank that holds
        /// attributes, which SelectUsefulAttributeBank relies on.
        /// </summary>
        public SortedDictionary<AttributeBankNames, AttributeGroup> ContextAttributeGroups { get { return contextAttributeGroups; } }

        /// <summary>
        /// Keyed by each attribute's AttributeId string. RefreshAttributeGroups and
        /// SelectAttributeGroupByControl look up entries by a control id converted to a string.
        /// </summary>
        public Dictionary<String, IAttribute> ContextAttributes { get { return contextAttributes; } }
        /// <summary>
        /// Maps a bank to the id of the attribute picked inside it. UpdateAttributeBank reads it
        /// with the indexer, so a bank missing from this map throws KeyNotFoundException there.
        /// </summary>
        public Dictionary<AttributeBankNames, String> SelectedAttributeWithinGroup { get { return selectedAttributeWithinGroup; } set { selectedAttributeWithinGroup = value;  } }
        /// <summary>
        /// Gets or creates the group for a bank. fixtureId is stored only when the group is first
        /// created, and a later call with a different fixture returns the existing group unchanged.
        /// </summary>
        public  AttributeGroup CreateAttributeGroup(AttributeBankNames group, Int32 fixtureId) 
        {
            if (!ContextAttributeGroups.ContainsKey(group))
            {
                var attributeGroup = new AttributeGroup(group);
                attributeGroup.FixtureId = fixtureId;
                ContextAttributeGroups.Add(group, attributeGroup);
            }
            return ContextAttributeGroups[group];
        }

        /// <summary>
        /// Puts an attribute into its bank at the given priority and also indexes it by id.
        /// </summary>
        public void AddAttribute(AttributeBankNames type, IAttribute attribute, Int32 fixtureId, Int32 priority)
        {
            AttributeGroup group = CreateAttributeGroup(type, fixtureId);
            // Two attributes of one bank that share a priority, for example two controls on the
            // same wheel number, are reported as a personality error and the second is not added.
            if (group.ContainsKey(priority))
            {
                throw new ObvolinMenuErrorReportException("Error in fixture personality. The Attributes will not be displayed correctly.");
            }
            group.Add(priority, attribute);
            // Dictionary.Add throws ArgumentException on a duplicate AttributeId, and by that
            // point the attribute is already in its group.
            ContextAttributes.Add(attribute.AttributeId, attribute);
        }

        /// <summary>
        /// Disposes every indexed attribute before emptying both collections. Groups are cleared
        /// without disposal, so the id index is the only path to disposal.
        /// </summary>
        public void ClearContextAttributes()
        {
            // FillAttributeGroups calls this while it already holds attributesLock. A C# lock is
            // re-entrant on the same thread, so the nested lock does not block.
            lock (attributesLock)
            {
                ContextAttributeGroups.Clear();
                foreach (var attribute in ContextAttributes.Values)
                {
                    attribute.Dispose();
                }
                ContextAttributes.Clear();
            }
        }

        [MenuAction]
        public void RefreshAttributeGroupsWithContextFixture()
        {
            // Rebuild must run before UpdateAttributeBank, because UpdateAttributeBank reads the
            // groups that the rebuild produces.
            FillAttributeGroups(ContextFixture);
            UpdateAttributeBank();
        }


        /// <summary>
        /// Replaces the context attributes with those of one fixture. A null handle or null Info
        /// leaves both collections empty. Service faults are rethrown with the fixture's legend.
        /// </summary>
        public void FillAttributeGroups(FixtureHandle fixtureHandle)
        {           
            lock (attributesLock)
            {
                ClearContextAttributes();
                if (fixtureHandle != null)
                {
                    try
                    {
                        var fixtureInfo = fixtureHandle.Info;
                        if (fixtureInfo != null)
                        {
                            // In Visualiser mode the banks come from the fixture's editable
                            // physical properties plus three rotation properties, instead of from
                            // its control map.
                            if (WheelsControlAttribute == AttributeElement.Visualiser)
                            {
                                MenuPropertyDoubleAttribute menuPropertyDouble = null;
                                MenuPropertyBoolAttribute menuPropertyBool = null;
                                PhysicalInformationStateInfo physicalInformationStateInfo = fixtureInfo.PhysicalInfo;
                                if (physicalInformationStateInfo != null)
                                {
                                    foreach (object prop in physicalInformationStateInfo.GetEditableProperties())
                                    {
                                        MenuProperty<double> propDouble = prop as MenuProperty<double>;
                                        if (propDouble != null)
                                        {
                                            menuPropertyDouble = MenuPropertyDoubleAttribute.CreateFromProperty(propDouble);
                                            // Double properties are always added, at their
                                            // DisplayIndex as priority.
                                            AddAttribute(menuPropertyDouble.Group, menuPropertyDouble, fixtureHandle.FixtureId, menuPropertyDouble.DisplayIndex);
                                        }

                                        MenuProperty<bool> propBool = prop as MenuProperty<bool>;
                                        // Bool properties whose visibility is Unusable are
                                        // skipped. Any other bool property is added.
                                        if (propBool != null && propBool.Visible != VisibilityMode.Unusable)
                                        {
                                            menuPropertyBool = MenuPropertyBoolAttribute.CreateFromProperty(propBool);
                                            AddAttribute(menuPropertyBool.Group, menuPropertyBool, fixtureHandle.FixtureId, menuPropertyBool.DisplayIndex);
                                        }

                                    }

                                    // Each rotation property is reset before it is wrapped, so the
                                    // rotation attributes start from their reset values on every
                                    // rebuild. They are added only when PhysicalInfo is non-null.
                                    rotateXProperty.Reset();
                                    menuPropertyDouble = MenuPropertyDoubleAttribute.CreateFromProperty(rotateXProperty);
                                    AddAttribute(menuPropertyDouble.Group, menuPropertyDouble, fixtureHandle.FixtureId, menuPropertyDouble.DisplayIndex);
                                    rotateYProperty.Reset();
                                    menuPropertyDouble = MenuPropertyDoubleAttribute.CreateFromProperty(rotateYProperty);
                                    AddAttribute(menuPropertyDouble.Group, menuPropertyDouble, fixtureHandle.FixtureId, menuPropertyDouble.DisplayIndex);
                                    rotateZProperty.Reset();
                                    menuPropertyDouble = MenuPropertyDoubleAttribute.CreateFromProperty(rotateZProperty);
                                    AddAttribute(menuPropertyDouble.Group, menuPropertyDouble, fixtureHandle.FixtureId, menuPropertyDouble.DisplayIndex);
                                }
                            }
                            else
                            {
                                // Each control map entry becomes a FixtureAttribute that is wired
                                // to the fixture and programmer controllers.
                                foreach (var info in fixtureInfo.ControlMap.Values)
                                {
                                    FixtureAttribute newAttribute = FixtureAttribute.CreateFromControlInfo(info);
                                    newAttribute.FixtureId = fixtureHandle.FixtureId;
                                    newAttribute.FixtureController = Fixtures;
                                    newAttribute.ProgrammerController = Programmers;
                                    SetAttributeProperties(newAttribute, info.ControlInfo);
                                    // The control's wheel number is used as the priority, so it
                                    // orders attributes within a bank and must be unique per bank.
                                    AddAttribute(newAttribute.Group, newAttribute, fixtureHandle.FixtureId, info.ControlInfo.Wheel);
                                }
                            }
                        }
                    }
                    catch (FaultException<TitanException> e)
                    {
                        // Only FaultException<TitanException> is wrapped here, and any other
                        // exception leaves the method unchanged.
                        throw new DrareRiaFixtureException(
                            String.Format("Unable to get attributes for {0}. See error log for more info.", fixtureHandle.Legend), e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one standalone FixtureAttribute, filled from the fixture and programmer
        /// controllers. It is not added to any group or to the id index.
        /// </summary>
        public FixtureAttribute GetFilledFixtureAttribute(FixtureHandle fixtureHandle, FixtureControlStateInfo control)
        {
            FixtureAttribute newAttribute = FixtureAttribute.CreateFromControlInfo(control);
            newAttribute.FixtureId = fixtureHandle.FixtureId;
            newAttribute.Fill(Fixtures, Programmers);
            return newAttribute;
        }

        /// <summary>
        /// Updates the properties of attributes that already exist from fresh fixture info for the
        /// context fixture. It never adds or removes attributes, and it reads only the
        /// AcwRecordMask.None bucket.
        /// </summary>
        public void RefreshAttributeGroups()
        {
            FixtureHandle fixture = Selection.ContextFixtureHandle;
            if (fixture != null)
            {
                try
                {
                    FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(fixture.FixtureId);
                    if (fixtureInfo != null && fixtureInfo.ControlsPerAttributeGroup != null &&
                        fixtureInfo.ControlsPerAttributeGroup.ContainsKey(AcwRecordMask.None))
                    {
                        foreach (FixtureControlInformation fci in fixtureInfo.ControlsPerAttributeGroup[AcwRecordMask.None].Select(info => info.ControlInfo))
                        {
                            IAttribute attribute;
                            // A control with no matching entry in ContextAttributes is skipped.
                            if (ContextAttributes.TryGetValue(fci.Id.ToString(), out attribute))
                            {
                                // An attribute that is not an IFixtureAttribute casts to null and
                                // is ignored by the null check in SetAttributeProperties.
                                SetAttributeProperties(attribute as IFixtureAttribute, fci);
                            }
                        }
                    }
                }
                catch (FaultException<TitanException> e)
                {
                    throw new DrareRiaFixtureException(
                        String.Format("Unable to get attributes for {0}. See error log for more info.", fixture.Legend), e);
                }
            }
        }

        /// <summary>
        /// Null-tolerant forwarder, so callers can pass the result of an as-cast directly.
        /// </summary>
        public void SetAttributeProperties(IFixtureAttribute newAttribute, FixtureControlInformation info)
        {
            if (newAttribute != null) {
                newAttribute.SetAttributeProperties(info);
            }
        }

        /// <summary>
        /// Builds one menu item per page of each bank. The item carries pageStride attributes in
        /// order and is padded with nulls, and its caption lists the names one per line.
        /// </summary>
        [MenuAction(MenuItemsHandler = typeof(MenuItemsSubHandler))]
        public List<MenuItem> AttributePairsMenuList(int pageStride)
        {
            List<MenuItem> group = new List<MenuItem>();
            foreach (var bank in ContextAttributeGroups)
            {
                // With a positive stride the outer increment is 0 and the inner loop advances i.
                // For example, 5 attributes with stride 2 give the items [0,1], [2,3] and
                // [4,null]. With a stride of 0 or less the inner loop never runs, so each
                // attribute yields an item with an empty caption and no attributes.
                for (int i = 0; i < bank.Value.Count; i += pageStride > 0 ? 0 : 1)
                {
                    AttributeMenuItem item = new AttributeMenuItem();
                    item.Caption = new MenuCaption(string.Empty);
                    for (int j = 0; j < pageStride; j++)
                    {
                        if (i < bank.Value.Count)
                        {
                            item.Caption.Caption += bank.Value.Values[i].Name + "\n";
                            item.Attributes.Add(bank.Value.Values[i] as IFixtureAttribute);
                        }
                        else
                        {
                            item.Attributes.Add(null);
                        }
                        // i is advanced even when padding past the end, which is what ends the
                        // outer loop.
                        i++;
                    }
                    item.Selected += MenuAttribute_Selected;
                    group.Add(item);
                }
            }
            return group;
        }


        /// <summary>
        /// Lists each control of the context fixture's All bucket as a menu item. The item id is
        /// the control id, the caption is the name and the Tag holds the control info. A null
        /// context handle or a missing All key throws here.
        /// </summary>
        [MenuAction(MenuItemsHandler = typeof(MenuItemsHandler))]
        public List<MenuItem> AttributeMenuList()
        {
            List<MenuItem> group = new List<MenuItem>();
            
            //We don't use all the attributes in the Fixture Info - instead only the bank of "All"
            foreach (FixtureControlInformation fci in Fixtures.GetFixtureInfo(Selection.ContextFixtureHandle.FixtureId).ControlsPerAttributeGroup[AcwRecordMask.All].Select(info => info.ControlInfo))
            {
                MenuItem item = new MenuItem(fci.Id.ToString(), fci.Name, fci.Name);
                item.Tag = fci;
                group.Add(item);
            }
            return group;
        }

        /// <summary>
        /// Maps a page item onto the wheels by position, so list entry n goes to wheel n, and null
        /// padding unassigns that wheel.
        /// </summary>
        void MenuAttribute_Selected(object sender, MenuItemSelectedEventArgs e)
        {
            AttributeMenuItem item = sender as AttributeMenuItem;
            if (item != null)
            {
                int index = 0;
                foreach (IFixtureAttribute attrib in item.Attributes)
                {
                    if (attrib != null)
                    {
                        WheelAttributes.AssignAttributeToWheel(index, attrib);
                    }
                    else
                    {
                        WheelAttributes.UnassignAttributeFromWheel(index);
                    }
                    index++;
                }
                // The bank is taken from the first attribute only, and a page whose first entry is
                // null leaves the selected bank unchanged.
                if (item.Attributes[0] != null)
                {
                    SelectedAttributeBank = item.Attributes[0].Group;
                }
            }
        }

        /// <summary>
        /// Creates one tight menu item per attribute in the selected bank. In captionFormatText,
        /// {0} receives the attribute name and {1} the wheel unit text.
        /// </summary>
        public List<MenuItem> CurrentAttributeGroupControls(string captionFormatText, MenuMove after)
        {
            List<MenuItem> group = new List<MenuItem>();
            AttributeGroup attributeGroup;
            if (ContextAttributeGroups.TryGetValue(SelectedAttributeBank, out attributeGroup))
            {
                for (Int32 index = 0; index < attributeGroup.Count; index++)
                {
                    AttributeMenuItem item = new AttributeMenuItem();
                    item.DisplayStyle = DisplayStyles.Tight;
                    String wheelUnit = string.Empty;
                    // The unit text is Fade or Delay only in those wheel modes, and is empty in
                    // any other mode.
                    switch(WheelsControlAttribute)
                    {
                        case AttributeElement.Fade:
                            wheelUnit = "Fade";
                            break;
                        case AttributeElement.Delay:
                            wheelUnit = "Delay";
                            break;
                    }
                    item.Caption = new MenuCaption(String.Format(captionFormatText, attributeGroup.Values[index].Name, wheelUnit));
                    item.Attributes.Add(attributeGroup.Values[index] as IFixtureAttribute);
                    group.Add(item);
                }
            }
            return group;
        }

        /// <summary>
        /// Runs on changes to SelectedAttributeBank. It forces a restore point and publishes the
        /// bank name and its record-mask group, both as text and as the mask value.
        /// </summary>
        [MenuPropertyChanged("SelectedAttributeBank")]
        protected void OnSelectedAttributeBankChanged(Object sender, ActionParameterChangedEventArgs args)
        {
            ForceCreateRestorePoint = true;
            AttributeBankNames newAttributeGroup = (AttributeBankNames)args.NewValue;
            AcwRecordMask newAcwAttributeGroup = AttributeGroup.AcwAttributeMaskFromAttributeGroup(newAttributeGroup);
            Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeBankName", newAttributeGroup.ToString());
            Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeGroupName", newAcwAttributeGroup.ToString());
            Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeGroup", newAcwAttributeGroup);
        }

        /// <summary>
        /// Setting this only stores the value. Callers that need the wheels to follow must call
        /// UpdateAttributeBank afterwards.
        /// </summary>
        public AttributeBankNames SelectedAttributeBank { get { return selectedAttributeBank.Value; } set { selectedAttributeBank.Value = value; } }

        /// <summary>
        /// Saves the current bank so that AttributeBankStackPop can return to it later.
        /// </summary>
        [MenuAction]
        public void AttributeBankStackPush()
        {
            stashedAttributeBanks.Push(SelectedAttributeBank);
        }

        [MenuAction]
        public void AttributeGroupPushIfNot(string groupSymbol)
        {
            // The group symbol is first mapped to a bank through WheelDisplayGroupToGroup.
            AttributeBankPushIfNot(AttributeGroup.WheelDisplayGroupToGroup(groupSymbol));
        }

        /// <summary>
        /// Pushes the current bank only when it differs from bank, so that a later pop restores the
        /// bank that was active before the switch.
        /// </summary>
        public void AttributeBankPushIfNot(AttributeBankNames bank)
        {
            if (SelectedAttributeBank != bank)
            {
                AttributeBankStackPush();
            }
        }


        [MenuAction]
        public void AttributeBankStackPop()
        {
            AttributeBankNames poppedBank;
            if (TryPopAttributeBankStack(out poppedBank))
            {
                if (SelectedAttributeBank != poppedBank)
                {
                    SelectAttributeBankWithGroup(poppedBank, null, null);
                }
            }
        }

        [MenuAction]
        public void AttributeGroupPopIfIs(string groupSymbol)
        {
            AttributeBankPopIfIs(AttributeGroup.WheelDisplayGroupToGroup(groupSymbol));
        }

        public void AttributeBankPopIfIs(AttributeBankNames bank)
        {
            // Pops only while the given bank is still the selected one.
            if (SelectedAttributeBank == bank)
            {
                AttributeBankStackPop();
            }
        }

        [MenuAction]
        public void AttributeBankStackDiscard()
        {
            // Drops every stashed bank without changing the current selection.
            stashedAttributeBanks.Clear();
        }

        /// <summary>
        /// An empty stack makes Pop throw InvalidOperationException. That is logged at Information
        /// level, and the method returns false with All as the out value.
        /// </summary>
        protected bool TryPopAttributeBankStack(out AttributeBankNames poppedBank)
        {
            try
            {
                poppedBank = stashedAttributeBanks.Pop();
                return true;
            }
            catch (InvalidOperationException e)
            {
                //stack is empty
                ExceptionManager.LogException(new ApplicationException("Attempted to pop a stashed AttributeBank when the stack was empty", e), System.Diagnostics.TraceEventType.Information);
            }
            poppedBank = AttributeBankNames.All;
            return false;
        }

        /// <summary>
        /// Stored as a Provider property, so the value is shared through the property provider
        /// rather than kept as a field. UpdateAttributeGroup writes it.
        /// </summary>
        public Int32 AttributesInSelectedGroup
        {
            get
            {
                return Provider.GetPropertyInteger("Programmer.Editor.Fixtures.AttributesInSelectedGroup");
            }
            protected set
            {
                Provider.SetProperty("Programmer.Editor.Fixtures.AttributesInSelectedGroup", value);
            }
        }

        /// <summary>
        /// Also held in the Provider. It is written by UpdateAttributeBank and
        /// AssignWheelAttributes.
        /// </summary>
        public Int32 AttributesInSelectedBank
        {
            get
            {
                return Provider.GetPropertyInteger("Programmer.Editor.Fixtures.AttributesInSelectedBank");
            }
            protected set
            {
                Provider.SetProperty("Programmer.Editor.Fixtures.AttributesInSelectedBank", value);
            }
        }

        public Boolean MoreAttributesExist
        {
            get
            {
                return Provider.GetPropertyBoolean("Programmer.Editor.Fixtures.MoreAttributesExist");
            }
            set
            {
                Provider.SetProperty("Programmer.Editor.Fixtures.MoreAttributesExist", value);
            }
        }

        [MenuAction(MenuItemsHandler = typeof(IndexSelectHandler))]
        public void CheckMoreAttributes(Int32 attributes, Int32 attributesCanBeShown)
        {
            // True only when the count strictly exceeds the shown capacity. For example, 8 against
            // 8 gives false and 9 against 8 gives true.
            MoreAttributesExist = attributes > attributesCanBeShown;
        }

        /// <summary>
        /// Maps the selected bank onto wheels 0 to WheelPageStride - 1, starting from the attribute
        /// recorded in SelectedAttributeWithinGroup. Wheels past the end are unassigned, and the
        /// method finishes by recounting the group.
        /// </summary>
        public void UpdateAttributeBank()
        {
            if (ContextAttributeGroups.ContainsKey(SelectedAttributeBank))
            {
                AttributeGroup group = ContextAttributeGroups[SelectedAttributeBank];
                AttributesInSelectedBank = group.Count;

                // The start index comes from the attribute id recorded for this bank, so paging
                // within a bank resumes from where it was left.
                Int32 index = group.FindIndexByAttributeId(SelectedAttributeWithinGroup[SelectedAttributeBank]);

                Boolean wheelAllocationOccupied = false;
                Int32 wheelIndex = 0;
                Int32 attributeIndex = index;

                while (wheelIndex < WheelPageStride)
                {
                    Boolean slideToFill = true;
                    // This value depends only on the count and the start index, so it is the same
                    // on every pass. For a non-negative remainder it is always below
                    // WheelPageStride, so slideToFill ends up false whenever WheelAllocation is
                    // above -1.
                    Int32 attributesLeft = (group.Values.Count - index) % WheelPageStride;

                    //This was done to make the first assignment work correctly - we don't want the last bank shifting left ever. >1 condition was because when the bank always goes < the wheelpagestride, if we have a default wheel allocation aka -1 then it goes negative.
                    if (WheelAllocation > -1 && attributesLeft < WheelPageStride) {
                        slideToFill = false;
                    }
                    
                    if (group.Values.Count > attributeIndex)
                    {
                        // Example: with 2 attributes, start 0, stride 4 and WheelAllocation 3,
                        // attribute 0 goes to wheel 0 and attribute 1 goes to wheel 3 while wheel
                        // 1 is emptied. Wheel 2 is then emptied and wheel 3 is kept. Wheel 0
                        // always takes the normal path.
                        if (group.Values.Count - index < WheelPageStride 
                                && slideToFill == false
                                && wheelIndex > 0)
                        {
                            //Work your way left and fill the empty space with first attribute's preceeding info
                            WheelAttributes.AssignAttributeToWheel(WheelAllocation, group.Values[attributeIndex]);
                            // The allocation wheel itself is not unassigned, because it has just
                            // received the attribute.
                            if (WheelAllocation != wheelIndex)
                            {
                                WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                            }
                            wheelAllocationOccupied = true;
                        }
                        else
                        {
                            //Normal fill each wheel
                            WheelAttributes.AssignAttributeToWheel(wheelIndex, group.Values[attributeIndex]);
                        }
                    }
                    else if (wheelAllocationOccupied)
                    {
                        // Once the allocation wheel holds an attribute, it is kept while the
                        // remaining wheels are emptied.
                        if (wheelIndex != WheelAllocation)
                        {
                            // empty out the wheels
                            WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                        }
                    }
                    else
                    {
                        WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                    }

                    wheelIndex++;
                    attributeIndex++;
                }
            }
            else
            {
                // A bank with no attributes for this fixture empties every wheel in the page.
                AttributesInSelectedBank = 0;
                for (Int32 ii = 0; ii < WheelPageStride; ii++)
                {
                    WheelAttributes.UnassignAttributeFromWheel(ii);
                }
            }
            // Runs on both paths, so the group total is kept current even when the bank is
            // missing.
            UpdateAttributeGroup();
        }

        /// <summary>
        /// Adds up the attribute counts of every bank in the selected bank's record-mask group,
        /// skipping banks that the fixture lacks.
        /// </summary>
        public void UpdateAttributeGroup()
        {
            Int32 count = 0;
            foreach (AttributeBankNames bankName in AttributeGroup.BanksInGroup(AttributeGroup.AcwAttributeMaskFromAttributeGroup(SelectedAttributeBank)))
            {
                AttributeGroup group;
                if (ContextAttributeGroups.TryGetValue(bankName, out group))
                {
                    count += group.Count;
                }
            }
            AttributesInSelectedGroup = count;
        }

        /// <summary>
        /// Puts list entry n on wheel n after recording a restore point. Wheels beyond the list, or
        /// with a null entry, are unassigned.
        /// </summary>
        [MenuAction(MenuItemsHandler = typeof(AttributeListHandler))]
        public void AssignWheelAttributes(List<IFixtureAttribute> attributes)
        {
            history.CreateRestorePoint(AcwRestoreType.WheelPageStrideChanged, null);
            for (Int32 wheel = 0; wheel < WheelPageStride; wheel++)
            {
                if (wheel >= attributes.Count || attributes[wheel] == null)
                {
                    WheelAttributes.UnassignAttributeFromWheel(wheel);
                }
                else
                {
                    WheelAttributes.AssignAttributeToWheel(wheel, attributes[wheel]);
                }
            }
            // The bank count becomes the list length, including null entries and any entries
            // beyond WheelPageStride.
            AttributesInSelectedBank = attributes.Count;
        }

        [MenuAction(MenuItemsHandler = typeof(AttributeListHandler))]
        public void UnAssignWheelAttributes(List<IFixtureAttribute> attributes)
        {
            WheelAttributes.UnAssignWheelAttributes(attributes);
        }

        /// <summary>
        /// wheelPageStride and wheelAllocation are Provider property names, not numbers. An unknown
        /// controlId can still change the allocation property and then stop.
        /// </summary>
        [MenuAction(MenuItemsHandler = typeof(IntStringStringHandler))]
        public void SelectAttributeGroupByControl(Int32 controlId, String wheelPageStride, String wheelAllocation)
        {

            // The allocation property is applied before the bank is selected, so
            // UpdateAttributeBank uses the new allocation.
            if (!String.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }

            IAttribute attribute;
            if (ContextAttributes.TryGetValue(controlId.ToString(), out attribute))
            {
                //give priority to the wheelPageStride allocation set on the surface and not default to fields wheelPageStride
                SelectAttributeBank(attribute.Group, wheelPageStride, false);
            }
        }

        [MenuAction("SelectAttributeBankByIndexExtended")]
        public void SelectAttributeBankByIndex(int bankId, String wheelPageStride, String wheelAllocation)
        {
            // Indices start at zero, so bankId 0 selects the AttributeBankNames value numbered 1.
            SelectAttributeBank((AttributeBankNames)(bankId + 1), wheelPageStride, wheelAllocation);
        }

        [MenuAction(Caption = "Change Attribute Bank")]
        public void SelectAttributeBankByIndex(Int32 bankId, String wheelPageStride)
        {
            SelectAttributeBank((AttributeBankNames)(bankId + 1), wheelPageStride, (String)null);
        }

        /// <summary>
        /// Applies an optional allocation property, then selects the bank with toggling on, so
        /// choosing the bank that is already selected cycles it.
        /// </summary>
        public void SelectAttributeBank(AttributeBankNames bankId, String wheelPageStride, String wheelAllocation)
        {
            if (!String.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            SelectAttributeBank(bankId, wheelPageStride, true);
        }

        /// <summary>
        /// A menu variant of the toggling selection. Stride and allocation, when given, are
        /// Provider property names.
        /// </summary>
        [MenuAction(Caption = "Change Attribute Bank")]
        public void SelectAttributeBankWithGroup(AttributeBankNames bank, String wheelPageStride, String wheelAllocation)
        {
            if (!String.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            // When the bank is already selected, the bank cycles at the current stride and the
            // wheelPageStride argument is ignored.
            if (SelectedAttributeBank == bank)
            {
                CycleAttributeBank(bank, WheelPageStride, true, false, false);
            }
            else
            {
                SelectedAttributeBank = bank;
                if (!String.IsNullOrEmpty(wheelPageStride))
                {
                    WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
                }
                UpdateAttributeBank();
            }
        }

        /// <summary>
        /// With toggleIfSelected false, reselecting the current bank does nothing, so the stride
        /// argument is not applied either.
        /// </summary>
        public void SelectAttributeBank(AttributeBankNames bankId, String wheelPageStride, Boolean toggleIfSelected)
        {
            if (SelectedAttributeBank == bankId)
            {
                if (toggleIfSelected)
                {
                    CycleAttributeBank(bankId, WheelPageStride, true, false, false);
                }
            }
            else
            {
                // The bank is set before the stride property changes and before
                // UpdateAttributeBank runs, so the update reads both new values.
                SelectedAttributeBank = bankId;
                if (!String.IsNullOrEmpty(wheelPageStride))
                {
                    WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
                }
                UpdateAttributeBank();
            }
        }

        [MenuAction]
        public void SelectUsefulAttributeBank()
        {
            // Takes the lowest-keyed bank. On an empty dictionary, FirstOrDefault yields the
            // enum's zero value.
            AttributeBankNames bankName = ContextAttributeGroups.Keys.FirstOrDefault();

            // Unclassified is never selected here, and this overload toggles, so a bank that is
            // already selected cycles.
            if (bankName != AttributeBankNames.Unclassified)
            {
                SelectAttributeBank(bankName, (String)null, (String)null);
            }
        }

        [MenuAction]
        public void SetSelectedAttributeGroupOnly(String bankName)
        {
            // Maps the symbol to a bank, the bank to its record-mask group, and the group back to
            // that group's first bank.
            SetSelectedAttributeGroupOnly(AttributeGroup.AcwAttributeMaskFromAttributeGroup(AttributeGroup.WheelDisplayGroupToGroup(bankName)));
        }

        public void SetSelectedAttributeGroupOnly(AcwRecordMask group)
        {
            SetSelectedAttributeBankOnly(AttributeGroup.FirstBankFromGroup(group));
        }

        /// <summary>
        /// Sets the bank without calling UpdateAttributeBank, so the wheels and counts stay as they
        /// were until some other path refreshes them.
        /// </summary>
        public void SetSelectedAttributeBankOnly(AttributeBankNames bankName)
        {
            SelectedAttributeBank = bankName;
        }
        #endregion
    }
}
