/*
 * Implements the fixture editor's programmer commands: switching an attribute's level, fade or
 * delay off and on, aligning, locating, flipping pan and tilt, copying offsets into fixtures, and
 * highlighting. Many commands follow the same path. They take a restore point in history, read
 * fixture ids or locations from Selection, call TitanFixtures, TitanProgrammers, Fixtures or
 * CueLibrary with Programmers.CurrentProgrammerIds and Session.ClientId, then set
 * Selection.StartNewSelection. Masks are read from maskEditor by mask id each time a command runs.
 * Highlight state is shared through highlightFixtureIds, which Highlight and ClearHighlight update
 * alongside their TitanFixtures calls.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.General.Utilities;
using System.ServiceModel;
using Weltezo.Personality;
using Wintellect.PowerCollections;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan.Clients;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        #region Fixture Attribute Commands
        /// <summary>
        /// Takes a restore point first, then switches off whichever element WheelsControlAttribute
        /// names; any other element leaves only the restore point behind. Level goes to
        /// TitanFixtures for the whole selection in one call. Fade and Delay build one
        /// AttributeTimes entry per selected fixture, send them all in a single
        /// SetCueAttributeTimes call, and then update the local attribute to match.
        /// </summary>
        private void OffAttributeSelected(IFixtureAttribute attribute)
        {
            bool setToOff = true;

            history.CreateRestorePoint(AcwRestoreType.OffAttribute);

            List<AttributeTimes> attributeTimes = new List<AttributeTimes>();

            switch (WheelsControlAttribute)
            {
                default:
                    break;
                case AttributeElement.Level:
                    TitanFixtures.SetFixtureControlOff(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), attribute.ControlId, setToOff);
                    attribute.LevelOff = true;
                    attribute.LevelOn = false;
                    break;
                case AttributeElement.Fade:
                    foreach (var i in Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes att = new AttributeTimes(Programmers.CurrentProgrammerIds, i, attribute.ControlId);
                        // With no fade on the attribute, AcwTimeSpan.Off is sent. Otherwise the
                        // existing time is kept but marked Off, so a 2 second fade is sent as Off
                        // with 2 seconds. A fade whose Time has no value is sent with zero.
                        AcwTimeSpan fadeSpan = (attribute.Fade == null) ? AcwTimeSpan.Off : new AcwTimeSpan(AcwTimeUsage.Off, attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : TimeSpan.Zero);
                        att.Fade = new AttributeTime(fadeSpan);
                       
                        attributeTimes.Add(att);
                    }

                    CueLibrary.SetCueAttributeTimes(Session.CreateToken(), attributeTimes, Programmers.ABOutputStream, Session.ClientId);// mark transaction, attribute fade added
                    // Copies the sent value into the local attribute so it shows the fade as Off;
                    // a missing Fade is created as an Off AttributeTime.
                    if (attribute.Fade != null)
                    {
                        attribute.Fade.Time = new AcwTimeSpan(AcwTimeUsage.Off, (attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : TimeSpan.Zero));
                    }
                    else
                    {
                        attribute.Fade = new AttributeTime(AcwTimeUsage.Off);
                    }

                    
                    break;
                case AttributeElement.Delay:
                    foreach (var i in Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes att = new AttributeTimes(Programmers.CurrentProgrammerIds, i, attribute.ControlId);
                        // Same rule as the fade case: a missing delay sends AcwTimeSpan.Off,
                        // otherwise the delay time is kept and marked Off, with zero when Time has
                        // no value.
                        AcwTimeSpan delaySpan = (attribute.Delay == null) ? AcwTimeSpan.Off : new AcwTimeSpan(AcwTimeUsage.Off, attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : TimeSpan.Zero);
                        att.Delay = new AttributeTime(delaySpan);
                      
                        attributeTimes.Add(att);
                    }

                    CueLibrary.SetCueAttributeTimes(Session.CreateToken("Switch Off Delay"), attributeTimes, Programmers.ABOutputStream,Session.ClientId);// mark transaction, attribute delay added
                    // Keeps the local attribute's delay in step with the value just sent, creating
                    // an Off delay when none existed.
                    if (attribute.Delay != null)
                    {
                        attribute.Delay.Time = new AcwTimeSpan(AcwTimeUsage.Off, (attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : TimeSpan.Zero));
                    }
                    else
                    {
                        attribute.Delay = new AttributeTime(AcwTimeUsage.Off);
                    }

                    break;
            }
        }

        /// <summary>
        /// Mirrors OffAttributeSelected with the same restore point, switch and per-fixture
        /// batching, but marks the level, fade or delay On instead of Off.
        /// </summary>
        private void OnAttributeSelected(IFixtureAttribute attribute)
        {
            bool setToOn = true;

            history.CreateRestorePoint(AcwRestoreType.OnAttribute);

            List<AttributeTimes> attributeTimes = new List<AttributeTimes>();

            switch (WheelsControlAttribute)
            {
                default:
                    break;
                case AttributeElement.Level:
                    TitanFixtures.SetFixtureControlOn(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), attribute.ControlId, setToOn);
                    attribute.LevelOff = false;
                    attribute.LevelOn = true;
                    break;
                case AttributeElement.Fade:
                    foreach (var i in Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes att = new AttributeTimes(Programmers.CurrentProgrammerIds, i, attribute.ControlId);
                        // A missing fade is sent as On with zero time; an existing fade keeps its
                        // time, so an Off 3 second fade is sent as On with 3 seconds.
                        AcwTimeSpan fadeSpan = (attribute.Fade == null) ? new AcwTimeSpan(AcwTimeUsage.On, TimeSpan.Zero) : new AcwTimeSpan(AcwTimeUsage.On, attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : TimeSpan.Zero);
                        att.Fade = new AttributeTime(fadeSpan);
                      
                        attributeTimes.Add(att);
                    }

                    CueLibrary.SetCueAttributeTimes(Session.CreateToken("Switch On Fade"), attributeTimes, Programmers.ABOutputStream,Session.ClientId);// mark transaction, attribute fade added
                    // Updates the local fade to On while keeping its time, or creates an On fade
                    // when none existed.
                    if (attribute.Fade != null)
                    {
                        attribute.Fade.Time = new AcwTimeSpan(AcwTimeUsage.On, (attribute.Fade.Time.HasValue ? attribute.Fade.Time.TimeValue : TimeSpan.Zero));
                    }
                    else
                    {
                        attribute.Fade = new AttributeTime(AcwTimeUsage.On);
                    }
                    
                    break;
                case AttributeElement.Delay:
                    foreach (var i in Selection.GetSelectedFixtureIds())
                    {
                        AttributeTimes att = new AttributeTimes(Programmers.CurrentProgrammerIds, i, attribute.ControlId);
                        // A missing delay is sent as AcwTimeSpan.Off; an existing delay keeps its
                        // time and is marked On, with zero when Time has no value.
                        AcwTimeSpan delaySpan = (attribute.Delay == null) ? AcwTimeSpan.Off : new AcwTimeSpan(AcwTimeUsage.On, attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : TimeSpan.Zero);
                        att.Delay = new AttributeTime(delaySpan);
                     
                        attributeTimes.Add(att);
                    }

                    CueLibrary.SetCueAttributeTimes(Session.CreateToken("Switch On Delay"), attributeTimes, Programmers.ABOutputStream,Session.ClientId);// mark transaction, attribute delay added
                    // Updates the local delay to On while keeping its time, or creates an On delay
                    // when none existed.
                    if (attribute.Delay != null)
                    {
                        attribute.Delay.Time = new AcwTimeSpan(AcwTimeUsage.On, (attribute.Delay.Time.HasValue ? attribute.Delay.Time.TimeValue : TimeSpan.Zero));
                    }
                    else
                    {
                        attribute.Delay = new AttributeTime(AcwTimeUsage.On);
                    }

                    break;
            }
        }
        #endregion

        #region Align
        /// <summary>
        /// Supplies the reference locations that Align passes to AlignFixtures, while the main
        /// Selection supplies the fixtures to adjust.
        /// </summary>
        protected FixtureSelectionEditor AlignSelection { get; set; }

        /// <summary>
        /// Gets or sets if the attribute mask should be cleared on align.
        /// </summary>
        public bool ClearAlignMask
        {
            // These Align properties forward reads and writes to the Value of their backing holder
            // objects rather than to plain fields.
            get { return clearAlignMask.Value; }
            set { clearAlignMask.Value = value; }
        }

        /// <summary>
        /// Gets or sets the mode of Align.
        /// </summary>
        public AlignMode AlignMode
        {
            get { return alignMode.Value; }
            set { alignMode.Value = value; }
        }

        /// <summary>
        /// Gets or sets if Align should add all controls to the programmer.
        /// </summary>
        public bool AlignAddAllToProgrammer
        {
            get { return alignAddAllToProgrammer.Value; }
            set { alignAddAllToProgrammer.Value = value; }
        }

        /// <summary>
        /// Gets or sets if Align should copy palette refs.
        /// </summary>
        public bool AlignCopyPaletteReferences
        {
            get { return alignCopyPaletteReferences.Value; }
            set { alignCopyPaletteReferences.Value = value; }
        }

        [MenuAction("Align", "Align Fixtures")]
        public void Align()
        {
            // Builds AlignOptions from the Align mask in maskEditor and the Align properties. Both
            // location lists come from the pattern-filtered handle order, each entry carrying the
            // fixture id with its OrderX and OrderY grid position.
            AlignOptions options = new AlignOptions();

            options.Mask = maskEditor.GetAcwAttributeMask(AlignMaskId);
            options.Mode = AlignMode;
            options.AddAllToProgrammer = AlignAddAllToProgrammer;
            options.CopyPaletteReferences = AlignCopyPaletteReferences;

            List<AcwFixtureLocation> refLocations = AlignSelection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation(item.Handle.FixtureId, item.OrderX, item.OrderY)).ToList();
            List<AcwFixtureLocation> adjustLocations = Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation(item.Handle.FixtureId, item.OrderX, item.OrderY)).ToList();

            // Both lists must be non-empty. Otherwise nothing happens: no restore point is taken
            // and the attribute bank and groups are not refreshed.
            if (refLocations.Count > 0 && adjustLocations.Count > 0)
            {
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeAlign); // create restore point next
                TitanFixtures.AlignFixtures(Programmers.CurrentProgrammerIds, refLocations, adjustLocations, options,Session.ClientId);// mark transaction, align
                Selection.StartNewSelection = true;

                UpdateAttributeBank();
                RefreshAttributeGroups();
            }
        }

        [MenuAction("AlignSelectedFixturesControls", "Align Attributes")]
        public void AlignSelectedFixturesControls(IEnumerable<int> controlIds)
        {
            // Uses fixed options instead of the Align properties: Position mask, the given control
            // ids, Repeat mode, no add-all, and palette references copied.
            AlignOptions options = new AlignOptions();

            options.Mask = AcwRecordMask.Position; // positions only
            options.ControlIds = controlIds;
            options.Mode = AlignMode.Repeat;
            options.AddAllToProgrammer = false;
            options.CopyPaletteReferences = true; // copy palette refs only

            // The context fixture is the only reference, placed at grid position 0,0.
            List<AcwFixtureLocation> newPosition = new List<AcwFixtureLocation>{ new AcwFixtureLocation(Selection.ContextFixtureId, 0, 0) };
            List<AcwFixtureLocation> adjustLocations = Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation(item.Handle.FixtureId, item.OrderX, item.OrderY)).ToList();

            // newPosition always holds exactly one entry, so only an empty pattern-filtered
            // selection skips the align.
            if (newPosition.Count > 0 && adjustLocations.Count > 0)
            {
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeAlign);
                TitanFixtures.AlignFixtures(Programmers.CurrentProgrammerIds, newPosition, adjustLocations, options, Session.ClientId);
                Selection.StartNewSelection = true;
            }
        }

        #endregion

        #region Clear

        /// <summary>
        /// Reads the "Clear" mask from maskEditor on each access, so callers get the mask as it is
        /// set at that moment.
        /// </summary>
        private AcwRecordMask ClearMask
        {
            get
            {
                return maskEditor.GetAcwAttributeMask("Clear");
            }
        }

        [MenuAction("InProgrammerControls", typeof(MenuItemsHandler))]
        public List<MenuItem> InProgrammerControls()
        {
            // Builds one menu item per control that the current programmers hold under the Clear
            // mask. Each item shows the control name and carries the control id in Tag. When
            // TitanProgrammers is null, the list is returned empty.
            List<MenuItem> items = new List<MenuItem>();

            if (TitanProgrammers != null)
            {
                foreach (var control in TitanProgrammers.GetAllControlsInProgrammer(ClearMask, Programmers.CurrentProgrammerIds))
                {
                    MenuItem item = new MenuItem(control.Name, control.Name, control.Name);
                    item.Tag = control.Id;
                    items.Add(item);
                }
            }

            return items;         
        }
        #endregion

        #region Attribute Banks
        /// <summary>
        /// Moves the selected attribute within a bank by pages of pageStride entries, and can roll
        /// over to another bank when the end is passed. pageStride is used as a divisor, so it must
        /// not be zero.
        /// </summary>
        public void CycleAttributeBank(AttributeBankNames bankId, int pageStride, bool moveNext, bool rollBanks, bool forceUpdate = false)
        {
            bool needToChangeBank = false;
            bool needToChangeGroup = false;
            int newIndex = 0;

            AttributeGroup bankGroup;
            if (ContextAttributeGroups.TryGetValue(bankId, out bankGroup))
            {
                int currentIndex = bankGroup.FindIndexByAttributeId(SelectedAttributeWithinGroup[bankId]);

                // Rounds down to the start of the current page. With pageStride 4 and currentIndex
                // 6, newIndex is 4, or 8 when moveNext is set.
                newIndex = (currentIndex / pageStride) * pageStride;

                if (moveNext)
                {
                    newIndex += pageStride;
                }

                // Moving past the end wraps to the first entry. With 8 entries, index 8 becomes 0
                // and rollBanks decides whether to try another bank.
                if (newIndex >= bankGroup.Count)
                {
                    newIndex = 0;
                    needToChangeGroup = rollBanks;
                }

                // With moveNext false this snaps to the page start, so index 6 goes to 4. At a
                // page start nothing changes unless forceUpdate is set.
                if (newIndex != currentIndex || forceUpdate)
                {
                    needToChangeBank = true;
                }
            }
            else
            {
                // A bank with no group in ContextAttributeGroups can only move by rolling to
                // another bank.
                needToChangeGroup = rollBanks;
            }

            if (needToChangeGroup)
            {
                AttributeBankNames newBankId = AttributeGroup.CycleBankWithinIpcgbesGroups(bankId);

                AttributeGroup newBankGroup;

                // The new bank is used only if it differs and has a group. Otherwise the earlier
                // decision stands, so a wrap stays in the old bank at index 0.
                if(newBankId != bankId && ContextAttributeGroups.TryGetValue(newBankId, out newBankGroup))
                {
                    SelectedAttributeBank = newBankId;
                    bankId = newBankId;
                    bankGroup = newBankGroup;
                    newIndex = 0;
                    needToChangeBank = true;
                }
            }

            if (needToChangeBank)
            {
                ForceCreateRestorePoint = true;
                // Stores the chosen entry's AttributeId as the bank's selection, then calls
                // UpdateAttributeBank so it works from that entry.
                string newAttributeId = bankGroup.Values[newIndex].AttributeId;

                SelectedAttributeWithinGroup[bankId] = newAttributeId;

                UpdateAttributeBank();
            }
        }
        #endregion

        #region Locate
        [MenuAction("LocateSelectedFixtures", "Locate")]
        public void LocateSelectedFixtures(bool allAttributes)
        {
            // Uses the Locate mask from maskEditor, which is replaced by every attribute group
            // when allAttributes is true.
            AcwRecordMask attributeMask = maskEditor.GetAcwAttributeMask(LocateMaskId);

            if (allAttributes)
            {
                attributeMask = (AcwRecordMask.Intensity | AcwRecordMask.Colour | AcwRecordMask.Position | AcwRecordMask.Beam | AcwRecordMask.Gobo | AcwRecordMask.Effect | AcwRecordMask.AllAttributes | AcwRecordMask.FX);
            }

            history.CreateRestorePoint(AcwRestoreType.RestoreTypeLocate);

            // Passes fixture locations rather than ids, with AcwLocateMode.White.
            TitanProgrammers.LocateFixtures(Session.ClientId, Selection.GetFixtureLocations(), attributeMask, AcwLocateMode.White, Programmers.CurrentProgrammerIds);
            Selection.StartNewSelection = true;
        }

        [MenuAction("LocateBlack", "Locate Black")]
        public void LocateBlack()
        {
            // Locates only intensity and colour in Black mode and ignores the Locate mask.
            history.CreateRestorePoint(AcwRestoreType.RestoreTypeLocate);

            TitanProgrammers.LocateFixtures(Session.ClientId,
                                            Selection.GetFixtureLocations(),
                                            AcwRecordMask.Intensity | AcwRecordMask.Colour, AcwLocateMode.Black, Programmers.CurrentProgrammerIds);
            Selection.StartNewSelection = true;
        }

        [MenuAction("LocateSelectedFixturesDimmer", "Locate Dimmer")]
        public void LocateSelectedFixturesDimmer()
        {
            // Passes the single control id 16 to LocateSelectedFixturesControls, so this command
            // shares that method's restore point and selection handling.
            LocateSelectedFixturesControls(16.ToEnumerable());
        }

        [MenuAction("LocateSelectedFixturesControls", "Locate Attributes")]
        public void LocateSelectedFixturesControls(IEnumerable<int> controlIds)
        {
            // Locates just the listed controls; controlIds is enumerated once into a list for the
            // call.
            history.CreateRestorePoint(AcwRestoreType.RestoreTypeLocate);

            TitanProgrammers.LocateFixtureControls(Session.ClientId, Selection.GetFixtureLocations(),
                                                            controlIds.ToList(), Programmers.CurrentProgrammerIds);
            Selection.StartNewSelection = true;
        }

        [MenuAction("LocateShapeFixturesDimmer", typeof(IntHandler))]
        public void LocateShapeFixturesDimmer(int shapeId)
        {
            // Locates by shape id rather than by the current selection, and no restore point is
            // taken before the call.
            TitanProgrammers.LocateShapeFixturesDimmer(shapeId, Programmers.CurrentProgrammerIds, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        [MenuAction("GuessLocateShared", typeof(StringHandler))]
        public void GuessLocateShared(string isSharedPropertyId)
        {
            // Asks which palette mode a full-attribute record would use, then stores true in the
            // given property unless that mode is Local.
            AcwPaletteMode mode = TitanProgrammers.GuessRecordPaletteMode(AcwRecordMask.Intensity|AcwRecordMask.Colour|AcwRecordMask.Position|AcwRecordMask.Beam|AcwRecordMask.Gobo|AcwRecordMask.Effect|AcwRecordMask.AllAttributes|AcwRecordMask.FX, AcwRecordMask.None, AcwRecordMask.None, Programmers.CurrentProgrammerIds);
            Provider.SetProperty(isSharedPropertyId, !(mode == AcwPaletteMode.Local));
        }

        [MenuAction("RecordLocateState", "Record Locate")]
        public void RecordLocateState(bool shared)
        {
            // Records the locate state with every attribute group and no second mask; shared is
            // passed through unchanged.
            TitanProgrammers.RecordLocate(Session.CreateToken(),
                                          Weltezo.Acw.Titan.AcwRecordMask.Intensity | Weltezo.Acw.Titan.AcwRecordMask.Colour | Weltezo.Acw.Titan.AcwRecordMask.Position | Weltezo.Acw.Titan.AcwRecordMask.Beam | Weltezo.Acw.Titan.AcwRecordMask.Gobo | Weltezo.Acw.Titan.AcwRecordMask.Effect | Weltezo.Acw.Titan.AcwRecordMask.AllAttributes | Weltezo.Acw.Titan.AcwRecordMask.FX,
                                          Weltezo.Acw.Titan.AcwRecordMask.None,
                                          shared, Programmers.CurrentProgrammerIds, Session.ClientId);
        }

        [MenuAction("RecordReleaseState", "Record Release")]
        public void RecordReleaseState(bool shared)
        {
            // Same masks and arguments as RecordLocateState, but records the release state.
            TitanProgrammers.RecordRelease(Session.CreateToken(),
                                            Weltezo.Acw.Titan.AcwRecordMask.Intensity | Weltezo.Acw.Titan.AcwRecordMask.Colour | Weltezo.Acw.Titan.AcwRecordMask.Position | Weltezo.Acw.Titan.AcwRecordMask.Beam | Weltezo.Acw.Titan.AcwRecordMask.Gobo | Weltezo.Acw.Titan.AcwRecordMask.Effect | Weltezo.Acw.Titan.AcwRecordMask.AllAttributes | Weltezo.Acw.Titan.AcwRecordMask.FX,
                                            Weltezo.Acw.Titan.AcwRecordMask.None,
                                            shared, Programmers.CurrentProgrammerIds, Session.ClientId);
        }
        #endregion

        #region Flip Pan and Tilt

        [MenuAction("FlipPanTilt", "Flip Pan and Tilt")]
        public void FlipPanTilt()
        {
            // Takes a Flip restore point before flipping, so the change is made to the selected
            // fixture ids after the restore point exists.
            history.CreateRestorePoint(AcwRestoreType.RestoreTypeFlip);
            TitanFixtures.FlipPanAndTilt(Session.ClientId, Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds());// mark transaction, flip pan and tilt
            Selection.StartNewSelection = true;
        }

        #endregion

        #region Update Offset From Locate/Release
        [MenuAction("UpdateOffsetFromLocate", typeof(VoidHandler))]
        public void UpdateOffsetFromLocate()
        {
            // Collects the TitanId of every handle in AllSelectedFixtures and asks Fixtures to set
            // their offsets from the locate state; no restore point is taken.
            List<int> fixtureIds = Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();

            Fixtures.SetOffsetsToCurrentFromLocate(Programmers.CurrentProgrammerIds, fixtureIds);
            Selection.StartNewSelection = true;
        }

        [MenuAction("UpdateOffsetFromRelease", typeof(VoidHandler))]
        public void UpdateOffsetFromRelease()
        {
            List<int> fixtureIds = Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();

            // Same as UpdateOffsetFromLocate but uses the release state.
            Fixtures.SetOffsetsToCurrentFromRelease(Programmers.CurrentProgrammerIds, fixtureIds);
            Selection.StartNewSelection = true;
        }
        #endregion

        #region Highlight

        /// <summary>
        /// Toggles the highlight command on and off - affects all fixtures.
        /// </summary>
        public bool HighlightEnabled
        {
            // Reads and writes go through the highlight holder; ToggleHighlight depends on a
            // change here reaching HighlightStateChanged.
            get { return highlight.Value; }
            set { highlight.Value = value; }
        }

        [MenuAction("ShowHighlightOrientation")]
        public void ShowHighlightOrientation()
        {
            // Stores the flag that later Highlight calls pass to HighlightLowlight; the highlight
            // is redrawn only when highlight is on.
            showHighlightOrientation = true;

            if (HighlightEnabled)
            {
                UpdateHighlight();
            }
        }

        [MenuAction("HideHighlightOrientation")]
        public void HideHighlightOrientation()
        {
            showHighlightOrientation = false;

            if (HighlightEnabled)
            {
                UpdateHighlight();
            }
        }

        [MenuPropertyChanged("Highlight")]
        private void HighlightStateChanged(object sender, EventArgs e)
        {
            // Turning highlight on highlights the current selection, and turning it off clears
            // every tracked fixture.
            if (HighlightEnabled)
            {
                UpdateHighlight();
            }
            else
            {
                ClearHighlight();
            }
        }

        [MenuAction("ToggleHighlight", typeof(VoidHandler))]
        public void ToggleHighlight()
        {
            // toggle highlight property, handled in the HighlightStateChanged method call
            HighlightEnabled = !HighlightEnabled;
        }

        [MenuAction("StoreHighlightState", typeof(VoidHandler))]
        public void StoreHighlightState()
        {
            // Stores the highlight state of the selected fixtures under the Highlight mask, with
            // no second mask.
            AcwRecordMask maskFromDisplay = maskEditor.GetAcwAttributeMask(FixtureEditor.HighlightMaskId);
            TitanFixtures.StoreHighlightState(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), maskFromDisplay, AcwRecordMask.None, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        [MenuAction("StoreLowlightState", typeof(VoidHandler))]
        public void StoreLowlightState()
        {
            // Same as StoreHighlightState, including the Highlight mask, but stores the lowlight
            // state.
            AcwRecordMask maskFromDisplay = maskEditor.GetAcwAttributeMask(FixtureEditor.HighlightMaskId);
            TitanFixtures.StoreLowlightState(Programmers.CurrentProgrammerIds, Selection.GetSelectedFixtureIds(), maskFromDisplay, AcwRecordMask.None, Session.ClientId);
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Highlights the specified list of fixtures, clearing any previously highlighted fixtures.
        /// </summary>
        /// <param name="selectedFixtureIds">Selected fixture ids to not clear.</param>
        /// <param name="newHighlightFixtureIds">The fixture ids to highlight.</param>
        public void Highlight(List<int> selectedFixtureIds, IEnumerable<int> newHighlightFixtureIds)
        {
            // clear list of previous highlighted fixtures
            HashSet<int> toBeCleared = new HashSet<int>(highlightFixtureIds);
            
            // don't clear already selected previously highlighted fixtures
            foreach (int i in selectedFixtureIds)
            {
                // Previously highlighted {1,2,3} with selected {2} leaves {1,3} to clear, so
                // fixture 2 is not cleared before the new highlight is sent.
                toBeCleared.Remove(i);
            }

            ClearHighlight(toBeCleared);

            // HighlightLowlight receives the new highlight ids and the selected ids, together with
            // the blind state and the orientation flag.
            TitanFixtures.HighlightLowlight(new List<int>(newHighlightFixtureIds), selectedFixtureIds, Programmers.BlindActive, showHighlightOrientation, Session.ClientId);
            // Adds the selected ids to the tracked set, which the next Highlight or ClearHighlight
            // uses to decide what to clear.
            highlightFixtureIds.AddMany(selectedFixtureIds);
        }

        public void ClearHighlight()
        {
            // Clears every tracked fixture, then empties the tracked set.
            ClearHighlight(highlightFixtureIds);

            highlightFixtureIds.Clear();
        }

        public void ClearHighlight(ICollection<int> fixtureIds)
        {
            // An empty collection sends nothing to TitanFixtures and leaves the tracked set
            // unchanged.
            if (fixtureIds.Count > 0)
            {
                TitanFixtures.ClearHighlightLowlight(new List<int>(fixtureIds), Session.ClientId);
                highlightFixtureIds.RemoveMany(fixtureIds);
            }
        }

        private void UpdateHighlight()
        {
            // Runs when highlight is on or any fixture is still tracked. It passes all selected
            // fixture ids as the ones to keep and the selected fixture ids as the ones to
            // highlight.
            if (HighlightEnabled || highlightFixtureIds.Count > 0)
            {
                Highlight(Selection.GetAllSelectedFixtureIds(), Selection.GetSelectedFixtureIds());
            }
        }

        #endregion

    }
}
