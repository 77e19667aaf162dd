/*
 * Keeps the fixture editor's context state in step with the user's selection, the programmer
 * contents and fixture lifecycle events. The constructor wires selection, fixture, programmer and
 * wheel events to handlers in this part, and registers masks, undo, distributed properties and an
 * extra AlignSelection. A context fixture change flows into the ContextFixture setter, which moves
 * the info-client registration and refills attribute groups. A context control change builds a
 * FixtureAttribute and stores it in ContextAttribute, whose setter moves event subscriptions,
 * disposes the replaced fixture attribute and refreshes the exposed attribute info. EditorInUse is
 * worked out again from the programmer's fixture count and cue time, and a menu action steps wheel
 * banks through physical position, orientation and rotate attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.Controllers.Visualiser;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The Fixture Editor is the top level editor used to create fixture specific programmer and programmer groups.
    /// </summary>
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Builds the editor and wires it to its controllers; the masks, undo registration,
        /// distributed properties client and AlignSelection are all set up here, so each instance
        /// registers itself with those controllers once.
        /// </summary>
        public FixtureEditor(
            FixtureController fixtures,
            GroupController groups,
            Editor.Selection.ContextFixtureSelectionEditor selection,
            MaskController maskEditor,
            HistoryController history,
            DistributedPropertiesController distributedProperties,
            PlaybackController playbacks,
            HandleController handles,
            Editor.Selection.FixtureSelectionController selectionController)
            : base(fixtures, selection)
        {
            WheelViewClients = new HashSet<object>();

            this.maskEditor = maskEditor;
            this.groups = groups;
            this.history = history;
            this.Playbacks = playbacks;
            // The wheel attribute editor is given this editor as its owner, and its assignment
            // changes are forwarded through WheelAttributes_WheelAssignmentChanged.
            WheelAttributes = new WheelAttributesEditor(this);
            WheelAttributes.WheelAssignmentChanged += WheelAttributes_WheelAssignmentChanged;

            // The context fixture event is taken from the selection argument, while the context
            // control event is taken from the Selection property.
            selection.ContextFixtureChanged += selection_ContextFixtureChanged;
            Selection.ContextControlChanged += selection_ContextControlChanged;
            AvailableCurveDefinitions = CreateCurveDefinitions();
            RegisterInterfaces();
            // Four masks are registered; only the align mask starts a new selection each time, and
            // the other three use plain binary selection.
            maskEditor.RegisterMask(LocateMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            maskEditor.RegisterMask(AlignMaskId, IpcgbesMask.MaskSelectionModes.BinaryStartNewSelection);
            maskEditor.RegisterMask(OnOffMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            maskEditor.RegisterMask(HighlightMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            // Reset runs before the per-bank attribute entries are filled in below and before the
            // selection and fixture handlers are attached.
            Reset();

            //Initialize the stored selected attribute values
            foreach (AttributeBankNames name in Enum.GetValues(typeof(AttributeBankNames)))
            {
                // Every AttributeBankNames value starts with an empty selected attribute, so each
                // bank has an entry from the start.
                SelectedAttributeWithinGroup.Add(name, string.Empty);
            }

            // Selection and fixture handlers are attached only after Reset and the bank entries,
            // so they see a fully set-up editor.
            Selection.SelectionChanged += Selection_FixtureSelectionChanged;
            fixtures.ProgrammerFixturesChanged += fixtures_ProgrammerFixturesChanged;
            fixtures.FixtureExchanged += fixtures_FixtureExchanged;
            fixtures.TitanFixtureDeleted += fixtures_TitanFixtureDeleted;
            fixtures.OnPixelMapCreated += Fixtures_OnPixelMapCreated;
            Programmers.ABOutputStreamChanged += Programmers_ABModeStateChange;
            history.RegisterUndoController(this);
            WheelTimeDeltaToCreateRestorePoint = 1.0d;
            distributedProperties.RegisterDistributedPropertiesClient(this);
            // The align selection is registered under the same name it is created with,
            // "AlignSelection", so it can be found by that key in the selection controller.
            AlignSelection = new Editor.Selection.FixtureSelectionEditor("AlignSelection", handles, fixtures, history);
            selectionController.RegisterSelection("AlignSelection", AlignSelection);
        }

        #region Overrides

        /// <summary>
        /// Registers this editor as a provider, then registers six named properties and four named
        /// events that the menu system can bind to.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Programmer.Editor.Fixtures.SelectedAttributeBankName");
            Provider.RegisterProperty("Programmer.Editor.Fixtures.SelectedAttributeGroup");
            Provider.RegisterProperty("Programmer.Editor.Fixtures.SelectedAttributeGroupName");
            Provider.RegisterProperty("Programmer.Editor.Fixtures.AttributesInSelectedBank");
            Provider.RegisterProperty("Programmer.Editor.Fixtures.AttributesInSelectedGroup");
            Provider.RegisterProperty("Programmer.Editor.Fixtures.MoreAttributesExist");
            Provider.RegisterEvent("Fixtures.FixtureAtrributeChanged");
            Provider.RegisterEvent("Programmer.Editor.Fixtures.WheelAssignmentChanged");
            Provider.RegisterEvent("Programmer.Editor.Fixtures.AdjustAttributeValue");
            Provider.RegisterEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties");
        }

        // While this is the old style it is also the quickest method for something with a large range of tracked properties
        protected override void RefreshProperties()
        {
            // Raises change notifications for the selected bank and group names so bound menu
            // items read their current values again.
            Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeBank");
            Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeGroup");
        }
        #endregion

        #region Editor In Use Tracking

        /// <summary>
        /// Set this during the long run constructor to indicate that we are not ready to update the editor in use. 
        /// </summary>
        public bool EditorInUse
        {
            // EditorInUse is backed by the editorInUse menu property, so reads and writes go
            // through that property's Value.
            get { return editorInUse.Value; }
            set { editorInUse.Value = value; }
        }

        /// <summary>
        /// A new pixel map can change what the programmer holds, so in-use state is worked out
        /// again from scratch.
        /// </summary>
        private void Fixtures_OnPixelMapCreated(object sender, PixelMapLifecycleEventData e)
        {
            UpdateEditorInUse();
        }

        /// <summary>
        /// A deleted fixture may have been the last one in the programmer, so in-use state is
        /// checked again.
        /// </summary>
        private void fixtures_TitanFixtureDeleted(object sender, EventArgs e)
        {
            UpdateEditorInUse();
        }

        private void fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // Added fixtures mean the programmer holds at least one, so the editor is marked in
            // use without counting; removals or changes with no additions fall back to a full
            // recount.
            if (e.FullSelectionAddedFixtures.Count > 0)
            {
                EditorInUse = true;
            }
            else
            {
                UpdateEditorInUse();
            }
        }

        /// <summary>
        ///  Updates the editor in use property.
        /// </summary>
        private void UpdateEditorInUse()
        {
            // In-use state needs both a TitanProgrammers instance and a valid current programmer;
            // otherwise the editor is marked not in use.
            if (TitanProgrammers != null && Programmers.IsCurrentProgrammerValid())
            {
                var programmer = Programmers.CurrentProgrammerIds;

                // Counts every fixture in the current programmer, found by its programmer ids.
                int countFixtures = TitanProgrammers.GetProgrammerFixtures(programmer).Count();
                // Cue time properties are read from the playback cue named by the programmer's
                // PlaybackId and CueId.
                var sourceProps = new ProgrammerCueTimeSourceProperties(this.CueLibrary.GetPlaybackCue(programmer.PlaybackId, programmer.CueId));
                // In use if the programmer holds any fixture or the cue time is held in the
                // programmer; for example, 0 fixtures but cue time in programmer gives true, and 0
                // fixtures with no cue time gives false.
                EditorInUse = countFixtures > 0 || sourceProps.IsPlaybackCueTimeInProgrammer;
            }
            else
            {
                EditorInUse = false;
            }
        }

        private void fixtures_FixtureExchanged(object sender, EventArgs<IEnumerable<int>> e)
        {
            // Attribute groups are refreshed only when the context fixture and its info exist and
            // its FixtureId is among the exchanged ids; for exchanged ids {3, 7}, a context
            // fixture 7 refreshes and a context fixture 5 does nothing.
            if (null != ContextFixture && null != ContextFixture.Info
                && e.Data.Any(item => item == ContextFixture.Info.FixtureId))
            {
                RefreshAttributeGroupsWithContextFixture();
            }
        }

        #endregion

        #region Selection Tracking

        private void Selection_FixtureSelectionChanged(object sender, EventArgs e)
        {
            // The cached fan order is dropped first because the set of selected fixtures has
            // changed, then the next/previous highlight is updated from the same event.
            InvalidateCachedFanOrder();
            NextPreviousHighlight(e);
        }

        private void selection_ContextFixtureChanged(object sender, EventArgs e)
        {
            // The context fixture is only followed while a wheel view client is attached; with
            // none attached, this editor's ContextFixture keeps its old value.
            if (WheelViewClientAttached)
            {
                ContextFixture = Selection.ContextFixtureHandle;
                RaiseContextFixtureChanged();
                // The current bank is cycled again with the current stride and all flags off, so
                // the wheels pick up the new fixture's attributes, and then the bank is applied.
                CycleAttributeBank(SelectedAttributeBank, WheelPageStride, false, false, false);
                UpdateAttributeBank();
            }
        }

        private void selection_ContextControlChanged(object sender, EventArgs e)
        {
            // Keeps ContextAttribute in step with the selection's context control, and clears it
            // when there is no control.
            Handles.Custom.FixtureControlHandle contextControl = Selection.ContextControl;

            if (null != contextControl)
            {
                IFixtureAttribute contextFixtureAttribute = ContextAttribute as IFixtureAttribute;
                // A new attribute is built only when none is held, or the held one is for a
                // different control or fixture, so reselecting the same control keeps and does not
                // dispose the existing attribute.
                if (null == contextFixtureAttribute
                    || contextFixtureAttribute.ControlId != contextControl.ControlId
                    || contextFixtureAttribute.FixtureId != contextControl.FixtureId)
                {
                    IControlStateInfo info = contextControl.Info;

                    // Missing or FixtureControlStateInfo info is swapped for the entry in the
                    // fixture's ControlMap; if the fixture or the entry is not found, the original
                    // info, possibly null, is used.
                    if (info == null || info is FixtureControlStateInfo)
                    {
                        FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(contextControl.FixtureId);
                        FixtureControlStateInfo fullInfo = null;
                        if (fixtureInfo != null && fixtureInfo.ControlMap.TryGetValue(contextControl.ControlId, out fullInfo))
                        {
                            info = fullInfo;
                        }
                    }

                    // The attribute is built from the control info, tied to the control's fixture
                    // and filled from the fixture and programmer controllers before it is stored,
                    // so the setter's info update sees filled data.
                    FixtureAttribute fixtureAttribute = FixtureAttribute.CreateFromControlInfo(info);
                    fixtureAttribute.FixtureId = contextControl.FixtureId;
                    fixtureAttribute.Fill(Fixtures, Programmers);
                    ContextAttribute = fixtureAttribute;
                }
            }
            else
            {
                ContextAttribute = null;
            }
        }

        /// <summary>
        /// The context fixture handle; setting it moves this editor's info-client registration to
        /// the new handle and rebuilds the name, user number and attribute groups.
        /// </summary>
        public Handles.Custom.FixtureHandle ContextFixture
        {
            get { return contextFixture; }
            set
            {
                // Setting the same handle again does nothing, so registration and attribute groups
                // are not rebuilt.
                if (contextFixture != value)
                {
                    if (contextFixture != null)
                    {
                        // Release old handle
                        contextFixture.DeRegisterInfoClient(this);
                    }

                    contextFixture = value;

                    // Empty name and user number stay in place when the new handle is null or its
                    // info cannot be read.
                    string fixtureName = string.Empty;
                    AcwUserNumber userNumber = AcwUserNumber.Empty;
                    if (contextFixture != null)
                    {
                        // Info is fetched with a synchronous update if stale, so name and user
                        // number come from current data.
                        FixtureStateInfo info = Fixtures.GetInfo(
                            contextFixture,
                            GetInfoOptions.IgnoreForceAsyncUpdate | GetInfoOptions.ForceSyncUpdateOnStale
                        ) as FixtureStateInfo;
                        if (info != null && info.FixtureInfo != null)
                        {
                            // This editor registers as an info client only when the fixture's info
                            // is available.
                            contextFixture.RegisterInfoClient(this);
                            fixtureName = info.ShortName;
                            userNumber = info.FixtureInfo.UserNumber;
                        }
                    }
                    SelectedViewFixtureName = fixtureName;
                    SelectedViewFixtureUserNumber = userNumber;
                    // Attribute groups are refilled for the new handle even when it is null.
                    FillAttributeGroups(contextFixture);
                }
            }
        }

        private void Programmers_ABModeStateChange(object sender, EventArgs e)
        {
            // A change in the AB output stream changes which values apply, so attribute groups are
            // rebuilt for the context fixture.
            RefreshAttributeGroupsWithContextFixture();
        }

        public Handles.Custom.FixtureHandle SelectedViewFixtureHandle
        {
            get { return selectedViewFixtureHandle.Value; }
            set
            {
                // Null and same-value assignments are ignored, so this setter can never clear the
                // handle.
                if (selectedViewFixtureHandle.Value != value && value != null)
                {
                    selectedViewFixtureHandle.Value = value;
                    // Setup our Name and IDs
                    selectedViewFixtureNameProperty.Value = selectedViewFixtureHandle.Value.Info.Model;
                    selectedViewFixtureUserNumber.Value = SelectedViewFixtureHandle.Info.FixtureInfo.UserNumber;
                }
            }
        }

        /// <summary>
        /// Runs on a change of the SelectedViewFixtureHandle menu property and sets the name and
        /// user number again from the handle's info.
        /// </summary>
        [MenuPropertyChanged("SelectedViewFixtureHandle")]
        private void selectedViewFixture_ValueChanged(object sender, EventArgs e)
        {
            // Setup our Name and IDs
            selectedViewFixtureNameProperty.Value = SelectedViewFixtureHandle.Info.Model;
            selectedViewFixtureUserNumber.Value = SelectedViewFixtureHandle.Info.FixtureInfo.UserNumber;
        }

        public string SelectedViewFixtureName
        {
            get { return selectedViewFixtureNameProperty.Value; }
            set { selectedViewFixtureNameProperty.Value = value; }
        }

        public AcwUserNumber SelectedViewFixtureUserNumber
        {
            get { return selectedViewFixtureUserNumber.Value; }
            set { selectedViewFixtureUserNumber.Value = value; }
        }

        public AttributeElement WheelsControlAttribute
        {
            get { return wheelsControlAttribute.Value; }
            set { wheelsControlAttribute.Value = value; }
        }

        /// <summary>
        /// Parses an AttributeElement name and sets it as the wheels control attribute.
        /// </summary>
        [MenuAction("SetWheelsControlAttribute")]
        public void SetWheelsControlAttribute(string attributeString)
        {
            AttributeElement attributeElement;
            // The TryParse result is not checked; when parsing fails the out value is the enum's
            // default, and that value is assigned.
            Enum.TryParse(attributeString, out attributeElement);
            WheelsControlAttribute = attributeElement;
        }


        [MenuPropertyChanged("WheelsControlAttribute")]
        private void WheelsControlAttributeChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            if (args != null)
            {
                // Attribute groups are rebuilt only when the change moves into or out of
                // Visualiser; a change between two other elements leaves them as they are.
                if ((AttributeElement)args.OldValue == AttributeElement.Visualiser || (AttributeElement)args.NewValue == AttributeElement.Visualiser)
                {
                    RefreshAttributeGroupsWithContextFixture();
                }
            }
        }

        public FixtureActions EditPhysicalFixturesMode
        {
            get { return editPhysicalFixturesMode.Value; }
            set { editPhysicalFixturesMode.Value = value; }
        }

        [MenuPropertyChanged("EditPhysicalFixturesMode")]
        private void EditPhysicalFixturesModeChanged(object sender, EventArgs e)
        {
            // Records that the mode changed since the last bank step;
            // SetAttributeBankForPhysicalFixturesMode reads this flag and clears it at its end.
            editPhysicalFixturesModeChanged = true;
        }

        /// <summary>
        /// Picks the attribute bank and a target attribute for the current physical fixture mode,
        /// applies the bank, then cycles bank pages until the target is on the wheels.
        /// </summary>
        [MenuAction("SetAttributeBankForPhysicalFixturesMode")]
        public void SetAttributeBankForPhysicalFixturesMode(string wheelPageStride, bool wingWheelsEnabled)
        {

            // An empty stride name keeps the current WheelPageStrideProperty.
            if (!string.IsNullOrEmpty(wheelPageStride))
            {
                WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
            }

            // The wheels are switched to the visualiser and fan mode is turned off before any bank
            // is chosen.
            WheelsControlAttribute = AttributeElement.Visualiser;
            FanModeEnabled = false;
            string attributeIdPathToFind = string.Empty;
            switch (EditPhysicalFixturesMode)
            {
                case FixtureActions.Move:
                case FixtureActions.None:
                    // Coming from any bank other than Position or Orientation always starts at
                    // Position with PositionX.
                    if (SelectedAttributeBank != AttributeBankNames.Position && SelectedAttributeBank != AttributeBankNames.Orientation)
                    {
                        attributeIdPathToFind = "PositionX";
                        SelectedAttributeBank = AttributeBankNames.Position;
                    }

                    // Only progess to the next Bank if the wheel asssignment has NOT been changed since the previous click
                    // This implies the user wants to 'forward space' their wheel assignments
                    else if (!editPhysicalFixturesModeChanged)
                    {
                        // With a stride of 2 each click moves to the next step after whichever
                        // attribute is now on the wheels, in the order PositionX, PositionZ,
                        // OrientationX, OrientationZ, then back to PositionX; for example,
                        // PositionZ on the wheels gives OrientationX in the Orientation bank.
                        if (WheelPageStride == 2)
                        {
                            if (WheelAttributes.IsAttributteInCurrentWheelAssignement("PositionX"))
                            {
                                attributeIdPathToFind = "PositionZ";
                                SelectedAttributeBank = AttributeBankNames.Position;
                            }
                            else if (WheelAttributes.IsAttributteInCurrentWheelAssignement("PositionZ"))
                            {
                                attributeIdPathToFind = "OrientationX";
                                SelectedAttributeBank = AttributeBankNames.Orientation;
                            }
                            else if (WheelAttributes.IsAttributteInCurrentWheelAssignement("OrientationX"))
                            {
                                attributeIdPathToFind = "OrientationZ";
                                SelectedAttributeBank = AttributeBankNames.Orientation;
                            }
                            else
                            {
                                attributeIdPathToFind = "PositionX";
                                SelectedAttributeBank = AttributeBankNames.Position;
                            }
                        }
                        else
                        {
                            // if wheel page stride is 4, we alternate between Position and Orientation instead, as Use Angles+OrientationZ already displayed in wheel 3
                            if (SelectedAttributeBank == AttributeBankNames.Position)
                            {
                                attributeIdPathToFind = "OrientationX";
                                SelectedAttributeBank = AttributeBankNames.Orientation;
                            }
                            else  // SelectedAttributeBank == AttributeBankNames.Orientation
                            {
                                attributeIdPathToFind = "PositionX";
                                SelectedAttributeBank = AttributeBankNames.Position;
                            }
                        }
                    }
                    break;
                case FixtureActions.Rotate:
                    // With wing wheels RotateX is always the target; without them each click swaps
                    // between RotateX and RotateZ, based on whether RotateX is on the wheels now.
                    SelectedAttributeBank = AttributeBankNames.Rotate;
                    if (wingWheelsEnabled)
                    {
                        attributeIdPathToFind = "Programmer.Editor.Fixtures.RotateX";
                    }
                    else
                    {
                        if (WheelAttributes.IsAttributteInCurrentWheelAssignement("Programmer.Editor.Fixtures.RotateX"))
                        {
                            attributeIdPathToFind = "Programmer.Editor.Fixtures.RotateZ";
                        }
                        else
                        {
                            attributeIdPathToFind = "Programmer.Editor.Fixtures.RotateX";
                        }
                    }
                    break;
            }
            // Any mode not handled above leaves the target empty and the bank unchanged, and the
            // bank is applied either way.
            UpdateAttributeBank();
            // The bank is cycled forward with the first flag set and applied again, at most four
            // times, stopping as soon as the target is on the wheels; if it is not found by the
            // fourth cycle, the wheels stay on that page.
            if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeIdPathToFind))
            {
                CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, false, false);
                UpdateAttributeBank();
                if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeIdPathToFind))
                {
                    CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, false, false);
                    UpdateAttributeBank();
                    if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeIdPathToFind))
                    {
                        CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, false, false);
                        UpdateAttributeBank();
                        if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeIdPathToFind))
                        {
                            CycleAttributeBank(SelectedAttributeBank, WheelPageStride, true, false, false);
                            UpdateAttributeBank();
                        }
                    }
                }
            }
            // The flag is cleared so the next click with no mode change steps forward instead of
            // starting over.
            editPhysicalFixturesModeChanged = false;
        }

        [MenuAction("SetContextAttributeFromWheelIndex", AcceptedParameterType = typeof(IntHandler))]
        public void SetContextAttributeFromWheelIndex(int wheelIndex)
        {
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            // Wheels with no attribute or no selected function are ignored and CurrentWheel is
            // left unchanged.
            if (attribute != null && attribute.SelectedFunction != null)
            {
                CurrentWheel = wheelIndex;
                IFixtureAttribute fixtureAttribute = attribute as IFixtureAttribute;
                // A fixture attribute is selected through the selection by control id and fixture
                // handle, not set directly; any other attribute is set as the context attribute
                // directly.
                if (fixtureAttribute != null)
                {
                    Selection.SetSelectedControl(fixtureAttribute.ControlId);
                    Selection.ContextFixtureHandle = Fixtures.GetFixtureHandle(fixtureAttribute.FixtureId);
                }
                else
                {
                    ContextAttribute = attribute;
                }
            }
        }

        [MenuAction("SetContextAttributeFromId", AcceptedParameterType = typeof(IntHandler))]
        public void SetContextAttributeFromId(int attributeId)
        {
            // Selects the control by id on the context selection; ContextAttribute is only rebuilt
            // through the selection's context control handler.
            Selection.SetSelectedControl(attributeId);
        }

        [MenuAction("HasAttribute")]
        public bool HasAttribute(int controlId)
        {
            // True when any fixture attribute among the context attributes has the given control
            // id; non-fixture attributes are never matched.
            return ContextAttributes.Values
                .OfType<IFixtureAttribute>()
                .Any(item => item.ControlId == controlId);
        }

        [MenuAction("WheelHasAttribute", AcceptedParameterType = typeof(TestIntHandler))]
        public bool WheelHasAttribute(int wheelIndex)
        {
            IAttribute attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);
            // Uses the same test as SetContextAttributeFromWheelIndex, so it is true exactly when
            // that action would act on the wheel.
            return attribute != null && attribute.SelectedFunction != null;
        }

        /// <summary>
        /// The context attribute; the setter unhooks and disposes a replaced fixture attribute, so
        /// this editor owns any fixture attribute it holds.
        /// </summary>
        public IAttribute ContextAttribute
        {
            get { return contextAttribute; }
            private set
            {
                // Setting the same attribute again does nothing, so it is not disposed and its
                // handlers are not attached twice.
                if (contextAttribute != value)
                {
                    if (contextAttribute != null)
                    {
                        // We don't know what type of attribute we have stored in the variable so we may need to deregister event handlers that are used for Fixture Attributes
                        IFixtureAttribute contextFixtureAttribute = contextAttribute as IFixtureAttribute;
                        if (contextFixtureAttribute != null)
                        {
                            contextFixtureAttribute.SelectedFunctionChanged -= ContextAttribute_SelectedFunctionChanged;
                            contextFixtureAttribute.ProgrammerChanged -= ContextAttribute_ProgrammerChanged;
                            contextFixtureAttribute.Dispose();
                        }

                        // ValueChanged is unhooked for every attribute type, while only fixture
                        // attributes had the function and programmer handlers attached.
                        contextAttribute.ValueChanged -= ContextAttribute_RangeValueChanged;
                    }
                    contextAttribute = value;
                    if (contextAttribute != null)
                    {
                        IFixtureAttribute contextFixtureAttribute = contextAttribute as IFixtureAttribute;
                        if (contextFixtureAttribute != null)
                        {
                            contextFixtureAttribute.SelectedFunctionChanged += ContextAttribute_SelectedFunctionChanged;
                            contextFixtureAttribute.ProgrammerChanged += ContextAttribute_ProgrammerChanged;
                        }
                        contextAttribute.ValueChanged += ContextAttribute_RangeValueChanged;
                    }

                    // The exposed ContextAttribute properties are refreshed after every change,
                    // including a change to null.
                    UpdateContextAttributeInfo();
                }
            }
        }

        public int CurrentWheel
        {
            get { return currentWheel.Value; }
            set { currentWheel.Value = value; }
        }

        public int ContextAttributeId
        {
            get { return contextAttributeId.Value; }
            private set { contextAttributeId.Value = value; }
        }

        public string ContextAttributeAttributeId
        {
            get { return contextAttributeAttributeId.Value; }
            private set { contextAttributeAttributeId.Value = value; }
        }

        public string ContextAttributeValue
        {
            get { return contextAttributeValue.Value; }
            // Unlike the other context properties, the value is set with System author credentials
            // and not through a plain Value assignment.
            private set { contextAttributeValue.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.System); }
        }

        public string ContextAttributeDescription
        {
            get { return contextAttributeDescription.Value; }
            private set { contextAttributeDescription.Value = value; }
        }

        public FixtureFunctionTypes ContextAttributeFunctionType
        {
            get { return contextAttributeFunctionType.Value; }
            private set { contextAttributeFunctionType.Value = value; }
        }

        public int ContextAttributeFunctionId
        {
            get { return contextAttributeFunctionId.Value; }
            private set { contextAttributeFunctionId.Value = value; }
        }

        public bool ContextAttributeInProgrammer
        {
            get { return contextAttributeInProgrammer.Value; }
            private set { contextAttributeInProgrammer.Value = value; }
        }

        public bool ContextAttributeIsOff
        {
            get { return contextAttributeIsOff.Value; }
            private set { contextAttributeIsOff.Value = value; }
        }

        public bool ContextAttributeIsOn
        {
            get { return contextAttributeIsOn.Value; }
            private set { contextAttributeIsOn.Value = value; }
        }

        public bool ContextAttributeIsFrozen
        {
            get { return contextAttributeIsFrozen.Value; }
            private set { contextAttributeIsFrozen.Value = value; }
        }

        #endregion
    }
}
