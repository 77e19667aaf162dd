/*
 * Keeps a programmer fixture editor's menu-bound state in step with the fixture selection, the
 * context fixture and the context attribute. The constructor stores the controllers, registers
 * masks, provider names, the undo controller and an align selection, and subscribes to selection,
 * fixture and programmer events. Those events flow into handlers that recompute EditorInUse, move
 * ContextFixture, or rebuild ContextAttribute. The ContextFixture and ContextAttribute setters own
 * the handoff: each detaches from the old object, attaches to the new one and refreshes the
 * dependent display properties. SetAttributeBankForPhysicalFixturesMode forces the Position bank
 * and pages through it until a chosen attribute is on the wheels.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Faders;
using Weltezo.Menus;
using Weltezo.Menus.Method;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Command;
using Weltezo.Titan.Controllers.Database;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.FixtureOutput;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Fixtures;
using Weltezo.Titan.Model;
using Weltezo.Titan.Model.Patch;
using Weltezo.Titan.Model.Chains;
using Weltezo.Titan.Model.Filters;
using Weltezo.Titan.Model.Groups;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Model.Definitions;
using Weltezo.Titan.Model.Programmer;
using Weltezo.Titan.Model.Variables;
using Weltezo.Titan.Model.Working;
using Weltezo.Window;
using Weltezo.Titan.Controllers.Maths;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Remote;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Programmer.Editors;
using Weltezo.Titan.Controllers.Timing;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Timing.Playback;
using Weltezo.Titan.Controllers.Programmer.CueTiming;
using Weltezo.Acw.Titan.Clients;
#endregion using

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Setup runs in a fixed order: it stores the controllers, builds the wheel attribute
        /// editor, hooks the context fixture and context control events, builds curve definitions,
        /// registers provider names and masks, and calls Reset. It then seeds one empty entry per
        /// AttributeBankNames value, hooks the selection, fixture and AB-mode events, registers
        /// with history and distributed properties, and finally creates and registers the align
        /// selection.
        /// </summary>
        public FixtureEditor(FixtureController fixtures,
                             GroupController groups,
                             ContextFixtureSelectionEditor selection,
                             MaskController maskEditor,
                             HistoryController history, 
                             DistributedPropertiesController distributedProperties,
                             PlaybackController playbacks,
                             HandleController handles,
                             FixtureSelectionController selectionController) : base(fixtures, selection)
        {
            this.maskEditor = maskEditor;
            this.groups = groups;
            this.history = history;
            this.Playbacks = playbacks;

            

            // Created before any event subscription below, so it already exists when the first
            // handler fires.
            WheelAttributes = new WheelAttributesEditor(this);

            selection.ContextFixtureChanged += new EventHandler(selection_ContextFixtureChanged);
            Selection.ContextControlChanged += new EventHandler(selection_ContextControlChanged);

            AvailableCurveDefinitions = CreateCurveDefinitions();

            RegisterInterfaces();

            // Of the four masks, only Align uses the start-new-selection mode; the other three use
            // plain Binary.
            maskEditor.RegisterMask(LocateMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            maskEditor.RegisterMask(AlignMaskId, IpcgbesMask.MaskSelectionModes.BinaryStartNewSelection);
            maskEditor.RegisterMask(OnOffMaskId, IpcgbesMask.MaskSelectionModes.Binary);
            maskEditor.RegisterMask(HighlightMaskId, IpcgbesMask.MaskSelectionModes.Binary);

            Reset();

            // Adds one entry per value of AttributeBankNames, each starting as an empty string, so
            // a later lookup by any bank value finds a key.
            foreach (AttributeBankNames ABN in Enum.GetValues(typeof(AttributeBankNames)))
            {
                SelectedAttributeWithinGroup.Add(ABN, string.Empty);
            }

            Selection.SelectionChanged += new EventHandler<FixtureSelectionChangedEventArgs>(Selection_FixtureSelectionChanged);

            fixtures.ProgrammerFixturesChanged += new EventHandler<FixtureSelectionChangedEventArgs>(fixtures_ProgrammerFixturesChanged);
            fixtures.FixtureExchanged += new EventHandler<Titan.Controllers.Handles.EventArgs<IEnumerable<int>>>(fixtures_FixtureExchanged);
            fixtures.TitanFixtureDeleted += new EventHandler(fixtures_TitanFixtureDeleted);
            Programmers.ABModeStateChange += new EventHandler(Programmers_ABModeStateChange);

            // Passes this instance to the history controller, which matches the IUndoController
            // part of the class declaration.
            history.RegisterUndoController(this);

            WheelTimeDeltaToCreateRestorePoint = 1.0;

            distributedProperties.RegisterDistributedPropertiesClient(this);

            // The same "AlignSelection" name is used to build the editor and to register it with
            // the selection controller.
            AlignSelection = new FixtureSelectionEditor("AlignSelection", handles, fixtures, history);
            
            selectionController.RegisterSelection("AlignSelection", AlignSelection);
        }

        /// <summary>
        /// Registers this object as a provider, then seven property names and four event names.
        /// These are plain string keys, so anything that reads or raises them must use exactly the
        /// same text.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Programmer.Editor.Fixtures.SelectedAttributeBank");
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

        /// <summary>
        /// Only the bank and group change events are fired here. The bank name, group name and
        /// attribute-list properties registered above are not fired by this method.
        /// </summary>
        protected override void RefreshProperties()
        {
            Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeBank");
            Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeGroup");
        }

        #region Active

        /// <summary>
        /// Starts false. It is set true when fixtures are added, and recomputed by
        /// UpdateEditorInUse when fixtures are deleted or the change adds none.
        /// </summary>
        private MenuProperty<bool> editorInUse = new MenuProperty<bool>(false);
        public bool EditorInUse
        {
            get
            {
                return editorInUse.Value;
            }
            set
            {
                editorInUse.Value = value;
            }
        }

        /// <summary>
        /// A deleted fixture can empty the programmer, so the in-use state is recomputed rather
        /// than left as it was.
        /// </summary>
        void fixtures_TitanFixtureDeleted(object sender, EventArgs e)
        {
            UpdateEditorInUse();
        }

        /// <summary>
        /// Takes a shortcut when fixtures are added: any fixture added to the full selection makes
        /// the editor in use without querying the programmer. Any other change, such as a removal,
        /// falls through to a full recompute. For example, adding three fixtures sets true at once;
        /// removing the last fixture recomputes and gives false unless the cue time flag holds.
        /// </summary>
        void fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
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
        /// In use means a valid current programmer that holds at least one fixture or has the
        /// playback cue time in the programmer. It gives false when TitanProgrammers is null or the
        /// current programmer is not valid.
        /// </summary>
        private void UpdateEditorInUse()
        {
            if (TitanProgrammers != null && Programmers.IsCurrentProgrammerValid())
            {
                AcwProgrammerIdPair ProgrammerId = Programmers.CurrentProgrammerIds;
                // Count() walks the whole fixture sequence, even though only a non-zero count
                // matters.
                int Count = TitanProgrammers.GetProgrammerFixtures(ProgrammerId).Count();
                var playbackCueInformation = this.CueLibrary.GetPlaybackCue(ProgrammerId.PlaybackId, ProgrammerId.CueId);
                // The cue looked up by the current programmer's playback and cue ids feeds the
                // second half of the in-use test.
                ProgrammerCueTimeSourceProperties SourceProperties = new ProgrammerCueTimeSourceProperties(playbackCueInformation);

                EditorInUse = Count > 0 || SourceProperties.IsPlaybackCueTimeInProgrammer;

            }
            else
            {
                EditorInUse = false;
            }
        }

        /// <summary>
        /// Refreshes attribute groups only when the exchanged ids include the context fixture's id.
        /// With no context fixture, or no info for it, the event is ignored.
        /// </summary>
        void fixtures_FixtureExchanged(object sender, Titan.Controllers.Handles.EventArgs<System.Collections.Generic.IEnumerable<int>> e)
        {
            if (ContextFixture != null && ContextFixture.Info != null)
            {
                if (e.Data.Any(item => item == ContextFixture.Info.FixtureId))
                {
                    RefreshAttributeGroupsWithContextFixture();
                }
            }
        }

        /// <summary>
        /// Drops the cached fan order on every selection change, before the highlight step runs.
        /// </summary>
        private void Selection_FixtureSelectionChanged(object sender, EventArgs e)
        {
            InvalidateCachedFanOrder();
            NextPreviousHighlight(e);
        }

        /// <summary>
        /// Ignored while no wheel view client is attached. ContextFixture then keeps its old value
        /// until a later change event arrives with a client attached.
        /// </summary>
        private void selection_ContextFixtureChanged(object sender, EventArgs e)
        {
            if (WheelViewClientAttached)
            {
                // Assigning here runs the ContextFixture setter, which moves the info-client
                // registration and refills the attribute groups before the event is raised and the
                // bank is updated.
                ContextFixture = Selection.ContextFixtureHandle;

                RaiseContextFixtureChanged();

                UpdateAttributeBank();
            }
        }

        /// <summary>
        /// Rebuilds ContextAttribute from the selection's context control. A null control clears
        /// the attribute, and a control that matches the current fixture attribute is left alone.
        /// </summary>
        private void selection_ContextControlChanged(object sender, EventArgs e)
        {
            FixtureControlHandle ctrl = Selection.ContextControl;

            if (ctrl != null)
            {
                IFixtureAttribute attribute = ContextAttribute as IFixtureAttribute;

                // Rebuilds when the current attribute is not a fixture attribute, or when its
                // control id or fixture id differs. For example, with an attribute for fixture 5
                // control 12, a new control on fixture 5 control 12 does nothing, while fixture 6
                // control 12 rebuilds.
                if (attribute == null || attribute.ControlId != ctrl.ControlId || attribute.FixtureId != ctrl.FixtureId)
                {
                    IControlStateInfo controlInfo = ctrl.Info;

                    // Only null or fixture-control info is replaced from the fixture's ControlMap.
                    // Any other info type goes to CreateFromControlInfo unchanged.
                    if (controlInfo is FixtureControlStateInfo || controlInfo == null)
                    {
                        FixtureStateInfo fixtureInfo = Fixtures.GetFixtureInfo(ctrl.FixtureId);
                        FixtureControlStateInfo fixtureControlInfo = null;

                        // If the fixture info or the map entry is missing, controlInfo keeps its
                        // earlier value, which can still be null.
                        if (fixtureInfo != null && fixtureInfo.ControlMap.TryGetValue(ctrl.ControlId, out fixtureControlInfo))
                        {
                            controlInfo = fixtureControlInfo;
                        }
                    }

                    FixtureAttribute fixtureAttribute = FixtureAttribute.CreateFromControlInfo(controlInfo);
                    // The fixture id is taken from the control, not from the info, and it is set
                    // before Fill runs.
                    fixtureAttribute.FixtureId = ctrl.FixtureId;

                    fixtureAttribute.Fill(Fixtures, this.Programmers);

                    // Assigning through the setter disposes the previous fixture attribute and
                    // moves the event subscriptions to this one.
                    this.ContextAttribute = fixtureAttribute;
                }
               
            }
            else
            {
                ContextAttribute = null;
            }
        }

        #endregion Active

        #region SelectedViewFixture

        private FixtureHandle contextFixture;
        public FixtureHandle ContextFixture
        {
            get
            {
                return contextFixture;
            }
            // Assigning the same handle does nothing. Otherwise the old handle is deregistered as
            // an info client before the switch. The new handle is registered only when its info
            // and FixtureInfo are both present. The name and user number fall back to empty when
            // the handle is null or has no info. FillAttributeGroups runs with the new handle even
            // when it is null.
            set
            {
                if (contextFixture != value)
                {
                    if (contextFixture != null)
                    {
                        contextFixture.DeRegisterInfoClient(this);
                    }

                    contextFixture = value;

                    string newName = string.Empty;
                    AcwUserNumber newUserNumber = AcwUserNumber.Empty;

                    if (contextFixture != null)
                    {
                        // Forces a synchronous update when the cached info is stale, so the name
                        // and user number read below are current.
                        FixtureStateInfo fixtureInfo = Fixtures.GetInfo(contextFixture, GetInfoOptions.IgnoreForceAsyncUpdate | GetInfoOptions.ForceSyncUpdateOnStale) as FixtureStateInfo;

                        if (fixtureInfo != null && fixtureInfo.FixtureInfo != null)
                        {
                            contextFixture.RegisterInfoClient(this);

                            newName = fixtureInfo.ShortName;
                            newUserNumber = fixtureInfo.FixtureInfo.UserNumber;
                        }
                    }


                    SelectedViewFixtureName = newName;
                    SelectedViewFixtureUserNumber = newUserNumber;

                    FillAttributeGroups(contextFixture);
                }
            }
        }


        /// <summary>
        /// Switching AB mode changes which programmer is in context, so the groups are rebuilt for
        /// the current context fixture.
        /// </summary>
        void Programmers_ABModeStateChange(object sender, EventArgs e)
        {
            RefreshAttributeGroupsWithContextFixture();
        }

        #region SelectedViewFixtureHandle

        /// <summary>
        /// Holds the view fixture handle, which starts as null.
        /// </summary>
        private MenuProperty<FixtureHandle> selectedViewFixtureHandle = new MenuProperty<FixtureHandle>(null);

        public FixtureHandle SelectedViewFixtureHandle
        {
            get
            {
                return selectedViewFixtureHandle.Value;
            }
            // Null values and the current value are both ignored. On a change, the model name and
            // user number are copied from the new handle's info.
            set
            {
                if (selectedViewFixtureHandle.Value != value && value != null)
                {
                    selectedViewFixtureHandle.Value = value;
                    // This stores the model name in the same property that the ContextFixture
                    // setter fills with the short name, so whichever of the two ran last decides
                    // the text shown.
                    selectedViewFixtureNameProperty.Value = selectedViewFixtureHandle.Value.Info.Model;
                    selectedViewFixtureUserNumber.Value = SelectedViewFixtureHandle.Info.FixtureInfo.UserNumber;
                }
            }
        }


        /// <summary>
        /// Repeats the setter's copy of the model name and user number. It reads Info and
        /// FixtureInfo directly, so it expects a handle that has info.
        /// </summary>
        [MenuPropertyChanged("SelectedViewFixtureHandle")]
        private void selectedViewFixture_ValueChanged(object sender, EventArgs e)
        {
            selectedViewFixtureNameProperty.Value = SelectedViewFixtureHandle.Info.Model;
            selectedViewFixtureUserNumber.Value = SelectedViewFixtureHandle.Info.FixtureInfo.UserNumber;
        }
        #endregion SelectedViewFixtureHandle

        #region SelectedViewFixtureNameProperty

        /// <summary>
        /// Shared storage for the displayed fixture name, written by both the ContextFixture setter
        /// and the SelectedViewFixtureHandle paths.
        /// </summary>
        private MenuProperty<String> selectedViewFixtureNameProperty = new MenuProperty<String>(String.Empty);

        public string SelectedViewFixtureName
        {
            get
            {
                return selectedViewFixtureNameProperty.Value;
            }
            set
            {
                selectedViewFixtureNameProperty.Value = value;
            }
        }
        #endregion SelectedViewFixtureNameProperty

        #region SelectedViewFixtureUserNumber

        /// <summary>
        /// Starts as AcwUserNumber.Empty and is reset to it whenever the context fixture has no
        /// info.
        /// </summary>
        private MenuProperty<AcwUserNumber> selectedViewFixtureUserNumber = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty);
        public AcwUserNumber SelectedViewFixtureUserNumber
        {
            get
            {
                return selectedViewFixtureUserNumber.Value;
            }
            set
            {
                selectedViewFixtureUserNumber.Value = value;
            }
        }
        #endregion SelectedViewFixtureUserNumber

        #endregion SelectedViewFixture

        #region WheelsControlAttribute

        /// <summary>
        /// The wheel element starts at Level. SetAttributeBankForPhysicalFixturesMode sets it to
        /// Visualiser.
        /// </summary>
        private MenuProperty<AttributeElement> wheelsControlAttribute = new MenuProperty<AttributeElement>(AttributeElement.Level);
        public AttributeElement WheelsControlAttribute
        {
            get
            {
                return wheelsControlAttribute.Value;
            }
            set
            {
                wheelsControlAttribute.Value = value;
            }
        }

        /// <summary>
        /// Refreshes attribute groups only on a change into or out of Visualiser. A change between
        /// two other elements does nothing, and so does an event that is not
        /// ActionParameterChangedEventArgs.
        /// </summary>
        [MenuPropertyChanged("WheelsControlAttribute")]
        private void WheelsControlAttributeChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;

            if (args != null)
            {
                if ((AttributeElement)args.OldValue == AttributeElement.Visualiser ||
                    (AttributeElement)args.NewValue == AttributeElement.Visualiser)
                {
                    RefreshAttributeGroupsWithContextFixture();
                }
            }
        }

        #endregion WheelsControlAttribute

        #region PhysicalFixtures

        /// <summary>
        /// Property which indicates the mode of manipulating physical fixtures.
        /// </summary>
        #region EditPhysicalFixturesMode
        MenuProperty<FixtureActions> editPhysicalFixturesMode = new MenuProperty<FixtureActions>(FixtureActions.None);

        public FixtureActions EditPhysicalFixturesMode
        {
            get
            {
                return editPhysicalFixturesMode.Value;
            }
            set
            {
                editPhysicalFixturesMode.Value = value;
            }
        }

        /// <summary>
        /// Set when the mode changes or when the method below switches the bank into Position. It
        /// is cleared at the end of that method, so only the first call after such a change starts
        /// again at PositionX.
        /// </summary>
        bool editPhysicalFixturesModeChanged = false;

        [MenuPropertyChanged("EditPhysicalFixturesMode")]
        private void EditPhysicalFixturesModeChanged(object sender, EventArgs e)
        {
            editPhysicalFixturesModeChanged = true;
        }

        /// <summary>
        /// Puts the wheels into Visualiser with fan mode off and the Position bank selected. It
        /// picks the next attribute for the current physical-fixture mode, then pages the bank
        /// forward until that attribute is on the wheels, up to four pages.
        /// </summary>
        [MenuAction("SetAttributeBankForPhysicalFixturesMode")]
        public void SetAttributeBankForPhysicalFixturesMode(string wheelPageStride, bool wingWheelsEnabled)
        {
            // An empty or null name leaves WheelPageStrideProperty unchanged.
            if (!string.IsNullOrEmpty(wheelPageStride))
            {
                WheelPageStrideProperty = Provider.GetProperty(wheelPageStride);
            }

            WheelsControlAttribute = AttributeElement.Visualiser;
            FanModeEnabled = false;

            // Checked before the assignment below, because that assignment would hide a real bank
            // switch.
            if (SelectedAttributeBank != AttributeBankNames.Position)
            {
                editPhysicalFixturesModeChanged = true;
            }

            SelectedAttributeBank = AttributeBankNames.Position;

            UpdateAttributeBank();

            string attributeToSelect = string.Empty;

            // Move and Scale cycle between attributes. After a mode or bank change they start at
            // PositionX. With a stride of 2 the order is PositionX, then PositionZ, then
            // OrientationY, then back to PositionX. With any other stride, PositionX and
            // OrientationX alternate. For example, stride 2 with PositionX on the wheels selects
            // PositionZ.
            switch (EditPhysicalFixturesMode)
            {
                case FixtureActions.Move:
                case FixtureActions.Scale:
                    if (editPhysicalFixturesModeChanged)
                    {
                        attributeToSelect = "PositionX";
                    }
                    else if (WheelPageStride == 2)
                    {
                        if (WheelAttributes.IsAttributteInCurrentWheelAssignement("PositionX"))
                        {
                            attributeToSelect = "PositionZ";
                        }
                        else if (WheelAttributes.IsAttributteInCurrentWheelAssignement("PositionZ"))
                        {
                            attributeToSelect = "OrientationY";
                        }
                        else
                        {
                            attributeToSelect = "PositionX";
                        }
                    }
                    else
                    {
                        if (WheelAttributes.IsAttributteInCurrentWheelAssignement("PositionX"))
                        {
                            attributeToSelect = "OrientationX";
                        }
                        else if (WheelAttributes.IsAttributteInCurrentWheelAssignement("OrientationX"))
                        {
                            attributeToSelect = "PositionX";
                        }
                        else
                        {
                            attributeToSelect = "PositionX";
                        }
                    }
                    break;
                // Rotate with wing wheels enabled always selects RotateX. Otherwise RotateZ
                // follows RotateX, and anything else returns to RotateX.
                case FixtureActions.Rotate:
                    if (wingWheelsEnabled)
                    {
                        attributeToSelect = "Programmer.Editor.Fixtures.RotateX";
                    }
                    else if (WheelAttributes.IsAttributteInCurrentWheelAssignement("Programmer.Editor.Fixtures.RotateX"))
                    {
                        attributeToSelect = "Programmer.Editor.Fixtures.RotateZ";
                    }
                    else
                    {
                        attributeToSelect = "Programmer.Editor.Fixtures.RotateX";
                    }
                    break;
                default:
                    break;
            }

            // Each step pages the Position bank forward and updates it, and stops as soon as the
            // attribute appears. If it is still absent after four pages, the wheels stay on the
            // fourth page.
            if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeToSelect))
            {
                CycleAttributeBank(AttributeBankNames.Position, WheelPageStride, true, false);
                UpdateAttributeBank();
                if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeToSelect))
                {
                    CycleAttributeBank(AttributeBankNames.Position, WheelPageStride, true, false);
                    UpdateAttributeBank();
                    if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeToSelect))
                    {
                        CycleAttributeBank(AttributeBankNames.Position, WheelPageStride, true, false);
                        UpdateAttributeBank();
                        if (!WheelAttributes.IsAttributteInCurrentWheelAssignement(attributeToSelect))
                        {
                            CycleAttributeBank(AttributeBankNames.Position, WheelPageStride, true, false);
                            UpdateAttributeBank();
                        }
                    }
                }
            }

            // Cleared here so the next call cycles from what is on the wheels instead of
            // restarting at PositionX.
            editPhysicalFixturesModeChanged = false;
        }
        #endregion EditPhysicalFixturesMode

        #endregion PhysicalFixtures

        #region ContextFixtureWheelAttribute

        /// <summary>
        /// Starts at -1 and changes only when SetContextAttributeFromWheelIndex accepts a wheel.
        /// </summary>
        private MenuProperty<int> currentWheel = new MenuProperty<int>(-1);
        public int CurrentWheel
        {
            get
            {
                return currentWheel.Value;
            }
            set
            {
                currentWheel.Value = value;
            }
        }

        /// <summary>
        /// A wheel with no attribute, or with no selected function, is ignored and CurrentWheel
        /// keeps its value. A fixture attribute is applied through Selection (the control first,
        /// then the context fixture handle), so the change handlers rebuild ContextAttribute. Any
        /// other attribute is assigned directly.
        /// </summary>
        [MenuAction("SetContextAttributeFromWheelIndex", typeof(IntHandler))]
        public void SetContextAttributeFromWheelIndex(int wheelIndex)
        {
            IAttribute newAttribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);

            if (newAttribute != null && newAttribute.SelectedFunction != null)
            {
                CurrentWheel = wheelIndex;

                IFixtureAttribute fixtureAttribute = newAttribute as IFixtureAttribute;

                if (fixtureAttribute != null)
                {
                    Selection.SetSelectedControl(fixtureAttribute.ControlId);
                    Selection.ContextFixtureHandle = Fixtures.GetFixtureHandle(fixtureAttribute.FixtureId);
                }
                else
                {
                    ContextAttribute = newAttribute;
                }
            }
        }

        /// <summary>
        /// Only sets the selected control on Selection. ContextAttribute follows through
        /// selection_ContextControlChanged when that event is raised.
        /// </summary>
        [MenuAction("SetContextAttributeFromId", typeof(IntHandler))]
        public void SetContextAttributeFromId(int attributeId)
        {
            Selection.SetSelectedControl(attributeId);
        }

        /// <summary>
        /// Uses the same test as the guard in SetContextAttributeFromWheelIndex, so it gives true
        /// exactly when that action would act on the wheel.
        /// </summary>
        [MenuAction("WheelHasAttribute", typeof(TestIntHandler))]
        public bool WheelHasAttribute(int wheelIndex)
        {
            var attribute = WheelAttributes.SelectedWheelAttribute(wheelIndex);

            return attribute != null && attribute.SelectedFunction != null;
        }

        /// <summary>
        /// Current attribute for the context control or wheel, or null when there is none.
        /// </summary>
        private IAttribute contextAttribute;
        public IAttribute ContextAttribute
        {
            get
            {
                return contextAttribute;
            }
            // Assigning the same reference does nothing. A replaced fixture attribute is
            // unsubscribed and disposed, so the editor owns it from assignment until replacement.
            // A replaced non-fixture attribute only loses its ValueChanged handler. The new
            // attribute is subscribed before UpdateContextAttributeInfo runs.
            private set
            {
                if (contextAttribute != value)
                {
                    if (contextAttribute != null)
                    {
                        IFixtureAttribute fixtureAttribute = contextAttribute as IFixtureAttribute;

                        if (fixtureAttribute != null)
                        {
                            fixtureAttribute.SelectedFunctionChanged -= ContextAttribute_SelectedFunctionChanged;
                            fixtureAttribute.ProgrammerChanged -= ContextAttribute_ProgrammerChanged;

                            fixtureAttribute.Dispose();
                        }

                        // ValueChanged is detached for every attribute type, while the function
                        // and programmer events exist only on fixture attributes.
                        contextAttribute.ValueChanged -= ContextAttribute_RangeValueChanged;
                    }

                    contextAttribute = value;

                    if (contextAttribute != null)
                    {
                        IFixtureAttribute fixtureAttribute = contextAttribute as IFixtureAttribute;

                        if (fixtureAttribute != null)
                        {
                            fixtureAttribute.SelectedFunctionChanged += ContextAttribute_SelectedFunctionChanged;
                            fixtureAttribute.ProgrammerChanged += ContextAttribute_ProgrammerChanged;
                        }

                        contextAttribute.ValueChanged += ContextAttribute_RangeValueChanged;
                    }

                    UpdateContextAttributeInfo();
                }
            }
        }


        #region ContextAttributeId
        /// <summary>
        /// Starts at 0. ContextAttribute_ProgrammerChanged sets it from the fixture attribute's
        /// control id, or back to 0 when the attribute is not a fixture attribute.
        /// </summary>
        private MenuProperty<int> contextAttributeId = new MenuProperty<int>(0);
        public int ContextAttributeId
        {
            get
            {
                return contextAttributeId.Value;
            }
            private set
            {
                contextAttributeId.Value = value;
            }
        }

        #endregion ContextFixtureId
        
        #region ContextAttributeAttributeId

        MenuProperty<String> contextAttributeAttributeId = new MenuProperty<String>(String.Empty);
        public String ContextAttributeAttributeId
        {
            get
            {
                return contextAttributeAttributeId.Value;
            }
            private set
            {
                contextAttributeAttributeId.Value = value;
            }
        }

        #endregion ContextAttributeAttributeId

        #region ContextAttributeValue

        MenuProperty<String> contextAttributeValue = new MenuProperty<String>(String.Empty);
        public String ContextAttributeValue
        {
            get
            {
                return contextAttributeValue.Value;
            }
            private set
            {
                // Unlike the other context properties, the value is written through SetValue with
                // System credentials rather than through Value.
                contextAttributeValue.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.System);
            }
        }

        #endregion ContextAttributeValue

        #region ContextAttributeDescription

        MenuProperty<String> contextAttributeDescription = new MenuProperty<string>(String.Empty);
        public String ContextAttributeDescription
        {
            get
            {
                return contextAttributeDescription.Value;
            }
            private set
            {
                contextAttributeDescription.Value = value;
            }
        }

        #endregion ContextAttributeDescription

        #region ContextAttributeFunctionType

        /// <summary>
        /// Starts at FixtureFunctionTypes.None.
        /// </summary>
        MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType = new MenuProperty<FixtureFunctionTypes>(FixtureFunctionTypes.None);
        public FixtureFunctionTypes ContextAttributeFunctionType
        {
            get
            {
                return contextAttributeFunctionType.Value;
            }
            private set
            {
                contextAttributeFunctionType.Value = value;
            }
        }

        #endregion ContextAttributeFunctionType

        #region ContextAttributeFunctionId

        MenuProperty<String> contextAttributeFunctionId = new MenuProperty<String>(String.Empty);
        public String ContextAttributeFunctionId
        {
            get
            {
                return contextAttributeFunctionId.Value;
            }
            private set
            {
                contextAttributeFunctionId.Value = value;
            }
        }

        #endregion ContextAttributeFunctionId

        #region ContextAttributeInProgrammer

        /// <summary>
        /// Copied from LevelInContextProgrammer by ContextAttribute_ProgrammerChanged.
        /// </summary>
        MenuProperty<bool> contextAttributeInProgrammer = new MenuProperty<bool>(false);
        public bool ContextAttributeInProgrammer
        {
            get
            {
                return contextAttributeInProgrammer.Value;
            }
            private set
            {
                contextAttributeInProgrammer.Value = value;
            }
        }

        #endregion ContextAttributeInProgrammer

        #region ContextAttributeIsOff

        MenuProperty<bool> contextAttributeIsOff = new MenuProperty<bool>(false);
        public bool ContextAttributeIsOff
        {
            get
            {
                return contextAttributeIsOff.Value;
            }
            private set
            {
                contextAttributeIsOff.Value = value;
            }
        }

        #endregion ContextAttributeIsOff

        #region ContextAttributeIsOn

        MenuProperty<bool> contextAttributeIsOn = new MenuProperty<bool>(false);
        public bool ContextAttributeIsOn
        {
            get
            {
                return contextAttributeIsOn.Value;
            }
            private set
            {
                contextAttributeIsOn.Value = value;
            }
        }

        #endregion ContextAttributeIsOn

        #region ContextAttributeIsFrozen

        MenuProperty<bool> contextAttributeIsFrozen = new MenuProperty<bool>(false);
        public bool ContextAttributeIsFrozen
        {
            get
            {
                return contextAttributeIsFrozen.Value;
            }
            private set
            {
                contextAttributeIsFrozen.Value = value;
            }
        }

        #endregion ContextAttributeIsFrozen

        #region ContextAttributeIsEffectBlocked

        MenuProperty<bool> contextAttributeIsEffectBlocked = new MenuProperty<bool>(false);
        public bool ContextAttributeIsEffectBlocked
        {
            get
            {
                return contextAttributeIsEffectBlocked.Value;
            }
            private set
            {
                contextAttributeIsEffectBlocked.Value = value;
            }
        }

        #endregion ContextAttributeIsEffectBlocked

        #region ContextAttributeIsEffectUnblocked

        MenuProperty<bool> contextAttributeIsEffectUnblocked = new MenuProperty<bool>(false);
        public bool ContextAttributeIsEffectUnblocked
        {
            get
            {
                return contextAttributeIsEffectUnblocked.Value;
            }
            private set
            {
                contextAttributeIsEffectUnblocked.Value = value;
            }
        }

        #endregion ContextAttributeIsEffectUnblocked

        #region ContextAttributeHasNegativeRange

        MenuProperty<bool> contextAttributeHasNegativeRange = new MenuProperty<bool>(false);
        public bool ContextAttributeHasNegativeRange
        {
            get
            {
                return contextAttributeHasNegativeRange.Value;
            }
            private set
            {
                contextAttributeHasNegativeRange.Value = value;
            }
        }

        #endregion ContextAttributeIsRangeNative

        #region ContextAttributeIsBooleanValue

        MenuProperty<bool> contextAttributeIsBooleanValue = new MenuProperty<bool>(false);
        public bool ContextAttributeIsBooleanValue
        {
            get
            {
                return contextAttributeIsBooleanValue.Value;
            }
            private set
            {
                contextAttributeIsBooleanValue.Value = value;
            }
        }

        #endregion ContextAttributeIsBooleanValue

        /// <summary>
        /// A function change can alter every displayed detail, so the full info is rebuilt, not
        /// just the value.
        /// </summary>
        private void ContextAttribute_SelectedFunctionChanged(object sender, Titan.Controllers.Handles.EventArgs<bool> e)
        {
            UpdateContextAttributeInfo();
        }

        /// <summary>
        /// A value change refreshes only the displayed value.
        /// </summary>
        private void ContextAttribute_RangeValueChanged(object sender, EventArgs e)
        {
            UpdateContextAttributeValue();
        }

        /// <summary>
        /// Copies the control id and six programmer state flags from a fixture attribute. When
        /// there is no fixture attribute, it resets the id to 0 and every flag to false, so nothing
        /// from a previous attribute remains shown.
        /// </summary>
        private void ContextAttribute_ProgrammerChanged(object sender, EventArgs e)
        {
            IFixtureAttribute Attribute = ContextAttribute as IFixtureAttribute;

            if (Attribute != null)
            {
                ContextAttributeId = Attribute.ControlId;
                ContextAttributeInProgrammer = Attribute.LevelInContextProgrammer;
                ContextAttributeIsOff = Attribute.LevelOff;
                ContextAttributeIsOn = Attribute.LevelOn;
                ContextAttributeIsFrozen = Attribute.Frozen;
                ContextAttributeIsEffectBlocked = Attribute.IsEffectBlocked;
                ContextAttributeIsEffectUnblocked = Attribute.IsEffectUnblocked;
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
            }
        }
       #endregion ContextFixtureWheelAttribute
    }
}
