using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Globalization;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.IconLibrary;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.MenuConverters;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Editor.Selection;

using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller managing palettes
    /// </summary>
    [MenuProvider("Palette", DefaultHandle = "paletteHandle")]
    public class PaletteController : PlaybackInfoController, ITitanController, IDisposable, IHandleFunctionProvider, IDistributedMenuProperties
    {
        private const string PaletteMaskId = "Palette";

        #region Setup/Construction

        protected TitanToHandleMap<PaletteHandle> titanIdMap;

        /// <summary>
        /// Replacing the map disposes the previous one. Setting it to null, as Dispose does,
        /// therefore also disposes the current map.
        /// </summary>
        protected TitanToHandleMap<PaletteHandle> TitanIdMap
        {
            get { return titanIdMap; }
            set
            {
                if (titanIdMap != null)
                {
                    titanIdMap.Dispose();
                }

                titanIdMap = value;
            }
        }

        protected HandleController handleController;

        private EditorController editor;
        private FixtureController fixtures;
        private GroupController groups;
        private IpcgbesMask storePaletteMask;
        private SettingsController settingsController;
        private HistoryController history;
        private IconController iconController;
        private ProfileController profileController;

        protected FixtureSelectionController selectionController;

        protected FixtureController Fixtures
        {
            get { return fixtures; }
            set { fixtures = value; }
        }

        protected GroupController Groups
        {
            get { return groups; }
            set { groups = value; }
        }

        private PixelMapController pixelMap;
        private ProgrammerController programmers;

        [MenuPropertyConverter("PaletteGroupsConverter")]
        private readonly PaletteAttributeGroupConverter timeConverter = new PaletteAttributeGroupConverter();

        [MenuPropertyConverter("PaletteModeConverter")]
        private readonly PaletteModeStringConverter sharedModeConverter = new PaletteModeStringConverter();

        protected ProgrammerController Programmers
        {
            get { return programmers; }
            set
            {
                // The handler is detached from the old controller before it is attached to the new
                // one. Setting the same controller again changes nothing, so the handler is never
                // attached twice.
                if (programmers != value)
                {
                    if (programmers != null)
                    {
                        programmers.ABOutputStreamChanged -= new EventHandler<Titan.Controllers.Handles.EventArgs<AcwOutputStream>>(programmers_OutputStreamChanged);
                    }

                    programmers = value;

                    if (programmers != null)
                    {
                        programmers.ABOutputStreamChanged += new EventHandler<Titan.Controllers.Handles.EventArgs<AcwOutputStream>>(programmers_OutputStreamChanged);
                    }
                }
            }
        }

        void programmers_OutputStreamChanged(object sender, Titan.Controllers.Handles.EventArgs<AcwOutputStream> e)
        {
            UpdatePalettesInProgrammerAsync();
        }

        protected ProgrammerSelectionEditor UpdatePaletteSelection { get; set;}


        public PaletteController(PlaybackController playbacks, HandleController handles, PlaybackCueController cueController, EditorController editor, SettingsController settingsController, FixtureController fixtures, GroupController groups, HistoryController history, IconController icon, ProgrammerController programmers, ProfileController profile, FixtureSelectionController selectionController, DistributedPropertiesController distributedProperties, PixelMapController pixelMap)
            : base(playbacks, cueController)
        {
            this.handleController = handles;
            // Must be created before Reset below, because Reset clears TitanIdMap.
            TitanIdMap = new TitanToHandleMap<PaletteHandle>(handleController);
            this.editor = editor;
            UpdatePaletteSelection = new ProgrammerSelectionEditor("Palette.Selection", handles, fixtures, editor.SelectionManager.History, programmers, groups);
            Session = fixtures.Session;
            editor.SelectionManager.RegisterSelection("UpdatePaletteSelection", UpdatePaletteSelection);
            this.fixtures = fixtures;
            // Assigned through the property, not the field, so the output-stream handler is
            // attached here.
            this.Programmers = fixtures.Programmers;
            this.groups = groups;
            this.iconController = icon;
            this.profileController = profile;

            this.selectionController = selectionController;
            this.pixelMap = pixelMap;

            RelevantPalettesAvailable = true;

            // Must be created before Reset runs below, because Reset calls AbandonDefered on this
            // task. The work rebuilds the map before it recounts the selection, since the recount
            // reads the map.
            this.BackgroundRefreshFixtureToPalettesMap = new DeferredTask()
                                                         {
                                                             Work = () =>
                                                                    {
                                                                        RefreshFixtureToPalettesMap();
                                                                        RefreshAllPaletteSelectedFixtureLists();
                                                                    }
                                                         };

            // The deferred work runs off the caller's thread. Without this handler, a failure
            // there would not reach the normal logging.
            BackgroundRefreshFixtureToPalettesMap.UnhandledException += (o, e) => ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical);

            handleController.RegisterHandleActionsController(typeof(PaletteHandle), this);
            RegisterInterfaces();

            storePaletteMask = editor.MaskController.RegisterMask(PaletteMaskId, IpcgbesMask.MaskSelectionModes.Binary); // should actually be triple!!

            // Reset also runs RefreshProperties, which sets menu properties whose change handlers
            // read TitanIdMap and the current handle. Everything those handlers use has been set
            // up above.
            Reset();

            this.settingsController = settingsController;

            // The false flag makes the multi-dictionary reject duplicate values. A palette reached
            // through several control ids of the same fixture is therefore stored once under that
            // fixture, not once per control id.
            FixtureToPaletteMapping = new MultiDictionary<int, PaletteStateInfo>(false);
            selectionController.ContextSelection.SelectionChanged += new EventHandler<FixtureSelectionChangedEventArgs>(Selection_FixtureSelectionChanged);
            selectionController.ContextSelection.ContextSelectionChanged += new EventHandler(SelectionManager_ContextSelectionChanged);

            fixtures.FixturesPatched += new EventHandler<Titan.Controllers.Handles.EventArgs<AcwClientId>>(fixtures_FixturePatched);
            fixtures.FixtureExchanged += new EventHandler<Titan.Controllers.Handles.EventArgs<IEnumerable<int>>>(fixtures_FixtureExchanged);
            programmers.ProgrammerChanged += new EventHandler<ProgrammerChangedEventArgs>(OnProgrammerChanged);
            playbacks.PlaybackChanged += new EventHandler<PlaybackEventArgs>(OnPlaybackChanged);

            this.history = history;

            presetHandlesLocations.Clear();

            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        /// <summary>
        /// Palette playbacks refresh their handle and info, and programmer highlighting is
        /// refreshed when it is enabled and a programmer is current. Programmer playbacks refresh
        /// highlighting only when the changed playback is the current programmer.
        /// </summary>
        void OnPlaybackChanged(object sender, PlaybackEventArgs e)
        {
            if (e.Type == AcwPlaybackType.Palette)
            {
                // Note: the server fires the event before the playback is warm
                // This can result in a stack of apologising and warming up in quick succession
                // Empty results can be cached the during this early period and missing palette
                // links established. Here the cached copy is refreshed and the links updated.
                GetPaletteHandle(e.PlaybackId);
                UpdateInfoItemAsync(e.PlaybackId);

                if (PalettesInProgrammerEnabled && fixtures != null && programmers.CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
                {
                    UpdatePalettesInProgrammerAsync();
                }
            }
            else
            {
                if (ProcessPalettesInProgrammer && e.Type == AcwPlaybackType.Programmer)
                {
                    //Only refresh if its the selected programmer
                    if (programmers.CurrentProgrammerIds != AcwProgrammerIdPair.Empty &&  e.PlaybackId == programmers.CurrentProgrammerIds.PlaybackId)
                    {
                        UpdatePalettesInProgrammerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Every trigger, whether a playback change, an output-stream change, a cue update or a
        /// setting change, runs the full scan through this one call. The call queues the scan under
        /// the fixed key 1.
        /// </summary>
        private void UpdatePalettesInProgrammerAsync()
        {
            UniqueInvoke(1, new Action(() => UpdatePalettesInProgrammer()));
        }

        /// <summary>
        /// Rewrites the Selected flag and StreamStateChange of every palette handle on each pass,
        /// so a palette that has left the programmer is cleared. Only the normal programmer, while
        /// blind is off, marks a palette Selected. Matches in the blind or A/B programmer only set
        /// the stream state.
        /// </summary>
        private void UpdatePalettesInProgrammer()
        {
            int currentNormalProgrammerId = Programmers.NormalProgrammerIds.PlaybackId;
            int currentBlindProgrammerId = Programmers.BlindProgrammerIds.PlaybackId;
            int currentABProgrammerId = Programmers.ABProgrammerIds.PlaybackId;

            // A single request covers all three programmer ids, instead of one request per
            // palette.
            AcwAppliedProgrammerPalettes paletteMasks = TitanProgrammers.GetPalettesAppliedInProgrammers(new int[] { currentNormalProgrammerId, currentBlindProgrammerId, currentABProgrammerId });

            foreach (var palette in TitanIdMap.AllHandles)
            {
                // Branch order sets the priority. A palette applied in both the normal and the A/B
                // programmer shows as normal while blind is off.
                if (!Programmers.BlindActive && paletteMasks.DoesProgrammerHavePaletteApplied(currentNormalProgrammerId, palette.PaletteId))
                {
                    palette.Selected = true;
                    palette.StreamStateChange = AcwOutputStream.Both;
                }
                else if (Programmers.BlindActive && paletteMasks.DoesProgrammerHavePaletteApplied(currentBlindProgrammerId, palette.PaletteId))
                {
                    palette.Selected = false;
                    palette.StreamStateChange = AcwOutputStream.Blind;
                }
                else if (Programmers.IsInABMode && paletteMasks.DoesProgrammerHavePaletteApplied(currentABProgrammerId, palette.PaletteId))
                {
                    palette.Selected = false;
                    palette.StreamStateChange = AcwOutputStream.AB;
                }
                else
                {
                    palette.Selected = false;
                    palette.StreamStateChange = AcwOutputStream.Both;
                }
            }
        }

        /// <summary>
        /// Gets the playback cues that use the given palette
        /// </summary>
        public IEnumerable<AcwPlaybackIdPair> GetAllReferencingPlaybackCueIds(PaletteHandle palette)
        {
            List<AcwPlaybackIdPair> playbacksImplicitlyUsingPaletteIds = null;

            if (palette != null)
            {
                var dictionaryPaletteIds = TitanPalettes.GetPlaybackCuesUsingPalettes(palette.TitanId.ToEnumerable());
                dictionaryPaletteIds.TryGetValue(palette.TitanId, out playbacksImplicitlyUsingPaletteIds);
            }

            return playbacksImplicitlyUsingPaletteIds ?? Enumerable.Empty<AcwPlaybackIdPair>();
        }


        /// <summary>
        /// This is an internal constructor for unit testing
        /// </summary>
        internal PaletteController()
        {
        }

        #endregion

        #region Interfaces and Properties

        /// <summary>
        /// Register interfaces that the title can see.
        /// These interfaces are exposed through menus etc
        /// </summary>
        public override void RegisterInterfaces()
        {
            //Register Title as Provider
            Provider.RegisterProperty("Palettes.Controller", this);
            Provider.RegisterProvider(this);

            Provider.RegisterProperty("Palette.NextFadeTime");
            Provider.RegisterProperty("Palette.NextOverlap");

            Provider.RegisterEvent("Palette.PaletteSelected");

        }

        /// <summary>
        /// Reset local properties
        /// </summary>
        protected override void RefreshProperties()
        {
            // Defaults applied on construction, on reset and on show load: number 1, no fade time,
            // 100 percent overlap, and empty names.
            CurrentPaletteNumber = new AcwUserNumber(1);
            CurrentPaletteHandle = null;
            CurrentPaletteExists = false;
            CurrentPaletteDescription = "";
            Provider.SetProperty("Palette.NextFadeTime", AcwTimeSpan.Zero);
            // Next overlap is held as a percentage, 0 to 100, and divided by 100 when used.
            // MasterOverlap is already a 0 to 1 fraction.
            Provider.SetProperty("Palette.NextOverlap", (float)(100));
            CurrentPaletteName = "";
            PreviewPaletteName = "";
            StorePaletteMode = AcwPaletteMode.Free;
            NumericInputValue = 0;
            StringInputValue = string.Empty;
            NumericPaletteIsValid = false;
            RecordMode = PaletteRecordMode.MattsSpecialMode;
            UserChangedStoreShared = false;
            SelectedPaletteHandle = null;
        }

        /// <summary>
        /// Checks that the handles are in sync with Titan
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (TitanPalettes != null)
            { 
                if (handleType == null || handleType == typeof(PaletteHandle))
                {
                    foreach (var palId in TitanPalettes.GetPaletteIds())
                    {
                        GetPaletteHandle(palId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Current Titan Palette Number
        /// </summary>
        public AcwUserNumber CurrentPaletteNumber
        {
            get { return currentPaletteNumber.Value; }
            set { currentPaletteNumber.Value = value; }
        }
        [MenuProperty("CurrentPaletteNumber", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<AcwUserNumber> currentPaletteNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(0));

        /// <summary>
        /// Gets/Sets the whether (Titan) user number entered in numeric mode is a valid user number
        /// </summary>
        public bool NumericPaletteIsValid
        {
            get { return numericPaletteIsValid.Value; }
            set { numericPaletteIsValid.Value = value; }
        }
        [MenuProperty("Numeric.IsValid", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<Boolean> numericPaletteIsValid = new MenuProperty<Boolean>(false);

        /// <summary>
        /// Called when the current titan number changes
        /// </summary>
        [MenuPropertyChanged("CurrentPaletteNumber")]
        private void CurrentPaletteNumber_ValueChanged(object sender, EventArgs e)
        {
            OnCurrentPaletteNumberChanged();
        }

        /// <summary>
        /// This method is called when the current titan number changes,
        /// automatically or manually
        /// </summary>
        [MenuAction("SyncProperties", "Palette Number Change", false, MenuAPIVisibility.Public)]
        public void OnCurrentPaletteNumberChanged()
        {
            // Ids of zero or below, including the 0 returned when no palette client is connected,
            // clear the current handle.
            int paletteID = GetPaletteIdFromUserNumber(CurrentPaletteNumber);

            // Set Cached Handle and Properties at the
            // same time, since we are doing a lookup anyway
            CurrentPaletteHandle = paletteID > 0 ? GetPaletteHandle(paletteID) : null;
        }

        /// <summary>
        /// Gets/Sets the Current handle
        /// </summary>
        public PaletteHandle CurrentPaletteHandle
        {
            get { return currentPaletteHandle.Value; }
            set { currentPaletteHandle.Value = value; }
        }
        [MenuProperty("CurrentPaletteHandle", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<PaletteHandle> currentPaletteHandle = new MenuProperty<PaletteHandle>();

        private StateInfo currentPaletteInfo;

        protected StateInfo CurrentPaletteInfo
        {
            get { return currentPaletteInfo; }

            set
            {
                // The handler is detached from the old info before it is attached to the new one.
                // Setting the same info again keeps a single subscription.
                if (currentPaletteInfo != value)
                {

                    if (currentPaletteInfo != null)
                    {
                        currentPaletteInfo.Updated -= new EventHandler(currentPaletteInfo_Updated);
                    }

                    currentPaletteInfo = value;

                    if (currentPaletteInfo != null)
                    {
                        currentPaletteInfo.Updated += new EventHandler(currentPaletteInfo_Updated);
                    }
                }
            }
        }


        void currentPaletteInfo_Updated(object sender, EventArgs e)
        {
            OnCurrentHandleChanged();
        }

        [MenuPropertyChanged("CurrentPaletteHandle")]
        private void CurrentPaletteHandle_ValueChanged(object sender, EventArgs e)
        {
            // Moves the Updated subscription to the new handle's info, so edits to the shown
            // palette refresh the menu.
            CurrentPaletteInfo = CurrentPaletteHandle != null ? CurrentPaletteHandle.Info : null;

            OnCurrentHandleChanged();
        }

        /// <summary>
        /// Gets/Sets the handle when the current Palette changes because
        /// of an outside event and not because the view has changed.
        /// </summary>
        public void OnCurrentHandleChanged()
        {
            // Deferred. The work reads CurrentPaletteHandle when it runs, so a burst of changes
            // shows the latest handle. Setting CurrentPaletteNumber here goes through the
            // number-changed handler again.
            BeginInvoke(new Action(() =>
                        {
                            PaletteHandle newPalette = CurrentPaletteHandle;

                            if (newPalette != null)
                            {
                                CurrentPaletteNumber = GetUserNumber((Handle)newPalette);
                                PreviewPaletteName = GetLegend((Handle)newPalette);
                                CurrentPaletteDescription = GetDescription((Handle)newPalette, false);
                                CurrentPaletteExists = true;
                            }
                            else
                            {
                                CurrentPaletteExists = false;
                                PreviewPaletteName = string.Empty;
                            }
                        }));
        }

        /// <summary>
        /// Gets/Sets the Current Palette name shown in the property panel
        /// </summary>
        public string CurrentPaletteName
        {
            get { return currentPaletteName.Value; }
            set { currentPaletteName.Value = value; }
        }
        [MenuProperty("CurrentPaletteName", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<string> currentPaletteName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Gets/Sets the Current Palette description shown in the property panel
        /// </summary>
        public string CurrentPaletteDescription
        {
            get { return currentPaletteDescription.Value; }
            set { currentPaletteDescription.Value = value; }
        }
        [MenuProperty("CurrentPaletteDescription", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<string> currentPaletteDescription = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Gets/Sets the whether there already exists a palette with the current user number
        /// </summary>
        public bool CurrentPaletteExists
        {
            get { return currentPaletteExists.Value; }
            set { currentPaletteExists.Value = value; }
        }
        [MenuProperty("CurrentPaletteExists", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<bool> currentPaletteExists = new MenuProperty<bool>(false);

        /// <summary>
        /// Gets/Sets the preview palette name shown in the property panel
        /// </summary>
        public string PreviewPaletteName
        {
            get { return previewPaletteName.Value; }
            set { previewPaletteName.Value = value; }
        }
        [MenuProperty("PreviewPaletteName", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<string> previewPaletteName = new MenuProperty<string>(string.Empty);


        /// <summary>
        /// Gets/Sets the Current Palette Store mode to use
        /// </summary>
        public AcwPaletteMode StorePaletteMode
        {
            get { return storePaletteMode.Value; }
            set { storePaletteMode.Value = value; }
        }
        [MenuProperty("StorePaletteMode", false, MenuAPIVisibility.Public, TestVisible = true)]
        private readonly MenuProperty<AcwPaletteMode> storePaletteMode = new MenuProperty<AcwPaletteMode>(AcwPaletteMode.Instant);

        /// <summary>
        /// Gets/Sets the current numeric input value
        /// </summary>
        public float NumericInputValue
        {
            get { return numericInputValue.Value; }
            set { numericInputValue.Value = value; }
        }
        [MenuProperty("Numeric.InputValue", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<float> numericInputValue = new MenuProperty<float>(0f);

        /// <summary>
        /// Called when the Number Input value changes
        /// </summary>
        [MenuPropertyChanged("Numeric.InputValue")]
        private void NumericInputValue_ValueChanged(object sender, EventArgs args)
        {
            NumericInputIsNegative = NumericInputValue < 0;
        }
        
        /// <summary>
        /// Gets/Sets whether current numeric value is a negative
        /// </summary>
        public bool NumericInputIsNegative
        {
            get { return numericInputIsNegativeProperty.Value; }
            set { numericInputIsNegativeProperty.Value = value; }
        }
        [MenuProperty("Numeric.InputIsNegative", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<bool> numericInputIsNegativeProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Gets/Sets the current string input value
        /// </summary>
        public string StringInputValue
        {
            get { return stringInputValue.Value; }
            set { stringInputValue.Value = value; }
        }
        [MenuProperty("String.InputValue", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<string> stringInputValue = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Called when the string Input value changes
        /// </summary>
        [MenuPropertyChanged("String.InputValue")]
        private void StringInputValueChanged(object sender, EventArgs e)
        {
            float preset;

            // Parsed with the invariant culture, so "2.5" reads as 2.5. A lone "-" cannot be
            // parsed and sets 0 while a negative number is typed. Any other unparsable text leaves
            // NumericInputValue as it was.
            if (float.TryParse(StringInputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out preset))
            {
                NumericInputValue = preset;
            }
            else
            {
                if (StringInputValue == "-")
                {
                    NumericInputValue = 0;
                }
            }
        }

        /// <summary>
        /// Sets the value that is put in the prompt bar
        /// </summary>
        /// <param name="value">String input value</param>
        [MenuAction("SetStringInput", "Set Value", false, MenuAPIVisibility.Public)]
        public void SetStringInput(float value)
        {
            // Written with the invariant culture, so the parse in StringInputValueChanged reads
            // the same value back.
            StringInputValue = value.ToString(CultureInfo.InvariantCulture);
        }

        // Record

        /// <summary>
        /// Gets/Sets the current record mode
        /// </summary>
        public PaletteRecordMode RecordMode
        {
            get { return recordMode.Value; }
            set { recordMode.Value = value; }
        }
        [MenuProperty("RecordMode", false, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<PaletteRecordMode> recordMode = new DistributedProperty<PaletteRecordMode>()
        {
            DisplayName = "Palette Record Mode",
            Value = PaletteRecordMode.MattsSpecialMode
        };

        private const AcwRecordMask MattsModeAliasMask = AcwRecordMask.Position | AcwRecordMask.Colour;

        /// <summary>
        /// Group mode aliases every attribute, the position-and-colour mode aliases just those two,
        /// and Channel and All alias nothing.
        /// </summary>
        private AcwRecordMask GetAliasMaskForRecordMode(PaletteRecordMode mode)
        {
            switch (mode)
            {
                case PaletteRecordMode.Group:
                    return AcwRecordMask.AllAttributes;

                case PaletteRecordMode.MattsSpecialMode:
                    return MattsModeAliasMask;

                default:
                    return AcwRecordMask.None;
            }
        }

        /// <summary>
        /// Only PaletteRecordMode.All turns the store mask into an include-all mask. Every other
        /// mode includes nothing extra.
        /// </summary>
        private AcwRecordMask GetIncludeAllMaskForRecordMode(PaletteRecordMode mode)
        {
            return mode == PaletteRecordMode.All ? storePaletteMask.GetIncludeMask() : AcwRecordMask.None;
        }

        /// <summary>
        /// Gets/Sets whether the user has changed the store palette mode
        /// </summary>
        public bool UserChangedStoreShared
        {
            get { return userChangedStoreShared.Value; }
            set { userChangedStoreShared.Value = value; }
        }
        [MenuProperty("UserChangedStoreShared", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<bool> userChangedStoreShared = new MenuProperty<bool> { Value = false };


        /// <summary>
        /// Gets/Sets whether new palettes record references to nested palettes.
        /// </summary>
        public bool RecordPaletteReferences
        {
            get { return recordPaletteReferences.Value; }
            set { recordPaletteReferences.Value = value; }
        }
        [MenuProperty("RecordPaletteReferences", false, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<bool> recordPaletteReferences = new DistributedProperty<bool> { DisplayName = "Record Nested Palettes", Value = true };


        /// <summary>
        /// Gets/Sets the master time value for palettes
        /// </summary>
        public AcwTimeSpan MasterPaletteTime
        {
            get { return (AcwTimeSpan)masterPaletteTime.Value; }
            set { masterPaletteTime.Value = value; }
        }
        [MenuProperty("MasterFadeTime", false, MenuAPIVisibility.Public)]
        private readonly ConvertedActionParameter masterPaletteTime = new ConvertedActionParameter(new DistributedProperty<AcwTimeSpan>
        {
            DisplayName = "Master Palette Time",
            Value = AcwTimeSpan.Zero,
            DefaultValue = AcwTimeSpan.Zero,
            CoerseOldCallback = (val, version) =>
            {
                if (version < new Version(1, 0, 0, 0) && val is float)
                {
                    return AcwTimeSpan.FromSeconds((float)val);
                }

                return val;
            }
        }, new TimeCastConverter());


        /// <summary>
        /// Gets/Sets the master overlap value for palettes
        /// </summary>
        public float MasterOverlap
        {
            get { return masterOverlap.Value; }
            set { masterOverlap.Value = value; }
        }

        [MenuProperty("MasterOverlap", false, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<float> masterOverlap = new DistributedProperty<float>()
        {
           DisplayName = "Overlap",
           FormatString = "0%",
           Value = 1,
           DefaultValue = 1,
           MinValue = 0,
           MaxValue = 1,
           CoerceCallback = v => Math.Max(0, Math.Min(1, v))
        };

        // Renumbering

        /// <summary>
        /// Gets/Sets the user palette number of the palette we are renumbering
        /// </summary>
        public AcwUserNumber RenumberSource
        {
            get { return renumberSourceUserNumber.Value; }
            set { renumberSourceUserNumber.Value = value; }
        }
        /// <summary>
        /// The property id includes a trailing space; menu definitions must use exactly that id.
        /// </summary>
        [MenuProperty("RenumberSource ", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<AcwUserNumber> renumberSourceUserNumber = new MenuProperty<AcwUserNumber> { Value = new AcwUserNumber(1) };



        // Root Menu stuff

        /// <summary>
        /// Called when the root menu is entered.
        /// This sets up the root menu depending on whether
        /// the current user number exists within Titan.
        /// </summary>
        /// <param name="menu">The root menu object</param>
        [MenuAction("RootMenu.EnterMenu", "Enter Palette Menu", false, MenuAPIVisibility.Public)]
        public void EnterRootMenu(IMenu menu)
        {
            RootMenuPaletteNumberChange(menu);
        }

        /// <summary>
        /// Sets the current page to exists if Titan has a palette
        /// of the current CurrentUserNumber
        /// </summary>
        /// <param name="menu">Root Menu object</param>
        [MenuAction("RootMenu.PaletteNumberChange", "Palette Number Change", false, MenuAPIVisibility.Public)]
        public void RootMenuPaletteNumberChange(IMenu menu)
        {
            MenuItem recallMenu;

            // The root menu definition must contain a "recall" item.
            if (!menu.LookupItem("recall", out recallMenu)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            if (CurrentUidExists)
            {
                recallMenu.Page = "exists";
            }
            else
            {
                recallMenu.Page = "empty";
            }
        }


        // Store Palette Menu

        /// <summary>
        /// Sets up the palette store menu.  This means Searching for the first
        /// vacant Titan User Number, and guessing an appropriate Store Palette mode.
        /// </summary>
        /// <param name="menu">The 'Store Palette' menu object</param>
        [MenuAction("StoreMenu.EnterMenu", "Enter Store Palette Menu", false, MenuAPIVisibility.Public)]
        public void StoreMenuOnLoad(IMenu menu)
        {
            MenuItem paletteNumber, paletteLegend;

            if (!menu.LookupItem("paletteNumber", out paletteNumber) ||
                !menu.LookupItem("paletteLegend", out paletteLegend)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            // Starts from the current number and moves to the next free one, so the store menu
            // never opens on a taken number.
            CurrentPaletteNumber = GetNextFreeUserNumber(null, CurrentPaletteNumber);
            paletteNumber.Page = "edit";
            GuessSharedMode();
            StoreMenuPaletteNumberChange(menu);
            SetPromptPage(menu);
            StoreMenuSetPaletteLegendPageNoEdit(paletteLegend);

            // Vacant handles stay highlighted until StoreMenuOnExit clears the same groups. Both
            // methods read AllowedHandleGroups, so a change to that setting while the menu is open
            // leaves the old groups highlighted.
            foreach (var group in ActionParameter.SplitStringList(AllowedHandleGroups))
            {
                handleController.Group(group).HighlightVacantHandles();
            }
        }

        /// <summary>
        /// Quick shortcut to guessing a Store Palette mode
        /// </summary>
        [MenuAction("GuessSharedMode", "Guess Palette Mode", false, MenuAPIVisibility.Public)]
        public void GuessSharedMode()
        {
            GuessSharedMode(storePaletteMask.GetIncludeMask(), AcwPaletteMode.Unknown, RecordMode);
        }

        /// <summary>
        /// Guesses the Store Palette mode by combined parameters
        /// </summary>
        /// <param name="mask">computed mask</param>
        /// <param name="existingMode">Mode Info from existing playback</param>
        /// <param name="recordMode">Record mode</param>
        private void GuessSharedMode(AcwRecordMask mask, AcwPaletteMode existingMode, PaletteRecordMode recordMode)
        {
            // Only change if the user hasn't.
            if (!UserChangedStoreShared)
            {
                // For a new palette, MinimumPaletteMode is used as the existing mode, unless it is
                // Shared. A Shared default stays Unknown, so the mask-based guess still runs.
                if (existingMode == AcwPaletteMode.Unknown)
                    existingMode = MinimumPaletteMode == AcwPaletteMode.Shared ? AcwPaletteMode.Unknown : MinimumPaletteMode;

                // If there is an existing mode only guess if options would reduce that mode.
                switch (existingMode)
                {
                    case AcwPaletteMode.Unknown:
                        // New palette, provide a setting
                        StorePaletteMode = GetGuessSharedMode(mask, recordMode);

                        break;

                    case AcwPaletteMode.Instant:
                        // Only old style palettes. Do nothing. Assume there is a user reason to keep as is
                        StorePaletteMode = AcwPaletteMode.Instant;

                        break;

                    // An existing palette is never guessed back into Shared. If existing Free gets
                    // a guess of Shared, it stays Free.
                    default:
                        // An existing palette is not guessed back into shared mode.
                        AcwPaletteMode newMode = GetGuessSharedMode(mask, recordMode);

                        if (newMode == AcwPaletteMode.Shared)
                            newMode = AcwPaletteMode.Free;

                            // Assigned whether or not the demotion above applied.
                            StorePaletteMode = newMode;

                        break;
                }
            } // End of ! UserChanged
        } // End of Method  

        /// <summary>
        /// Get a Guess of a Shared Palette based on the mask and the record mode
        /// </summary>
        private AcwPaletteMode GetGuessSharedMode(AcwRecordMask mask, PaletteRecordMode recordMode)
        {
            return TitanProgrammers.GuessRecordPaletteMode(mask, GetIncludeAllMaskForRecordMode(recordMode), GetAliasMaskForRecordMode(recordMode), Programmers.CurrentProgrammerIds);
        }


        /// <summary>
        /// Clear the Cursor highlighting from the Palette state
        /// </summary>
        [MenuAction("StoreMenu.LeaveMenu", null, false, MenuAPIVisibility.Public)]
        public void StoreMenuOnExit()
        {
            foreach (var group in ActionParameter.SplitStringList(AllowedHandleGroups))
            {
                handleController.Group(group).StopHighlightingVacantHandles();
            }
        }

        /// <summary>
        /// Called when the Palette Number in the store palette menu is selected by
        /// the user. Allows the user to change the palette number.
        /// </summary>
        /// <param name="menu">Store Palette menu</param>
        /// <param name="menuItem">Palette Number menu item</param>
        [MenuAction("StoreMenu.Action.PaletteNumber", "Palette Number", false, MenuAPIVisibility.Public)]
        public void StoreMenuPaletteNumberSelected(IMenu menu, MenuItem menuItem)
        {
            MenuItem paletteLegend, storeAction;

            if (!menu.LookupItem("paletteLegend", out paletteLegend) ||
                !menu.LookupItem("actions", out storeAction)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            if (menuItem.Page == "view")
            {
                menuItem.Page = "edit";

                StoreMenuSetPaletteLegendPageNoEdit(paletteLegend);
            }
            else
            {
                menuItem.Page = "view";
                StoreMenuSetPaletteLegendPageNoEdit(paletteLegend);
            }
        }

        /// <summary>
        /// Called when the Palette Legend is selected
        /// </summary>
        /// <param name="menu">Store Palette menu</param>
        /// <param name="menuItem">Palette Legend menu item</param>
        [MenuAction("StoreMenu.Action.PaletteName", null, false, MenuAPIVisibility.Public)]
        public void StoreMenuPaletteNameSelected(IMenu menu, MenuItem menuItem)
        {
            MenuItem paletteNumber, storeAction;

            if (!menu.LookupItem("paletteNumber", out paletteNumber) ||
                !menu.LookupItem("actions", out storeAction)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            if (menuItem.Page == "show" || menuItem.Page == "empty")
            {
                menuItem.Page = "create";
                paletteNumber.Page = "view";
            }
            else if (menuItem.Page == "create")
            {
                // The number edit does not reset if 
                // the user cancels the edit mode with a menu press.
                StoreMenuSetPaletteLegendPageNoEdit(menuItem);
            }
        }

        /// <summary>
        /// Sets the page of the palette legend according to whether there
        /// is a legend. The user can either view the legend or edit it.
        /// </summary>
        /// <param name="legendItem">Palette Legend menu item</param>
        private void StoreMenuSetPaletteLegendPageNoEdit(MenuItem legendItem)
        {
            if (CurrentPaletteName == "")
            {
                legendItem.Page = "empty";
            }
            else
                legendItem.Page = "show";
        }

        /// <summary>
        /// Sets the page of the palette legend unless the
        /// user is currently editing the legend.
        /// </summary>
        /// <param name="legendItem">Palette Legend menu item</param>

        private void StoreMenuSetPaletteLegendPage(MenuItem legendItem)
        {
            if (legendItem.Page != "create")
                StoreMenuSetPaletteLegendPageNoEdit(legendItem);
        }

        /// <summary>
        /// Called when the palette Number is changed. Sets up the menu
        /// accordingly depending on whethter the number exists in Titan.
        /// </summary>
        /// <param name="menu">The Store Palette Menu object</param>
        [MenuAction("StoreMenu.PaletteNumberChange", "Palette Number Change", false, MenuAPIVisibility.Public)]
        public void StoreMenuPaletteNumberChange(IMenu menu)
        {
            SetPromptPage(menu);

            MenuItem paletteLegend, storeAction, mergeAction;

            if (!menu.LookupItem("paletteLegend", out paletteLegend) ||
                !menu.LookupItem("actions", out storeAction) ||
                !menu.LookupItem("merge", out mergeAction)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            StoreMenuSetPaletteLegendPage(paletteLegend);
            StoreMenuSetActionItemPage(storeAction);
            StoreMenuSetMergeItemPage(mergeAction);
        }

        /// <summary>
        /// Sets the page for the store action according to whether
        /// a palette entry with the same user number already exists.
        /// </summary>
        /// <param name="actionItem">Store Action MenuItem</param>
        private void StoreMenuSetActionItemPage(MenuItem actionItem)
        {
            if (CurrentUidExists)
            {
                actionItem.Page = "replace";
            }
            else
            {
                actionItem.Page = "store";
            }
        }

        /// <summary>
        /// Sets the page for the merge action according to whether
        /// a palette entry with the same user number already exists.
        /// </summary>
        /// <param name="mergeItem">Merge Action MenuItem</param>
        private void StoreMenuSetMergeItemPage(MenuItem mergeItem)
        {
            if (CurrentUidExists)
            {
                mergeItem.Page = "show";
            }
            else
            {
                mergeItem.Page = "hide";
            }
        }

        /// <summary>
        /// Gets/Sets the selected source palette for Palette Merge.
        /// This is because you cannot merge a source Palette into a
        /// different Titan User Number destination.
        /// </summary>
        public PaletteHandle SelectedPaletteHandle
        {
            get { return selectedPaletteHandle.Value; }
            set { selectedPaletteHandle.Value = value; }
        }
        [MenuProperty("SelectedPaletteHandle", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<PaletteHandle> selectedPaletteHandle = new MenuProperty<PaletteHandle>();

        public Handle OccupiedHandle
        {
            get { return occupiedHandle.Value; }
            set { occupiedHandle.Value = value; }
        }
        [MenuProperty("OccupiedHandle", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<Handle> occupiedHandle = new MenuProperty<Handle>();

        
        /// <summary>
        /// Called when preset is pressed on the hardware
        /// </summary>
        /// <param name="group">Group containing the button</param>
        /// <param name="index">Index of the button</param>
        [MenuAction("StoreMenu.StoreOnButton", "Record Palette To Handle", false, MenuAPIVisibility.Public)]
        public void StorePaletteOnPresetButton(string group, int index)
        {
            // A taken current user number blocks a store from a panel button. The press does
            // nothing, and no exception is raised.
            if (CurrentUidExists)
                return;

            if (!handleController.IsAllowedGroup<PaletteHandle>(group))
            {
                throw new ObvolinMenuErrorReportException("You can't record a palette there");
            }

            // Vacant slot: a new palette is created there. The panel LED pulses once and the menu
            // moves up.
            if (handleController.Vacant(group, index))
            {
            // Case 1

            AcwTransactionToken token = Session.CreateScriptToken();
            Handle newHandle = CreateCurrentPalette(token, group, index);

            //Keep any legend or icon (by definition current palette is not in Titan)
            if (settingsController.AutoLegend)
            {
                string legend = GetLegend(newHandle);
                int iconId = GetIconId(newHandle);

                // An automatic legend is only added when the new palette has neither a legend nor
                // an icon. When a suggestion yields both, only the icon is stored.
                if (string.IsNullOrEmpty(legend) && iconId == 0)
                {
                    if (GetAutoPaletteLegend(storePaletteMask.AcwAttributeMask, ((PaletteHandle)newHandle).Info.Mode, false, ref legend, ref iconId))
                    {
                        if (iconId != 0)
                        {
                            SetIconId(token, newHandle, iconId);
                        }
                        else
                        {
                            SetLegend(token, newHandle, legend);
                        }
                    }
                }

            }

            Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"), new ActionParameter("group", "Presets"), new ActionParameter("index", index));
            Provider.FireEvent("Menu.Move.UpRootOrLatched");

                return;                                   
            }

            // Case 3
            Handle destinationHandle = handleController[group].Item(index);

            // Slot holding a palette: that palette becomes the merge target. It is either merged
            // at once, or the "handle in use" exception raises the prompt, and the user's answer
            // acts on SelectedPaletteHandle.
            if (destinationHandle is PaletteHandle)
            {
                SelectedPaletteHandle = destinationHandle as PaletteHandle;

                if ((MergeReplaceSettings)Provider.GetPropertyValue("UserSettings.PromptForReplace") == MergeReplaceSettings.AlwaysPrompt)
                {
                    throw new ObvolinPaletteHandleInUseException(); // Raise message box to user
                }
                else
                { 
                    MergePaletteOnRequestedHandle();
                    Provider.FireEvent("Panel.LedPulseOnce", new ActionParameter("class", "PresetLed"), new ActionParameter("group", "Presets"), new ActionParameter("index", index));
                    Provider.FireEvent("Menu.Move.UpRootOrLatched");
                    return;
                }
            }

            // Slot holding some other kind of handle: it is kept in OccupiedHandle for the prompt,
            // and SelectedPaletteHandle is cleared so a merge or replace answer from the prompt
            // does nothing.
            OccupiedHandle = destinationHandle;

            SelectedPaletteHandle = null;

            throw new ObvolinPaletteHandleInUseException();
        }

        /// <summary>
        /// Called when Enter is pressed from the palette Menu. The action
        /// of Enter depends on the current state of the properties in the menu.
        /// </summary>
        /// <param name="menu">The Root Palette Menu</param>
        [MenuAction("StoreMenu.EnterPressed", "Record Palette", false, MenuAPIVisibility.Public)]
        public void StoreMenuEnterPressed(IMenu menu)
        {
            MenuItem paletteNumberMenuItem, paletteLegend, storeAction;

            if (!menu.LookupItem("paletteNumber", out paletteNumberMenuItem) ||
                !menu.LookupItem("paletteLegend", out paletteLegend) ||
                !menu.LookupItem("actions", out storeAction)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            // If we are editing the legend name then
            // enter changes us back to non editing mode.
            if (paletteLegend.Page == "create")
            {
                StoreMenuPaletteNameSelected(menu, paletteLegend);
            }
            else
            {
                if (paletteNumberMenuItem.Page == "edit")
                {
                    if (storeAction.Page == "replace")
                    {
                        MergeCurrentPalette();
                    }
                    else
                    {
                        StoreCurrentPalette();
                    }

                    // Re-entering the store menu moves to the next free number and resets the item
                    // pages for the next store.
                    StoreMenuOnLoad(menu);
                    Provider.FireEvent("Menu.Move.UpRootOrLatched");
                }
                else if (storeAction.Page == "store")
                {
                    StoreCurrentPalette();
                    StoreMenuOnLoad(menu);
                    Provider.FireEvent("Menu.Move.UpRootOrLatched");
                }
                else if (storeAction.Page == "replace")
                {
                    // Merges into the CurrentUserNumber that was defined automatically...
                    MergeCurrentPalette();
                    StoreMenuOnLoad(menu);
                    Provider.FireEvent("Menu.Move.UpRootOrLatched");
               }

            }

        } // End of Method      


        // Edit Palette Menu


        /// <summary>
        /// Called when the palette edit menu is entered. This sets up
        /// the default properties of the palette edit menu.
        /// </summary>
        /// <param name="menu">Palette Edit menu.</param>
        [MenuAction("EditMenu.EnterMenu", null, false, MenuAPIVisibility.Public)]
        public void EnterEditMenu(IMenu menu)
        {
            EditMenuPaletteNumberChange(menu);
        }

        /// <summary>
        /// Called when the palette Number is changed. Sets the page
        /// of the palette edit menu according to whether there is a
        /// palette with the entered number.
        /// </summary>
        /// <param name="menu">The Palette Edit Menu object</param>
        [MenuAction("EditMenu.PaletteNumberChange", "Palette Number Change", false, MenuAPIVisibility.Public)]
        public void EditMenuPaletteNumberChange(IMenu menu)
        {
            menu.Prompt("main").Page = "setPaletteNumber";

            MenuItem edit;

            foreach (var item in menu.Items)
            {
                // Only items on the "show" or "hide" pages are switched. Items on any other page
                // are left as they are.
                if (CurrentUidExists)
                {
                    if (item.Page == "hide")
                    {
                        item.Page = "show";
                    }
                }
                else
                {
                    if (item.Page == "show")
                    {
                        item.Page = "hide";
                    }
                }
            }

            if (!menu.LookupItem("paletteLegend", out edit)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            EditMenuSetLegendPageNoEdit(edit);

        }

        /// <summary>
        /// Sets the page of the edit legend according to whether there
        /// is a legend. The user can either view the legend or edit it.
        /// </summary>
        /// <param name="legendItem">Edit Legend menu item</param>
        private void EditMenuSetLegendPage(MenuItem legendItem)
        {
            if (CurrentUidExists)
            {
                if (legendItem.Page != "edit")
                {
                    EditMenuSetLegendPageNoEdit(legendItem);
                }
            }
            else
            {
                legendItem.Page = "hide";
            }
        }

        
        /// <summary>
        /// Sets the page of the Edit legend according to whether there
        /// is a legend. The user can only view the legend.
        /// </summary>
        /// <param name="legendItem">Edit Legend menu item</param>
        private void EditMenuSetLegendPageNoEdit(MenuItem legendItem)
        {
            if (CurrentUidExists)
            {
                legendItem.Page = "show";
            }
            else
            {
                legendItem.Page = "hide";
            }
        }

        /// <summary>
        /// Called when a palette under the user's fingers on the panel is pressed.
        /// Loads that palette for editing.
        /// </summary>
        [MenuAction("EditMenu.SelectByButton", "Load Palette To Edit", false, MenuAPIVisibility.Public)]
        public void EditMenuSelectByButton(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                CurrentPaletteHandle = paletteHandle;
                Provider.FireEvent("Palette.PaletteSelected");
            }
        }

        [MenuAction("IsPaletteRelevant", "Check whether a palette can be applied to a fixture group.", true, MenuAPIVisibility.Public)]
        public bool IsPaletteRelevant(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            // Handles that are not palettes always count as relevant.
            return paletteHandle == null || paletteHandle.Info.RelevantToSelection;
        }




        // Renumbering


        /// <summary>
        /// Called when the renumber menu is entered. This sets up the
        /// default properties of the Renumber menu.
        /// </summary>
        /// <param name="menu">Renumbering menu.</param>
        [MenuAction("RenumberMenu.EnterMenu", null, false, MenuAPIVisibility.Public)]
        public void RenumberMenuOnLoad(IMenu menu)
        {
            RenumberSource = CurrentPaletteNumber;
            RenumberMenuPaletteNumberChange(menu);
        }

        /// <summary>
        /// Called when the palette number is changed. Sets up the page
        /// according to whether the new number exists.
        /// </summary>
        /// <param name="menu">The title manager interface.</param>
        [MenuAction("RenumberMenu.PaletteNumberChange", "Change Palette User Number", false, MenuAPIVisibility.Public)]
        public void RenumberMenuPaletteNumberChange(IMenu menu)
        {
            // Set Up the prompt
            string page = "";

            // Prompt and action item share one page name: "equal", "exists" or "existsNoLegend"
            // (depending on the preview legend), or "vacant".
            if (CurrentPaletteNumber == RenumberSource)
            {
                page = "equal";
            }
            else if (!IsUserNumberFree(CurrentPaletteNumber))
            {
                if (PreviewPaletteName == "")
                {
                    page = "existsNoLegend";
                }
                else
                {
                    page = "exists";
                }
            }
            else
            {
                page = "vacant";
            }

            var prompt = menu.Prompt("main");
            prompt.Page = page;

            // Set up the action item
            MenuItem action;
            if (!menu.LookupItem("action", out action)) throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");

            action.Page = page;

        }

        /// <summary>
        /// Called when the 'action' MenuItem is pressed. Renumbers the palette
        /// with the currently entered user number or swaps the palettes with the entered
        /// user numbers if that user number already exists.
        /// </summary>
        [MenuAction("RenumberMenu.DefaultAction", "Renumber Palette", false, MenuAPIVisibility.Public)]
        public void RenumberMenuDefaultAction()
        {
            // Equal numbers do nothing. A free target moves the palette there, and a taken target
            // swaps the two numbers.
            if (CurrentPaletteNumber != RenumberSource)
            {
                if (IsUserNumberFree(CurrentPaletteNumber))
                {
                    RenumberCurrentPalette();
                }
                else
                {
                    SwapCurrentPaletteNumbers();
                }
            }
        }

        
        // Delete confirmation menu

        /// <summary>
        /// Called when the delete confirmation menu is entered. This sets up the
        /// pages of the delete confirmation menu.
        /// </summary>
        /// <param name="menu">Delete confirmation menu.</param>
        [MenuAction("DeleteMenu.EnterMenu", null, false, MenuAPIVisibility.Public)]
        public void DeleteMenuOnLoad(IMenu menu)
        {
            MenuItem confirm;

            if (!menu.LookupItem("confirm", out confirm)) throw new ObvolinExpertPanelException("Menu error, confirm item not found in delete confirm menu");

            // Without a preview legend, the prompt and confirm item keep the pages the menu
            // defines.
            if (PreviewPaletteName != "")
            {
                menu.Prompt("main").Page = "legend";

                confirm.Page = "legend";
            }
        }


        /// <summary>
        /// Gets whether the current palette user number already exists in Titan
        /// </summary>
        private bool CurrentUidExists
        {
            // Because IsUserNumberFree rejects numbers of zero or below, such a number makes this
            // report true.
            get { return !IsUserNumberFree(CurrentPaletteNumber); }
        }

        /// <summary>
        /// Sets the page for the prompt line according to whether a palette with
        /// the current palette user number exists
        /// </summary>
        /// <param name="menu">The store palette menu object</param>
        private void SetPromptPage(IMenu menu)
        {
            if (CurrentUidExists)
            {
                menu.Prompt("main").Page = "exists";
            }
            else
            {
                menu.Prompt("main").Page = "default";
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Sets the text in the fade time field.
        /// </summary>
        [MenuAction("SetFadeTime", "Set Palette Fade Time", false, MenuAPIVisibility.Public)]
        public void SetFadeTime(AcwTimeSpan value)
        {
            Provider.SetProperty("Palette.NextFadeTime", value);
        }
        [MenuAction("SetFadeTimeFromFloat", "Set Palette Fade Time", false, MenuAPIVisibility.Public)]
        public void SetFadeTimeFromFloat(float value)
        {
            Provider.SetProperty("Palette.NextFadeTime", AcwTimeSpan.FromSeconds(value));
        }

        /// <summary>
        /// Sets the text in the overlap time field
        /// </summary>
        /// <param name="value">The set overlap value</param>
        [MenuAction("SetOverlap", "Set Palette Overlap", false, MenuAPIVisibility.Public)]
        public void SetOverlap(float value)
        {
            // Value needs to be valid
            if (value > 100f)
                value = 100f;

            Provider.SetProperty("Palette.NextOverlap", value);

        }

        /// <summary>
        /// Called when the user selects a palette entry in the palette menu. Checks the
        /// Titan user number entered actually exists or not.
        /// </summary>
        /// <param name="value">User number of the palette.</param>
        /// <param name="propertyId">Property that receives whether the palette exists</param>
        [MenuAction("CheckIfPaletteExists", "Check Palette Exists", false, MenuAPIVisibility.Public)]
        public void CheckIfPaletteExists(string value, string propertyId)
        {
            int paletteId = 0;

            bool exists = false;

            AcwUserNumber userNumber;

            // paletteId is only assigned once the number parses. It must be positive and belong to
            // a palette to count as existing.
            if (AcwUserNumber.TryParse(value, out userNumber) && (paletteId = GetPaletteIdFromUserNumber(userNumber)) > 0)
            {
                exists = this.IsPaletteIdValid(paletteId);
            }

            if (exists)
            {
                var legend = GetLegend(GetHandleFromId(paletteId));

                // The preview shows the legend, or the typed number when the palette has no
                // legend.
                PreviewPaletteName = string.IsNullOrEmpty(legend) ? value : legend;
            }
            else
            {
                PreviewPaletteName = string.Empty;
            }

            Provider.SetProperty(propertyId, exists);
        }

        /// <summary>
        /// Stores the current selection into a new palette
        /// </summary>
        [MenuAction("StoreCurrentPalette", "Store Palette", false, MenuAPIVisibility.Public)]
        public void StoreCurrentPalette()
        {
            try
            {
                // A -1 from a taken user number is passed on to GetPaletteHandle, which returns
                // null for negative ids, so nothing else happens.
                int newId = CreateCurrentPalette(Session.CreateScriptToken(), RecordMode);
                GetPaletteHandle(newId);
            }
            catch (FaultException<TitanEmptyProgrammerException> ex)
            {
                // Capture error if handle hardware press instead of enter menu commit
                throw new ObvolinMenuErrorReportException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Stores the current selection into the palette of the current Titan user number
        /// </summary>
        [MenuAction("StoreCurrentPaletteReplace", "Store Palette", false, MenuAPIVisibility.Public)]
        public void StoreCurrentPaletteReplace()
        {
            AcwUserNumber current = CurrentPaletteNumber;
            var token = Session.CreateScriptToken();

            if (!IsUserNumberFree(current))
            {
                ReplaceIntoPalette(token, GetPaletteIdFromUserNumber(current));
            }
            else
            {
                int newId = CreateCurrentPalette(token, RecordMode);
                GetPaletteHandle(newId);
            }
        }

        /// <summary>
        /// Stores the current selection by replacing it into the selected palette.
        /// </summary>
        [MenuAction("ReplacePaletteOnSourceHandle", "Replace Palette", false, MenuAPIVisibility.Public)]
        public void ReplacePaletteOnRequestedHandle()
        {
            if (SelectedPaletteHandle != null)
            { 
                AcwTransactionToken token = Session.CreateScriptToken();
                ReplaceIntoPalette(token, SelectedPaletteHandle.PaletteId);
            }
        }

        /// <summary>
        /// Writes the programmer into an existing palette and applies it afterwards. A non-blank
        /// CurrentPaletteName renames the palette first. The name is cleared either way, so the
        /// next store does not reuse it.
        /// </summary>
        private void ReplaceIntoPalette(AcwTransactionToken token, int paletteId)
        {
            if (!string.IsNullOrWhiteSpace(CurrentPaletteName))
            {
                CueLibrary.RenamePlayback(token, paletteId, CurrentPaletteName);
            }

            CurrentPaletteName = "";

            try
            {
                // overwrite is true only on this replace path. The merge and update paths
                // update the palette per fixture.
                TitanPalettes.UpdatePalette(Session.CreateToken(), Programmers.CurrentProgrammerIds, paletteId, storePaletteMask.GetIncludeMask(), GetIncludeAllMaskForRecordMode(RecordMode), GetAliasMaskForRecordMode(RecordMode), overwrite: true, paletteMode: GetPaletteModeForUpdate(), autoUpdatePalettePlaybacks: settingsController.AutoUpdatePalettePlaybacks);

                PostUpdatePalette(paletteId); 
            }
            catch (FaultException<TitanException> ex)
            {
                throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
            }
        }

        /// <summary>
        /// Stores the current selection by merging it into the existing palette of the
        /// current user number
        /// </summary>
        [MenuAction("MergeCurrentPalette", "Merge Palette", false, MenuAPIVisibility.Public)]
        public void MergeCurrentPalette()
        {
            if (CurrentUidExists)
            {
                MergeIntoPalette(GetPaletteIdFromUserNumber(CurrentPaletteNumber));
            }
        }

        /// <summary>
        /// Updates the current selection into the current user number
        /// </summary>
        [MenuAction("UpdateCurrentPalette", "Update Palette", false, MenuAPIVisibility.Public)]
        public void UpdateCurrentPalette()
        {
            if (CurrentUidExists)
            {
                UpdatePalette(GetPaletteIdFromUserNumber(CurrentPaletteNumber));
            }
        }

        /// <summary>
        /// Replaces an existing palette by the current programmer selection, or creates 
        /// a new palette if the destination does not match a palette.
        /// </summary>
        /// <param name="handle">The handle to check against the merge source</param>
        [MenuAction("MergePaletteIfMatchesSourceHandle", "Merge Palette", false, MenuAPIVisibility.Public)]
        public void MergePaletteOnReqestedHandleIfMatched(Handle handle)
        {
            // Pressing the handle already chosen as merge source merges into it without a prompt.
            // Any other handle goes through the normal button store.
            if (SelectedPaletteHandle != null && HandleComparer.HandlesAreEqual(SelectedPaletteHandle, handle))
            {
                QuickMergePalette(handle);
            }
            else
            {
                StorePaletteOnPresetButton(handle.Group, handle.Index);
            }
        }

        /// <summary>
        /// Merges the current programmer selection into the palette referenced by SelectedPaletteHandle.
        /// </summary>
        [MenuAction("MergePaletteOnSourceHandle", "Merge Palette", false, MenuAPIVisibility.Public)]
        public void MergePaletteOnRequestedHandle()
        {
            if (SelectedPaletteHandle != null)
            {
                MergeIntoPalette(SelectedPaletteHandle.PaletteId);
            }
        }

        [MenuAction("UpdateSharedNormalMode", "Update Palette", false, MenuAPIVisibility.Public)]
        public void UpdateSharedNormalMode(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null && paletteHandle.Info != null)
            {
                GuessSharedMode(paletteHandle.Info.PaletteInfo.AttributeGroups, paletteHandle.Info.Mode, RecordMode);
            }
        }

        /// <summary>
        /// Replaces a palette if its an exact match for the Programmer Selection without any prompting.
        /// </summary>
        /// <param name="handle">The palette handle to be updated.</param>
        [MenuAction("QuickMergePalette", "Update Palette", true, MenuAPIVisibility.Public)]
        public void QuickMergePalette(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null && paletteHandle.Info != null)
            {
                // A quick merge uses the palette's own attribute groups as the include mask. With
                // no groups set it would record nothing, so it is refused.
                if (paletteHandle.Info.PaletteInfo.AttributeGroups == AcwRecordMask.None)
                {
                    throw new InvalidOperationException("Can't quick merge if the target palette has no attribute mask set");
                }

                try
                {
                    TitanPalettes.UpdatePalette(Session.CreateToken(), Programmers.CurrentProgrammerIds, paletteHandle.PaletteId, paletteHandle.Info.PaletteInfo.AttributeGroups, GetIncludeAllMaskForRecordMode(RecordMode), GetAliasMaskForRecordMode(RecordMode), overwrite: false, paletteMode: GetPaletteModeForUpdate(), autoUpdatePalettePlaybacks: settingsController.AutoUpdatePalettePlaybacks);
                    // The quick merge ends the user's mode choice, so the next store guesses
                    // again.
                    UserChangedStoreShared = false;
                    PostUpdatePalette(paletteHandle.PaletteId);
                }
                catch (FaultException<TitanException> ex)
                {
                    throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
                }
                catch (FaultException ex)
                {
                    throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
                }
            }
        }

        /// <summary>
        /// Turns a combined mode into one of the three single modes before an update.
        /// MinimumPaletteMode wins when set. Otherwise the highest flag present is used, so Free |
        /// Shared becomes Free and Instant | Free becomes Instant. A value that carries none of the
        /// three flags is returned unchanged.
        /// </summary>
        private AcwPaletteMode GetPaletteModeForUpdate()
        {
            AcwPaletteMode mode = StorePaletteMode;

            // A mode that is not a single mode is reduced to one.
            if (mode != AcwPaletteMode.Shared &&
                mode != AcwPaletteMode.Free &&
                mode != AcwPaletteMode.Instant)
            {
                if (MinimumPaletteMode != AcwPaletteMode.Unknown)
                {
                    mode = MinimumPaletteMode;
                }
                else if (mode.HasFlag(AcwPaletteMode.Instant))
                {
                    // Select the highest flag
                    mode = AcwPaletteMode.Instant;
                }
                else if (mode.HasFlag(AcwPaletteMode.Free))
                {
                    // Select the middle flag
                    mode = AcwPaletteMode.Free;
                }
                else if (mode.HasFlag(AcwPaletteMode.Shared))
                {
                    // Select the least flag
                    mode = AcwPaletteMode.Shared;
                }
            }

            return mode;
        }

        /// <summary>
        /// After an update, only fixtures that are both in the palette and in the current context
        /// selection are added to its selected set. Relevance is recomputed only when at least one
        /// matches.
        /// </summary>
        private void PostUpdatePalette(int paletteId)
        {
            var info = GetInfoItem(paletteId) as PaletteStateInfo;

            if (info != null)
            {
                int[] paletteFixtures = TitanPalettes.GetPalette(paletteId).PaletteFixtures.Intersect(selectionController.ContextSelection.AllSelectedFixtures.Select(handle => handle.FixtureId)).ToArray();

                if (paletteFixtures.Length > 0)
                {
                    foreach (var id in paletteFixtures)
                    {
                        info.SelectedFixtureIdsAdd(id);
                    }

                    info.UpdateRelvantToSelection(anyGroupSelected);
                }
            }
        }


        /// <summary>
        /// Replaces a palettte in titan via the Edit Palette menu option.
        /// </summary>
        /// <param name="handle"></param>
        [MenuAction("ReplacePalette", "Replace Palette", false, MenuAPIVisibility.Public)]
        public void ReplacePalette(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                AcwTransactionToken token = Session.CreateScriptToken();

                ReplaceIntoPalette(token, paletteHandle.TitanId);
            }
        }

        /// <summary>
        /// Updates the current programmer selection offsets from the palette entered
        /// </summary>
        [MenuAction("UpdateOffsetFromPalette", "Update Offset From Palette", false, MenuAPIVisibility.Public)]
        public void UpdateOffsetFromPalette(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null && editor.FixtureEditor.EditorInUse)
            {
                List<int> fixtureIds = editor.FixtureEditor.Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();

                fixtures.SetOffsetsToCurrentFromPalette(Programmers.CurrentProgrammerIds, fixtureIds, paletteHandle.TitanId);
            }
        }

        /// <summary>
        /// Updates the current programmer selection offsets from the palette of the current user number
        /// </summary>
        [MenuAction("UpdateOffsetFromCurrentPalette", "Update Offset From Palette", false, MenuAPIVisibility.Public)]
        public void UpdateOffsetFromCurrentPalette()
        {
            AcwUserNumber current = CurrentPaletteNumber;

            if (!IsUserNumberFree(current) && editor.FixtureEditor.EditorInUse)
            {
                List<int> fixtureIds = editor.FixtureEditor.Selection.AllSelectedFixtures.Select(hand => hand.TitanId).ToList();

                fixtures.SetOffsetsToCurrentFromPalette(Programmers.CurrentProgrammerIds, fixtureIds, GetPaletteIdFromUserNumber(current));
            }
        }

        /// <summary>
        /// Callback used by Titan when a palette is updated. Fires an event back to
        /// to all Titan users updating their data structures (if required).
        /// </summary>
        /// <param name="paletteId">Titan identifier of the palette</param>
        public void OnPaletteUpdated(int paletteId)
        {
            UpdateInfoItemAsync(paletteId);
        }

        /// <summary>
        /// Merges the current programmer selection into the given palette
        /// </summary>
        private void MergeIntoPalette(int paletteId)
        {
            try
            {
                TitanPalettes.UpdatePalette(Session.CreateToken(), Programmers.CurrentProgrammerIds, paletteId, storePaletteMask.GetIncludeMask(), GetIncludeAllMaskForRecordMode(RecordMode), GetAliasMaskForRecordMode(RecordMode), overwrite: false, paletteMode: GetPaletteModeForUpdate(), autoUpdatePalettePlaybacks: settingsController.AutoUpdatePalettePlaybacks);

                PostUpdatePalette(paletteId); 
            }
            catch (FaultException<TitanException> ex)
            {
                throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
            }
        }


        /// <summary>
        /// Records every attribute, with no include-all and no alias mask, whatever the current
        /// record mode and store mask are.
        /// </summary>
        private void UpdatePalette(int paletteId)
        {
            try
            {
                TitanPalettes.UpdatePalette(Session.CreateToken(), Programmers.CurrentProgrammerIds, paletteId, AcwRecordMask.AllAttributes, AcwRecordMask.None, AcwRecordMask.None, overwrite: false, paletteMode: GetPaletteModeForUpdate(), autoUpdatePalettePlaybacks: settingsController.AutoUpdatePalettePlaybacks);
                PostUpdatePalette(paletteId);
            }
            catch (FaultException<TitanException> ex)
            {
                throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
            }
        }

        /// <summary>
        /// Given a token creates a palette and assigns a handle.
        /// </summary>
        /// <param name="token">token for titan</param>
        /// <param name="group"></param>
        /// <param name="index">index</param>
        private PaletteHandle CreateCurrentPalette(AcwTransactionToken token, string group, int index)
        {
            try
            {
                return ClaimHandle(new PaletteHandle(handleController[group],
                                                                  index,
                                                                  CreateCurrentPalette(token, RecordMode)), token);
            }
            catch (FaultException<TitanEmptyProgrammerException> ex)
            {
                // Capture error if handle hardware press instead of enter menu commit
                throw new ObvolinMenuErrorReportException(ex.Message, ex);
            }
        }

        [MenuAction("QuickCreatePalette", "Create Palette", false, MenuAPIVisibility.Public)]
        public void QuickCreatePalette(Handle handle, String attributeMask, AcwUserNumber userNumber, string legend, int iconId)
        {
            if (handle != null && editor.FixtureEditor.EditorInUse)
            {
                // The store mask is swapped for the requested attribute mask only for this call.
                // The finally block restores it and clears UserChangedStoreShared, whether the
                // palette was created, the programmer was empty, or another fault escaped.
                var oldMask = storePaletteMask.AcwAttributeMask;

                try
                {
                    AcwTransactionToken token = Session.CreateScriptToken();

                    storePaletteMask.SetAttributeMask(attributeMask);

                    // A pure colour or pure position mask records with PaletteRecordMode.All.
                    // Every other mask uses the position-and-colour alias mode.
                    var mode = (storePaletteMask.AcwAttributeMask == AcwRecordMask.Colour || storePaletteMask.AcwAttributeMask == AcwRecordMask.Position) ? PaletteRecordMode.All : PaletteRecordMode.MattsSpecialMode;

                    CurrentPaletteName = legend;
                    // Starts from the requested number and moves to the next free one. Asking for
                    // 5 when 5 and 6 exist stores at 7.
                    CurrentPaletteNumber = GetNextFreeUserNumber(null, userNumber);
                   
                    if (settingsController.AutoLegend && string.IsNullOrEmpty(legend) && iconId == 0)
                    {
                        GetAutoPaletteLegend(storePaletteMask.AcwAttributeMask, StorePaletteMode, false, ref legend, ref iconId);
                    }

                    int newPaletteId = CreateCurrentPalette(token, mode);

                    if (iconId != 0)
                    {
                        SetIconId(token, newPaletteId, iconId);
                    }
                    else if (!string.IsNullOrEmpty(legend))
                    {
                        SetLegend(token, newPaletteId, legend);
                    }

                    ClaimHandle(new PaletteHandle(handle.Group, handle.Page, handle.Index, newPaletteId), token);
                }
                catch (FaultException<TitanEmptyProgrammerException>)
                {
                    //Do Nothing
                }
                finally
                {
                    UserChangedStoreShared = false;
                    storePaletteMask.AcwAttributeMask = oldMask;
                }
            }
        }


    [MenuAction("GetAutoPaletteLegendSuggestion", "Suggest Palette Legend", false, MenuAPIVisibility.Public)]
    public void GetAutoPaletteLegendSuggestion(string group, string legendPropertyId, string iconPropertyId)
    {
            String legend = String.Empty;
            int iconId = 0;

            AcwRecordMask mask = AcwRecordMask.None;

            // An unrecognised group name leaves the mask at None.
            switch (group)
            {
                case "Positions":
                    mask = AcwRecordMask.Position;
                    break;
                case "Beams":
                    mask = AcwRecordMask.Beam;
                    break;
                case "Colours":
                    mask = AcwRecordMask.Colour;
                    break;
                case "Effects":
                    mask = AcwRecordMask.Effect;
                    break;
                case "Media":
                    mask = AcwRecordMask.Gobo;
                    break;
            }

            GetAutoPaletteLegend(mask, GetGuessSharedMode(mask, RecordMode), false, ref legend, ref iconId);

            Provider.SetProperty(legendPropertyId, legend);
            Provider.SetProperty(iconPropertyId, iconId);
    }

    /// <summary>
    /// Suggests a legend or icon for a palette, in order of precedence: the legend and icon of the
    /// palette the last edit came from (only when fromPalette is set); the fixture function's
    /// swatch icon; the scaled caption of Zoom in a Shared gobo palette; the function caption,
    /// except for a pure position or pure colour mask or an Instant palette; and for a pure colour
    /// mask, an icon built from the programmer's fixture colours. Returns true when one of these
    /// produced something. legend and iconId are left as passed when nothing matched.
    /// </summary>
    public bool GetAutoPaletteLegend(AcwRecordMask mask, AcwPaletteMode paletteMode, bool fromPalette, ref String legend, ref int iconId)
    {
            // if the mask exactly matches the last thing edited
            bool found = false;

            FixtureFunction function = null;
            int paletteId;

            // mask is passed by reference, so the checks below use whatever value this call leaves
            // in it, not the caller's original mask.
            if (editor.FixtureEditor.TryGetLastEditedFixtureFunction(ref mask, out function, out paletteId))
            {
                if (fromPalette && paletteId != 0)
                {
                    PaletteHandle palHandle = GetPaletteHandle(paletteId);

                    if (palHandle != null)
                    {
                        legend = GetLegend(palHandle);
                        iconId = GetIconId(palHandle);
                        found = true;
                    }
                }

                // if it has a custom icon that as well
                if (!found && function.SwatchId > 0)
                {
                    var iconStream = editor.FixtureEditor.GetFixtureFunctionSwatch(function);

                    if (iconStream != null)
                    {
                        iconId = iconController.CreateIconFromStream(iconStream);
                        found = (iconId != 0);
                    }
                }

                //In a group palette an individual attributes change doesn't get named unless its zoom
                if (!found && ((mask & AcwRecordMask.Gobo) != 0) && paletteMode == AcwPaletteMode.Shared && function.Name == "Zoom")
                {
                    legend = function.GetScaledCaption(true);
                    found = true;
                }

                // Pure position and pure colour palettes are never named after the single
                // last-edited function.
                if (!found && mask != AcwRecordMask.Position && mask != AcwRecordMask.Colour && paletteMode != AcwPaletteMode.Instant )
                {
                    legend = function.GetCaption(true);
                    found = true;
                }
            }

            //Colour palettes fall back to an icon made from the programmer fixture colours.
            if (!found && mask == AcwRecordMask.Colour)
            {
                iconId = GenerateColourIcon(TitanProgrammers.GetProgrammerFixtures(Programmers.CurrentProgrammerIds).ToList());

                found = iconId != 0;
            }
            return found;
    }

        /// <summary>
        /// Creates a palette from the current programmer selection.
        /// </summary>
        /// <param name="token">Current thread token used by Titan</param>
        private int CreateCurrentPalette(AcwTransactionToken token, PaletteRecordMode recordMode)
        {
            // Guesses the mode first, so StorePaletteMode matches the current mask unless the user
            // chose one.
            GuessSharedMode(storePaletteMask.GetIncludeMask(), AcwPaletteMode.Unknown, recordMode);

            AcwUserNumber current = CurrentPaletteNumber;

            if (IsUserNumberFree(current))
            {
                int titanId = TitanPalettes.CreatePalette(token, StorePaletteMode, Programmers.CurrentProgrammerIds, storePaletteMask.GetIncludeMask(), GetIncludeAllMaskForRecordMode(recordMode), GetAliasMaskForRecordMode(recordMode), RecordPaletteReferences, settingsController.AutoUpdatePalettePlaybacks);

                CueLibrary.RenamePlayback(token, titanId, CurrentPaletteName);
                ((IAcwUserNumber)TitanPalettes).SetUserNumber(token, titanId, current);
                CurrentPaletteNumber = GetNextFreeUserNumber(null, current);
                CurrentPaletteName = string.Empty;
                PreviewPaletteName = string.Empty;
                return titanId;
            }

            return -1;
        }


        /// <summary>
        /// Colours that ColourDistanceComparer, with MatchDistance 4, treats as equal collapse to
        /// one entry before the icon is stored. Fixtures with no colour value are dropped first.
        /// </summary>
        private int GenerateColourIcon(List<int> fixtureIds)
        {
            IEnumerable<Color> colours = Fixtures.TitanFixtures.GetFixtureColours(Programmers.CurrentProgrammerIds, fixtureIds).Where(kvp => kvp.Value != null).Select(kvp => Color.FromArgb(kvp.Value.GetArgbValue()));

            HashSet<Color> managedColours = new HashSet<Color>(colours, new ColourDistanceComparer() {MatchDistance = 4});

            return iconController.StoreColourIcon(managedColours.ToList());
        }

        /// <summary>
        /// Sets the current source by group name
        /// </summary>
        /// <param name="group"></param>
        /// <param name="playbackId"></param>
        [MenuAction("SetSource", "Set Palette Source", false, MenuAPIVisibility.Public)]
        public void SetSource(string group, int playbackId)
        {
            SelectedPaletteHandle = handleController.GetHandle(group, playbackId) as PaletteHandle;

            if (SelectedPaletteHandle == null)
            {
                SelectedPaletteHandle = null;
            }
        }

        /// <summary>
        /// Sets the source from a handle 
        /// </summary>
        /// <param name="source"></param>
        [MenuAction("SetSourceHandle", "Set Source Handle", false, MenuAPIVisibility.Public)]
        public void SetSourceHandle(Handle source)
        {
            SelectedPaletteHandle = source as PaletteHandle;
        }

        /// <summary>
        /// Gets the handle of the palette with the given titan id.
        /// If the palette exists in Titan, but doesn't have a handle
        /// already then one is created first.
        /// </summary>
        /// <param name="titanId">Titan Id of the playback</param>
        public PaletteHandle GetPaletteHandle(int titanId)
        {
            // Returns the cached handle for the id. Otherwise it creates one in the "Unassigned"
            // group, but only when the playback is a palette. Ids that are negative, unknown or of
            // another playback type return null. Holds the handle controller's lock, so two
            // callers cannot create two handles for one palette.
            lock (handleController.SyncRoot)
            {
                PaletteHandle handle = null;

                if (TitanIdMap.TryGetValue(titanId, out handle))
                    return handle;

                if (IsPaletteIdValid(titanId))
                {
                    handle = ClaimHandle(new PaletteHandle("Unassigned", 0, 0, titanId));
                }

                return handle;
            }
        }

        /// <summary>
        /// Ensures that the supplied handle is allocated to the supplied titan id.
        /// Any link the titan id had previously will be destroyed unless the supplied handle matches
        /// that link.
        /// </summary>
        /// <param name="referenceHandle">The desired handle</param>
        /// <returns>The actual handle allocated (Should be referenceHandle)</returns>
        private PaletteHandle ClaimHandle(PaletteHandle referenceHandle, AcwTransactionToken token = null)
        {
            // A palette that already has a handle in the "Unassigned" group is moved to the
            // requested slot, and the existing handle is returned, not referenceHandle. A palette
            // already placed anywhere else throws InvalidOperationException; the preset palette
            // code catches this and leaves that palette where it is.
            lock (handleController.SyncRoot)
            {
                PaletteHandle existingHandle;

                if (TitanIdMap.TryGetValue(referenceHandle.PaletteId, out existingHandle))
                {
                    if (existingHandle.Group == "Unassigned")
                    {
                        // We want to reuse this existing handle. Move it to the desired destination
                        handleController.MoveHandle(token, existingHandle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                        return existingHandle;
                    }
                    else
                    {
                        throw new InvalidOperationException("Attempt to claim an already claimed handle");
                    }
                }

                handleController.ClaimHandle(token, referenceHandle);

                return referenceHandle;
            }
        }

        /// <summary>
        /// Gets the assigned palette based on the titanId
        /// </summary>
        /// <param name="titanId"></param>
        /// <returns></returns>
        public PaletteHandle GetAssigedPaletteHandle(int titanId)
        {
            PaletteHandle handle;

            if (TitanIdMap.TryGetValue(titanId, out handle))
                return handle;

            return null;
        }

        /// <summary>
        /// Checks whether a playback id has an existing palette
        /// </summary>
        /// <param name="paletteId">Titan Playback Id</param>
        /// <returns>True if the palette exists, false otherwise</returns>
        private bool IsPaletteIdValid(int paletteId)
        {
            // Negative ids, a missing cue library and non-palette playbacks all count as invalid.
            return paletteId >= 0 && CueLibrary != null && CueLibrary.TryGetPlaybackType(paletteId) == AcwPlaybackType.Palette;
        }



        /// <summary>
        /// Deletes the palette in the current view
        /// </summary>
        [MenuAction("DeleteCurrentPalette", "Delete Palette", false, MenuAPIVisibility.Public)]
        public void DeleteCurrentPalette()
        {
            DeletePalette(Session.CreateScriptToken(), GetPaletteIdFromUserNumber(CurrentPaletteNumber));
        }

        /// <summary>
        /// Deletes the palette with the given titan Id
        /// </summary>
        /// <param name="token">Token used with titan</param>
        /// <param name="titanId">Titan Id of the palette to delete</param>
        private void DeletePalette(AcwTransactionToken token, int titanId)
        {
            // The handle is released before the playback is deleted. A fault from the delete is
            // logged and not rethrown, and the cached info is removed either way. Looking up the
            // handle can create an unassigned one just so it can be released.
            PaletteHandle handle = GetPaletteHandle(titanId);

            if (handle != null)
            {
                handleController.ReleaseHandle(token, handle);
            }

            try
            {
                if (CueLibrary.PlaybackExists(titanId))
                {
                    CueLibrary.DeletePlayback(token, titanId, Session.ClientId);
                }
            }
            catch (FaultException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

            RemoveInfoItem(titanId);
        }


        /// <summary>
        /// Recalls the palette in the current view
        /// </summary>
        [MenuAction("ApplyCurrentPalette", "Apply Palette {0}", false, MenuAPIVisibility.Public)]
        public void RecallCurrentPalette()
        {
            ActionScript.AnnotateContextDescription(GetDescription(CurrentPaletteHandle, true).TrimStart(PaletteMaskId));
            RecallPalette(CurrentPaletteHandle, false);
        }

        /// <summary>
        /// Recalls the palette with the given handle
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="usePaletteTimes"></param>
        [MenuAction("ApplyPalette", "Apply Palette {0}", false, MenuAPIVisibility.Public)]
        public void RecallPalette(Handle handle, bool usePaletteTimes)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                var thisPalette = paletteHandle;

                if (thisPalette != null)
                {
                    ActionScript.AnnotateContextDescription(GetDescription(handle, true).TrimStart(PaletteMaskId));

                    using (Session.CreateThreadToken())
                    {
                        ApplyPalette(paletteHandle.TitanId, usePaletteTimes);
                    }
                }
            }
        }


        /// <summary>
        /// Recalls the palette with the given handle using the timed settings
        /// </summary>
        /// <param name="handle"></param>
        [MenuAction("ApplyTimedPalette", "Apply Palette {0} {1}s", false, MenuAPIVisibility.Public)]
        public void RecallTimedPalette(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                var thisPalette = paletteHandle;

                if (thisPalette != null)
                {
                    ApplyTimedPalette(paletteHandle.TitanId);
                }
            }
        }

        /// <summary>
        /// Recalls the palette with the given user number using the timed settings we
        /// have in the palette controller. This method is called from the
        /// function VALUE.
        /// </summary>
        /// <param name="userNumber">User number of the palette to apply</param>
        [MenuAction("ApplyTimedPaletteNumeric", "Apply Palette {0} {1}s", false, MenuAPIVisibility.Public)]
        public void RecallPaletteByUserNumber(float userNumber)
        {
            ApplyTimedPalette(GetPaletteIdFromUserNumber(new AcwUserNumber((int)userNumber)));
        }

        /// <summary>
        /// Recalls the palette with the given titan Id using the timed settings we
        /// have in the palette controller.
        /// </summary>
        /// <param name="titanId">Titan Id of the palette to apply</param>
        private void ApplyTimedPalette(int titanId)
        {
            // Next overlap is a percentage: a stored 50 is passed on as 0.5.
            AcwTimeSpan fadeTime = (AcwTimeSpan)Provider.GetProperty("Palette.NextFadeTime").Value;
            float overlap = Provider.GetPropertyFloat("Palette.NextOverlap") / 100f;
            
            Handle target = GetHandleFromId(titanId);

            if (target != null)
            {
                ActionScript.AnnotateContextDescription(GetDescription(target, true).TrimStart(PaletteMaskId), fadeTime.ToString());
            }

            using (Session.CreateThreadToken())
            {
                ApplyPalette(titanId, fadeTime, MasterPaletteTime, overlap, false);
            }
        }


        /// <summary>
        /// Recalls the a Palette
        /// </summary>
        /// <param name="titanId">Titan Id of the palette to apply</param>
        private void ApplyPalette(int titanId, bool usePaletteTimes)
        {
            // Uses the default time usage with the master time and master overlap; MasterOverlap
            // is already a 0 to 1 fraction.
            ApplyPalette(titanId, (AcwTimeSpan)AcwTimeUsage.Default, MasterPaletteTime, MasterOverlap, usePaletteTimes);
        }

        /// <summary>
        /// Recalls the palette with the given titan Id using the given
        /// fade time, overlap and master time settings.
        /// </summary>
        /// <param name="titanId">Titan Id of the palette to apply</param>
        /// <param name="fadeTime"></param>
        /// <param name="masterTime"></param>
        /// <param name="overlap"></param>
        private void ApplyPalette(int titanId, AcwTimeSpan fadeTime, AcwTimeSpan masterTime, float overlap, bool usePaletteTimes)
        {


            // With fixtures selected, a restore point is taken and the palette is applied to those
            // fixtures and the selected groups, in selection order. The next selection then starts
            // afresh. With nothing selected, a quick palette is fired only when that setting is
            // on; otherwise the call does nothing.
            if (editor.SelectionManager.ContextProgrammerSelection.SelectedFixtures.Count > 0)
            {
                var selectedGroupIds = Groups.GetSelectedGroupHandles(true, false).
                                                Select(item => item.TitanId).ToList();

                history.CreateRestorePoint(AcwRestoreType.RestoreTypeApplyPalette, null);

                var fixtureLocations = editor.SelectionManager.ContextProgrammerSelection.GetFixtureLocations();

                // usePaletteTimes false sends FireFlags.Instant, so the palette's stored times are
                // ignored.
                TitanPalettes.ApplyPaletteOrdered(Programmers.CurrentProgrammerIds, titanId, fixtureLocations, selectedGroupIds, null, fadeTime, masterTime, overlap, usePaletteTimes ? FireFlags.None : FireFlags.Instant, Session.ClientId, Programmers.ABOutputStream);

                editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;
            }
            else
            {
                if (settingsController.QuickPalettesEnabled)
                {
                    TitanPalettes.ApplyQuickPalette(Programmers.CurrentProgrammerIds, titanId, fadeTime, masterTime, overlap, usePaletteTimes ? FireFlags.None : FireFlags.Instant, Programmers.ABOutputStream, Session.ClientId);
                }
            }
        }

        private void IncludePalette(int titanId)
        {

            if (editor.SelectionManager.ContextProgrammerSelection.SelectedFixtures.Count > 0)
            {
                history.CreateRestorePoint(AcwRestoreType.RestoreTypeApplyPalette, null);
                // X positions are shifted so the leftmost fixture sits at 0: order positions 3, 4
                // and 6 become 0, 1 and 3.
                var zeroPoint = editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Min(h => h.OrderX);

                var fixtureLocations = editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Select(h => new AcwFixtureLocation() { Id = h.Handle.FixtureId, XPosition = h.OrderX - zeroPoint, YPosition = h.OrderY }).ToList();

                TitanPalettes.IncludePalette(Session.CreateToken(), Programmers.CurrentProgrammerIds, titanId, fixtureLocations, Session.ClientId);

                editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Recalls the a palette with a given titan id, to the current cue.
        /// </summary>
        [MenuAction("ApplyPaletteToPlayback", "Apply Filtered Palette {0}", false, MenuAPIVisibility.Public)]
        public void ApplyPaletteToPlayback(Handle handle, Handle playbackHandle, bool usePaletteTimes)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                var thisPalette = paletteHandle;

                if (thisPalette != null)
                {
                    ActionScript.AnnotateContextDescription(GetDescription(handle, true).TrimStart(PaletteMaskId));
                    ApplyPaletteToPlayback(playbackHandle, paletteHandle.TitanId, (AcwTimeSpan)AcwTimeUsage.Default, MasterPaletteTime, MasterOverlap, usePaletteTimes);
                }
            }
        }

        [MenuAction("ApplyTimedPaletteToPlayback", "Apply Timed Filtered Palette", false, MenuAPIVisibility.Public)]
        public void ApplyTimedPaletteToPlayback(Handle handle, Handle playbackHandle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                var thisPalette = paletteHandle;

                if (thisPalette != null)
                {
                    AcwTimeSpan fadeTime = (AcwTimeSpan)Provider.GetProperty("Palette.NextFadeTime").Value;
                    float overlap = Provider.GetPropertyFloat("Palette.NextOverlap") / 100f;

                    ActionScript.AnnotateContextDescription(GetDescription(handle, true).TrimStart(PaletteMaskId), fadeTime.ToString());
                    ApplyPaletteToPlayback(playbackHandle, paletteHandle.TitanId, fadeTime, MasterPaletteTime, overlap, false);
                }
            }
        }

        /// <summary>
        /// Recalls the palette with the given titan Id to the current
        /// Cue using the given fade time, overlap and master time settings.
        /// </summary>
        /// <param name="playbackHandle">Handle of the playback to apply the palette to</param>
        /// <param name="titanId">Titan Id of the palette to apply</param>
        /// <param name="fadeTime">Fade time (Overriding the default)</param>
        /// <param name="masterTime">Master time (Overriding the default)</param>
        /// <param name="overlap">Overlap value (Overriding the default</param>
        /// <param name="usePaletteTimes">Use the times already stored in the givn palette or not</param>
        private void ApplyPaletteToPlayback(Handle playbackHandle, int titanId, AcwTimeSpan fadeTime, AcwTimeSpan masterTime, float overlap, bool usePaletteTimes)
        {
            MemoryHandle thisMemory = playbackHandle as MemoryHandle;

            if (thisMemory != null)
            {
                MemoryStateInfo info = thisMemory.Info;

                if (info != null && info.Cue != null)
                {
                    // Targets the fixtures of the memory's cue, not the current selection. Handles
                    // that are not memories, or that have no cue info, are ignored.
                    TitanPalettes.ApplyQuickPaletteToFixtures(Programmers.CurrentProgrammerIds, titanId, info.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList(), fadeTime, masterTime, overlap, usePaletteTimes ? FireFlags.None : FireFlags.Instant, Programmers.ABOutputStream, Session.ClientId);

                    editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;

                }
            }
        }

        /// <summary>
        /// Renumbers the palette with the CurrentTitanUNumber from the palette with RenumberSource
        /// </summary>
        [MenuAction("RenumberCurrentPalette", "Renumber Palette", false, MenuAPIVisibility.Public)]
        public void RenumberCurrentPalette()
        {
            int titanId = GetPaletteIdFromUserNumber(RenumberSource);

            RenumberPalette(titanId, CurrentPaletteNumber);
        }

        /// <summary>
        /// Renumbers the palette with the given titan Id to the new user number
        /// </summary>
        /// <param name="titanId">The Titan Id of the palette to renumber</param>
        /// <param name="newUserNumber">The titan user number to renumber the palette to</param>
        public void RenumberPalette(int titanId, AcwUserNumber newUserNumber)
        {
            PaletteHandle handle = GetPaletteHandle(titanId);

            if (handle != null)
            {
                AcwUserNumber oldNumber = GetUserNumber(handle);
                ((IAcwUserNumber)TitanPalettes).SetUserNumber(Session.CreateToken(), handle.TitanId, newUserNumber);
            }
        }

        /// <summary>
        /// Swaps the current palette RenumberSource and CurrentPaletteNumber
        /// </summary>
        [MenuAction("SwapCurrentPaletteNumbers", "Swap Palette Numbers", false, MenuAPIVisibility.Public)]
        public void SwapCurrentPaletteNumbers()
        {
            AcwUserNumber oldNumber = RenumberSource;
            AcwUserNumber newNumber = CurrentPaletteNumber;

            PaletteHandle oldHandle = GetPaletteHandle(GetPaletteIdFromUserNumber(oldNumber));

            PaletteHandle newHandle = GetPaletteHandle(GetPaletteIdFromUserNumber(newNumber));

            // Numbers are swapped only when both palettes exist. Both renumbers share one script
            // token.
            if (oldHandle != null && newHandle != null)
            {
                AcwTransactionToken token = Session.CreateScriptToken();

                ((IAcwUserNumber)TitanPalettes).SetUserNumber(token, oldHandle.PaletteId, newNumber);
                ((IAcwUserNumber)TitanPalettes).SetUserNumber(token, newHandle.PaletteId, oldNumber);
            }
        }

        /// <summary>
        /// Updates the palette with the current user number and CurrentPaletteName
        /// </summary>
        [MenuAction("UpdatePaletteWithCurrentPaletteName", "Set Palette Legend", false, MenuAPIVisibility.Public)]
        public void UpdatePaletteWithCurrentPaletteName()
        {
            int titanId = GetPaletteIdFromUserNumber(CurrentPaletteNumber);

            // Palettes are only renamed when the current number resolves to a positive id.
            if (titanId > 0)
            {
                CueLibrary.RenamePlayback(Session.CreateToken(), titanId, CurrentPaletteName);
                CurrentPaletteName = string.Empty;
            }
        }


        /// <summary>
        /// Gets/Sets where preset palettes are placed when fixtures are patched.
        /// </summary>
        public PatchPresetPalettes PresetPalettesOption
        {
            get { return presetPalettesOption.Value; }
            set { presetPalettesOption.Value = value; }
        }

        [MenuProperty("PresetPalettesOption", false, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<PatchPresetPalettes> presetPalettesOption = new DistributedProperty<PatchPresetPalettes>()
                                                                                       {
                                                                                           DisplayName = "Preset Palettes",
                                                                                           Value = PatchPresetPalettes.No
                                                                                       };

        public enum PaletteRecordMode
        {
            Channel,
            Group,
            All,
            MattsSpecialMode
        }

        public enum PatchPresetPalettes
        {
            No,
            Workspaces,
            Presets
        }

        public delegate void TwoItemHandlesBooleanHandler(Handle firstHandle, Handle secondHandle, bool boolValue);

        private delegate void PreaparePresetPalettesHandler(string paletteGroup, string handleGroup, int handlePage, int handleIndex);

        Dictionary<string, HandleReference> presetHandlesLocations = new Dictionary<string, HandleReference>();
       
        [MenuAction("SetDestinationHandlesPerPresetGroup", "Create Preset Palette", false, MenuAPIVisibility.Public)]
        public void SetDestinationHandlesPerPresetGroup(string paletteGroup, string handleGroup, int handlePage, int handleIndex)
        {
            presetHandlesLocations[paletteGroup] = new HandleReference(handleGroup, handlePage, handleIndex);
        }

        private delegate void FixturePresetHandler(List<int> fixtures, PatchPresetPalettes option);

        [MenuAction("CreatePresetPalettes", "Create Preset Palette", false, MenuAPIVisibility.Public)]
        public void CreatePresetPalettes(List<int> fixtures, PatchPresetPalettes option)
        {
            // The locations set through SetDestinationHandlesPerPresetGroup are used by one call
            // only. The finally block clears them even on early return or failure.
            try
            {
                AcwTransactionToken token = Session.CreateScriptToken();

                // PatchPresetPalettes.No returns before anything is sent, and the finally block
                // still clears the locations.
                if (option == PatchPresetPalettes.No)
                    return;

                var titanIds = TitanPalettes.CreateOrMergePresetPalettes(Session.CreateToken(), fixtures, Session.ClientId);

                if (option == PatchPresetPalettes.Presets)
                {
                    // Each palette goes to the page and index supplied with it

                    foreach (var titanId in titanIds)
                    {
                        if (IsPaletteIdValid(titanId.PaletteId))
                            try
                            {
                                // The back end gives pages starting at 1, and handles use pages
                                // starting at 0. Page 1 and page 0 both land on 0. Entries with a
                                // negative index are not placed.
                                if (titanId.Index >= 0) 
                                {
                                    ClaimHandle(new PaletteHandle("PresetFlashes", Math.Max(titanId.Page - 1, 0), titanId.Index, titanId.PaletteId), token);
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                    }
                }

                if (option == PatchPresetPalettes.Workspaces)
                {

                    // Thread shared over all preset groups and incrementing index
                    foreach (var presetLoc in presetHandlesLocations)
                    {
                        HandleReference loc = presetLoc.Value;

                        for (int i = 0; i < titanIds.Count; i++)
                        {

                            // Each location only receives palettes whose Group matches its preset
                            // group key.
                            if (titanIds[i].Group != presetLoc.Key)
                                continue;

                            if (handleController.GetHandle(loc) != null)
                            {
                                i--;
                                loc = loc++;
                            }
                            else 
                                if (IsPaletteIdValid(titanIds[i].PaletteId))
                                try
                                {
                                    ClaimHandle(new PaletteHandle(loc.Group, loc.Page, loc.Index, titanIds[i].PaletteId), token);
                                }
                                catch (InvalidOperationException)
                                {
                                    i--;
                                }
                                finally
                                {
                                    loc = loc++;
                                }
                        }
                    }
                }

            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                presetHandlesLocations.Clear();
            }
        }

        #endregion

        #region Pixel Mapping

        /// <summary>
        /// Loads the palette into the editor for editing
        /// </summary>
        [MenuAction("Edit", "Edit Palette", false, MenuAPIVisibility.Public)]
        public void EditPalette(Handle handle)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                // The editor is cleared first, so only the palette's fixtures, plus every fixture
                // of its shared fixture types, end up selected.
                editor.Clear(AcwRecordMask.AllAttributes, false, false, 0);

                var paletteId = paletteHandle.PaletteId;

                List<int> fixtureList = new UniqueList<int>();

                // palette fixtures
                var plPalette = TitanPalettes.GetPaletteFixtures(paletteId, AcwPaletteMode.Instant);

                // Getting what fixtures should be added/selected 
                var plSelectSharedFixtures = TitanPalettes.GetSharedFixtureTypes(paletteId);
                
                UniqueList<int> allFixtures=new UniqueList<int>();

                foreach (var fixtureTypeId in plSelectSharedFixtures)
                {
                    allFixtures.AddRange(Fixtures.TitanFixtures.GetFixturesOfModel(fixtureTypeId));
                }

                UpdatePaletteSelection.AddSelectFixturesWithTitanIds(Enumerable.Union(plPalette,allFixtures.Select(item=>new AcwFixtureLocation(item))), new SelectionPattern());

                editor.FixtureEditor.LocateSelectedFixtures(true);

                IncludePalette(paletteHandle.TitanId);

                // update shape layout..
                editor.ShapeEditor.SelectLastShape();
                
                // The store mode is set to the palette's own mode, so storing it again keeps that
                // mode.
                StorePaletteMode = paletteHandle.Info.PaletteInfo.PaletteMode;
            }
        }

        public List<AcwFixtureLocation> GetPaletteFixtures(PaletteHandle handle, AcwPaletteMode include)
        {
            return TitanPalettes.GetPaletteFixtures(handle.PaletteId, include);
        }

        [MenuAction("GetPaletteGroups", "Get Palette Groups", false, MenuAPIVisibility.Public)]
        public void GetPaletteGroups(Handle handle, string propertyId)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                Provider.SetProperty(propertyId, paletteHandle.Info.PaletteInfo.AttributeGroups);
            }
        }
        #endregion

        #region XML Setup

        /// <summary>
        /// The node name of PaletteController within the XML, "paletteController"
        /// </summary>
        public override string XmlNodeName
        {
            get { return "paletteController"; }
        }

        /// <summary>
        /// Saves the Palette Controller as XML. The palette controller
        /// as Titan as its storage backend therefore we do not save
        /// any palettes here.
        /// </summary>
        /// <param name="writer"></param>
        public override void Save(XmlWriter writer)
        {
            // Palettes remain on the back end under Titan regardless
            // So we don't need to save any palettes here.
        }

        /// <summary>
        /// Loads the Palette Controller from XML. As Titan
        /// (the back end) has the actual data, we do not load
        /// any palettes here.
        /// </summary>
        /// <param name="node"></param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            // titanUpdated becomes true only when at least one preset reference was sent to the
            // back end. Palette and preset errors are collected so the rest of the file still
            // loads; a single exception is thrown at the end when any failed.
            titanUpdated = false;

            if (node == null || node.Name != XmlNodeName)
                throw new ObvolinLoadShowException("Attempt to load a PaletteController from a node that isn't a paletteController");

            AcwTransactionToken token = Session.CreateScriptToken();

            bool success = true;

            //Fixup handles. Checks current xml against titan palette user numbers and warns if they are different.
            //Abandons load if the user numbers are not the same and the xmlNode contains a figure.
            //Should never fire if successfully tested against 1.3 panel.
            //Only really intended to workaround missing 1.2.2 user numbers
            foreach (XmlNode paletteNode in node.SelectNodes(Palette.XmlName))
            {
                try
                {
                    Palette storedPalette = new Palette(paletteNode);
                    PaletteHandle loadedHandle = GetPaletteHandle(storedPalette.TitanId);

                    // A stored user number that differs from the back end's aborts that palette's
                    // entry unless the stored number is 0, which is only logged as a warning.
                    if (GetUserNumber(loadedHandle) != (AcwUserNumber)(int)storedPalette.UserNumber)
                    {
                        Exception ex = new ArgumentException(string.Format("Attempting to load old style palettes with differing user numbers {0} {1}. Titan IDs: {2} and {3}", GetUserNumber(loadedHandle), storedPalette.UserNumber, loadedHandle.TitanId, storedPalette.TitanId));

                        if (storedPalette.UserNumber != 0)
                        {
                            throw ex;
                        }
                        else
                        {
                            ExceptionManager.LogException(ex, TraceEventType.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    success = false;

                    ExceptionManager.LogException(new ObvolinLoadShowException("Error loading a palette in the palette controller", ex) { Data = { { "XmlFragment", paletteNode.OuterXml } } }, TraceEventType.Warning);
                }
            }

            // Runs after the palette check and before the stored settings below, so menu state is
            // reset and the file's values then override the defaults.
            RefreshProperties();

            // Load a handle to the master cue time as a fade time value
            XmlNode masterFadeTimeNode = node.SelectSingleNode("masterFadeTime/text()");
            float fadeTime = 0;

            // Parsed with the invariant culture, so "2.5" means 2.5 seconds on every locale. The
            // value also becomes the next fade time.
            if (masterFadeTimeNode != null && float.TryParse(masterFadeTimeNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out fadeTime))
            {
                MasterPaletteTime = AcwTimeSpan.FromSeconds(fadeTime);
                SetFadeTime(MasterPaletteTime);
            }

            XmlNode masterOverlapNode = node.SelectSingleNode("masterOverlap/text()");
            float overlap = 0;

            if (masterOverlapNode != null && float.TryParse(masterOverlapNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out overlap))
            {
                MasterOverlap = overlap;
            }

            XmlNode recordModeNode = node.SelectSingleNode("recordMode/text()");

            if (recordModeNode != null)
            {
                    // Parsed outside any try block, so an unknown mode name leaves Load at this
                    // point, unlike the collected palette and preset errors.
                    RecordMode = (PaletteRecordMode)Enum.Parse(typeof(PaletteRecordMode), recordModeNode.Value);
            }

            {
                XmlNode presetPalettesHardwareNode = node.SelectSingleNode("presetPalettesHardware");

                if (presetPalettesHardwareNode != null)
                {
                    foreach (XmlNode presetReferenceNode in presetPalettesHardwareNode.SelectNodes("presetPaletteReference"))
                    {
                        try
                        {
                            if (presetReferenceNode == null || presetReferenceNode.Name != "presetPaletteReference")
                                throw new ObvolinLoadShowException("Attempt to load a preset palette reference from a node that isn't a preset palette reference or is null");

                            string group = presetReferenceNode.SelectSingleNode("@group").Value;
                            int index = int.Parse(presetReferenceNode.SelectSingleNode("@id").Value, CultureInfo.InvariantCulture);
                            int titanId = Int32.Parse(presetReferenceNode.SelectSingleNode("@titanId").Value);

                            TitanPalettes.SetPresetPaletteInformation(token, titanId, group, index);

                            titanUpdated = true;
                        }
                        catch (Exception ex)
                        {
                            success = false;

                            ExceptionManager.LogException(new ObvolinLoadShowException("Error loading a preset palette reference in the palette controller", ex) { Data = { { "XmlFragment", (presetReferenceNode == null ? "Null" : presetReferenceNode.OuterXml) } } }, TraceEventType.Warning);
                        }
                    }
                }

                XmlNode presetPalettesTouchNode = node.SelectSingleNode("presetPalettesTouch");

                if (presetPalettesTouchNode != null)
                {
                    foreach (XmlNode presetReferenceNode in presetPalettesTouchNode.SelectNodes("presetPaletteReference"))
                    {
                        try
                        {
                            if (presetReferenceNode == null || presetReferenceNode.Name != "presetPaletteReference")
                                throw new ObvolinLoadShowException("Attempt to load a preset palette reference from a node that isn't a preset palette reference or is null");

                            string group = presetReferenceNode.SelectSingleNode("@group").Value;
                            int index = Int32.Parse(presetReferenceNode.SelectSingleNode("@id").Value, CultureInfo.InvariantCulture);
                            int titanId = Int32.Parse(presetReferenceNode.SelectSingleNode("@titanId").Value);

                            TitanPalettes.SetPresetPaletteInformation(token, titanId, group, index);

                            titanUpdated = true;
                        }
                        catch (Exception ex)
                        {
                            success = false;

                            ExceptionManager.LogException(new ObvolinLoadShowException("Error loading a preset palette reference in the palette controller", ex) { Data = { { "XmlFragment", (presetReferenceNode == null ? "Null" : presetReferenceNode.OuterXml) } } }, TraceEventType.Warning);
                        }
                    }
                }
            }

            if (!success)
                throw new ObvolinLoadShowException("Failed to load one or more palettes");

        } // End of Method

        #endregion

        #region Initialise / Reset / Dispose

        /// <summary>
        /// Clears and resets the palette controller
        /// </summary>
        public override void Reset()
        {
            // The base reset runs first, then cached handles, then menu properties. A map rebuild
            // still queued from the previous show is dropped last.
            base.Reset();

            TitanIdMap.Clear();

            RefreshProperties();

            BackgroundRefreshFixtureToPalettesMap.AbandonDefered();
        }

        /// <summary>
        /// Sets up the Palette controller on Intialise
        /// </summary>
        public override void InitialiseShow()
        {
            // The handle map is refreshed before every palette gets a handle, and the fixture
            // cache is invalidated only after that, so the queued rebuild sees all handles.
            base.InitialiseShow();

            TitanIdMap.Refresh();

            SynchroniseHandlesWithTitan(null);

            if (ProcessRelevantPalettes)
            {
                InvalidateFixtureCache();
            }

            if (ProcessPalettesInProgrammer)
            {
                UpdatePalettesInProgrammerAsync();
            }
        }

        public ActionProvider GetActionProvider()
        {
            return Provider;
        }


        #endregion

        #region Settings save

        [MenuAction("FillPlaybackOptions", "Fill Playback Options", false, MenuAPIVisibility.Public)]
        public void FillPlaybackOptions(Handle handle)
        {
            if (handle is PaletteHandle)
            {
                PaletteHandle castHandle = handle as PaletteHandle;
                FireNestedPalettes = castHandle.Info.PaletteInfo.FireNestedPalettes;
            }
        }

        [MenuAction("SavePlaybackOptions", "Save Playback Options", false, MenuAPIVisibility.Public)]
        public void SavePlaybackOptions(Handle handle)
        {
            if (handle is PaletteHandle)
            {
                PaletteHandle castHandle = handle as PaletteHandle;

                CueLibrary.SetPlaybackPropertyValue(Session.CreateToken(), castHandle.PaletteId, new TitanProperty<PlaybackProperties>(PlaybackProperties.FirePalettes, FireNestedPalettes));
            }
        }

        /// <summary>
        /// Gets/Sets whether nested palettes are fired
        /// </summary>
        public bool FireNestedPalettes
        {
            get { return fireNestedPalettes.Value; }
            set { fireNestedPalettes.Value = value; }
        }
        [MenuProperty("FireNestedPalettes", false, MenuAPIVisibility.Public)]
        private readonly MenuProperty<bool> fireNestedPalettes = new MenuProperty<bool>() { Value = true };

        protected virtual IPaletteLibrary TitanPalettes
        {
            // Null while no session is connected. GetPaletteIdFromUserNumber and
            // SynchroniseHandlesWithTitan check for this.
            get { return titanPalettesClient != null ? titanPalettesClient.Client : null; }
        }



        protected virtual IProgrammer TitanProgrammers
        {
            get { return titanProgrammersClient != null ? titanProgrammersClient.Client : null; }
        }

        protected virtual IShapeLibrary TitanShapes
        {
            get { return titanShapesClient != null ? titanShapesClient.Client : null; }
        }


        private TitanClientAdaptor<IPaletteLibrary, INullInterface> titanPalettesClient;
        private TitanClientAdaptor<IProgrammer, INullInterface> titanProgrammersClient;
        private TitanClientAdaptor<IShapeLibrary, INullInterface> titanShapesClient;

        /// <summary>
        /// The three clients are fetched before the base handler runs and cleared before the base
        /// disconnect handler runs. Code those handlers reach sees clients that match the session
        /// state.
        /// </summary>
        protected override void OnSessionConnected(object sender, EventArgs e)
        {
            titanPalettesClient = Session.GetClient<IPaletteLibrary>();
            titanProgrammersClient = Session.GetClient<IProgrammer>();
            titanShapesClient = Session.GetClient<IShapeLibrary>();

            base.OnSessionConnected(sender, e);
        }

        protected override void OnSessionDisconnected(object sender, EventArgs e)
        {
            titanPalettesClient = null;
            titanProgrammersClient = null;
            titanShapesClient = null;

            base.OnSessionDisconnected(sender, e);
        }

        private bool disposed = false;

        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing)
        {
            // disposed is set and the base class disposed in finally, so a failure while detaching
            // still marks the object disposed. A second call skips the cleanup.
            try
            {
                if (disposing && (!disposed))
                {
                    if (UpdatePaletteSelection != null)
                    {
                        UpdatePaletteSelection.Dispose(); 
                    }

                    // Assigning null through the property disposes the current map.
                    TitanIdMap = null;
                    FixtureToPaletteMapping = null;

                    if (selectionController != null)
                    {
                        selectionController.ContextSelection.SelectionChanged -= new EventHandler<FixtureSelectionChangedEventArgs>(Selection_FixtureSelectionChanged);
                        selectionController.ContextSelection.ContextSelectionChanged -= new EventHandler(SelectionManager_ContextSelectionChanged);
                    }

                    if (fixtures != null)
                    {
                        fixtures.FixturesPatched -= new EventHandler<Titan.Controllers.Handles.EventArgs<AcwClientId>>(fixtures_FixturePatched);
                        fixtures.FixtureExchanged -= new EventHandler<Titan.Controllers.Handles.EventArgs<IEnumerable<int>>>(fixtures_FixtureExchanged);
                    }
                }
            }
      
            finally
            {
                disposed = true;

                // Call Base Class
                //
                base.Dispose(disposing);
            }
        }

        #endregion

        #region IHandleFunctionProvider methods

        /// <summary>
        /// Handles that are not palette handles throw on the cast. With a legend, the short form is
        /// the legend alone and the long form is "Palette 5 'Red'"; without one, both give "Palette
        /// 5".
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            PaletteHandle thisPalette = (PaletteHandle)handle;

            string legend = GetLegend(handle);
            AcwUserNumber userNr = GetUserNumber(handle);

            if (!string.IsNullOrEmpty(legend))
            {
                if (shortDescription)
                {
                    return legend;
                }
                else
                {
                    return string.Format("Palette {0} '{1}'", userNr, legend);
                }
            }
            else
            {
                return string.Format("Palette {0}", userNr);
            }
        }

        /// <summary>
        /// Every handle passed must be a palette handle, or the loop throws on the cast. Each
        /// deletion schedules a map rebuild, which the deferral delay batches.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (PaletteHandle nextHandle in handles)
            {
                DeletePalette(token, nextHandle.PaletteId);

                SelectedPaletteHandle = null;
                BeginRefreshFixtureToPalettesMap();
            }
        }

        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            foreach (var srcHandle in srcHandles)
            {
                PaletteHandle palette = srcHandle.Handle as PaletteHandle;

                if (palette != null)
                {
                    try
                    {
                        // The copy gets a new playback id. The new handle is claimed before
                        // properties are copied onto it, so a claim failure leaves the source
                        // untouched.
                        int newTitanId = CueLibrary.CopyPlayback(token, palette.TitanId, Session.ClientId);
                        if (copyLegend)
                        {
                            CueLibrary.RenamePlayback(token, newTitanId, GetLegend(palette));
                        }
                        
                        PaletteHandle srcHandle1 = new PaletteHandle(destGroup, destPage, srcHandle.DestinationIndex, newTitanId);
                        ClaimHandle(srcHandle1, token);
                        srcHandle1.CopyProperties(palette);

                    }
                    catch (FaultException<TitanException> ex)
                    {
                        throw new ObvolinMenuErrorReportException("Unable to copy Palette.", ex);
                    }
                }
            }
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }


        private string AllowedHandleGroups
        {
            get { return Provider.GetPropertyString("Global.PaletteHandleGroups"); }
        }
        
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return ActionParameter.SplitStringList(AllowedHandleGroups).Contains(group);
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes) { }

        /// <summary>
        /// Palettes keep no notes, so this is always empty and SetNotes ignores its input.
        /// </summary>
        public string GetNotes(Handle handle) { return string.Empty; }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            PaletteHandle paletteHandle = (PaletteHandle)handle;

            SetLegend(token, paletteHandle.TitanId, newLegend);
        }

        /// <summary>
        /// Refreshes the palette menu when the renamed palette is the one being shown. SetIconId
        /// does the same.
        /// </summary>
        private void SetLegend(AcwTransactionToken token, int paletteId, string newLegend)
        {
            CueLibrary.RenamePlayback(token, paletteId, newLegend);

            if (CurrentPaletteHandle != null && paletteId == CurrentPaletteHandle.TitanId)
            {
                OnCurrentHandleChanged();
            }
        }

        public string GetLegend(Handle handle)
        {
            var itemInfo = GetInfo(handle) as PaletteStateInfo;

            if (itemInfo != null && itemInfo.PaletteInfo != null)
            {
                return itemInfo.PaletteInfo.Name;
            }
            else
            {
                return string.Empty;
            }
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            PaletteHandle paletteHandle = (PaletteHandle)handle;

            SetIconId(token, paletteHandle.TitanId, iconId);
        }

        private void SetIconId(AcwTransactionToken token, int paletteId, int iconId)
        {
            CueLibrary.SetPlaybackPropertyValue(token, paletteId, new TitanProperty<PlaybackProperties>(PlaybackProperties.IconId, iconId));

            if (CurrentPaletteHandle != null && paletteId == CurrentPaletteHandle.TitanId)
            {
                OnCurrentHandleChanged();
            }
        }

        public int GetIconId(Handle handle)
        {
            var itemInfo = GetInfo(handle) as PaletteStateInfo;

            if (itemInfo != null && itemInfo.PaletteInfo != null)
            {
                return itemInfo.PaletteInfo.IconId;
            }
            else
            {
                return 0;
            }
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                CueLibrary.SetPlaybackPropertyValue(token, paletteHandle.PaletteId, new TitanProperty<PlaybackProperties>(PlaybackProperties.Halo, newHalo));
            }
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            PaletteStateInfo paletteInfo = ((IHandleFunctionProvider) this).GetInfo(handle) as PaletteStateInfo;

            if (paletteInfo != null && paletteInfo.PaletteInfo != null)
            {
                return haloView.GetDisplayHalo(paletteInfo.PaletteInfo.Halo, AcwColour.Empty);
            }

            return AcwColour.Empty;
        }

        public StateInfo GetInfo(Handle handle)
        {
            PaletteHandle paletteHandle = (PaletteHandle)handle;

            // A palette id of 0 gets no info. The request is logged at information level, and null
            // is returned.
            if (paletteHandle.PaletteId == 0)
            {
                ExceptionManager.LogException(new ObvolinException("Information was requested from the palette controller for a palette with an id of zero. This is expected when loading v1.2 shows into future versions but otherwise should never happen."), TraceEventType.Information);
                return null;
            }

            // Taken so that info reads wait for UpdateInfoItem, which holds the same lock while it
            // replaces an entry.
            lock (fixturePaletteMappingLock)
            {
                return GetInfoItem(paletteHandle.PaletteId);
            }
        }



        public StateInfo GetInfo(Handle handle, GetInfoOptions options)
        {
            PaletteHandle paletteHandle = (PaletteHandle)handle;

            if (paletteHandle.PaletteId == 0)
            {
                ExceptionManager.LogException(new ObvolinException("Information was requested from the palette controller for a palette with an id of zero. This is expected when loading v1.2 shows into future versions but otherwise should never happen."), TraceEventType.Information);
                return null;
            }

            lock (fixturePaletteMappingLock)
            {
                return GetInfoItem(paletteHandle.PaletteId, options);
            }
        }

        public PaletteStateInfo GetInfo(int paletteId)
        {
            return GetInfoItem(paletteId) as PaletteStateInfo;
        }

        public PaletteStateInfo GetInfo(int paletteId, GetInfoOptions options)
        {
            return GetInfoItem(paletteId, options) as PaletteStateInfo;
        }

        public void RegisterInfoClient(object client, Handle handle) { }

        public void DeRegisterInfoClient(object client, Handle handle) { }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            PaletteHandle paletteHandle = (PaletteHandle)handle;

            if (paletteHandle != null)
            {
                PaletteStateInfo info = GetPaletteInfo(paletteHandle);
                if (info != null && info.PaletteInfo != null)
                {
                    return info.PaletteInfo.UserNumber;
                }
            }

            return new AcwUserNumber(0);
        }

        public bool IsUserNumberFree(AcwUserNumber userNumber)
        {
            // Only positive numbers can be free, so 0 and below always report as taken.
            return userNumber > new AcwUserNumber(0) && !((IAcwUserNumber)TitanPalettes).DoesUserNumberExist(userNumber);
        }

        /// <summary>
        /// A palette's own current number counts as free, so renumbering a palette to its existing
        /// number is allowed.
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            PaletteHandle paletteHandle = handle as PaletteHandle;

            if (paletteHandle != null)
            {
                PaletteStateInfo info = paletteHandle.Info;
                if (info != null && info.PaletteInfo != null && info.PaletteInfo.UserNumber == userNumber)
                {
                    return true;
                }
            }

            return IsUserNumberFree(userNumber);
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // An empty start number searches from 1.
            AcwUserNumber realStart = start.IsEmpty ? new AcwUserNumber(1) : start;

            return ((IAcwUserNumber)TitanPalettes).GetNextFreeUserNumber(realStart, true);
        }

        public bool CanSetUserNumber
        {
            get { return true; }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            // Numbers of zero or below are ignored.
            if (userNumber > new AcwUserNumber(0))
            {
                PaletteHandle paletteHandle = (PaletteHandle)handle;

                RenumberPalette(paletteHandle.TitanId, userNumber);
            }
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            ((IAcwUserNumber)TitanPalettes).SetUserNumbers(token, idToUserNumber);
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            Dictionary<int, AcwUserNumber> mapping = new Dictionary<int, AcwUserNumber>();

            foreach (var info in handles.Select(h => (PaletteStateInfo) ((IHandleFunctionProvider) this).GetInfo(h)))
            {
                if (info != null && info.PaletteInfo != null)
                {
                    mapping[info.PaletteInfo.Id] = info.PaletteInfo.UserNumber;
                }
            }

            return mapping;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            var handleIds = handles.Select(h => ((PaletteHandle)h).PaletteId);
            var handleIdsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((PaletteHandle)h).PaletteId));

            return ((IAcwUserNumber) TitanPalettes).GetSequentialUserNumberMapping(handleIds, handleIdsToIgnore, ref start, first);
        }

        private int GetPaletteIdFromUserNumber(AcwUserNumber userId)
        {
            if (TitanPalettes != null)
            {
                return ((IAcwUserNumber)TitanPalettes).GetTitanIdFromUserNumber(userId);
            }
            else
            {
                return 0;
            }
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // Handles still in the "Unassigned" group are left out unless asked for.
            return TitanIdMap.AllHandles.Where(handle => handle != null && (handle.Group != "Unassigned" || includeUnassignedHandles));
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return GetPaletteHandle(GetPaletteIdFromUserNumber(userNumber));
        }

        public Handle GetHandleFromId(int id)
        {
            return GetPaletteHandle(id);
        }

        /// <summary>
        /// A null or empty list returns an empty list. Ids with no palette are dropped, and the
        /// rest are quick-assigned in user number order.
        /// </summary>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            var handles = new List<Handle>();

            if ((titanIds == null) || (!titanIds.Any()))
            {
                return handles;
            }

            foreach (var id in titanIds)
            {
                var handle = GetPaletteHandle(id);

                if (handle != null)
                {
                    handles.Add(handle);
                }
            }

            if (handles.Any())
            {
                handles = handles.OrderBy(x => x.UserNumber).ToList();
                handleController.QuickAssign(handles, unassigned);
            }

            return handles;
        }


        public PaletteStateInfo GetPaletteInfo(PaletteHandle handle)
        {
            return GetInfo(handle) as PaletteStateInfo;
        }

        public PaletteStateInfo GetPaletteInfo(PaletteHandle handle, GetInfoOptions options)
        {
            return GetInfo(handle, options) as PaletteStateInfo;
        }
        #endregion

        #region Info Management

        protected override void UpdateInfoItem(int id, StateInfo infoObject)
        {
            lock (fixturePaletteMappingLock)
            {
                base.UpdateInfoItem(id, infoObject);
            }
        }

        /// <summary>
        /// Runs for each refresh of one palette's state. It captures the old fixture list before
        /// PaletteInfo is replaced, so the map update can compare old against new. With no previous
        /// PaletteInfo, the old list is empty, and the first load of a palette that has fixtures
        /// takes the in-place add branch.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                PaletteStateInfo paletteInfo = (PaletteStateInfo) info;

                List<int> previousPaletteFixtures = paletteInfo.PaletteInfo != null ? paletteInfo.PaletteInfo.PaletteFixtures : new List<int>(0);

                paletteInfo.PaletteInfo = TitanPalettes.GetPalette(id);
                // Forces a synchronous refresh of the palette's cue info.
                // AddFixtureMappingsForPalette reads control ids from CueInfo, so a stale cue
                // would map global fixtures wrongly.
                paletteInfo.CueInfo = cueController.GetCueInfo(paletteInfo.PaletteInfo.CueId, GetInfoOptions.ForceSyncUpdateOnStale);

                if (ProcessRelevantPalettes)
                {
                    UpdateFixtureToPaletteMap(paletteInfo, previousPaletteFixtures, paletteInfo.PaletteInfo.PaletteFixtures);
                }

                paletteInfo.OnUpdated();
            }
            catch (FaultException<TitanPlaybackNotFoundException>)
            {
                // This state seems to occur when a palette is deleted and a request for its state info
                // was made just before it was deleted. In this instance, titan throws back an exception pointing
                // at where the playback used to be.
                // Since the task manager cancels outstanding tasks when the playback deletes a method call, which would
                // throw back an exception in this instance won't be executed.
                PlaybackNotFound(id);

                if (ProcessRelevantPalettes)
                {
                    BeginRefreshFixtureToPalettesMap();
                }
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            catch (SerializationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Removes a deleted palette's cached cue info and state info. Its handle is released only
        /// when it sits in an unassigned group; a handle placed on the panel stays where it is. The
        /// playback controller is notified whether or not any info was cached.
        /// </summary>
        public override void PlaybackNotFound(int id)
        {
            StateInfo info;
            PaletteHandle paletteHandle;

            if (TryGetInfoItem(id, out info) && CueLibrary != null)
            {
                try
                {
                    PaletteStateInfo paletteInfo = (PaletteStateInfo)info;

                    if (paletteInfo.PaletteInfo != null)
                    {
                        int cueId = paletteInfo.PaletteInfo.CueId;
                        cueController.RemoveCueInfo(cueId);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }

            InfoItemDeleted(id);

            if (TitanIdMap.TryGetValue(id, out paletteHandle) && UnassignedHandleGroup.IsAnyUnassignedGroup(paletteHandle.Group))
            {
                handleController.ReleaseHandle(null, paletteHandle);
            }

            playbackController.OnPlaybackDeleted(id);
        }

        protected override StateInfo CreateInfoItem()
        {
            return new PaletteStateInfo();
        }

        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id) { }

        #endregion

        #region Cues Implicitly Using Palettes

        public bool RelevantPalettesAvailable { get; set; }

        public bool RelevantPalettesEnabled
        {
            get { return relevantPalettesEnabled.Value; }
            set { relevantPalettesEnabled.Value = value; }
        }

        [MenuProperty("UseRelevantPalettes", true, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<bool> relevantPalettesEnabled = new DistributedProperty<bool>
        {
            DisplayName = "Filter Relevant Palettes",
            Value = true
        };


        protected bool ProcessRelevantPalettes
        {
            get { return RelevantPalettesAvailable && RelevantPalettesEnabled; }
        }

        [MenuPropertyChanged("UseRelevantPalettes")]
        void OnUseRelevantPalettesSettingChanged(object sender, EventArgs e)
        {
            // Turning the filter off clears every flag and empties the map. Turning it on
            // schedules a rebuild, since the map was not kept up to date while off.
            if (!ProcessRelevantPalettes)
            {
                ClearRelevantToSelection();

                FixtureToPaletteMapping.Clear();
            }
            else
            {
                BeginRefreshFixtureToPalettesMap();
            }
        }

        void ClearRelevantToSelection()
        {
            List<PaletteStateInfo> paletteStateInfos;

            // Infos are copied under itemMapLock and cleared outside it, so the lock is not held
            // during each palette's update.
            lock (itemMapLock)
            {
                paletteStateInfos = infoMap.Values.Cast<PaletteStateInfo>().ToList();
            }

            foreach (var palInfo in paletteStateInfos)
            {
                if (palInfo != null)
                {
                    palInfo.RelevantToSelectionClear();
                }
            }
        }


        private bool palettesInProgrammerAvailable = true;

        public bool PalettesInProgrammerAvailable
        {
            get { return palettesInProgrammerAvailable; }
            set { palettesInProgrammerAvailable = value; }
        }

        protected bool ProcessPalettesInProgrammer
        {
            get { return PalettesInProgrammerAvailable && PalettesInProgrammerEnabled; }
        }

        public bool PalettesInProgrammerEnabled
        {
            // Reports false whenever the feature is unavailable, whatever the stored setting says.
            get { return (PalettesInProgrammerAvailable && palettesInProgrammerEnabled.Value); }
            set { palettesInProgrammerEnabled.Value = value; }
        }

        [MenuProperty("UsePalettesInProgrammer", false, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<bool> palettesInProgrammerEnabled = new DistributedProperty<bool>
        {
            DisplayName = "Highlight Active Palettes",
            Value = true
        };

        [MenuPropertyChanged("UsePalettesInProgrammer")]
        void OnPalettesInProgrammerSettingChanged(object sender, EventArgs e)
        {
            // Switching highlighting off clears Selected on every marked handle. Switching it on
            // runs a fresh programmer scan.
            if (!PalettesInProgrammerEnabled)
            {
                foreach (var palHandle in TitanIdMap.AllHandles.Where(handle => handle.Selected).Select(handle => handle.PaletteId))
                {
                    var h = GetHandleFromId(palHandle);
                    if (h != null)
                    {
                        h.Selected = false;
                    }
                }
            }
            else
            {
                UpdatePalettesInProgrammerAsync();
            }
        }

        /// <summary>
        /// Gets/Sets the default palette mode used when guessing and updating palettes.
        /// </summary>
        public AcwPaletteMode MinimumPaletteMode
        {
            get { return minimumPaletteMode.Value; }
            set { minimumPaletteMode.Value = value; }
        }

        [MenuProperty("MinimumPaletteMode", true, MenuAPIVisibility.Public)]
        private readonly DistributedProperty<AcwPaletteMode> minimumPaletteMode = new DistributedProperty<AcwPaletteMode>()
        {
            DisplayName = "Default Palette Mode",
            Value = AcwPaletteMode.Unknown
        };
        
        protected MultiDictionary<int, PaletteStateInfo> FixtureToPaletteMapping { get; set;}

        private object fixturePaletteMappingLock = new object();

        protected DeferredTask BackgroundRefreshFixtureToPalettesMap;

        /// <summary>
        /// Requests are deferred by 5 seconds. A burst of patch, delete or setting changes
        /// therefore leads to a single rebuild.
        /// </summary>
        protected virtual void BeginRefreshFixtureToPalettesMap()
        {
            if (RelevantPalettesAvailable || PalettesInProgrammerAvailable)
            {
                BackgroundRefreshFixtureToPalettesMap.RunDefered(TimeSpan.FromSeconds(5.0));
            }
        }

        /// <summary>
        /// Mapping between control Ids and fixtures.
        /// </summary>
        private MultiDictionary<int, int> controlIdsToFixtures;

        /// <summary>
        /// Built lazily from every known fixture the first time it is read after
        /// InvalidateFixtureCache sets the field to null. The build runs under fixtureCacheLock, so
        /// only one thread fills it.
        /// </summary>
        protected MultiDictionary<int, int> ControlIdsToFixtures
        {
            get
            {
                lock (fixtureCacheLock)
                {
                    if (controlIdsToFixtures == null)
                    {
                        // This map is built with duplicates allowed, the opposite of
                        // FixtureToPaletteMapping, so a fixture listed twice under the same
                        // control id stays listed twice.
                        controlIdsToFixtures = new MultiDictionary<int, int>(true);

                        foreach (var info in Fixtures.GetAllInfo().Where(i => i != null).ToList())
                        {
                            foreach (var controlId in info.ControlIds)
                            {
                                controlIdsToFixtures.Add(controlId, info.FixtureId);
                            }
                        }
                    }

                    return controlIdsToFixtures;
                }
            }
        }

        /// <summary>
        /// Mapping between dummy fixtures and the real fixtures
        /// </summary>
        Dictionary<int, List<int>> dummyFixtureToFixturesCache = new Dictionary<int, List<int>>();

        object fixtureCacheLock = new object();

        private bool anyGroupSelected;

        /// <summary>
        /// Drops both fixture caches and then schedules a rebuild, so the next rebuild reads the
        /// current patch. The caches are cleared under fixtureCacheLock, the same lock the rebuild
        /// holds while it reads them.
        /// </summary>
        protected void InvalidateFixtureCache()
        {
            lock (fixtureCacheLock)
            {
                controlIdsToFixtures = null;
                dummyFixtureToFixturesCache.Clear();
            }

            BeginRefreshFixtureToPalettesMap();
        }

        /// <summary>
        /// Takes fixturePaletteMappingLock before fixtureCacheLock, the same order
        /// UpdateFixtureToPaletteMap uses. Any new code that needs both locks must take them in
        /// this order, or two threads can each hold one lock and wait forever for the other.
        /// </summary>
        protected void RefreshFixtureToPalettesMap()
        {
            if (RelevantPalettesAvailable || PalettesInProgrammerAvailable)
            {
                // synch back...
                lock (fixturePaletteMappingLock)
                {
                    // Both locks are held for the whole rebuild. Selection handlers and GetInfo
                    // therefore never see a half-cleared FixtureToPaletteMapping, and
                    // AddFixtureMappingsForPalette can read and fill dummyFixtureToFixturesCache
                    // without another thread clearing it.
                    lock (fixtureCacheLock)
                    {
                        if (FixtureToPaletteMapping != null)
                        {
                            this.FixtureToPaletteMapping.Clear();

                            foreach (PaletteHandle handle in GetAllHandles(typeof(PaletteHandle), false))
                            {
                                PaletteStateInfo info = GetPaletteInfo(handle);

                                AddFixtureMappingsForPalette(info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one palette's entries to FixtureToPaletteMapping, keyed by the real fixtures the
        /// palette can affect. The caller must hold fixturePaletteMappingLock and fixtureCacheLock.
        /// Does nothing when info or its PaletteInfo is null.
        /// </summary>
        private void AddFixtureMappingsForPalette(PaletteStateInfo info)
        {
            if (info != null && info.PaletteInfo != null)
            {
                foreach (var fixtureId in info.PaletteInfo.PaletteFixtures)
                {
                    var fixtureHandle = Fixtures.GetFixtureHandle(fixtureId);

                    // A global fixture is expanded through its control ids: every fixture that
                    // shares a control id with it in the palette's cue gets the palette. A palette
                    // that records global fixture 9 with control ids 3 and 4 is therefore mapped
                    // to every fixture registered under 3 or 4.
                    if (fixtureHandle is GlobalFixtureHandle)
                    {
                        foreach (var controlId in info.CueInfo.GetFixtureInfo(fixtureHandle.FixtureId).ControlIds)
                        {
                            foreach (var mappedFixtureId in ControlIdsToFixtures[controlId])
                            {
                                FixtureToPaletteMapping.Add(mappedFixtureId, info);
                            }
                        }
                    }
                    else if (fixtureHandle is DummyFixtureHandle)
                    {
                        List<int> fixturesOfDummy;
                        if (!dummyFixtureToFixturesCache.TryGetValue(fixtureHandle.FixtureId, out fixturesOfDummy))
                        {
                            fixturesOfDummy = Fixtures.TitanFixtures.GetFixturesFromDummyFixtureId(fixtureHandle.FixtureId);
                            dummyFixtureToFixturesCache[fixtureHandle.FixtureId] = fixturesOfDummy;
                        }

                        foreach (int fixtureOfDummy in fixturesOfDummy)
                        {
                            FixtureToPaletteMapping.Add(fixtureOfDummy, info);    
                        }
  
                    }
                    else if (fixtureHandle != null)
                    {
                        FixtureToPaletteMapping.Add(fixtureId, info);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps FixtureToPaletteMapping in step after one palette changes. A palette that goes
        /// from no fixtures to some, for example [] to [4, 7], is added in place. An identical list
        /// changes nothing. Any other change, such as [4, 7] to [4] or [4] to [], schedules a full
        /// deferred rebuild, because stale entries cannot be removed one palette at a time.
        /// </summary>
        protected void UpdateFixtureToPaletteMap(PaletteStateInfo paletteInfo, List<int> oldFixtureIds, List<int> newFixtureIds)
        {
            {
                if (oldFixtureIds != null && newFixtureIds != null)
                {
                    // Optional optimisation. Don't do most of the expensive string building computation if this palette doesn't affect the fixture relevance status
                    // (Reduces the huge number of references to a zero fixture palette caused by area selections prior to palette existing.
                    if (oldFixtureIds.Count == 0 && newFixtureIds.Count > 0)
                    {
                        lock (fixturePaletteMappingLock) // Also lock other async thread for this fixture to palette mapping
                        {
                            lock (fixtureCacheLock)
                            {
                                AddFixtureMappingsForPalette(paletteInfo);
                            } // Release the async thread
                        }   // End of lock
                        // Called outside both locks. It takes fixturePaletteMappingLock itself,
                        // and it may call ClearRelevantToSelection, which takes itemMapLock.
                        RefreshAllPaletteSelectedFixtureLists();
                    }
                    else if ((oldFixtureIds.Count == newFixtureIds.Count) && oldFixtureIds.SequenceEqual(newFixtureIds))
                    {
                        return; // Exit if nothing changed.
                    }
                    else
                    {
                        BeginRefreshFixtureToPalettesMap();
                    }
                }
            }
        }


        /// <summary>
        /// On a programmer initialise, the handler is detached from the current programmer's cue
        /// before it is attached again. It therefore runs exactly once however often the programmer
        /// reinitialises.
        /// </summary>
        protected void OnProgrammerChanged(object sender, EventArgs e)
        {
            ProgrammerChangedEventArgs programmerChangeEvent = e as ProgrammerChangedEventArgs;

            if (PalettesInProgrammerEnabled && programmerChangeEvent != null && programmerChangeEvent.ChangeType == ProgrammerChangeEventTypes.Initialise)
            {
                // Optimisation - Only needs a minimal update when the cue is updated.
                cueController.GetCueInfo(Programmers.CurrentProgrammerIds.CueId).Updated -= OnProgrammerCueChanged;
                cueController.GetCueInfo(Programmers.CurrentProgrammerIds.CueId).Updated += OnProgrammerCueChanged;
            }
        }

        private void OnProgrammerCueChanged(object sender, EventArgs e)
        {
            if (PalettesInProgrammerEnabled)
            {
                UpdatePalettesInProgrammerAsync();
            }
        }

        /// <summary>
        /// Returns the mode ids of the fixture's model. The result is empty when the fixture, its
        /// info or its model is unknown.
        /// </summary>
        private IEnumerable<int> GetDummyFixtures(FixtureHandle fixtureHandle)
        {
            if (fixtureHandle != null && fixtureHandle.Info != null && fixtureHandle.Info.FixtureInfo != null)
            {
                AcwFixtureModelInformation modelInfo;

                if (Fixtures.FixtureModels.TryGetValue(fixtureHandle.Info.ModelId, out modelInfo))
                {
                    return modelInfo.TypeModesInformation.Values.Select(modelMode => modelMode.Id.ModelModeId);
                }
            }

            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Applies an incremental change of the context selection to every palette's
        /// selected-fixture set, then recomputes relevance. An empty selection clears every
        /// relevance flag and skips the rest.
        /// </summary>
        protected void Selection_FixtureSelectionChanged(object sender, EventArgs e)
        {
            FixtureSelectionChangedEventArgs selectionArgs = e as FixtureSelectionChangedEventArgs;

            if (ProcessRelevantPalettes && selectionArgs != null)
            {
                // An empty selection clears all relevance and resets anyGroupSelected, even while
                // a rebuild is queued.
                if (selectionController.ContextSelection.AllSelectedFixtures.Count == 0)
                {
                    ClearRelevantToSelection();
                    anyGroupSelected = false;
                    return;
                }

                // Synchronous update behaviour is currently causing too many throw backs in the server and UI while the palette mapping is first being build.
                // If the background task is pending, to be completed it will.
                // If it's not, the following (less expensive code) will update the selection changed.
                if (!BackgroundRefreshFixtureToPalettesMap.CompleteDefered())
                {
                    // Steps 1 and 2 update palettes that record the fixture directly. Steps 3 and
                    // 4 repeat the update through the fixture's SuperId, so palettes recorded
                    // against the parent also track the changed fixture. Removals run before
                    // additions.
                    lock (fixturePaletteMappingLock) // Also lock other async thread for this fixture to palette mapping
                    {

                        //Step 1
                        foreach (var removedFixtureId in selectionArgs.FullSelectionRemovedFixtures.Select(o => o.Handle.FixtureId))
                        {
                            foreach(var dependantPalettes in FixtureToPaletteMapping[removedFixtureId])
                            {
                                dependantPalettes.SelectedFixtureIdsRemove(removedFixtureId); // Individual palette update.
                            }
                        }

                        //Step 2
                        foreach (var addedFixtureId in selectionArgs.FullSelectionAddedFixtures.Select(o => o.Handle.FixtureId))
                        {
                            foreach (var dependentPalettes in FixtureToPaletteMapping[addedFixtureId])
                            {
                                dependentPalettes.SelectedFixtureIdsAdd(addedFixtureId);// Individual palette update.
                            }
                        }

                        // if a supergroup is removed from the selection do nothing
                        // if a supergroup is removed and you still have one of its group members selected. remove all other group members.
                        // if a supergroup is added to a selection add all its contained group members IF they also matched the existing palettes.

                        //Step 3
                        foreach (var removedFixture in selectionArgs.FullSelectionRemovedFixtures.Select(o => o.Handle.Info))
                        {
                            if (removedFixture.SuperId > 0)
                            {
                                foreach (var dependentPalettes in FixtureToPaletteMapping[removedFixture.SuperId])
                                {
                                    dependentPalettes.SelectedFixtureIdsRemove(removedFixture.FixtureId);
                                }
                            }
                        }
                        //Step 4
                        foreach (var addedFixture in selectionArgs.FullSelectionAddedFixtures.Select(o => o.Handle.Info))
                        {
                            if (addedFixture.SuperId > 0)
                            {
                                foreach (var dependentPalettes in FixtureToPaletteMapping[addedFixture.SuperId])
                                {
                                    dependentPalettes.SelectedFixtureIdsAdd(addedFixture.FixtureId);
                                }
                            }
                        }

                        // Asking the group controller is costly. It is asked again only when
                        // fixtures are added while no group was selected, or when any fixture is
                        // removed. Those are the only changes that can flip anyGroupSelected.
                        if ((!anyGroupSelected && selectionArgs.FullSelectionAddedFixtures.Count > 0) || selectionArgs.FullSelectionRemovedFixtures.Count > 0)
                        {
                            anyGroupSelected = Groups.HasUserSelectedGroups(); // Doing this efficiently would be a lot more expensive because you have to search the whole list when removing a fixture not match selected fixtures.
                        }

                        lock (itemMapLock)
                        {
                            foreach (var palInfo in infoMap.Values.Cast<PaletteStateInfo>()) // Global palettes handled here as a result of linked playbacks in the cue info.
                            {
                                if (palInfo != null)
                                {
                                    palInfo.UpdateRelvantToSelection(anyGroupSelected); // Final cycle to update server and UI state.
                                }
                            }
                        }

                    } // Release the async thread
                } // End of lock
            }
        }

        private void SelectionManager_ContextSelectionChanged(object sender, EventArgs e)
        {
            if (ProcessRelevantPalettes)
            {
                RefreshAllPaletteSelectedFixtureLists();
            }
        }

        /// <summary>
        /// This method recalculates the relevant to selection statuses for all palettes.
        /// Any type of palette that contains the right fixtures in the right relative positions
        /// should be regarded as relevant.
        /// </summary>
        protected void RefreshAllPaletteSelectedFixtureLists()
        {
            // Rebuilds every palette's selected-fixture set from scratch. A null
            // FixtureToPaletteMapping, which is the state after Dispose, makes this a no-op.
            if (FixtureToPaletteMapping != null)
            {
                lock (fixturePaletteMappingLock)
                {
                    if (selectionController.ContextSelection.AllSelectedFixtures.Count == 0)
                    {
                        ClearRelevantToSelection();
                        anyGroupSelected = false;
                        return;
                    }

                    // This is expensive, so it is skipped while a background refresh is pending.
                    if (!BackgroundRefreshFixtureToPalettesMap.IsPending)
                    {
                        lock(itemMapLock)
                        {
                            foreach (var palInfo in infoMap.Values.Cast<PaletteStateInfo>())
                            {
                                if (palInfo != null)
                                {
                                    palInfo.SelectedFixtureIdsClear();
                                }
                            }
                        }
                   


                        foreach (var fixtureHandle in selectionController.ContextSelection.AllSelectedFixtures)
                        {
                            foreach (var dependentPalettes in FixtureToPaletteMapping[fixtureHandle.FixtureId])
                            {
                                dependentPalettes.SelectedFixtureIdsAdd(fixtureHandle.FixtureId);
                            }

                            // Mirrors steps 3 and 4 of the incremental handler. A selected fixture
                            // also counts toward palettes recorded against its SuperId.
                            if (fixtureHandle.Info != null && fixtureHandle.Info.SuperId > 0)
                            {
                                foreach (var dependentPalettes in FixtureToPaletteMapping[fixtureHandle.Info.SuperId])
                                {
                                    dependentPalettes.SelectedFixtureIdsAdd(fixtureHandle.FixtureId);
                                }
                            }
                        }

                        anyGroupSelected = Groups.HasUserSelectedGroups(); // Doing this efficiently would be a lot more expensive because you have to search the whole list when removing a fixture not match selected fixtures.

           
                        lock (itemMapLock)
                        {
                            foreach (var palInfo in infoMap.Values.Cast<PaletteStateInfo>()) // Global palettes handled here as a result of linked playbacks in the first thread.
                            {
                                if (palInfo != null)
                                {
                                    palInfo.UpdateRelvantToSelection(anyGroupSelected); // Final cycle to update server and UI state.
                                }
                            }
                        }
                    }
                }
            }
        }


        private void fixtures_FixturePatched(object sender, Titan.Controllers.Handles.EventArgs<AcwClientId> e)
        {
            if (ProcessRelevantPalettes)
            {
                InvalidateFixtureCache();
            }
        }

        private void fixtures_FixtureExchanged(object sender, Titan.Controllers.Handles.EventArgs<IEnumerable<int>> e)
        {
            if (ProcessRelevantPalettes)
            {
                InvalidateFixtureCache();
            }
        }

        /// <summary>
        /// Currently not supported, used for extending an existing handle type
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sourceHandle"></param>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Always throws; palette handles cannot be turned into another handle type.
            throw new NotSupportedException("Palette handles cannot be mutated");
        }

        /// <summary>
        /// The deferred map rebuild is flushed first, so a waiting caller also sees relevance flags
        /// brought up to date.
        /// </summary>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            BackgroundRefreshFixtureToPalettesMap.CompleteDefered();
            return base.WaitForAsync(timeout);
        }

        #endregion
    }
}
