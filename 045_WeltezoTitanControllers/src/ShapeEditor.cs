using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Direction;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Wintellect.PowerCollections;
using Weltezo.Acw.Titan.Shapes;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controls the state of the shape system in the desk.
    /// </summary>
    [MenuProvider("Editor.Shapes")]
    public class ShapeEditor : ProgrammerEditorItem, IUndoController
    {
        #region Member Variables

        /// <summary>
        /// Some default sets of shapes
        /// </summary>
        public static readonly ShapeParameters[] ShapeWheelParameters = { ShapeParameters.Speed, ShapeParameters.Size, ShapeParameters.Spread, ShapeParameters.Phase, ShapeParameters.Spread, ShapeParameters.PhaseOffset, ShapeParameters.Tempo, ShapeParameters.BeatCount, ShapeParameters.Cycles };

        /// <summary>
        /// The history controller used for restore points
        /// </summary>
        private readonly HistoryController history;

        /// <summary>
        /// The handler for context shapes group selection
        /// </summary>
        protected ShapeEditorGroupSelection ShapeEditorGroupSelect { get; set; }

        #endregion

        #region Control Controllers

        /// <summary>
        /// Gets or sets the programmer controller.
        /// </summary>
        /// <value>The programmer controller.</value>
        protected ProgrammerController Programmers { get; set; }

        /// <summary>
        /// Gets or sets the shape controller.
        /// </summary>
        /// <value>The shape controller.</value>
        public ShapeController Shapes { get; set; }

        /// <summary>
        /// Gets or sets the group controller.
        /// </summary>
        /// <value>The group controller.</value>
        protected GroupController Groups { get; set; }

        /// <summary>
        /// Gets or sets the handle controller.
        /// </summary>
        /// <value>The handle controller.</value>
        protected HandleController Handles { get; set; }

        #endregion

        #region Event Callbacks (Shapes/Groups changed)
        private void OnShapeGroupPropertiesChanged(object sender, EventArgs<ShapeChangedData> e)
        {
            try
            {
                var info = e.Data;
                // Only the context shape's cached info is refreshed; changes to other shapes are
                // ignored here.
                if (info != null && ContextShapeId != null)
                {
                    if (e.Data.ShapeId == ContextShapeId.Value)
                    {
                        // assume all groups have been added to data
                        var shapeInfo = (ShapeInfoWithFixtures)GetShape(ContextShapeId.Value).ShapeInformation;
                        // The group list is replaced as a whole, not merged, so the cache matches
                        // the event exactly.
                        shapeInfo.GroupIds.Clear();
                        shapeInfo.GroupIds.AddRange(info.Groups);

                        // update non group fixture ids
                        if (info.NonGroupFixtures != null)
                        {
                            shapeInfo.NonGroupFixtureIds.Clear();
                            shapeInfo.NonGroupFixtureIds.AddRange(info.NonGroupFixtures);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);

                // Any failure drops the context shape from the edit set and clears the context.
                if (ContextShapeId != null)
                {
                    EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                    ContextShapeId = null;
                }
            }
        }
                
        private void Shapes_ShapeFixtureRemoved(object sender, EventArgs<ShapeFixtureInformation> e)
        {
        }

        private void Shapes_ShapeFixtureAdded(object sender, EventArgs<ShapeFixtureInformation> e)
        {

        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeEditor"/> class.
        /// </summary>
        public ShapeEditor(FixtureController fixtures, FixtureSelectionController selection, HandleController handles, ProgrammerController programmers, ShapeController shapes, GroupController groups)
            : base(fixtures, selection.ContextProgrammerSelection)
        {
            history = selection.History;
            Programmers = programmers;
            Shapes = shapes;
            Groups = groups;
            Handles = handles;
            Programmers.ProgrammerChanged += OnProgrammerChanged;
            Shapes.ShapeCreated += OnShapeCreated;
            Shapes.ShapeDeleted += OnShapeDeleted;
            Shapes.ShapeFixtureAdded += Shapes_ShapeFixtureAdded;
            Shapes.ShapeFixtureRemoved += Shapes_ShapeFixtureRemoved;
            Shapes.ShapePropertyChanged += OnShapePropertyChanged;
            Shapes.ShapeFixtureUpdated += OnShapeFixtureUpdated;
            Shapes.ShapeGroupPropertiesChanged += OnShapeGroupPropertiesChanged;
            RegisterInterfaces();
            Reset();

            Selection.SelectionChanged += OnSelectionChanged;
            FixtureOrderSelection = new FixtureSelectionEditor("ShapeFixtureOrder", handles, fixtures, history);
            FixtureOrderSelection.SelectionChanged += OnFixtureOrderSelectionSelectionChanged;
            selection.RegisterSelection("ShapeFixtureOrder", FixtureOrderSelection);

            SelectedViewShapes = new List<ShapeStateInfo>();
            SelectedViewShape = new ShapeStateInfo();

            ShapeEditorGroupSelect = new ShapeEditorGroupSelection(handles, selection.ContextProgrammerSelection, fixtures, groups);
            Provider.RegisterEvent("Shapes.GroupHandle");
        }

        #region Controller base
        /// <summary>
        /// Registers the interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Editor.Shapes", this);
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("Editor.Shapes.ContextShapesChanged");
            Provider.TryRegisterEvent("Editor.Shapes.ContextShapeChanged");
            Provider.TryRegisterEvent("Editor.Shapes.AddShapeFixtures");
            Provider.TryRegisterEvent("Editor.Shapes.RemoveShapeFixtures");
            // Events are registered first, so the owner refresh below runs against registered
            // events.
            RefreshProperties();
        }

        /// <summary>
        /// Refreshes the properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // All defaults use the Owner author, so no value handler writes them to the desk.
            currentSpeed.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentBpmSpeed.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentSize.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentPhase.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentSpread.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentPhaseOffset.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentReversed.SetValue(false, MenuPropertyAuthorCredentials.Owner);
            currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentBeatCountProperty.SetValue(1, MenuPropertyAuthorCredentials.Owner);
            currentBeatCountSourceProperty.SetValue(AcwBeatCountSource.BeatCount, MenuPropertyAuthorCredentials.Owner);
            currentWheelPage.SetValue(ShapeParameters.Speed, MenuPropertyAuthorCredentials.Owner);
            isEmpty.SetValue(true, MenuPropertyAuthorCredentials.Owner);
            currentShapeDirection.SetValue(PixelMapper.Info.Direction.Direction.None, MenuPropertyAuthorCredentials.Owner);
        }

        #endregion

        #region Shape Type Filter Support
        
        /// <summary>
        /// Gets or sets the shape type filter.
        /// </summary>
        /// <value>The shape type filter.</value>
        [MenuProperty("ShapeTypeFilter", false)]
        protected readonly MenuProperty<AcwRecordMask> shapeTypeFilter;

        /// <summary>
        /// Gets or sets the shape type filter.
        /// </summary>
        /// <value>The shape type filter.</value>
        public AcwRecordMask ShapeTypeFilter
        {
            get { return shapeTypeFilter.Value; }
            set { shapeTypeFilter.Value = value; }
        }

        /// <summary>
        /// Sets the type of the shape filter based on type name
        /// </summary>
        /// <param name="type">The type.</param>
        [MenuAction("SetShapeTypeFilter", typeof(StringHandler))]
        public void SetShapeTypeFilter(string type)
        {
            // Enum.Parse throws on a name that is not an AcwRecordMask member.
            ShapeTypeFilter = (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), type);
        }

        /// <summary>
        /// Sets the type of the shape filter based on currently selected item
        /// </summary>
        /// <param name="bankId">The bank id.</param>
        [MenuAction("SetShapeTypeFilterByBank")]
        public void SetShapeTypeFilter(int bankId)
        {
            AttributeBankNames bank = (AttributeBankNames)bankId;
            // Intensity and FX banks show shapes of every type; other banks are filtered to their
            // attribute group.
            if (bank == AttributeBankNames.Intensity || bank == AttributeBankNames.FX)
            {
                ShapeTypeFilter = AcwRecordMask.All;
            }
            else
            {
                ShapeTypeFilter = AttributeGroup.AcwAttributeMaskFromAttributeGroup(bank);
            }
        }

        #endregion

        #region Available Shapes Support
        
        /// <summary>
        /// Gets or sets the available shapes.
        /// </summary>
        /// <value>The available shapes.</value>
        [MenuProperty("AvailableShapes", false)]
        protected readonly MenuProperty<List<MenuItem>> availableShapes;

        /// <summary>
        /// Shapes available to be added to the current control
        /// </summary>
        public List<MenuItem> AvailableShapes
        {
            get { return availableShapes.Value; }
            set { availableShapes.Value = value; }
        }

        /// <summary>
        /// Indicates that the editor doesn't contain any shapes
        /// </summary>
        public bool IsEmpty
        {
            get { return isEmpty.Value; }
            set { isEmpty.Value = value; }
        }

        /// <summary>
        /// Gets or sets the is empty.
        /// </summary>
        /// <value>The is empty.</value>
        [MenuProperty("IsEmpty", false)]
        protected readonly MenuProperty<bool> isEmpty;

        /// <summary>
        /// Returns available shape groups as a mask
        /// </summary>
        /// <param name="excludeSpecial">If set to <c>true</c> exclude special.</param>
        /// <returns>AcwRecordMask.</returns>
        [MenuAction("GetAvailableShapeGroups")]
        public AcwRecordMask GetAvailableShapeGroups(bool excludeSpecial)
        {
            var types = ShapeLibrary.GetAvailableShapeGroupsForFixtures(Selection.GetSelectedFixtureIds());
            // With excludeSpecial false the mask is ANDed with ~0 and every bit is kept.
            return types & ~(excludeSpecial ? AcwRecordMask.Special : 0);
        }

        /// <summary>
        /// Returns available shape groups as a list of indices
        /// </summary>
        /// <param name="excludeSpecial">If set to <c>true</c> exclude special.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        [MenuAction("GetAvailableShapeGroupIndices")]
        public List<int> GetAvailableShapeGroupIndices(bool excludeSpecial)
        {
            var groups = GetAvailableShapeGroups(excludeSpecial);
            return groups.SplitMaskToFlags().Cast<int>().ToList();
        }

        /// <summary>
        /// Returns available shape groups as a list of indices
        /// </summary>
        [MenuAction("GetAvailableShapeBankIndices")]
        public List<int> GetAvailableShapeBankIndices(bool excludeSpecial)
        {
            var groups = GetAvailableShapeGroups(excludeSpecial);
            // Each group flag is reported by its first bank.
            return groups.SplitMaskToFlags().Select(AttributeGroup.FirstBankFromGroup).Cast<int>().ToList();
        }

        /// <summary>
        /// The available fx control groups for the selected fixtures.
        /// </summary>
        protected AcwRecordMask AvailableMaskFXGroups
        {
            get
            {
                // Computed once per selection; OnSelectionChanged clears it.
                if (availableMaskFXGroups == null)
                {
                    availableMaskFXGroups = Fixtures.GetAvailableControlGroups(Selection.GetSelectedFixtureIds());
                }

                return (AcwRecordMask)availableMaskFXGroups;
            }
        }

        private AcwRecordMask? availableMaskFXGroups = null;

        /// <summary>
        /// Clears the cached available mask fx groups.
        /// </summary>
        private void ClearCachedAvailableMaskFXGroups()
        {
            availableMaskFXGroups = null;
        }

        /// <summary>
        /// Returns available mask control groups as a list of indices
        /// </summary>
        [MenuAction("GetMaskFXGroupIndices")]
        public List<int> GetMaskFXGroupIndices()
        {
            var groups = AvailableMaskFXGroups;
            return groups.SplitMaskToFlags().Cast<int>().ToList();
        }

        /// <summary>
        /// Returns available mask control bank indices as a list of indices
        /// </summary>
        [MenuAction("GetMaskFXBankIndices")]
        public List<int> GetMaskFXBankIndices()
        {
            var groups = AvailableMaskFXGroups;
            return groups.SplitMaskToFlags().Select(AttributeGroup.FirstBankFromGroup).Cast<int>().ToList();
        }

        /// <summary>
        /// Can mask controls be added to for the group
        /// </summary>
        /// <param name="groupIndex">The group index.</param>
        /// <returns></returns>
        [MenuAction("CanCreateMaskFXForGroup")]
        public bool CanCreateMaskFXForGroup(int groupIndex)
        {
            return CanCreateMaskFXForGroup((AcwRecordMask)groupIndex);
        }

        /// <summary>
        /// Can mask controls be created for the group
        /// </summary>
        /// <param name="group">The group.</param>
        public bool CanCreateMaskFXForGroup(AcwRecordMask group)
        {
            return ((AvailableMaskFXGroups & group) != 0);
        }

        /// <summary>
        /// Can mask controls be added to for the bank
        /// </summary>
        /// <param name="bankIndex">The bank index.</param>
        /// <returns></returns>
        [MenuAction("CanCreateMaskFXForBank")]
        public bool CanCreateMaskFXForBank(int bankIndex)
        {
            return CanCreateMaskFXForBank((AttributeBankNames)bankIndex);
        }

        /// <summary>
        /// Can mask controls be created for the bank
        /// </summary>
        /// <param name="bank">The bank.</param>
        public bool CanCreateMaskFXForBank(AttributeBankNames bank)
        {
            return CanCreateMaskFXForGroup(AttributeGroup.AcwAttributeMaskFromAttributeGroup(bank));
        }

        /// <summary>
        /// Gets the available shapes.
        /// </summary>
        /// <returns>List&lt;MenuItem&gt;.</returns>
        [MenuAction("GetAvailableShapes", typeof(MenuItemsHandler))]
        public List<MenuItem> GetAvailableShapes()
        {
            var shapeList = ShapeLibrary.GetAvailableShapesForFixtures(Selection.GetSelectedFixtureIds(), ShapeTypeFilter);

            var menuItems = new List<MenuItem>();

            foreach (var shape in shapeList)
            {
                menuItems.Add(new MenuItem(shape.Id, shape.Name, shape.Name));
            }

            AvailableShapes = menuItems;
            // The list is also stored, so menus bound to AvailableShapes and its empty flag follow
            // each call.
            AvailableShapesEmpty = menuItems.Count == 0;

            return menuItems;
        }

        /// <summary>
        /// Gets or sets the available shapes empty.
        /// </summary>
        /// <value>The available shapes empty.</value>
        [MenuProperty("AvailableShapes.Empty", false)]
        protected readonly MenuProperty<bool> availableShapesEmpty;

        /// <summary>
        /// True if available shapes is empty
        /// </summary>
        public bool AvailableShapesEmpty
        {
            get { return availableShapesEmpty.Value; }
            set { availableShapesEmpty.Value = value; }
        }

        private List<MenuItem> programmerShapeItems = null;

        /// <summary>
        /// Gets or sets the programmer shape items.
        /// </summary>
        /// <value>The programmer shape items.</value>
        public List<MenuItem> ProgrammerShapeItems { get => programmerShapeItems; set => programmerShapeItems = value; }

        /// <summary>
        /// Gets or sets the programmer shapes empty.
        /// </summary>
        /// <value>The programmer shapes empty.</value>
        [MenuProperty("ProgrammerShapes.Empty", false)]
        protected readonly MenuProperty<bool> programmerShapesEmpty;

        /// <summary>
        /// True if available shapes is empty
        /// </summary>
        public bool ProgrammerShapesEmpty
        {
            get { return programmerShapesEmpty.Value; }
            set { programmerShapesEmpty.Value = value; }
        }

        /// <summary>
        /// Create a list of running shapes in the programmer
        /// </summary>
        /// <returns></returns>
        [MenuAction("ProgrammerShapesList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgrammerShapesList()
        {
            return ProgrammerShapes(highlightEdit: false, highlightAllOverride: false, highlightAbsolute: false, source: AcwShapeSource.Editor);
        }

        /// <summary>
        /// Create a list of currently absolute shapes that are in the programmer
        /// </summary>
        /// <returns></returns>
        [MenuAction("ProgrammerAbsoluteShapesList", typeof(MenuItemsHandler))]
        public List<MenuItem> ProgrammerAbsoluteShapesList()
        {
            return ProgrammerShapes(highlightEdit: false, highlightAllOverride: false, highlightAbsolute: true, source: AcwShapeSource.Editor);
        }

        /// <summary>
        /// Create a list of shapes that are not in the programmer or edit shapes
        /// </summary>
        /// <returns></returns>
        [MenuAction("EditShapesList", typeof(MenuItemsHandler))]
        public List<MenuItem> EditShapesList()
        {
            return ProgrammerShapes(highlightEdit: true, highlightAllOverride: false, highlightAbsolute: false, source: AcwShapeSource.Playbacks);
        }

        /// <summary>
        /// Create a list of cue list running shapes. Each list item contains a playback information.
        /// </summary>
        /// <returns>List&lt;MenuItem&gt;.</returns>
        [MenuAction("CueListRunningShapes", typeof(MenuItemsHandler))]
        public List<MenuItem> CueListRunningShapes()
        {
            var list = new List<MenuItem>();

            var infos = ShapeLibrary.GetRunningShapes(AcwShapeSource.Playbacks, AcwOutputStream.Live)
                .Where((info) => info.GetFixtureIds().Any()).ToList();
            
            // The empty flag counts every running playback shape with fixtures, before the filter
            // to cue lists below.
            ProgrammerShapesEmpty = infos.Count == 0;

            foreach (var shape in infos)
            {
                MenuItem item = new MenuItem(shape.ShapeInformation.Id.ToString(), shape.ShapeInformation.Legend, shape.ShapeInformation.Legend)
                {
                    
                };
                var playback = Fixtures.Playbacks.GetHandleFromId(shape.ShapeInformation.PlaybackId);

                // Only cue-list playbacks are listed, and they are sorted by the playback's
                // primary user number.
                if (playback != null && playback is CueListHandle)
                {
                    var playbackDescription = Fixtures.Playbacks.GetDescription(playback, true);
                    item.Caption = new MenuCaption(
                        string.Format("{0}:\n{1}", playbackDescription, shape.ShapeInformation.GetLegendOrDefault("")));

                    item.SortIndex = playback.UserNumber.Primary;
                    item.Tag = shape;
                    item.Highlight = false;
                    list.Add(item);
                }
            }

            return list;
        }


        /// <summary>
        /// Addds the group.
        /// </summary>
        /// <param name="selectedHandle">The selected handle.</param>
        /// <returns>EventPropergation.</returns>
        [MenuAction("AddGroup", "Add Group To Shape")]
        public EventPropergation AddGroup(GroupHandle selectedHandle)
        {
            // Dont do anything if no context shape
            if (ContextShapeId == null) return EventPropergation.UnHandled;

            var token = CreateTokenForShape(ContextShapeInfo.ShapeInformation);

            if (AddRemoveFixtures)
            {
                // don't update fixture selection
                updatingSelection = true;
                Shapes.AddShapeGroups(token, ContextShapeId.Value, new int[] { selectedHandle.TitanId });
                ShapeEditorGroupSelect.AddGroup(selectedHandle);
                updatingSelection = false;
            }

            return EventPropergation.UnHandled;
        }

        /// <summary>
        /// Removes the group.
        /// </summary>
        /// <param name="selectedHandle">The selected handle.</param>
        [MenuAction("RemoveGroup", "Remove Group From Shape")]
        public void RemoveGroup(GroupHandle selectedHandle)
        {
            // Dont do anything if no context shape
            if (ContextShapeId == null) return;

            var token = CreateTokenForShape(ContextShapeInfo.ShapeInformation);

            if (AddRemoveFixtures)
            {
                // The group's selected fixture count is checked against the shape's size. A
                // removal that would empty the shape is refused and reported.
                if (IsShapeGoingToBeEmpty(selectedHandle.Info.SelectedFixtureIds.Count) == false)
                {
                    // don't update fixture selection
                    updatingSelection = true;
                    Shapes.RemoveShapeGroups(token, ContextShapeId.Value, new int[] { selectedHandle.TitanId });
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
        /// Determines whether [is group linked to shape] [the specified selected handle].
        /// </summary>
        /// <param name="selectedHandle">The selected handle.</param>
        /// <returns><c>true</c> if [is group linked to shape] [the specified selected handle]; otherwise, <c>false</c>.</returns>
        [MenuAction("IsGroupLinkedToShape")]
        public bool IsGroupLinkedToShape(GroupHandle selectedHandle)
        {
            // No shape
            if (ContextShapeId == null) return false;

            // get shape
            var contextShape = GetShape(ContextShapeId.Value);

            // return group state
            return contextShape.GetGroupIds().Contains(selectedHandle.TitanId);
        }

        /// <summary>
        /// Select shape groups from list of fixture ids
        /// </summary>
        [MenuAction("SelectShapeGroupFromFixture")]
        public void SelectShapeGroupFromFixture(IEnumerable<int> fixtureIds)
        {
            ShapeEditorGroupSelect.SelectShapeGroupsFromFixtureIds(fixtureIds);
        }

        /// <summary>
        /// Selects a shape group that contains the specific group handle
        /// </summary>
        [MenuAction("DisplaySelectedGroup")]
        public void DisplaySelectedGroup(GroupHandle handle)
        {
            ShapeEditorGroupSelect.SelectShapeGroup(handle);
        }

        /// <summary>
        /// Resets the selected group display.
        /// </summary>
        [MenuAction("ResetSelectedGroupDisplay")]
        public void ResetSelectedGroupDisplay()
        {
            updatingSelection = true;
            ShapeEditorGroupSelect.Reset();
            updatingSelection = false;
        }

        /// <summary>
        /// Breaks reference to fixtures in selection with other group
        /// </summary>
        [MenuAction("BreakGroup")]
        public void BreakGroup(IEnumerable<int> fixtureIds)
        {
            var temp = Fixtures.GetFixtureHandles(fixtureIds);
            ShapeEditorGroupSelect.BreakGroup(temp);
        }

        /// <summary>
        /// Breaks all group references to context shapes
        /// </summary>
        [MenuAction("BreakGroupReferencesInEditShapes", "Break Shape Group References")]
        public void BreakGroupReferencesInEditShapes()
        {
            foreach (var shape in EditShapes)
            {
                var token = CreateTokenForShape(shape);
                // Each shape's break uses the token that matches its source.
                ShapeLibrary.BreakShapeGroupReference(token, shape.Id, (shape as ShapeInfoWithFixtures)?.GroupIds ?? new List<int>());
            }
        }

        /// <summary>
        /// Create a list of connectable shapes. Each list item contains 'TargetId' and 'Title'.
        /// </summary>
        /// <returns></returns>
        [MenuAction("ConnectShapesList")]
        public List<MenuItem> ConnectShapesList()
        {
            return ProgrammerShapes(highlightEdit: true, highlightAllOverride: true, highlightAbsolute: false, source: AcwShapeSource.All);
        }

        /// <summary>
        /// Returns true if any shapes are currently running in the desk
        /// </summary>
        /// <returns></returns>
        [MenuAction("ConnectShapesRunning")]
        public bool ConnectShapesRunning()
        {
            // Counts only running shapes that have fixtures.
            return ShapeLibrary.GetRunningShapes(AcwShapeSource.All, Programmers.OutputStream).Where((info) => info.GetFixtureIds().Any()).Any();
        }

        public List<MenuItem> ProgrammerShapes(bool highlightEdit, bool highlightAllOverride, bool highlightAbsolute, AcwShapeSource source)
        {
            programmerShapeItems.Clear();

            var menuItems = new List<MenuItem>();
            var infos = ShapeLibrary.GetRunningShapes(source, Programmers.OutputStream).Where((info) => info.GetFixtureIds().Any());
            foreach (var shape in infos.ToList())
            {
                // In absolute mode only generated shapes are listed.
                if (highlightAbsolute == false || shape.ShapeInformation is GeneratedShapeInfo)
                {
                    MenuItem item = new MenuItem(shape.ShapeInformation.Id.ToString(), shape.ShapeInformation.Legend, shape.ShapeInformation.Legend);
                    item.Tag = shape;
                    // The Highlight set here is what delete, off and on/off act on later. It is on
                    // when all are forced, when the shape is being edited (in edit mode), or when
                    // it is absolute (in absolute mode).
                    item.Highlight = highlightAllOverride || (highlightEdit && EditShapes.Exists((editInfo) => editInfo.Id == shape.ShapeInformation.Id)) || (highlightAbsolute && shape.ShapeInformation.IsAbsolute);

                    // Playback shapes are kept only when their playback handle resolves, and they
                    // are listed after all programmer shapes.
                    if (shape.ShapeInformation.PlaybackType != AcwPlaybackType.Programmer)
                    {
                        var playback = Fixtures.Playbacks.GetHandleFromId(shape.ShapeInformation.PlaybackId);

                        if (playback != null)
                        {
                            var playbackDescription = Fixtures.Playbacks.GetDescription(playback, true);
                            item.Caption = new MenuCaption(
                                string.Format("{0}:\n{1}", playbackDescription, shape.ShapeInformation.GetLegendOrDefault("")));
                            menuItems.Add(item);
                        }
                    }
                    else
                    {
                        item.Caption = new MenuCaption("Programmer:\n" + shape.ShapeInformation.GetLegendOrDefault(""));
                        programmerShapeItems.Add(item);
                    }
                }
            }
            // The returned list is the ProgrammerShapeItems instance itself, which the
            // highlight-based actions read. Calling any list builder replaces what those actions
            // will see.
            programmerShapeItems.AddRange(menuItems);
            ProgrammerShapesEmpty = programmerShapeItems.Count == 0;

            return programmerShapeItems;
        }

        /// <summary>
        /// Deletes the highlighted shapes.
        /// </summary>
        [MenuAction("DeleteHighlighted", "Delete Shapes")]
        public void DeleteHighlightedShapes()
        {
            // One restore point covers every highlighted shape deleted in this call.
            history.CreateRestorePoint(AcwRestoreType.ShapeDelete);

            foreach (var item in ProgrammerShapeItems)
            {
                if (item.Highlight == true)
                {
                    var shape = ((AcwShapeEffectInformation)item.Tag).ShapeInformation;
                    var token = CreateTokenForShape(shape);
                    ShapeLibrary.DeleteShape(token, shape.Id, Shapes.Session.ClientId);
                }
            }

            // A deleted shape may have been the context shape, so the context is checked again.
            UpdateContextShape();
        }

        /// <summary>
        /// Removes the shape from cue.
        /// </summary>
        /// <param name="shapeId">The shape id.</param>
        /// <param name="handle">The handle.</param>
        /// <exception cref="System.InvalidOperationException">shape</exception>
        [MenuAction("RemoveShapeFromCue", "Delete Shape")]
        public void RemoveShapeFromCue(int shapeId, Handle handle)
        {
            var shape = GetShape(shapeId).ShapeInformation;

            if (handle == null)
            {
                throw new ArgumentNullException("SelectedPlaybackCueHandle is empty");
            }

            if (handle is PlaybackCueHandle)
            {
                var playbackCueHandle = (PlaybackCueHandle)handle;
                var cueShape = playbackCueHandle.Info.Cue.CueShapes.FirstOrDefault(x => x.ShapeId == shapeId);
                if (cueShape == null)
                {
                    throw new InvalidOperationException($"Shape {shapeId} does not exist on cue");
                }

                // A cue shape tracked with BlockOnPatch is blocked on the cue instead of deleted.
                // Every other tracking type, and every handle that is not a cue, deletes the
                // shape.
                if (cueShape.TrackingType == AcwCueShapeTracking.BlockOnPatch)
                {
                    Fixtures.Playbacks.SetCueBlockedShape(playbackCueHandle.PlaybackId, playbackCueHandle.CueId, shapeId, true);
                }
                else
                {
                    var token = CreateTokenForShape(shape);
                    ShapeLibrary.DeleteShape(token, shapeId, Shapes.Session.ClientId);
                }
            }
            else
            {
                var token = CreateTokenForShape(shape);
                ShapeLibrary.DeleteShape(token, shapeId, Shapes.Session.ClientId);
            }

            var selDucks = new List<ShapeStateInfo>();
            selDucks.AddRange(SelectedViewShapes);

            // A new list is assigned, not edited in place, so the property setter runs for the
            // view.
            if (selDucks.Any(shapeInfo => shapeInfo.Id == shapeId))
            {
                var temp = new List<ShapeStateInfo>();
                foreach (var selectedSingle in selDucks)
                {
                    if (selectedSingle.Id != shapeId)
                    {
                        temp.Add(selectedSingle);
                    }
                }
                SelectedViewShapes = temp;
            }
        }

        /// <summary>
        /// Removes the shapes from cue.
        /// </summary>
        /// <param name="shapes">The shapes.</param>
        /// <param name="handle">The handle.</param>
        [MenuAction("RemoveShapesFromCue", "Delete Shapes")]
        public void RemoveShapesFromCue(IEnumerable<int> shapes, Handle handle)
        {
            foreach (var shape in shapes)
            {
                RemoveShapeFromCue(shape, handle);
            }
        }

        /// <summary>
        /// Sets the highlighted shapes off.
        /// </summary>
        [MenuAction("SetHighlightedShapesOff")]
        public void SetHighlightedShapesOff()
        {
            history.CreateRestorePoint(AcwRestoreType.TurnOfOffShape);

            foreach (var item in ProgrammerShapeItems)
            {
                if (item.Highlight == true)
                {
                    var shape = ((AcwShapeEffectInformation)item.Tag).ShapeInformation;
                    var token = CreateTokenForShape(shape);
                    var property = new TitanProperty<ShapeProperties>(ShapeProperties.IsOff, true);

                    ShapeLibrary.SetShapePropertyValue(token, shape.Id, property);
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Blocks a shape on the current cue
        /// </summary>
        /// <param name="menuItem">The menu item.</param>
        [MenuAction("BlockShape", "Block {0} Shape")]
        public void BlockShape(MenuItem menuItem)
        {
            var shape = (AcwShapeEffectInformation)menuItem.Tag;
            var shapeInfo = shape.ShapeInformation as ShapeInfo;
            if (shapeInfo != null)
            {
                ActionScript.AnnotateContextDescription(shapeInfo.GetLegendOrDefault(""));
            }

            // Only ShapeInfo shapes are annotated and blocked; others are passed over.
            if (shapeInfo != null)
            {
                Fixtures.Playbacks.SetCueBlockedShapes(
                    Programmers.CurrentProgrammerIds.PlaybackId,
                    Programmers.CurrentProgrammerIds.CueId,
                    shape.ShapeInformation.Id.ToEnumerable(),
                    true);
            }
        }

        /// <summary>
        /// Blocks all playback shapes on the current cue
        /// </summary>
        [MenuAction("BlockAllShapes", "Block All Shapes")]
        public void BlockAllShapes()
        {
            var shapeIds = new List<int>();
            // Blocks the listed cue-list shapes on the current programmer's cue. The call is
            // skipped when none are found.
            foreach (var item in CueListRunningShapes())
            {
                var shape = (AcwShapeEffectInformation)item.Tag;
                shapeIds.Add(shape.ShapeInformation.Id);
            }

            if (shapeIds.Any())
            {
                Fixtures.Playbacks.SetCueBlockedShapes(
                     Programmers.CurrentProgrammerIds.PlaybackId,
                     Programmers.CurrentProgrammerIds.CueId,
                     shapeIds,
                     true);
            }
        }

        /// <summary>
        /// Returns a list of MenuItems that represent a shape on/off toggle
        /// </summary>
        /// <param name="wheelPageStride">The wheel page stride.</param>
        /// <param name="currentView">The current view.</param>
        /// <param name="on">if set to <c>true</c> [on].</param>
        /// <returns>List&lt;MenuItem&gt;.</returns>
        [MenuAction("CurrentShapeOnOffAttributes", typeof(MenuItemsSubBooleanHandler))]
        public List<MenuItem> CurrentShapeOffAttributes(int wheelPageStride, int currentView, bool on)
        {
            List<MenuItem> menuItems = new List<MenuItem>();

            if (currentView == 5)
            {
                // Only view 5 yields items; any other view gets an empty list.
                var patternItem = new AttributeMenuItem { DisplayStyle = DisplayStyles.Bullet };               
                patternItem.Caption = new MenuCaption("Shape Pattern " + (on ? "On" : "Off"));
                patternItem.Id = on ? "patternon" : "patternoff";
                menuItems.Add(patternItem);

                foreach (var select in GetWheelParameters(wheelPageStride))
                {
                    var item = new AttributeMenuItem { DisplayStyle = DisplayStyles.Bullet };

                    switch (select)
                    {
                        case ShapeParameters.Speed:
                            item.Caption = new MenuCaption("Shape Speed " + (on ? "On" : "Off"));
                            item.Id = on ? @"speedon" : @"speedoff";
                            break;

                        case ShapeParameters.Size:
                            item.Caption = new MenuCaption("Shape Size " + (on ? "On" : "Off"));
                            item.Id = on ? @"sizeon" : @"sizeoff";
                            break;

                        case ShapeParameters.Phase:
                            item.Caption = new MenuCaption("Shape Phase " + (on ? "On" : "Off"));
                            item.Id = on ? @"phaseon" : @"phaseoff";
                            break;

                        case ShapeParameters.Spread:
                            item.Caption = new MenuCaption("Shape Spread " + (on ? "On" : "Off"));
                            item.Id = on ? @"phaseon" : @"phaseoff";
                            break;

                        case ShapeParameters.PhaseOffset:
                            item.Caption = new MenuCaption("Shape Offset " + (on ? "On" : "Off"));
                            item.Id = on ? @"phaseoffon" : @"phaseoffoff";
                            break;

                        // Tempo, BeatCount and Cycles have no on/off entry.
                        default:
                            continue;
                    }

                    menuItems.Add(item);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Sets or clears off property in the shape
        /// </summary>
        /// <param name="key"></param>
        [MenuAction("SetShapePropertyOnOff", "Toggle Shape Property On Off")]
        public void SetShapePropertyOnOff(string key)
        {
            // Rebuilds the item list with edit shapes highlighted, so the on/off change below
            // reaches exactly the shapes being edited.
            ProgrammerShapes(highlightEdit: true, highlightAllOverride: false, highlightAbsolute: false, source: AcwShapeSource.Editor);

            switch (key)
            {
                case @"patternon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Shape);
                    break;

                case @"patternoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Shape);
                    break;

                case @"speedon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.MasterSpeed);
                    break;

                case @"speedoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.MasterSpeed);
                    break;

                case @"sizeon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Size);
                    break;

                case @"sizeoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Size);
                    break;

                case @"phaseon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.Phase);
                    break;

                case @"phaseoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.Phase);
                    break;

                case @"phaseoffon":
                    SetShapePropertyOn(AcwShapeTaggedProperty.PhaseOffset);
                    break;

                case @"phaseoffoff":
                    SetShapePropertyOff(AcwShapeTaggedProperty.PhaseOffset);
                    break;
            }
        }

        /// <summary>
        /// Sets the shape property to off on the highlighted shapes
        /// </summary>
        /// <param name="shapePropery">The shape pattern.</param>
        [MenuAction("SetShapePropertyOff", "Set Shape Property Off")]
        public void SetShapePropertyOff(AcwShapeTaggedProperty shapePropery)
        {
            var token = Session.CreateProgrammerToken();

            history.CreateRestorePoint(AcwRestoreType.ShapePropertyOff);

            foreach (var item in ProgrammerShapeItems)
            {
                if (item.Highlight == true)
                {
                    int propOff = currentOffProperties.Value;
                    // Sets the property's bit in the off mask. Example: off = Size with Phase
                    // switched off gives Size|Phase.
                    propOff |= (int)shapePropery;
                    currentOffProperties.SetValue(propOff, MenuPropertyAuthorCredentials.Owner);
                    var shape = (AcwShapeEffectInformation)item.Tag;

                    ShapeLibrary.SetShapePropertyOff(token, shape.ShapeInformation.Id, shapePropery);
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Sets the shape property to on on the highlighted shapes
        /// </summary>
        /// <param name="shapePropery">The shape property.</param>
        [MenuAction("SetShapePropertyOn", "Set Shape Property On")]
        public void SetShapePropertyOn(AcwShapeTaggedProperty shapePropery)
        {
            var token = Session.CreateProgrammerToken();

            history.CreateRestorePoint(AcwRestoreType.ShapePropertyOn);

            foreach (var item in ProgrammerShapeItems)
            {
                if (item.Highlight == true)
                {
                    int propOff = currentOffProperties.Value;
                    // Clears the property's bit in the off mask. Example: Size|Phase with Phase
                    // switched on gives Size.
                    propOff &= ~(int)shapePropery;
                    currentOffProperties.SetValue(propOff, MenuPropertyAuthorCredentials.Owner);
                    var shape = (AcwShapeEffectInformation)item.Tag;

                    ShapeLibrary.SetShapePropertyOn(token, shape.ShapeInformation.Id, shapePropery);
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Unhighlights all highlighted shapes.
        /// </summary>
        [MenuAction("ClearHighlightedShapes")]
        public void ClearHighlightedShapes()
        {
            foreach (var item in ProgrammerShapeItems)
            {
                item.Highlight = false;
            }
        }

        /// <summary>
        /// Updates the edit shapes.
        /// </summary>
        [MenuAction("UpdateEditShapes")]
        public void UpdateEditShapes()
        {
            EditShapes.Clear();

            foreach(var item in ProgrammerShapeItems)
            {
                if (item.Highlight)
                {
                    // Item tags are either ShapeInformation, re-read from the desk by id, or
                    // AcwShapeEffectInformation. Items with any other tag are skipped.
                    var info = item.Tag as ShapeInformation;
                    if (info != null)
                    {
                        EditShapes.Add(GetShape(info.Id).ShapeInformation);
                    }                        
                    else
                    {
                        var shapeSource = item.Tag as AcwShapeEffectInformation;
                        if (shapeSource == null)
                        {
                            continue;
                        }

                        var shape = shapeSource.ShapeInformation;
                        if (shape == null)
                        {
                            continue;
                        }

                        EditShapes.Add(shape);
                    }
                        
                }
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Add all shapes currently running in the programmer to the menu selection
        /// </summary>
        [MenuAction("SelectAllShapes")]
        public void SelectAllShapes()
        {
            EditShapes.Clear();

            // Takes every listed item whatever its highlight.
            foreach(var item in ProgrammerShapeItems)
            {
                var shape = (AcwShapeEffectInformation)item.Tag;
                EditShapes.Add(shape.ShapeInformation);
            }

            UpdateContextShape();
        }

        /// <summary>
        /// Set the fixture selection to the selection in the selected shape
        /// </summary>
        [MenuAction("SelectFixturesInEditShapes", "Select Shape Fixtures")]
        public void SelectFixturesInEditShapes(bool contextOnly)
        {                    
            // Keyed by fixture id, so a fixture in several shapes or groups is selected once.
            Dictionary<int, FixtureHandle> fixturesToSelect = new Dictionary<int, FixtureHandle>();

            // Keeps OnSelectionChanged from reading the selection set below as user edits to the
            // shape.
            updatingSelection = true;
            try
            {
                // Without contextOnly, fixtures of the other edit shapes are gathered first, with
                // the context shape skipped here. The context shape is then added in full below.
                if (contextOnly == false)
                {
                    ShapeEditorGroupSelect.Clear();
                    foreach (var shapeInfo in EditShapes)
                    {
                        var shape = GetShape(shapeInfo.Id);
                        if ((ContextShapeId.HasValue) && (shape == null || shape.ShapeInformation.Id == ContextShapeId.Value)) continue;

                        var fixtureIds = shape.GetFixtureIds();
                        foreach (var fixtureId in fixtureIds)
                        {
                            var fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);
                            fixturesToSelect[fixtureId] = fixtureHandle;
                        }
                    }
                }

                if (ContextShapeId.HasValue)
                {
                    if (contextOnly)
                    {
                        var shapeInfo = GetShape(ContextShapeId.Value);
                        // contextOnly rebuilds the context shape from its parts: its own fixtures
                        // directly, and its groups through the group selection so the group links
                        // stay visible.
                        foreach (var fixtureId in shapeInfo.GetNonGroupFixtures())
                        {
                            var fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);
                            if (fixtureHandle != null)
                            {
                                fixturesToSelect[fixtureId] = fixtureHandle;
                            }
                        }

                        foreach (var groupId in shapeInfo.GetGroupIds())
                        {
                            var groupHandle = Groups.GetGroupHandle(groupId);
                            if (groupHandle != null)
                            {
                                ShapeEditorGroupSelect.AddGroup(groupHandle);
                            }
                        }

                        foreach (var groupFixture in ShapeEditorGroupSelect.Fixtures)
                        {
                            fixturesToSelect[groupFixture.TitanId] = groupFixture;
                        }
                    }
                    else
                    {
                        ShapeEditorGroupSelect.Clear();

                        var shapeInfo = GetShape(ContextShapeId.Value);
                        foreach (var fixtureId in shapeInfo.GetFixtureIds())
                        {
                            var fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);
                            if (fixtureHandle != null)
                            {
                                fixturesToSelect[fixtureId] = fixtureHandle;
                            }
                        }
                    }                    
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                this.ContextShapeId = null;
            }
            finally
            {        
                // Runs even when the shape is gone, so the selection is always replaced with
                // whatever was gathered.
                Selection.SetNewSelection(new List<FixtureHandle>(fixturesToSelect.Values));
                updatingSelection = false;
            }
        }

        private bool IsShapeGoingToBeEmpty(int noFixtureToBeRemoved, ShapeInfo shapeInfo = null)
        {
            if (shapeInfo == null)
            {
                shapeInfo = GetShape(ContextShapeId.Value).
                                GetPropertyOrDefault((i) =>
                                    i,
                                    (ShapeInfo)null);
                if (shapeInfo == null)
                {
                    return true;
                }
            }

            // Counts removals against the shape's fixture count without checking membership.
            // Example: a shape of 3 fixtures with 3 removals counts as empty. A missing ShapeInfo
            // is also reported as empty, which blocks the removal.
            return noFixtureToBeRemoved >= shapeInfo.FixtureIds.Count;
        }

        #endregion

        #region Selection Shape Support

        private bool updatingSelection = false;
        private bool UsingShapeFixtureProperties;
        private int contextFixtureId = 0;
        private ShapeFixtureInformation ContextShapeFixtureInfo = null;

        /// <summary>
        /// Gets or sets a value indicating whether [add remove fixtures].
        /// </summary>
        /// <value><c>true</c> if [add remove fixtures]; otherwise, <c>false</c>.</value>
        [MenuProperty("AddRemoveFixtures", false)]
        protected readonly MenuProperty<bool> addRemoveFixtures;

        /// <summary>
        /// Gets or sets a value indicating whether [add remove fixtures].
        /// </summary>
        /// <value><c>true</c> if [add remove fixtures]; otherwise, <c>false</c>.</value>
        private bool AddRemoveFixtures
        {
            get { return addRemoveFixtures.Value; }
            set { addRemoveFixtures.Value = value; }
        }

        /// <summary>
        /// Gets or sets the add remove fixtures error.
        /// </summary>
        /// <value>The add remove fixtures error.</value>
        [MenuProperty("AddRemoveFixtures.Error", false)]
        protected readonly MenuProperty<AddRemoveFixtureError> addRemoveFixturesError;

        /// <summary>
        /// Gets or sets the add remove fixtures error.
        /// </summary>
        /// <value>The add remove fixtures error.</value>
        private AddRemoveFixtureError AddRemoveFixturesError
        {
            get { return addRemoveFixturesError.Value; }
            set { addRemoveFixturesError.Value = value; }
        }

        private void OnSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // Cleared before any early return, so the mask FX groups always follow the new
            // selection even when no shape is in context.
            ClearCachedAvailableMaskFXGroups();

            try
            {
                if (ContextShapeId == null) return;

                // updatingSelection is set whenever the editor changes the selection itself.
                // Without it, group selects and rollbacks would come back here as user additions
                // or removals to the shape.
                if (AddRemoveFixtures && !updatingSelection)
                {
                    var shapeInfo = this.GetShape(ContextShapeId.Value);
                    if (shapeInfo == null || !(shapeInfo.ShapeInformation is ShapeInfo)) return;

                    // ** add fixtures
                    if (e.FullSelectionAddedFixtures.Count > 0)
                    {
                        var existingFixtureIds = ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).FixtureIds;
                        // Only fixtures not already in the shape are sent, so reselecting members
                        // fires no add event.
                        var fixturesToAdd = e.FullSelectionAddedFixtures
                                             .Select((item) => item.Handle.FixtureId)
                                             .Except(existingFixtureIds);
                        if (fixturesToAdd.Count() > 0)
                        {
                            Provider.FireEvent("Editor.Shapes.AddShapeFixtures",
                                    new ActionParameter("shapeId", ContextShapeId.Value),
                                    new ActionParameter("fixtureIds", fixturesToAdd));
                        }
                    }

                    // ** remove fixtures
                    if (e.FullSelectionRemovedFixtures.Count > 0)
                    {
                        var existingFixtureIds = ((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).FixtureIds;
                        // A removal that would leave the shape with no fixtures is refused. The
                        // selection is restored from the context shape and the error is raised for
                        // the menus.
                        if (IsShapeGoingToBeEmpty(e.FullSelectionRemovedFixtures.Count, (ShapeInfo)shapeInfo.ShapeInformation))
                        {
                            // dont remove fixture, roll back
                            SelectFixturesInEditShapes(true);
                            AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
                        }
                        else
                        {
                            var fixturesToRemove = new List<int>(e.FullSelectionRemovedFixtures.Select((item) => item.Handle.FixtureId));

                            // Determin if conflict needs to be solved
                            var conflict = false;
                            // Conflict is flagged when any removed fixture belongs to the shape
                            // through a group and not on its own.
                            if (shapeInfo.GetGroupedFixtures().Any(fixId => fixturesToRemove.Contains(fixId)))
                            {
                                conflict = true;
                            }

                            Provider.FireEvent("Editor.Shapes.RemoveShapeFixtures",
                                    new ActionParameter("conflict", conflict),
                                    new ActionParameter("shapeId", ContextShapeId.Value),
                                    new ActionParameter("fixtureIds", fixturesToRemove));
                        }
                    }
                }
                else
                {
                    var shapeInfo = this.GetShape(ContextShapeId.Value);

                    if (shapeInfo == null || !(shapeInfo.ShapeInformation is GeneratedShapeInfo)) return;

                    var selectedFixtureIds = Selection.GetSelectedFixtureIds();
                    // For generated shapes the selection picks a single fixture to edit. If every
                    // shape fixture is selected, 0 means whole-shape editing. Otherwise the last
                    // selected member is used. Example: shape {1,2,3} with selection {2,5} gives
                    // 2. No overlap gives 0.
                    var intersectionFixtureIds = selectedFixtureIds.Intersect(shapeInfo.GetFixtureIds()).ToArray();

                    if (intersectionFixtureIds.Length == shapeInfo.GetFixtureIds().Count())
                    {
                        this.ContextFixtureId = 0;
                    }
                    else
                    {
                        this.ContextFixtureId = intersectionFixtureIds.LastOrDefault();
                    }
                }                
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                if (ContextShapeId != null)
                {
                    EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                    this.ContextShapeId = null;
                }
            }
        }

        /// <summary>
        /// 0 means the whole shape is edited. A non-zero id loads that fixture's shape values. If
        /// the fixture has none, it falls back to the whole shape. The UI is refreshed only when
        /// the id actually changes.
        /// </summary>
        private int ContextFixtureId
        {
            get => contextFixtureId;
            set
            {
                if (contextFixtureId != value)
                {
                    contextFixtureId = value;
                    if (contextFixtureId != 0 && ContextShapeId != null)
                    {
                        var shapeInfos =  ShapeLibrary.GetShapeFixturesInfo(ContextShapeId.Value);
                        ContextShapeFixtureInfo = shapeInfos.FirstOrDefault(info => info.FixtureId == contextFixtureId);
                    }
                    else
                    {
                        ContextShapeFixtureInfo = null;
                    }

                    // update ui information
                    UsingShapeFixtureProperties = ContextShapeFixtureInfo != null;
                    UpdateContextShapeProperties();
                }
            }
        }

        private AcwShapeTaggedProperty ShouldTaggedPropertiesBeOverriden(AcwShapeTaggedProperty propertiesInProgrammer, AcwPlaybackType playbackType)
        {
            var result = propertiesInProgrammer;
            if ((playbackType == AcwPlaybackType.Palette ||
                 playbackType == AcwPlaybackType.Macro ||
                 playbackType == AcwPlaybackType.EffectPalette))
            {
                // these will display falsely as they come from different programmer
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Updates the fixture shape info.
        /// </summary>
        [MenuAction("UpdateInfo")]
        public void UpdateFixtureShapeInfo()
        {
            try
            {
                var shapeInfo = this.ContextShapeInfo;
                if (shapeInfo != null)
                {
                    var concreteShape = shapeInfo.ShapeInformation as ShapeInfo;

                    if (concreteShape != null)
                    {
                        foreach (var selectedFixtureId in concreteShape.FixtureIds)
                        {
                            // Fixture id 0 is skipped.
                            if (selectedFixtureId == 0) continue;

                            var fixtureInfo = Fixtures.GetFixtureInfo(selectedFixtureId);
                            if (fixtureInfo != null)
                            {
                                // Set Shape Fixture Info
                                fixtureInfo.ShapeParameterDisplay = CurrentWheelPage;
                                // Set Shape Property Information
                                currentPropertiesInProgrammer.SetValue((int)ShouldTaggedPropertiesBeOverriden(concreteShape.TaggedProperties, concreteShape.PlaybackType), MenuPropertyAuthorCredentials.Owner);
                            }
                        }
                    }
                }
                else
                {
                    // Without a context shape, shape info is cleared from every fixture, not only
                    // the selected ones.
                    ClearFixtureInfo();
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                this.ContextShapeId = null;
            }
        }

        /// <summary>
        /// Clears the fixture information.
        /// </summary>
        [MenuAction("ClearInfo")]
        public void ClearFixtureInfo()
        {
            foreach (var selectedFixture in Fixtures.GetAllFixtureHandles())
            {
                var fixtureInfo = selectedFixture.Info;
                if (fixtureInfo != null)
                {
                    // Clear Shape Fixture Info
                    fixtureInfo.ShapeInfo = null;
                }
            }
        }
        #endregion

        #region Edit Shapes Support

        /// <summary>
        /// The shapes being edited
        /// </summary>
        private List<ShapeInfoBase> EditShapes;

        /// <summary>
        /// Gets or sets whether no edit shapes exist
        /// </summary>
        [MenuProperty("EditShapesEmpty", false)]
        protected readonly MenuProperty<bool> editShapesEmpty;

        /// <summary>
        /// Gets or sets whether playback shapes are being edited
        /// </summary>
        [MenuProperty("EditingPlaybackShapes", false)]
        protected readonly MenuProperty<bool> editingPlaybackShapes;

        private int? contextShapeId;

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
            base.Clear(mask, presets, selected, clearAllProgrammers, fadeTime);

            // After a clear, playback editing ends with the edit set emptied. Programmer editing
            // only checks the context shape again.
            if (EditingPlaybackShapes)
            {
                ClearEditShapes();
            }
            else
            {
                UpdateContextShape();
            }
        }

        private void UpdateContextShape()
        {
            // Keeps the context shape while it is still being edited. Otherwise the first edit
            // shape takes over. An empty edit set clears the context.
            if (EditShapes.Count > 0)
            {
                var info = ContextShapeInfo;
                if (info == null || EditShapes.Contains(info.ShapeInformation) == false)
                {
                    ContextShapeId = EditShapes.FirstOrDefault().Id;
                }
            }
            else
            {
                ContextShapeId = null;
            }
        }

        /// <summary>
        /// Returns true if no edit shapes exist
        /// </summary>
        public bool EditShapesEmpty { get { return EditShapes.Count == 0; } }

        /// <summary>
        /// Empties the shape list
        /// </summary>
        [MenuAction("ClearEditShapes")]
        public void ClearEditShapes()
        {
            // The highlight list goes too, so a later delete or off acts on nothing until a list
            // is rebuilt.
            ProgrammerShapeItems.Clear();
            EditShapes.Clear();

            EditingPlaybackShapes = false;
            UpdateContextShape();
        }

        /// <summary>
        /// Gets or sets whether shapes are being edited
        /// </summary>
        /// <value><c>true</c> if [editing playback shapes]; otherwise, <c>false</c>.</value>
        public bool EditingPlaybackShapes
        {
            get { return editingPlaybackShapes.Value; }
            set { editingPlaybackShapes.Value = value; }
        }

        /// <summary>
        /// Gets or sets the ids of the shapes being edited
        /// </summary>
        /// <value>The context shape id.</value>
        public int? ContextShapeId
        {
            get => contextShapeId;
            set
            {
                // The UI refresh runs only on a real change; assigning the same id again refreshes
                // nothing.
                if (contextShapeId != value)
                {
                    contextShapeId = value;

                    // update ui shape direction
                    IsEmpty = contextShapeId == null;
                    // Direction is read before the properties, and both before the fixture info
                    // that uses the current wheel page.
                    UpdateShapeDirection();

                    UpdateContextShapeProperties();
                    UpdateFixtureShapeInfo();
                }
            }
        }

        /// <summary>
        /// Gets or sets the context shape information.
        /// </summary>
        /// <value>The context shape information.</value>
        private AcwShapeEffectInformation ContextShapeInfo
        {
            get
            {
                if (ContextShapeId != null)
                {
                    return GetShape(ContextShapeId.Value);
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    ContextShapeId = value.ShapeInformation.Id;
                }
                else
                {
                    ContextShapeId = null;
                }
            }
        }

        /// <summary>
        /// Updates the shape direction.
        /// </summary>
        private void UpdateShapeDirection()
        {
            var shapeInfo = ContextShapeInfo;

            try
            {
                CurrentShapeDirection = shapeInfo.GetPropertyOrDefault(
                    (shapeInfo_) => GetCurrentDirection(shapeInfo_.Direction), PixelMapper.Info.Direction.Direction.None);
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                if (ContextShapeId != null)
                {
                    EditShapes.Remove(shapeInfo.ShapeInformation);
                    ContextShapeId = null;
                }
            }
        }

        /// <summary>
        /// Sets the direction of the current shape(s).
        /// </summary>
        /// <param name="newDirection">The new direction.</param>
        [MenuAction("SetCurrentShapesDirection", "Set Shape Direction")]
        public void SetCurrentShapesDirection(string newDirection)
        {
            var shapeInfos = EditShapes;
            // Enum.Parse throws on a direction name that is not a Direction member.
            var dir = DirectionMaskFactory.Create((PixelMapper.Info.Direction.Direction)Enum.Parse(typeof(PixelMapper.Info.Direction.Direction), newDirection));
            if (dir != null)
            {
                foreach (var shape in shapeInfos)
                {
                    // Ids of 0 or below are skipped. The direction type is set first, then its
                    // properties under the path Shape/id then type/0.
                    if (shape.Id > 0)
                    {
                        var foundShape = this.GetShape(shape.Id);
                        var shapeToken = this.CreateTokenForShape(foundShape.ShapeInformation);
                        this.SetShapeDirection(shapeToken, shape.Id, dir.TypeId);
                        var effectPath = new EffectPath();
                        effectPath.Add("Shape", shape.Id);
                        effectPath.Add(dir.TypeId, 0);
                        this.ShapeLibrary.SetProperty(shapeToken, effectPath, dir.GetProperties().ToDictionary(p => p.Id, p => (object)p.Value));
                    }
                }
            }
            else
            {
                ExceptionManager.LogException(new Exception($"Failed to set shape direction {newDirection}. Direction info was null"), System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Updates the context shape properties.
        /// </summary>
        private void UpdateContextShapeProperties()
        {
            try
            {
                if (ContextShapeId != null)
                {
                    var shapeInfo = ContextShapeInfo.ShapeInformation as ShapeInfo;

                    if ((shapeInfo != null))
                    {
                        // Update UI
                        if (ContextShapeFixtureInfo == null)
                        {
                            SetCurrentProperties(shapeInfo.Speed, shapeInfo.Size, shapeInfo.Phase, shapeInfo.PhaseOffset, shapeInfo.IsReversed, shapeInfo.BeatsPerCycle, shapeInfo.Cycles, ShouldTaggedPropertiesBeOverriden(shapeInfo.TaggedProperties, shapeInfo.PlaybackType));
                            this.IsEmpty = false;
                        }
                        else
                        {
                            var speed = ContextShapeFixtureInfo.Speed;
                            var size = ContextShapeFixtureInfo.Size;
                            var phase = ContextShapeFixtureInfo.Phase;
                            var phaseOffset = ContextShapeFixtureInfo.PhaseOffset;

                            // A negative per-fixture value means no override; the same -1 is
                            // written by ResetShapeFixturesValue. The shape's own value is shown
                            // instead.
                            if (speed < 0) speed = shapeInfo.Speed;
                            if (size < 0) size = shapeInfo.Size;
                            if (phase < 0) phase = shapeInfo.Phase;
                            if (phaseOffset < 0) phaseOffset = shapeInfo.PhaseOffset;

                            SetCurrentProperties(
                                speed,
                                size,
                                phase,
                                phaseOffset,
                                ContextShapeFixtureInfo.Reversed,
                                shapeInfo.BeatsPerCycle,
                                shapeInfo.Cycles,
                                ShouldTaggedPropertiesBeOverriden(ContextShapeFixtureInfo.PropertiesInProgrammer | shapeInfo.TaggedProperties, shapeInfo.PlaybackType));

                            this.IsEmpty = false;
                        }
                    }
                }
                else
                {
                    ContextShapeInfo = null;
                    RefreshProperties();
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                this.ContextShapeId = null;
            }
        }

        /// <summary>
        /// Changes the shape being edited.
        /// </summary>
        /// <param name="shape">The shape.</param>
        private void SoloEditShape(AcwShapeEffectInformation shape)
        {
            EditShapes.Clear();
            EditShapes.Add(shape.ShapeInformation);
            ContextShapeId = shape.ShapeInformation.Id;
        }

        #endregion

        #region Selection / Focussing Support

        /// <summary>
        /// Gets the shapes on fixture.
        /// </summary>
        /// <param name="fixtureId">The fixture id.</param>
        /// <returns>List&lt;AcwShapeEffectInformation&gt;.</returns>
        public List<AcwShapeEffectInformation> GetShapesOnFixture(int fixtureId)
        {
            try
            {
                return ShapeLibrary.GetShapesOnFixture(fixtureId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the available shape controls on the fixture.
        /// </summary>
        /// <param name="fixtureId">The fixture id.</param>
        /// <param name="shapeId">The shape id.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public List<int> GetFixtureShapeControls(int fixtureId, int shapeId)
        {
            try
            {
                return ShapeLibrary.GetFixtureShapeControls(fixtureId, shapeId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Selects the last shape.
        /// </summary>
        public void SelectLastShape()
        {
            currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);

            var info = ShapeLibrary.GetRunningShapes(AcwShapeSource.Editor, Programmers.OutputStream).Where((singleInfo) => singleInfo.GetFixtureIds().Any()).LastOrDefault();
            if (info != null)
            {
                SoloEditShape(info);
            }
            // Runs even when nothing is found, so an empty programmer clears the context.
            UpdateContextShape();
        }

        /// <summary>
        /// Can shape run on cells for given shape id
        /// </summary>
        /// <param name="shapeId">The shape id.</param>
        /// <returns></returns>
        [MenuAction("CanShapeRunOnCells", typeof(TestStringHandler))]
        public bool CanShapeRunOnCells(string shapeId)
        {
            // Tested against the cells of the selection; without any it returns false.
            var selection = Fixtures.GetFixtureSubfixtures(Selection.SelectedFixtures, FixtureRange.All<int>(), false).ToList();
            if (selection.Count < 1)
            {
                return false;
            }

            var shapes = ShapeLibrary.GetAvailableShapesForFixtures(selection, ShapeTypeFilter);
            return shapes.Any((shape) => shape.Id == shapeId);
        }

        #endregion

        #region Shape Creation + Deletion Support
        /// <summary>
        /// Creates the shape.
        /// </summary>
        /// <param name="shapeId">The shape id.</param>
        /// <param name="runOnCells">The run  shape on cells.</param>
        /// <param name="absolute">if set to <c>true</c> [absolute].</param>
        [MenuAction("CreateShape", "Create Shape")]
        public void CreateShape(string shapeId, int runOnCells, bool absolute)
        {
            var token = Session.CreateProgrammerToken();

            // The restore point is made before creation so undo removes the new shape.
            history.CreateRestorePoint(AcwRestoreType.CreateShape);

            // Fixture positions come from the pattern-filtered selection, and the groups from the
            // currently selected group handles.
            var handleOrder = Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation() { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY });
            var pattern = Selection.GetSelectionPattern();
            var groupIdsForSelection = Groups.GetSelectedGroupHandles(true, false).Select((h) => h.TitanId).ToList();

            var shapeid = ShapeLibrary.CreateShape(token, Programmers.CurrentProgrammerIds, handleOrder, groupIdsForSelection, pattern, shapeId, (AcwRunShapeOnSubFixtures)runOnCells);
            if (absolute)
            {
                // Absolute is applied after creation under the same programmer token.
                ShapeLibrary.SetShapePropertyValue(token, shapeid, new TitanProperty<ShapeProperties>(ShapeProperties.IsAbsolute, true));
            }            
        }

        /// <summary>
        /// Creates the mask shape.
        /// </summary>
        /// <param name="mask">The control id.</param>
        [MenuAction("CreateMaskShape", "Create Mask Shape")]
        public void CreateMaskShape(AcwRecordMask mask)
        {
            try
            {
                var token = Session.CreateProgrammerToken();

                history.CreateRestorePoint(AcwRestoreType.CreateShape);

                var handleOrder = Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation() { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY });
                var pattern = Selection.GetSelectionPattern();
                var groupIdsForSelection = Groups.GetSelectedGroupHandles(true, false).Select((h) => h.TitanId).ToList();
                // Mask shapes always run per cell.
                ShapeLibrary.CreateMaskShape(token, Programmers.CurrentProgrammerIds, handleOrder, groupIdsForSelection, pattern, AcwRunShapeOnSubFixtures.ForEachCell, mask);
            }
            catch (System.ServiceModel.FaultException<TitanNoMaskShapeFoundException>)
            {
                // A missing mask shape fault is turned into an error report for the menus.
                throw new ObvolinMenuErrorReportException("The current shape file is not up to date.\nPlease run the latest personality installer to update it.");
            }

        }


        #endregion

        #region Driver Methods

        /// <summary>
        /// Reverses the shapes
        /// </summary>
        [MenuAction("ReverseAll", "Reverse Shapes")]
        public void ReverseAll()
        {
            var programmerToken = Session.CreateProgrammerToken();
            var transactionToken = Session.CreateToken();

            AcwTransactionToken token = null;

            try
            {
                var restorePointAdded = false;
                foreach(var editShape in EditShapes)
                {
                    var shapeInfo = this.GetShape(editShape.Id);
                    if (shapeInfo != null && shapeInfo.ShapeInformation is ShapeInfo)
                    {
                        // Programmer shapes use the programmer token and playback shapes a plain
                        // transaction token.
                        token = shapeInfo.ShapeInformation.InProgrammer ? programmerToken : transactionToken;

                        if (shapeInfo.ShapeInformation.InProgrammer && !restorePointAdded)
                        {
                            // One restore point covers every programmer shape reversed in this
                            // call; playback-only edits add none.
                            history.CreateRestorePoint(AcwRestoreType.Reverse);
                            restorePointAdded = true;
                        }

                        // Toggles from the cached IsReversed value, so each shape flips relative
                        // to its own state.
                        ShapeLibrary.SetShapePropertyValue(token, editShape.Id, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, !((ShapeInfo)shapeInfo.ShapeInformation).IsReversed));
                    }
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Sets the shape phase master.
        /// </summary>
        /// <param name="surfaceId">The surface id.</param>
        [MenuAction("SetShapePhaseMaster", "Set Shape Phase Master")]
        public void SetShapePhaseMaster(int surfaceId)
        {
            try
            {
                if (ContextShapeId != null)
                {
                    // The phase master always applies to the whole shape, never per fixture.
                    UpdateShapeProperty<int>(AcwShapeFixtureProperty.None, ShapeProperties.PhaseMaster, surfaceId);
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Gets the phase master for the context shape.
        /// </summary>
        /// <returns>Id of the phase master.</returns>
        [MenuAction("GetCurrentShapePhaseMaster")]
        public int GetCurrentShapePhaseMaster()
        {
            ShapeInfo shapeInfo = null;
            if (ContextShapeInfo != null)
            {
                shapeInfo = ContextShapeInfo.ShapeInformation as ShapeInfo;
            }
            // -1 when there is no ShapeInfo in context.
            return shapeInfo != null ? shapeInfo.PhaseMaster : -1;
        }

        /// <summary>
        /// Gets available groups for the context shape
        /// </summary>
        [MenuAction("GetAvailableGroups", "Get Shape Groups")]
        public List<MenuItem> GetAvailableGroups()
        {
            var list = new List<MenuItem>();

            if (ContextShapeId != null)
            {
                foreach (var groupId in GetShape(ContextShapeId.Value).GetGroupIds())
                {
                    var group = Groups.GetGroupInfoFromTitanId(groupId);
                    if (group.GroupInfo != null)
                    {
                        var menuItem = new MenuItem(groupId.ToString(), "Group", group.GroupInfo.Legend);
                        list.Add(menuItem);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Sets the shape group to edit.
        /// </summary>
        /// <param name="targetId">The target id.</param>
        [MenuAction("SetShapeGroupEdit", "Set Shape Group To Edit")]
        public void SetShapeGroupEdit(string targetId)
        {
            int groupId;
            // A target id that is not numeric is ignored.
            if (int.TryParse(targetId, out groupId))
            {
                Provider.BeginFireEvent("Shapes.GroupHandle", new ActionParameter("groupHandle", Groups.GetGroupHandle(groupId)));
            }
        }

        /// <summary>
        /// Occurs when [clear context].
        /// </summary>
        public event EventHandler ClearContext;

        /// <summary>
        /// Clears the context.
        /// </summary>
        [MenuAction("ClearContext", "Clear Context")]
        public void ClearShapeViewContext()
        {
            if (ClearContext != null)
            {
                ClearContext(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the shape.
        /// </summary>
        /// <param name="shapeId">The id.</param>
        /// <returns>AcwShapeEffectInformation.</returns>
        public AcwShapeEffectInformation GetShape(int shapeId)
        {
            // Null when there is no shape controller, for id 0, or for an unknown id.
            if ((Shapes != null) && (shapeId != 0))
            {
                var shape = Shapes.GetShapeInfo(shapeId);
                if (shape != null)
                {
                    return shape.ShapeInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the value of a shape property
        /// </summary>
        /// <param name="titanId">The titan id.</param>
        /// <param name="propertyId">The shape property id.</param>
        /// <param name="value">The value.</param>
        [MenuAction("SetShapeProperty", "Set Shape Property")]
        public void SetShapeProperty(int titanId, string propertyId, object value)
        {
            var shapeInfo = GetShape(titanId).ShapeInformation;
            this.Shapes.ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shapeInfo), titanId, new TitanProperty<ShapeProperties>(propertyId, value));
        }

        /// <summary>
        /// Gets or sets the current speed.
        /// </summary>
        [MenuProperty("Speed", false)]
        protected readonly MenuProperty<double> currentSpeed;

        /// <summary>
        /// Gets or sets the speed in steps.
        /// </summary>
        /// <value>The current speed.</value>
        public double CurrentSpeed
        {
            get { return currentSpeed.Value; }
            set { currentSpeed.Value = value; }
        }

        /// <summary>
        /// Speeds the coerce value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.Double.</returns>
        public static double Speed_CoerceValue(double value)
        {
            // Clamps Speed to 0.02..3600, which as 60 / Speed sends 3000 BPM at most and 1/60 BPM
            // at least.
            if (value < 0.02) return 0.02;
            if (value > 3600) return 3600;
            return value;
        }

        /// <summary>
        /// Occurs when [current speed value changed].
        /// </summary>
        [MenuPropertyChanged("Speed", "Set Shape Speed")]
        protected void Speed_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            // Values set with the Owner author are display refreshes coming from the desk.
            // Skipping them keeps a refresh from being written back to the shapes as a user edit.
            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                try
                {
                    // The menu Speed value and the BPM sent to the desk are reciprocal through 60.
                    // Example: Speed 0.5 sends 120 and Speed 2 sends 30. A value of 0 or below
                    // sends 0, which avoids a divide by zero.
                    UpdateShapeProperty<double>(AcwShapeFixtureProperty.MasterSpeed, ShapeProperties.MasterSpeed, CurrentSpeed <= 0 ? 0 : 60 / CurrentSpeed);
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }

            // Runs for every change, owner or not, so the BPM display always stays paired with
            // Speed.
            currentBpmSpeed.SetValue(CurrentSpeed <= 0 ? 0 : 60 / CurrentSpeed, MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>
        /// Sets the shape speed.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="speedValueToSet">The speed value to set.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapeSpeed", "Set Shape Speed")]
        public void SetShapeSpeed(int shapeId, double speedValueToSet, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.MasterSpeed, speedValueToSet));
            }
        }

        /// <summary>
        /// Sets the shape direction.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="direction">The direction.</param>
        [MenuAction("SetShapeDirection", "Set Shape Direction")]
        [MenuDebug(typeof(VoidDebugger))]
        public void SetShapeDirection(int shapeId, object direction)
        {
            var shape = GetShape(shapeId);
            SetShapeDirection(CreateTokenForShape(shape.ShapeInformation), shapeId, direction);
        }

        /// <summary>
        /// Sets the shape direction.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="direction">The direction.</param>
        public void SetShapeDirection(AcwTransactionToken token, int shapeId, object direction)
        {
            if (ShapeLibrary != null)
            {
                ShapeLibrary.SetShapeDirection(token, shapeId, (string)direction);
            }
        }
        #endregion

        #region BPM

        /// <summary>
        /// Gets or sets the current BPM.
        /// </summary>
        [MenuProperty("BpmSpeed", false)]
        protected readonly MenuProperty<double> currentBpmSpeed;

        /// <summary>
        /// Gets or sets the current BPM.
        /// </summary>
        /// <value>The current BPM.</value>
        public double CurrentBpmSpeed
        {
            get { return currentBpmSpeed.Value; }
            set { currentBpmSpeed.Value = value; }
        }

        /// <summary>
        /// Converts the value to the correct bpm value accepted by the desk.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.Double.</returns>
        public static double BpmSpeed_CoerceValue(double value)
        {
            // Negative BPM becomes 0; there is no upper limit.
            if (value < 0) return 0;
            return value;
        }

        /// <summary>
        /// Occurs when [current BPM value changed].
        /// </summary>
        [MenuPropertyChanged("BpmSpeed", null)]
        protected void BpmSpeed_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                // The inverse of the Speed handler. Example: BPM 120 gives Speed 0.5. A BPM of 0
                // or below gives the lowest Speed, 0.02.
                CurrentSpeed = CurrentBpmSpeed <= 0 ? 0.02 : 60 / CurrentBpmSpeed;
            }
        }
        #endregion

        #region Size

        /// <summary>
        /// Gets or sets the current size.
        /// </summary>
        [MenuProperty("Size", false)]
        protected readonly MenuProperty<double> currentSize;

        /// <summary>
        /// Gets or sets the current size.
        /// </summary>
        /// <value>The current size.</value>
        public double CurrentSize
        {
            get { return currentSize.Value; }
            set { currentSize.Value = value; }
        }

        /// <summary>
        /// Sizes the coerce value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.Double.</returns>
        public static double Size_CoerceValue(double value)
        {
            // Size is kept within 0..1.
            if (value > 1) return 1;
            if (value < 0) return 0;

            return value;
        }

        /// <summary>
        /// Occurs when [current size value changed].
        /// </summary>
        [MenuPropertyChanged("Size", "Set Shape Size")]
        protected void Size_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                try
                {
                    UpdateShapeProperty<double>(AcwShapeFixtureProperty.Size, ShapeProperties.Size, CurrentSize);
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        #endregion

        #region Spread

        /// <summary>
        /// Gets or sets the current spread.
        /// </summary>
        [MenuProperty("Spread", false)]
        protected readonly MenuProperty<int> currentSpread;

        /// <summary>
        /// Gets or sets the current spread.
        /// </summary>
        /// <value>The current spread.</value>
        public int CurrentSpread
        {
            get { return currentSpread.Value; }
            set { currentSpread.Value = value; }
        }

        /// <summary>
        /// Spread numbers have a minimum of 1
        /// </summary>
        public static int Spread_CoerceValue(int value)
        {
            // Example: 0 or -2 gives 1.
            if (value < 1) return 1;

            return value;
        }

        /// <summary>
        /// Occurs when [current spread value changed].
        /// </summary>
        [MenuPropertyChanged("Spread", null)]
        protected void Spread_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                // Converts spread to phase. Example: spread 4 gives 90 degrees and spread 3 gives
                // 120. The user's author is passed on instead of Owner so the phase handler sees a
                // user edit and writes it.
                var newPhase = CurrentSpread > 0 ? 360.0 / CurrentSpread : 0;
                currentPhase.SetValue(newPhase, actionArgs.Author);
            }
        }

        /// <summary>
        /// Sets the shape spread.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="spread">The spread.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapeSpread", typeof(Action<int, int, IEnumerable<int>>))]
        public void SetShapeSpread(int shapeId, int spread, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                // The desk is given a phase, not a spread. Example: spread 3 sends 120. Spread 0
                // or below sends phase 0.
                var newPhase = spread > 0 ? 360.0 / spread : 0;
                SetShapePhase(shapeId, newPhase, fixtureIds);
            }
        }

        #endregion

        #region Cycles

        [MenuPropertyConverter("CyclesMenuPropertyConverter")]
        private readonly AcwCyclesConverter CyclesMenuPropertyConverter;

        /// <summary>
        /// Gets or sets the current cycles.
        /// </summary>
        [MenuProperty("Cycles", false)]
        protected readonly MenuProperty<double> currentCycles;

        /// <summary>
        /// Gets or sets the current cycles.
        /// </summary>
        /// <value>The current cycles.</value>
        public double CurrentCycles
        {
            get { return currentCycles.Value; }
            set { currentCycles.Value = value; }
        }

        /// <summary>
        /// Cycles have a minimum value of 0
        /// </summary>
        public static double Cycles_CoerceValue(double value)
        {
            // Negative cycles become 0; there is no upper limit.
            if (value < 0) return 0;

            return value;
        }

        /// <summary>
        /// Occurs when [current cycles value changed].
        /// </summary>
        [MenuPropertyChanged("Cycles", "Set Cycles")]
        protected void Cycles_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                UpdateShapeProperty(AcwShapeFixtureProperty.None, ShapeProperties.Cycles, CurrentCycles);
            }
        }

        /// <summary>
        /// Sets the shape cycles.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="cycles">The cycles.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapeCycles", typeof(Action<int, double, IEnumerable<int>>))]
        public void SetShapeCycles(int shapeId, double cycles, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                // Always written under the programmer token, whatever the shape's source.
                ShapeLibrary.SetShapePropertyValue(Session.CreateProgrammerToken(), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.Cycles, cycles));
            }
        }

        /// <summary>
        /// Sets the shape off
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapeOff", "Set Shape Off")]
        public void SetShapeOff(int shapeId, bool value, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsOff, value));
            }
        }

        /// <summary>
        /// Sets the shape reversed
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapeReversed", "Reverse Shape Proprty")]
        public void SetShapeReversed(int shapeId, bool value, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, value));
            }
        }

        /// <summary>
        /// Toggles the shape between absolute and relative
        /// </summary>
        /// <param name="listItem">The list item.</param>
        [MenuAction("ToggleShapeAbsolute", "Set Shape To {0}")]
        public void ToggleShapeAbsolute(MenuItem listItem)
        {
            int shapeId;
            if (ShapeLibrary != null && int.TryParse(listItem.Id, out shapeId))
            {
                var shape = GetShape(shapeId);
                // The caption is chosen from the highlight before the toggle. The delta asks the
                // desk to flip the flag, and the local highlight flips to match.
                ActionScript.AnnotateContextDescription(listItem.Highlight ? "Relative" : "Absolute");
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsAbsolute, new Weltezo.Menus.Property.PropertyDelta(true)));
                listItem.Highlight = !listItem.Highlight;
            }
        }

        /// <summary>
        /// Sets the shape absolute or relative
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="value">if set to <c>true</c> the shape is absolute.</param>
        public void SetShapeAbsolute(int shapeId, bool value)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                // The description names the target state for the transaction.
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation, string.Format("Set Shape {0}", value ? "Absolute" : "Relative")), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.IsAbsolute, value));
            }
        }
        #endregion

        #region Phase

        /// <summary>
        /// Gets or sets the current phase.
        /// </summary>
        [MenuProperty("Phase", false)]
        protected readonly MenuProperty<double> currentPhase;

        /// <summary>
        /// Gets or sets the current phase.
        /// </summary>
        /// <value>The current phase.</value>
        public double CurrentPhase
        {
            get { return currentPhase.Value; }
            set { currentPhase.Value = value; }
        }

        /// <summary>
        /// Wraps the phase value around 0 to 360 degrees.
        /// </summary>
        public static double Phase_CoerceValue(double value)
        {
            // Out-of-range phase jumps to the other end instead of wrapping by remainder. Example:
            // 361 gives 0 and -5 gives 360.
            if (value > 360) return 0;
            if (value < 0) return 360;

            return value;
        }

        /// <summary>
        /// Occurs when [current phase value changed].
        /// </summary>
        [MenuPropertyChanged("Phase", "Set Phase")]
        protected void Phase_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                UpdateShapeProperty<double>(AcwShapeFixtureProperty.Phase, ShapeProperties.Phase, CurrentPhase);
            }

            // Keeps the Spread display in step with every phase change. It uses the Owner author
            // so Spread_ValueChanged does not turn it back into a phase edit. Example: phase 120
            // gives spread 3.
            var newSpread = CurrentPhase > 0 ? (int)Math.Floor((360 / CurrentPhase) + 0.5) : 1;
            currentSpread.SetValue(newSpread, MenuPropertyAuthorCredentials.Owner);
        }

        /// <summary>
        /// Sets the shape phase.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="phaseToSet">The phase to set.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapePhase", "Set Shape Phase")]
        public void SetShapePhase(int shapeId, double phaseToSet, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.Phase, (float)phaseToSet));
            }
        }
        #endregion

        #region Phase Offset

        /// <summary>
        /// Gets or sets the current phase offset.
        /// </summary>
        [MenuProperty("PhaseOffset", false)]
        protected readonly MenuProperty<double> currentPhaseOffset;

        /// <summary>
        /// Gets or sets the current phase offset.
        /// </summary>
        /// <value>The current phase offset.</value>
        public double CurrentPhaseOffset
        {
            get { return currentPhaseOffset.Value; }
            set { currentPhaseOffset.Value = value; }
        }

        /// <summary>
        /// Wraps the phase offset value around 0 to 360 degrees.
        /// </summary>
        public static double PhaseOffset_CoerceValue(double value)
        {
            // Same end-jump rule as phase: 370 gives 0 and -1 gives 360.
            if (value > 360) return 0;
            if (value < 0) return 360;

            return value;
        }

        /// <summary>
        /// Occurs when [current phase offset value changed].
        /// </summary>
        [MenuPropertyChanged("PhaseOffset", "Set Phase Offset")]
        protected void PhaseOffset_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                UpdateShapeProperty<double>(AcwShapeFixtureProperty.PhaseOffset, ShapeProperties.PhaseOffset, CurrentPhaseOffset);
            }
        }

        /// <summary>
        /// Sets the shape phase offset.
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        /// <param name="phaseToSet">The phase offset to set.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SetShapePhaseOffset", "Set Shape Phase Offset")]
        public void SetShapePhaseOffset(int shapeId, double phaseToSet, IEnumerable<int> fixtureIds)
        {
            if (ShapeLibrary != null)
            {
                var shape = GetShape(shapeId);
                ShapeLibrary.SetShapePropertyValue(CreateTokenForShape(shape.ShapeInformation), shapeId, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, (float)phaseToSet));
            }
        }
        #endregion

        #region Shape Fixture Values

        /// <summary>
        /// Gets or sets whether shape fixtures are off.
        /// </summary>
        [MenuProperty("ShapeFixtureOff", false)]
        protected readonly MenuProperty<bool> shapeFixtureOff;

        /// <summary>
        /// Gets or sets whether shape fixtures are off.
        /// </summary>
        public bool ShapeFixtureOff
        {
            get { return shapeFixtureOff.Value; }
            set { shapeFixtureOff.Value = value; }
        }

        /// <summary>
        /// Switches the given shape fixtures on or off.
        /// </summary>
        public void SetShapeFixturesOnOff(AcwTransactionToken token, int shapeId, List<int> fixtureIds)
        {
            ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.IsOff, !ShapeFixtureOff));
        }

        /// <summary>
        /// Sets a parameter value on the given shape fixtures.
        /// </summary>
        public void SetShapeFixturesValue(AcwTransactionToken token, int shapeId, double newValue, ShapeParameters property, List<int> fixtureIds)
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, Size_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Speed:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.MasterSpeed, 60 / Speed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Tempo:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.MasterSpeed, BpmSpeed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Phase:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, Phase_CoerceValue(newValue)));
                    break;
                case ShapeParameters.PhaseOffset:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.PhaseOffset, PhaseOffset_CoerceValue(newValue)));
                    break;
                default:
                    // Spread, BeatCount and Cycles have no fixture-level form and throw here.
                    throw new ArgumentException(string.Format("Tried to set a shape fixture from a null or invalid value, shape property {0}", property), "property");
            }
        }

        /// <summary>
        /// Resets a parameter value on the given shape fixtures back to the shape value.
        /// </summary>
        public void ResetShapeFixturesValue(AcwTransactionToken token, int shapeId, ShapeParameters property, List<int> fixtureIds)
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    // -1 marks the fixture value as not overridden, so the shape's value applies
                    // again. Readers treat any negative value this way.
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Size, -1.0));
                    break;
                case ShapeParameters.Speed:
                // Speed and Tempo share the one MasterSpeed fixture property, so either resets
                // both.
                case ShapeParameters.Tempo:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.MasterSpeed, -1.0));
                    break;
                case ShapeParameters.Phase:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.Phase, -1.0));
                    break;
                case ShapeParameters.PhaseOffset:
                    ShapeLibrary.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.PhaseOffset, -1.0));
                    break;
                default:
                    throw new ArgumentException(string.Format("Tried to set a shape fixture from a null or invalid value, shape property {0}", property), "property");
            }
        }

        /// <summary>
        /// Sets a parameter value on the given shape.
        /// </summary>
        public void SetShapeValue(AcwTransactionToken token, int id, float newValue, ShapeParameters property)
        {
            switch (property)
            {
                case ShapeParameters.Size:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Size, Size_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Speed:
                    // The Speed value is clamped first and then sent as 60 / value. Example: 0.5
                    // sends 120 and 0.01 is clamped to 0.02, sending 3000. Tempo sends its value
                    // as is.
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.MasterSpeed, 60 / Speed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Tempo:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.MasterSpeed, BpmSpeed_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Phase:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Phase, Phase_CoerceValue(newValue)));
                    break;
                case ShapeParameters.Spread:
                    // Convert.ToInt32 rounds halves to even: 2.5 gives 2 and 3.5 gives 4. The
                    // result is then raised to at least 1.
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Spread, Spread_CoerceValue(Convert.ToInt32(newValue))));
                    break;
                case ShapeParameters.PhaseOffset:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.PhaseOffset, PhaseOffset_CoerceValue(newValue)));
                    break;
                case ShapeParameters.BeatCount:
                    // The cast truncates toward zero, so 2.9 gives 2. Values of 1 or below become
                    // 1.
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, BeatCount_CoerceAcwValue((int)newValue)));
                    break;
                case ShapeParameters.Cycles:
                    ShapeLibrary.SetShapePropertyValue(token, id, new TitanProperty<ShapeProperties>(ShapeProperties.Cycles, Cycles_CoerceValue(newValue)));
                    break;
                default:
                    throw new ArgumentException(string.Format("Tried to set a shape from a null or invalid value, shape property {0}", property), "property");
            }
        }
        #endregion

        #region Reverse

        /// <summary>
        /// Gets or sets a value indicating whether [current reversed].
        /// </summary>
        [MenuProperty("Reversed", false)]
        protected readonly MenuProperty<bool> currentReversed;

        /// <summary>
        /// Gets or sets a value indicating whether [current reversed].
        /// </summary>
        /// <value><c>true</c> if [current reversed]; otherwise, <c>false</c>.</value>
        public bool CurrentReversed
        {
            get { return currentReversed.Value; }
            set { currentReversed.Value = value; }
        }

        /// <summary>
        /// Occurs when [current reversed value changed].
        /// </summary>
        [MenuPropertyChanged("Reversed", "Reverse Shape Property")]
        protected void Reversed_ValueChanged(object sender, System.EventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;

            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                try
                {
                    var programmerToken = Session.CreateProgrammerToken();
                    var transactionToken = Session.CreateToken();

                    AcwTransactionToken token = null;

                    foreach (var editShape in EditShapes)
                    {
                        token = editShape.InProgrammer ? programmerToken : transactionToken;

                        // With fixture-level editing only the selected fixtures change. Otherwise
                        // the shape value is set and any fixture override of it is cleared.
                        if (UsingShapeFixtureProperties)
                        {
                            var fixtureProp = new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.IsReversed, CurrentReversed);
                            ShapeLibrary.SetShapeFixturePropertyValue(token, editShape.Id, Selection.GetSelectedFixtureIds(), fixtureProp);
                        }
                        else
                        {
                            ShapeLibrary.SetShapePropertyValueAndClearFixtureProperty(token, editShape.Id, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, CurrentReversed));
                        }
                    }

                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                }
            }
        }

        /// <summary>
        /// Reverses the shape.
        /// </summary>
        [MenuAction("Reverse", "Reverse")]
        public void Reverse()
        {
            try
            {
                var programmerToken = Session.CreateProgrammerToken();
                var transactionToken = Session.CreateToken();

                AcwTransactionToken token = null;

                var restorePointAdded = false;
                foreach (var editShape in EditShapes)
                {
                    token = editShape.InProgrammer ? programmerToken : transactionToken;

                    if (editShape.InProgrammer && !restorePointAdded)
                    {
                        restorePointAdded = true;
                        history.CreateRestorePoint(AcwRestoreType.Reverse);
                    }

                    if (UsingShapeFixtureProperties)
                    {
                        // PropertyDelta(true) asks the desk to toggle the flag, not to set a fixed
                        // value.
                        var fixtureProp = new TitanProperty<AcwShapeFixtureProperty>(AcwShapeFixtureProperty.IsReversed, new Weltezo.Menus.Property.PropertyDelta(true));
                        ShapeLibrary.SetShapeFixturePropertyValue(token, editShape.Id, Selection.GetSelectedFixtureIds(), fixtureProp);
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValue(token, editShape.Id, new TitanProperty<ShapeProperties>(ShapeProperties.IsReversed, new Weltezo.Menus.Property.PropertyDelta(true)));
                    }
                }

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
            }
        }

        #endregion

        #region Tagged Properties

        /// <summary>
        /// Gets or sets the properties stored in the programmer.
        /// </summary>
        [MenuProperty("PropertiesInProgrammer", false)]
        protected readonly MenuProperty<int> currentPropertiesInProgrammer;

        /// <summary>
        /// Gets or sets the properties that are switched off.
        /// </summary>
        [MenuProperty("OffProperties", false)]
        protected readonly MenuProperty<int> currentOffProperties;

        /// <summary>
        /// Gets or sets the properties stored in the programmer.
        /// </summary>
        /// <value>The properties in the programmer as a mask.</value>
        public int CurrentPropertiesInProgrammer
        {
            get { return currentPropertiesInProgrammer.Value; }
            set { currentPropertiesInProgrammer.Value = value; }
        }

        /// <summary>
        /// Gets or sets the properties that are switched off.
        /// </summary>
        /// <value>The off properties as a mask.</value>
        public int CurrentOffProperties
        {
            get { return currentOffProperties.Value; }
            set { currentOffProperties.Value = value; }
        }
        #endregion

        #region BeatCount

        [MenuPropertyConverter("BeatCountMenuPropertyConverter")]
        private readonly AcwBeatCountConverter BeatCountMenuPropertyConverter;

        /// <summary>
        /// Gets or sets the current beat count.
        /// </summary>
        [MenuProperty("BeatCount", false)]
        protected readonly MenuProperty<double> currentBeatCountProperty;

        /// <summary>
        /// Gets or sets the current beat count.
        /// </summary>
        /// <value>The current beat count.</value>
        public double CurrentBeatCount
        {
            get { return currentBeatCountProperty.Value; }
            set { currentBeatCountProperty.Value = value; }
        }

        /// <summary>
        /// Beat counts have a minimum of 1
        /// </summary>
        public static int BeatCount_CoerceValue(int value)
        {
            // Example: 0 or -3 gives 1.
            if (value <= 1) return 1;
            return value;
        }

        /// <summary>
        /// Beat counts as int acw
        /// </summary>
        public static AcwBeatCount BeatCount_CoerceAcwValue(int value)
        {
           return  new AcwBeatCount(value <= 1 ? 1 : value);
        }

        /// <summary>
        /// Occurs when [current beat count value changed].
        /// </summary>
        [MenuPropertyChanged("BeatCount", "Set BeatCount")]
        private void CurrentBeatCount_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;
            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                UpdateShapeProperty<AcwBeatCount>(AcwShapeFixtureProperty.None, ShapeProperties.BeatsPerCycle, new AcwBeatCount(CurrentBeatCount));
            }
        }
        #endregion

        #region Beat Count + Cycles

        /// <summary>
        /// Gets or sets the current beat count source.
        /// </summary>
        [MenuProperty("BeatCountSource", false)]
        protected readonly MenuProperty<AcwBeatCountSource> currentBeatCountSourceProperty;

        /// <summary>
        /// Gets or sets the current beat count source.
        /// </summary>
        /// <value>The current beat count source.</value>
        public AcwBeatCountSource CurrentBeatCountSource
        {
            get { return currentBeatCountSourceProperty.Value; }
            set { currentBeatCountSourceProperty.Value = value; }
        }

        /// <summary>
        /// Occurs when [current beat count source value changed].
        /// </summary>
        [MenuPropertyChanged("BeatCountSource", "Set BeatCount")]
        private void CurrentBeatCountSource_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            var actionArgs = args as ActionParameterChangedEventArgs;
            if ((actionArgs != null) && (actionArgs.Author != MenuPropertyAuthorCredentials.Owner))
            {
                var programmerToken = Session.CreateProgrammerToken();
                var transactionToken = Session.CreateToken();

                AcwTransactionToken token = null;
                foreach (var editShape in EditShapes)
                {
                    token = editShape.InProgrammer ? programmerToken : transactionToken;
                    // Fixed values restart at one beat per cycle; any other source follows the
                    // shape spread.
                    if (CurrentBeatCountSource == AcwBeatCountSource.Custom)
                    {
                        ShapeLibrary.SetShapePropertyValue(token, editShape.Id, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, new AcwBeatCount(1)));
                    }
                    else
                    {
                        ShapeLibrary.SetShapePropertyValue(token, editShape.Id, new TitanProperty<ShapeProperties>(ShapeProperties.BeatsPerCycle, AcwBeatCount.ShapeSpread));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current properties.
        /// </summary>
        /// <param name="speed">The speed.</param>
        /// <param name="size">The size.</param>
        /// <param name="phase">The phase.</param>
        /// <param name="phaseOffset">The phase offset.</param>
        /// <param name="reversed">if set to <c>true</c> [reversed].</param>
        /// <param name="beatCount">The beat count.</param>
        /// <param name="cycles">The cycles.</param>
        /// <param name="propertiesInProgrammer">The properties in the programmer.</param>
        private void SetCurrentProperties(double speed, double size, double phase, double phaseOffset, bool reversed, AcwBeatCount beatCount, double cycles, AcwShapeTaggedProperty propertiesInProgrammer)
        {
            // The desk supplies speed as BPM and the menu Speed holds 60 divided by it. Example:
            // 120 BPM shows Speed 0.5. A BPM of 0 or below shows 0 instead of dividing by zero.
            currentSpeed.SetValue(speed <= 0 ? 0 : (60 / speed), MenuPropertyAuthorCredentials.Owner);
            currentBpmSpeed.SetValue(speed, MenuPropertyAuthorCredentials.Owner);
            currentSize.SetValue(size, MenuPropertyAuthorCredentials.Owner);
            currentPhase.SetValue(phase, MenuPropertyAuthorCredentials.Owner);
            // Spread is derived from phase as 360 / phase, rounded half up. Example: phase 90
            // gives 4, phase 100 gives 3.6 + 0.5 floored to 4, phase 0 gives 1.
            currentSpread.SetValue(phase > 0 ? (int)Math.Floor((360 / phase) + 0.5) : 1, MenuPropertyAuthorCredentials.Owner);
            currentPhaseOffset.SetValue(phaseOffset, MenuPropertyAuthorCredentials.Owner);
            currentReversed.SetValue(reversed, MenuPropertyAuthorCredentials.Owner);

            currentPropertiesInProgrammer.SetValue((int)propertiesInProgrammer, MenuPropertyAuthorCredentials.Owner);
            // Clears from the off mask any property that the programmer now holds. Example: off =
            // Size|Phase and in-programmer = Phase leaves off = Size.
            currentOffProperties.SetValue(currentOffProperties.Value & ~currentPropertiesInProgrammer.Value, MenuPropertyAuthorCredentials.Owner);

            currentBeatCountProperty.SetValue(beatCount.Count, MenuPropertyAuthorCredentials.Owner);
            // A custom beat count means fixed values were set; anything else shows as taken from
            // tempo.
            currentBeatCountSourceProperty.SetValue(beatCount.IsCustom ? AcwBeatCountSource.Custom : AcwBeatCountSource.TempoValues, MenuPropertyAuthorCredentials.Owner);

            currentCycles.SetValue(cycles, MenuPropertyAuthorCredentials.Owner);
        }

        #endregion

        #region Selected View Shape Support
        /// <summary>
        /// Writes the selected cue shapes.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [MenuAction("SetSelectedViewShapes", typeof(ItemHandleHandler))]
        public void SetSelectedViewShapes(Handle handle)
        {
            List<ShapeStateInfo> items = new List<ShapeStateInfo>();

            if (handle != null)
            {
                PlaybackCueInformation cue = null;
                if (handle is PaletteHandle)
                {
                    cue = ((PaletteHandle)handle).Info.Cue;
                }
                else if (handle is PlaybackCueHandle)
                {
                    cue = ((PlaybackCueHandle)handle).Info.Cue;
                }

                if (cue != null)
                {
                    // Mask shapes are not listed. A null handle or any other handle type gives an
                    // empty list.
                    IEnumerable<int> shapes = cue.GetShapeIdsExcept(AcwShapeType.MaskShape);
                    items.AddRange(shapes.Select((id) => this.Shapes.GetShapeInfo(id)));
                }
            }
            SelectedViewShapes = items;
        }

        /// <summary>
        /// Gets or sets the selected view shapes.
        /// </summary>
        /// <value>The selected view shapes.</value>
        [MenuProperty("SelectedViewShapes", false)]
        protected readonly MenuProperty<List<ShapeStateInfo>> selectedViewShapes;

        /// <summary>
        /// Gets or sets the selected view shapes.
        /// </summary>
        /// <value>The selected view shapes.</value>
        public List<ShapeStateInfo> SelectedViewShapes
        {
            get { return selectedViewShapes.Value; }
            set { selectedViewShapes.Value = value; }
        }

        /// <summary>
        /// The delegate for shape information selection
        /// </summary>
        /// <param name="shapeInformation">The shape information.</param>
        public delegate void ShapeInformationHandler(ShapeStateInfo shapeInformation);

        /// <summary>
        /// The shape information
        /// </summary>
        [MenuAction("SetSelectedViewShape", typeof(ShapeInformationHandler))]
        public void SetSelectedViewShapes(ShapeStateInfo shapeInformation)
        {
            SelectedViewShape = shapeInformation;
        }

        /// <summary>
        /// Gets or sets the selected view shape.
        /// </summary>
        /// <value>The selected view shape.</value>
        [MenuProperty("SelectedViewShape", false)]
        protected readonly MenuProperty<ShapeStateInfo> selectedViewShape;

        /// <summary>
        /// Gets or sets the selected view shape.
        /// </summary>
        /// <value>The selected view shape.</value>
        public ShapeStateInfo SelectedViewShape
        {
            get { return selectedViewShape.Value; }
            set 
            { 
                selectedViewShape.Value = value;
                SelectedViewShapeName = value.GetLegendOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected view shape.
        /// </summary>
        /// <value>The name of the selected view shape.</value>
        [MenuProperty("SelectedViewShapeName", false)]
        protected readonly MenuProperty<string> selectedViewShapeName;

        /// <summary>
        /// Gets or sets the name of the selected view shape.
        /// </summary>
        /// <value>The name of the selected view shape.</value>
        public string SelectedViewShapeName
        {
            get { return selectedViewShapeName.Value; }
            set { selectedViewShapeName.Value = value; }
        }

        /// <summary>
        /// Writes the selected cue.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [MenuAction("SetSelectedPlaybackCueHandle", typeof(ItemHandleHandler))]
        public void SetSelectedPlaybackCueHandle(Handle handle)
        {
            // Handles of any other type leave the previous cue and name in place.
            if (handle is PlaybackCueHandle)
            {
                SelectedPlaybackCueHandle = (PlaybackCueHandle)handle;
                SelectedPlaybackCueName = ((PlaybackCueHandle)handle).Info.Cue.GetDescription();
            }
            else if(handle is PaletteHandle)
            {
                SelectedPlaybackCueHandle = (PaletteHandle)handle;
                SelectedPlaybackCueName = ((PaletteHandle)handle).ToString();
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected playback cue.
        /// </summary>
        /// <value>The name of the selected playback cue.</value>
        [MenuProperty("SelectedPlaybackCueName", false)]
        protected readonly MenuProperty<string> selectedPlaybackCueName;

        /// <summary>
        /// Gets or sets the name of the selected playback cue.
        /// </summary>
        /// <value>The name of the selected playback cue.</value>
        public string SelectedPlaybackCueName
        {
            get { return selectedPlaybackCueName.Value; }
            set { selectedPlaybackCueName.Value = value; }
        }

        /// <summary>
        /// Gets or sets the selected playback cue handle.
        /// </summary>
        /// <value>The selected playback cue handle.</value>
        [MenuProperty("SelectedPlaybackCueHandle", false)]
        protected readonly MenuProperty<Handle> selectedPlaybackCueHandle;

        /// <summary>
        /// Gets or sets the selected playback cue handle.
        /// </summary>
        /// <value>The selected playback cue handle.</value>
        public Handle SelectedPlaybackCueHandle
        {
            get { return selectedPlaybackCueHandle.Value; }
            set { selectedPlaybackCueHandle.Value = value; }
        }

        /// <summary>
        /// Gets or sets the selected view shape ids.
        /// </summary>
        /// <value>The selected view shape ids.</value>
        [MenuProperty("SelectedViewShapeIds", false)]
        protected readonly MenuProperty<List<int>> selectedViewShapeIds;

        /// <summary>
        /// Gets or sets the selected view shape ids.
        /// </summary>
        /// <value>The selected view shape ids.</value>
        public List<int> SelectedViewShapeIds
        {
            get { return selectedViewShapeIds.Value; }
            set { selectedViewShapeIds.Value = value; }
        }

        /// <summary>
        /// Selects one or more shapes.
        /// </summary>
        /// <param name="shapeIds">The shape ids.</param>
        [MenuAction("RaiseShapesSelected", typeof(EnumerableIntHandler))]
        public void RaiseShapesSelected(IEnumerable<int> shapeIds)
        {
            SelectedViewShapeIds = shapeIds.ToList();
            // A single id also raises ShapeSelected, so both events fire, the single-shape one
            // first.
            if (SelectedViewShapeIds.Count == 1)
            {
                RaiseShapeSelected(SelectedViewShapeIds.FirstOrDefault());
            }

            Provider.FireEvent("Editor.Shapes.ContextShapesChanged");
        }

        /// <summary>
        /// Gets or sets the selected view shape id.
        /// </summary>
        /// <value>The selected view shape id.</value>
        [MenuProperty("SelectedViewShapeId", false)]
        protected readonly MenuProperty<int> selectedViewShapeId;

        /// <summary>
        /// Gets or sets the selected view shape id.
        /// </summary>
        /// <value>The selected view shape id.</value>
        public int SelectedViewShapeId
        {
            get { return selectedViewShapeId.Value; }
            set { selectedViewShapeId.Value = value; }
        }

        /// <summary>
        /// Selects a single shape
        /// </summary>
        /// <param name="shapeId">The shape identifier.</param>
        [MenuAction("RaiseShapeSelected", typeof(IntHandler))]
        public void RaiseShapeSelected(int shapeId)
        {
            SelectedViewShapeId = shapeId;
            var shapeSelected = GetShape(shapeId);
            if (shapeSelected != null)
            {
                SelectedViewShapeName = shapeSelected.ShapeInformation.GetLegendOrDefault("");
            }
            else
            {
                // An unknown id clears the name.
                SelectedViewShapeName = string.Empty;
            }
            Provider.FireEvent("Editor.Shapes.ContextShapeChanged");
        }


        #endregion

        #region Shape Parameters
        /// <summary>
        ///  Different editorble shape parameters
        /// </summary>
        public enum ShapeParameters
        {
            /// <summary>
            /// No shape parameter
            /// </summary>
            None,
            /// <summary>
            /// Speed in hz
            /// </summary>
            Speed,
            /// <summary>
            /// Paramterizable size
            /// </summary>
            Size,
            /// <summary>
            /// Spread in fixtures
            /// </summary>
            Spread,
            /// <summary>
            /// Phase in degrees
            /// </summary>
            Phase,
            /// <summary>
            /// Parameter offset in degrees (movement only)
            /// </summary>
            [Description("Offset")]
            PhaseOffset,
            /// <summary>
            /// Speed in bpm
            /// </summary>
            Tempo,
            /// <summary>
            /// Manual Beat Count
            /// </summary>
            [Description("Beat")]
            BeatCount,
            /// <summary>
            /// Cycles
            /// </summary>
            Cycles,
            Scroll
        }

        /// <summary>
        /// Parses a shape parameter from its text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>ShapeParameters.</returns>
        public static ShapeParameters StringToShapeParametersEnum(string text)
        {
            return (ShapeParameters)StringEnum.Parse(typeof(ShapeParameters), text);
        }

        /// <summary>
        /// Gets the tagged property that matches a shape parameter.
        /// </summary>
        /// <param name="property">The shape parameter.</param>
        /// <returns>AcwShapeTaggedProperty.</returns>
        public static AcwShapeTaggedProperty ShapeParameterToTaggedProperty(ShapeParameters property)
        {
            switch (property)
            {
                case ShapeParameters.Speed:
                    return AcwShapeTaggedProperty.MasterSpeed;
                case ShapeParameters.Size:
                    return AcwShapeTaggedProperty.Size;
                // Spread has no tagged property of its own; it is stored as phase.
                case ShapeParameters.Spread:
                case ShapeParameters.Phase:
                    return AcwShapeTaggedProperty.Phase;
                case ShapeParameters.PhaseOffset:
                    return AcwShapeTaggedProperty.PhaseOffset;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets a shape parameter.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>System.Double.</returns>
        public double GetShapeParameter(ShapeParameters param)
        {
            switch (param)
            {
                case ShapeParameters.Phase:
                    return CurrentPhase;
                case ShapeParameters.Size:
                    return CurrentSize;
                case ShapeParameters.Speed:
                    return CurrentSpeed;
                case ShapeParameters.PhaseOffset:
                    return CurrentPhaseOffset;
            }

            // Parameters other than these four report 0.
            return 0;
        }

        /// <summary>
        /// Ons the shape parameter changed.
        /// </summary>
        /// <param name="info">The info.</param>
        private void OnShapeParameterChanged(ShapeChangedData info)
        {
            try
            {
                if (info != null)
                {
                    if (info.ShapeId == ContextShapeId)
                    {
                        // A negative field in the event carries no new value, so the current
                        // display value is kept in its place.
                        if (info.Speed < 0) info.Speed = Convert.ToSingle(this.CurrentBpmSpeed);
                        if (info.Size < 0) info.Size = Convert.ToSingle(this.CurrentSize);
                        if (info.Phase < 0) info.Phase = Convert.ToSingle(this.CurrentPhase);
                        if (info.PhaseOffset < 0) info.PhaseOffset = Convert.ToSingle(this.CurrentPhaseOffset);

                        SetCurrentProperties(info.Speed, info.Size, info.Phase, info.PhaseOffset, info.Reversed, info.BeatsPerCycle, info.Cycles, ShouldTaggedPropertiesBeOverriden(info.PropertiesInProgrammer, info.PlaybackType));

                        // Copies the event values onto the info object that GetShape returns for
                        // the context shape, so the next reads of ContextShapeInfo match the
                        // display.
                        var shapeInfo = ContextShapeInfo.ShapeInformation as ShapeInfo;
                        if (shapeInfo != null)
                        {
                            shapeInfo.Speed = info.Speed;
                            shapeInfo.Size = info.Size;
                            shapeInfo.Phase = info.Phase;
                            shapeInfo.PhaseOffset = info.PhaseOffset;
                            shapeInfo.IsReversed = info.Reversed;
                            shapeInfo.TaggedProperties = info.PropertiesInProgrammer;
                            shapeInfo.Cycles = info.Cycles;
                            shapeInfo.BeatsPerCycle = info.BeatsPerCycle;
                            shapeInfo.PhaseMaster = info.PhaseMaster;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);

                if (ContextShapeId != null)
                {
                    EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                    ContextShapeId = null;
                }
            }            
        }

        /// <summary>
        /// Gets or sets the current wheel page.
        /// </summary>
        [MenuProperty("CurrentWheelPage", false)]
        protected readonly MenuProperty<ShapeParameters> currentWheelPage;

        /// <summary>
        /// Gets or sets the current wheel page.
        /// </summary>
        /// <value>The current wheel page.</value>
        public ShapeParameters CurrentWheelPage
        {
            get { return currentWheelPage.Value; }
            set { currentWheelPage.Value = value; }
        }

        /// <summary>
        /// Ons the shape page changed.
        /// </summary>
        [MenuPropertyChanged("CurrentWheelPage", null)]
        private void CurrentWheelPage_ValueChanged(object sender, System.EventArgs args)
        {
            UpdateFixtureShapeInfo();
            // A new page always starts with its first wheel as the context parameter.
            SetContextParameter(0);
        }

        /// <summary>
        /// Sets the index of the context parameter.
        /// </summary>
        /// <param name="wheelIndex">Index of the wheel.</param>
        [MenuAction("SetContextParameter")]
        public void SetContextParameter(int wheelIndex)
        {
            ContextParameter = GetWheelParameter(wheelIndex);
        }

        /// <summary>
        /// Gets the index of the context parameter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MenuAction("GetContextParameterIndex")]
        public int GetContextParameterIndex()
        {
            var index = 0;
            foreach (var item in GetWheelParameters(WheelStride))
            {
                if (item == this.ContextParameter)
                {
                    return index;
                }
                index++;
            }
            // -1 means the context parameter is not on the current page at the current stride.
            return -1;
        }

        /// <summary>
        /// Gets or sets the context parameter.
        /// </summary>
        [MenuProperty("ContextParameter", false)]
        protected readonly MenuProperty<ShapeParameters> contextParameter;

        /// <summary>
        /// Gets or sets the context parameter.
        /// </summary>
        /// <value>The context parameter.</value>
        public ShapeParameters ContextParameter
        {
            get { return contextParameter.Value; }
            set { contextParameter.Value = value; }
        }
        
        private int WheelStride
        { 
            // Read from the global property on each use, so a stride change applies at once.
            get { return Provider.GetPropertyInteger("Global.WheelPageStride"); } 
        }

        /// <summary>
        /// Gets the wheel parameters.
        /// </summary>
        /// <param name="currentWheelPage">The current wheel page.</param>
        /// <param name="wheelStride">The wheel page stride.</param>
        /// <returns>IEnumerable&lt;ShapeParameters&gt;.</returns>
        public static IEnumerable<ShapeParameters> GetWheelParameters(ShapeParameters currentWheelPage, int wheelStride)
        {
            // ShapeWheelParameters lists Spread twice on purpose. With a stride of 3 the pages are
            // Speed,Size,Spread and Phase,Spread,PhaseOffset, so Spread is on both. With a stride
            // of 4 the second Spread is dropped and the Speed page is Speed,Size,Spread,Phase. A
            // page value that is absent from the list yields no parameters.
            return ShapeWheelParameters.Where(
                (item, index) =>
                {
                    // the second spread entry is only needed when the wheel page stride is 3 or less
                    return wheelStride <= 3 || index != 4 || item != ShapeParameters.Spread;
                })
                .SkipWhile(p => p != currentWheelPage)
                .Take(wheelStride);
        }

        /// <summary>
        /// Gets the wheel parameters.
        /// </summary>
        /// <returns>IEnumerable&lt;ShapeParameters&gt;.</returns>
        [MenuAction("GetWheelParameters")]
        public IEnumerable<ShapeParameters> GetWheelParameters(int wheelStride)
        {
            return GetWheelParameters(CurrentWheelPage, wheelStride);
        }

        /// <summary>
        /// Gets the wheel parameter.
        /// </summary>
        /// <param name="currentWheelPage">The current wheel page.</param>
        /// <param name="wheelIndex">Index of the wheel.</param>
        /// <param name="wheelStride">The wheel page stride.</param>
        /// <returns>ShapeParameters.</returns>
        public static ShapeParameters GetWheelParameter(ShapeParameters currentWheelPage, int wheelIndex, int wheelStride)
        {
            // Past the end of the page this yields ShapeParameters.None, the default value. The
            // increment and step switches then do nothing.
            return GetWheelParameters(currentWheelPage, wheelStride).ElementAtOrDefault(wheelIndex);
        }

        /// <summary>
        /// Gets the wheel parameter.
        /// </summary>
        /// <param name="wheelIndex">Index of the wheel.</param>
        /// <returns>ShapeParameters.</returns>
        [MenuAction("GetWheelParameter")]
        public ShapeParameters GetWheelParameter(int wheelIndex)
        {
            return GetWheelParameters(CurrentWheelPage, WheelStride).ElementAtOrDefault(wheelIndex);
        }

        /// <summary>
        /// Increments the wheel parameter.
        /// </summary>
        /// <param name="wheelIndex">Index of the wheel.</param>
        /// <param name="value">The value.</param>
        [MenuAction("IncrementWheelParameter", "Wheel Shape Attribute")]
        public void IncrementWheelParameter(int wheelIndex, double value, double timeDelta)
        {
            switch (GetWheelParameter(wheelIndex))
            {
                case ShapeParameters.Speed:
                    // The wheel delta is scaled per parameter: speed by 6, phase and offset by 60,
                    // size unscaled. Example: a delta of 0.1 moves phase 6 degrees.
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.MasterSpeed, ShapeProperties.MasterSpeed, new Weltezo.Menus.Property.PropertyDelta(value * 6), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.Size:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.Size, ShapeProperties.Size, new Weltezo.Menus.Property.PropertyDelta(value), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.Phase:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.Phase, ShapeProperties.Phase, new Weltezo.Menus.Property.PropertyDelta(value * 60), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.PhaseOffset:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.PhaseOffset, ShapeProperties.PhaseOffset, new Weltezo.Menus.Property.PropertyDelta(value * 60), wheelIndex, timeDelta);
                    break;
            }

            // start a new selection so wheel turning doesnt reset selected fixtures
            if (!AddRemoveFixtures)
            {
                Selection.StartNewSelection = true;
            }
        }

        [MenuAction("IncrementWheelParameterFast", "Wheel Shape Attribute")]
        public void IncrementWheelParameterFast(int wheelIndex, double value, double timeDelta)
        {
            switch (GetWheelParameter(wheelIndex))
            {
                // Applied before IncrementWheelParameter adds its own scale. Fast phase is
                // therefore 50 x 60 per unit: a delta of 0.1 moves 300 degrees. Fast speed is 20 x
                // 6 per unit.
                case ShapeParameters.Speed: value *= 20; break;
                case ShapeParameters.Size: value *= 10; break;
                case ShapeParameters.Phase: value *= 50; break;
                case ShapeParameters.PhaseOffset: value *= 50; break;
            }

            IncrementWheelParameter(wheelIndex, value, timeDelta);
        }

        /// <summary>
        /// Steps to next index of the wheel parameter.
        /// </summary>
        /// <param name="wheelIndex">Index of the wheel.</param>
        [MenuAction("StepNextWheelParameter", "Wheel Shape Attribute")]
        public void StepNextWheelParameter(int wheelIndex, double timeDelta)
        {
            switch (GetWheelParameter(wheelIndex))
            {
                case ShapeParameters.Spread:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.Spread, ShapeProperties.Spread, new Weltezo.Menus.Property.PropertyDelta(1), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.BeatCount:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.None, ShapeProperties.BeatsPerCycle, new Weltezo.Menus.Property.PropertyDelta(1), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.Cycles:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.None, ShapeProperties.Cycles, new Weltezo.Menus.Property.PropertyDelta(1.0), wheelIndex, timeDelta);
                    break;
            }

            // start a new selection so wheel turning doesnt reset selected fixtures
            if (!AddRemoveFixtures)
            {
                Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Steps to previous index of the wheel parameter.
        /// </summary>
        /// <param name="wheelIndex">Index of the wheel.</param>
        [MenuAction("StepPreviousWheelParameter", "Wheel Shape Attribute")]
        public void StepPreviousWheelParameter(int wheelIndex, double timeDelta)
        {
            switch (GetWheelParameter(wheelIndex))
            {
                case ShapeParameters.Spread:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.None, ShapeProperties.Spread, new Weltezo.Menus.Property.PropertyDelta(-1), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.BeatCount:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.None, ShapeProperties.BeatsPerCycle, new Weltezo.Menus.Property.PropertyDelta(-1), wheelIndex, timeDelta);
                    break;
                case ShapeParameters.Cycles:
                    UpdateShapeProperty<Weltezo.Menus.Property.PropertyDelta>(AcwShapeFixtureProperty.None, ShapeProperties.Cycles, new Weltezo.Menus.Property.PropertyDelta(-1.0), wheelIndex, timeDelta);
                    break;
            }

            // start a new selection so wheel turning doesnt reset selected fixtures
            if (!AddRemoveFixtures)
            {
                Selection.StartNewSelection = true;
            }
        }
        #endregion

        #region Reset/Clear Support
        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            try
            {
                // base.Reset runs even if the refresh throws.
                RefreshProperties();
            }
            finally
            {
                base.Reset();
            }
        }

        /// <summary>
        /// Initialises the show.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // The backing field is cleared first, so the ContextShapeInfo setter sees no change
            // and skips its refresh. The explicit RefreshProperties and ClearFixtureInfo below do
            // that work.
            contextShapeId = null;
            ContextShapeInfo = null;

            RefreshProperties();
            ClearFixtureInfo();

            EditShapes.Clear();
        }
        #endregion

        #region FixtureOrder Support
        /// <summary>
        /// Gets the shape library for updating shapes etc.
        /// </summary>
        public virtual IShapeLibrary ShapeLibrary 
        { 
            get 
            { 
                // Null while no shape controller is set, which is why the setters check it before
                // use.
                return Shapes != null ? Shapes.ShapeLibrary : null; 
            } 
        }

        /// <summary>
        /// Gets or sets the fixture selection to pass on fixture order to desk.
        /// </summary>
        [MenuProperty("FixtureOrderSelection", false)]
        protected readonly MenuProperty<FixtureSelectionEditor> fixtureOrderSelection;

        /// <summary>
        /// Gets or sets whether the current shape has group dependancies
        /// </summary>
        [MenuProperty("FixtureOrderHasGroups", false)]
        protected readonly MenuProperty<bool> fixtureOrderHasGroups;

        /// <summary>
        /// Gets or sets the fixture selection to pass on fixture order to desk.
        /// </summary>
        /// <value>The fixture order selection.</value>
        public FixtureSelectionEditor FixtureOrderSelection 
        {
            get => fixtureOrderSelection.Value;
            set => fixtureOrderSelection.Value = value;
        }

        /// <summary>
        /// Gets or sets whether the current shape has group dependancies
        /// </summary>
        /// <value><c>true</c> if [fixture order has groups]; otherwise, <c>false</c>.</value>
        public bool FixtureOrderHasGroups
        {
            get => fixtureOrderHasGroups.Value; 
            set => fixtureOrderHasGroups.Value = value;
        }

        /// <summary>
        /// Updates the fixture order selection.
        /// </summary>
        [MenuAction("UpdateFixtureOrderSelection", "Update Shape Fixture Selection")]
        public void UpdateFixtureOrderSelection()
        {
            if (ContextShapeId != null)
            {
                var shapeInfo = ShapeLibrary.GetShapeInfo(ContextShapeId.Value);
                if (shapeInfo != null && shapeInfo.ShapeInformation is ShapeInfo)
                {
                    // Update the editor selection
                    var fixtures = Fixtures.GetFixtureHandles(((ShapeInfoWithFixtures)shapeInfo.ShapeInformation).NonGroupFixtureIds);
                    FixtureOrderSelection.SetNewSelection(fixtures);

                    // Update editors fixture order
                    var shapeFixtures = Shapes.GetShapeFixturesInformation(ContextShapeId.Value);
                    // An inner join: a fixture without shape fixture info gets no order entry.
                    var orderedFixtures = fixtures.Join(
                        shapeFixtures,
                        x => x.FixtureId,
                        y => y.FixtureId,
                        (handle, shapeFixInfo) => new HandleOrderPair<FixtureHandle>(handle, shapeFixInfo.FixtureOrderNumber));
                    FixtureOrderSelection.SetFixtureOrder(orderedFixtures);    
                }

                FixtureOrderHasGroups = shapeInfo.GetGroupIds().Any();
            }
        }

        /// <summary>
        /// Called when [fixture order selection selection changed].
        /// </summary>
        private void OnFixtureOrderSelectionSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (ContextShapeId != null)
            {
                var token = CreateTokenForShape(ContextShapeInfo.ShapeInformation);
                var shapeInfoCast = GetShape(ContextShapeId.Value);

                var pairs = new List<AcwFixtureLocation>();
                // When the edit order changed, the full ordered selection is sent. Otherwise only
                // fixtures added to or removed from the pattern are sent.
                var enumerable = e.EditOrderChanged == true ? 
                    FixtureOrderSelection.FullSelection.GetHandleOrder(false) : 
                    e.PatternAddedFixtures.Union(e.PatternRemovedFixtures);

                foreach (var handleOrder in enumerable)
                {
                    // Only non-group fixtures with an OrderX of -1 or more are sent. Grouped
                    // fixtures keep the order their group gives them.
                    if (handleOrder.OrderX >= -1 && shapeInfoCast.GetNonGroupFixtures().Contains(handleOrder.Handle.FixtureId))
                    {
                        pairs.Add(new AcwFixtureLocation(handleOrder.Handle.FixtureId, handleOrder.OrderX, handleOrder.OrderY));
                    }
                }
                ShapeLibrary.UpdateShapeFixturePositions(token, ContextShapeId.Value, pairs);
            }
        }
        #endregion

        #region IUndoController Members
        /// <summary>
        /// Creates the restore point.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>IUndoData.</returns>
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
            // don't store any information, cant actually undo, but need a way to refresh
            return null;
        }

        /// <summary>
        /// Undoes the specified restore point data.
        /// </summary>
        /// <param name="restorePointData">The restore point data.</param>
        public void Undo(IUndoData restorePointData)
        {
            // Nothing is stored to restore, so undo and redo only bring the context shape back in
            // step with the desk.
            UpdateContextShape();
        }

        /// <summary>
        /// Redoes the specified restore point data.
        /// </summary>
        /// <param name="restorePointData">The restore point data.</param>
        public void Redo(IUndoData restorePointData)
        {
            this.Undo(restorePointData);
        }

        /// <summary>
        /// Occurs when [programmer changed].
        /// </summary>
        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            try
            {
                UpdateContextShape();
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                if (ContextShapeId != null)
                {
                    EditShapes.Remove(ContextShapeInfo.ShapeInformation);
                    ContextShapeId = null;
                }
            }
        }

        private void OnCueShapeDeleted(object sender, EventArgs<int> e)
        {
            var selDucks = new List<ShapeStateInfo>();
            selDucks.AddRange(SelectedViewShapes);

            var removalTempHack = new List<ShapeStateInfo>();
            foreach (var selDuck in selDucks)
            {
                // Builds a new list without the deleted shape and assigns it, so the property
                // setter runs.
                if (selDuck.ShapeInfo.ShapeInformation.Id != e.Data)
                {
                    removalTempHack.Add(selDuck);
                }
            }
            SelectedViewShapes = removalTempHack;
        }

        private void OnShapePropertyChanged(object sender, EventArgs<ShapeChangedData> e)
        {
            OnShapeParameterChanged(e.Data);
        }

        private void OnShapeFixtureUpdated(object sender, IEnumerable<ShapeFixtureInformation> shapeFixtures)
        {
            // Only used while one fixture is in context; whole-shape editing ignores fixture
            // updates.
            if (ContextFixtureId > 0)
            {
                foreach (var shapeFixInfo in shapeFixtures)
                {
                    if (shapeFixInfo.FixtureId == ContextFixtureId)
                    {
                        // Update shape fixture information for attribute page
                        ContextShapeFixtureInfo = shapeFixInfo;
                        UpdateContextShapeProperties();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current direction.
        /// </summary>
        [MenuProperty("CurrentShapeDirection", false)]
        protected readonly MenuProperty<PixelMapper.Info.Direction.Direction> currentShapeDirection;
        
        /// <summary>
        /// Gets or sets the current direction.
        /// </summary>
        /// <value>The current direction.</value>
        private PixelMapper.Info.Direction.Direction CurrentShapeDirection
        {
            get { return currentShapeDirection.Value; }
            set { currentShapeDirection.Value = value; }
        }

        private PixelMapper.Info.Direction.Direction GetCurrentDirection(DirectionInfo directionInfo)
        {
            PixelMapper.Info.Direction.Direction direction = PixelMapper.Info.Direction.Direction.None;

            // Type ids and coordinates with no match leave the result None.
            switch (directionInfo.TypeId)
            {
                case "ForwardsDirection":
                    direction = PixelMapper.Info.Direction.Direction.Forward;
                    break;
                case "BackwardsDirection":
                    direction = PixelMapper.Info.Direction.Direction.Backward;
                    break;
                case "LinearDirection":
                {
                    var linearDir = (LinearDirectionInfo)directionInfo;
                    if (linearDir.Angle == 90)
                    {
                        if (linearDir.X == 0.5 && linearDir.Y == 0.5)
                        {
                            direction = PixelMapper.Info.Direction.Direction.OutDown;
                        }
                        else if (linearDir.X == 0.5 && linearDir.Y == 1)
                        {
                            direction = PixelMapper.Info.Direction.Direction.Up;
                        }
                        else if (linearDir.X == 0.5 && linearDir.Y == 0)
                        {
                            direction = PixelMapper.Info.Direction.Direction.Down;
                        }
                    }
                    else if (linearDir.Angle == 135)
                    {
                        if (linearDir.X == 0 && linearDir.Y == 1)
                        {
                            direction = PixelMapper.Info.Direction.Direction.LeftDown;
                        }
                        else if (linearDir.X == 1 && linearDir.Y == 0)
                        {
                            direction = PixelMapper.Info.Direction.Direction.RightUp;
                        }

                    }
                    else if (linearDir.Angle == 45)
                    {
                        if (linearDir.X == 1 && linearDir.Y == 1)
                        {
                            direction = PixelMapper.Info.Direction.Direction.RightDown;
                        }
                        else if (linearDir.X == 0 && linearDir.Y == 0)
                        {
                            direction = PixelMapper.Info.Direction.Direction.LeftUp;
                        }
                    }
                    else if (linearDir.Angle == 0)
                    {
                        direction = PixelMapper.Info.Direction.Direction.Right;
                    }
                    break;
                }
                case "EndsInLinearDirection":
                    direction = PixelMapper.Info.Direction.Direction.EndsInLinear;
                    break;
                case "RandomDirection":
                    direction = PixelMapper.Info.Direction.Direction.Random;
                    break;
                case "RadialDirection":
                    var radialDir = (RadialDirectionInfo)directionInfo;

                    // Circle, Phase
                    if (radialDir.X == 0.5 && radialDir.Y == 0.5)
                    {
                        direction = PixelMapper.Info.Direction.Direction.CircleOut;
                    }

                    // Linear, Right, Up, Edge Set
                    if (radialDir.X == 0.5 && radialDir.Y == 1)
                    {
                        direction = PixelMapper.Info.Direction.Direction.LinearOut;
                    }
                    break;
            }

            return direction;
        }

        private void OnShapeCreated(object sender, EventArgs<int> e)
        {
            var shape = GetShape(e.Data);
            if (shape != null)
            {
                // A newly created shape becomes the only edit shape and the context shape.
                SoloEditShape(shape);

                Selection.StartNewSelection = true;
                currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);

                var shapeFixtures = shape.GetFixtureIds();
                foreach (var shapeFixt in shapeFixtures)
                {
                    FixtureStateInfo fixtureInfo;
                    Fixtures.TryGetFixtureInfo(shapeFixt, out fixtureInfo);
                    if (fixtureInfo != null)
                    {
                        fixtureInfo.ShapeParameterDisplay = CurrentWheelPage;
                        // Marks each shape fixture as having shape data in the programmer, and the
                        // programmer context mask follows below.
                        fixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.Shape;
                    }
                }

                Programmers.AddGroupToContextMask(AcwRecordMask.Shape);
            }
        }

        private void OnShapeDeleted(object sender, EventArgs<int> e)
        {
            var shapeId = e.Data;
            // Id 0 is ignored. Find gives null for a shape not being edited, and List.Remove(null)
            // then removes nothing.
            if (shapeId != 0)
            {
                var editShape = EditShapes.Find((value) => value.Id == shapeId);
                EditShapes.Remove(editShape);
                UpdateContextShape();

                // Both masks are reset because they described the shape that may just have left
                // context.
                currentPropertiesInProgrammer.SetValue(0, MenuPropertyAuthorCredentials.Owner);
                currentOffProperties.SetValue(0, MenuPropertyAuthorCredentials.Owner);
            }
        }

        private bool disposed;

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        public override void Dispose(bool disposing)
        {
            // Unsubscribes once and only when disposing. base.Dispose runs even if an unsubscribe
            // throws.
            if (!disposed && disposing)
            {
                try
                {
                    Programmers.ProgrammerChanged -= OnProgrammerChanged;
                    Shapes.ShapeCreated -= OnShapeCreated;
                    Shapes.ShapeDeleted -= OnShapeDeleted;
                    Shapes.ShapePropertyChanged -= OnShapePropertyChanged;
                    Shapes.ShapeFixtureUpdated -= OnShapeFixtureUpdated;
                    Selection.SelectionChanged -= OnSelectionChanged;
                    FixtureOrderSelection.SelectionChanged -= OnFixtureOrderSelectionSelectionChanged;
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
        #endregion

        #region Update/Cache Methods

        private int currentWheelEditing;
        private AcwTransactionToken programmerToken;
        private AcwTransactionToken transactionToken;

        /// <summary>
        /// Central write path for menu and wheel edits; it applies the value to every edit shape.
        /// At most one restore point is made per call, and only when a programmer shape is touched
        /// and the edit does not continue a wheel transaction. A fast run of wheel turns therefore
        /// undoes as one step.
        /// </summary>
        private void UpdateShapeProperty<T>(AcwShapeFixtureProperty fixtureProperty, ShapeProperties shapeProperty, T value, int wheelIndex = -1, double timeDelta = 100)
        {
            var restorePointAdded = false;
            var transactionToUpdate = UpdateTokens(wheelIndex, timeDelta);
            foreach (var editShape in EditShapes)
            {
                if (editShape.InProgrammer && !restorePointAdded && !transactionToUpdate)
                {
                    history.CreateRestorePoint(AcwRestoreType.ChangedShape);
                    restorePointAdded = true;
                }

                var token = ChooseToken(editShape);
                // A per-fixture write needs two things: fixture-level editing is active and the
                // property has a fixture form. Properties passed with None (cycles, beat count,
                // phase master) always go to the whole shape, even while one fixture is in
                // context.
                if (UsingShapeFixtureProperties && fixtureProperty != AcwShapeFixtureProperty.None)
                {   
                    var prop = new TitanProperty<AcwShapeFixtureProperty>(fixtureProperty, value);
                    ShapeLibrary.SetShapeFixturePropertyValue(token, editShape.Id, Selection.GetSelectedFixtureIds(), prop);
                }
                else
                {   
                    ShapeLibrary.SetShapePropertyValue(token, editShape.Id, 
                        new TitanProperty<ShapeProperties>(shapeProperty, value));
                }
            }
        }

        /// <summary>
        /// Programmer shapes use the programmer token and playback shapes the plain transaction
        /// token.
        /// </summary>
        private AcwTransactionToken ChooseToken(ShapeInfoBase shape)
        {
            var token = transactionToken;
            if (shape.InProgrammer)
            {
                token = programmerToken;
            }
            return token;
        }
                
        /// <summary>
        /// Decides whether a wheel edit continues the open transaction. Both conditions must hold:
        /// the same wheel as last time, and a time delta under 1. Example: wheel 2 turned twice
        /// with deltas of 0.2, so the second call returns true and reuses both tokens. Menu edits
        /// pass -1 and the default delta of 100, so they always get fresh tokens.
        /// </summary>
        private bool UpdateTokens(int wheelIndex = -1, double timeDelta = 100)
        {
            var transactionUpdating = false;
            if (currentWheelEditing == wheelIndex && timeDelta < 1 && programmerToken != null && transactionToken != null)
            {
                transactionUpdating = true;
            }

            currentWheelEditing = wheelIndex;
            
            if (wheelIndex == -1 || !transactionUpdating)
            {
                currentWheelEditing = wheelIndex;
                programmerToken = Session.CreateProgrammerToken();
                transactionToken = Session.CreateToken();
            }
            return transactionUpdating;
        }

        /// <summary>
        /// Creates a token for shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="description">The description.</param>
        /// <returns>AcwTransactionToken.</returns>
        public AcwTransactionToken CreateTokenForShape(ShapeInfoBase shape, string description = null)
        {
            // Same token rule as ChooseToken, but fresh tokens are made on every call.
            if (shape.InProgrammer)
            {
                return Session.CreateProgrammerToken(description);
            }

            return Session.CreateToken(description);
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <value>The session.</value>
        public ITitanSession Session { get { return this.Shapes.Session; } }

        #endregion

        #region Menu Delegates

        /// <summary>
        /// The attribute group types handler
        /// </summary>
        /// <param name="group">The group.</param>
        public delegate void AttributeGroupTypesHandler(AttributeBankNames group);

        /// <summary>
        /// The shape properties handler
        /// </summary>
        /// <param name="shapePropery">The shape property.</param>
        public delegate void ShapePropertiesHandler(AcwShapeTaggedProperty shapePropery);

        /// <summary>
        /// The shape on off attribute handler
        /// </summary>
        /// <param name="parameter1">The wheel page stride.</param>
        /// <param name="parameter2">The current view.</param>
        /// <param name="boolValue">if set to <c>true</c> [on].</param>
        /// <returns>List&lt;MenuItem&gt;.</returns>
        public delegate List<MenuItem> MenuItemsSubBooleanHandler(int parameter1, int parameter2, bool boolValue);

        /// <summary>
        /// The shapes list handler
        /// </summary>
        /// <param name="highlight">if set to <c>true</c> [highlight].</param>
        /// <returns>List&lt;MenuItem&gt;.</returns>
        public delegate List<MenuItem> ShapesListHandler(bool highlight);

        #endregion
    }
}
