/*
 * Partial FixtureEditor logic for editing the current programmers' fixtures. It aligns fixtures
 * between two selections, switches fixtures, controls and attribute fade or delay times on and
 * off, and reads the last edited fixture function and its swatch. It also builds menu item lists
 * and pages through attribute banks. The fan order is built by splitting an ordered selection into
 * parts, spreading leftover items symmetrically from the centre part, and is cached under a lock
 * until InvalidateCachedFanOrder clears it. Every mutating action takes a history restore point
 * before it changes the programmer, so undo returns to the state before the action.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Fixtures;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Programmer;
    using Weltezo.Titan.Controllers.Undo;

    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        #region Align Editing

        /// <summary>
        /// Second fixture selection whose pattern-filtered handle order Align passes to
        /// AlignFixtures together with the main Selection's order.
        /// </summary>
        protected FixtureSelectionEditor AlignSelection { get; set; }

        /// <summary>
        /// Mask registered under the "Clear" id in the mask editor; InProgrammerControls uses it to
        /// limit which programmer controls are listed.
        /// </summary>
        private Weltezo.Acw.Titan.AcwRecordMask ClearMask
        {
            get
            {
                return maskEditor.GetAcwAttributeMask("Clear");
            }
        }

        /// <summary>
        /// Each of these properties forwards to the Value of its backing field, so reads and writes
        /// go through that holder object.
        /// </summary>
        public bool ClearAlignMask
        {
            get { return this.clearAlignMask.Value; }
            set { this.clearAlignMask.Value = value; }
        }

        /// <summary>
        /// AlignMode, AlignAddAllToProgrammer and AlignCopyPaletteReferences are copied into
        /// AlignOptions each time Align runs, so changes take effect on the next Align.
        /// </summary>
        public AlignMode AlignMode
        {
            get { return this.alignMode.Value; }
            set { this.alignMode.Value = value; }
        }

        public bool AlignAddAllToProgrammer
        {
            get { return this.alignAddAllToProgrammer.Value; }
            set { this.alignAddAllToProgrammer.Value = value; }
        }

        public bool AlignCopyPaletteReferences
        {
            get { return this.alignCopyPaletteReferences.Value; }
            set { this.alignCopyPaletteReferences.Value = value; }
        }

        [MenuAction("Align", "Align Fixtures")]
        public void Align()
        {
            AlignOptions options = new AlignOptions();

            // The mask comes from the mask editor entry for AlignMaskId, so only the attribute
            // groups chosen there are aligned.
            options.Mask = this.maskEditor.GetAcwAttributeMask(FixtureEditor.AlignMaskId);
            options.Mode = this.AlignMode;
            options.AddAllToProgrammer = this.AlignAddAllToProgrammer;
            options.CopyPaletteReferences = this.AlignCopyPaletteReferences;

            // Both selections are turned into FixtureLocation lists carrying each fixture id with
            // its OrderX and OrderY grid position from the pattern-filtered order.
            var patternFilteredAlignOrder = this.AlignSelection.PatternFilteredSelection.GetHandleOrder().Select(item => new FixtureLocation(item.Handle.FixtureId, item.OrderX, item.OrderY)).ToList();
            var fanSelectionOrder =
                this.Selection.PatternFilteredSelection.GetHandleOrder().Select(
                    item => new FixtureLocation(item.Handle.FixtureId, item.OrderX, item.OrderY)).ToList();
            // If either selection is empty nothing happens, not even a restore point, so an empty
            // Align leaves no undo step.
            if (patternFilteredAlignOrder.Count > 0 && fanSelectionOrder.Count > 0)
            {
                // The restore point is taken before AlignFixtures so undo restores the values as
                // they were before alignment.
                this.history.CreateRestorePoint(AcwRestoreType.ProgrammerAlign);
                this.TitanFixtures.AlignFixtures(Programmers.CurrentProgrammerIds, patternFilteredAlignOrder, fanSelectionOrder, options, this.Session.ClientId);
                // After aligning, the next fixture pick starts a fresh selection, and the
                // attribute bank and groups are refreshed to show the aligned values.
                this.Selection.StartNewSelection = true;
                UpdateAttributeBank();
                RefreshAttributeGroups();
            }
        }

        #endregion

        /// <summary>
        /// Splits the user's selected fixtures into one list per selected group, plus a trailing
        /// list of fixtures in no selected group. Groups are walked from last to first and each
        /// claims the still unclaimed selected fixtures that belong to it. So a fixture in several
        /// groups lands in the last such group. A group with no selected members still adds an
        /// empty list. Example: groups G1 {1,2} and G2 {2,3}, selection {1,2,3,4} gives
        /// [[1],[2,3],[4]].
        /// </summary>
        public List<List<FixtureHandle>> GetFixtureSelectionListForGroups()
        {
            List<List<FixtureHandle>> fixtureSelectionList = new List<List<FixtureHandle>>();
            List<GroupHandle> selectedGroups = new List<GroupHandle>(this.groups.GetSelectedGroupHandles(true, false));
            List<FixtureHandle> userSelectedFixtures = new List<FixtureHandle>(this.Selection.SelectedFixtures);
            for (int i = selectedGroups.Count - 1; i >= 0; i--)
            {
                List<FixtureHandle> handlesFromGroup = new List<FixtureHandle>();
                IEnumerable<int> selectedGroupMembers = selectedGroups[i].Info.GroupInfo.FixtureIds;
                handlesFromGroup = userSelectedFixtures.FindAll(item => selectedGroupMembers.Contains(item.FixtureId));
                userSelectedFixtures.RemoveAll(item => handlesFromGroup.Contains(item));
                fixtureSelectionList.Add(handlesFromGroup);
            }
            // The lists were added in reverse group order, so reversing restores the groups' own
            // order before the ungrouped remainder is appended.
            fixtureSelectionList.Reverse();
            if (userSelectedFixtures.Count > 0) fixtureSelectionList.Add(userSelectedFixtures);
            return fixtureSelectionList;
        }

        #region Fan

        /// <summary>
        /// Clears the cached fan order so the next GetFixtureOrderForFan call rebuilds it; callers
        /// must do this whenever selection, grouping or part count change.
        /// </summary>
        protected void InvalidateCachedFanOrder()
        {
            lock (this.cachedFanOrderLock)
            {
                this.cachedFanOrder = null;
            }
        }

        /// <summary>
        /// Returns the fan order, built once and then served from cachedFanOrder. While a cached
        /// value exists the arguments are not looked at, so a changed selection, grouping or
        /// partCount only takes effect after InvalidateCachedFanOrder. The order is computed
        /// outside the lock and stored under it.
        /// </summary>
        internal Weltezo.Acw.Titan.Fixtures.FixtureSelection GetFixtureOrderForFan(
            IEnumerable<HandleOrderPair<FixtureHandle>> selection,
            Titan.Controllers.Editor.Programmer.Fan.FanGroupOptions grouping,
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
            List<FixtureLocation> fixtureOrderForFan = new List<FixtureLocation>();
            switch (grouping)
            {
                // Each group is ordered and split into parts on its own, so positions restart for
                // every group and the fan repeats across groups.
                case Titan.Controllers.Editor.Programmer.Fan.FanGroupOptions.FanWithinGroup:

                    List<List<FixtureHandle>> userSelectionGroups = GetFixtureSelectionListForGroups();
                    foreach (List<FixtureHandle> group in userSelectionGroups)
                    {
                        // GetOrderPositionsInGroup looks up each group member in the selection, so
                        // every fixture in a group must also be present in selection.
                        fixtureOrderForFan.AddRange(OrderFixtureSelectionInParts(partCount, this.GetOrderPositionsInGroup(@group, selection)));
                    }
                    break;
                case Titan.Controllers.Editor.Programmer.Fan.FanGroupOptions.IgnoreGroups:
                    fixtureOrderForFan.AddRange(OrderFixtureSelectionInParts(partCount, selection));
                    break;
                // Whole groups are treated as single items; see OrderGroupSelectionInParts. A
                // grouping value matching no case leaves the order empty.
                case Titan.Controllers.Editor.Programmer.Fan.FanGroupOptions.FanGroupAsFixture:
                    fixtureOrderForFan.AddRange(OrderGroupSelectionInParts(partCount, GetFixtureSelectionListForGroups()));
                    break;
            }
            lock (this.cachedFanOrderLock)
            {
                this.cachedFanOrder = new Weltezo.Acw.Titan.Fixtures.FixtureSelection(fixtureOrderForFan);
                return this.cachedFanOrder;
            }
        }

        /// <summary>
        /// Emits the fixtures of those groups for which CalculateExtrasInPart reports an extra,
        /// using the group index as the part index and groups.Count % partCount as the extras. Each
        /// fixture is built with 0 as its second constructor argument. Groups that get no extra are
        /// left out entirely. partCount must not be zero when groups are present, because the
        /// modulo throws.
        /// </summary>
        private static IEnumerable<Weltezo.Acw.Titan.FixtureLocation> OrderGroupSelectionInParts(int partCount, List<List<FixtureHandle>> userSelectedGroups)
        {
            int currentGroup = 0;
            foreach (List<FixtureHandle> handlesInGroup in userSelectedGroups)
            {
                int extrasInGroup = userSelectedGroups.Count % partCount;
                if (CalculateExtrasInPart(currentGroup++, partCount, extrasInGroup) > 0)
                {
                    foreach (FixtureHandle fixtureHandle in handlesInGroup)
                    {
                        yield return new Weltezo.Acw.Titan.FixtureLocation(fixtureHandle.FixtureId, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Yields, in the group's order, the first selection entry whose handle equals each group
        /// handle, so the group keeps its fixtures' order positions. First throws if a handle is
        /// missing, and it does so during enumeration, not on call. Each lookup scans the whole
        /// selection.
        /// </summary>
        private IEnumerable<HandleOrderPair<FixtureHandle>> GetOrderPositionsInGroup(
            List<FixtureHandle> group,
            IEnumerable<HandleOrderPair<FixtureHandle>> programmerOrder)
        {
            foreach (FixtureHandle fixtureHandle in @group)
            {
                HandleOrderPair<FixtureHandle> xCoordinate = programmerOrder.First(item => item.Handle == fixtureHandle);
                yield return xCoordinate;
            }
        }

        /// <summary>
        /// Sorts the selection with HandleOrderXYComparer, splits it into parts, and maps each
        /// entry to a FixtureLocation. The computed part position becomes XPosition as a float,
        /// while YPosition keeps the entry's OrderY. The result is lazy and is evaluated only when
        /// the caller enumerates it, as AddRange does in GetFixtureOrderForFan.
        /// </summary>
        internal static IEnumerable<Weltezo.Acw.Titan.FixtureLocation> OrderFixtureSelectionInParts(
            int partCount,
            IEnumerable<HandleOrderPair<FixtureHandle>> programmerOrder)
        {

            HandleOrderXYComparer<HandleOrderPair<FixtureHandle>, FixtureHandle> hovp = new Weltezo.Titan.Controllers.Handles.HandleOrderXYComparer<Weltezo.Titan.Controllers.Handles.HandleOrderPair<Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle>, Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle>();

            IEnumerable<Weltezo.Acw.Titan.FixtureLocation> fanOrder = SplitEnumerableIntoParts(
                partCount,
                programmerOrder.OrderBy(l => l, hovp))
                .Select(
                    h =>
                    new Weltezo.Acw.Titan.FixtureLocation
                        {
                            Id = h.Key.Handle.FixtureId,
                            XPosition = (float)h.Value,
                            YPosition = h.Key.OrderY,
                        });
            return fanOrder;
        }

        /// <summary>
        /// Pairs each item with a position of (itemCount - 1) / partCount, where itemCount counts
        /// items since the last reset. When CalculateExtrasInPart reports an extra for the current
        /// part, the part index advances and the counter resets to 1. The position is computed
        /// before that check, so the triggering item keeps its pre-reset position. partCount must
        /// be non-zero: itemCount % 0 throws DivideByZeroException.
        /// </summary>
        internal static IEnumerable<KeyValuePair<T, double>> SplitEnumerableIntoParts<T>(int partCount, IEnumerable<T> orderedItems)
        {
            int itemCount = 1;
            int currentGroup = 0;

            foreach (T secondaryItem in orderedItems)
            {
                // Example: partCount 2, first item: itemCount 1 gives position 0 and extras 1, and
                // CalculateExtrasInPart(0, 2, 1) returns 1. So the part advances to 1 and the
                // counter resets, yet this item is still yielded with 0.
                double currentPos = (double)(itemCount - 1) / partCount;
                int extrasInGroup = itemCount % partCount;
                if (CalculateExtrasInPart(currentGroup, partCount, extrasInGroup) > 0)
                {
                    currentGroup++;
                    itemCount = 1;
                }
                yield return new KeyValuePair<T, double>(secondaryItem, currentPos);
                itemCount++;
            }
        }

        /// <summary>
        /// Returns 1 if part partIndex of partCount should take one of the extras leftover items,
        /// else 0. Parts nearer the centre qualify first, so extras spread symmetrically outward.
        /// With partCount 1 or less, extras is returned unchanged. Example: 3 parts, 1 extra:
        /// positions are 0, 1, 0 and the cutoff is about 0.444, so only the centre part gets it.
        /// </summary>
        internal static int CalculateExtrasInPart(int partIndex, int partCount, int extras)
        {

            if (partCount <= 1) return extras;
            double groupPosition = CalculateGroupPosition(partIndex, partCount);
            // The spread sets how quickly the cutoff falls as extras grow: the cutoff is 1 with no
            // extras and falls by spread × extras / partCount from there.
            double spread = 2.0 / partCount + 1;

            // With an even number of extras the centre part is skipped so extras pair up on both
            // sides. Example: 3 parts, 2 extras: the centre returns 0, and the ends at position 0
            // meet the cutoff of about -0.111.
            if (DoubleUtil.AreClose(groupPosition, 1) && extras % 2 == 0) return 0;
            bool isOdd = !(extras % 2 == 0);
            bool isEvenPartCount = partCount % 2 == 0;

            bool isGreaterThanHalfParts = partIndex >= partCount / 2;
            // this first condition tests if we are going to nudge a group
            if (isOdd && isEvenPartCount && isGreaterThanHalfParts)
            {
                double nudge = CalculateGroupPosition(1, partCount);
                groupPosition -= (DoubleUtil.IsZero(nudge)) ? 0.1 : nudge;
            }

            double cutOff = (-spread * ((double)extras / partCount) + 1);
            if (groupPosition >= cutOff)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Maps a part index to 0 at both ends and 1 at the centre, linearly; for 5 parts this
        /// gives 0, 0.5, 1, 0.5, 0. partCount 1 would divide by zero, which CalculateExtrasInPart
        /// avoids by returning early.
        /// </summary>
        private static double CalculateGroupPosition(int partIndex, int partCount)
        {
            return (1 - System.Math.Abs((partIndex / (partCount - 1.0)) - 0.5) * 2);
        }

        #endregion

        /// <summary>
        /// Sets midPoint to the handle's one-based position in AllSelectedFixtures divided by the
        /// selection count; for the third of four fixtures this is 3 / 4 = 0.75. A null handle
        /// leaves midPoint unchanged. A handle not in the selection leaves handleIndex at the
        /// count, giving (count + 1) / count.
        /// </summary>
        private void DetermineMidPointFromFixtureHandle(FixtureHandle fixtureHandle)
        {
            if (fixtureHandle != null)
            {
                int handleIndex = 0;
                foreach (FixtureHandle fh in Selection.AllSelectedFixtures)
                {
                    if (fh == fixtureHandle)
                    {
                        break;
                    }
                    handleIndex++;
                }

                this.midPoint = (handleIndex + 1) / (float)Selection.AllSelectedFixtures.Count;
            }
        }

        /// <summary>
        /// Reports the function currently live on the context fixture's last edited control. The
        /// control's attribute group must overlap mask, and its live level must not be off. On
        /// success, function copies that function's values with the range taken from the programmer
        /// level, and paletteId is the live level's playback palette id. A mask of All is replaced
        /// by the fixture's attribute groups in the programmer. On any false return function is
        /// null, paletteId is 0 and mask is untouched.
        /// </summary>
        public bool TryGetLastEditedFixtureFunction(ref AcwRecordMask mask, out FixtureFunction function, out int paletteId)
        {
            function = null;
            paletteId = 0;
            int fixtureControlId = 0;
            if (this.ContextFixture != null && this.ContextFixture.Info != null)
            {
                fixtureControlId = this.ContextFixture.Info.LastEditedFixtureControlId;
            }

            // A control id of 0 means no control has been edited, or there is no context fixture,
            // so the lookup is skipped.
            if (fixtureControlId != 0)
            {
                FixtureControlStateInfo currentFunctionState = null;
                if (this.ContextFixture.Info.ControlMap.TryGetValue(fixtureControlId, out currentFunctionState))
                {
                    if ((currentFunctionState.ControlInfo.Group & mask) != AcwRecordMask.None
                        && !currentFunctionState.ControlInfo.LiveLevel.IsOff())
                    {
                        FixtureControlFunctionInformation currentFunction = null;
                        if (currentFunctionState.Functions.TryGetValue(currentFunctionState.ControlInfo.LiveLevel.FunctionId, out currentFunction))
                        {
                            function = new FixtureFunction();
                            function.SetValues(currentFunction);
                            function.Range = currentFunctionState.ControlInfo.ProgrammerLevel.RangeValue;
                            paletteId = currentFunctionState.ControlInfo.LiveLevel.PaletteIds.PlaybackId;
                            if (mask == AcwRecordMask.All)
                            {
                                mask = this.ContextFixture.Info.AttributeGroupInProgrammer;
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new stream over the function's swatch image data, or null when SwatchId is not
        /// positive or no swatch info is found. The looked-up info is stored on the function, so
        /// later calls reuse it. The caller owns the returned stream.
        /// </summary>
        public Stream GetFixtureFunctionSwatch(FixtureFunction function)
        {
            if (function.SwatchId > 0)
            {
                if (function.SwatchInfo == null)
                {
                    function.SwatchInfo = Fixtures.Swatches.GetInfo(function.SwatchId);
                }

                if (function.SwatchInfo != null)
                {
                    return new MemoryStream(function.SwatchInfo.Swatch.Data);
                }
            }
            return null;
        }

        /// <summary>
        /// Switches all attributes of the selected fixtures on or off in the current programmers
        /// after taking a matching restore point. It then refreshes the attribute groups and makes
        /// the next pick start a new selection.
        /// </summary>
        [MenuAction("OnOffSelectedFixtures", "Off Selected Fixtures")]
        public void OnOffSelectedFixtures(bool on)
        {
            if (on)
            {
                this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOn);
                this.TitanFixtures.SetFixtureOn(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), AcwRecordMask.AllAttributes);
            }
            else
            {
                this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOff);
                this.TitanFixtures.SetFixtureOff(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), AcwRecordMask.AllAttributes);
            }

            this.RefreshAttributeGroupsWithContextFixture();
            this.Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Like OnOffSelectedFixtures but limited to the attribute groups chosen under OnOffMaskId
        /// in the mask editor. It annotates the action as On or Off, and it does not refresh
        /// attribute groups or reset the selection.
        /// </summary>
        [MenuAction("OnOffFixtureControls", "{0} Fixture Attributes")]
        public void OnOffFixtureControls(bool on)
        {
            AcwRecordMask fixtureControlsMask = this.maskEditor.GetAcwAttributeMask(FixtureEditor.OnOffMaskId);

            if (on)
            {
                ActionScript.AnnotateContextDescription("On");

                this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOn);
                this.TitanFixtures.SetFixtureOn(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), fixtureControlsMask);
            }
            else
            {
                ActionScript.AnnotateContextDescription("Off");

                this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOff);
                this.TitanFixtures.SetFixtureOff(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), fixtureControlsMask);
            }
        }

        [MenuAction("SetControlOff", typeof(IntHandler), null)]
        public void SetSelectedFixturesControlOff(int controlId)
        {
            this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOff);
            this.TitanFixtures.SetFixtureControlOff(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), controlId, true);
        }

        /// <summary>
        /// Builds the attribute group control menu with a label format whose second line reads On
        /// or Off; MenuMove.Stay is passed for every item.
        /// </summary>
        [MenuAction("CurrentOnOffAttributes", typeof(MenuItemsBolleanHandler), null)]
        public List<MenuItem> CurrentOnOffAttributes(bool on)
        {
            if (on)
            {
                return this.CurrentAttributeGroupControls("{0} {1}\nOn", MenuMove.Stay);
            }
            return this.CurrentAttributeGroupControls("{0} {1}\nOff", MenuMove.Stay);
        }

        /// <summary>
        /// Only AttributeMenuItem entries are handled, and only their first attribute is switched;
        /// any other item is ignored.
        /// </summary>
        [MenuAction("OnOffAttributeSelected", "{0} Attribute")]
        public void OnOffAttributeSelected(MenuItem item, bool on)
        {
            if (item is AttributeMenuItem)
            {
                IFixtureAttribute attribute = ((AttributeMenuItem)item).Attributes[0];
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

        /// <summary>
        /// Switches the attribute off in the element chosen by WheelsControlAttribute. Level
        /// switches the control off for the selected fixtures and sets the attribute's flags to
        /// match. Fade or Delay sends an off-time for every selected fixture in a single
        /// SetCueAttributeTimes call, then marks the local attribute time as off-time. The restore
        /// point is taken before the switch, so it is created even if no case matches.
        /// </summary>
        private void OffAttributeSelected(IFixtureAttribute attribute)
        {
            this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOff);
            List<AttributeTimes> times = new List<AttributeTimes>();

            switch (this.WheelsControlAttribute)
            {
                case AttributeElement.Level:
                    this.TitanFixtures.SetFixtureControlOff(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), attribute.ControlId, true);
                    attribute.LevelOff = true;
                    attribute.LevelOn = false;
                    break;
                case AttributeElement.Fade:
                    foreach (int fixtureId in this.Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes time = new AttributeTimes(this.Programmers.CurrentProgrammerIds, fixtureId, attribute.ControlId);
                        // With no existing fade the off value AcwTimeSpan.Off is sent. Otherwise
                        // the existing time, or zero when it has no value, is sent with OffTime
                        // usage.
                        AcwTimeSpan fadeValue = attribute.Fade == null
                                ? AcwTimeSpan.Off
                                : new AcwTimeSpan(AcwTimeUsage.OffTime, attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : System.TimeSpan.Zero);

                        time.Fade = new AttributeTime(fadeValue);
                        times.Add(time);
                    }

                    this.CueLibrary.SetCueAttributeTimes(
                        this.Session.CreateToken(),
                        times,
                        this.Programmers.ABOutputStream,
                        this.Session.ClientId);

                    // Mirrors the sent change on the attribute itself so the displayed fade shows
                    // off-time usage while keeping its time value.
                    if (attribute.Fade != null)
                    {
                        attribute.Fade.Time = new AcwTimeSpan(
                            AcwTimeUsage.OffTime,
                            attribute.Fade.Time.HasValue
                                ? attribute.Fade.Time.TimeValue
                                : System.TimeSpan.Zero);
                    }
                    else
                    {
                        attribute.Fade = new AttributeTime(AcwTimeUsage.OffTime);
                    }
                    break;
                case AttributeElement.Delay:
                    foreach (int fixtureId in this.Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes time = new AttributeTimes(this.Programmers.CurrentProgrammerIds, fixtureId, attribute.ControlId);
                        AcwTimeSpan delayValue = attribute.Delay == null
                                ? AcwTimeSpan.Off
                                : new AcwTimeSpan(AcwTimeUsage.OffTime, attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : System.TimeSpan.Zero);
                        time.Delay = new AttributeTime(delayValue);
                        times.Add(time);
                    }

                    this.CueLibrary.SetCueAttributeTimes(
                        this.Session.CreateToken("Switch Off Delay"),
                        times,
                        this.Programmers.ABOutputStream,
                        this.Session.ClientId);

                    if (attribute.Delay != null)
                    {
                        attribute.Delay.Time = new AcwTimeSpan(
                            AcwTimeUsage.OffTime,
                            attribute.Delay.Time.HasValue
                                ? attribute.Delay.Time.TimeValue
                                : System.TimeSpan.Zero);
                    }
                    else
                    {
                        attribute.Delay = new AttributeTime(AcwTimeUsage.OffTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of OffAttributeSelected for switching on. It switches the control on for Level,
        /// or sends OnTime usage for Fade and Delay, and updates the attribute's flags or times to
        /// match.
        /// </summary>
        private void OnAttributeSelected(IFixtureAttribute attribute)
        {
            this.history.CreateRestorePoint(AcwRestoreType.TurnFixtureOn);
            List<AttributeTimes> times = new List<AttributeTimes>();

            switch (this.WheelsControlAttribute)
            {
                case AttributeElement.Level:
                    this.TitanFixtures.SetFixtureControlOn(this.Programmers.CurrentProgrammerIds, this.Selection.GetSelectedFixtureIds(), attribute.ControlId, true);
                    attribute.LevelOff = false;
                    attribute.LevelOn = true;
                    break;
                case AttributeElement.Fade:
                    foreach (int fixtureId in this.Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes time = new AttributeTimes(this.Programmers.CurrentProgrammerIds, fixtureId, attribute.ControlId);
                        AcwTimeSpan fadeValue = attribute.Fade == null
                            ? AcwTimeSpan.Off
                            : new AcwTimeSpan(AcwTimeUsage.OnTime, attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : System.TimeSpan.Zero);
                        time.Fade = new AttributeTime(fadeValue);
                        times.Add(time);
                    }

                    this.CueLibrary.SetCueAttributeTimes(
                        this.Session.CreateToken("Switch On Fade"),
                        times,
                        this.Programmers.ABOutputStream,
                        this.Session.ClientId);

                    if (attribute.Fade != null)
                    {
                        attribute.Fade.Time = new AcwTimeSpan(
                            AcwTimeUsage.OnTime,
                            attribute.Fade.Time.HasValue
                                ? attribute.Fade.Time.TimeValue
                                : System.TimeSpan.Zero);
                    }
                    else
                    {
                        attribute.Fade = new AttributeTime(AcwTimeUsage.OnTime);
                    }
                    break;
                case AttributeElement.Delay:
                    foreach (int fixtureId in this.Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes time = new AttributeTimes(this.Programmers.CurrentProgrammerIds, fixtureId, attribute.ControlId);
                        AcwTimeSpan delayValue = attribute.Delay == null
                            ? AcwTimeSpan.Off
                            : new AcwTimeSpan(AcwTimeUsage.OnTime, attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : System.TimeSpan.Zero);
                        time.Delay = new AttributeTime(delayValue);
                        times.Add(time);
                    }

                    this.CueLibrary.SetCueAttributeTimes(
                        this.Session.CreateToken("Switch On Delay"),
                        times,
                        this.Programmers.ABOutputStream,
                        this.Session.ClientId);

                    if (attribute.Delay != null)
                    {
                        attribute.Delay.Time = new AcwTimeSpan(
                            AcwTimeUsage.OnTime,
                            attribute.Delay.Time.HasValue
                                ? attribute.Delay.Time.TimeValue
                                : System.TimeSpan.Zero);
                    }
                    else
                    {
                        attribute.Delay = new AttributeTime(AcwTimeUsage.OnTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// Lists every control held in the current programmers within ClearMask as a menu item
        /// named after the control, with the control id in Tag; with no TitanProgrammers the list
        /// is empty.
        /// </summary>
        [MenuAction("InProgrammerControls", typeof(MenuItemsHandler))]
        public List<MenuItem> InProgrammerControls()
        {
            List<MenuItem> result = new List<MenuItem>();
            if (this.TitanProgrammers != null)
            {
                List<FixtureControlInformation> controls = this.TitanProgrammers.GetAllControlsInProgrammer(ClearMask, Programmers.CurrentProgrammerIds);
                foreach (FixtureControlInformation control in controls)
                {
                    MenuItem menuItem = new MenuItem(control.Name, control.Name, control.Name);
                    menuItem.Tag = control.Id;
                    result.Add(menuItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the selected attribute in a bank forward by pageStride, or reselects it when
        /// moveNext is false. Past the end it wraps to index 0 and, if rollBanks, moves to the next
        /// bank with index 0 there. Example: 10 attributes, current index 8, stride 4: 12 wraps to
        /// 0. If the current index is already 0 and the wrap lands on 0, nothing changes unless the
        /// bank rolls.
        /// </summary>
        public void CycleAttributeBank(AttributeBankNames bankId, int pageStride, bool moveNext, bool rollBanks)
        {
            bool pageFound = false;
            bool resetToNextGroup = false;
            int newIndex = 0;
            AttributeGroup group;
            if (this.ContextAttributeGroups.TryGetValue(bankId, out group))
            {
                AttributeBankNames currentAttributeBankName = bankId;
                int currentAttributeIndex = group.FindIndexByAttributeId(this.SelectedAttributeWithinGroup[currentAttributeBankName]);
                newIndex = currentAttributeIndex;

                if (moveNext)
                {
                    newIndex += pageStride;
                }

                if (newIndex >= group.Count)
                {
                    newIndex = 0;
                    resetToNextGroup = rollBanks;
                }

                // Without moveNext the current attribute is reselected, so the bank is refreshed
                // even though the index is unchanged.
                if (newIndex != currentAttributeIndex || !moveNext)
                {
                    pageFound = true;
                }
            }
            else
            {
                // A bank missing from the context groups can only be left by rolling; with
                // rollBanks false nothing happens.
                resetToNextGroup = rollBanks;
            }

            if (resetToNextGroup)
            {
                AttributeBankNames nextAttributeBankName = AttributeGroup.CycleBankWithinIpcgbesGroups(bankId);
                AttributeGroup newGroup;
                // The roll only happens if a different bank exists in the context groups.
                // Otherwise pageFound keeps its earlier value, so a wrap still lands on index 0 of
                // the current bank.
                if (nextAttributeBankName != bankId && this.ContextAttributeGroups.TryGetValue(nextAttributeBankName, out newGroup))
                {
                    this.SelectedAttributeBank = nextAttributeBankName;
                    bankId = nextAttributeBankName;
                    group = newGroup;
                    pageFound = true;
                }
            }

            if (pageFound)
            {
                // A restore point is forced for the next change before the selected attribute is
                // stored and the bank display is rebuilt.
                this.ForceCreateRestorePoint = true;
                this.SelectedAttributeWithinGroup[bankId] = group.Values[newIndex].AttributeId;
                this.UpdateAttributeBank();
            }
        }
    }
}
