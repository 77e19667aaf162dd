/*
 * Drives shape editing for the programmer. It keeps a set of edit shapes keyed by menu item id and
 * picks one of them as the context shape. It mirrors that shape's speed, size, phase, offset,
 * spread, reversal and beat count into menu properties, and pushes user edits of those properties
 * back to the shape library under transaction tokens. Setting ContextShapeId starts a chain that
 * reloads direction, displayed values and per-fixture programmer flags; when a shape can no longer
 * be found, most paths remove it from EditShapes and clear the context. Writes tagged with the
 * Owner credential only refresh the display, while writes from any other author are sent to the
 * server, which keeps the server-to-display and display-to-server paths from echoing each other.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;

    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients.ProxyWrappers.DataObjects;
    using Weltezo.Acw.Titan.Shapes;
    using Weltezo.Acw.Titan.Shapes.Events;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Menus.Debugger.CustomDebuggers;
    using Weltezo.Menus.Property;
    using Weltezo.Titan.Controllers.CommandParser;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;
    using Weltezo.Titan.Controllers.Undo;
    using Weltezo.Titan.PixelMapper.Info;
    using Weltezo.Titan.PixelMapper.Info.Direction;
    using Weltezo.Titan.PixelMapper.Info.Shapes;

    /// <summary>
    /// Registered under "Editor.Shapes", the same name RegisterInterfaces uses for the property
    /// registration and as the prefix of the events this class fires.
    /// </summary>
    [MenuProvider("Editor.Shapes")]
    public class ShapeEditor : ProgrammerEditorItem, IUndoController, IDisposable
    {
        /// <summary>
        /// Member order carries meaning. The wheel handlers add a wheel index to the integer value
        /// of CurrentWheelParameter (None 0, Speed 1, Size 2, Phase 3, Spread 4, PhaseOffset 5,
        /// Tempo 6), and CurrentShapeOffAttributes tests those sums against 1, 2, 3 and 5.
        /// Inserting or reordering members therefore changes which parameter each wheel edits.
        /// </summary>
        public enum ShapeParameters
        {
            None,
            Speed,
            Size,
            Phase,
            Spread,
            PhaseOffset,
            Tempo
        }

        /// <summary>
        /// Maps shape view header text to a parameter. Only "Size", "Speed", "Tempo", "Phase" and
        /// "Offset" are recognised, and "Offset" maps to PhaseOffset. Matching is case-sensitive,
        /// so "Spread", "None", lower-case text or null all fall through to the ArgumentException.
        /// </summary>
        public static ShapeParameters StringToShapeParametersEnum(string text)
        {
            switch (text)
            {
                case "Size":
                    return ShapeParameters.Size;
                case "Speed":
                    return ShapeParameters.Speed;
                case "Tempo":
                    return ShapeParameters.Tempo;
                case "Phase":
                    return ShapeParameters.Phase;
                case "Offset":
                    return ShapeParameters.PhaseOffset;
            }

            throw new ArgumentException(
                string.Format(
                    "Tried to convert ShapeView header text from string to non-existent ShapeParameters enum, string: {0}",
                    text),
                "headerText");
        }

        /// <summary>
        /// Private History object
        /// </summary>
        private readonly HistoryController history;

        /// <summary>
        /// Used to suppress update loops between fixture and cell selections.
        /// </summary>
        private bool updatingSelection;

        /// <summary>
        /// True when a per-fixture record was found for the context fixture. When it is true, the
        /// value-changed and wheel handlers write per-fixture properties for the selected fixtures
        /// instead of shape-wide values. The ContextFixtureId setter assigns it.
        /// </summary>
        private bool UsingShapeFixtureProperties;

        /// <summary>
        /// Backing field for ContextFixtureId. A value of 0 means no single fixture is in focus, so
        /// the whole shape's values are displayed.
        /// </summary>
        private int contextFixtureId;

        /// <summary>
        /// Record for the context fixture inside the context shape, or null. Its speed, size, phase
        /// or offset values below zero mean not set, and UpdateContextShapeProperties replaces them
        /// with the shape-level value.
        /// </summary>
        private ShapeFixtureInformation ContextShapeFixtureInfo;

        /// <summary>
        /// Cached ShapeInfo for the context shape. It is nulled whenever ContextShapeId changes,
        /// filled by the next UpdateContextShapeProperties, and patched in place by
        /// OnShapeParameterChanged, so later reads see server changes without another lookup.
        /// </summary>
        private ShapeInfo ContextShapeInfo;

        #region Properties       
        /// <summary>
        /// Record mask that limits which shapes GetAvailableShapes and CanShapeRunOnCells offer.
        /// Its initial value is the same one SetShapeTypeFilter(int) restores for the Main bank.
        /// </summary>
        [MenuProperty("ShapeTypeFilter", false)]
        private readonly MenuProperty<AcwRecordMask> shapeTypeFilter = new MenuProperty<AcwRecordMask>((AcwRecordMask)511);

        /// <summary>
        /// Menu items last built by GetAvailableShapes, one per available shape, with the shape id
        /// as the item id.
        /// </summary>
        [MenuProperty("AvailableShapes", false)]
        private readonly MenuProperty<List<MenuItem>> availableShapes = new MenuProperty<List<MenuItem>>(new List<MenuItem>());

        /// <summary>
        /// True while there is no context shape. The ContextShapeId setter,
        /// UpdateContextShapeProperties and RefreshProperties keep it in step.
        /// </summary>
        [MenuProperty("IsEmpty", false)]
        private readonly MenuProperty<bool> isEmpty = new MenuProperty<bool>(true);

        [MenuProperty("AvailableShapes.Empty", false)]
        private readonly MenuProperty<bool> availableShapesEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// The list that ProgrammerShapes clears and refills in place. The highlight flags on these
        /// items choose the targets of DeleteHighlightedShapes, SetHighlightedShapesOff, the on/off
        /// property actions and UpdateEditShapes. The same instance is reused, so a caller holding
        /// a returned list sees it change on the next rebuild.
        /// </summary>
        private List<MenuItem> programmerShapeItems = new List<MenuItem>();

        [MenuProperty("ProgrammerShapes.Empty", false)]
        private readonly MenuProperty<bool> programmerShapesEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// When true, fixture selection changes become add and remove requests for the context
        /// shape, and AddGroup and RemoveGroup act on it. When false, selection changes only choose
        /// the context fixture.
        /// </summary>
        [MenuProperty("AddRemoveFixtures", false)]
        private readonly MenuProperty<bool> addRemoveFixtures = new MenuProperty<bool>(false);

        /// <summary>
        /// Set to EmptyShape when RemoveGroup or a selection change would leave the context shape
        /// without fixtures.
        /// </summary>
        [MenuProperty("AddRemoveFixtures.Error", false)]
        private readonly MenuProperty<AddRemoveFixtureError> addRemoveFixturesError = new MenuProperty<AddRemoveFixtureError>(AddRemoveFixtureError.None);

        #region Pixel Manager

        /// <summary>
        /// Shapes currently being edited, keyed by the menu item id string and valued by the
        /// shape's Titan id. For running shapes the key is the id's ToString, so lookups use
        /// ContextShapeId.ToString(). The value-changed handlers for speed, size, phase, offset,
        /// reversal and beat count apply each edit to every value in this dictionary.
        /// </summary>
        private Dictionary<string, int> editShapes = new Dictionary<string, int>();

        [MenuProperty("EditShapesEmpty", false)]
        private readonly MenuProperty<bool> editShapesEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// When true, Clear drops the whole edit set through ClearEditShapes instead of only
        /// re-picking the context shape.
        /// </summary>
        [MenuProperty("EditingPlaybackShapes", false)]
        private readonly MenuProperty<bool> editingPlaybackShapes = new MenuProperty<bool>(false);

        /// <summary>
        /// Backing field for ContextShapeId. InitialiseShow writes it directly and so skips the
        /// setter's reload chain.
        /// </summary>
        private int? contextShapeId = null;

        /// <summary>
        /// Shown in seconds per cycle. The library stores the matching BPM, and
        /// SetCurrentProperties converts incoming BPM back with 60 / BPM.
        /// </summary>
        [MenuProperty("Speed", false)]
        protected readonly MenuProperty<double> currentSpeed = new MenuProperty<double>(0, Speed_CoerceValue);

        /// <summary>
        /// BPM mirror of currentSpeed, coerced to be non-negative. Speed_ValueChanged and
        /// SetCurrentProperties keep it in step.
        /// </summary>
        [MenuProperty("BpmSpeed", false)]
        protected readonly MenuProperty<double> currentBpmSpeed = new MenuProperty<double>(0, BpmSpeed_CoerceValue);

        [MenuProperty("Size", false)]
        protected readonly MenuProperty<double> currentSize = new MenuProperty<double>(0, Size_CoerceValue);

        /// <summary>
        /// Derived from phase as round(360 / phase) and coerced to at least 1. Spread_ValueChanged
        /// does not write spread to the server; it forwards the value as a phase.
        /// </summary>
        [MenuProperty("Spread", false)]
        protected readonly MenuProperty<int> currentSpread = new MenuProperty<int>(0, Spread_CoerceValue);

        /// <summary>
        /// Phase in degrees. Its coerce function wraps a value past either end of the range to the
        /// opposite end instead of clamping it.
        /// </summary>
        [MenuProperty("Phase", false)]
        protected readonly MenuProperty<double> currentPhase = new MenuProperty<double>(0, Phase_CoerceValue);

        [MenuProperty("PhaseOffset", false)]
        protected readonly MenuProperty<double> currentPhaseOffset = new MenuProperty<double>(0, PhaseOffset_CoerceValue);

        [MenuProperty("ShapeFixtureOff", false)]
        private readonly MenuProperty<bool> shapeFixtureOff = new MenuProperty<bool>(false);

        [MenuProperty("Reversed", false)]
        protected readonly MenuProperty<bool> currentReversed = new MenuProperty<bool>(false);

        /// <summary>
        /// Bit set of AcwShapeTaggedProperty flags held in the programmer for the context shape.
        /// ShouldTaggedPropertiesBeOverriden forces it to None for cue, preset and cue-shape
        /// playbacks.
        /// </summary>
        [MenuProperty("PropertiesInProgrammer", false)]
        protected readonly MenuProperty<int> currentPropertiesInProgrammer = new MenuProperty<int>(0);

        /// <summary>
        /// Bit set of tagged properties switched off on highlighted shapes. SetShapePropertyOff ORs
        /// flags in, SetShapePropertyOn masks them out, and SetCurrentProperties strips any flag
        /// that is now in the programmer.
        /// </summary>
        [MenuProperty("OffProperties", false)]
        protected readonly MenuProperty<int> currentOffProperties = new MenuProperty<int>(0);

        [MenuPropertyConverter("BeatCountMenuPropertyConverter")]
        private readonly AcwBeatCountConverter BeatCountMenuPropertyConverter = new AcwBeatCountConverter();

        [MenuProperty("BeatCount", false)]
        private readonly MenuProperty<double> currentBeatCountProperty = new MenuProperty<double>(1.0);

        [MenuProperty("BeatCountSource", false)]
        private readonly MenuProperty<AcwBeatCountSource> currentBeatCountSourceProperty = new MenuProperty<AcwBeatCountSource>(AcwBeatCountSource.None);

        /// <summary>
        /// Shapes listed for the cue or palette chosen in the view. SetSelectedViewShapes,
        /// RemoveShapeFromCue and OnCueShapeDeleted replace this list with a new one rather than
        /// editing it in place.
        /// </summary>
        [MenuProperty("SelectedViewShapes", false)]
        private readonly MenuProperty<List<ShapeStateInfo>> selectedViewShapes = new MenuProperty<List<ShapeStateInfo>>(null);

        [MenuProperty("SelectedViewShape", false)]
        private readonly MenuProperty<ShapeStateInfo> selectedViewShape = new MenuProperty<ShapeStateInfo>(null);

        [MenuProperty("SelectedViewShapeName", false)]
        protected readonly MenuProperty<string> selectedViewShapeName = new MenuProperty<string>(null);

        [MenuProperty("SelectedPlaybackCueName", false)]
        private readonly MenuProperty<string> selectedPlaybackCueName = new MenuProperty<string>(null);

        [MenuProperty("SelectedPlaybackCueHandle", false)]
        private readonly MenuProperty<Handle> selectedPlaybackCueHandle = new MenuProperty<Handle>(null);

        [MenuProperty("SelectedViewShapeId", false)]
        private readonly MenuProperty<int> selectedViewShapeId = new MenuProperty<int>(0);

        /// <summary>
        /// The parameter on the first wheel. Wheel index 0 edits this parameter, index 1 the next
        /// enum member, and so on. It starts at Speed.
        /// </summary>
        [MenuProperty("SelectedShapeParameter", false)]
        private readonly MenuProperty<ShapeParameters> selectedShapeParameter = new MenuProperty<ShapeParameters>(ShapeParameters.Speed);

        /// <summary>
        /// Wheel that sent the last increment or step. It is -1 until the first call, so the first
        /// move of any wheel with a non-negative index opens a fresh token.
        /// </summary>
        private int lastWheelIndex = -1;

        /// <summary>
        /// Token shared by consecutive moves of the same wheel. A new token starts when another
        /// wheel moves or when timeDelta exceeds 1.0, so a continuous turn of one wheel is written
        /// under a single token.
        /// </summary>
        private AcwTransactionToken shapeWheelToken;

        #endregion

        /// <summary>
        /// Separate selection editor that shows and edits the fixture order of the context shape.
        /// OnFixtureOrderSelectionSelectionChanged writes its edits back to the library.
        /// </summary>
        [MenuProperty("FixtureOrderSelection", false)]
        private readonly MenuProperty<FixtureSelectionEditor> fixtureOrderSelection = new MenuProperty<FixtureSelectionEditor>(null);

        [MenuProperty("CurrentShapeDirection", false)]
        private readonly MenuProperty<Direction> currentShapeDirection = new MenuProperty<Direction>(Direction.None);
        #endregion
        
        /// <summary>
        /// Gets or sets ShapeEditorGroupSelect.
        /// </summary>
        protected ShapeEditorGroupSelection ShapeEditorGroupSelect
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Programmers controller
        /// </summary>
        protected ProgrammerController Programmers { get; set; }

        /// <summary>
        /// Gets or sets Shapes.
        /// </summary>
        public ShapeController Shapes { get; set; }

        /// <summary>
        /// Gets or sets Grouos.
        /// </summary>
        protected GroupController Groups { get; set; }

        /// <summary>
        /// Gets or sets Handles.
        /// </summary>
        protected HandleController Handles { get; set; }

        /// <summary>
        /// Registers this editor as the "Editor.Shapes" property source and as a menu provider, and
        /// declares the three events it fires. It then resets the displayed values through
        /// RefreshProperties.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Editor.Shapes", this);
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("Editor.Shapes.ContextShapeChanged");
            Provider.TryRegisterEvent("Editor.Shapes.AddShapeFixtures");
            Provider.TryRegisterEvent("Editor.Shapes.RemoveShapeFixtures");
            RefreshProperties();
        }

        /// <summary>
        /// Resets the displayed values to neutral defaults using the Owner credential, so the
        /// value-changed handlers see an Owner author and send nothing to the server. The
        /// ContextShapeId chain calls it when the context becomes null, and Reset calls it too.
        /// </summary>
        protected override void RefreshProperties()
        {
            currentSpeed.SetValue(0.0, MenuPropertyAuthorCredentials.Owner);
            currentBpmSpeed.SetValue(0.0, MenuPropertyAuthorCredentials.Owner);
            currentSize.SetValue(0.0, MenuPropertyAuthorCredentials.Owner);
            currentPhase.SetValue(0.0, MenuPropertyAuthorCredentials.Owner);
            currentSpread.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentPhaseOffset.SetValue(0.0, MenuPropertyAuthorCredentials.Owner);
            currentReversed.SetValue(false, MenuPropertyAuthorCredentials.Owner);
            currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            // Beat count resets to 1.0, the field's initial value, not to 0.
            currentBeatCountProperty.SetValue(1.0, MenuPropertyAuthorCredentials.Owner);
            currentBeatCountSourceProperty.SetValue(AcwBeatCountSource.None, MenuPropertyAuthorCredentials.Owner);
            selectedShapeParameter.SetValue(ShapeParameters.Speed, MenuPropertyAuthorCredentials.Owner);
            isEmpty.SetValue(true, MenuPropertyAuthorCredentials.Owner);
            currentShapeDirection.SetValue(Direction.None, MenuPropertyAuthorCredentials.Owner);
        }

        #region Shape Editor Actions and Properties

        /// <summary>
        /// Enum.Parse is case-sensitive here. It accepts AcwRecordMask member names,
        /// comma-separated combinations of names and numeric strings, and throws ArgumentException
        /// for anything else.
        /// </summary>
        [MenuAction("SetShapeTypeFilter", typeof(StringHandler))]
        public void SetShapeTypeFilter(string type)
        {
            ShapeTypeFilter = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), type);
        }

        [MenuAction("SetShapeTypeFilterByBank", typeof(IntHandler))]
        public void SetShapeTypeFilter(int groupIndex)
        {
            // The integer is cast straight to AttributeBankNames without a range check.
            AttributeBankNames attributeBankNames = (AttributeBankNames)groupIndex;

            // The Main bank restores the initial, unfiltered mask. Any other bank selects the mask
            // of the bank whose value is one higher, so index 2 converts bank value 3 into its
            // attribute mask.
            if (attributeBankNames == AttributeBankNames.Main)
            {
                ShapeTypeFilter = (AcwRecordMask)511;
            }
            else
            {
                ShapeTypeFilter = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)(attributeBankNames + 1));
            }
        }

        public AcwRecordMask ShapeTypeFilter
        {
            get { return shapeTypeFilter.Value; }
            set { shapeTypeFilter.Value = value; }
        }

        public List<MenuItem> AvailableShapes
        {
            get { return availableShapes.Value; }
            set { availableShapes.Value = value; }
        }

        public bool IsEmpty
        {
            get
            {
                return isEmpty.Value;
            }
            set
            {
                isEmpty.Value = value;
            }
        }

        /// <summary>
        /// Asks the shape library which shapes fit the selected fixtures under ShapeTypeFilter.
        /// Each result becomes a menu item whose id is the shape id and whose name and caption are
        /// the shape name. The list and its emptiness flag are published before the list is
        /// returned, so menu bindings and the caller see the same result.
        /// </summary>
        [MenuAction("GetAvailableShapes", typeof(MenuItemsHandler))]
        public List<MenuItem> GetAvailableShapes()
        {
            List<AvailableShapeInformation> availableShapeInformationList = ShapeLibrary.GetAvailableShapesForFixtures(Selection.GetSelectedFixtureIds(), ShapeTypeFilter);
            List<MenuItem> menuItems = new List<MenuItem>();

            foreach (AvailableShapeInformation shapeInformation in availableShapeInformationList)
            {
                menuItems.Add(new MenuItem(shapeInformation.Id, shapeInformation.Name, shapeInformation.Name));
            }

            AvailableShapes = menuItems;
            AvailableShapesEmpty = menuItems.Count == 0;

            return menuItems;
        }

        public bool AvailableShapesEmpty
        {
            get { return availableShapesEmpty.Value; }
            set { availableShapesEmpty.Value = value; }
        }

        /// <summary>
        /// Exposes the list itself, not a copy. Assigning replaces the instance that
        /// ProgrammerShapes will clear and refill.
        /// </summary>
        public List<MenuItem> ProgrammerShapeItems
        {
            get
            {
                return programmerShapeItems;
            }

            set
            {
                programmerShapeItems = value;
            }
        }

        /// <summary>
        /// List of shapes to fetch all relevant shape items from the running shapes
        /// </summary>
        [MenuAction("ProgrammerShapesList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgrammerShapesList()
        {
            // Lists programmer-source running shapes with both highlight arguments false, so every
            // item starts unhighlighted.
            return ProgrammerShapes(false, false, AcwShapeSource.Programmer);
        }

        /// <summary>
        /// Lists playback-source running shapes and highlights the ones already in EditShapes, so
        /// the menu shows the current edit set.
        /// </summary>
        [MenuAction("EditShapesList", typeof(MenuItemsHandler))]
        public List<MenuItem> EditShapesList()
        {
            return ProgrammerShapes(true, false, AcwShapeSource.Playback);
        }

        /// <summary>
        /// Builds items for playback-source running shapes that act on at least one fixture,
        /// keeping only shapes whose playback resolves to a CueListHandle. Captions read "playback
        /// description", a colon, a line break and the legend. Items sort by the playback's primary
        /// user number, and the tag holds the AcwShapeEffectInformation that BlockAllShapes reads
        /// back.
        /// </summary>
        [MenuAction("CueListRunningShapes", typeof(MenuItemsHandler))]
        public List<MenuItem> CueListRunningShapes()
        {
            List<MenuItem> menuItems = new List<MenuItem>();

            // Unlike ProgrammerShapes, this query passes no output stream.
            List<AcwShapeEffectInformation> shapeEffects = ShapeLibrary.GetRunningShapes(AcwShapeSource.Playback).Where(info => info.GetFixtureIds().Any()).ToList();

            // The emptiness flag is taken before the cue-list filter. It can be false while the
            // returned list is empty, when every running shape belongs to a playback that is not a
            // cue list.
            ProgrammerShapesEmpty = shapeEffects.Count == 0;

            foreach (AcwShapeEffectInformation shape in shapeEffects)
            {
                
                MenuItem item = new MenuItem(shape.ShapeInformation.Id.ToString(), shape.ShapeInformation.Legend, shape.ShapeInformation.Legend);
                Handle handle = Fixtures.Playbacks.GetHandleFromId(shape.ShapeInformation.PlaybackId);

                if (handle != null && handle is CueListHandle)
                {
                    string playbackUserNumber = Fixtures.Playbacks.GetDescription(handle, true);
                    item.Caption = new MenuCaption(string.Format("{0}:\n{1}", playbackUserNumber, shape.ShapeInformation.Legend));
                    item.SortIndex = handle.UserNumber.Primary;
                    item.Tag = shape;                    
                    item.Highlight = false;
                    menuItems.Add(item);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Adds a group to the context shape when AddRemoveFixtures is on. It returns Propagate in
        /// every case, including when there is no context shape, so other handlers still receive
        /// the event.
        /// </summary>
        [MenuAction("AddGroup", "Add Group To Shape")]
        public EventPropergation AddGroup(GroupHandle selectedHandle)
        {
            if (ContextShapeId == null)
            {
                return EventPropergation.Propagate;
            }

            // The script token is created before the mode check, so it exists even when nothing is
            // written.
            var transactionToken = Session.CreateScriptToken();

            // First check if this fixture table is linked to the context shape
            // If so add the argument fixture to the context shape
            // Else add it to a new shape           
            if (AddRemoveFixtures)
            {
                // While updatingSelection is true, OnSelectionChanged takes its context-fixture
                // branch. Selection changes made by the group helper are therefore not turned into
                // add or remove requests.
                updatingSelection = true;
                // Add the fixture to the selected shape            
                Shapes.AddShapeGroups(transactionToken, ContextShapeId.Value, selectedHandle.TitanId.ToEnumerable());
                ShapeEditorGroupSelect.AddGroup(selectedHandle);
                updatingSelection = false;
            }

            return EventPropergation.Propagate;
        }

        /// <summary>
        /// Removes a group from the context shape unless that would empty it. The guard compares
        /// the group's selected fixture count with the shape's total fixture count. For a 6-fixture
        /// shape, a group with 6 or more fixtures is refused and AddRemoveFixturesError becomes
        /// EmptyShape, while a group of 4 is removed.
        /// </summary>
        [MenuAction("RemoveGroup", "Remove Group From Shape")]
        public void RemoveGroup(GroupHandle selectedHandle)
        {
            if (ContextShapeId == null)
            {
                return;
            }

            var transactionToken = Session.CreateScriptToken();

            // remove the fixture from the selected shape
            if (AddRemoveFixtures)
            {
                // check if no of fixture to be removed are equal the shape fixture count, if yes, dont remove...
                if (!IsShapeGoingToBeEmpty(selectedHandle.Info.SelectedFixtureIds.Count))
                {
                    updatingSelection = true;
                    Shapes.RemoveShapeGroups(transactionToken, ContextShapeId.Value, selectedHandle.TitanId.ToEnumerable());
                    ShapeEditorGroupSelect.RemoveGroup(selectedHandle);
                    updatingSelection = false;
                }
                else
                {
                    AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
                }
            }

        }

        /// <summary>
        /// True when the context shape's group id list contains the handle's Titan id. With no
        /// context shape the result is false.
        /// </summary>
        [MenuAction("IsGroupLinkedToShape")]
        public bool IsGroupLinkedToShape(GroupHandle selectedHandle)
        {
            if (ContextShapeId == null)
            {
                return false;
            }
            else
            {
                return GetShape((int)ContextShapeId).GetGroupId().Any(groupId => selectedHandle.TitanId == groupId);
            }
        }

        [MenuAction("SelectShapeGroupFromFixture")]
        public void SelectShapeGroupFromFixture(IEnumerable<int> fixtureIds)
        {
            ShapeEditorGroupSelect.SelectShapeGroupsFromFixtureIds(fixtureIds);
        }

        [MenuAction("DisplaySelectedGroup")]
        public void DisplaySelectedGroup(GroupHandle handle)
        {
            ShapeEditorGroupSelect.SelectShapeGroup(handle);
        }

        /// <summary>
        /// Resets the group helper with updatingSelection raised, so a selection change it causes
        /// is not sent as a fixture removal from the context shape.
        /// </summary>
        [MenuAction("ResetSelectedGroupDisplay")]
        public void ResetSelectedGroupDisplay()
        {
            updatingSelection = true;
            ShapeEditorGroupSelect.Reset();
            updatingSelection = false;
        }

        [MenuAction("BreakGroup")]
        public void BreakGroup(IEnumerable<int> fixtureIds)
        {
            IEnumerable<FixtureHandle> fixHandleList = Fixtures.GetFixtureHandles(fixtureIds);

            ShapeEditorGroupSelect.BreakGroup(fixHandleList);
        }

        /// <summary>
        /// Lists playback-source running shapes with every item highlighted, so actions over
        /// highlighted items then cover all of them.
        /// </summary>
        [MenuAction("ConnectShapesList")]
        public List<MenuItem> ConnectShapesList() 
        {
            return ProgrammerShapes(true, true, AcwShapeSource.Playback);
        }

        /// <summary>
        /// True when at least one playback-source shape on the programmers' output stream acts on a
        /// fixture. It applies the same filter as ProgrammerShapes without building items.
        /// </summary>
        [MenuAction("ConnectShapesRunning")]
        public bool ConnectShapesRunning()
        {
            return ShapeLibrary.GetRunningShapes(AcwShapeSource.Playback, Programmers.OutputStream).Where(info => info.GetFixtureIds().Any()).Any();
        }

        /// <summary>
        /// Rebuilds programmerShapeItems from running shapes of the given source on the current
        /// output stream. It skips shapes without fixtures and shapes whose playback id resolves to
        /// no handle. Each item's id is the shape id string, the key form EditShapes uses, and its
        /// tag is the AcwShapeEffectInformation that the highlight-driven actions cast back.
        /// </summary>
        public List<MenuItem> ProgrammerShapes(bool highlightEdit, bool highlightAllOverride, AcwShapeSource source)
        {
            programmerShapeItems.Clear();

            List<AcwShapeEffectInformation> AcwProgShapes = ShapeLibrary.GetRunningShapes(source, Programmers.OutputStream).Where(info => info.GetFixtureIds().Any()).ToList();

            // Computed before the handle filter, so it reflects every running shape that has
            // fixtures, not only the items added to the list.
            ProgrammerShapesEmpty = AcwProgShapes.Count == 0;

            foreach (AcwShapeEffectInformation acwEffectInfo in AcwProgShapes)
            {
                int id = acwEffectInfo.ShapeInformation.Id;
                MenuItem item = new MenuItem(id.ToString(), acwEffectInfo.ShapeInformation.Legend, acwEffectInfo.ShapeInformation.Legend);
                Handle handle = this.Fixtures.Playbacks.GetHandleFromId(acwEffectInfo.ShapeInformation.PlaybackId);

                if (handle != null)
                {
                    // A handle with an empty user number is captioned as the programmer and keeps
                    // the default sort index. Other handles are named by their playback
                    // description and sorted by primary user number.
                    if (handle.UserNumber.IsEmpty)
                    {
                        item.Caption = new MenuCaption("Programmer:\n" + acwEffectInfo.ShapeInformation.Legend);
                    }
                    else
                    {
                        string playbackUserNumber = this.Fixtures.Playbacks.GetDescription(handle, true);
                        item.Caption = new MenuCaption(string.Format("{0}:\n{1}", playbackUserNumber, acwEffectInfo.ShapeInformation.Legend));
                        item.SortIndex = handle.UserNumber.Primary;
                    }

                    item.Tag = acwEffectInfo;
                    // && binds tighter than ||, so the result is highlightAllOverride ||
                    // (highlightEdit && in EditShapes). With highlightEdit true, the override
                    // false and EditShapes holding key "12", shape 12 is highlighted and shape 13
                    // is not. With the override true, both are highlighted.
                    item.Highlight = highlightAllOverride || highlightEdit && this.EditShapes.ContainsKey(acwEffectInfo.ShapeInformation.Id.ToString());
                    programmerShapeItems.Add(item);
                }
            }

            return programmerShapeItems;
        }

        public bool ProgrammerShapesEmpty
        {
            get { return programmerShapesEmpty.Value; }
            set { programmerShapesEmpty.Value = value; }
        }

        #region Pixel Manager

        /// <summary>
        /// Deletes the shape of every highlighted item under one script token, then re-picks the
        /// context shape from EditShapes. Each item's tag must be an AcwShapeEffectInformation, or
        /// the cast throws.
        /// </summary>
        [MenuAction("DeleteHighlighted", "Delete Shapes")]
        public void DeleteHighlightedShapes()
        {
            AcwTransactionToken transactionToken = this.Session.CreateScriptToken();

            // The restore point is created before any delete and shares its token with the
            // deletes.
            history.CreateRestorePoint(AcwRestoreType.DeleteHighlightedShapes, transactionToken);

            foreach (MenuItem item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    ShapeLibrary.DeleteShape(transactionToken, ((AcwShapeEffectInformation)item.Tag).ShapeInformation.Id, Shapes.Session.ClientId);
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Takes one shape off a cue or palette. A null handle throws before anything changes. If
        /// the shape appears in SelectedViewShapes, a filtered copy of that list is assigned
        /// afterwards.
        /// </summary>
        [MenuAction ("RemoveShapeFromCue", "Delete Shape")]
        public void RemoveShapeFromCue(int shapeId, Handle handle)
        {

            if (handle == null)
                throw new ArgumentNullException ("SelectedPlaybackCueHandle is empty");

            if (handle is PlaybackCueHandle)
            {
                PlaybackCueHandle playbackHandle = (handle as PlaybackCueHandle);

                // A shape id that is not on the cue throws InvalidOperationException, and nothing
                // is blocked or deleted.
                PlaybackCueShapeInformation shapeInfo = playbackHandle.Info.Cue.CueShapes.FirstOrDefault (x => x.ShapeId == shapeId);

                if (shapeInfo == null)
                    throw new InvalidOperationException (string.Format ("Shape {0} does not exist on cue", shapeId));

                // On a playback cue, a tracked shape is blocked on that cue rather than deleted.
                // Any other tracking type, and any handle that is not a PlaybackCueHandle, deletes
                // the shape under a fresh token.
                if (shapeInfo.TrackingType == AcwCueShapeTracking.Tracked) 
                {
                    Fixtures.Playbacks.SetCueBlockedShape (playbackHandle.PlaybackId, playbackHandle.CueId, shapeId, true);
                } 
                else 
                {
                    ShapeLibrary.DeleteShape (this.Session.CreateToken (), shapeId, Shapes.Session.ClientId);
                }

            }
            else
            {
                ShapeLibrary.DeleteShape (this.Session.CreateToken (), shapeId, Shapes.Session.ClientId);
            }

            // The current list is copied and then replaced by a filtered copy, so the existing
            // list instance is not modified.
            List<ShapeStateInfo> newShapeview = new List<ShapeStateInfo> ();
            newShapeview.AddRange (SelectedViewShapes);

            if (newShapeview.Any (shapeInfo => shapeInfo.Id == shapeId)) 
            {
                List<ShapeStateInfo> shapeStateInfos = new List<ShapeStateInfo>();

                foreach (ShapeStateInfo s in newShapeview) 
                {
                    if (s.Id != shapeId)
                        shapeStateInfos.Add(s);
                }

                SelectedViewShapes = shapeStateInfos;
            }
        }

        /// <summary>
        /// Switches off each highlighted shape by setting IsOff, with a fresh token for each write.
        /// The restore point is recorded with a null token before the loop.
        /// </summary>
        [MenuAction("SetHighlightedShapesOff")]
        public void SetHighlightedShapesOff()
        {
            history.CreateRestorePoint(AcwRestoreType.DeleteHighlightedShapes, null);

            foreach (MenuItem item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), ((AcwShapeEffectInformation)item.Tag).ShapeInformation.Id, new TitanProperty<ShapeProperties>(ShapeProperties.IsOff, true));
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Blocks one shape on the current programmer's playback and cue, after annotating the
        /// script context with the shape's legend. Nothing happens when the shape information is
        /// not a ShapeInfo. A tag that is not an AcwShapeEffectInformation throws on the cast.
        /// </summary>
        [MenuAction("BlockShape", "Block {0} Shape")]
        public void BlockShape(MenuItem menuItem)
        {
            AcwShapeEffectInformation acwShapeInformation = (AcwShapeEffectInformation)menuItem.Tag;

            ShapeInfo shapeInfo = acwShapeInformation.ShapeInformation as ShapeInfo;

            if (shapeInfo != null)
            {
                ActionScript.AnnotateContextDescription(shapeInfo.Legend);
            }

            if (shapeInfo != null)
            Fixtures.Playbacks.SetCueBlockedShapes(this.Programmers.CurrentProgrammerIds.PlaybackId, this.Programmers.CurrentProgrammerIds.CueId, acwShapeInformation.ShapeInformation.Id.ToEnumerable(), true);
        }

        /// <summary>
        /// Collects every cue-list running shape through CueListRunningShapes, which also refreshes
        /// ProgrammerShapesEmpty, and blocks them in one call on the current programmer's playback
        /// and cue. If none are found, no call is made.
        /// </summary>
        [MenuAction("BlockAllShapes", "Block All Shapes")]
        public void BlockAllShapes()
        {
            List<int> ids = new List<int>();

            foreach (MenuItem item in this.CueListRunningShapes())
            {
                AcwShapeEffectInformation acwShapeInformation = (AcwShapeEffectInformation)item.Tag;
                ids.Add(acwShapeInformation.ShapeInformation.Id);
            }

            if (ids.Any())
               Fixtures.Playbacks.SetCueBlockedShapes(this.Programmers.CurrentProgrammerIds.PlaybackId, this.Programmers.CurrentProgrammerIds.CueId, ids, true);
        }

        /// <summary>
        /// Builds on or off entries for the fade-key page, view 5 only: a pattern entry first, then
        /// one entry per wheel whose parameter is speed, size, phase or offset. The parameter of
        /// wheel i is CurrentWheelParameter + i, so Speed with a stride of 4 gives sums 1 to 4 and
        /// entries for speed, size and phase, while 4 (Spread) adds nothing. The returned ids are
        /// the keys SetShapePropertyOnOff handles.
        /// </summary>
        [MenuAction("CurrentShapeOnOffAttributes", typeof(MenuItemsSubBooleanHandler))]
        public List<MenuItem> CurrentShapeOffAttributes(int wheelPageStride, int currentView, bool on)
        {
            List<MenuItem> result = new List<MenuItem>();

            // Fade Key Attributes, defined in the attribute page - 5
            if (currentView == 5)
            {
                AttributeMenuItem item = new AttributeMenuItem();
                item.DisplayStyle = DisplayStyles.Solid;
                item.Caption = new MenuCaption("Shape Pattern " + (on ? "On" : "Off"));
                item.Id = on ? "patternon" : "patternoff";
                result.Add(item);

                for (int index = 0; index < wheelPageStride; index++)
                {
                    if ((int)CurrentWheelParameter + index == 1)
                    {
                        item = new AttributeMenuItem();
                        item.DisplayStyle = DisplayStyles.Solid;
                        item.Caption = new MenuCaption("Shape Speed " + (on ? "On" : "Off"));
                        item.Id = on ? "speedon" : "speedoff";
                        result.Add(item);
                    }
                    if ((int)CurrentWheelParameter + index == 2)
                    {
                        item = new AttributeMenuItem();
                        item.DisplayStyle = DisplayStyles.Solid;
                        item.Caption = new MenuCaption("Shape Size " + (on ? "On" : "Off"));
                        item.Id = on ? "sizeon" : "sizeoff";
                        result.Add(item);
                    }
                    if ((int)CurrentWheelParameter + index == 3)
                    {
                        item = new AttributeMenuItem();
                        item.DisplayStyle = DisplayStyles.Solid;
                        item.Caption = new MenuCaption("Shape Phase " + (on ? "On" : "Off"));
                        item.Id = on ? "phaseon" : "phaseoff";
                        result.Add(item);
                    }
                    if ((int)CurrentWheelParameter + index == 5)
                    {
                        item = new AttributeMenuItem();
                        item.DisplayStyle = DisplayStyles.Solid;
                        item.Caption = new MenuCaption("Shape Offset " + (on ? "On" : "Off"));
                        item.Id = on ? "phaseoffon" : "phaseoffoff";
                        result.Add(item);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// First rebuilds the programmer shape list, highlighting the programmer shapes that are in
        /// EditShapes, because SetShapePropertyOn and SetShapePropertyOff act only on highlighted
        /// items. It then maps a key from CurrentShapeOffAttributes to an on or off call for one
        /// tagged property. An unknown key only refreshes the list.
        /// </summary>
        [MenuAction("SetShapePropertyOnOff", "Toggle Shape Property On Off")]
        public void SetShapePropertyOnOff(string key)
        {
            List<MenuItem> shapeMenuItems = ProgrammerShapes(true, false, AcwShapeSource.Programmer);

            switch (key)
            {
                case "patternoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Pattern);
                    break;
                case "patternon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Pattern);
                    break;

                case "speedoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Speed);
                    break;
                case "speedon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Speed);
                    break;

                case "sizeoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Size);
                    break;
                case "sizeon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Size);
                    break;

                case "phaseoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Phase);
                    break;
                case "phaseon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Phase);
                    break;

                case "phaseoffoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.PhaseOffset);
                    break;
                case "phaseoffon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.PhaseOffset);
                    break;
            }
        }

        /// <summary>
        /// For each highlighted item, ORs the flag into currentOffProperties and switches that
        /// property off on the shape. The restore point and all writes share one token. ORing the
        /// same flag again leaves the value unchanged, and with no highlighted item nothing is sent
        /// and the display keeps its flags.
        /// </summary>
        [MenuAction("SetShapePropertyOff", "Set Shape Property Off")]
        public void SetShapePropertyOff(AcwShapeTaggedProperty shapePropery)
        {
            AcwTransactionToken transactionToken = this.Session.CreateScriptToken();

            history.CreateRestorePoint(AcwRestoreType.SetShapesAttributes, transactionToken);

            foreach (MenuItem item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    int value = currentOffProperties.Value;
                    value = value | (int)(shapePropery);
                    currentOffProperties.SetValue(value, MenuPropertyAuthorCredentials.Owner);

                     ShapeLibrary.SetShapePropertyOff(transactionToken, ((AcwShapeEffectInformation)item.Tag).ShapeInformation.Id, shapePropery);
                }
            }

            this.UpdateContextShape();
        }

        /// <summary>
        /// Mirror of SetShapePropertyOff: it clears the flag from currentOffProperties with AND NOT
        /// and switches the property back on for each highlighted shape under one token. The
        /// restore point here is created without that token.
        /// </summary>
        [MenuAction("SetShapePropertyOn", "Set Shape Property On")]
        public void SetShapePropertyOn(AcwShapeTaggedProperty shapePropery)
        {
            AcwTransactionToken transactionToken = this.Session.CreateScriptToken();

            history.CreateRestorePoint(AcwRestoreType.SetShapesAttributesOn);

            foreach (MenuItem item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    int value = currentOffProperties.Value;
                    value = value & ~(int)(shapePropery);
                    currentOffProperties.SetValue(value, MenuPropertyAuthorCredentials.Owner);
                    ShapeLibrary.SetShapePropertyOn(transactionToken, ((AcwShapeEffectInformation)item.Tag).ShapeInformation.Id, shapePropery);
                }
            }

            this.UpdateContextShape();
        }
        #endregion

        /// <summary>
        /// Only clears the highlight flags on the cached items. EditShapes and the context shape
        /// stay as they are.
        /// </summary>
        [MenuAction("ClearHighlightedShapes")]
        public void ClearHighlightedShapes()
        {
            foreach (MenuItem item in ProgrammerShapeItems)
            {
                item.Highlight = false;
            }
        }

        /// <summary>
        /// Rebuilds EditShapes from the highlighted items. A ShapeInformation tag contributes its
        /// own id; otherwise an AcwShapeEffectInformation tag contributes its ShapeInformation id,
        /// and other tags are skipped. Dictionary.Add throws if two highlighted items share an item
        /// id. The empty flag is then updated and the context shape re-picked, and the current
        /// context is kept if it is still in the set.
        /// </summary>
        [MenuAction("UpdateEditShapes")]
        public void UpdateEditShapes()
        {
            EditShapes.Clear();
            foreach (MenuItem item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    ShapeInformation shapeInformation = item.Tag as ShapeInformation;
                    if (shapeInformation != null)
                    {
                        // Shape from selection belongs to a collection or shape. Add its Titan Id as edit shape
                        EditShapes.Add(
                            item.Id,
                            shapeInformation.Id);
                    }
                    else
                    {
                        AcwShapeEffectInformation shapeEffect = item.Tag as AcwShapeEffectInformation;
                        if (shapeEffect != null && shapeEffect.ShapeInformation != null)
                        {
                            // Shape from selection is a running shape. Add its shape information's Titan Id as edit shape
                            this.EditShapes.Add(item.Id, shapeEffect.ShapeInformation.Id);
                        }
                    }
                }
            }

            EditShapesEmpty= EditShapes.Count == 0;
            this.UpdateContextShape();
        }

        /// <summary>
        /// Puts every listed item into EditShapes, highlighted or not. Unlike UpdateEditShapes, it
        /// casts each tag to AcwShapeEffectInformation, so any other tag type throws.
        /// </summary>
        [MenuAction("SelectAllShapes")]
        public void SelectAllShapes()
        {
            this.EditShapes.Clear();
            foreach (MenuItem item in this.ProgrammerShapeItems)
            {
                this.EditShapes.Add(item.Id, ((AcwShapeEffectInformation)item.Tag).ShapeInformation.Id);
            }

            this.EditShapesEmpty = this.EditShapes.Count == 0;
            this.UpdateContextShape();
        }

        /// <summary>
        /// Replaces the fixture selection with fixtures taken from shapes. With contextOnly false,
        /// it gathers fixtures from every edit shape except the context shape and then adds all of
        /// the context shape's fixtures. With contextOnly true, it keeps the current group helper
        /// state and adds the context shape's non-group fixtures plus the fixtures of its groups.
        /// Keying by fixture id removes duplicates where shapes overlap.
        /// </summary>
        [MenuAction("SelectFixturesInEditShapes")]
        public void SelectFixturesInEditShapes(bool contextOnly)
        {
            // Dictionary that will be used to selected all fixtures from shapes
            Dictionary<int, FixtureHandle> fixturesTobeSelected = new Dictionary<int, FixtureHandle>();

            // Raising updatingSelection keeps the SelectionChanged caused below from becoming add
            // or remove requests for the context shape.
            updatingSelection = true;

            try
            {
                if (contextOnly == false)
                {
                    this.ShapeEditorGroupSelect.Clear();

                    // Loop through all shapes on the edit shape dictionary and get fixture handles from the fixture ids
                    // All edit shapes are then selected
                    foreach (int shapeId in this.EditShapes.Values)
                    {
                        AcwShapeEffectInformation shape = this.GetShape(shapeId);

                        // The context shape is skipped here because the block below adds its
                        // fixtures in either mode.
                        if (this.ContextShapeId != null && (shape == null || shape.ShapeInformation.Id == (int)this.ContextShapeId))
                        {
                            continue;
                        }

                        foreach (int fixtureId in shape.GetFixtureIds())
                        {
                            FixtureHandle fixHandle = this.Fixtures.GetFixtureHandle(fixtureId);
                            fixturesTobeSelected[fixtureId] = fixHandle;
                        }
                    }
                }

                if (this.ContextShapeId != null)
                {
                    if (contextOnly)
                    {
                        AcwShapeEffectInformation shape = this.GetShape((int)this.ContextShapeId);

                        // Single group only, add the non-grouped fixtures
                        foreach (int fixtureId in shape.GetNonGroupFixtures())
                        {
                            FixtureHandle fixHandle = Fixtures.GetFixtureHandle(fixtureId);
                            if (fixHandle != null)
                            {
                                fixturesTobeSelected[fixtureId] = fixHandle;
                            }
                        }

                        // Add any other group handles
                        foreach (int groupId in shape.GetGroupId())
                        {
                            GroupHandle groupHandle = Groups.GetGroupHandle(groupId);

                            if (groupHandle != null)
                                ShapeEditorGroupSelect.AddGroup(groupHandle);
                        }

                        // Add all the fixhandles from the group handles
                        foreach (FixtureHandle fixHandle in this.ShapeEditorGroupSelect.Fixtures)
                        {
                            fixturesTobeSelected[fixHandle.TitanId] = fixHandle;
                        }

                    }
                    else
                    {
                        // Group display is cleared, so the full-shape selection below is made of
                        // plain fixtures only.
                        ShapeEditorGroupSelect.Clear();
                        AcwShapeEffectInformation shape = this.GetShape((int)this.ContextShapeId);

                        // Now select all fixtures
                        foreach (int fixtureId in shape.GetFixtureIds())
                        {
                            FixtureHandle fixHanlde = Fixtures.GetFixtureHandle(fixtureId);
                            if (fixHanlde != null)
                            {
                                fixturesTobeSelected[fixtureId] = fixHanlde;
                            }
                        }
                    }
                }
            }
            catch (FaultException<TitanShapeNotFoundException> ex)
            {
                // If the shape has disappeared on the server, it is dropped from EditShapes and
                // the context is cleared. The finally block still applies whatever fixtures were
                // gathered before the fault.
                ExceptionManager.LogException(ex);
                this.EditShapes.Remove(this.ContextShapeId.ToString());
                this.ContextShapeId = null;
            }
            finally
            {
                // Runs after success and after the handled fault: it applies the collected set and
                // then lowers the guard flag.
                this.Selection.SetNewSelection(new List<FixtureHandle>(fixturesTobeSelected.Values));
                updatingSelection = false;
            }
        }

        /// <summary>
        /// True when removing the given number of fixtures would leave none, judged only by count.
        /// Removing 3 from a 3-fixture shape gives true, and removing 2 gives false. Without a
        /// ShapeInfo argument it loads the context shape, so a context shape must be set.
        /// </summary>
        private bool IsShapeGoingToBeEmpty(int noFixtureToBeRemoved, ShapeInfo shapeInfo = null)
        {
            if (shapeInfo == null)
            {
                shapeInfo = (ShapeInfo)GetShape(((int)ContextShapeId)).ShapeInformation;
            }

            return noFixtureToBeRemoved >= shapeInfo.FixtureIds.Count;
        }

        /// <summary>
        /// Flag used to determine if the selected fixtures or cells should be added/removed
        /// to the edited shape ContextShapeId.
        /// </summary>
        private bool AddRemoveFixtures
        {
            get
            {
                return addRemoveFixtures.Value;
            }

            set
            {
                addRemoveFixtures.Value = value;
            }
        }

        private AddRemoveFixtureError AddRemoveFixturesError
        {
            get
            {
                return addRemoveFixturesError.Value;
            }

            set
            {
                addRemoveFixturesError.Value = value;
            }
        }

        /// <summary>
        /// Manages the context shape thought fixture/cell selection. If a new fixture/cell
        /// is selected then the ContextShapeId property will be updated.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the <see cref="FixtureSelectionChangedEventArgs"/> event.</param>
        private void OnSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // Make shape select if shapes are selected and in Shapes view
            if (ContextShapeId != null)
            {
                // Setting the shape ids to be added/removed based on selection changes
                if (AddRemoveFixtures && updatingSelection == false)
                {
                    // Add/remove mode. It compares the selection delta with the context shape's
                    // fixtures and raises events so that listeners change the shape; nothing is
                    // written to the library here. Non-ShapeInfo shapes and unknown shapes are
                    // ignored.
                    try
                    {
                        AcwShapeEffectInformation shapeInfo = this.GetShape((int)ContextShapeId);
                        if (shapeInfo == null || (shapeInfo.ShapeInformation is ShapeInfo) == false)
                        {
                            return;
                        }

                        // Add the fixtures

                        if (e.FullSelectionAddedFixtures.Count > 0)
                        {
                            var existingFixtureIds = ((ShapeInfo)shapeInfo.ShapeInformation).FixtureIds;
                            // Only fixtures not already in the shape are reported. With existing
                            // {1,2} and added {2,3}, the event carries {3}; if all added fixtures
                            // are already present, no event fires.
                            var newFixtures = e.FullSelectionAddedFixtures.Select(item => item.Handle.FixtureId).Except(existingFixtureIds);

                            if (newFixtures.Count() > 0)
                            {
                                this.Provider.FireEvent(
                                    "Editor.Shapes.AddShapeFixtures", 
                                    new ActionParameter("shapeId", ContextShapeId), 
                                    new ActionParameter("fixtureIds", newFixtures));
                            }
                        }

                        // Remove the fxitures

                        if (e.FullSelectionRemovedFixtures.Count > 0)
                        {
                            IEnumerable<int> existingFixutes = ((ShapeInfo)shapeInfo.ShapeInformation).FixtureIds;

                            // A refused removal reselects the context shape's fixtures so the
                            // selection snaps back, and it sets EmptyShape.
                            if (IsShapeGoingToBeEmpty(e.FullSelectionRemovedFixtures.Count, (ShapeInfo)shapeInfo.ShapeInformation))
                            {
                                SelectFixturesInEditShapes(true);
                                AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
                            }
                            else
                            {
                                List<int> fixturesToRemove = new List<int>(e.FullSelectionRemovedFixtures.Select(item => item.Handle.FixtureId));

                                // Add a function to check if some of the removed fixtures are a part of the shape
                                // through a group - if it is then the fixtures returned from the function should
                                // be marked to be kept as we are not removing the entire group from the shape

                                bool isGroupConflict = false;

                                // The conflict flag is true when any removed fixture reaches the
                                // shape through a group. Listeners receive the flag together with
                                // the full removal list.
                                if (shapeInfo.GetGroupedFixtures().Any(fixId => fixturesToRemove.Contains(fixId)))
                                {
                                    isGroupConflict = true;
                                }

                                this.Provider.FireEvent(
                                    "Editor.Shapes.RemoveShapeFixtures",
                                    new ActionParameter("conflict", isGroupConflict),
                                    new ActionParameter("shapeId", ContextShapeId),
                                    new ActionParameter("fixtureIds", fixturesToRemove));
                            }
                        }
                    }
                    catch (FaultException<TitanShapeNotFoundException> ex)
                    {
                        // A shape that has disappeared causes the selection to be rebuilt from the
                        // context shape's fixtures.
                        ExceptionManager.LogException(ex);
                        SelectFixturesInEditShapes(true);
                    }
                }
                else
                {
                    // Find out if the selection has changed so that we can change the context shape
                    AcwShapeEffectInformation shapeInfo = this.GetShape((int)ContextShapeId);
                    if (shapeInfo == null || (shapeInfo.ShapeInformation is ShapeInfo) == false)
                    {
                        return;
                    }

                    // Browse mode: when every fixture of the shape is selected, context fixture 0
                    // shows the shape's own values; otherwise the last selected fixture becomes
                    // the context fixture. Shape {1,2,3} with selection {1,2,3,4} gives 0, and
                    // selection {2,5} gives 5.
                    HashSet<int> shapeFixtureIDs = new HashSet<int>(((ShapeInfo)shapeInfo.ShapeInformation).FixtureIds);
                    HashSet<int> selectedFixtureIDs = new HashSet<int>(Selection.GetSelectedFixtureIds());
                    if (shapeFixtureIDs.IsSubsetOf(selectedFixtureIDs))
                    {
                        ContextFixtureId = 0;
                    }
                    else
                    {
                        ContextFixtureId = Selection.GetSelectedFixtureIds().LastOrDefault();
                    }
                }
            }
        }

        #endregion

        #region Shape properties

        /// <summary>
        /// Context fixture id. Used to determine if shape fixture properties should be considered.
        /// </summary>
        private int ContextFixtureId
        {
            get
            {
                return this.contextFixtureId;
            }

            // Acts only on a real change. A non-zero id with a context shape looks up that
            // fixture's record from the library; zero, or no context shape, clears the record.
            // UsingShapeFixtureProperties then follows whether a record was found, and the
            // displayed values reload from that record or from the shape.
            set
            {
                if (this.contextFixtureId != value)
                {
                    this.contextFixtureId = value;

                    // Get shape fixture information
                    if (this.contextFixtureId != 0 && this.ContextShapeId != null)
                    {
                        // Cleared before the search, so a fixture that is not in the shape leaves
                        // it null.
                        this.ContextShapeFixtureInfo = null;
                        IEnumerable<ShapeFixtureInformation> shapeFixtures = this.ShapeLibrary.GetShapeFixturesInfo((int)this.ContextShapeId);
                        foreach (ShapeFixtureInformation shapeFixtureInfo in shapeFixtures)
                        {
                            if (shapeFixtureInfo.FixtureId == this.contextFixtureId)
                            {
                                this.ContextShapeFixtureInfo = shapeFixtureInfo;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.ContextShapeFixtureInfo = null;
                    }

                    // Update shape properties
                    this.UsingShapeFixtureProperties = this.ContextShapeFixtureInfo != null;
                    this.UpdateContextShapeProperties();
                }
            }
        }

        /// <summary>
        /// Returns None for Cue, Preset and CueShape playbacks and the input flags for any other
        /// type, so no property of those playback types is shown as being in the programmer.
        /// </summary>
        private AcwShapeTaggedProperty ShouldTaggedPropertiesBeOverriden(AcwShapeTaggedProperty propertiesInProgrammer, AcwPlaybackType playbackType)
        {
            AcwShapeTaggedProperty result = propertiesInProgrammer;
            if (playbackType == AcwPlaybackType.Cue || playbackType == AcwPlaybackType.Preset || playbackType == AcwPlaybackType.CueShape)
            {
                result = AcwShapeTaggedProperty.None;
            }

            return result;
        }

        /// <summary>
        /// Refreshes currentPropertiesInProgrammer for the context shape. With a cached
        /// ContextShapeInfo it combines the context fixture's programmer flags with the shape's
        /// tagged flags. Without the cache, it fetches the shape and also stamps the wheel
        /// parameter onto each fixture's state info. With no context shape it clears shape info
        /// from the fixtures.
        /// </summary>
        [MenuAction("UpdateInfo")]
        public void UpdateFixtureShapeInfo()
        {
            try
            {
                if (this.ContextShapeId != null)
                {
                    if (this.ContextShapeInfo != null)
                    {
                        if (this.ContextShapeFixtureInfo != null)
                        {
                            // Bitwise OR: fixture flags Speed combined with shape flags Size give
                            // Speed|Size, unless the playback type forces None.
                            currentPropertiesInProgrammer.SetValue((int)this.ShouldTaggedPropertiesBeOverriden(this.ContextShapeFixtureInfo.PropertiesInProgrammer | this.ContextShapeInfo.TaggedProperties, this.ContextShapeInfo.PlaybackType), MenuPropertyAuthorCredentials.Owner);
                        }
                        else
                        {
                            currentPropertiesInProgrammer.SetValue((int)this.ShouldTaggedPropertiesBeOverriden(this.ContextShapeInfo.TaggedProperties, this.ContextShapeInfo.PlaybackType), MenuPropertyAuthorCredentials.Owner);
                        }
                    }
                    else
                    {
                        AcwShapeEffectInformation shape = this.GetShape((int)this.ContextShapeId);

                        if (shape != null)
                        {
                            ShapeInfo shapeInfo = shape.ShapeInformation as ShapeInfo;

                            if (shapeInfo != null)
                            {
                                // Fixture id 0 is skipped. The flag is written on every pass, but
                                // with the same value each time.
                                foreach (int fixtureId in shapeInfo.FixtureIds)
                                {
                                    if (fixtureId != 0)
                                    {
                                        FixtureStateInfo info = Fixtures.GetFixtureInfo(fixtureId);
                                        if (info != null)
                                        {
                                            info.ShapeParameterDisplay = this.CurrentWheelParameter;
                                            currentPropertiesInProgrammer.SetValue((int)this.ShouldTaggedPropertiesBeOverriden(shapeInfo.TaggedProperties, shape.ShapeInformation.PlaybackType), MenuPropertyAuthorCredentials.Owner);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    ClearFixtureInfo();
                }
            }

            catch (FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex);
                // Dropping the shape from EditShapes before clearing ContextShapeId stops
                // UpdateContextShape from picking it again. The setter then resets the displayed
                // values and the fixture shape info.
                this.EditShapes.Remove(this.ContextShapeId.ToString());
                this.ContextShapeId = null;
            }
        }

        /// <summary>
        /// Clears ShapeInfo on the state of each fixture handle returned by
        /// GetAllFixtureHandles(true), skipping handles with no state info.
        /// </summary>
        [MenuAction("ClearInfo")]
        public void ClearFixtureInfo()
        {
            foreach (FixtureHandle fixture in Fixtures.GetAllFixtureHandles(true))
            {
                FixtureStateInfo info = fixture.Info;

                if (info != null)
                {
                    info.ShapeInfo = null;
                }
            }
        }

        /// <summary>
        /// Runs the base clear first. It then either drops the playback edit set entirely, or
        /// re-picks the context shape from whatever remains in EditShapes.
        /// </summary>
        public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
            base.Clear(mask, presets, selected, clearAllProgrammers, fadeTime);

            if (EditingPlaybackShapes)
            {
                ClearEditShapes();
            }
            else
            {
                UpdateContextShape();
            }
        }

        /// <summary>
        /// Keeps ContextShapeId inside EditShapes. An empty set clears the context, a context
        /// already in the set is kept, and otherwise the first entry the dictionary enumerates
        /// becomes the context. The setter's reload chain runs only if the id actually changes.
        /// </summary>
        private void UpdateContextShape()
        {
            if (EditShapes.Count > 0)
            {
                if (ContextShapeId == null || !EditShapes.ContainsKey(ContextShapeId.ToString()))
                {
                    // Count > 0 guarantees that MoveNext succeeds, so Current holds a real entry.
                    var enumerator = EditShapes.GetEnumerator();

                    enumerator.MoveNext();

                    ContextShapeId = enumerator.Current.Value;
                }
            }
            else
            {
                ContextShapeId = null;
            }
        }

        public Dictionary<string, int> EditShapes
        {
            get { return editShapes; }
            set { editShapes = value; }
        }

        public bool EditShapesEmpty
        {
            get { return editShapesEmpty.Value; }
            set { editShapesEmpty.Value = value; }
        }

        /// <summary>
        /// Empties both the cached item list and the edit set, leaves playback-editing mode, and
        /// lets UpdateContextShape clear the context shape.
        /// </summary>
        [MenuAction("ClearEditShapes")]
        public void ClearEditShapes()
        {
            ProgrammerShapeItems.Clear();
            EditShapes.Clear();
            EditShapesEmpty = true;
            EditingPlaybackShapes = false;
            this.UpdateContextShape();
        }

        public bool EditingPlaybackShapes
        {
            get { return editingPlaybackShapes.Value; }
            set { editingPlaybackShapes.Value = value; }
        }

        /// <summary>
        /// Gets or sets the context shape. This is typically shape the shape that is selected on the button bank.
        /// It may edit both fixture selection (during initial shape creation) or cell selection.
        /// </summary>
        public int? ContextShapeId
        {
            get
            {
                return contextShapeId;
            }

            // Only a real change runs the chain. ContextShapeInfo is nulled first so that
            // UpdateContextShapeProperties reloads it for the new shape. Direction, displayed
            // values and fixture programmer flags are then refreshed in that order. Assigning null
            // resets the displayed values and clears fixture shape info.
            set
            {
                if (contextShapeId != value)
                {
                    contextShapeId = value;
                    this.ContextShapeInfo = null;

                    this.IsEmpty = contextShapeId == null;

                    this.UpdateShapeDirection(value);
                    this.UpdateContextShapeProperties();
                    this.UpdateFixtureShapeInfo();
                }
            }
        }

        /// <summary>
        /// Converts the shape's stored direction through GetCurrentDirection, passing None as the
        /// GetPropertyOrDefault default. A null id shows None.
        /// </summary>
        private void UpdateShapeDirection(int? shapeId)
        {
            if (shapeId != null)
            {
                ShapeStateInfo shapeInfo = Shapes.GetShapeInfo((int)shapeId);
                this.CurrentShapeDirection = shapeInfo.ShapeInfo.GetPropertyOrDefault(info => this.GetCurrentDirection(info.Direction), Direction.None);
            }
            else
            {
                this.CurrentShapeDirection = Direction.None;
            }
        }

        /// <summary>
        /// Parses a Direction name and builds the matching direction info. The linear entries carry
        /// an angle in degrees and a start point on a 0–1 grid, the radial entries a centre, and
        /// the others need no settings. Under one script token it writes the type and then its
        /// properties, to the context shape only. GetCurrentDirection reverses this table, so the
        /// two must change together.
        /// </summary>
        [MenuAction("SetCurrentShapesDirection", "Set Shape Direction")]
        public void SetCurrentShapesDirection (string newDirection) 
        {
            AcwTransactionToken token = Session.CreateScriptToken();
            List<int> editShapeIds = new List<int>(EditShapes.Values);

            Direction direction = (Direction)Enum.Parse(typeof(Direction), newDirection);
            DirectionInfo info = null;
            switch (direction) 
            {
                case Direction.LeftToRight:
                    info = new ForwardsDirectionInfo();
                    break;
                case Direction.RightToLeft:
                    info = new BackwardsDirectionInfo();
                    break;
                case Direction.TopDown:
                    info = new LinearDirectionInfo () { Angle = 90, X = 0.5, Y = 0.0f };
                    break;
                case Direction.BottomUp:
                    info = new LinearDirectionInfo () { Angle = 90, X = 0.5, Y = 1.0f };
                    break;
                case Direction.BottomLeftIn:
                    info = new LinearDirectionInfo () { Angle = 135, X = 0.0, Y = 1.0f };
                    break;
                case Direction.BottomRightIn:
                    info = new LinearDirectionInfo () { Angle = 45, X = 1.0, Y = 1.0f };
                    break;
                case Direction.TopLeftIn:
                    info = new LinearDirectionInfo () { Angle = 45, X = 0.0, Y = 0.0f };
                    break;
                case Direction.TopRightIn:
                    info = new LinearDirectionInfo () { Angle = 135, X = 1.0, Y = 0f };
                    break;
                // HorizontalBlinds starts at the centre (0.5, 0.5) with angle 90, and
                // VerticalBlinds starts at the same point with angle 0. GetCurrentDirection maps
                // any linear angle 0 back to VerticalBlinds.
                case Direction.HorizontalBlinds:
                    info = new LinearDirectionInfo () { Angle = 90, X = 0.5, Y = 0.5f };
                    break;
                case Direction.VerticalBlinds:
                    info = new LinearDirectionInfo () { Angle = 0, X = 0.5, Y = 0.5f };
                    break;
                case Direction.BottomMiddleUpRadial:
                    info = new RadialDirectionInfo () { X = 0.5, Y = 1f };
                    break;
                case Direction.RadialMiddle:
                    info = new RadialDirectionInfo () { X = 0.5, Y = 0.5f };
                    break;
                case Direction.EndsInLinear:
                    info = new EndsInLinearDirectionInfo();
                    break;
                case Direction.Random:
                    info = new RandomDirectionInfo ();
                    break;
                default:
                    info = null;
                    break;
            }

            if (info != null) 
            {
                // Requires a context shape: casting a null ContextShapeId throws
                // InvalidOperationException. A shape id of 0 or below writes nothing.
                int shapeId = (int)ContextShapeId;
                if (shapeId > 0) 
                {
                    SetShapeDirection (token, shapeId, info.TypeId);
                    // The path addresses the direction node under the shape, as {"Shape", id}
                    // followed by {type id, 0}. The direction's properties are written as an
                    // id-to-value dictionary.
                    ShapeLibrary.SetProperty (token, new EffectPath { { "Shape", shapeId }, { info.TypeId, 0 } }, info.GetProperties ().ToDictionary (p => p.Id, p => p.Value));
                }
            } 
            else 
            {
                ExceptionManager.LogException (new Exception (string.Format ("Failed to set shape direction {0}. Direction info was null", newDirection)), TraceEventType.Error);
            }
        }

        /// <summary>
        /// Loads the displayed values from the context shape, or from the context fixture's record
        /// layered over it. Fixture values below zero count as unset and fall back to the shape
        /// value: fixture speed -1 with shape speed 30 shows 30, while fixture size 0.4 overrides a
        /// shape size of 0.8. Reversal comes from the fixture record with no fallback, and beat
        /// count comes from the shape.
        /// </summary>
        private void UpdateContextShapeProperties()
        {
            try
            {
                if (this.ContextShapeId != null)
                {
                    var shape = this.GetShape((int)this.ContextShapeId);

                    if (shape != null)
                    {
                        ShapeInfo shapeInfo = shape.ShapeInformation as ShapeInfo;

                        if (shapeInfo != null)
                        {
                            if (this.ContextShapeInfo == null)
                            {
                                // This could occur if trying to edit only an individual shape. This item
                                // would be deleted from the collection after the shape has been created.
                                // For this reason maintain reference to the ShapeInfo once we find it for
                                // the first time.
                                this.ContextShapeInfo = shapeInfo;
                            }

                            if (this.ContextShapeFixtureInfo == null)
                            {
                                // Starting a new selection, set new current properties
                                SetCurrentProperties(
                                    this.ContextShapeInfo.Speed,
                                    this.ContextShapeInfo.Size,
                                    this.ContextShapeInfo.Phase,
                                    this.ContextShapeInfo.PhaseOffset,
                                    this.ContextShapeInfo.IsReversed,
                                    this.ContextShapeInfo.BeatsPerCycle,
                                    this.ShouldTaggedPropertiesBeOverriden(this.ContextShapeInfo.TaggedProperties, this.ContextShapeInfo.PlaybackType));
                                
                                // Update the shape is empty flag
                                this.IsEmpty = false;
                            }
                            else
                            {
                                // Context shape is a fixture/cell selection
                                double speed = this.ContextShapeFixtureInfo.Speed;
                                double size = this.ContextShapeFixtureInfo.Size;
                                double phase = this.ContextShapeFixtureInfo.Phase;
                                double phaseOffset = this.ContextShapeFixtureInfo.PhaseOffset;

                                if (speed < 0)
                                {
                                    speed = this.ContextShapeInfo.Speed;
                                }

                                if (size < 0)
                                {
                                    size = this.ContextShapeInfo.Size;
                                }

                                if (phase < 0)
                                {
                                    phase = this.ContextShapeInfo.Phase;
                                }

                                if (phaseOffset < 0)
                                {
                                    phaseOffset = this.ContextShapeInfo.PhaseOffset;
                                }

                                SetCurrentProperties(
                                    speed,
                                    size,
                                    phase,
                                    phaseOffset,
                                    this.ContextShapeFixtureInfo.Reversed,
                                    this.ContextShapeInfo.BeatsPerCycle,
                                    this.ShouldTaggedPropertiesBeOverriden(this.ContextShapeFixtureInfo.PropertiesInProgrammer | this.ContextShapeInfo.TaggedProperties, this.ContextShapeInfo.PlaybackType));

                                // Update the shape is empty flag
                                this.IsEmpty = false;
                            }
                        }
                    }
                }
                else
                {
                    // With no context shape, the cache is dropped and the displayed values return
                    // to their defaults.
                    this.ContextShapeInfo = null;
                    this.RefreshProperties();
                }
            }
            catch (FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex);
                this.EditShapes.Remove(this.ContextShapeId.ToString());
                this.ContextShapeId = null;
            }
        }

        /// <summary>
        /// Solo edit a new shape
        /// </summary>
        /// <param name="shape"> Acw Shape info</param>
        private void SoloEditShape(AcwShapeEffectInformation shape)
        {
            // Makes the given shape the only edit shape, keyed by its id string as
            // UpdateContextShape expects, and then makes it the context shape.
            EditShapes.Clear();
            EditShapes.Add(shape.ShapeInformation.Id.ToString(), shape.ShapeInformation.Id);
            ContextShapeId = shape.ShapeInformation.Id;
        }

        public List<AcwShapeEffectInformation> GetShapesOnFixture(int fixtureId)
        {
            // Any exception from the library is swallowed and returned as null, so callers must
            // handle a null list.
            try
            {
                return this.ShapeLibrary.GetShapesOnFixture(fixtureId);
            }
            catch (Exception)
            {
                // This shouldnt be happening but incase for some reason the fixture getscontrolids is deleted mid operation then this could happen...
                return null;
            }
        }

        public List<int> GetFixtureShapeControls(int fixtureId, int shapeId)
        {
            // Same rule as GetShapesOnFixture: any library exception turns into a null result.
            try
            {
                return this.ShapeLibrary.GetFixtureShapeControls(fixtureId, shapeId);
            }
            catch (Exception)
            {
                // This shouldnt be happening but incase for some reason the fixture ControlIds is deleted mid operation then this could happen...
                return null;
            }
        }

        /// <summary>
        /// Targeting particular shape marked for edit shape from the from the running shapes
        /// this function will retreat the last in instance of the programmer shapes.
        /// </summary>
        public void SelectLastShape()
        {
            // reset property overrides property
            currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            // Both flag sets return to 0 before the new shape's values load, so no off flag
            // carries over from the previous edit.
            currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);

            // solo target last shape based on the programmer running shapes.
            AcwShapeEffectInformation shapeItem = ShapeLibrary.GetRunningShapes(AcwShapeSource.Programmer, Programmers.OutputStream).Where(info => info.GetFixtureIds().Any()).LastOrDefault();

            // The last programmer shape with fixtures, in the order the library returns, becomes
            // the sole edit shape. If there is none, the edit set is left alone and the context is
            // re-picked from it.
            if (shapeItem != null)
            {
                SoloEditShape(shapeItem);
            }

            this.UpdateContextShape();
        }

        /// <summary>
        /// True only when the selection expands to at least one sub-fixture and the library lists
        /// the given shape id as available for those ids under the current type filter.
        /// </summary>
        [MenuAction("CanShapeRunOnCells", typeof(TestStringHandler))]
        public bool CanShapeRunOnCells(string shapeId)
        {
            List<int> selectionFixtureIds =
                this.Fixtures
                .GetFixtureSubfixtures(this.Selection.SelectedFixtures, FixtureRange.All<int>(), false)
                .ToList();

            if (selectionFixtureIds.Count() < 1)
            {
                return false;
            }

            var availableShapeInfoEffects = this.ShapeLibrary.GetAvailableShapesForFixtures(
                selectionFixtureIds,
                shapeTypeFilter.Value);

            return availableShapeInfoEffects.Any(i => i.Id == shapeId);
        }

        /// <summary>
        /// Create a shapes using the current programer record mask and output stream
        /// </summary>
        [MenuAction("CreateShape", "Create Shape")]
        public void CreateShape(string shapeId, bool runOnCells, bool absolute)
        {
            // The restore point, the create and the IsAbsolute write share this token. With
            // runOnCells, all cells of the selection are selected first, so the pattern-filtered
            // order includes them. Each handle's OrderX and OrderY become that fixture's position,
            // and the selected group ids are sent with them.
            AcwTransactionToken transactionToken = this.Session.CreateScriptToken();

            history.CreateRestorePoint(AcwRestoreType.CreateShape, transactionToken);

            // Sets cell selection from selected fixtures that are relevant depending
            // on patternfiltering.
            if (runOnCells)
            {
                this.Selection.SelectAllCells(true);
            }

            IEnumerable<FixtureLocation> fixtureOrder =
                this.Selection.PatternFilteredSelection.GetHandleOrder().Select(
                    item => new FixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY });

            // ToList fixes the group ids now, instead of querying the selection lazily during the
            // library call.
            IEnumerable<int> groupIds =
                Groups.GetSelectedGroupHandles(true, false).Select(h => h.TitanId).ToList();

            // Create the shape
            int shapeTitanId = ShapeLibrary.CreateShape(transactionToken, Programmers.CurrentProgrammerIds, fixtureOrder, groupIds, shapeId);

            // Set the speedmaster property
            ShapeLibrary.SetShapePropertyValue(transactionToken, shapeTitanId, new TitanProperty<ShapeProperties>(ShapeProperties.IsAbsolute, absolute));
        }

        /// <summary>
        /// Reverse the shapes selected
        /// </summary>
        [MenuAction("ReverseAll", "Reverse Shapes")]
        public void ReverseAll()
        {
            // Toggles IsReversed on each edit shape by reading its current flag and writing the
            // opposite; Reverse sends a delta instead. Shapes that are not a ShapeInfo are
            // skipped. The first missing shape ends the loop and is only logged.
            AcwTransactionToken transactionToken = this.Session.CreateScriptToken();

            history.CreateRestorePoint(AcwRestoreType.ReverseShapes);

            try
            {
                foreach (int id in EditShapes.Values)
                {
                    var shape = GetShape(id);
                    if (shape != null && shape.ShapeInformation is ShapeInfo)
                    {
                        ShapeLibrary.SetShapePropertyValue(transactionToken, id, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, !((ShapeInfo)shape.ShapeInformation).IsReversed));
                    }
                }
            }
            catch (FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        /// <summary>
        /// Switch on Phase master functiontlity of a shape, so that it overrides the fixtures
        /// </summary>
        /// <param name="switchOn">Whether to switch on the Phase master</param>
        [MenuAction("SetShapePhaseMaster", "Set Shape Phase Master")]
        public void SetShapePhaseMaster(bool switchOn)
        {
            // Needs a context shape, but then writes PhaseMaster to every edit shape, each with
            // its own token.
            try
            {
                if (ContextShapeId != null)
                {
                    foreach (int id in EditShapes.Values)
                    {
                        if (ShapeLibrary != null)
                        {
                            ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), id, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseMaster, switchOn));
                        }
                    }
                }
            }
            catch (FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        /// <summary>
        /// Get's the groups that the shape is linked to.
        /// </summary>
        /// <returns>List of strings</returns>
        [MenuAction("GetAvailableGroups", "Get Shape Groups")]
        public List<MenuItem> GetAvailableGroups()
        {
            // Lists the context shape's groups as menu items captioned with each group's legend,
            // leaving out groups that have no GroupInfo. The cast to ShapeInfo sits inside the
            // GetPropertyOrDefault selector, with an empty sequence passed as the default.
            List<MenuItem> menuItems = new List<MenuItem>();

            if (ContextShapeId != null)
            {
                IEnumerable<int> groupIds = GetShape(((int)ContextShapeId)).GetPropertyOrDefault(info => ((ShapeInfo)info).GroupIds, Enumerable.Empty<int>());
                foreach (var id in groupIds)
                {
                    GroupStateInfo groupInfo = Groups.GetGroupInfoFromTitanId(id);

                    if (groupInfo.GroupInfo != null)
                    {
                        MenuItem item = new MenuItem(id.ToString(), "Group", groupInfo.GroupInfo.Legend);
                        menuItems.Add(item);
                    }
                }
            }

            return menuItems;
        }

        [MenuAction("SetShapeGroupEdit", "Set Shape Group To Edit")]
        public void SetShapeGroupEdit(string targetId)
        {
            int groupId;

            // Non-numeric ids are ignored. A numeric id raises Shapes.GroupHandle with that
            // group's handle, through BeginFireEvent rather than FireEvent.
            if (Int32.TryParse(targetId, out groupId))
            {
                this.Provider.BeginFireEvent("Shapes.GroupHandle", new ActionParameter("groupHandle", Groups.GetGroupHandle(groupId)));
            }
        }
        #region Events
        /// <summary>
        /// Context clear event.
        /// </summary>
        public event EventHandler ClearContext;

        /// <summary>
        /// Clear the shape context
        /// </summary>
        [MenuAction("ClearContext", "Clear Context")]
        public void ClearShapeViewContext()
        {
            if (this.ClearContext != null)
            {
                this.ClearContext(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Titan Ids

        /// <summary>
        /// Resolves a Titan shape id to its effect information through the shape controller. It
        /// returns null when the controller is missing, the id is 0, or no state info exists.
        /// Callers that read .ShapeInformation directly assume the shape is known.
        /// </summary>
        public AcwShapeEffectInformation GetShape(int shapeId)
        {
            if (this.Shapes != null && shapeId != 0)
            {
                ShapeStateInfo shapeInfo = this.Shapes.GetShapeInfo(shapeId);
                if (shapeInfo != null)
                {
                    return shapeInfo.ShapeInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The property id string is cast to ShapeProperties, the same explicit conversion used for
        /// "MasterSpeed". The value is written without coercion.
        /// </summary>
        [MenuAction("SetShapeProperty", "Set Shape Property")]
        public void SetShapeProperty(int titanId, String propertyId, Object value)
        {
            this.Shapes.ShapeLibrary.SetShapePropertyValue(
                this.Shapes.Session.CreateToken(),
                titanId,
                new TitanProperty<ShapeProperties>((ShapeProperties)propertyId, value));
        }

        #endregion

        /// <summary>
        /// Gets or sets the CurrentSpeed.
        /// It is used for setting the speed of the current shape (master speed)
        /// It is ranged between 0.2 and 3600, lowest number is the fastest speed and highest number
        /// is the slowest speed.
        /// </summary>
        public double CurrentSpeed
        {
            get
            {
                return currentSpeed.Value;
            }

            set
            {
                currentSpeed.Value = value;
            }
        }

        /// <summary>
        /// Clamps seconds per cycle, so 0.1 becomes 0.2 and 5000 becomes 3600. In BPM, which is 60
        /// divided by seconds, this range runs from 300 down to 1/60.
        /// </summary>
        public static double Speed_CoerceValue(double value)
        {
            if (value < 0.2)
            {
                return 0.2;
            }

            if (value > 3600)
            {
                return 3600;
            }

            return value;
        }

        /// <summary>
        /// Sets a new CurrentSpeed value in seconds
        /// currentSpeed is in seconds but the shape master speed setting is defined in bpms
        /// therefore use the below method to convert the new speed to the shape speed master setting.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">Event data for the <see cref="ActionParameterChangedEventArgs"/> event.</param>
        [MenuPropertyChanged("Speed", "Set Shape Speed")]
        protected void Speed_ValueChanged(object sender, EventArgs args)
        {
            // Only writes by a non-Owner author reach the server; Owner writes come from this
            // class refreshing the display. Seconds become BPM as 60 / seconds, so 2 s becomes 30
            // BPM. With a context fixture the BPM goes to the selected fixtures of each edit
            // shape; otherwise it becomes each shape's MasterSpeed and fixture overrides are
            // cleared.
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                try
                {
                    var transactionToken = Session.CreateScriptToken();
                    foreach (int shapeId in EditShapes.Values)
                    {
                        if (UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Speed, (CurrentSpeed <= 0) ? 0 : 60 / CurrentSpeed));
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(transactionToken, shapeId, new TitanProperty<ShapeProperties>((ShapeProperties)"MasterSpeed", (CurrentSpeed <= 0) ? 0 : 60 / CurrentSpeed));
                        }
                    }
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }

            // The BPM mirror is updated for every author and written as Owner, so
            // BpmSpeed_ValueChanged does not convert it back. A speed of 0 or less would give 0
            // BPM.
            currentBpmSpeed.SetValue((CurrentSpeed <= 0) ? 0 : 60 / CurrentSpeed, MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>
        /// Sets the Context shape's Speed property to speedValueToSet
        /// </summary>
        /// <param name="shapeId">The shape Id that Speed.</param>
        /// <param name="speedValueToSet">The new speed value in seconds.</param>
        /// <param name="fixtureIds">fixtures and cells to set the speed for</param>
        [MenuAction("SetShapeSpeed", "Set Shape Speed")]
        public void SetShapeSpeed(int shapeId, double speedValueToSet, IEnumerable<int> fixtureIds)
        {
            // Converts seconds to BPM and sets one shape's MasterSpeed, so 0.5 s becomes 120 BPM.
            // Zero or negative input writes 0.
            if (ShapeLibrary != null)
            {
                ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), shapeId, new TitanProperty<ShapeProperties>((ShapeProperties)"MasterSpeed", (speedValueToSet <= 0) ? 0 : 60 / speedValueToSet));
            }
        }

        [MenuAction("SetShapeDirection", "Set Shape Direction")]
        [MenuDebug(typeof(VoidDebugger))]
        public void SetShapeDirection(int shapeId, object direction)
        {
            // This overload opens its own token. The token overload lets SetCurrentShapesDirection
            // group the type change with its property write.
            SetShapeDirection(
                this.Session.CreateToken(),
                shapeId,
                direction);
        }

        public void SetShapeDirection(AcwTransactionToken token, int shapeId, object direction)
        {
            if (ShapeLibrary != null)
            {
                // The direction object is cast to string, so callers must pass the direction type
                // id, such as info.TypeId.
                ShapeLibrary.SetShapeDirection(token, shapeId, (string)direction);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentBpmSpeed. This updates the Speed property and causes the
        /// related methods to fire.
        /// </summary>
        public double CurrentBpmSpeed
        {
            get
            {
                return currentBpmSpeed.Value;
            }

            set
            {
                currentBpmSpeed.Value = value;
            }
        }

        /// <summary>
        /// Only negative values are clamped, to 0. There is no upper bound.
        /// </summary>
        public static double BpmSpeed_CoerceValue(double value)
        {
            if (value < 0)
            {
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Sets a new BPM value in BPMs
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">Event data for the <see cref="ActionParameterChangedEventArgs"/> event.</param>
        [MenuPropertyChanged("BpmSpeed")]
        protected void BpmSpeed_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                // BPM to seconds: 120 BPM gives 0.5 s, and 0 or below gives the 0.2 s floor
                // instead of dividing by zero.
                CurrentSpeed = (CurrentBpmSpeed <= 0) ? 0.2 : 60 / CurrentBpmSpeed;
            }
        }

        /// <summary>
        /// Gets or sets the CurrentSize.
        /// It is used for setting the size of the current shape.
        /// It is ranged between 0 and 1.
        /// </summary>
        public double CurrentSize
        {
            get
            {
                return currentSize.Value;
            }

            set
            {
                currentSize.Value = value;
            }
        }

        /// <summary>
        /// Clamps to 0–1, so 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public static double Size_CoerceValue(double value)
        {
            if (value > 1)
            {
                return 1;
            }

            if (value < 0)
            {
                return 0;
            }

            return value;
        }

        [MenuPropertyChanged("Size", "Set Shape Size")]
        protected void Size_ValueChanged(object sender, EventArgs args)
        {
            // Uses the same author rule as speed. Size is sent unconverted, either to the selected
            // fixtures or as the shape size with fixture overrides cleared.
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                try
                {
                    var transactionToken = Session.CreateScriptToken();
                    foreach (int shapeId in EditShapes.Values)
                    {
                        if (UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, CurrentSize));
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.Size, CurrentSize));
                        }
                    }
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Gets or sets the CurrentSpread. It is at least 1.
        /// </summary>
        public int CurrentSpread
        {
            get
            {
                return currentSpread.Value;
            }

            set
            {
                currentSpread.Value = value;
            }
        }

        /// <summary>
        /// Anything below 1 becomes 1, so the derived phase of 360 / spread does not divide by
        /// zero.
        /// </summary>
        public static int Spread_CoerceValue(int value)
        {
            if (value < 1)
            {
                return 1;
            }

            return value;
        }

        [MenuPropertyChanged("Spread")]
        protected void Spread_ValueChanged(object sender, EventArgs args)
        {
            // Spread is stored only as a phase. A user spread of 4 sets phase 90 with the same
            // author, which makes Phase_ValueChanged send the phase and recompute spread as Owner:
            // round(360 / 90) = 4.
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                double phaseValue = CurrentSpread > 0 ? 360.0 / CurrentSpread : 0;
                currentPhase.SetValue(phaseValue, eventData.Author);
            }
        }

        [MenuAction("SetShapeSpread", typeof(Action<int, int, IEnumerable<int>>))]
        public void SetShapeSpread (int shapeId, int spread, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                // Converts a spread count to degrees, so 3 becomes 120, and passes it to
                // SetShapePhase. A spread of 0 or less gives phase 0.
                double phaseValue = spread > 0 ? 360.0 / spread : 0;
                SetShapePhase(shapeId, phaseValue, fixtureIds);
            }
        }

        [MenuAction("SetShapeOff", "Set Shape Off")]
        public void SetShapeOff(int shapeId, bool value, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsOff, value));
            }
        }

        [MenuAction("SetShapeReversed", "Reverse Shape Proprty")]
        public void SetShapeReversed(int shapeId, bool value, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, value));
            }
        }

        /// <summary>
        /// Gets or sets the CurrentPhase.
        /// It is used for setting the Phase of the current shape.
        /// It is ranged between 0-360.
        /// </summary>
        public double CurrentPhase
        {
            get
            {
                return currentPhase.Value;
            }

            set
            {
                currentPhase.Value = value;
            }
        }

        /// <summary>
        /// Wraps rather than clamps: 370 becomes 0 and -10 becomes 360, so stepping past either end
        /// jumps to the other. Values from 0 to 360 pass through unchanged.
        /// </summary>
        public static double Phase_CoerceValue(double value)
        {
            if (value > 360)
            {
                return 0;
            }

            if (value < 0)
            {
                return 360;
            }

            return value;
        }

        [MenuPropertyChanged("Phase", "Set Phase")]
        protected void Phase_ValueChanged(object sender, EventArgs args)
        {
            // User writes go to every edit shape, per selected fixture when a context fixture is
            // active or shape-wide with fixture overrides cleared.
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                var transactionToken = Session.CreateToken();
                foreach (int shapeId in EditShapes.Values)
                {
                    if (UsingShapeFixtureProperties)
                    {
                        ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, CurrentPhase));
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.Phase, CurrentPhase));
                    }
                }
            }

            {
                // Spread is recomputed for every author and written as Owner, so
                // Spread_ValueChanged does not push it back. Phase 100 gives floor(3.6 + 0.5) = 4,
                // and phase 0 gives 1.
                int spreadValue = CurrentPhase > 0 ? (int)Math.Floor((double)360 / CurrentPhase + 0.5) : 1;
                currentSpread.SetValue(spreadValue, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuAction("SetShapePhase", "Set Shape Phase")]
        public void SetShapePhase(int shapeId, double phaseToSet, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                // The phase is narrowed to float here, whereas the value-changed handler writes a
                // double.
                ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.Phase, (float)phaseToSet));
            }
        }

        /// <summary>
        /// Gets or sets the CurrentPhaseOffset. Used as a master Offset for any selected shapes.
        /// It is ranged between 0-360.
        /// </summary>
        public double CurrentPhaseOffset
        {
            get
            {
                return currentPhaseOffset.Value;
            }

            set
            {
                currentPhaseOffset.Value = value;
            }
        }

        /// <summary>
        /// Wraps in the same way as Phase_CoerceValue: 400 becomes 0 and -5 becomes 360.
        /// </summary>
        public static double PhaseOffset_CoerceValue(double value)
        {
            if (value > 360)
            {
                return 0;
            }

            if (value < 0)
            {
                return 360;
            }

            return value;
        }

        [MenuPropertyChanged("PhaseOffset", "Set Phase Offset")]
        protected void PhaseOffset_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                var transactionToken = Session.CreateToken();
                foreach (int shapeId in EditShapes.Values)
                {
                    if (UsingShapeFixtureProperties)
                    {
                        ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Offset, CurrentPhaseOffset));
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, CurrentPhaseOffset));
                    }
                }
            }
        }

        [MenuAction("SetShapePhaseOffset", "Set Shape Phase Offset")]
        public void SetShapePhaseOffset(int shapeId, double phaseToSet, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                ShapeLibrary.SetShapePropertyValue(this.Session.CreateToken(), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, (float)phaseToSet));
            }
        }

        public bool ShapeFixtureOff
        {
            get
            {
                return shapeFixtureOff.Value;
            }

            set
            {
                shapeFixtureOff.Value = value;
            }
        }

        /// <summary>
        /// Writes the inverse of ShapeFixtureOff to the fixtures' Off property, so a displayed true
        /// sends Off false.
        /// </summary>
        public void SetShapeFixturesOnOff(AcwTransactionToken token, int shapeId, List<int> fixtureIds)
        {
            ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Off, !ShapeFixtureOff));
        }

        /// <summary>
        /// Writes one per-fixture override after coercion. Speed input is in seconds and is sent as
        /// BPM: 4 s becomes 15 BPM, and 0.1 s is clamped to 0.2 and becomes 300 BPM. Spread and
        /// None throw ArgumentException.
        /// </summary>
        public void SetShapeFixturesValue(AcwTransactionToken token, int shapeId, double newValue, ShapeParameters property, List<int> fixtureIds) 
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, Size_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Speed: 
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Speed, 60 / Speed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Tempo:
                    // Tempo and Speed both write the per-light Speed property. Speed is clamped as
                    // seconds and converted to BPM, and Tempo is clamped as BPM and written as is.
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Speed, BpmSpeed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Phase: 
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, Phase_CoerceValue(newValue)));
                    break;
                case ShapeParameters.PhaseOffset: 
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Offset, PhaseOffset_CoerceValue(newValue)));
                    break;
                default:
                    throw new ArgumentException(string.Format("Tried to set a shape fixture from a null or invalid value, shape property {0}", property), "property");
            }
        }

        /// <summary>
        /// Writes -1, which UpdateContextShapeProperties and OnShapeParameterChanged treat as
        /// unset, so these fixtures fall back to the shape-level value. Speed and Tempo share the
        /// Speed property, and Spread and None throw.
        /// </summary>
        public void ResetShapeFixturesValue(AcwTransactionToken token, int shapeId, ShapeParameters property, List<int> fixtureIds)
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, -1.0));
                    break;
                case ShapeParameters.Speed:
                case ShapeParameters.Tempo:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Speed, -1.0));
                    break;
                case ShapeParameters.Phase:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, -1.0));
                    break;
                case ShapeParameters.PhaseOffset:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Offset, -1.0));
                    break;
                default:
                    throw new ArgumentException(string.Format("Tried to set a shape fixture from a null or invalid value, shape property {0}", property), "property");
            }
        }

        /// <summary>
        /// Shape-wide counterpart of SetShapeFixturesValue, with the same coercion and the same
        /// seconds-to-BPM rule for Speed. It writes MasterSpeed instead of the fixture Speed
        /// property.
        /// </summary>
        public void SetShapeValue(AcwTransactionToken token, int id, float newValue, ShapeParameters property)
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Size, Size_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Speed:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>((ShapeProperties)"MasterSpeed", 60 / Speed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Tempo:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>((ShapeProperties)"MasterSpeed", BpmSpeed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Phase:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Phase, Phase_CoerceValue(newValue)));
                    break;
                case ShapeParameters.PhaseOffset:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, PhaseOffset_CoerceValue(newValue)));
                    break;
                default:
                    throw new ArgumentException(string.Format("Tried to set a shape from a null or invalid value, shape property {0}", property), "property");
            }
        }

        /// <summary>
        /// Gets or sets the CurrentReversed. When setting a new value it automatically
        /// fires MenuPropertyChanged to set state in database.
        /// </summary>
        public bool CurrentReversed
        {
            get
            {
                return currentReversed.Value;
            }

            set
            {
                currentReversed.Value = value;
            }
        }

        [MenuPropertyChanged("Reversed", "Reverse Shape Property")]
        protected void Reversed_ValueChanged(object sender, EventArgs args)
        {
            // Uses the same author rule. The flag goes to the selected fixtures of each edit
            // shape, or to each shape's IsReversed with fixture overrides cleared.
            ActionParameterChangedEventArgs eventData = args as ActionParameterChangedEventArgs;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                try
                {
                    var transactionToken = Session.CreateToken();
                    foreach (int shapeId in EditShapes.Values)
                    {
                        if (UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Reversed, CurrentReversed));
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, CurrentReversed));
                        }
                    }
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Set the Reversed property.
        /// </summary>
        [MenuAction("Reverse", "Reverse")]
        public void Reverse()
        {
            // Sends PropertyDelta(true) instead of a fixed flag, the same delta form the wheel
            // handlers use, either to the selected fixtures or shape-wide.
            history.CreateRestorePoint(AcwRestoreType.ReverseShapes);

            try
            {
                AcwTransactionToken transactionToken = this.Session.CreateScriptToken();
                foreach (int shapeId in EditShapes.Values)
                {
                    if (UsingShapeFixtureProperties)
                    {
                        ShapeLibrary.SetShapeFixturePropertyValue(transactionToken, shapeId, Selection.GetSelectedFixtureIds(), new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Reversed, new PropertyDelta(true)));
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValue(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, new PropertyDelta(true)));
                    }
                }
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        /// <summary>
        /// Gets or sets the currentPropertiesInProgrammer. Used to determine the status of the shape properties within
        /// the programmer.
        /// </summary>
        public int CurrentPropertiesInProgrammer
        {
            get
            {
                return currentPropertiesInProgrammer.Value;
            }

            set
            {
                currentPropertiesInProgrammer.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the CurrentOffProperties. OFF properties override any existing shape properties
        /// when the shape is contained in the programmer
        /// </summary>
        public int CurrentOffProperties
        {
            get
            {
                return currentOffProperties.Value;
            }

            set
            {
                currentOffProperties.Value = value;
            }
        }

        public double CurrentBeatCount
        {
            get
            {
                return currentBeatCountProperty.Value;
            }

            set
            {
                currentBeatCountProperty.Value = value;
            }
        }

        /// <summary>
        /// User edits write the count as an AcwBeatCount to the BeatsPerCycle of every edit shape.
        /// There is no per-fixture variant.
        /// </summary>
        [MenuPropertyChanged("BeatCount", "Set BeatCount")]
        private void CurrentBeatCount_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            ActionParameterChangedEventArgs eventData = args;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                AcwTransactionToken transactionToken = this.Session.CreateToken();
                foreach (int shapeId in this.EditShapes.Values)
                {
                    this.ShapeLibrary.SetShapePropertyValue(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, new AcwBeatCount(CurrentBeatCount)));
                }
            }
        }

        public AcwBeatCountSource CurrentBeatCountSource
        {
            get
            {
                return currentBeatCountSourceProperty.Value;
            }

            set
            {
                currentBeatCountSourceProperty.Value = value;
            }
        }

        /// <summary>
        /// Choosing Custom resets each edit shape to a beat count of 1. Any other source writes
        /// AcwBeatCount.ShapeSpread.
        /// </summary>
        [MenuPropertyChanged("BeatCountSource", "Set BeatCount")]
        private void CurrentBeatCountSource_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            ActionParameterChangedEventArgs eventData = args;
            bool changedByFixtureOrCell = eventData != null && eventData.Author != MenuPropertyAuthorCredentials.Owner;

            if (changedByFixtureOrCell)
            {
                AcwTransactionToken transactionToken = this.Session.CreateToken();
                foreach (int shapeId in EditShapes.Values)
                {
                    if (CurrentBeatCountSource == AcwBeatCountSource.Custom)
                    {
                        ShapeLibrary.SetShapePropertyValue(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, new AcwBeatCount(1)));
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValue(transactionToken, shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, AcwBeatCount.ShapeSpread));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current property values
        /// </summary>
        /// <param name="speed">Current speed value</param>
        /// <param name="size">Current size value</param>
        /// <param name="phase">Current phase value</param>
        /// <param name="phaseOffset">Current offset value</param>
        /// <param name="reversed">Current reversed value</param>
        /// <param name="propertiesInProgrammer"> Current state of the propeties</param>
        private void SetCurrentProperties(
            double speed,
            double size,
            double phase,
            double phaseOffset,
            bool reversed,
            AcwBeatCount beatCount,
            AcwShapeTaggedProperty propertiesInProgrammer)
        {
            // The incoming speed is in BPM, so 30 BPM shows as 2 s and the BPM mirror shows 30; 0
            // or less shows 0 s. Every write here uses the Owner credential, so none of them is
            // sent back to the server.
            currentSpeed.SetValue((speed <= 0) ? 0 : 60 / speed, MenuPropertyAuthorCredentials.Owner);
            currentBpmSpeed.SetValue(speed, MenuPropertyAuthorCredentials.Owner);
            currentSize.SetValue(size, MenuPropertyAuthorCredentials.Owner);
            currentPhase.SetValue(phase, MenuPropertyAuthorCredentials.Owner);

            // Spread display: phase 90 gives floor(4 + 0.5) = 4, and phase 0 gives 1.
            currentSpread.SetValue((phase > 0) ? (int)Math.Floor(360 / phase + 0.5) : 1, MenuPropertyAuthorCredentials.Owner);

            currentPhaseOffset.SetValue(phaseOffset, MenuPropertyAuthorCredentials.Owner);
            currentReversed.SetValue(reversed, MenuPropertyAuthorCredentials.Owner);
            currentPropertiesInProgrammer.SetValue((int)propertiesInProgrammer, MenuPropertyAuthorCredentials.Owner);
            // Off flags that are now in the programmer are removed, so off 0b0110 with programmer
            // flags 0b0010 leaves 0b0100. This relies on the line above having already updated
            // currentPropertiesInProgrammer.
            currentOffProperties.SetValue(currentOffProperties.Value & ~currentPropertiesInProgrammer.Value, MenuPropertyAuthorCredentials.Owner);
            currentBeatCountProperty.SetValue(beatCount.Count, MenuPropertyAuthorCredentials.Owner);
            // IsCustom chooses the source. Any non-custom beat count is shown as ShapeSpread.
            currentBeatCountSourceProperty.SetValue(beatCount.IsCustom ? AcwBeatCountSource.Custom : AcwBeatCountSource.ShapeSpread, MenuPropertyAuthorCredentials.Owner);
        }

        #region shapes edit pages
        /// <summary>
        /// These delegate types describe handler signatures; MenuItemsSubBooleanHandler and
        /// ShapeInformationHandler are named in MenuAction attributes of this class.
        /// </summary>
        public delegate void AttributeGroupTypesHandler(AttributeBankNames group);

        public delegate void ShapePropertiesHandler(AcwShapeTaggedProperty shapePropery);

        public delegate List<MenuItem> ShapesListHandler(bool highlight);

        public delegate List<MenuItem> MenuItemsSubBooleanHandler(int parameter1, int parameter2, bool boolValue);

        public delegate void ShapeInformationHandler(ShapeStateInfo shapeInformation);

        /// <summary>
        /// Set the current selected shapes to be displayed on view
        /// </summary>
        /// <param name="handle"> Palette or playback cue handle holding the shapes</param>
        [MenuAction("SetSelectedViewShapes", typeof(ItemHandleHandler))]
        public void SetSelectedViewShapes(Handle handle)
        {
            // Lists the non-system shapes of a palette's or playback cue's cue, each resolved
            // through the shape controller. Any other handle type, or a null handle, yields an
            // empty list.
            List<ShapeStateInfo> selectedViewShapes = new List<ShapeStateInfo>();

            if (handle != null)
            {
                PlaybackCueInformation cue = null;

                if (handle is PaletteHandle)
                {
                    PaletteHandle paletteHandle = ((PaletteHandle)handle);
                    cue = paletteHandle.Info.Cue;
                }
                else if (handle is PlaybackCueHandle)
                {
                    PlaybackCueHandle playbackHandle = ((PlaybackCueHandle)handle);
                    cue = playbackHandle.Info.Cue;
                }

                if (cue != null)
                {
                    IEnumerable<int> shapeIds = cue.GetShapeIdsExcept(AcwShapeType.System);
                    selectedViewShapes.AddRange(shapeIds.Select(id => Shapes.GetShapeInfo(id)));
                }
            }
            this.SelectedViewShapes = selectedViewShapes;
        }

        public List<ShapeStateInfo> SelectedViewShapes
        {
            get { return selectedViewShapes.Value; }
            set { selectedViewShapes.Value = value; }            
        }

        /// <summary>
        /// Set the current selected shape info to be deisplayed for editing purposes.
        /// </summary>
        /// <param name="shapeInformation"> Current Shape Info</param>
        [MenuAction("SetSelectedViewShape", typeof(ShapeInformationHandler))]
        public void SetSelectedViewShapes(ShapeStateInfo shapeInformation)
        {
            this.SelectedViewShape = shapeInformation;
        }

        public ShapeStateInfo SelectedViewShape
        {
            get { return selectedViewShape.Value; }

            // The name follows the new value only when its state info carries a ShapeInfo;
            // otherwise the previous name stays.
            set 
            {
                selectedViewShape.Value = value;
                if (selectedViewShape.Value.ShapeInfo != null)
                {
                    this.SelectedViewShapeName = selectedViewShape.Value.ShapeInfo.ShapeInformation.Legend;
                }
            }
        }
        
        public string SelectedViewShapeName
        {
            get { return selectedViewShapeName.Value; }
            set { selectedViewShapeName.Value = value; }            
        }

        /// <summary>
        /// Sets the current Cue or a palette Handle to the shapeEditor.
        /// </summary>
        /// <param name="handle">The playback cue or palette handle.</param>
        [MenuAction("SetSelectedPlaybackCueHandle", typeof(ItemHandleHandler))]
        public void SetSelectedPlaybackCueHandle(Handle handle)
        {
            // A playback cue is named by its cue description and a palette by ToString. Other
            // handle types leave both properties unchanged.
            if (handle is PlaybackCueHandle)
            {
                this.SelectedPlaybackCueHandle = (PlaybackCueHandle)handle;
                this.SelectedPlaybackCueName = ((PlaybackCueHandle)handle).Info.Cue.GetDescription();
            }
            else if (handle is PaletteHandle)
            {
                this.SelectedPlaybackCueHandle = (PaletteHandle)handle;
                this.SelectedPlaybackCueName = ((PaletteHandle)handle).ToString();
            }
        }

        public string SelectedPlaybackCueName
        {
            get { return this.selectedPlaybackCueName.Value; }
            set { this.selectedPlaybackCueName.Value = value; }
        }

        public Handle SelectedPlaybackCueHandle
        {
            get { return this.selectedPlaybackCueHandle.Value; }
            set { this.selectedPlaybackCueHandle.Value = value; }
        }

        public int SelectedViewShapeId
        {
            get { return selectedViewShapeId.Value; }
            set { selectedViewShapeId.Value = value; }
        }

        #endregion

        /// <summary>
        /// The id and name are updated before ContextShapeChanged fires. An unknown id shows an
        /// empty name.
        /// </summary>
        [MenuAction("RaiseShapeSelected", typeof(IntHandler))]
        public void RaiseShapeSelected(int shapeId)
        {
            this.SelectedViewShapeId = shapeId;

            var shape = this.GetShape(shapeId);

            if (shape != null)
            {
                this.SelectedViewShapeName = shape.ShapeInformation.Legend;
            }
            else
            {
                this.SelectedViewShapeName = string.Empty;
            }

            Provider.FireEvent("Editor.Shapes.ContextShapeChanged");
        }

        /// <summary>
        /// Returns the displayed value for Phase, Size, Speed (in seconds) and PhaseOffset. Spread,
        /// Tempo and None give 0.
        /// </summary>
        public double GetShapeParameter(ShapeParameters param)
        {
            switch (param)
            {
                case ShapeParameters.Phase:
                    return this.CurrentPhase;
                case ShapeParameters.Size:
                    return this.CurrentSize;
                case ShapeParameters.Speed:
                    return this.CurrentSpeed;
                case ShapeParameters.PhaseOffset:
                    return this.CurrentPhaseOffset;
            }

            return 0;
        }

        /// <summary>
        /// Handles changes reported by the server. For the context shape, negative fields count as
        /// unset and are filled from the displayed values before the display and the cached
        /// ContextShapeInfo are updated. Separately, when no properties are reported as in the
        /// programmer, the Shape bit is cleared on each fixture of that shape. Any exception drops
        /// the context shape from EditShapes and clears it.
        /// </summary>
        private void OnShapeParameterChanged(ShapeChangedData info)
        {
            try
            {
                if (info != null && info.ShapeId == this.ContextShapeId)
                {
                    // Reuse the current values if it has not been set
                    if (info.Speed < 0)
                    {
                        // The BPM mirror is used, not CurrentSpeed, because info.Speed is in BPM.
                        // With 30 BPM displayed, an unset speed stays at 30.
                        info.Speed = Convert.ToSingle(CurrentBpmSpeed);
                    }
                    if (info.Size < 0)
                    {
                        info.Size = Convert.ToSingle(CurrentSize);
                    }
                    if (info.Phase < 0)
                    {
                        info.Phase = Convert.ToSingle(CurrentPhase);
                    }
                    if (info.PhaseOffset < 0)
                    {
                        info.PhaseOffset = Convert.ToSingle(CurrentPhaseOffset);
                    }

                    // Set the current values
                    this.SetCurrentProperties(
                        info.Speed,
                        info.Size,
                        info.Phase,
                        info.PhaseOffset,
                        info.Reversed,
                        info.BeatsPerCycle,
                        this.ShouldTaggedPropertiesBeOverriden(info.PropertiesInProgrammer, info.PlaybackType));

                    //Update the shape to refelect the changes that are made
                    if (this.ContextShapeInfo != null)
                    {
                        this.ContextShapeInfo.Speed = info.Speed;
                        this.ContextShapeInfo.Size = info.Size;
                        this.ContextShapeInfo.Phase = info.Phase;
                        this.ContextShapeInfo.PhaseOffset = info.PhaseOffset;
                        this.ContextShapeInfo.IsReversed = info.Reversed;
                        this.ContextShapeInfo.TaggedProperties = info.PropertiesInProgrammer;
                    }

                }

                // if a shapes properties are in the programmer and if any fixture info says its not in the programmer do:
                if (info.PropertiesInProgrammer == AcwShapeTaggedProperty.None)
                {
                    ShapeInfo shape = this.GetShape(info.ShapeId).ShapeInformation as ShapeInfo;
                    if (shape != null)
                    {
                        FixtureStateInfo fInfo;
                        foreach (int fixtureId in shape.FixtureIds)
                        {
                            Fixtures.TryGetFixtureInfo(fixtureId, out fInfo);

                            if (fInfo != null)
                            {
                                fInfo.ShapeParameterDisplay = this.CurrentWheelParameter;
                                // &= ~ clears only the Shape bit and leaves other attribute groups
                                // in the programmer as they are.
                                fInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.Shape;
                            }
                        }
                    }
                }
            }            
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
                this.EditShapes.Remove(this.ContextShapeId.ToString());
                this.ContextShapeId = null;
            }
        }

        public ShapeParameters CurrentWheelParameter
        {
            get
            {
                return selectedShapeParameter.Value;
            }

            set
            {
                selectedShapeParameter.Value = value;
            }
        }

        /// <summary>
        /// A new wheel parameter refreshes the fixture state, so each fixture shows the newly
        /// chosen parameter.
        /// </summary>
        [MenuPropertyChanged("SelectedShapeParameter")]
        private void SelectedShapeParameter_ValueChanged(object sender, EventArgs args)
        {
            UpdateFixtureShapeInfo();
        }

        [MenuAction("SetCurrentParameter")]
        public void SetCurrentParameter(string name)
        {
            // Enum.Parse accepts member names such as "Phase" or numeric strings, and throws for
            // anything else.
            CurrentWheelParameter = (ShapeParameters)Enum.Parse(typeof(ShapeParameters), name);
        }

        [MenuAction("IncrementWheelParameter", "Wheel Shape Attribute")]
        public void IncrementWheelParameter(int wheelIndex, double value, double timeDelta)
        {
            // A new token starts when another wheel moves or timeDelta exceeds 1.0; otherwise this
            // move joins the previous token.
            if (this.lastWheelIndex != wheelIndex || timeDelta > 1.0)
            {
                this.shapeWheelToken = this.Session.CreateScriptToken();
            }

            this.lastWheelIndex = wheelIndex;
            // The parameter is offset by the wheel index. With Size selected, wheel 0 edits Size,
            // wheel 1 edits Phase, and wheel 2 lands on Spread, which has no case here because the
            // step methods handle it. Sums past the enum, such as 7, match no case.
            switch ((ShapeParameters)((int)CurrentWheelParameter + wheelIndex))
            {
                case ShapeParameters.Speed:

                    // Deltas are scaled per parameter: a value of 1 moves speed by 6 BPM, size by
                    // 1, and phase or offset by 60 degrees.
                    foreach (int shapeId in this.EditShapes.Values)
                    {
                        if (this.UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                               this.shapeWheelToken,
                                               shapeId,
                                               this.Selection.GetSelectedFixtureIds(),
                                               new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Speed, new PropertyDelta(value * 6)));
                        }
                        else
                        {
                            this.ShapeLibrary.SetShapePropertyValue(
                                this.shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>((ShapeProperties)"MasterSpeed", new PropertyDelta(value * 6)));
                        }
                    }

                    break;

                case ShapeParameters.Size:

                    foreach (int shapeId in this.EditShapes.Values)
                    {
                        if (this.UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                               this.shapeWheelToken,
                                               shapeId,
                                               this.Selection.GetSelectedFixtureIds(),
                                               new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, new PropertyDelta(value)));
                        }
                        else
                        {
                            this.ShapeLibrary.SetShapePropertyValue(
                                this.shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>(ShapeProperties.Size, new PropertyDelta(value)));
                        }
                    }

                    break;

                case ShapeParameters.Phase:

                    foreach (int shapeId in this.EditShapes.Values)
                    {
                        if (this.UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                               this.shapeWheelToken,
                                               shapeId,
                                               this.Selection.GetSelectedFixtureIds(),
                                               new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, new PropertyDelta(value * 60)));
                        }
                        else
                        {
                            this.ShapeLibrary.SetShapePropertyValue(
                                this.shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>(ShapeProperties.Phase, new PropertyDelta(value * 60)));
                        }
                    }

                    break;

                case ShapeParameters.PhaseOffset:

                    foreach (int shapeId in this.EditShapes.Values)
                    {
                        if (this.UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                               this.shapeWheelToken,
                                               shapeId,
                                               this.Selection.GetSelectedFixtureIds(),
                                               new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Offset, new PropertyDelta(value * 60)));
                        }
                        else
                        {
                            this.ShapeLibrary.SetShapePropertyValue(
                                this.shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, new PropertyDelta(value * 60)));
                        }
                    }

                    break;
            }

            if (!this.AddRemoveFixtures)
            {
                this.Selection.StartNewSelection = true;
            }
        }

        [MenuAction("IncrementWheelParameterFast", "Wheel Shape Attribute")]
        public void IncrementWheelParameterFast(int wheelIndex, double value, double timeDelta)
        {
            // Multiplies the value before the normal increment. Combined with the factors there,
            // one unit moves speed by 120 BPM (20 × 6), size by 10, and phase or offset by 3000
            // degrees (50 × 60). Parameters without a case pass through unscaled.
            switch ((ShapeParameters)((int)CurrentWheelParameter + wheelIndex))
            {
                case ShapeParameters.Speed:
                    value *= 20;
                    break;
                case ShapeParameters.Size:
                    value *= 10;
                    break;
                case ShapeParameters.Phase:
                    value *= 50;
                    break;
                case ShapeParameters.PhaseOffset:
                    value *= 50;
                    break;
            }

            IncrementWheelParameter(wheelIndex, value, timeDelta);
        }

        [MenuAction("StepNextWheelParameter", "Wheel Shape Attribute")]
        public void StepNextWheelParameter(int wheelIndex, double timeDelta)
        {
            // Raises spread by 1 when this wheel lands on Spread and ignores any other parameter.
            // Token handling matches IncrementWheelParameter.
            if (this.lastWheelIndex != wheelIndex || timeDelta > 1.0)
            {
                this.shapeWheelToken = this.Session.CreateScriptToken();
            }

            this.lastWheelIndex = wheelIndex;
            switch ((ShapeParameters)((int)CurrentWheelParameter + wheelIndex))
            {
                case ShapeParameters.Spread:

                    foreach (int shapeId in EditShapes.Values)
                    {
                        if (UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                    shapeWheelToken,
                                    shapeId,
                                    Selection.GetSelectedFixtureIds(),
                                    new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Spread, new PropertyDelta(1)));
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValue(
                                shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>(ShapeProperties.Spread, new PropertyDelta(1)));
                        }
                    }

                    break;
            }

            if (!this.AddRemoveFixtures)
            {
                this.Selection.StartNewSelection = true;
            }
        }

        [MenuAction("StepPreviousWheelParameter", "Wheel Shape Attribute")]
        public void StepPreviousWheelParameter(int wheelIndex, double timeDelta)
        {
            // Lowers spread by 1 under the same rules as StepNextWheelParameter.
            if (this.lastWheelIndex != wheelIndex || timeDelta > 1.0)
            {
                this.shapeWheelToken = this.Session.CreateScriptToken();
            }

            this.lastWheelIndex = wheelIndex;
            switch ((ShapeParameters)((int)CurrentWheelParameter + wheelIndex))
            {
                case ShapeParameters.Spread:

                    foreach (int shapeId in EditShapes.Values)
                    {
                        if (UsingShapeFixtureProperties)
                        {
                            ShapeLibrary.SetShapeFixturePropertyValue(
                                    shapeWheelToken,
                                    shapeId,
                                    Selection.GetSelectedFixtureIds(),
                                    new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Spread, new PropertyDelta(-1)));
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValue(
                                shapeWheelToken,
                                shapeId,
                                new TitanProperty<ShapeProperties>(ShapeProperties.Spread, new PropertyDelta(-1)));
                        }
                    }

                    break;
            }

            if (!this.AddRemoveFixtures)
            {
                this.Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Reset this window, also called by controllers
        /// </summary>
        public override void Reset()
        {
            // RefreshProperties runs first, and the finally block makes the base reset run even if
            // it throws.
            try
            {
                this.RefreshProperties();
            }
            finally
            {
                base.Reset();
            }
        }

        #region clear
        /// <summary>
        /// Reset data on show load
        /// </summary>
        public override void InitialiseShow()
        {
            // Clears the backing field directly instead of using the setter, then runs the resets
            // explicitly. RefreshProperties also sets IsEmpty and the direction display back to
            // their defaults.
            base.InitialiseShow();

            this.contextShapeId = null;
            this.ContextShapeInfo = null;
            this.RefreshProperties();
            this.ClearFixtureInfo();
            this.EditShapes.Clear();
        }

        #endregion

        /// <summary>
        /// Null whenever the Shapes controller is null. Members that test ShapeLibrary for null
        /// depend on this, and the others assume a library is present.
        /// </summary>
        public virtual IShapeLibrary ShapeLibrary
        {
            get
            {
                return this.Shapes == null ? null : this.Shapes.ShapeLibrary;
            }
        }

        /// <summary>
        /// Gets or sets FixtureOrderSelection.
        /// </summary>
        public FixtureSelectionEditor FixtureOrderSelection
        {
            get
            {
                return fixtureOrderSelection.Value;
            }

            set
            {
                fixtureOrderSelection.Value = value;
            }
        }

        /// <summary>
        /// Load Selection based off shape properties.
        /// </summary>
        [MenuAction("UpdateFixtureOrderSelection", "Update Shape Fixture Selection")]
        public void UpdateFixtureOrderSelection()
        {
            // Loads the context shape's non-group fixtures into the order editor, then applies
            // each fixture's stored order number by joining the handles with the library's shape
            // fixture records on FixtureId. A fixture without a record gets no order pair.
            if (ContextShapeId != null)
            {
                AcwShapeEffectInformation shape = this.GetShape((int)this.ContextShapeId);
                if (shape != null && shape.ShapeInformation is ShapeInfo)
                {
                    IEnumerable<FixtureHandle> fixtureHandles = Fixtures.GetFixtureHandles(((ShapeInfo)shape.ShapeInformation).NonGroupFixtureIds);
                    FixtureOrderSelection.SetNewSelection(fixtureHandles);
                    IEnumerable<ShapeFixtureInformation> shapeFixInfos = Shapes.GetShapeFixturesInformation((int)ContextShapeId);
                    IEnumerable<HandleOrderPair<FixtureHandle>> fixInfos = fixtureHandles.Join(shapeFixInfos, x => x.FixtureId, y => y.FixtureId, (handle, shapeFixInfo) => new HandleOrderPair<FixtureHandle>(handle, shapeFixInfo.FixtureOrderNumber));
                    FixtureOrderSelection.SetFixtureOrder(fixInfos);
                }
            }            
        }

        /// <summary>
        /// Writes the changed fixture order of the context shape.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the <see cref="FixtureSelectionChangedEventArgs"/> event.</param>
        private void OnFixtureOrderSelectionSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (ContextShapeId != null)
            {
                var transactionToken = Session.CreateScriptToken("Shape Fixture Order Change");
                // After an order edit every handle's order is written; otherwise only the fixtures
                // the pattern added or removed are written.
                IEnumerable<HandleOrderPair<FixtureHandle>> orderChanged = e.EditOrderChanged ? FixtureOrderSelection.FullSelection.GetHandleOrder() : e.PatternAddedFixtures.Union(e.PatternRemovedFixtures);

                foreach (HandleOrderPair<FixtureHandle> fixInfo in orderChanged)
                {
                    // The shape is fetched again for each handle. A handle is written only if its
                    // OrderX is -1 or more and it is a non-group fixture of the context shape.
                    AcwShapeEffectInformation shape = GetShape((int)ContextShapeId);

                    // order less than -1 is invalid
                    if (fixInfo.OrderX >= -1 && shape != null && shape.ShapeInformation is ShapeInfo && ((ShapeInfo)shape.ShapeInformation).NonGroupFixtureIds.Contains(fixInfo.Handle.FixtureId))
                    {
                        ShapeLibrary.SetShapeFixtureOrderNumber(transactionToken, (int)ContextShapeId, new FixtureLocation(fixInfo.Handle.FixtureId, fixInfo.OrderX, fixInfo.OrderY));
                    }
                }
            }
        }

        #region History

        /// <summary>
        /// Returns null. Undo and Redo only re-pick the context shape from EditShapes.
        /// </summary>
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
            return null;
        }

        public void Undo(IUndoData restorePointData)
        {
            this.UpdateContextShape();
        }

        public void Redo(IUndoData restorePointData)
        {
            this.Undo(restorePointData);
        }
        #endregion
        private Direction CurrentShapeDirection
        {
            get { return this.currentShapeDirection.Value; }
            set { this.currentShapeDirection.Value = value; }
        }

        /// <summary>
        /// Reverses the table in SetCurrentShapesDirection, matching on the type id and, for linear
        /// and radial types, on the exact angle and start point. Unmatched linear or radial values
        /// and unknown type ids give None, except that any linear angle 0 gives VerticalBlinds.
        /// </summary>
        private Direction GetCurrentDirection(DirectionInfo directionInfo)
        {
            Direction result = Direction.None;
            switch (directionInfo.TypeId)
            {
                case "ForwardsDirection":
                    result = Direction.LeftToRight;
                    break;
                case "BackwardsDirection":
                    result = Direction.RightToLeft;
                    break;
                case "EndsInLinearDirection":
                    result = Direction.EndsInLinear;
                    break;
                case "RandomDirection":
                    result = Direction.Random;
                    break;
                case "LinearDirection":
                    LinearDirectionInfo linearDir = (LinearDirectionInfo)directionInfo;
                    if (linearDir.Angle == 90 && linearDir.X == 0.5 && linearDir.Y == 0)
                    {
                        result = Direction.TopDown;
                    }
                    else if (linearDir.Angle == 90 && linearDir.X == 0.5 && linearDir.Y == 1)
                    {
                        result = Direction.BottomUp;
                    }
                    else if (linearDir.Angle == 90 && linearDir.X == 0.5 && linearDir.Y == 0.5)
                    {
                        result = Direction.HorizontalBlinds;
                    }
                    else if (linearDir.Angle == 135 && linearDir.X == 0 && linearDir.Y == 1)
                    {
                        result = Direction.BottomLeftIn;
                    }
                    else if (linearDir.Angle == 135 && linearDir.X == 1 && linearDir.Y == 0)
                    {
                        result = Direction.TopRightIn;
                    }
                    else if (linearDir.Angle == 45 && linearDir.X == 1 && linearDir.Y == 1)
                    {
                        result = Direction.BottomRightIn;
                    }
                    else if (linearDir.Angle == 45 && linearDir.X == 0 && linearDir.Y == 0)
                    {
                        result = Direction.TopLeftIn;
                    }
                    else if (linearDir.Angle == 0)
                    {
                        result = Direction.VerticalBlinds;
                    }
                    break;
                case "RadialDirection":
                    RadialDirectionInfo radialDir = (RadialDirectionInfo)directionInfo;
                    if (radialDir.X == 0.5 && radialDir.Y == 0.5)
                    {
                        result = Direction.RadialMiddle;
                    }
                    else if (radialDir.X == 0.5 && radialDir.Y == 1)
                    {
                        result = Direction.BottomMiddleUpRadial;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Solo edits the created shape and marks its fixtures as having shapes in the programmer.
        /// </summary>
        /// <param name="e">TitanId of shape created</param>
        private void OnShapeCreated(object sender, EventArgs<int> e)
        {
            // The new shape becomes the sole edit shape and the context shape, the next pick
            // starts a fresh selection, and the off flags reset. Each of its fixtures, and the
            // programmer's context mask, is marked with the Shape group. Unknown ids are ignored.
            AcwShapeEffectInformation shapeInfo = this.GetShape(e.Data);

            if (shapeInfo != null)
            {
                this.SoloEditShape(shapeInfo);

                this.Selection.StartNewSelection = true;

                currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);

                FixtureStateInfo info;
                foreach (int fixtureId in shapeInfo.GetFixtureIds())
                {
                    Fixtures.TryGetFixtureInfo(fixtureId, out info);

                    if (info != null)
                    {
                        info.ShapeParameterDisplay = this.CurrentWheelParameter;
                        info.AttributeGroupInProgrammer |= AcwRecordMask.Shape;
                    }
                }

                this.Programmers.AddGroupToContextMask(AcwRecordMask.Shape);
            }
        }

        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            UpdateContextShape();
        }

        private void OnCueShapeDeleted(object sender, EventArgs<int> e)
        {
            // Rebuilds SelectedViewShapes without the deleted id, comparing it against each
            // entry's ShapeInfo.ShapeInformation.Id.
            var shapes = new List<ShapeStateInfo>();
            shapes.AddRange(SelectedViewShapes);

            var resShapes = new List<ShapeStateInfo>();

            foreach (var shape in shapes)
            {
                if (shape.ShapeInfo.ShapeInformation.Id != e.Data) 
                {
                    resShapes.Add(shape);
                }
            }

            SelectedViewShapes = resShapes;
        }

        /// <summary>
        /// Upate the shape view ui when a shape is changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Changed shape data</param>
        private void OnShapePropertyChanged(object sender, EventArgs<ShapeChangedData> e)
        {
            OnShapeParameterChanged(e.Data);
        }

        private void OnShapeFixtureUpdated(object sender, IEnumerable<ShapeFixtureInformation> shapeFixtures)
        {
            // Acts only when a context fixture is set. The first record for that fixture replaces
            // ContextShapeFixtureInfo and the display reloads; records for other fixtures are
            // ignored.
            if (this.ContextFixtureId > 0)
            {
                // Find the shape fixture information for the context fixture id, if any. Then update the context shape properties.
                foreach (ShapeFixtureInformation shapeFixtureInfo in shapeFixtures)
                {
                    if (shapeFixtureInfo.FixtureId == this.ContextFixtureId)
                    {
                        // Update the properties
                        this.ContextShapeFixtureInfo = shapeFixtureInfo;
                        this.UpdateContextShapeProperties();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the shape is deleted.
        /// </summary>
        /// <param name="e">TitanId of the deleted shape</param>
        private void OnShapeDeleted(object sender, EventArgs<int> e)
        {
            int shapeId = e.Data;

            // Id 0 is ignored. The shape is removed by its id string before the context is
            // re-picked, and the programmer and off flag displays reset to 0.
            if (shapeId != 0)
            {
                this.EditShapes.Remove(e.Data.ToString());
                this.UpdateContextShape();

                currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);
                currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            }
        }

        private void Shapes_ShapeFixtureRemoved(object sender, EventArgs<ShapeFixtureInformation> e)
        {
        }

        private void Shapes_ShapeFixtureAdded(object sender, EventArgs<ShapeFixtureInformation> e)
        {
        }

        #region Disposable

        /// <summary>
        /// True if disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Release resources
        /// </summary>
        /// <param name="disposing">True if disposing</param>
        public override void Dispose(bool disposing)
        {
            // Unsubscribes the controller, selection and order-selection handlers and disposes the
            // group helper. disposed is set inside the try, so if an unsubscription throws, the
            // flag stays false while the finally block still runs the base dispose.
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Remove event handlers
                        Programmers.ProgrammerChanged -= OnProgrammerChanged;
                        Shapes.ShapeCreated -= OnShapeCreated;
                        Shapes.ShapeDeleted -= OnShapeDeleted;
                        Shapes.ShapePropertyChanged -= OnShapePropertyChanged;
                        Shapes.ShapeFixtureUpdated -= OnShapeFixtureUpdated;
                        Selection.SelectionChanged -= OnSelectionChanged;
                        FixtureOrderSelection.SelectionChanged -= OnFixtureOrderSelectionSelectionChanged;

                        // dispose of shape group selection handler
                        Shapes.ShapeGroupPropertiesChanged -= OnShapeGroupPropertiesChanged;
                        ShapeEditorGroupSelect.Dispose();

                        disposed = true;
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
        }

        /// <summary>
        /// gets session used to send changes to the server.
        /// </summary>
        public ITitanSession Session
        {
            // Taken from the shape controller, so it requires Shapes to be set.
            get { return Shapes.Session; }
        }
        #endregion

        /// <summary>
        /// Patches the cached shape object in place when the context shape's groups change. Group
        /// ids are replaced, and non-group fixtures are replaced only when the data carries them. A
        /// shape whose information is not a ShapeInfoWithFixtures, or any other error, removes the
        /// context shape from EditShapes and clears it.
        /// </summary>
        private void OnShapeGroupPropertiesChanged(object sender, EventArgs<ShapeChangedData> e)
        {
            try
            {
                ShapeChangedData data = e.Data;
                if (data != null && ContextShapeId != null && e.Data.ShapeId == (int)ContextShapeId)
                {
                    ShapeInfoWithFixtures shapeObj = (ShapeInfoWithFixtures)GetShape((int)ContextShapeId).ShapeInformation;
                    shapeObj.GroupIds.Clear();
                    shapeObj.GroupIds.AddRange(data.Groups);
                    if (data.NonGroupFixtures != null)
                    {
                        shapeObj.NonGroupFixtureIds.Clear();
                        shapeObj.NonGroupFixtureIds.AddRange(data.NonGroupFixtures);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
                if (ContextShapeId != null)
                {
                    EditShapes.Remove(((int)ContextShapeId).ToString());
                    ContextShapeId = null;
                }
            }
        }

        #endregion
    }
}
