using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Acn;
using Weltezo.Acw.Management;
using Weltezo.Acw.Operationdispatcher;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Conductor.Protocol;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Playback;
using Weltezo.Acw.Titan.Universe;
using Weltezo.General.Utilities.Extensions;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.Mapping;
using Weltezo.Titan.Controllers.Selection;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Utility.Log4Net;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Programmer.Editor.Fixtures")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        public const int SingleWheelRotationTurnCount = 64;
        private MaskController maskEditor;
        private GroupController groups;
        private HistoryController history;
        protected List<int> flashedFixtures;
        /// <summary>
        /// Default equality, so clients are matched by reference unless their type overrides
        /// Equals.
        /// </summary>
        private HashSet<object> WheelViewClients;

        public ProgrammerController Programmers
        {
            get { return Fixtures.Programmers; }
        }

        public SettingsController Settings
        {
            get { return Fixtures.Settings; }
        }

        public bool UseWheelViewRegistration { get; set; }

        protected bool WheelViewClientAttached
        {
            // Without registration the wheels always count as attached. With it, at least one
            // registered client is needed.
            get { return !UseWheelViewRegistration || WheelViewClients.Count > 0; }
        }

        public void RegisterWheelViewClient(object client)
        {
            // Captured before the Add so only the first client switches the wheels on. Only then
            // are the context fixture and attribute bank pulled from the selection. When
            // registration is off, this is always false and nothing is refreshed here.
            var wasEmpty = !WheelViewClientAttached;
            WheelViewClients.Add(client);
            if (wasEmpty)
            {
                // The selection's context fixture is read at registration time. Later selection
                // changes are not picked up by this call.
                ContextFixture = Selection.ContextFixtureHandle;
                UpdateAttributeBank();
            }
        }

        public void DeRegisterWheelViewClient(object client)
        {
            // Removing a client that was never registered does nothing. The set holds each client
            // once, so one deregister undoes any number of registers of the same object.
            WheelViewClients.Remove(client);
            // Only the last client leaving clears the context fixture. With registration off this
            // never fires, so the context fixture is kept.
            if (!WheelViewClientAttached)
            {
                ContextFixture = null;
            }
        }
        public event EventHandler ContextFixtureChanged;

        public void RaiseContextFixtureChanged()
        {
            // With no subscribers the event is not raised and nothing else happens.
            if (ContextFixtureChanged != null)
            {
                ContextFixtureChanged(this, EventArgs.Empty);
            }
        }

        private void WheelAttributes_WheelAssignmentChanged(object sender, EventArgs<int> e)
        {
            // The wheel index from the event is passed on as the "wheelIndex" parameter. Menu
            // listeners of this event name read it under that key.
            Provider.FireEvent("Programmer.Editor.Fixtures.WheelAssignmentChanged",
                               new ActionParameter("wheelIndex", e.Data));
        }

        public event EventHandler FunctionRangeValueChanged;

        public void RaiseFunctionRangeValueChanged(object sender, EventArgs e)
        {
            // The caller's sender and args are passed through unchanged rather than replaced with
            // this editor.
            if (FunctionRangeValueChanged != null)
            {
                FunctionRangeValueChanged(sender, e);
            }
        }

        public PlaybackController Playbacks
        {
            get { return playbackController; }
            set
            {
                // Assigning the same controller again is skipped. This keeps OnPlaybackChanged
                // from being subscribed twice and running twice per change.
                if (playbackController != value)
                {
                    // The handler is detached from the old controller before the swap. Otherwise a
                    // replaced controller would still deliver PlaybackChanged here.
                    if (playbackController != null)
                    {
                        playbackController.PlaybackChanged -= OnPlaybackChanged;
                    }

                    playbackController = value;
                    // Null is accepted and leaves the editor without playback events. Session then
                    // has no controller to read from.
                    if (playbackController != null)
                    {
                        playbackController.PlaybackChanged += OnPlaybackChanged;
                    }
                }
            }
        }

        private ITitanSession Session
        {
            // Requires Playbacks to be set, because it dereferences the controller directly.
            get { return this.Playbacks.Session; }
        }

        public WheelAttributesEditor WheelAttributes
        {
            // Backed by a menu property so the menu layer sees the same editor instance that code
            // here assigns.
            get { return wheelAttributes.Value; }
            set { wheelAttributes.Value = value; }
        }

        private PlaybackController playbackController;

        [MenuProperty("WheelAttributes", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<WheelAttributesEditor> wheelAttributes;

        /// <summary>
        ///     Returns false if an editor that overrides the behaviour of the programmer is in progess.
        ///     I.E. the Mask Editor and the Quiktab editors all prevent the programmer's normal editors
        ///     from showing.
        /// </summary>
        [MenuProperty("EditorInUse", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> editorInUse;

        private float midPoint;

        /// <summary>
        /// Holds a fan curve separately from the selected and active curves, for use when fan mode
        /// is disabled.
        /// </summary>
        private FanCurveDefinition disabledFanModeFanCurve;

        private FixtureHandle contextFixture;

        [MenuProperty("SelectedViewFixtureHandle", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureHandle> selectedViewFixtureHandle;

        [MenuProperty("SelectedViewFixtureName", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> selectedViewFixtureNameProperty;

        [MenuProperty("SelectedViewFixtureUserNumber", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<AcwUserNumber> selectedViewFixtureUserNumber;

        [MenuProperty("WheelsControlAttribute", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<AttributeElement> wheelsControlAttribute;

        [MenuProperty("EditPhysicalFixturesMode", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureActions> editPhysicalFixturesMode;

        /// <summary>
        /// Tracks a change to the edit mode separately from the mode value itself.
        /// </summary>
        private bool editPhysicalFixturesModeChanged;

        private IAttribute contextAttribute;
        [MenuProperty("CurrentWheel", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> currentWheel;

        [MenuProperty("ContextAttribute.Id", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> contextAttributeId;

        [MenuProperty("ContextAttribute.AttributeId", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeAttributeId;

        [MenuProperty("ContextAttribute.Value", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeValue;

        [MenuProperty("ContextAttribute.Description", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeDescription;

        [MenuProperty("ContextAttribute.FunctionType", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType;


        [MenuProperty("ContextAttribute.FunctionId", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> contextAttributeFunctionId;

        [MenuProperty("ContextAttribute.InProgrammer", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeInProgrammer;

        [MenuProperty("ContextAttribute.IsOff", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsOff;

        [MenuProperty("ContextAttribute.IsOn", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsOn;

        [MenuProperty("ContextAttribute.IsFrozen", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsFrozen;

        [MenuProperty("ContextAttribute.IsEffectBlocked", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsEffectBlocked;

        [MenuProperty("ContextAttribute.IsEffectUnblocked", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsEffectUnblocked;

        [MenuProperty("ContextAttribute.HasNegativeRange", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeHasNegativeRange;


        [MenuProperty("ContextAttribute.IsBoolean", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsBooleanValue;

        [MenuProperty("ContextAttribute.IsxFade", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsxFade;

        private ActionParameter wheelPageStrideProperty;
        private ActionParameter wheelAllocationProperty;

        #region Attribute Editor

        /// <summary>
        /// Five fixed slots, A to E, each with id, name, value and a validity flag. Consumers
        /// should check the IsValid flag before using the other three.
        /// </summary>
        [MenuProperty("AttributeAId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteAId;

        [MenuProperty("AttributeAName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteAName;

        [MenuProperty("AttributeAValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeAValue;

        [MenuProperty("AttributeAIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeAIsValid;

        [MenuProperty("AttributeBId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteBId;

        [MenuProperty("AttributeBName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteBName;

        [MenuProperty("AttributeBValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeBValue;

        [MenuProperty("AttributeBIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeBIsValid;

        [MenuProperty("AttributeCId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteCId;

        [MenuProperty("AttributeCName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteCName;

        [MenuProperty("AttributeCValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeCValue;

        [MenuProperty("AttributeCIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeCIsValid;

        [MenuProperty("AttributeDId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteDId;

        [MenuProperty("AttributeDName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteDName;

        [MenuProperty("AttributeDValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeDValue;

        [MenuProperty("AttributeDIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeDIsValid;

        [MenuProperty("AttributeEId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteEId;

        [MenuProperty("AttributeEName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteEName;

        [MenuProperty("AttributeEValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeEValue;

        [MenuProperty("AttributeEIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeEIsValid;


        /// <summary>
        /// The class uses CallbackBehavior(UseSynchronizationContext = false), so WCF callbacks run
        /// on pool threads rather than the UI context. State reached from those callbacks can be
        /// touched by more than one thread at once.
        /// </summary>
        private object attributesLock;

        /// <summary>
        /// Sorted by bank name, so enumeration follows the order of AttributeBankNames rather than
        /// insertion order.
        /// </summary>
        private SortedDictionary<AttributeBankNames, AttributeGroup> contextAttributeGroups;
        /// <summary>
        /// Keyed by attribute id string. Each id maps to one attribute, and adding a repeated key
        /// throws.
        /// </summary>
        private Dictionary<string, IAttribute> contextAttributes;

        /// <summary>
        ///     Provides a mapping from an attribute bank name to name of the currently selected
        ///     attribute. Providing a null attribute name will cause it to remember it's last
        ///     selection.
        /// </summary>
        private Dictionary<AttributeBankNames, string> selectedAttributeWithinGroup;

        [MenuProperty("SelectedAttributeBank", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<AttributeBankNames> selectedAttributeBank;

        /// <summary>
        /// Banks are restored in reverse order of stashing, so nested stashes unwind innermost
        /// first.
        /// </summary>
        protected Stack<AttributeBankNames> stashedAttributeBanks;

        #endregion

        #region Fan Editor

        [MenuProperty("Fan.FanModeEnabled", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> fanModeEnabled;

        [MenuProperty("Fan.SelectedFanCurve", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanCurveDefinition> selectedFanCurve;

        /// <summary>
        /// A distributed property, unlike the plain menu properties around it. Its value is shared
        /// beyond this editor.
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurveId", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<string> selectedFanCurveId;

        [MenuProperty("Fan.SelectedFanCurve.Name", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> selectedFanCurveName;

        [MenuProperty("Fan.ActiveFanCurve", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanCurveDefinition> activeFanCurve;

        [MenuProperty("Fan.GroupOptions", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<FanGroupOptions> fanGroupOptions;

        [MenuProperty("Fan.MidPointOptions", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanMidPointOptions> fanMidPointOptions;

        [MenuProperty("Fan.SegmentCount", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<int> fanSegmentCount;

        [MenuProperty("Fan.AvailableCurveDefinitions", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<List<FanCurveDefinition>> availableFanCurveDefinitions;

        [MenuProperty("Fan.MidPointFixtureHandle", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<Handle> fanMidPointFixtureHandle;

        private FixtureSelection cachedFanOrder;
        private object cachedFanOrderLock;
        #endregion

        #region Align

        /// <summary>
        /// These ids name masks by string. Code that looks a mask up by id must use the same text.
        /// </summary>
        public const string OnOffMaskId = "OnOff";
        public const string AlignMaskId = "Align";

        [MenuProperty("ClearAlignMask", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> clearAlignMask;

        [MenuProperty("AlignMode", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<AlignMode> alignMode;

        [MenuProperty("AlignAddAllToProgrammer", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> alignAddAllToProgrammer;

        [MenuProperty("AlignCopyPaletteReferences", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> alignCopyPaletteReferences;

        #endregion

        #region Highlight

        public const string LocateMaskId = "Locate";
        public const string HighlightMaskId = "Highlight";

        /// <summary>
        /// Duplicate fixture ids collapse to one entry, so a fixture is highlighted once however
        /// often it is added.
        /// </summary>
        private Set<int> highlightFixtureIds;

        [MenuProperty("Highlight", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> highlight;

        // Flags if the Highlight applies to the small orientation marker
        protected bool showHighlightOrientation;

        [MenuPropertyConverter("LimitConverter")]
        private readonly FloatMenuPropertyConverter limitConverter;

        #endregion

        #region Rotation attributes

        /// <summary>
        ///     The identifier for the 'RotateX'-attribute
        /// </summary>
        public const string RotateXPropertyId = "RotateX";

        [MenuProperty("RotateX", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateXProperty;

        /// <summary>
        ///     The identifier for the 'RotateY'-attribute
        /// </summary>
        public const string RotateYPropertyId = "RotateY";

        [MenuProperty("RotateY", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateYProperty;

        /// <summary>
        ///     The identifier for the 'RotateZ'-attribute
        /// </summary>
        public const string RotateZPropertyId = "RotateZ";

        [MenuProperty("RotateZ", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateZProperty;

        private bool disposed;

        #endregion
    }
}
