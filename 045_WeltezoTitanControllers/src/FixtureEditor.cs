/*
 * Holds the state and wiring of a fixture editor that a menu layer drives through the property
 * names in its MenuProperty attributes. Most fields are menu properties with defaults for the
 * context fixture and context attribute, five attribute slots (A to E), the fan editor, align,
 * highlight and rotation. Wheel view clients are counted in a set: the first attachment seeds
 * ContextFixture from the selection and rebuilds the attribute bank, and losing the last
 * attachment clears it. The Playbacks setter moves the PlaybackChanged subscription from the old
 * controller to the new one, and Session reads through Playbacks, so Playbacks must be assigned
 * before Session is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Acn;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Undo;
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
        /// A hash set, so registering the same client twice stores it once, and removing a client
        /// that was never registered changes nothing.
        /// </summary>
        private HashSet<object> WheelViewClients;

        public ProgrammerController Programmers
        {
            // Reads through Fixtures on every call, so it reflects whatever controller Fixtures
            // holds at that moment.
            get { return Fixtures.Programmers; }
        }

        public SettingsController Settings
        {
            get { return Fixtures.Settings; }
        }

        /// <summary>
        /// When false, WheelViewClientAttached reports true whatever the client count, so
        /// registration no longer gates ContextFixture.
        /// </summary>
        public bool UseWheelViewRegistration { get; set; }

        protected bool WheelViewClientAttached
        {
            // Example: with registration on and no clients this is false; after one
            // RegisterWheelViewClient it is true; with registration off it is true even with zero
            // clients.
            get { return !UseWheelViewRegistration || WheelViewClients.Count > 0; }
        }

        public void RegisterWheelViewClient(object client)
        {
            // Captured before the Add so that only the change from no client to attached reseeds
            // the context; a second client, or a repeat of the same one, finds wasEmpty false and
            // leaves ContextFixture alone.
            var wasEmpty = !WheelViewClientAttached;
            WheelViewClients.Add(client);
            if (wasEmpty)
            {
                // ContextFixture is set before UpdateAttributeBank so the bank is rebuilt for the
                // fixture that is now in context.
                ContextFixture = Selection.ContextFixtureHandle;
                UpdateAttributeBank();
            }
        }

        public void DeRegisterWheelViewClient(object client)
        {
            // With registration on, removing the last client makes WheelViewClientAttached false
            // and the context fixture is dropped; with registration off the condition below is
            // never true, so ContextFixture is not cleared here.
            WheelViewClients.Remove(client);
            if (!WheelViewClientAttached)
            {
                ContextFixture = null;
            }
        }
        public event EventHandler ContextFixtureChanged;

        public void RaiseContextFixtureChanged()
        {
            // Without subscribers the event field is null, and invoking it would throw
            // NullReferenceException, hence the check.
            if (ContextFixtureChanged != null)
            {
                ContextFixtureChanged(this, EventArgs.Empty);
            }
        }

        private void WheelAttributes_WheelAssignmentChanged(object sender, EventArgs<int> e)
        {
            // Turns the wheel editor's change into a named menu event, passing the changed wheel's
            // index from e.Data as the wheelIndex parameter.
            Provider.FireEvent("Programmer.Editor.Fixtures.WheelAssignmentChanged",
                               new ActionParameter("wheelIndex", e.Data));
        }

        public event EventHandler FunctionRangeValueChanged;

        public void RaiseFunctionRangeValueChanged(object sender, EventArgs e)
        {
            if (FunctionRangeValueChanged != null)
            {
                // Forwards the caller's sender and arguments unchanged rather than this, so
                // handlers see the object that changed the range value.
                FunctionRangeValueChanged(sender, e);
            }
        }

        public PlaybackController Playbacks
        {
            get { return playbackController; }
            set
            {
                // Skipping equal assignments keeps a handler from being added twice to the same
                // controller, which would run OnPlaybackChanged twice per change.
                if (playbackController != value)
                {
                    if (playbackController != null)
                    {
                        // The old controller is unhooked first so it no longer calls back into
                        // this editor after being replaced.
                        playbackController.PlaybackChanged -= OnPlaybackChanged;
                    }

                    playbackController = value;
                    // Null is accepted: it leaves the editor with no controller and no
                    // subscription.
                    if (playbackController != null)
                    {
                        playbackController.PlaybackChanged += OnPlaybackChanged;
                    }
                }
            }
        }

        private ITitanSession Session
        {
            // Throws NullReferenceException while Playbacks is null, so callers need a controller
            // to be assigned first.
            get { return this.Playbacks.Session; }
        }

        public WheelAttributesEditor WheelAttributes
        {
            // Reads and writes go through the menu property's Value, so assignments reach the menu
            // binding; it starts null.
            get { return wheelAttributes.Value; }
            set { wheelAttributes.Value = value; }
        }

        /// <summary>
        /// Change it only through the Playbacks setter, which keeps the PlaybackChanged
        /// subscription in step with the field.
        /// </summary>
        private PlaybackController playbackController;

        [MenuProperty("WheelAttributes", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<WheelAttributesEditor> wheelAttributes = new MenuProperty<WheelAttributesEditor>(null);

        /// <summary>
        ///     Returns false if an editor that overrides the behaviour of the programmer is in progess.
        ///     I.E. the Mask Editor and the Quiktab editors all prevent the programmer's normal editors
        ///     from showing.
        /// </summary>
        [MenuProperty("EditorInUse", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> editorInUse = new MenuProperty<bool>(false);

        /// <summary>
        /// Starts at 0.5f, half way between 0 and 1.
        /// </summary>
        private float midPoint = 0.5f;

        /// <summary>
        /// A curve definition whose two constructor arguments are both "no fan", kept apart from
        /// the selectable curves.
        /// </summary>
        private FanCurveDefinition disabledFanModeFanCurve = new FanCurveDefinition("no fan", "no fan");

        /// <summary>
        /// Assigned through ContextFixture by the wheel view registration methods above: seeded
        /// from the selection on first attachment and set to null on the last detachment.
        /// </summary>
        private FixtureHandle contextFixture;

        /// <summary>
        /// The handle, name and user number of the fixture chosen in a view start as null, an empty
        /// string and AcwUserNumber.Empty.
        /// </summary>
        [MenuProperty("SelectedViewFixtureHandle", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureHandle> selectedViewFixtureHandle = new MenuProperty<FixtureHandle>(null);

        [MenuProperty("SelectedViewFixtureName", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> selectedViewFixtureNameProperty = new MenuProperty<string>(string.Empty);

        [MenuProperty("SelectedViewFixtureUserNumber", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<AcwUserNumber> selectedViewFixtureUserNumber = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty);

        /// <summary>
        /// Starts on AttributeElement.Level.
        /// </summary>
        [MenuProperty("WheelsControlAttribute", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<AttributeElement> wheelsControlAttribute = new MenuProperty<AttributeElement>(AttributeElement.Level);

        /// <summary>
        /// Starts at FixtureActions.None; the boolean below is a separate flag held next to it.
        /// </summary>
        [MenuProperty("EditPhysicalFixturesMode", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureActions> editPhysicalFixturesMode = new MenuProperty<FixtureActions>(FixtureActions.None);

        private bool editPhysicalFixturesModeChanged;

        private IAttribute contextAttribute;
        /// <summary>
        /// Starts at -1 rather than 0, so a fresh editor reports no wheel index of zero or above.
        /// </summary>
        [MenuProperty("CurrentWheel", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> currentWheel = new MenuProperty<int>(-1);

        /// <summary>
        /// The ContextAttribute.* properties give the menu a flat, dotted-name view of the current
        /// context attribute; the numbers start at 0 and the strings start empty.
        /// </summary>
        [MenuProperty("ContextAttribute.Id", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> contextAttributeId = new MenuProperty<int>(0);

        [MenuProperty("ContextAttribute.AttributeId", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeAttributeId = new MenuProperty<string>(string.Empty);

        [MenuProperty("ContextAttribute.Value", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeValue = new MenuProperty<string>(string.Empty);

        [MenuProperty("ContextAttribute.Description", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> contextAttributeDescription = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Starts at FixtureFunctionTypes.None.
        /// </summary>
        [MenuProperty("ContextAttribute.FunctionType", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType = new MenuProperty<FixtureFunctionTypes>(FixtureFunctionTypes.None);


        [MenuProperty("ContextAttribute.FunctionId", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<int> contextAttributeFunctionId = new MenuProperty<int>(0);

        [MenuProperty("ContextAttribute.InProgrammer", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeInProgrammer = new MenuProperty<bool>(false);

        /// <summary>
        /// IsOff and IsOn are kept as two properties, both false at the start, so the menu can show
        /// neither state before an attribute is in context.
        /// </summary>
        [MenuProperty("ContextAttribute.IsOff", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsOff = new MenuProperty<bool>(false);

        [MenuProperty("ContextAttribute.IsOn", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsOn = new MenuProperty<bool>(false);

        [MenuProperty("ContextAttribute.IsFrozen", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsFrozen = new MenuProperty<bool>(false);

        /// <summary>
        /// Blocked and unblocked are likewise two properties, both false at the start.
        /// </summary>
        [MenuProperty("ContextAttribute.IsEffectBlocked", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsEffectBlocked = new MenuProperty<bool>(false);

        [MenuProperty("ContextAttribute.IsEffectUnblocked", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsEffectUnblocked = new MenuProperty<bool>(false);

        /// <summary>
        /// All the flags from here to IsxFade start false.
        /// </summary>
        [MenuProperty("ContextAttribute.HasNegativeRange", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeHasNegativeRange = new MenuProperty<bool>(false);


        [MenuProperty("ContextAttribute.IsBoolean", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsBooleanValue = new MenuProperty<bool>(false);

        [MenuProperty("ContextAttribute.IsxFade", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> contextAttributeIsxFade = new MenuProperty<bool>(false);

        /// <summary>
        /// Two action parameters held as fields alongside the wheel menu properties.
        /// </summary>
        private ActionParameter wheelPageStrideProperty;
        private ActionParameter wheelAllocationProperty;

        #region Attribute Editor

        /// <summary>
        /// The slots A to E each have four menu properties: Id 0, Name empty, Value empty and
        /// IsValid false, so an unfilled slot reads as invalid. The menu binds to the names in the
        /// attributes, not to the field names, which spell Id and Name fields as attrbute.
        /// </summary>
        [MenuProperty("AttributeAId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteAId = new MenuProperty<int>(0);

        [MenuProperty("AttributeAName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteAName = new MenuProperty<string>(string.Empty);

        [MenuProperty("AttributeAValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeAValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Slot A starts invalid until it is filled.
        /// </summary>
        [MenuProperty("AttributeAIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeAIsValid = new MenuProperty<bool>(false);

        [MenuProperty("AttributeBId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteBId = new MenuProperty<int>(0);

        [MenuProperty("AttributeBName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteBName = new MenuProperty<string>(string.Empty);

        [MenuProperty("AttributeBValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeBValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Slot B follows the same four-property pattern as slot A.
        /// </summary>
        [MenuProperty("AttributeBIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeBIsValid = new MenuProperty<bool>(false);

        [MenuProperty("AttributeCId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteCId = new MenuProperty<int>(0);

        [MenuProperty("AttributeCName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteCName = new MenuProperty<string>(string.Empty);

        [MenuProperty("AttributeCValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeCValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Slot C follows the same four-property pattern.
        /// </summary>
        [MenuProperty("AttributeCIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeCIsValid = new MenuProperty<bool>(false);

        [MenuProperty("AttributeDId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteDId = new MenuProperty<int>(0);

        [MenuProperty("AttributeDName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteDName = new MenuProperty<string>(string.Empty);

        [MenuProperty("AttributeDValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeDValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Slot D follows the same four-property pattern.
        /// </summary>
        [MenuProperty("AttributeDIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeDIsValid = new MenuProperty<bool>(false);

        [MenuProperty("AttributeEId", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<int> attrbuteEId = new MenuProperty<int>(0);

        [MenuProperty("AttributeEName", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attrbuteEName = new MenuProperty<string>(string.Empty);

        [MenuProperty("AttributeEValue", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<string> attributeEValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Slot E is the last of the five slots.
        /// </summary>
        [MenuProperty("AttributeEIsValid", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> attributeEIsValid = new MenuProperty<bool>(false);


        /// <summary>
        /// Private, so code outside this class cannot take a lock on the same object.
        /// </summary>
        private object attributesLock = new object();

        /// <summary>
        /// Sorted by the AttributeBankNames key, so enumerating the groups follows the enum's order
        /// rather than the order they were added.
        /// </summary>
        private SortedDictionary<AttributeBankNames, AttributeGroup> contextAttributeGroups = new SortedDictionary<AttributeBankNames, AttributeGroup>();
        /// <summary>
        /// Keyed by string with the default comparer, so lookups are case-sensitive and a second
        /// Add with the same key throws.
        /// </summary>
        private Dictionary<string, IAttribute> contextAttributes = new Dictionary<string, IAttribute>();

        /// <summary>
        ///     Provides a mapping from an attribute bank name to name of the currently selected
        ///     attribute. Providing a null attribute name will cause it to remember it's last
        ///     selection.
        /// </summary>
        private Dictionary<AttributeBankNames, string> selectedAttributeWithinGroup = new Dictionary<AttributeBankNames, string>();

        /// <summary>
        /// Starts on AttributeBankNames.All.
        /// </summary>
        [MenuProperty("SelectedAttributeBank", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<AttributeBankNames> selectedAttributeBank = new MenuProperty<AttributeBankNames>(AttributeBankNames.All);

        /// <summary>
        /// A stack, so the bank pushed last is the first one popped back.
        /// </summary>
        protected Stack<AttributeBankNames> stashedAttributeBanks = new Stack<AttributeBankNames>();

        #endregion

        #region Fan Editor

        /// <summary>
        /// Fan mode starts off.
        /// </summary>
        [MenuProperty("Fan.FanModeEnabled", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<bool> fanModeEnabled = new MenuProperty<bool>(false);

        /// <summary>
        /// Starts on the "line" curve, a separate instance from the one activeFanCurve starts with,
        /// built from the same arguments.
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurve", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanCurveDefinition> selectedFanCurve = new MenuProperty<FanCurveDefinition>(new FanCurveDefinition("line", "line"));

        /// <summary>
        /// A distributed property, unlike the plain menu properties around it. Its value is shared
        /// beyond this editor.
        /// The default id matches the "line" curve that selectedFanCurve and activeFanCurve start
        /// with; keep them in step.
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurveId", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<string> selectedFanCurveId = new DistributedProperty<string>("line")
        {
            DisplayName = "Selected Fan Curve"
        };

        /// <summary>
        /// Starts empty even though the selected curve starts as "line".
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurve.Name", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<string> selectedFanCurveName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Starts on "line", matching selectedFanCurve and selectedFanCurveId.
        /// </summary>
        [MenuProperty("Fan.ActiveFanCurve", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanCurveDefinition> activeFanCurve = new MenuProperty<FanCurveDefinition>(new FanCurveDefinition("line", "line"));

        /// <summary>
        /// Distributed like the selected curve id; starts at IgnoreGroups.
        /// </summary>
        [MenuProperty("Fan.GroupOptions", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<FanGroupOptions> fanGroupOptions = new DistributedProperty<FanGroupOptions>(FanGroupOptions.IgnoreGroups)
        {
            DisplayName = "Fan Group Options"
        };

        /// <summary>
        /// Starts at FanMidPointOptions.Middle.
        /// </summary>
        [MenuProperty("Fan.MidPointOptions", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<FanMidPointOptions> fanMidPointOptions = new MenuProperty<FanMidPointOptions>(FanMidPointOptions.Middle);

        /// <summary>
        /// Distributed and starts at 1.
        /// </summary>
        [MenuProperty("Fan.SegmentCount", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<int> fanSegmentCount = new DistributedProperty<int>(1)
        {
            DisplayName = "Fan Segment Count"
        };

        /// <summary>
        /// Starts as an empty list; the property holds that list object itself.
        /// </summary>
        [MenuProperty("Fan.AvailableCurveDefinitions", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<List<FanCurveDefinition>> availableFanCurveDefinitions = new MenuProperty<List<FanCurveDefinition>>(new List<FanCurveDefinition>());

        /// <summary>
        /// No midpoint fixture handle at the start.
        /// </summary>
        [MenuProperty("Fan.MidPointFixtureHandle", false, MenuAPIVisibility.Hidden)]
        private readonly MenuProperty<Handle> fanMidPointFixtureHandle = new MenuProperty<Handle>(null);

        /// <summary>
        /// A cached fan order, paired with its own lock object below rather than sharing
        /// attributesLock.
        /// </summary>
        private FixtureSelection cachedFanOrder;
        private object cachedFanOrderLock = new object();
        #endregion

        #region Align

        /// <summary>
        /// Constant mask identifiers for on/off and align.
        /// </summary>
        public const string OnOffMaskId = "OnOff";
        public const string AlignMaskId = "Align";

        /// <summary>
        /// Distributed and starts true, unlike the other align flags.
        /// </summary>
        [MenuProperty("ClearAlignMask", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> clearAlignMask = new DistributedProperty<bool>(true)
        {
            DisplayName = "Align Mask"
        };

        /// <summary>
        /// default(AlignMode) is the enum's zero value.
        /// </summary>
        [MenuProperty("AlignMode", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<AlignMode> alignMode = new DistributedProperty<AlignMode>(default(AlignMode))
        {
            DisplayName = "Align Mode"
        };

        /// <summary>
        /// This flag and the one below are distributed, start false and set no DisplayName, unlike
        /// clearAlignMask and alignMode.
        /// </summary>
        [MenuProperty("AlignAddAllToProgrammer", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> alignAddAllToProgrammer = new DistributedProperty<bool>(false);

        [MenuProperty("AlignCopyPaletteReferences", false, MenuAPIVisibility.Hidden)]
        private readonly DistributedProperty<bool> alignCopyPaletteReferences = new DistributedProperty<bool>(false);

        #endregion

        #region Highlight

        /// <summary>
        /// Constant mask identifiers for locate and highlight.
        /// </summary>
        public const string LocateMaskId = "Locate";
        public const string HighlightMaskId = "Highlight";

        /// <summary>
        /// A set, so each fixture id appears at most once however often it is added.
        /// </summary>
        private Set<int> highlightFixtureIds = new Set<int>();

        /// <summary>
        /// Highlight starts off.
        /// </summary>
        [MenuProperty("Highlight", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<bool> highlight = new MenuProperty<bool>(false);

        // Flags if the Highlight applies to the small orientation marker
        protected bool showHighlightOrientation;

        /// <summary>
        /// Maps the clear value -1.0f to the alias "Disabled": a limit of -1.0f shows as
        /// "Disabled", while other values are shown as numbers.
        /// </summary>
        [MenuPropertyConverter("LimitConverter")]
        private readonly FloatMenuPropertyConverter limitConverter = new FloatMenuPropertyConverter { ClearValue = -1.0f, Aliases = new Dictionary<object, string> { { -1.0f, "Disabled" } } };

        #endregion

        #region Rotation attributes

        /// <summary>
        ///     The identifier for the 'RotateX'-attribute
        /// </summary>
        public const string RotateXPropertyId = "RotateX";

        /// <summary>
        /// Coerced into 0 to 360; FormatString "0°" rounds to whole degrees, e.g. 45.6 shows as
        /// "46°". DisplayIndex 0, 1 and 2 put X, Y and Z in that order within the Rotate group.
        /// </summary>
        [MenuProperty("RotateX", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateXProperty = new CoercedDoubleProperty(0d, true)
        {
            MinValue = 0d,
            MaxValue = 360d,
            DisplayName = "Rotate X",
            DisplayGroup = "Rotate",
            DisplayIndex = 0d,
            FormatString = "0°"
        };

        /// <summary>
        ///     The identifier for the 'RotateY'-attribute
        /// </summary>
        public const string RotateYPropertyId = "RotateY";

        /// <summary>
        /// Same range, format and group as RotateX; index 1 places it second.
        /// </summary>
        [MenuProperty("RotateY", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateYProperty = new CoercedDoubleProperty(0d, true)
        {
            MinValue = 0d,
            MaxValue = 360d,
            DisplayName = "Rotate Y",
            DisplayGroup = "Rotate",
            DisplayIndex = 1d,
            FormatString = "0°"
        };

        /// <summary>
        ///     The identifier for the 'RotateZ'-attribute
        /// </summary>
        public const string RotateZPropertyId = "RotateZ";

        /// <summary>
        /// Same range, format and group; index 2 places it last of the three.
        /// </summary>
        [MenuProperty("RotateZ", false, MenuAPIVisibility.Hidden)]
        protected readonly MenuProperty<double> rotateZProperty = new CoercedDoubleProperty(0d, true)
        {
            MinValue = 0d,
            MaxValue = 360d,
            DisplayName = "Rotate Z",
            DisplayGroup = "Rotate",
            DisplayIndex = 2d,
            FormatString = "0°"
        };

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool disposed;

        #endregion
    }
}
