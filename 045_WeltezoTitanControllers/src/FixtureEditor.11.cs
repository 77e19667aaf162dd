/*
 * Holds the wheel-view, event and menu-property state of the fixture editor in the programmer.
 * Clients attach through RegisterWheelViewClient and DeRegisterWheelViewClient: the first
 * registration loads the selection's context fixture and refreshes the attribute bank, and
 * removing the last one clears the context fixture. When registration is switched off, the editor
 * always counts as attached. Three events keep their handler lists with lock-free compare-exchange
 * loops and are raised through matching Raise methods. Assigning Playbacks moves the
 * PlaybackChanged subscription to the new controller, and Session reads through it; the remaining
 * fields are menu-bound context attribute, fan, align, rotation and highlight settings.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using System.Threading;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Distribution;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Control;
using Weltezo.Titan.Controllers.Language;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Fixtures;
using Weltezo.Titan.Controllers.Managers;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Acw.Titan.Undo;
using Weltezo.Titan.Controllers.Handles.Playbacks;
using Weltezo.Titan.Controllers.Language.Interpreter;
using Weltezo.Acw.Titan.Manager.Fixtures.Activity;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Session;
using Weltezo.General.Utilities.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Programmer.Editor.Fixtures")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class FixtureEditor : ProgrammerEditorItem,         
        IUndoController,
        IDistributedMenuProperties
    {
        public const int SingleWheelRotationTurnCount = 64;

        /// <summary>
        /// Ids under which the on/off, align, locate and highlight masks are named; being
        /// constants, their values are copied into any calling code at build time, so changing one
        /// means rebuilding its callers.
        /// </summary>
        public const string OnOffMaskId = "OnOff";
        public const string AlignMaskId = "Align";
        public const string LocateMaskId = "Locate";
        public const string HighlightMaskId = "Highlight";

        private MaskController maskEditor;
        private GroupController groups;
        private HistoryController history;
        
        /// <summary>
        /// Fixture ids kept as a plain list, so the same id can appear more than once and lookups
        /// scan the whole list.
        /// </summary>
        private List<int> flashedFixtures = new List<int>();

        /// <summary>
        /// Access the Programmer Controller on the Active Titan Controller
        /// </summary>
        public ProgrammerController Programmers
        {
            get
            {
                // Forwards to Fixtures on every read rather than caching, so it always reflects
                // whatever Fixtures currently returns.
                return Fixtures.Programmers;
            }
        }

        /// <summary>
        /// Access the Setting Controller on the Active Titan Controller
        /// </summary>
        public SettingsController Settings
        {
            get
            {
                return Fixtures.Settings;
            }
        }

        // wheel view clients support
        HashSet<Object> WheelViewClients = new HashSet<Object>();
        /// <summary>
        /// When false, the editor behaves as if a client were always attached, so registering and
        /// deregistering never change the context fixture.
        /// </summary>
        public bool UseWheelViewRegistration { get; set; }
        protected bool WheelViewClientAttached
        {
            // Example: with registration on and an empty set this is false; adding one client
            // makes it true; with registration off it is true even with no clients.
            get { return !this.UseWheelViewRegistration || this.WheelViewClients.Count > 0; }
        }

        /// <summary>
        /// Register for updates when the current fixture under wheel view changes
        /// </summary>
        /// <param name="client"></param>
        public void RegisterWheelViewClient(Object client)
        {
            // wasAttached is true only when nothing counted as attached before the add, so the
            // context fixture is loaded and the bank refreshed on the first registration alone;
            // with registration off it is always false and nothing is refreshed here.
            bool wasAttached = !this.WheelViewClientAttached;
            // The set ignores a client already present, so registering the same client twice and
            // deregistering it once leaves it unregistered.
            this.WheelViewClients.Add(client);
            if (wasAttached)
            {
                // Set before UpdateAttributeBank is called, so the refresh runs with the new
                // context fixture already in place.
                this.ContextFixture = Selection.ContextFixtureHandle;
                this.UpdateAttributeBank();
            }
        }

        /// <summary>
        /// De-Register from updates when the current fixture under wheel view changes
        /// </summary>
        /// <param name="client"></param>
        public void DeRegisterWheelViewClient(Object client)
        {
            // Removing a client that was never registered leaves the set as it was, but the
            // attached check below still runs.
            this.WheelViewClients.Remove(client);
            // Clears the context fixture once no client is left while registration is on; with
            // registration off this branch never runs.
            if (!this.WheelViewClientAttached)
            {
                this.ContextFixture = null;
            }
        }

        /// <summary>
        /// Backing delegate for ContextFixtureChanged; null while nothing is subscribed.
        /// </summary>
        private EventHandler contextFixtureChanged;
        /// <summary>
        /// Explicit accessors use a compare-exchange loop so handlers can be added and removed from
        /// several threads without a lock; the class's WCF CallbackBehavior turns off the
        /// synchronization context, so callbacks can run on worker threads.
        /// </summary>
        public event EventHandler ContextFixtureChanged
        {
            add
            {
                EventHandler prevHandler;
                EventHandler newHandler = contextFixtureChanged;
                // Delegates are immutable, so Combine builds a new handler list; CompareExchange
                // stores it only if the field still holds the value read, and returns what it
                // found, so a mismatch means another thread changed the field and the loop
                // retries.
                do
                {
                    prevHandler = newHandler;
                    EventHandler newHandler2 = (EventHandler)System.Delegate.Combine(prevHandler, value);
                    // Example: thread A reads null and builds {h1}; thread B meanwhile stores
                    // {h2}; A's exchange finds {h2}, returns it, and A loops to build and store
                    // {h2, h1}.
                    newHandler = Interlocked.CompareExchange<EventHandler>(ref contextFixtureChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler newHandler = contextFixtureChanged;
                do
                {
                    prevHandler = newHandler;
                    // Same loop as add; Remove returns null when the last handler is taken out,
                    // which puts the field back to its no-subscriber state.
                    EventHandler newHandler2 = (EventHandler)System.Delegate.Remove(prevHandler, value);
                    newHandler = Interlocked.CompareExchange<EventHandler>(ref contextFixtureChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
        }

        /// <summary>
        /// Sends this editor as sender with empty args, and does nothing when no one is subscribed.
        /// </summary>
        public void RaiseContextFixtureChanged()
        {
            if ( this.contextFixtureChanged != null )
            {
               this.contextFixtureChanged(this,EventArgs.Empty );
            }
        }

        private FixtureHandle contextFixture;

        /// <summary>
        /// Backing delegate for WheelAssignmentChanged, whose args carry the index of the wheel
        /// whose assignment changed.
        /// </summary>
        private EventHandler<Handles.EventArgs<int>> wheelAssignmentChanged;
        public event EventHandler<Handles.EventArgs<int>> WheelAssignmentChanged
        {
            add
            {
                EventHandler<Handles.EventArgs<int>> prevHandler;
                EventHandler<Handles.EventArgs<int>> newHandler = wheelAssignmentChanged;
                do
                {
                    // Same compare-exchange retry loop as ContextFixtureChanged, applied to the
                    // generic handler type.
                    prevHandler = newHandler;
                    EventHandler<Handles.EventArgs<int>> newHandler2 = (EventHandler<Handles.EventArgs<int>>)System.Delegate.Combine(prevHandler, value);
                    newHandler = Interlocked.CompareExchange<EventHandler<Handles.EventArgs<int>>>(ref wheelAssignmentChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
            remove
            {
                EventHandler<Handles.EventArgs<int>> prevHandler;
                EventHandler<Handles.EventArgs<int>> newHandler = wheelAssignmentChanged;
                do
                {
                    prevHandler = newHandler;
                    EventHandler<Handles.EventArgs<int>> newHandler2 = (EventHandler<Handles.EventArgs<int>>)System.Delegate.Remove(prevHandler, value);
                    newHandler = Interlocked.CompareExchange<EventHandler<Handles.EventArgs<int>>>(ref wheelAssignmentChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
        }

        /// <summary>
        /// Notifies direct subscribers with the wheel index, then fires the named provider event
        /// regardless of whether anyone subscribed; the event name begins with this class's
        /// MenuProvider id.
        /// </summary>
        public void RaiseWheelAssignmentChanged( int wheelIndex)
        {
            if (this.wheelAssignmentChanged != null)
            {
                this.wheelAssignmentChanged(this, new Weltezo.Titan.Controllers.Handles.EventArgs<int>(wheelIndex));
            }
            Provider.FireEvent("Programmer.Editor.Fixtures.WheelAssignmentChanged");
        }

        /// <summary>
        /// No access modifier, so private by default; backing delegate for
        /// FunctionRangeValueChanged.
        /// </summary>
        EventHandler functionRangeValueChanged;
        public event EventHandler FunctionRangeValueChanged
        {
            add
            {
                EventHandler prevHandler;
                EventHandler newHandler = functionRangeValueChanged;
                do
                {
                    // Same compare-exchange retry loop as the other events.
                    prevHandler = newHandler;
                    EventHandler newHandler2 = (EventHandler)System.Delegate.Combine(prevHandler, value);
                    newHandler = Interlocked.CompareExchange<EventHandler>(ref functionRangeValueChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler newHandler = functionRangeValueChanged;
                do
                {
                    prevHandler = newHandler;
                    EventHandler newHandler2 = (EventHandler)System.Delegate.Remove(prevHandler, value);
                    newHandler = Interlocked.CompareExchange<EventHandler>(ref functionRangeValueChanged, newHandler2, prevHandler);
                }
                while (newHandler != prevHandler);
            }
        }

        /// <summary>
        /// Unlike the other Raise methods, passes the caller's sender and args through unchanged,
        /// so handlers see the original source rather than this editor.
        /// </summary>
        public void RaiseFunctionRangeValueChanged( Object sender, EventArgs e)
        {
            if ( this.functionRangeValueChanged != null )
                this.functionRangeValueChanged(sender, e);
        }

        [MenuProperty("EditorInUse", false)]
        protected readonly MenuProperty<bool> editorInUse;
        


        private PlaybackController playbackController;
        public PlaybackController Playbacks
        {
            get
            {
                return this.playbackController;
            }
            set
            {
                // The equality check keeps the same controller from being subscribed twice when it
                // is assigned again.
                if (this.playbackController != value)
                {
                    // Unsubscribes from the old controller first so it no longer calls
                    // OnPlaybackChanged; assigning null only drops the subscription.
                    if (this.playbackController != null)
                    {
                        this.playbackController.PlaybackChanged -= OnPlaybackChanged;
                    }

                    // Stored between the unsubscribe and the subscribe, so the editor is never
                    // hooked to both controllers at once.
                    this.playbackController = value;

                    if (this.playbackController != null)
                    {
                        this.playbackController.PlaybackChanged += OnPlaybackChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Requires Playbacks to be assigned; reading it while Playbacks is null throws a
        /// NullReferenceException.
        /// </summary>
        private ITitanSession Session
        {
            get
            {
                return this.Playbacks.Session;
            }
        }

        private float midPoint = 128.0f;
        private FanCurveDefinition disabledFanModeFanCurve;

        /// <summary>
        /// Access the context fixture handle
        /// </summary>
        [MenuProperty("SelectedViewFixtureHandle", false)]
        private readonly MenuProperty<FixtureHandle> selectedViewFixtureHandle;

        /// <summary>
        /// The name of the selected fixture in wheel view (used to control whether the fixture help panel is visible)
        /// </summary>
        [MenuProperty("SelectedViewFixtureName", false)]
        private readonly MenuProperty<String> selectedViewFixtureNameProperty;

        /// <summary>
        /// Access the context fixture user number
        /// </summary>
        [MenuProperty("SelectedViewFixtureUserNumber", false)]
        private readonly MenuProperty<AcwUserNumber> selectedViewFixtureUserNumber;

        [MenuProperty("WheelsControlAttribute", false)]
        private readonly MenuProperty<AttributeElement> wheelsControlAttribute;


        [MenuProperty("EditPhysicalFixturesMode", false)]
        private readonly MenuProperty<FixtureActions> editPhysicalFixturesMode;
        private bool editPhysicalFixturesModeChanged = false;
        




        #region IDistributedMenuProperties Members

        private IAttribute contextAttribute;

        /// <summary>
        /// The wheel index
        /// </summary>
        [MenuProperty("CurrentWheel", false)]
        private readonly MenuProperty<int> currentWheel;

        /// <summary>
        /// Attribute id
        /// </summary>
        [MenuProperty("ContextAttribute.Id", false)]
        private readonly MenuProperty<Int32> contextAttributeId;

        /// <summary>
        /// Attribute AttributeId
        /// </summary>
        [MenuProperty("ContextAttribute.AttributeId", false)]
        private readonly MenuProperty<String> contextAttributeAttributeId;

        /// <summary>
        /// Attribute Value
        /// </summary>
        [MenuProperty("ContextAttribute.Value", false)]
        private readonly MenuProperty<String> contextAttributeValue;

        /// <summary>
        /// Attribute Description
        /// </summary>
        [MenuProperty("ContextAttribute.Description", false)]
        private readonly MenuProperty<String> contextAttributeDescription;

        /// <summary>
        /// Attribute FunctionType
        /// </summary>
        [MenuProperty("ContextAttribute.FunctionType", false)]
        private readonly MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType;

        /// <summary>
        /// Attribute FunctionId
        /// </summary>
        [MenuProperty("ContextAttribute.FunctionId", false)]
        private readonly MenuProperty<String> contextAttributeFunctionId;

        /// <summary>
        /// Attribute InProgrammer
        /// </summary>
        [MenuProperty("ContextAttribute.InProgrammer", false)]
        private readonly MenuProperty<Boolean> contextAttributeInProgrammer;

        /// <summary>
        /// Attribute IsOff
        /// </summary>
        [MenuProperty("ContextAttribute.IsOff", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsOff;

        /// <summary>
        /// Attribute IsOn
        /// </summary>
        [MenuProperty("ContextAttribute.IsOn", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsOn;

        /// <summary>
        /// Attribute IsFrozen
        /// </summary>
        [MenuProperty("ContextAttribute.IsFrozen", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsFrozen;

        /// <summary>
        /// Attribute IsEffectBlocked
        /// </summary>
        [MenuProperty("ContextAttribute.IsEffectBlocked", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsEffectBlocked;

        /// <summary>
        /// Attribute IsEffectUnblocked
        /// </summary>
        [MenuProperty("ContextAttribute.IsEffectUnblocked", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsEffectUnblocked;

        /// <summary>
        /// Attribute HasNegativeRange
        /// </summary>
        [MenuProperty("ContextAttribute.HasNegativeRange", false)]
        private readonly MenuProperty<Boolean> contextAttributeHasNegativeRange;

        /// <summary>
        /// Attribute IsBoolean
        /// </summary>
        [MenuProperty("ContextAttribute.IsBoolean", false)]
        private readonly MenuProperty<Boolean> contextAttributeIsBooleanValue;

        private ActionParameter wheelPageStrideProperty;
        private ActionParameter wheelAllocationProperty;

        protected bool showHighlightOrientation;

        /// <summary>
        /// Access the wheel attribute editor for the context fixture
        /// </summary>
        public WheelAttributesEditor WheelAttributes { get; set; }


        /// <summary>
        /// Slots A, B and C each expose an id, name, value and validity flag under menu names built
        /// from their letter, so adding a slot means adding all four fields.
        /// </summary>
        [MenuProperty("AttributeAId", false)]
        protected readonly MenuProperty<Int32> attrbuteAId;

        [MenuProperty("AttributeAName", false)]
        protected readonly MenuProperty<String> attrbuteAName;

        [MenuProperty("AttributeAValue", false)]
        protected readonly MenuProperty<String> attributeAValue;

        [MenuProperty("AttributeAIsValid", false)]
        protected readonly MenuProperty<Boolean> attributeAIsValid;

        [MenuProperty("AttributeBId", false)]
        protected readonly MenuProperty<Int32> attrbuteBId;

        [MenuProperty("AttributeBName", false)]
        protected readonly MenuProperty<String> attrbuteBName;

        [MenuProperty("AttributeBValue", false)]
        protected readonly MenuProperty<String> attributeBValue;

        [MenuProperty("AttributeBIsValid", false)]
        protected readonly MenuProperty<Boolean> attributeBIsValid;

        [MenuProperty("AttributeCId", false)]
        protected readonly MenuProperty<Int32> attrbuteCId;

        [MenuProperty("AttributeCName", false)]
        protected readonly MenuProperty<String> attrbuteCName;

        [MenuProperty("AttributeCValue", false)]
        protected readonly MenuProperty<String> attributeCValue;

        [MenuProperty("AttributeCIsValid", false)]
        protected readonly MenuProperty<Boolean> attributeCIsValid;

        private Object attributesLock = new object();
        /// <summary>
        /// SortedDictionary keeps groups ordered by the underlying AttributeBankNames enum value,
        /// so enumeration yields banks in that order.
        /// </summary>
        private SortedDictionary<AttributeBankNames, AttributeGroup> contextAttributeGroups = new SortedDictionary<AttributeBankNames, AttributeGroup>();
        /// <summary>
        /// Keyed by string with the default case-sensitive comparer, so keys that differ only in
        /// case are separate entries.
        /// </summary>
        private Dictionary<String, IAttribute> contextAttributes = new Dictionary<string, IAttribute>();

        /// <summary>
        /// Maps each bank to one string key, so a bank remembers at most one selected attribute at
        /// a time.
        /// </summary>
        private Dictionary<AttributeBankNames, String> selectedAttributeWithinGroup = new Dictionary<AttributeBankNames, string>();

        /// <summary>
        /// Selected attribute
        /// </summary>
        [MenuProperty("SelectedAttribute", false)]
        private readonly MenuProperty<AttributeBankNames> selectedAttribute;

        private AttributeBankNames selectedAttributeBank;



        [MenuProperty("Fan.FanModeEnabled", false)]
        private readonly MenuProperty<bool> fanModeEnabled;

        [MenuProperty("Fan.SelectedFanCurve", false)]
        private readonly MenuProperty<FanCurveDefinition> selectedFanCurve;

        /// <summary>
        /// Control the selected fan curve id
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurveId", false)]
        private readonly DistributedProperty<string> selectedFanCurveId;        

        /// <summary>
        /// The name of the selected fan curve
        /// </summary>
        [MenuProperty("Fan.SelectedFanCurve.Name", false)]
        private readonly MenuProperty<string> selectedFanCurveName;

        /// <summary>
        /// The Active fan curve ( which is the selected fan curve unless fan mode is disabled)
        /// </summary>
        [MenuProperty("Fan.ActiveFanCurve", false)]
        private readonly MenuProperty<FanCurveDefinition> activeFanCurve;

        /// <summary>
        /// The current effect group mode
        /// </summary>
        [MenuProperty("Fan.GroupOptions", false)]
        private readonly DistributedProperty<FanGroupOptions> fanGroupOptions;

        /// <summary>
        /// The index of the midpoint fixture
        /// </summary>
        [MenuProperty("Fan.MidPointOptions", false)]
        private readonly MenuProperty<FanMidPointOptions> fanMidPointOptions;
  
        [MenuProperty("Fan.SegmentCount", false)]
        private readonly DistributedProperty<int> fanSegmentCount;

        /// <summary>
        /// Gets the list of available curve definitions
        /// </summary>
        [MenuProperty("Fan.AvailableCurveDefinitions", false)]
        private readonly MenuProperty<List<FanCurveDefinition>> availableFanCurveDefinitions;

        /// <summary>
        /// The cached fan order
        /// </summary>
        private FixtureSelection cachedFanOrder = null;

        /// <summary>
        /// Protector for the cached fan order
        /// </summary>
        private object cachedFanOrderLock = new object();

        [MenuProperty("Fan.MidPointFixtureHandle", false)]
        private readonly MenuProperty<Handle> fanMidPointFixtureHandle;

        #endregion

        [MenuProperty("ClearAlignMask", false)]
        private readonly DistributedProperty<bool> clearAlignMask;

        [MenuProperty("AlignMode", false)]
        private readonly DistributedProperty<AlignMode> alignMode;

        [MenuProperty("AlignAddAllToProgrammer", false)]
        private readonly DistributedProperty<bool> alignAddAllToProgrammer;

        [MenuProperty("AlignCopyPaletteReferences", false)]
        private readonly DistributedProperty<bool> alignCopyPaletteReferences;

        /// <summary>
        /// PowerCollections Set holds each fixture id at most once; the field is null until
        /// assigned.
        /// </summary>
        private Set<int> highlightFixtureIds;

        [MenuProperty("RotateX", false)]
        protected readonly MenuProperty<double> rotateXProperty;
        [MenuProperty("RotateY", false)]
        protected readonly MenuProperty<double> rotateYProperty;
        [MenuProperty("RotateZ", false)]
        protected readonly MenuProperty<double> rotateZProperty;

        /// <summary>
        /// These ids equal the MenuProperty names on the three rotate fields above; changing one
        /// without the other breaks the match.
        /// </summary>
        public const string RotateXPropertyId = "RotateX";
        public const string RotateYPropertyId = "RotateY";
        public const string RotateZPropertyId = "RotateZ";

        [MenuPropertyConverter("LimitConverter")]
        private readonly FloatMenuPropertyConverter limitConverter;

        [MenuProperty("Highlight", false)]
        protected readonly MenuProperty<bool> highlight;

        #region IDisposable Members

        private bool disposed = false;

        #endregion
    }
}
