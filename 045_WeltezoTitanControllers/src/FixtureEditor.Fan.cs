/*
 * Turns the current fixture selection into a fan order and provides attribute helpers for the
 * fixture editor. A chosen curve definition becomes the active curve while fan mode is on.
 * GetFixtureOrderForFan sorts the selected fixtures, optionally per user-selected group or with
 * each group treated as one item. It splits them into SegmentCount-style parts and gives each item
 * a relative 0..1 position inside its part, using SplitEnumerableIntoParts and
 * CalculateExtrasInPart. The result is cached until a fan setting change calls
 * InvalidateCachedFanOrder. The attribute half reads the context fixture's last edited function,
 * builds swatch streams and turns fixtures or attributes on and off after recording a restore
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        #region Fan

        public bool FanModeEnabled
        {
            get { return this.fanModeEnabled.Value; }
            set { this.fanModeEnabled.Value = value; }
        }

        [MenuPropertyChanged("Fan.FanModeEnabled")]
        private void PrepareFanOnFanModeChanged(object sender, EventArgs e)
        {
            UpdateFanFixtureOrder();
        }

        /// <summary>
        /// Fan mode off swaps in disabledFanModeFanCurve without touching SelectedFanCurve, so
        /// switching back on restores the previous choice. Either way the cached order is dropped.
        /// </summary>
        private void UpdateFanFixtureOrder()
        {
            if (this.FanModeEnabled)
            {
                this.ActiveFanCurve = this.SelectedFanCurve;
            }
            else
            {
                this.ActiveFanCurve = this.disabledFanModeFanCurve;
            }
            this.InvalidateCachedFanOrder();
        }

        public FanCurveDefinition SelectedFanCurve
        {
            get { return this.selectedFanCurve.Value; }
            set { this.selectedFanCurve.Value = value; }
        }

        [MenuPropertyChanged("Fan.SelectedFanCurve")]
        private void OnSelectedFanCurveChanged(object sender, EventArgs e)
        {
            // With no curve selected, the menu name becomes empty and the id becomes "line". The
            // check is case-sensitive and the built-in definitions use "Line", so this id matches
            // none of them. GetCurveDefinitions also skips highlighting while SelectedFanCurve is
            // null.
            if (this.SelectedFanCurve != null)
            {
                this.SelectedFanCurveName = this.SelectedFanCurve.DisplayName;
                this.SelectedFanCurveId = this.SelectedFanCurve.Id;
            }
            else
            {
                this.SelectedFanCurveName = string.Empty;
                this.SelectedFanCurveId = "line";
            }

            this.InvalidateCachedFanOrder();
        }

        /// <summary>
        /// Menu access to SelectedFanCurve.Id
        /// </summary>
        public string SelectedFanCurveId
        {
            get { return this.selectedFanCurveId.Value; }
            set { this.selectedFanCurveId.Value = value; }
        }

        /// <summary>
        /// Menu access to SelectedFanCurve.Name
        /// </summary>
        public string SelectedFanCurveName
        {
            get { return this.selectedFanCurveName.Value; }
            set { this.selectedFanCurveName.Value = value; }
        }

        public FanCurveDefinition ActiveFanCurve
        {
            get { return this.activeFanCurve.Value; }
            set { this.activeFanCurve.Value = value; }
        }

        public FanGroupOptions GroupOptions
        {
            get { return this.fanGroupOptions.Value; }
            set { this.fanGroupOptions.Value = value; }
        }

        public FanMidPointOptions MidPointOptions
        {
            get { return this.fanMidPointOptions.Value; }
            set { this.fanMidPointOptions.Value = value; }
        }

        public int SegmentCount
        {
            get { return this.fanSegmentCount.Value; }
            set { this.fanSegmentCount.Value = value; }
        }

        [MenuPropertyChanged("Fan.SegmentCount")]
        private void UpdateSegmentCountOnSegmentCountChanged(object sender, EventArgs e)
        {
            this.UpdateSegmentCount();
        }

        /// <summary>
        /// GetCurveDefinitions and SelectCurve iterate this list directly, so it must be assigned
        /// before either menu action runs.
        /// </summary>
        public List<FanCurveDefinition> AvailableCurveDefinitions
        {
            get { return this.availableFanCurveDefinitions.Value; }
            set { this.availableFanCurveDefinitions.Value = value; }
        }

        [MenuAction("Fan.GetCurveDefinitions", typeof(MenuItemsHandler))]
        public List<MenuItem> GetCurveDefinitions()
        {
            // Builds one menu item per available definition, in list order, and highlights only
            // the one whose Id equals the current selected id.
            var result = new List<MenuItem>();

            foreach (var definition in this.AvailableCurveDefinitions)
            {
                var item = new MenuItem(definition.Id, definition.Id, definition.DisplayName);

                if (this.SelectedFanCurve != null && definition.Id == this.SelectedFanCurveId)
                {
                    item.Highlight = true;
                }
                result.Add(item);
            }

            return result;
        }

        [MenuAction("Fan.SelectCurve", typeof(StringHandler))]
        public void SelectCurve(string curveId)
        {
            // Matching is an exact, case-sensitive compare on Id, and the first match wins. An
            // unknown id leaves both curves unchanged. ActiveFanCurve is set here even when fan
            // mode is off.
            foreach (var definition in this.AvailableCurveDefinitions)
            {
                if (curveId == definition.Id)
                {
                    this.SelectedFanCurve = definition;
                    this.ActiveFanCurve = definition;
                    break;
                }
            }
        }

        [MenuAction("Fan.ToggleFan", typeof(VoidHandler))]
        public void ToggleFan()
        {
            // Drops the cached order right away so the next GetFixtureOrderForFan call rebuilds it
            // with the flipped mode.
            this.FanModeEnabled = !this.FanModeEnabled;
            this.InvalidateCachedFanOrder();
        }

        public void SetMidPoint()
        {
            // Maps the menu option onto midPoint in the 0..1 range. Custom reads it from the
            // chosen fixture's place in the selection. Any other value leaves midPoint as it was.
            switch (this.MidPointOptions)
            {
                case FanMidPointOptions.First:
                    this.midPoint = 0;
                    break;
                case FanMidPointOptions.Middle:
                    this.midPoint = 0.5f;
                    break;
                case FanMidPointOptions.Last:
                    this.midPoint = 1.0f;
                    break;
                case FanMidPointOptions.Custom:
                    // The "as" cast gives null for a handle that is not a FixtureHandle, and
                    // DetermineMidPointFromFixtureHandle then leaves midPoint unchanged.
                    this.DetermineMidPointFromFixtureHandle(this.MidPointFixtureHandle as FixtureHandle);
                    break;
                default:
                    break;
            }
        }

        public Handle MidPointFixtureHandle
        {
            get { return this.fanMidPointFixtureHandle.Value; }
            set { this.fanMidPointFixtureHandle.Value = value; }
        }

        [MenuPropertyChanged("Fan.MidPointFixtureHandle")]
        private void SetMidPointOnFanMidPointHandleChanged(object sender, EventArgs e)
        {
            this.SetMidPoint();
        }


        public void UpdateSegmentCount()
        {
            // Will invalidate the cache of segment information as outdated.
            this.InvalidateCachedFanOrder();
        }


        public List<FanCurveDefinition> CreateCurveDefinitions()
        {
            // Returns a new list on each call, with seven definitions whose id and display name
            // are the same string. Four reuse predefined FanCurve instances. Arrow, Pull Middle
            // and Pull Ends are built here from three Bezier anchors each, added in order.
            var definitions = new List<FanCurveDefinition>();

            var lineDefinition = new FanCurveDefinition("Line", "Line")
            {
                FanCurve = FanCurve.Linear,
            };

            definitions.Add(lineDefinition);

            var mirrorDefinition = new FanCurveDefinition("Mirror", "Mirror")
            {
                FanCurve = FanCurve.Mirror,
            };

            definitions.Add(mirrorDefinition);

            var wingsDefinition = new FanCurveDefinition("Wings", "Wings")
            {
                FanCurve = FanCurve.Wings,
            };

            definitions.Add(wingsDefinition);

            var arrowDefinition = new FanCurveDefinition("Arrow", "Arrow");
            var arrowCurve = new FanCurve();
            arrowCurve.Anchors.Add(new FanBezierAnchor(0, 1.0f, 0, 1.0f, 0.16f, 0.33f));
            arrowCurve.Anchors.Add(new FanBezierAnchor(0.5f, -1.0f, 0.33f, -0.33f, 0.66f, -0.33f));
            arrowCurve.Anchors.Add(new FanBezierAnchor(1.0f, 1.0f, 0.84f, 0.33f, 1.0f, -1.0f));

            arrowDefinition.FanCurve = arrowCurve;
            definitions.Add(arrowDefinition);

            var pullMiddledDefinition = new FanCurveDefinition("Pull Middle", "Pull Middle");
            var pullMiddleCurve = new FanCurve();
            pullMiddleCurve.Anchors.Add(new FanBezierAnchor(0, 0, 0, 1.0f, 0.16f, 0.33f));
            pullMiddleCurve.Anchors.Add(new FanBezierAnchor(0.5f, 1.0f, 0.33f, 0.66f, 0.66f, 0.66f));
            pullMiddleCurve.Anchors.Add(new FanBezierAnchor(1.0f, 0, 0.84f, 0.33f, 1.0f, -1.0f));

            pullMiddledDefinition.FanCurve = pullMiddleCurve;
            definitions.Add(pullMiddledDefinition);

            var pullEndsDefinition = new FanCurveDefinition("Pull Ends", "Pull Ends");
            var pullEndsCurve = new FanCurve();
            pullEndsCurve.Anchors.Add(new FanBezierAnchor(0, 1.0f, 0, 1.0f, 0.16f, 0.66f));
            pullEndsCurve.Anchors.Add(new FanBezierAnchor(0.5f, 0, 0.33f, 0.33f, 0.66f, 0.33f));
            pullEndsCurve.Anchors.Add(new FanBezierAnchor(1.0f, 1.0f, 0.84f, 0.66f, 1.0f, -1.0f));

            pullEndsDefinition.FanCurve = pullEndsCurve;
            definitions.Add(pullEndsDefinition);

            var pullEndDefinition = new FanCurveDefinition("Pull End", "Pull End")
            {
                FanCurve = FanCurve.PullEnd,
            };
            definitions.Add(pullEndDefinition);

            return definitions;
        }

        public List<List<FixtureHandle>> GetFixtureSelectionListForGroups()
        {
            // Gives each selected group the selected fixtures it contains, then appends leftover
            // ungrouped fixtures as one final list. Fixture order inside each list follows
            // Selection.SelectedFixtures. A group with no selected fixtures still adds an empty
            // list.
            var groupsToFan = new List<List<FixtureHandle>>();
            var userSelectedGroups = new List<GroupHandle>(groups.GetSelectedGroupHandles(true, false));
            //Make a copy of the user selected fixtures so we don't change it.
            var selectedFixtureHandles = new List<FixtureHandle>(Selection.SelectedFixtures);

            //Users are listed in last selected sequence. We want in selected sequence, so reverse.
            foreach (var user in userSelectedGroups.OrderByDescending((item) => item.LastSelectedTime))
            {
                var fixtureIdList = user.Info.GroupInfo.FixtureIds;

                // Search for the selected groups fixtures in the selected fixtures handles list.
                var handlesFromGroup = selectedFixtureHandles.FindAll((item) => fixtureIdList.Contains(item.FixtureId));
                // Remove the group's fixtures from the selected fixture handles list.
                selectedFixtureHandles.RemoveAll((item) => handlesFromGroup.Contains(item));

                groupsToFan.Add(handlesFromGroup);
            }

            // Reversing after the claim loop puts the least recently selected group first while
            // keeping the recent-group-wins rule for shared fixtures.
            groupsToFan.Reverse();

            //Add any non-grouped fixtures to the group (at the end)
            if (selectedFixtureHandles.Count > 0)
            {
                groupsToFan.Add(selectedFixtureHandles);
            }

            return groupsToFan;
        }

        #region Fixture Order Calculation

        /// <summary>
        /// Every fan setting change routes here. The lock matches the reads and writes of
        /// cachedFanOrder in GetFixtureOrderForFan.
        /// </summary>
        protected void InvalidateCachedFanOrder()
        {
            lock (this.cachedFanOrderLock)
            {
                this.cachedFanOrder = null;
            }
        }

        /// <summary>
        /// The cache is returned without checking the arguments, so a different selection, grouping
        /// or part count only takes effect after InvalidateCachedFanOrder. The order is built
        /// outside the lock, so two concurrent callers may each build one, and the one stored last
        /// is kept.
        /// </summary>
        internal FixtureSelection GetFixtureOrderForFan(IEnumerable<HandleOrderPair<FixtureHandle>> selection,
                                                        FanGroupOptions grouping,
                                                        int partCount,
                                                        bool enableFan)
        {
            lock (this.cachedFanOrderLock)
            {
                if (this.cachedFanOrder != null)
                {
                    return this.cachedFanOrder;
                }
            }

            var def = new List<AcwFixtureLocation>();
            switch (grouping)
            {
                // Each group is filtered from the programmer order, sorted and split into
                // partCount parts on its own. The groups' locations are then concatenated, so
                // positions restart at 0 for every group.
                case FanGroupOptions.FanWithinGroup:
                    {
                        //get a list of handles in each group and for each group
                        var usersFixturesList = this.GetFixtureSelectionListForGroups();
                        foreach (var group in usersFixturesList)
                        {
                            // that contains a selected group
                            // Find the fixtures that are in the group
                            // And create a fixture order based on the displayed location, but within a group
                            // So you fan within a group.
                            var orderPosistions = GetOrderPositionsInGroup(group, selection);

                            def.AddRange(OrderFixtureSelectionInParts(partCount, orderPosistions));
                        }
                    }
                    break;

                // The whole selection is sorted and split as one sequence, so group membership has
                // no effect.
                case FanGroupOptions.IgnoreGroups:
                    def.AddRange(OrderFixtureSelectionInParts(partCount, selection));
                    break;

                // Whole groups become the items being split. Every fixture in a group shares that
                // group's position, and YPosition is left at its default.
                case FanGroupOptions.FanGroupAsFixture:
                    var groups = this.GetFixtureSelectionListForGroups();

                    def.AddRange(OrderGroupSelectionInParts(partCount, groups));
                    break;

                // An unrecognised grouping caches an empty FixtureSelection.
                default:
                    break;
            }

            lock (this.cachedFanOrderLock)
            {
                this.cachedFanOrder = new FixtureSelection(def);
                return this.cachedFanOrder;
            }
        }

        /// <summary>
        /// With partCount 2 and three groups, the parts hold two groups and one. The fixtures of
        /// the first two groups get XPosition 0 and 1, and those of the third get 0.5.
        /// </summary>
        private static IEnumerable<AcwFixtureLocation> OrderGroupSelectionInParts(int partCount, List<List<FixtureHandle>> userSelectedGroups)
        {
            foreach (var group in SplitEnumerableIntoParts(partCount, userSelectedGroups))
            {
                var groupOrderPosition = group.Value;

                foreach (var fixture in group.Key)
                {
                    yield return new AcwFixtureLocation()
                    {
                        Id = fixture.FixtureId,
                        XPosition = (float)groupOrderPosition,
                    };
                }
            }
        }

        /// <summary>
        /// Lazily keeps the programmer-order entries whose handle is in the group, preserving
        /// programmer order. Handles are compared with ==.
        /// </summary>
        private IEnumerable<HandleOrderPair<FixtureHandle>> GetOrderPositionsInGroup(List<FixtureHandle> group, IEnumerable<HandleOrderPair<FixtureHandle>> programmerOrder)
        {
            foreach (var location in programmerOrder)
            {
                if (group.Any((h) => h == location.Handle))
                {
                    yield return location;
                }
            }
        }

        internal static IEnumerable<AcwFixtureLocation> OrderFixtureSelectionInParts(int partCount, IEnumerable<HandleOrderPair<FixtureHandle>> programmerOrder)
        {
            // Items are sorted by HandleOrderXYComparer before splitting, so the input order does
            // not affect the result. XPosition carries the place within the part, and YPosition is
            // copied from OrderY.
            var fixtureComparer = new HandleOrderXYComparer<HandleOrderPair<FixtureHandle>, FixtureHandle>();
            var partition = SplitEnumerableIntoParts(partCount, programmerOrder.OrderBy(l => l, fixtureComparer));

            return partition.Select(h => new AcwFixtureLocation()
            {
                Id = h.Key.Handle.FixtureId,
                XPosition = (float)h.Value,
                YPosition = h.Key.OrderY,
            });
        }

        /// <summary>
        /// Returns each item with its relative place in its part: 0 for the first, 1 for the last,
        /// evenly spaced between, and 0.5 when a part holds one item. orderedItems is enumerated
        /// twice, once for Count and once in the loop, so it must yield the same sequence both
        /// times.
        /// </summary>
        internal static IEnumerable<KeyValuePair<T, double>> SplitEnumerableIntoParts<T>(int partCount, IEnumerable<T> orderedItems)
        {
            var totalItemCount = orderedItems.Count();
            // Every part gets the floor share. The leftover items go to parts chosen by
            // CalculateExtrasInPart. For example, 7 items in 2 parts give partSize 3 and
            // remainingItems 1.
            var partSize = (int)Math.Floor((float)totalItemCount / (float)partCount);
            var remainingItems = totalItemCount - partSize * partCount;

            int relativeIndex = 0; //How far through the current part are we.
            int partIndex = 0;

            // Part size is recomputed after the last item of each part. With 7 items and 2 parts
            // the sizes are 4 then 3, and the positions are 0, 1/3, 2/3, 1 then 0, 0.5, 1.
            var thisPartSize = CalculateExtrasInPart(partIndex, partCount, remainingItems) + partSize;

            foreach (var item in orderedItems)
            {
                var relativePosition =
                    (thisPartSize == 1) ?
                        0.5 : relativeIndex / ((double)thisPartSize - 1);
                yield return new KeyValuePair<T, double>(item, relativePosition);
                relativeIndex++;
                if (relativeIndex >= thisPartSize) //New part
                {
                    relativeIndex = 0;
                    partIndex++;
                    thisPartSize = CalculateExtrasInPart(partIndex, partCount, remainingItems) + partSize;
                }
            }
        }

        /// <summary>
        /// Decides whether this part takes one leftover item (returns 1) or none (returns 0),
        /// spreading leftovers so the layout stays symmetric. Three parts with 2 extras give 1, 0,
        /// 1 (sizes 3,2,3 for 8 items). Three parts with 1 extra give 0, 1, 0.
        /// </summary>
        internal static int CalculateExtrasInPart(int partIndex, int partCount, int extras)
        {
            // With one part, all extras go to it. This return also keeps CalculateGroupPosition
            // from dividing by partCount - 1 = 0.
            if (partCount <= 1)
            {
                return extras;
            }

            var groupPosition = CalculateGroupPosition(partIndex, partCount);
            // Sets the slope of the threshold below: groupPosition must reach goal = 1 -
            // offsetGoal * extras / partCount. For 3 parts and 2 extras, goal is about -0.11, so
            // both end parts (position 0) qualify.
            var offsetGoal = 2.0 / (double)partCount + 1.0;
            // The exact centre part (only possible with an odd part count) takes no extra when the
            // extras are even, leaving them to be paired at mirrored positions.
            if (DoubleUtil.AreClose(groupPosition, 1))
            {
                if (extras % 2 == 0)
                {
                    return 0;
                }
            }

            var isOddPartCount = (extras % 2) != 0;
            var isEvenTotalGroupCount = (partCount % 2) == 0;
            var isLowerHalf = partIndex >= partCount / 2;

            // With an odd number of extras and an even number of parts, parts in the upper index
            // half are shifted down to break the tie with their mirror. For 2 parts and 1 extra,
            // part 1 drops from 0 to -0.1, misses goal 0, and only part 0 takes the extra.
            if (isOddPartCount && isEvenTotalGroupCount && isLowerHalf)
            {
                var groupMirrorPosition = CalculateGroupPosition(1, partCount);

                groupPosition -=
                    DoubleUtil.IsZero(groupMirrorPosition) ?
                        0.1 : groupMirrorPosition;
            }

            //Scale the group offset
            var extrasPartCount = (double)extras / (double)partCount;
            var goal = ((0 - offsetGoal) * extrasPartCount) + 1;

            if (groupPosition >= goal)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Tent shape over part indices: 0 at both ends, rising to 1 at the centre. With 5 parts,
        /// indices 0..4 give 0, 0.5, 1, 0.5, 0.
        /// </summary>
        private static double CalculateGroupPosition(int partIndex, int partCount)
        {
            return 1.0 - Math.Abs((partIndex / (double)(partCount - 1)) - 0.5) * 2.0;
        }

        private void DetermineMidPointFromFixtureHandle(FixtureHandle fixtureHandle)
        {
            // A null handle leaves midPoint unchanged.
            if (fixtureHandle != null)
            {
                int location = 0;
                foreach (var item in Selection.AllSelectedFixtures)
                {
                    if (item == fixtureHandle)
                    {
                        break;
                    }

                    location += 1;
                }
                // Uses a one-based position, so with 4 selected fixtures the first gives 0.25 and
                // the second 0.5. If the handle is not in AllSelectedFixtures, location reaches
                // the count and the result is (count+1)/count, e.g. 5/4.
                this.midPoint = (float)(location + 1) / (float)Selection.AllSelectedFixtures.Count;
            }
        }

        #endregion //Fixture Order Calculation

        #endregion //Fan

        #region Attributes

        /// <summary>
        /// Get last edited fixture function that is within the specified mask, which should be of useful type such as 'position'
        /// </summary>
        /// <remarks>
        /// In general restore points do not track fixture control levels separately so processing of fixture values uses
        /// the last edited fixture control for the specified fixture attribute mask.  
        /// If the value is changed on a differnet fixture then processing will go off with the wrong one, so it is necessary
        /// to keep a record of the fixture that triggered the action (Fixture ID and control ID).
        /// During processing the FixtureContol Id is set back to zero, to prevent a second action from using the wrong fixture
        /// </remarks>
        public bool TryGetLastEditedFixtureFunction(ref AcwRecordMask mask, out FixtureFunction function, out int paletteId)
        {
            // The out values are reset first, so every false return leaves function null and
            // paletteId 0. mask is rewritten only on success.
            function = null;
            paletteId = 0;
            var controlId = 0;

            if (this.ContextFixture != null && this.ContextFixture.Info != null)
            {
                controlId = this.ContextFixture.Info.LastEditedFixtureControlId;
            }

            // A control id of 0 means no edited control is recorded, including when there is no
            // context fixture or it has no Info.
            if (controlId != 0)
            {
                FixtureControlStateInfo controlInfo = null;

                // Requires the recorded control to exist in the map, belong to an attribute group
                // inside mask, and have a live level that is not off. Otherwise the result is
                // false.
                if (this.ContextFixture.Info.ControlMap.TryGetValue(controlId, out controlInfo) && (controlInfo.ControlInfo.Group & mask) != 0 && !controlInfo.ControlInfo.LiveLevel.IsOff())
                {
                    FixtureControlFunctionInformation sourceFunction = null;

                    if (controlInfo.Functions.TryGetValue(controlInfo.ControlInfo.LiveLevel.FunctionId, out sourceFunction))
                    {
                        // A new FixtureFunction receives a copy of the source values, so changing
                        // the range or legend below does not alter the entry in
                        // controlInfo.Functions.
                        function = new FixtureFunction();
                        function.SetValues(sourceFunction);
                        function.Range = controlInfo.ControlInfo.ProgrammerLevel.RangeValue;

                        AcwFixtureControlFunctionLookupValue lookupInfo;

                        if (controlInfo.ControlInfo.FunctionLegendLookup != null && controlInfo.ControlInfo.FunctionLegendLookup.TryGetValue(function.Id, out lookupInfo))
                        {
                            function.OverrideDefaultLegnding(lookupInfo);
                        }
                        paletteId = controlInfo.ControlInfo.LiveLevel.PaletteIds.PlaybackId;

                        // When asked for AcwRecordMask.All, the caller gets back, through ref, the
                        // fixture's attribute group currently in the programmer.
                        if (mask == AcwRecordMask.All) // Not a real attribute.
                        {
                            mask = this.ContextFixture.Info.AttributeGroupInProgrammer;
                        }
                        return true;
                    }
                }

            }

            return false;
        }

        public System.IO.Stream GetFixtureFunctionSwatch(FixtureFunction function)
        {
            // Returns null for SwatchId 0 or below, or when no swatch data is found.
            if (function.SwatchId > 0)
            {
                //Read it on demand.
                if (function.SwatchInfo == null)
                {
                    // The looked-up info is stored on the function, so later calls reuse it. A
                    // null lookup result is tried again on the next call.
                    function.SwatchInfo = Fixtures.Swatches.GetInfo(function.SwatchId);
                }

                if (function.SwatchInfo != null && function.SwatchInfo.Swatch != null)
                {
                    // Each call returns a new stream over the swatch data, and the caller owns and
                    // disposes it.
                    return new System.IO.MemoryStream(function.SwatchInfo.Swatch.Data);
                }
            }

            return null;
        }

        [MenuAction("OnOffSelectedFixtures", "Off Selected Fixtures")]
        public void OnOffSelectedFixtures(bool on)
        {
            if (on)
            {
                // The restore point is created before the change so undo can return to the prior
                // on/off state. Both branches act on all attributes of the selected fixtures in
                // the current programmers.
                this.history.CreateRestorePoint(AcwRestoreType.TurnFixturesOn);
                this.TitanFixtures.SetFixtureOn(this.Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), AcwRecordMask.AllAttributes);
            }
            else
            {
                this.history.CreateRestorePoint(AcwRestoreType.TurnFixturesOff);
                this.TitanFixtures.SetFixtureOff(this.Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), AcwRecordMask.AllAttributes);
            }

            // After the change, attribute groups are refreshed against the context fixture.
            // Setting StartNewSelection makes the next fixture pick begin a new selection.
            this.RefreshAttributeGroupsWithContextFixture();
            Selection.StartNewSelection = true;
        }

        [MenuAction("OnOffFixtureControls", "{0} Fixture Attributes")]
        public void OnOffFixtureControls(bool on)
        {
            // Unlike OnOffSelectedFixtures, this limits the change to the attributes set in the
            // mask editor under OnOffMaskId and does not refresh attribute groups afterwards.
            var mask = this.maskEditor.GetAcwAttributeMask(OnOffMaskId);

            if (on)
            {
                ActionScript.AnnotateContextDescription("On");

                this.history.CreateRestorePoint(AcwRestoreType.TurnFixturesOn);
                this.TitanFixtures.SetFixtureOn(this.Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), mask);
            }
            else
            {
                ActionScript.AnnotateContextDescription("Off");

                this.history.CreateRestorePoint(AcwRestoreType.TurnFixturesOff);
                this.TitanFixtures.SetFixtureOff(this.Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), mask);
            }
        }

        [MenuAction("SetControlOff", typeof(IntHandler))]
        public void SetSelectedFixturesControlOff(int controlId)
        {
            // Always records a TurnFixturesOff restore point before switching the given control
            // off on every selected fixture.
            this.history.CreateRestorePoint(AcwRestoreType.TurnFixturesOff);

            this.TitanFixtures.SetFixtureControlOff(this.Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), controlId, true);
        }

        [MenuAction("CurrentOnOffAttributes", typeof(MenuItemsBolleanHandler))]
        public List<MenuItem> CurrentOnOffAttributes(bool on)
        {
            // Only the format string differs between the two branches. Both lists move the menu
            // forward when an item is chosen.
            if (on)
            {
                return this.CurrentAttributeGroupControls("{0} {1}\nOn", MenuMove.GoForward);
            }
            else
            {
                return this.CurrentAttributeGroupControls("{0} {1}\nOff", MenuMove.GoForward);
            }
        }

        [MenuAction("OnOffAttributeSelected", "{0} Attribute")]
        public void OnOffAttributeSelected(MenuItem item, bool on)
        {
            // Only AttributeMenuItem entries are handled, and only their first attribute is used.
            // Any other item does nothing.
            if (item is AttributeMenuItem)
            {
                var attribute = ((AttributeMenuItem)item).Attributes[0];

                if (on)
                {
                    ActionScript.AnnotateContextDescription("On");
                    this.OnAttributeSelected(attribute);
                }
                else
                {
                    ActionScript.AnnotateContextDescription("Off");
                    this.OffAttributeSelected(attribute);
                }
            }
        }

        #endregion //Attributes
    }
}
