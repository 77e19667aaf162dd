using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provide an editor for Fixtures.
    /// </summary>
    public partial class FixtureEditor
    {
        /// <summary>
        /// Creates a new attribute group if one is not found matching the expectations
        /// </summary>
        /// <param name="group">Desired group</param>
        /// <param name="fixtureId">The fixture id (used for an optimisation when creating new attributes internally)</param>
        public AttributeGroup CreateAttributeGroup(AttributeBankNames group, int fixtureId)
        {
            if (!ContextAttributeGroups.ContainsKey(group))
            {
                AttributeGroup newGroup = new AttributeGroup(group);
                newGroup.FixtureId = fixtureId;
                ContextAttributeGroups.Add(group, newGroup);
            }
            return ContextAttributeGroups[group];
        }

        /// <summary>
        /// Refreshes the attribute groups with the contextual fixture
        /// </summary>
        [MenuAction("RefreshAttributeGroupsWithContextFixture")]
        public void RefreshAttributeGroupsWithContextFixture()
        {
            FillAttributeGroups(ContextFixture);
            UpdateAttributeBank();
        }

        /// <summary>
        /// Refreshes the attribute groups - recreates groups and attributes
        /// </summary>
        public void FillAttributeGroups(FixtureHandle fixtureHandle)
        {
            // Clearing and rebuilding happen under attributesLock, so no other holder of the lock
            // sees a half-filled set of groups.
            lock (attributesLock)
            {
                // Clear the previous attributes
                ClearContextAttributes();

                // A null handle leaves the editor with no attributes at all, because the clear
                // above has already run.
                if (fixtureHandle != null)
                {
                    try
                    {
                        FixtureStateInfo info = fixtureHandle.Info;
                        if (info != null)
                        {
                            // One exception - we merge the Rotate and Editor physical properties together and draw them both onto the programmer. The rotate properties will be stored as per fixture internal data
                            if (WheelsControlAttribute == AttributeElement.Visualiser)
                            {
                                MenuPropertyDoubleAttribute physicalAttribute = null;
                                MenuPropertyBoolAttribute boolAttribute = null;

                                // Add the physical attributes
                                PhysicalInformationStateInfo physicalInfo = info.PhysicalInfo;
                                if (physicalInfo != null)
                                {
                                    // Double and bool properties are tested independently, and a
                                    // bool property is added only when it is visible in some mode.
                                    foreach (object p in physicalInfo.GetEditableProperties())
                                    {
                                        // Add float properties
                                        MenuProperty<double> doubleProperty = p as MenuProperty<double>;
                                        if (doubleProperty != null)
                                        {
                                            physicalAttribute = MenuPropertyDoubleAttribute.CreateFromProperty(doubleProperty);
                                            AddAttribute(physicalAttribute.Group, physicalAttribute, fixtureHandle.FixtureId, physicalAttribute.DisplayIndex);
                                        }
                                        // Add bool properties
                                        MenuProperty<bool> boolProperty = p as MenuProperty<bool>;
                                        if (boolProperty != null && boolProperty.Visible != VisibilityMode.None)
                                        {
                                            boolAttribute = MenuPropertyBoolAttribute.CreateFromProperty(boolProperty);
                                            AddAttribute(boolAttribute.Group, boolAttribute, fixtureHandle.FixtureId, boolAttribute.DisplayIndex);
                                        }
                                    }

                                    // Ensure the editor properties have the default values
                                    rotateXProperty.Reset();
                                    physicalAttribute = MenuPropertyDoubleAttribute.CreateFromProperty(rotateXProperty);
                                    AddAttribute(physicalAttribute.Group, physicalAttribute, fixtureHandle.FixtureId, physicalAttribute.DisplayIndex);

                                    rotateYProperty.Reset();
                                    physicalAttribute = MenuPropertyDoubleAttribute.CreateFromProperty(rotateYProperty);
                                    AddAttribute(physicalAttribute.Group, physicalAttribute, fixtureHandle.FixtureId, physicalAttribute.DisplayIndex);

                                    rotateZProperty.Reset();
                                    physicalAttribute = MenuPropertyDoubleAttribute.CreateFromProperty(rotateZProperty);
                                    AddAttribute(physicalAttribute.Group, physicalAttribute, fixtureHandle.FixtureId, physicalAttribute.DisplayIndex);
                                }
                            }
                            else
                            {
                                // Add the controls
                                foreach (FixtureControlStateInfo control in info.ControlMap.Values)
                                {
                                    FixtureAttribute attribute = FixtureAttribute.CreateFromControlInfo(control);
                                    attribute.FixtureId = fixtureHandle.FixtureId;
                                    attribute.FixtureController = Fixtures;
                                    attribute.ProgrammerController = Programmers;
                                    SetAttributeProperties(attribute, control.ControlInfo);
                                    // Fixture controls are placed by their configured wheel, not
                                    // by the order they come from the control map.
                                    AddAttribute(attribute.Group, attribute, fixtureHandle.FixtureId, control.ControlInfo.Wheel);
                                }
                            }
                        }
                    }
                    catch (FaultException<TitanException> fe)
                    {
                        string message = string.Format("Unable to get attributes for {0}. See error log for more info.", fixtureHandle.Legend);
                        throw new DrareRiaFixtureException(message, fe);
                    }
                }
            }
        }

        public FixtureAttribute GetFilledFixtureAttribute(FixtureHandle fixtureHandle, FixtureControlStateInfo control)
        {
            FixtureAttribute attribute = FixtureAttribute.CreateFromControlInfo(control);
            attribute.FixtureId = fixtureHandle.FixtureId;
            attribute.Fill(Fixtures, Programmers);
            return attribute;
        }

        /// <summary>
        /// Updates the current attribute groups with the new right-type information from the fixture - but does not recreate the attributes
        /// </summary>
        public void RefreshAttributeGroups()
        {
            FixtureHandle contextFixtureHandle = Selection.ContextFixtureHandle;
            if (contextFixtureHandle != null)
            {
                try
                {
                    // This reads fresh info from the fixture service and then updates only
                    // attributes that already exist, matched by control id, so nothing is created
                    // or removed.
                    FixtureStateInfo info = Fixtures.GetFixtureInfo(contextFixtureHandle.FixtureId);
                    // AcwRecordMask.All is the key whose control list is used here. When it is
                    // absent, nothing is updated.
                    if (info != null && info.ControlsPerAttributeGroup != null && info.ControlsPerAttributeGroup.ContainsKey(AcwRecordMask.All))
                    {
                        IEnumerable<FixtureControlInformation> allControls = info.ControlsPerAttributeGroup[AcwRecordMask.All].Select(stateInfo => stateInfo.ControlInfo);
                        foreach (FixtureControlInformation controlInfo in allControls)
                        {
                            IAttribute fAttribute;
                            if (ContextAttributes.TryGetValue(controlInfo.Id.ToString(), out fAttribute))
                            {
                                // For an attribute that is not an IFixtureAttribute, the cast
                                // gives null and SetAttributeProperties skips it.
                                SetAttributeProperties(fAttribute as IFixtureAttribute, controlInfo);
                            }
                        }
                    }
                }
                catch (FaultException<TitanException> fe)
                {
                    string message = string.Format("Unable to get attributes for {0}. See error log for more info.", contextFixtureHandle.Legend);
                    throw new DrareRiaFixtureException(message, fe);
                }
            }
        }

        /// <summary>
        /// Assigned fixture control information to the fixture attribute object representation
        /// </summary>
        /// <param name="newAttribute">The attribute copy to store the results in</param>
        /// <param name="info">The value returned from DLL</param>
        public void SetAttributeProperties(IFixtureAttribute newAttribute, FixtureControlInformation info)
        {
            if (newAttribute != null)
            {
                // Flag if attribute value is off
                newAttribute.LevelOff = info.ProgrammerLevel.IsOff();
                // Flag if attribute value is fully on
                newAttribute.LevelOn = info.ProgrammerLevel.IsOn();
                // Flag if the fade time comes from the programmer
                newAttribute.FadeInProgrammer = (info.Times.FadeSource & DataSource.Programmer) == DataSource.Programmer;
                // Flag if the delay time comes from the programmer
                newAttribute.DelayInProgrammer = (info.Times.DelaySource & DataSource.Programmer) == DataSource.Programmer;
                // The fade time for the attribute in the programmer
                newAttribute.Fade = info.Times.Fade;
                // The delay time for the attribute in the programmer
                newAttribute.Delay = info.Times.Delay;
                // Flag if the attribute has changed within programmer
                if (Programmers != null)
                {
                    bool inProg = false;
                    bool inABProg = false;
                    Programmers.GetInProgrammerFlags(info.Levels, info.Group, false, out inProg, out inABProg);
                    newAttribute.LevelInContextProgrammer = inProg;
                    newAttribute.LevelInABProgrammer = inABProg;
                }
                else
                {
                    newAttribute.LevelInContextProgrammer = false;
                    newAttribute.LevelInABProgrammer = false;
                }
                // Flag if the attribute has changed within any programmer
                newAttribute.LevelInAnyProgrammer = info.ProgrammerLevel.IsInProgrammer();
                newAttribute.IsEffectBlocked = info.ProgrammerLevel.IsEffectBlocked();
                newAttribute.IsEffectUnblocked = info.ProgrammerLevel.IsEffectUnblocked();
            }
        }

        /// <summary>
        /// Builds a list of menu items for the AttributePairs menu
        /// </summary>
        [MenuAction("AttributePairsMenuList", typeof(MenuItemsSubHandler))]
        public List<MenuItem> AttributePairsMenuList(int pageStride)
        {
            List<MenuItem> tempList = new List<MenuItem>();
            foreach (KeyValuePair<AttributeBankNames, AttributeGroup> entry in ContextAttributeGroups)
            {
                // The inner loop advances i, once per wheel, so each menu item takes pageStride
                // consecutive attributes. The outer loop advances i only when pageStride is zero
                // or less.
                for (int i = 0; i < entry.Value.Count; i += pageStride > 0 ? 0 : 1)
                {
                    AttributeMenuItem menuAttribute = new AttributeMenuItem();
                    menuAttribute.Caption = new MenuCaption(string.Empty);
                    // A pageStride of zero or less gives items with no attributes. Attributes[0]
                    // in the selection handler would then throw.
                    for (int j = 0; j < pageStride; j++)
                    {
                        if (i < entry.Value.Count)
                        {
                            menuAttribute.Caption.Caption = menuAttribute.Caption.Caption + entry.Value.Values[i].Name + "\n";
                            menuAttribute.Attributes.Add(entry.Value.Values[i] as IFixtureAttribute);
                        }
                        else
                        {
                            // A null entry pads the last page to pageStride entries, so wheel
                            // positions line up. MenuAttribute_Selected relies on these nulls to
                            // clear the matching wheels.
                            menuAttribute.Attributes.Add(null);
                        }
                        i++;
                    }
                    menuAttribute.Selected += MenuAttribute_Selected;
                    tempList.Add(menuAttribute);
                }
            }
            return tempList;
        }

        /// <summary>
        /// Builds a list of menu items for the select any wheel attribute menu.
        /// </summary>
        [MenuAction("AttributeMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> AttributeMenuList()
        {
            List<MenuItem> tempList = new List<MenuItem>();
            // To show all controls, use the mask covering every group
            IEnumerable<FixtureControlInformation> allControls = Fixtures.GetFixtureInfo(Selection.ContextFixtureHandle.FixtureId).ControlsPerAttributeGroup[AcwRecordMask.All].Select(info => info.ControlInfo);
            foreach (FixtureControlInformation control in allControls)
            {
                // Show the user friendly name (with spaces) but make the return value without spaces
                MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                item.Tag = control;
                tempList.Add(item);
            }
            return tempList;
        }

        private void MenuAttribute_Selected(object sender, MenuItemSelectedEventArgs e)
        {
            // We need to find the menu attribute that is suitable for the selected wheels
            AttributeMenuItem menuAttribute = sender as AttributeMenuItem;
            if (menuAttribute != null)
            {
                int wheelIndex = 0;
                foreach (IFixtureAttribute attribute in menuAttribute.Attributes)
                {
                    if (attribute != null)
                    {
                        WheelAttributes.AssignAttributeToWheel(wheelIndex, attribute);
                    }
                    else
                    {
                        WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                    }
                    wheelIndex++;
                }
                // Only a non-null first entry moves the selected bank, so a page whose first slot
                // is empty leaves the bank as it was.
                if (menuAttribute.Attributes[0] != null)
                {
                    SelectedAttributeBank = menuAttribute.Attributes[0].Group;
                }
            }
        }

        public List<MenuItem> CurrentAttributeGroupControls(string captionFormatText, MenuMove after)
        {
            List<MenuItem> tempList = new List<MenuItem>();
            AttributeGroup currentGroup;
            // Build a menu list based on the currently selected attribute bank
            if (ContextAttributeGroups.TryGetValue(SelectedAttributeBank, out currentGroup))
            {
                for (int i = 0; i < currentGroup.Count; i++)
                {
                    AttributeMenuItem item = new AttributeMenuItem();
                    item.DisplayStyle = DisplayStyles.Group;
                    string attributeTime = string.Empty;
                    // The time label is empty for elements other than Fade and Delay, so the
                    // caption format must allow an empty second argument.
                    switch (WheelsControlAttribute)
                    {
                        case AttributeElement.Fade:
                            attributeTime = "Fade";
                            break;
                        case AttributeElement.Delay:
                            attributeTime = "Delay";
                            break;
                    }
                    item.Caption = new MenuCaption(string.Format(captionFormatText, currentGroup.Values[i].Name, attributeTime));
                    item.Attributes.Add(currentGroup.Values[i] as IFixtureAttribute);
                    tempList.Add(item);
                }
            }
            return tempList;
        }

        /// <summary>
        /// Gets or sets the currently selected attribute
        /// </summary>
        public AttributeBankNames SelectedAttribute
        {
            get { return selectedAttribute.Value; }
            set { selectedAttribute.Value = value; }
        }

        /// <summary>
        /// Gets or sets the currently selected attribute bank
        /// </summary>
        public AttributeBankNames SelectedAttributeBank
        {
            get { return selectedAttributeBank; }
            set
            {
                if (selectedAttributeBank != value)
                {
                    // Changing bank forces the next wheel increment to create an undo point,
                    // whatever the time since the last wheel move.
                    ForceCreateRestorePoint = true;
                    selectedAttributeBank = value;
                    SelectedAttribute = value;
                    // The published bank index is zero-based, which is one less than the enum
                    // value. The Select*Group actions add one back before casting.
                    Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeBank", (int)selectedAttributeBank - 1);
                    Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeBankName", selectedAttributeBank.ToString());
                    Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeGroupName", AttributeGroup.AcwAttributeMaskFromAttributeGroup(selectedAttributeBank).ToString());
                    Provider.SetProperty("Programmer.Editor.Fixtures.SelectedAttributeGroup", AttributeGroup.AcwAttributeMaskFromAttributeGroup(selectedAttributeBank));
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of attributes in the selected group including all banks.
        /// </summary>
        public int AttributesInSelectedGroup
        {
            get { return Provider.GetPropertyInteger("Programmer.Editor.Fixtures.AttributesInSelectedGroup"); }
            protected set { Provider.SetProperty("Programmer.Editor.Fixtures.AttributesInSelectedGroup", value); }
        }

        /// <summary>
        /// Gets or sets the current number of attributes in the selected attribute bank.
        /// </summary>
        public int AttributesInSelectedBank
        {
            get { return Provider.GetPropertyInteger("Programmer.Editor.Fixtures.AttributesInSelectedBank"); }
            protected set { Provider.SetProperty("Programmer.Editor.Fixtures.AttributesInSelectedBank", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether more attributes exist than can be shown.
        /// </summary>
        public bool MoreAttributesExist
        {
            get { return Provider.GetPropertyBoolean("Programmer.Editor.Fixtures.MoreAttributesExist"); }
            set { Provider.SetProperty("Programmer.Editor.Fixtures.MoreAttributesExist", value); }
        }

        /// <summary>
        /// Checks to see if there are more attributes than it is possible to fint into the current wheel arrangement.
        /// </summary>
        [MenuAction("CheckMoreAttributes", typeof(IndexSelectHandler))]
        public void CheckMoreAttributes(int attributes, int attributesCanBeShown)
        {
            // The message notes more attributes only when they strictly exceed what can be shown.
            // Equal counts fit exactly.
            MoreAttributesExist = attributes > attributesCanBeShown;
        }

        /// <summary>
        /// Updates the attribute bank that is currently selected
        /// </summary>
        public void UpdateAttributeBank()
        {
            if (ContextAttributeGroups.ContainsKey(SelectedAttributeBank))
            {
                AttributeGroup selectedGroup = ContextAttributeGroups[selectedAttributeBank];

                AttributesInSelectedBank = selectedGroup.Count;
                // Locate the previously selected attribute in the group to support host devices where there are more attributes than wheels
                int index = selectedGroup.FindIndexByAttributeId(SelectedAttributeWithinGroup[SelectedAttributeBank]);
                // Cache whether we have assigned the wheel page stride multiple times.
                bool wheelPageStrideAssigned = false;
                // Fill the available wheels
                int wheelIndex = 0;
                int groupIndex = index;
                // Exactly WheelPageStride wheels are visited, so every wheel on the page is either
                // assigned or cleared and no stale attribute remains.
                while (wheelIndex < WheelPageStride)
                {
                    // If we are filling the wheels from the end of the bank, and currently, the index does not fill the wheelPageStride, then we fill from the left.
                    // If the index does fill the wheels from the end of the bank, then it will be caught by the next if statement.
                    // Something like :
                    // [->] [<-] [P1] [P2] [P3] [P4] - when the wheelIndex is < the value set in the F# Screens.
                    bool fillWheelsFromEnd = true;
                    // When WheelAllocation is set (greater than -1), this test is always true: (n
                    // % stride) is always below stride for a positive stride. The result is that
                    // fillWheelsFromEnd is cleared whenever an allocation exists, and the flag
                    // then only holds when no allocation is set.
                    if (WheelAllocation > -1 && ((selectedGroup.Values.Count - index) % WheelPageStride < WheelPageStride))
                    {
                        fillWheelsFromEnd = false;
                    }
                    if (selectedGroup.Values.Count > groupIndex)   // If there are more attributes to display on the wheels
                    {
                        // [<-][P4][P5][P6][P7][P8][P9]
                        // [P4][P5][P6][P7][P8][P9][->]
                        if ((selectedGroup.Values.Count - index < WheelPageStride) && !fillWheelsFromEnd && wheelIndex > 0)   // If it's at the end of the attribute group
                        {
                            // Ensure the number of attributes left is filled to the wheel page stride and we are not filling from the wheels from the end of the group
                            // [-][Pn+2][Pn+1][Pn][Pn-1][Pn-2]
                            // [Pn-1][Pn][Pn-2][Pn+1][Pn-3][Pn+2]
                            WheelAttributes.AssignAttributeToWheel(WheelAllocation, selectedGroup.Values[groupIndex]);
                            // Any wheel other than the allocation wheel is cleared, so the
                            // allocation wheel keeps the attribute last written to it.
                            if (WheelAllocation != wheelIndex)
                            {
                                WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                            }
                            // Once set, this flag stops the empty-slot path below from clearing
                            // the allocation wheel that was just filled.
                            wheelPageStrideAssigned = true;
                        }
                        else
                        {
                            WheelAttributes.AssignAttributeToWheel(wheelIndex, selectedGroup.Values[groupIndex]);
                        }
                    }
                    else    // No more attributes
                    {
                        // After the attributes run out, the allocation wheel is left alone when it
                        // was filled above, and every other wheel is emptied.
                        if (wheelPageStrideAssigned)
                        {
                            if (wheelIndex != WheelAllocation)
                            {
                                WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                            }
                        }
                        else
                        {
                            WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                        }
                    }
                    wheelIndex++;
                    groupIndex++;
                }
            }
            else
            {
                // When there is no group for the selected bank, the count is reported as zero and
                // every wheel on the page is cleared.
                AttributesInSelectedBank = 0;
                for (int wheelIndex = 0; wheelIndex < WheelPageStride; wheelIndex++)
                {
                    WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                }
            }
            // The group total must be recomputed after the bank count, because the selected bank
            // may have changed the group mask.
            UpdateAttributeGroup();
        }

        /// <summary>
        /// Updates the current related attribute bank groups count.
        /// </summary>
        public void UpdateAttributeGroup()
        {
            int attributesInSelectedGroup = 0;
            AttributeGroup currentGroup;
            foreach (AttributeBankNames bankId in AttributeGroup.BanksInGroup(AttributeGroup.AcwAttributeMaskFromAttributeGroup(SelectedAttributeBank)))
            {
                if (ContextAttributeGroups.TryGetValue(bankId, out currentGroup))
                {
                    attributesInSelectedGroup += currentGroup.Count;
                }
            }
            AttributesInSelectedGroup = attributesInSelectedGroup;
        }

        /// <summary>
        /// Assigns specified attributes directly to the wheels.
        /// </summary>
        /// <param name="attributes">The attributes to assign to the wheels.</param>
        [MenuAction("AssignWheelAttributes", typeof(AttributeListHandler))]
        public void AssignWheelAttributes(List<IFixtureAttribute> attributes)
        {
            // This function may be called when changing the displayed attributes via the on screen or encoder wheels.
            history.CreateRestorePoint(AcwRestoreType.ChangeWheelAttributes, null);
            for (int wheelIndex = 0; wheelIndex < WheelPageStride; wheelIndex++)
            {
                // Wheels beyond the list length, and null entries, are cleared. Entries beyond
                // WheelPageStride are ignored, but they are still counted in
                // AttributesInSelectedBank.
                if (wheelIndex >= attributes.Count || attributes[wheelIndex] == null)
                {
                    WheelAttributes.UnassignAttributeFromWheel(wheelIndex);
                }
                else
                {
                    WheelAttributes.AssignAttributeToWheel(wheelIndex, attributes[wheelIndex]);
                }
            }
            AttributesInSelectedBank = attributes.Count;
        }

        /// <summary>
        /// Unassigns specified attributes from the wheels.
        /// </summary>
        /// <param name="attributes">The attributes to unassign from the wheels.</param>
        [MenuAction("UnAssignWheelAttributes", typeof(AttributeListHandler))]
        public void UnAssignWheelAttributes(List<IFixtureAttribute> attributes)
        {
            WheelAttributes.UnAssignWheelAttributes(attributes);
        }

        /// <summary>
        /// Selects an attribute bank based on a control.
        /// </summary>
        /// <param name="controlId">The id of the control whose attribute bank is selected</param>
        [MenuAction("SelectAttributeGroupByControl", typeof(IntStringStringHandler))]
        public void SelectAttributeGroupByControl(int controlId, string wheelPageStride, string wheelAllocation)
        {
            // Get the available wheel allocation property if necessary
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            IAttribute fAttribute;
            // An unknown control id does nothing. The wheel allocation property may still have
            // been updated before the lookup.
            if (ContextAttributes.TryGetValue(controlId.ToString(), out fAttribute))
            {
                // Following a read of the Wheel Allocation property (if present)
                // try to position the available wheel page stride so control is adjacent to the resolved Wheel allocation
                SelectAttributeBank(fAttribute.Group, wheelPageStride, false);
            }
        }

        /// <summary>
        /// Selects an attribute bank.
        /// </summary>
        /// <param name="groupId">An integer representing the select attribute bank</param>
        [MenuAction("SelectAttributeGroupExtended", typeof(IntStringStringHandler))]
        public void SelectAttributeGroup(int groupId, string wheelPageStride, string wheelAllocation)
        {
            // Get the available wheel allocation property if necessary
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            // Following a read of the Wheel Allocation property (if present)
            // try to position the available wheel page stride so the controls of the current group are adjacent to the resolved Wheel allocation
            groupId++;
            SelectAttributeBank((AttributeBankNames)groupId, wheelPageStride, true);
        }

        /// <summary>
        /// Selects an attribute bank.
        /// </summary>
        /// <param name="groupId">An integer representing the select attribute bank</param>
        [MenuAction("SelectAttributeGroup", "Change Attribute Bank")]
        public void SelectAttributeBank(int groupId, string wheelPageStride)
        {
            // This is the same zero-based to enum offset as SelectAttributeGroup uses.
            groupId++;
            SelectAttributeBank((AttributeBankNames)groupId, wheelPageStride, true);
        }

        public void SelectAttributeBank(AttributeBankNames groupId, string wheelPageStride, string wheelAllocation)
        {
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            SelectAttributeBank(groupId, wheelPageStride, true);
        }

        /// <summary>
        /// Selects an attribute bank.
        /// </summary>
        /// <param name="group">An AttributeBankNames value representing the select attribute bank</param>
        [MenuAction("SelectAttributeGroupWithGroup", "Change Attribute Bank")]
        public void SelectAttributeGroupWithGroup(AttributeBankNames group, string wheelPageStride, string wheelAllocation)
        {
            // Get the available wheel allocation property if necessary
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            // Choosing the bank that is already selected cycles through the banks and returns
            // early. In that case the wheel page stride property is not re-read and
            // UpdateAttributeBank is not called from here.
            if (SelectedAttributeBank == group)
            {
                // If wanting to cycle banks by selecting the already selected group, then we iterate the attribute bank.
                CycleAttributeBank(group, WheelPageStride, true, false);
                return;
            }
            // Else, select the attribute bank.
            SelectedAttributeBank = group;
            // Available wheel page stride
            if (!string.IsNullOrEmpty(wheelPageStride))
            {
                WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
            }
            UpdateAttributeBank();
        }

        /// <summary>
        /// Setting toggleIfSelected to false makes a repeat selection of the current bank do
        /// nothing. SelectAttributeGroupByControl uses this, so picking a control in the current
        /// bank does not cycle away from it.
        /// </summary>
        public void SelectAttributeBank(AttributeBankNames groupId, string wheelPageStride, bool toggleIfSelected)
        {
            if (SelectedAttributeBank == groupId)
            {
                // Or if wanting to cycle banks by selecting the already selected group, then we iterate the attribute bank.
                if (toggleIfSelected)
                {
                    CycleAttributeBank(groupId, WheelPageStride, true, false);
                }
            }
            else
            {
                // Else, select the attribute bank.
                SelectedAttributeBank = groupId;
                // Available wheel page stride
                if (!string.IsNullOrEmpty(wheelPageStride))
                {
                    WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
                }
                UpdateAttributeBank();
            }
        }

        /// <summary>
        /// Selects an attribute bank, and works its way through available ones.
        /// </summary>
        /// <param name="group">An integer representing the select attribute group</param>
        [MenuAction("CycleSelectAttributeGroup", "Change Attribute Bank")]
        public void CycleSelectAttributeGroup(int group, string wheelPageStride, string wheelAllocation)
        {
            // Get the available wheel allocation property if necessary
            if (!string.IsNullOrEmpty(wheelAllocation))
            {
                WheelAllocationProperty = Provider.GetProperty(wheelAllocation);
            }
            // This compares the group mask of the current bank with the requested group. When they
            // differ, the first bank of the group is selected and the cycle then steps forward
            // from it.
            if ((int)AttributeGroup.AcwAttributeMaskFromAttributeGroup(SelectedAttributeBank) != group)
            {
                // We need to start the cycle - this function is used by all combinations. This doesn't need to equal wheel page stride!!!
                AttributeBankNames firstOfGroup = AttributeGroup.FirstBankFromGroup((AcwRecordMask)group);
                // This call re-reads wheelAllocation, which was already read at the top of the
                // method.
                SelectAttributeBank(firstOfGroup, wheelPageStride, wheelAllocation);
                // Move to the next available bank in the group
                CycleAttributeBank(firstOfGroup, WheelPageStride, false, true);
                return;
            }
            // The group is already selected - so we check the tens cycle
            CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, true);
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the next one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        [MenuAction("NextAttributeFunction", typeof(IndexHandler))]
        public void NextAttributeFunction(int wheelIndex)
        {
            NextAttributeFunction(wheelIndex, false, false);
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the next one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        [MenuAction("NextAttributeFunctionFast", typeof(IndexHandler))]
        public void NextAttributeFunctionFast(int wheelIndex)
        {
            NextAttributeFunction(wheelIndex, false, true);
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the next one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        /// <param name="ignoreRange">A flag to indicate if the function should be stepped beyond its range</param>
        /// <param name="shiftEnabled">If True, then no action is performed where no fixtrure attribute present but shift enabled.</param>
        public void NextAttributeFunction(int wheelIndex, bool ignoreRange, bool shiftEnabled)
        {
            // Retrieve the attribute for the specified wheel index
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                // Step the fixture attribute forwards if a FixtureAttribute
                IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
                if (fixtureAttribute != null)
                {
                    NextAttributeFunction(fixtureAttribute, ignoreRange);
                    return;
                }
                // Otherwise (ie, is editor attribute) then shift it in the up direction.
                if (shiftEnabled)
                {
                    ShiftAttribute(attribute, false);
                }
            }
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the next one
        /// </summary>
        /// <param name="fixtureAttribute">The fixture attribute to control</param>
        /// <param name="ignoreRange">A flag to indicate if the function should be stepped beyond its range</param>
        public void NextAttributeFunction(IFixtureAttribute fixtureAttribute, bool ignoreRange)
        {
            Selection.StartNewSelection = true;
            FixtureFunction function = fixtureAttribute.SelectedFunction;
            // The function index moves only once the current function reaches the end of its
            // range, unless ignoreRange is set. StartNewSelection is set in either case.
            if (function.EndOfRange() || ignoreRange)
            {
                fixtureAttribute.SelectedFunctionIndex += 1;
            }
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the previous one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        [MenuAction("PreviousAttributeFunction", typeof(IndexHandler))]
        public void PreviousAttributeFunction(int wheelIndex)
        {
            PreviousAttributeFunction(wheelIndex, false, false);
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the previous one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        [MenuAction("PreviousAttributeFunctionFast", typeof(IndexHandler))]
        public void PreviousAttributeFunctionFast(int wheelIndex)
        {
            PreviousAttributeFunction(wheelIndex, false, true);
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the previous one
        /// </summary>
        /// <param name="wheelIndex">The index of the wheel to control</param>
        /// <param name="ignoreRange">A flag to indicate if the function should be stepped beyond its range</param>
        /// <param name="shiftEnabled">If True, then no action is performed where no fixtrure attribute present but shift enabled.</param>
        public void PreviousAttributeFunction(int wheelIndex, bool ignoreRange, bool shiftEnabled)
        {
            // Retrieve the attribute for the specified wheel index
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                // Step the fixture attribute backwards if a FixtureAttribute
                IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
                if (fixtureAttribute != null)
                {
                    PreviousAttributeFunction(fixtureAttribute, ignoreRange);
                    return;
                }
                // Otherwise (ie, is editor attribute) then shift it in the down direction
                if (shiftEnabled)
                {
                    ShiftAttribute(attribute, true);
                }
            }
        }

        /// <summary>
        /// Steps through the attribute functions - progressing to the previous one
        /// </summary>
        /// <param name="fixtureAttribute">The fixture attribute to control</param>
        /// <param name="ignoreRange">A flag to indicate if the function should be stepped beyond its range</param>
        public void PreviousAttributeFunction(IFixtureAttribute fixtureAttribute, bool ignoreRange)
        {
            Selection.StartNewSelection = true;
            FixtureFunction function = fixtureAttribute.SelectedFunction;
            // Stepping back is the mirror rule: it happens only at the start of the range, unless
            // ignoreRange is set.
            if (function.StartOfRange() || ignoreRange)
            {
                fixtureAttribute.SelectedFunctionIndex -= 1;
            }
        }

        /// <summary>
        /// Shifts the specified attribute up or down by 10 units as per 'shift pulls focus' key operation.
        /// </summary>
        /// <param name="attribute">The attributre to shift (note should only be editor attributes not fixture attributes).</param>
        /// <param name="shiftdown">If True, then shift down other wise shift up.</param>
        private void ShiftAttribute(IAttribute attribute, bool shiftdown)
        {
            List<UpdateStoreInfoProperty> newValues = new List<UpdateStoreInfoProperty>();
            // The three rotate attributes change the editor's own rotate property together with
            // the two position axes tied to that axis. Any other id is applied to the physical
            // property of every fixture in fan order.
            switch (attribute.AttributeId)
            {
                case "Programmer.Editor.Fixtures.RotateX":
                    ShiftDoubleMenuProperty(rotateXProperty, shiftdown);
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionZ", "PositionY", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateY":
                    ShiftDoubleMenuProperty(rotateYProperty, shiftdown);
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionX", "PositionZ", newValues);
                    break;
                case "Programmer.Editor.Fixtures.RotateZ":
                    ShiftDoubleMenuProperty(rotateZProperty, shiftdown);
                    ShiftRelatedVisualiserProperties(shiftdown, "PositionX", "PositionY", newValues);
                    break;
                default:
                    // For each fixture that is selected, get the info for creation of the update properties
                    var order = Selection.PatternFilteredSelection.GetHandleOrder();
                    var fanOrder = GetFixtureOrderForFan(order, GroupOptions, SegmentCount, FanModeEnabled);

                    foreach (var location in fanOrder.Fixtures)
                    {
                        FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(location.Id);
                        if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                        {
                            ActionParameter exfValue;
                            // A fixture without that property gives a null value, and the two
                            // casts then skip it.
                            fixtureInfo.PhysicalInfo.TryGetProperty(attribute.AttributeId, out exfValue);
                            MenuProperty<double> doubleProperty = exfValue as MenuProperty<double>;
                            if (doubleProperty != null)
                            {
                                ShiftDoubleMenuProperty(doubleProperty, shiftdown);
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, doubleProperty.Id, doubleProperty.Value));
                            }
                            MenuProperty<bool> boolProperty = exfValue as MenuProperty<bool>;
                            if (boolProperty != null)
                            {
                                NudgeBoolMenuProperty(boolProperty, shiftdown);
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, boolProperty.Id, boolProperty.Value));
                            }
                        }
                    }
                    break;
            }
            // Update the attributes
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties",
                                    new ActionParameter[]
                                    {
                                        new ActionParameter("physicalProperties", newValues),
                                        new ActionParameter("newTransaction", true)
                                    });

            // Update the cache
            Selection.StartNewSelection = true;
        }

        private static void ShiftDoubleMenuProperty(MenuProperty<double> property, bool shiftDown)
        {
            // The shift step is 5 units. Going by the argument order alone, 1 and 10 appear to be
            // limits.
            NudgeDoubleMenuProperty(property, 5.0, 1.0, 10.0, false, shiftDown);
        }

        private void ShiftRelatedVisualiserProperties(bool shiftDown, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            NudgeRelatedVisualiserProperties(linearPropertry1Id, linearPropertry2Id, newValues, 5.0, shiftDown);
        }

        /// <summary>
        /// This function is bound to the Attribute function spin controls
        /// </summary>
        [MenuAction("IncrementAttributeFunction", "Wheel Attribute")]
        public void IncrementAttributeFunction(int wheelIndex, float value, double timeDelta)
        {
            IncrementAttributeFunction(wheelIndex, value, timeDelta, false);
        }

        /// <summary>
        /// This function is bound to the Attribute function spin controls
        /// </summary>
        public void IncrementAttributeFunction(int wheelIndex, float value, double timeDelta, bool shiftEnabled)
        {
            // Retrieve the attribute for the specified wheel index
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            if (attribute != null)
            {
                // In the case of fixture attributes, always increment them.
                IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
                // Fixture attributes are always incremented, while other attributes are skipped
                // when shift is held, because shift then moves them through Next and
                // PreviousAttributeFunction.
                if (fixtureAttribute != null)
                {
                    IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled);
                    return;
                }
                // In the case of other attributes, only increment them if shift pulls focus is not pressed.
                if (!shiftEnabled)
                {
                    IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled);
                }
            }
        }

        public double WheelTimeDeltaToCreateRestorePoint { get; set; }

        protected bool ForceCreateRestorePoint { get; set; }

        public void IncrementAttributeFunction(IAttribute attribute, float value, double timeDelta, bool shiftEnabled)
        {
            // For fixture attributes, increment its stored value by the change amount
            if (attribute is IFixtureAttribute)
            {
                // A new undo point is created when the wheel has been idle longer than the
                // threshold, or when one has been forced, so one continuous turn forms a single
                // undo step.
                if (ForceCreateRestorePoint || timeDelta > WheelTimeDeltaToCreateRestorePoint)
                {
                    ForceCreateRestorePoint = false;
                    history.CreateRestorePoint(AcwRestoreType.Wheel, null);
                }
                // Do the increment
                IncrementAttributeFunction(((IFixtureAttribute)attribute).ControlId, value, timeDelta, shiftEnabled, ActiveFanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            }
            // For flat CPV attributes, increment the attribute normally
            else
            {
                // Apply the fan curve definition ensuring its middle point is up to date
                // Note that this will only kick in for Visualiser related controls.
                FanCurveDefinition fanCurve = ActiveFanCurve;
                // This writes the midpoint into the shared active curve object even when the
                // disabled curve is then chosen.
                fanCurve.MidPoint = midPoint;
                // In Visualiser mode with fan mode off, the disabled-fan curve is used so that all
                // fixtures move alike.
                if (WheelsControlAttribute == AttributeElement.Visualiser && !FanModeEnabled)
                {
                    fanCurve = disabledFanModeFanCurve;
                }
                // Do the increment
                IncrementAttributeFunction(attribute, value, timeDelta, shiftEnabled, fanCurve, shiftEnabled ? SingleWheelRotationTurnCount : 0);
            }
            Selection.StartNewSelection = true;
            Provider.FireEvent("Fixtures.FixtureAtrributeChanged", new ActionParameter[0]);
        }

        private void IncrementAttributeFunction(int controlId, float value, double timeDelta, bool shiftEnabled, FanCurveDefinition fanCurve, int revolutions)
        {
            // Apply the fan curve definition ensuring its middle point is up to date
            fanCurve.MidPoint = midPoint;
            // Pass through to the editor API
            var order = GetFixtureOrderForFan(Selection.PatternFilteredSelection.GetHandleOrder(), GroupOptions, SegmentCount, FanModeEnabled);
            TitanFixtures.IncrementFixtureControlValue(this.Session.ClientId, Programmers.CurrentProgrammerIds, order, controlId, value, timeDelta, true, fanCurve.FanCurve, revolutions, Settings.WheelAccelerationOptions);

            // The last edited control is recorded for all selected fixtures, not only those in the
            // fan order.
            SetLastEditedAttribute(Selection.GetSelectedFixtureIds(), controlId);
        }
    }
}
