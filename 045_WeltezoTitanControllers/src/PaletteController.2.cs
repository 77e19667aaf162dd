/*
 * Manages lighting palettes for the menu layer. It maps palette ids from the palette library to
 * PaletteHandle objects on the handle grid, and records, merges, replaces, renumbers, deletes and
 * applies palettes through the TitanPalettes and CueLibrary clients, publishing its state as menu
 * properties and menu actions. GetPaletteHandle creates handles lazily: a known palette id with no
 * handle is claimed in the "Unassigned" group, and ClaimHandle later moves it to a real slot, both
 * under the handle controller's SyncRoot. Store paths first run GuessSharedMode to pick a palette
 * mode, then create or update the palette from the current programmer using masks derived from
 * RecordMode. Each info-item refresh also feeds a fixture-to-palette multi-dictionary, which marks
 * palettes that are relevant to the fixture selection or present in the programmer. The library
 * clients are set only between OnSessionConnected and OnSessionDisconnected; outside that window
 * the client properties return null.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.MenuConverters;
using Weltezo.Titan.Controllers.Palettes;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.TitanExtensions;
using Weltezo.Titan.Libraries.Palettes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Wintellect.PowerCollections;
namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Registered as the "Palette" menu provider. Every MenuProperty and DistributedProperty field
	/// below is wrapped by a public property that reads and writes its Value, so menu bindings and
	/// code share the same state.
	/// </summary>
	[MenuProvider("Palette", DefaultHandle = "paletteHandle")]
	public class PaletteController : PlaybackInfoController, ITitanController, IHandleFunctionProvider, IDisposable, IDistributedMenuProperties
	{
		/// <summary>
		/// Used twice: as the id under which the store mask is registered with the editor's
		/// MaskController, and as the prefix trimmed from palette descriptions before they are
		/// written into action-script annotations.
		/// </summary>
		private const string PaletteMaskId = "Palette";
		/// <summary>
		/// Alias mask returned by GetAliasMaskForRecordMode for the record mode that recordMode
		/// starts in. Channel and All modes pass None, and Group passes All.
		/// </summary>
		private const AcwRecordMask MattsModeAliasMask = AcwRecordMask.Position | AcwRecordMask.Colour;

		/// <summary>
		/// Maps palette ids to their handles. Assign it only through the TitanIdMap property, whose
		/// setter disposes the previous map.
		/// </summary>
		protected TitanToHandleMap<PaletteHandle> titanIdMap;
		protected HandleController handleController;
		private EditorController editor;
		private FixtureController fixtures;
		private GroupController groups;
		/// <summary>
		/// Registered in the constructor with binary selection mode. Its include mask is the set of
		/// attribute groups recorded by store, merge and replace, and its attribute mask feeds the
		/// auto-legend logic.
		/// </summary>
		private IpcgbesMask storePaletteMask;
		private SettingsController settingsController;
		private HistoryController history;
		private IconController iconController;
		private ProfileController profileController;
		protected FixtureSelectionController selectionController;
		private PixelMapController pixelMap;
		private ProgrammerController programmers;

		/// <summary>
		/// Exposed to menus under the converter name PaletteGroupsConverter.
		/// </summary>
		[MenuPropertyConverter("PaletteGroupsConverter")]
		private readonly PaletteAttributeGroupConverter timeConverter = new PaletteAttributeGroupConverter();

		[MenuPropertyConverter("PaletteModeConverter")]
		private readonly PaletteModeStringConverter sharedModeConverter = new PaletteModeStringConverter();

		/// <summary>
		/// Changing this number runs CurrentPaletteNumber_ValueChanged, which looks up the matching
		/// handle. Setting that handle runs OnCurrentHandleChanged, which writes the handle's
		/// number back, so the number and the handle are updated as a pair.
		/// </summary>
		[MenuProperty("CurrentPaletteNumber", false)]
		private readonly MenuProperty<AcwUserNumber> currentPaletteNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(0));

		[MenuProperty("Numeric.IsValid", false)]
		private readonly MenuProperty<bool> numericPaletteIsValid = new MenuProperty<bool>(false);

		[MenuProperty("CurrentPaletteHandle", false)]
		private readonly MenuProperty<PaletteHandle> currentPaletteHandle = new MenuProperty<PaletteHandle>(null);

		[MenuProperty("CurrentPaletteName", false)]
		private readonly MenuProperty<string> currentPaletteName = new MenuProperty<string>(string.Empty);

		[MenuProperty("CurrentPaletteDescription", false)]
		private readonly MenuProperty<string> currentPaletteDescription = new MenuProperty<string>(string.Empty);

		[MenuProperty("CurrentPaletteExists", false)]
		private readonly MenuProperty<bool> currentPaletteExists = new MenuProperty<bool>(false);

		[MenuProperty("PreviewPaletteName", false)]
		private readonly MenuProperty<string> previewPaletteName = new MenuProperty<string>(string.Empty);

		/// <summary>
		/// Starts as Static, but RefreshProperties, which runs from Reset in the constructor, sets
		/// it to Shared. GuessSharedMode overwrites it before each create unless the user has
		/// changed it.
		/// </summary>
		[MenuProperty("StorePaletteMode", false, TestVisible = true)]
		private readonly MenuProperty<AcwPaletteMode> storePaletteMode = new MenuProperty<AcwPaletteMode>(AcwPaletteMode.Static);

		[MenuProperty("Numeric.InputValue", false)]
		private readonly MenuProperty<float> numericInputValue = new MenuProperty<float>(0f);

		[MenuProperty("String.InputValue", false)]
		private readonly MenuProperty<string> stringInputValue = new MenuProperty<string>(string.Empty);

		/// <summary>
		/// Chooses which include-all and alias masks are sent with each record (see
		/// GetIncludeAllMaskForRecordMode and GetAliasMaskForRecordMode). It is distributed through
		/// the client registration made at the end of the constructor.
		/// </summary>
		[MenuProperty("RecordMode", false)]
		private readonly DistributedProperty<PaletteRecordMode> recordMode = new DistributedProperty<PaletteRecordMode>(PaletteRecordMode.MattsSpecialMode)
		{
			DisplayName = "Palette Record Mode"
		};

		[MenuProperty("UserChangedStoreShared", false)]
		private readonly MenuProperty<bool> userChangedStoreShared = new MenuProperty<bool>(false);

		[MenuProperty("RecordPaletteReferences", false)]
		private readonly DistributedProperty<bool> recordPaletteReferences = new DistributedProperty<bool>(true)
		{
			DisplayName = "Record Nested Palettes"
		};

		[MenuProperty("MasterFadeTime", false)]
		private readonly ConvertedActionParameter masterPaletteTime = new ConvertedActionParameter(
			new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.Zero)
			{
				DisplayName = "Master Palette Time",
				DefaultValue = AcwTimeSpan.Zero,
				CoerseOldCallback = (val, version) => (version < new Version("1.0.0.0") && val is float) ? (object)AcwTimeSpan.FromSeconds((float)val) : val
			},
			new TimeCastConverter(),
			null);

		/// <summary>
		/// Held as a fraction from 0 to 1 and shown as a percentage through "0%", so 0.5 displays
		/// as 50%. The coerce callback clamps values, so 1.3 becomes 1 and -0.2 becomes 0. The
		/// per-recall Palette.NextOverlap property uses a 0 to 100 scale instead.
		/// </summary>
		[MenuProperty("MasterOverlap", false)]
		private readonly DistributedProperty<float> masterOverlap = new DistributedProperty<float>(1f)
		{
			DisplayName = "Overlap",
			FormatString = "0%",
			DefaultValue = 1f,
			MinValue = 0f,
			MaxValue = 1f,
			CoerceCallback = v => Math.Max(0f, Math.Min(1f, v))
		};

		/// <summary>
		/// Holds the user number that the renumber menu moves away from. RenumberMenuOnLoad
		/// captures it from CurrentPaletteNumber before the user edits that number.
		/// </summary>
		[MenuProperty("RenumberSource ", false)]
		private readonly MenuProperty<AcwUserNumber> renumberSourceUserNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(1));

		/// <summary>
		/// Palette chosen as the source or target of a button press. Merge, replace and quick-merge
		/// act on it, and Delete clears it.
		/// </summary>
		[MenuProperty("SelectedPaletteHandle", false)]
		private readonly MenuProperty<PaletteHandle> selectedPaletteHandle = new MenuProperty<PaletteHandle>(null);

		/// <summary>
		/// Set only when a store targets a handle that holds something other than a palette, just
		/// before the in-use exception is thrown.
		/// </summary>
		[MenuProperty("OccupiedHandle", false)]
		private readonly MenuProperty<Handle> occupiedHandle = new MenuProperty<Handle>(null);

		[MenuProperty("PresetPalettesOption", false)]
		private readonly DistributedProperty<PatchPresetPalettes> presetPalettesOption = new DistributedProperty<PatchPresetPalettes>(PatchPresetPalettes.No)
		{
			DisplayName = "Preset Palettes"
		};

		/// <summary>
		/// Loaded from a palette's playback info by FillPlaybackOptions and written back as the
		/// FirePalettes playback property by SavePlaybackOptions.
		/// </summary>
		[MenuProperty("FireNestedPalettes", false)]
		private readonly MenuProperty<bool> fireNestedPalettes = new MenuProperty<bool>(true);

		/// <summary>
		/// Set in OnSessionConnected and cleared in OnSessionDisconnected. The TitanPalettes,
		/// TitanProgrammers and TitanShapes properties return null while these are null.
		/// </summary>
		private TitanClientAdaptor<IPaletteLibrary, Weltezo.Acw.INullInterface> titanPalettesClient;
		private TitanClientAdaptor<IProgrammer, Weltezo.Acw.INullInterface> titanProgrammersClient;
		private TitanClientAdaptor<IShapeLibrary, Weltezo.Acw.INullInterface> titanShapesClient;
		private bool disposed;

		[MenuProperty("UseRelevantPalettes", false)]
		private readonly DistributedProperty<bool> relevantPalettesEnabled = new DistributedProperty<bool>(true)
		{
			DisplayName = "Filter Relevant Palettes"
		};

		/// <summary>
		/// Availability gate paired with palettesInProgrammerEnabled. The public Enabled property
		/// reads as false whenever this is false.
		/// </summary>
		private bool palettesInProgrammerAvailable = true;

		[MenuProperty("UsePalettesInProgrammer", false)]
		private readonly DistributedProperty<bool> palettesInProgrammerEnabled = new DistributedProperty<bool>(true)
		{
			DisplayName = "Highlight Active Palettes"
		};

		/// <summary>
		/// NoPaletteMode means no minimum. Any other value overrides the guessed store mode in
		/// GuessSharedMode and replaces combined modes in GetPaletteModeForUpdate.
		/// </summary>
		[MenuProperty("MinimumPaletteMode", true)]
		private readonly DistributedProperty<AcwPaletteMode> minimumPaletteMode = new DistributedProperty<AcwPaletteMode>(AcwPaletteMode.NoPaletteMode)
		{
			DisplayName = "Default Palette Mode"
		};

		// Not all palettes in a multi palette result in a hit in a fixture
		private object fixturePaletteMappingLock = new object();
		/// <summary>
		/// Rebuilds the fixture-to-palette map and then the selected-fixture lists, in that order.
		/// It is scheduled with a five-second delay by BeginRefreshFixtureToPalettesMap and
		/// abandoned by Reset.
		/// </summary>
		protected DeferredTask BackgroundRefreshFixtureToPalettesMap;
		/// <summary>
		/// Subscribed and unsubscribed by the Programmers setter. A change of AB output stream can
		/// change which palettes are flagged as being in the AB programmer.
		/// </summary>
		private void programmers_OutputStreamChanged(object sender, EventArgs<AcwOutputStream> e)
		{
			this.UpdatePalettesInProgrammerAsync();
		}
		/// <summary>
		/// Assigns none of the dependency fields, so TitanIdMap, the controllers and the deferred
		/// task all stay null.
		/// </summary>
		internal PaletteController()
		{
		}

		public PaletteController(PlaybackController playbacks, HandleController handles, PlaybackCueController cueController, EditorController editor, SettingsController settingsController, FixtureController fixtures, GroupController groups, HistoryController history, IconController icon, ProgrammerController programmers, ProfileController profile, FixtureSelectionController selectionController, DistributedPropertiesController distributedProperties, PixelMapController pixelMap)
			: base(playbacks, cueController)
		{
			this.handleController = handles;
			// The map must exist before Reset runs further down, because Reset clears it.
			this.TitanIdMap = new TitanToHandleMap<PaletteHandle>(this.handleController);
			this.editor = editor;
			// The selection editor is registered with the selection manager under
			// "UpdatePaletteSelection". EditPalette drives it, and Dispose disposes it.
			UpdatePaletteSelection = new ProgrammerSelectionEditor("Palette.Selection", handles, fixtures, editor.SelectionManager.History, programmers, groups);
			this.Session = fixtures.Session;
			editor.SelectionManager.RegisterSelection("UpdatePaletteSelection", UpdatePaletteSelection);
			this.fixtures = fixtures;
			// This setter hooks ABOutputStreamChanged on the fixture controller's programmers. The
			// programmers parameter is used separately, below, for the ProgrammerChanged
			// subscription.
			this.Programmers = fixtures.Programmers;
			this.groups = groups;
			this.iconController = icon;
			this.profileController = profile;
			this.selectionController = selectionController;
			this.pixelMap = pixelMap;

			this.RelevantPalettesAvailable = true;

			// The deferred task has to exist before Reset, which calls AbandonDefered on it. Its
			// work rebuilds the map first so that the selection pass reads fresh mappings.
			this.BackgroundRefreshFixtureToPalettesMap = new DeferredTask()
			{
				Work = () =>
				{
					this.RefreshFixtureToPalettesMap();
					this.RefreshAllPaletteSelectedFixtureLists();
				}
			};
			// Exceptions thrown inside the deferred work are logged as critical rather than
			// propagated to a caller.
			this.BackgroundRefreshFixtureToPalettesMap.UnhandledException += (o, e) =>
			{
				ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
			};

			// Registers this controller as the action handler for PaletteHandle, so handle-level
			// Delete, Copy, Move and the legend and icon calls below are routed here.
			this.handleController.RegisterHandleActionsController(typeof(PaletteHandle), this);
			this.RegisterInterfaces();

			// Binary selection mode is the only mode passed for the palette store mask.
			this.storePaletteMask = editor.MaskController.RegisterMask(PaletteMaskId, IpcgbesMask.MaskSelectionModes.Binary);

			// Reset clears the id map and runs RefreshProperties, which gives every menu property
			// its starting value.
			this.Reset();

			this.settingsController = settingsController;
			// The Wintellect MultiDictionary is built with duplicate values disallowed, so a
			// palette is stored at most once per fixture id even if several paths add it.
			this.FixtureToPaletteMapping = new Wintellect.PowerCollections.MultiDictionary<int, Info.PaletteStateInfo>(false);
			// Selection events keep each palette's selected-fixture set and relevance flag
			// current. Dispose removes these two handlers and the two fixture handlers.
			this.selectionController.ContextSelection.SelectionChanged += Selection_FixtureSelectionChanged;
			this.selectionController.ContextSelection.ContextSelectionChanged += SelectionManager_ContextSelectionChanged;
			this.fixtures.FixturesPatched += fixtures_FixturePatched;
			this.fixtures.FixtureExchanged += fixtures_FixtureExchanged;
			programmers.ProgrammerChanged += OnProgrammerChanged;
			playbacks.PlaybackChanged += OnPlaybackChanged;
			this.history = history;

			this.presetHandlesLocations.Clear();

			// Registration happens last, after every distributed property field is initialised and
			// the map exists.
			distributedProperties.RegisterDistributedPropertiesClient(this);
		}

		/// <summary>
		/// For a palette playback, GetPaletteHandle makes sure a handle exists (claiming an
		/// Unassigned one for a new palette) and the info item is refreshed. For the current
		/// programmer's own playback, only the in-programmer highlighting is refreshed.
		/// </summary>
		private void OnPlaybackChanged(object sender, PlaybackEventArgs e)
		{
			if (e.Type == AcwPlaybackType.Palette)
			{
				this.GetPaletteHandle(e.PlaybackId);
				this.UpdateInfoItemAsync(e.PlaybackId);

				// Highlighting is refreshed only when a current programmer pair is set, because
				// UpdatePalettesInProgrammer reads both its normal and AB programmer ids.
				if (PalettesInProgrammerEnabled)
				{
					if (this.fixtures != null && programmers.CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
					{
						UpdatePalettesInProgrammerAsync();
					}
				}
			}
			else if (ProcessPalettesInProgrammer)
			{
				if (e.Type == AcwPlaybackType.Programmer)
				{
					if (programmers.CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
					{
						// Changes to other programmers' playbacks are ignored. Only the playback
						// id of the current programmer pair triggers a refresh.
						if (e.PlaybackId == programmers.CurrentProgrammerIds.PlaybackId)
						{
							UpdatePalettesInProgrammerAsync();
						}
					}
				}
			}
		}

		/// <summary>
		/// Queued through the base UniqueInvoke helper rather than run on the caller's thread.
		/// Playback, programmer, cue and AB-stream events all request refreshes through this
		/// method.
		/// </summary>
		private void UpdatePalettesInProgrammerAsync()
		{
			this.UniqueInvoke(1, () =>
			{
				this.UpdatePalettesInProgrammer();
			});
		}

		/// <summary>
		/// Sets Selected on handles of palettes in the normal programmer and sets ABStateChange on
		/// those found only in the AB programmer, then clears both flags on handles that no longer
		/// appear in either. Nothing happens when the current programmer's playback does not exist.
		/// </summary>
		private void UpdatePalettesInProgrammer()
		{
			if (CueLibrary.PlaybackExists(programmers.CurrentProgrammerIds.PlaybackId))
			{
				// This query is deferred, so it is enumerated only by the Except calls below,
				// after the two loops have set flags. For example, with normal {3,5}, AB {5,7} and
				// previously flagged {3,9}, it yields {3,5,9} plus 7 when AB is the output stream.
				// Removing both current lists leaves {9}, which gets cleared.
				var wasInProgrammer = this.TitanIdMap.AllHandles.Where(handle => handle.Selected || handle.ABStateChange).Select(handle => handle.PaletteId);

				var normalInProgrammer = TitanProgrammers.GetPalettesInProgrammer(this.Programmers.NormalProgrammerIds);
				foreach (var id in normalInProgrammer)
				{
					var handle = this.GetHandleFromId(id);
					if (handle != null)
					{
						handle.Selected = true;
						handle.ABStateChange = false;
					}
				}
				// A palette in both programmers stays on the normal path: the Selected check below
				// skips it. A palette found only in AB is marked only while the AB output stream
				// is active.
				var aBInProgrammer = TitanProgrammers.GetPalettesInProgrammer(this.Programmers.ABProgrammerIds);
				foreach (var id in aBInProgrammer)
				{
					var handle = this.GetHandleFromId(id);
					if (handle != null && handle.Selected == false)
					{
						handle.ABStateChange = this.Programmers.ABOutputStream == AcwOutputStream.AB;
					}
				}
				foreach (var id in wasInProgrammer.Except(normalInProgrammer).Except(aBInProgrammer))
				{
					var handle = this.GetHandleFromId(id);
					if (handle != null)
					{
						handle.Selected = false;
						handle.ABStateChange = false;
					}
				}
			}
		}

		#region ITitanController Members

		/// <summary>
		/// The setter disposes the previous map before replacing it. Dispose relies on this when it
		/// assigns null.
		/// </summary>
		protected TitanToHandleMap<PaletteHandle> TitanIdMap
		{
			get
			{
				return this.titanIdMap;
			}
			set
			{
				if (this.titanIdMap != null)
				{
					this.titanIdMap.Dispose();
				}
				this.titanIdMap = value;
			}
		}

		/// <summary>
		/// Registers the controller object as "Palettes.Controller", the menu provider, the two
		/// per-recall properties used by timed applies, and the PaletteSelected event fired by
		/// EditMenuSelectByButton.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Palettes.Controller", this);
			Provider.RegisterProvider(this);

			Provider.RegisterProperty("Palette.NextFadeTime");
			Provider.RegisterProperty("Palette.NextOverlap");

			Provider.RegisterEvent("Palette.PaletteSelected");
		}

		protected FixtureController Fixtures
		{
			get
			{
				return this.fixtures;
			}

			set
			{
				this.fixtures = value;
			}
		}

		protected GroupController Groups
		{
			get
			{
				return this.groups;
			}

			set
			{
				this.groups = value;
			}
		}

		/// <summary>
		/// The setter moves the ABOutputStreamChanged subscription from the old instance to the new
		/// one. Assigning the same instance does nothing, so the handler is never attached twice.
		/// </summary>
		protected ProgrammerController Programmers
		{
			get
			{
				return this.programmers;
			}
			set
			{
				if (this.programmers != value)
				{
					if (this.programmers != null)
					{
						this.programmers.ABOutputStreamChanged -= programmers_OutputStreamChanged;
					}
					this.programmers = value;
					if (this.programmers != null)
					{
						this.programmers.ABOutputStreamChanged += programmers_OutputStreamChanged;
					}
				}
			}
		}

		/// <summary>
		/// Created once in the constructor. EditPalette selects fixtures through it, ignoring the
		/// stage-view filter.
		/// </summary>
		protected ProgrammerSelectionEditor UpdatePaletteSelection
		{
			get;
			set;
		}

		#region Properties

		/// <summary>
		/// Setting the number first runs the number-changed lookup, and the next line then forces
		/// the handle back to null, so a reset always ends with no current palette. The two
		/// per-recall defaults use the percent scale: overlap 100 here equals masterOverlap 1.
		/// </summary>
		protected override void RefreshProperties()
		{
			this.CurrentPaletteNumber = 1;
			this.CurrentPaletteHandle = null;
			this.CurrentPaletteExists = false;
			this.CurrentPaletteDescription = "";

			Provider.SetProperty("Palette.NextFadeTime", AcwTimeSpan.Zero);
			Provider.SetProperty("Palette.NextOverlap", 100f);

			// Can't use OnCurrentChange because we need to do some special stuff with the handle
			this.CurrentPaletteName = "";
			this.PreviewPaletteName = "";
			this.StorePaletteMode = AcwPaletteMode.Shared;
			this.NumericInputValue = 0;
			this.StringInputValue = string.Empty;
			this.NumericPaletteIsValid = false;
			// Returns the record mode to its starting value and clears the user's override flag,
			// so the next store lets GuessSharedMode pick the mode again.
			this.RecordMode = PaletteRecordMode.MattsSpecialMode;
			this.UserChangedStoreShared = false;
			this.SelectedPaletteHandle = null;
		}


		/// <summary>
		/// Allows the palette controllers handles to resynchronise with Titan. Consider using Initialise?
		/// </summary>
		/// <param name="handleType">The type of handle to synchronise.</param>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			//This should be using the playback manager
			if (TitanPalettes != null)
			{
				// A null handleType is treated as a request for all types. GetPaletteHandle claims
				// an Unassigned handle for each library palette id that has no handle yet, and
				// does nothing for ids already mapped.
				if (handleType == null || handleType == typeof(PaletteHandle))
				{
					foreach (var handleId in TitanPalettes.GetPaletteIds())
					{
						this.GetPaletteHandle(handleId);
					}
				}
			}
		}

		public AcwUserNumber CurrentPaletteNumber
		{
			get { return this.currentPaletteNumber.Value; }
			set { this.currentPaletteNumber.Value = value; }
		}

		/// <summary>
		/// Gets whether the string inupt is a valid palette.
		/// </summary>
		public bool NumericPaletteIsValid
		{
			get { return this.numericPaletteIsValid.Value; }
			set { this.numericPaletteIsValid.Value = value; }
		}

		[MenuPropertyChanged("CurrentPaletteNumber")]
		private void CurrentPaletteNumber_ValueChanged(object sender, EventArgs e)
		{
			this.OnCurrentPaletteNumberChanged();
		}

		/// <summary>
		/// The user number is converted to a palette id by the library and then to a handle. A
		/// number with no palette, or any id that is not a palette playback, yields a null handle,
		/// and with it CurrentPaletteExists becomes false.
		/// </summary>
		[MenuAction("SyncProperties", "Palette Number Change", false)]
		public void OnCurrentPaletteNumberChanged()
		{
			this.CurrentPaletteHandle = this.GetPaletteHandle(this.GetPaletteIdFromUserNumber(CurrentPaletteNumber));
		}

		public PaletteHandle CurrentPaletteHandle
		{
			get
			{
				return this.currentPaletteHandle.Value;
			}

			set
			{
				this.currentPaletteHandle.Value = value;
			}
		}

		[MenuPropertyChanged("CurrentPaletteHandle", null)]
		private void CurrentPaletteHandle_ValueChanged(object sender, EventArgs e)
		{
			this.OnCurrentHandleChanged();
		}

		/// <summary>
		/// A null handle clears only the exists flag. The number and description are left alone, so
		/// a number typed for a free slot survives the lookup.
		/// </summary>
		public void OnCurrentHandleChanged()
		{
			// update other properties
			PaletteHandle ph = this.CurrentPaletteHandle;
			if (ph != null)
			{
				CurrentPaletteNumber = GetUserNumber(ph);
				CurrentPaletteDescription = GetDescription(ph, false);
				CurrentPaletteExists = true;
			}
			else
			{
				this.CurrentPaletteExists = false;
			}
		}

		public string CurrentPaletteName
		{
			get
			{
				return this.currentPaletteName.Value;
			}

			set
			{
				this.currentPaletteName.Value = value;
			}
		}

		public string CurrentPaletteDescription
		{
			get
			{
				return this.currentPaletteDescription.Value;
			}

			set
			{
				this.currentPaletteDescription.Value = value;
			}
		}

		public bool CurrentPaletteExists
		{
			get
			{
				return this.currentPaletteExists.Value;
			}

			set
			{
				this.currentPaletteExists.Value = value;
			}
		}

		public string PreviewPaletteName
		{
			get
			{
				return this.previewPaletteName.Value;
			}
			set
			{
				this.previewPaletteName.Value = value;
			}
		}

		public AcwPaletteMode StorePaletteMode
		{
			get
			{
				return this.storePaletteMode.Value;
			}
			set
			{
				this.storePaletteMode.Value = value;
			}
		}


		public float NumericInputValue
		{
			get
			{
				return this.numericInputValue.Value;
			}
			set
			{
				this.numericInputValue.Value = value;
			}
		}

		public string StringInputValue
		{
			get
			{
				return this.stringInputValue.Value;
			}

			set
			{
				this.stringInputValue.Value = value;
			}
		}

		/// <summary>
		/// Parsing uses the invariant culture with NumberStyles.Any, so "2.5" sets 2.5. Text that
		/// does not parse leaves NumericInputValue unchanged.
		/// </summary>
		[MenuPropertyChanged("String.InputValue")]
		private void StringInputValueChanged(object sender, EventArgs e)
		{
			float result;
			if (float.TryParse(this.StringInputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				// Setting this automatically triggers "Update"
				this.NumericInputValue = result;
			}
		}

		[MenuAction("SetStringInput", "Set Value")]
		public void SetStringInput(float value)
		{
			// Written in the invariant culture, so the value parses back through
			// StringInputValueChanged to the same float.
			this.StringInputValue = value.ToString(CultureInfo.InvariantCulture);
		}

		public PaletteRecordMode RecordMode
		{
			get { return this.recordMode.Value; }
			set { this.recordMode.Value = value; }
		}

		/// <summary>
		/// Channel and All record without aliasing, Group aliases every attribute group, and the
		/// starting mode aliases position and colour only. An unlisted enum value falls through to
		/// None.
		/// </summary>
		private AcwRecordMask GetAliasMaskForRecordMode(PaletteRecordMode mode)
		{
			AcwRecordMask aliasMask = AcwRecordMask.None;
			switch (mode)
			{
				case PaletteRecordMode.Channel:
				case PaletteRecordMode.All:
					aliasMask = AcwRecordMask.None;
					break;
				case PaletteRecordMode.Group:
					aliasMask = AcwRecordMask.All;
					break;
				case PaletteRecordMode.MattsSpecialMode:
					aliasMask = MattsModeAliasMask;
					break;
			}
			return aliasMask;
		}

		/// <summary>
		/// Only All mode forces attributes in. It sends the store mask's include mask, and every
		/// other mode sends None.
		/// </summary>
		private AcwRecordMask GetIncludeAllMaskForRecordMode(PaletteRecordMode mode)
		{
			AcwRecordMask includeAllMask = AcwRecordMask.None;
			if (mode == PaletteRecordMode.All)
			{
				includeAllMask = this.storePaletteMask.GetIncludeMask();
			}
			return includeAllMask;
		}

		public bool UserChangedStoreShared
		{
			get { return this.userChangedStoreShared.Value; }
			set { this.userChangedStoreShared.Value = value; }
		}

		public bool RecordPaletteReferences
		{
			get { return this.recordPaletteReferences.Value; }
			set { this.recordPaletteReferences.Value = value; }
		}

		public AcwTimeSpan MasterPaletteTime
		{
			get { return (AcwTimeSpan)this.masterPaletteTime.Value; }
			set { this.masterPaletteTime.Value = value; } // fade time for palette recalls
		}

		public float MasterOverlap
		{
			get { return this.masterOverlap.Value; }
			set { this.masterOverlap.Value = value; } // overlap for palette recalls
		}

		/// <summary>
		/// Gets or sets the user number to renumber.
		/// </summary>
		public AcwUserNumber RenumberSource
		{
			get { return this.renumberSourceUserNumber.Value; }
			set { this.renumberSourceUserNumber.Value = value; }
		}
		#endregion


		#region Menu Actions
		[MenuAction("RootMenu.EnterMenu", "Enter Palette Menu", false)]
		public void EnterRootMenu(IMenu menu)
		{
			this.RootMenuPaletteNumberChange(menu);
		}

		[MenuAction("RootMenu.PaletteNumberChange", "Palette Number Change", false)]
		public void RootMenuPaletteNumberChange(IMenu menu)
		{
			this.RefreshPalettePreviewName();

			MenuItem paletteNumberMenuItem;
			if (!menu.LookupItem("recall", out paletteNumberMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			if (this.CurrentUidExists)
			{
				paletteNumberMenuItem.Page = "exists";
			}
			else
			{
				paletteNumberMenuItem.Page = "empty";
			}
		}

		[MenuAction("StoreMenu.EnterMenu", "Enter Store Palette Menu", false)]
		public void StoreMenuOnLoad(IMenu menu)
		{
			MenuItem paletteNumberMenuItem, paletteLegendMenuItem;
			if (!menu.LookupItem("paletteNumber", out paletteNumberMenuItem) ||
				!menu.LookupItem("paletteLegend", out paletteLegendMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			this.CurrentPaletteNumber = this.GetNextFreeUserNumber(null, this.CurrentPaletteNumber);
			paletteNumberMenuItem.Page = "edit";
			this.GuessSharedMode();
			this.StoreMenuPaletteNumberChange(menu);
			SetPromptPage(menu);
			StoreMenuSetPaletteLegendPageNoEdit(paletteLegendMenuItem);

			foreach (var g in ActionParameter.SplitStringList(this.AllowedHandleGroups, elideDuplicates: true))
			{
				this.handleController.Group(g).HighlightVacantHandles();
			}
		}

		[MenuAction("GuessSharedMode", "Guess Palette Mode")]
		public void GuessSharedMode()
		{
			// NoPaletteMode is passed as the existing mode, so the minimum palette mode, or
			// failing that the library's guess, decides the result.
			this.GuessSharedMode(this.storePaletteMask.GetIncludeMask(), AcwPaletteMode.NoPaletteMode, this.RecordMode);
		}

		/// <summary>
		/// Does nothing after the user has changed the store mode. NoPaletteMode is replaced by
		/// MinimumPaletteMode unless the minimum is Palette. The result is then Static for Static;
		/// the library's guess for NoPaletteMode; and the guess with Palette promoted to Shared for
		/// any other mode. For example, with minimum Shared and a guess of Palette, Shared is
		/// stored.
		/// </summary>
		private void GuessSharedMode(AcwRecordMask mask, AcwPaletteMode existingMode, PaletteRecordMode recordMode)
		{
			if (!this.UserChangedStoreShared)
			{
				if (existingMode == AcwPaletteMode.NoPaletteMode)
				{
					existingMode = this.MinimumPaletteMode == AcwPaletteMode.Palette ? AcwPaletteMode.NoPaletteMode : this.MinimumPaletteMode;
				}
				switch (existingMode)
				{
					case AcwPaletteMode.NoPaletteMode:
						this.StorePaletteMode = this.GetGuessSharedMode(mask, recordMode);
						break;
					case AcwPaletteMode.Static:
						this.StorePaletteMode = AcwPaletteMode.Static;
						break;
					default:
						AcwPaletteMode newMode = this.GetGuessSharedMode(mask, recordMode);
						if (newMode == AcwPaletteMode.Palette)
							newMode = AcwPaletteMode.Shared;
						this.StorePaletteMode = newMode;
						break;
				}
			}
		}

		/// <summary>
		/// The library makes the guess from the attribute mask, the record mode's include-all and
		/// alias masks, and the current programmer pair.
		/// </summary>
		private AcwPaletteMode GetGuessSharedMode(AcwRecordMask mask, PaletteRecordMode recordMode)
		{
			return TitanProgrammers.GuessRecordPaletteMode(mask, this.GetIncludeAllMaskForRecordMode(recordMode), this.GetAliasMaskForRecordMode(recordMode), this.programmers.CurrentProgrammerIds);
		}

		[MenuAction("StoreMenu.LeaveMenu")]
		public void StoreMenuOnExit()
		{
			foreach (var g in ActionParameter.SplitStringList(this.AllowedHandleGroups, elideDuplicates: true))
			{
				this.handleController.Group(g).StopHighlightingVacantHandles();
			}
		}

		/// <summary>
		/// Toggles the number item between "view" and "edit". The legend item is reset to "empty"
		/// or "show" in both directions.
		/// </summary>
		[MenuAction("StoreMenu.Action.PaletteNumber", "Palette Number", false)]
		public void StoreMenuPaletteNumberSelected(IMenu menu, MenuItem menuItem)
		{
			MenuItem paletteLegendMenuItem, actionItemMenuItem;
			if (!menu.LookupItem("paletteLegend", out paletteLegendMenuItem) ||
				!menu.LookupItem("actions", out actionItemMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			if (menuItem.Page == "view")
			{
				// switching to edit mode
				menuItem.Page = "edit";
				this.StoreMenuSetPaletteLegendPageNoEdit(paletteLegendMenuItem);
			}
			else
			{
				// leaving edit mode
				menuItem.Page = "view";
				this.StoreMenuSetPaletteLegendPageNoEdit(paletteLegendMenuItem);
			}
		}

		/// <summary>
		/// From "show" or "empty", the legend moves to "create" and the number item drops back to
		/// "view". Leaving "create" restores the legend page from CurrentPaletteName. Any other
		/// page is left unchanged.
		/// </summary>
		[MenuAction("StoreMenu.Action.PaletteName")]
		public void StoreMenuPaletteNameSelected(IMenu menu, MenuItem menuItem)
		{
			MenuItem paletteNumberMenuItem, actionItemMenuItem;
			if (!menu.LookupItem("paletteNumber", out paletteNumberMenuItem) ||
				!menu.LookupItem("actions", out actionItemMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			if (((menuItem.Page == "show") || (menuItem.Page == "empty")))
			{
				// We are switching to create mode...
				menuItem.Page = "create";
				paletteNumberMenuItem.Page = "view";
			}
			else if (((menuItem.Page == "create")))
			{
				// we are leaving create mode
				this.StoreMenuSetPaletteLegendPageNoEdit(menuItem);
			}
		}

		/// <summary>
		/// An empty CurrentPaletteName selects "empty"; any other value selects "show".
		/// </summary>
		private void StoreMenuSetPaletteLegendPageNoEdit(MenuItem legendItem)
		{
			if (this.CurrentPaletteName == "")
			{
				legendItem.Page = "empty";
			}
			else
			{
				legendItem.Page = "show";
			}
		}

		/// <summary>
		/// Leaves a legend in "create" alone, so a number change does not drop the user out of
		/// legend entry.
		/// </summary>
		private void StoreMenuSetPaletteLegendPage(MenuItem legendItem)
		{
			if (legendItem.Page != "create")
			{
				this.StoreMenuSetPaletteLegendPageNoEdit(legendItem);
			}
		}

		[MenuAction("StoreMenu.PaletteNumberChange", "Palette Number Change", false)]
		public void StoreMenuPaletteNumberChange(IMenu menu)
		{
			this.RefreshPalettePreviewName();
			SetPromptPage(menu);
			// HACK WARNING: this is overkill BUT...
			// the menus with the current pagingm mechanism require you to trigger a page change outside a submenu
			// for anything to happen, so we need to do all this crap
			MenuItem paletteNameMenuItem, actionItemMenuItem, mergeItemMenuItem;
			if (!menu.LookupItem("paletteLegend", out paletteNameMenuItem) ||
			!menu.LookupItem("actions", out actionItemMenuItem) ||
			!menu.LookupItem("merge", out mergeItemMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			this.StoreMenuSetPaletteLegendPage(paletteNameMenuItem);
			this.StoreMenuSetActionItemPage(actionItemMenuItem);
			this.StoreMenuSetMergeItemPage(mergeItemMenuItem);
		}

		/// <summary>
		/// "replace" when the current number holds a palette and "store" when it is free.
		/// StoreMenuEnterPressed chooses merge or create from this page.
		/// </summary>
		private void StoreMenuSetActionItemPage(MenuItem actionItem)
		{
			if (this.CurrentUidExists)
			{
				actionItem.Page = "replace";
			}
			else
			{
				actionItem.Page = "store";
			}
		}

		/// <summary>
		/// The merge option is shown only when the current number already holds a palette.
		/// </summary>
		private void StoreMenuSetMergeItemPage(MenuItem mergeItem)
		{
			if (this.CurrentUidExists)
			{
				mergeItem.Page = "show";
			}
			else
			{
				mergeItem.Page = "hide";
			}
		}
		#endregion

		#region Store Preset Action

		/// <summary>
		/// Gets or sets the SelectedPaletteHandle
		/// </summary>
		public PaletteHandle SelectedPaletteHandle
		{
			get { return this.selectedPaletteHandle.Value; }
			set { this.selectedPaletteHandle.Value = value; }
		}

		public Handle OccupiedHandle
		{
			get { return this.occupiedHandle.Value; }
			set { this.occupiedHandle.Value = value; }
		}

		/// <summary>
		/// Returns without doing anything when the current number is already used, and throws for a
		/// group not in Global.PaletteHandleGroups. A vacant slot gets a new palette. An occupied
		/// palette slot is either merged or reported as in use, depending on the PromptForReplace
		/// setting. Any other handle type is recorded in OccupiedHandle before the in-use exception
		/// is thrown.
		/// </summary>
		[MenuAction("StoreMenu.StoreOnButton", "Record Palette To Handle")]
		public void StorePaletteOnPresetButton(string group, int index)
		{
			if (this.CurrentUidExists)
			{
				// shouldn't happen but lets be safe
				return;
			}

			// check we're allowed to store here
			if (!this.IsAllowedGroup(null, group))
			{
				// shouldn't hapen
				throw new ObvolinMenuErrorReportException("You can't record a palette there");
			}

			if (this.handleController.Vacant(group, index))
			{
				// One script token covers the palette creation, the handle claim and any auto
				// legend or icon.
				var token = this.Session.CreateScriptToken();
				// normal case, store on a new handle
				PaletteHandle ph = this.CreateCurrentPalette(token, group, index);
				// Auto legend applies only when the new palette has neither a legend nor an icon.
				// A found icon is used in preference to a found legend.
				if (settingsController.AutoLegend)
				{
					string legend = this.GetLegend(ph);
					int iconId = this.GetIconId(ph);
					if (string.IsNullOrEmpty(legend) && (iconId == 0))
					{
						if (this.GetAutoPaletteLegend(this.storePaletteMask.AcwAttributeMask, (ph.Info.Mode == AcwPaletteMode.Shared), false, ref legend, ref iconId))
						{
							if (iconId != 0)
							{
								this.SetIconId(token, ph, iconId);
							}
							else
							{
								this.SetLegend(token, ph, legend);
							}
						}
					}
				}

				// light a LED.
				this.Provider.FireEvent("Panel.LedPulseOnce"
					, new ActionParameter("class", "PresetLed")
					, new ActionParameter("group", "Presets")
					, new ActionParameter("index", index));
				this.Provider.FireEvent("Menu.Move.UpRootOrLatched");
			}
			else
			{
				// There is already a palette on the target vacant and AutoPromptOnReplace is false
				Handle handle = this.handleController[group].Item(index);
				if (handle is PaletteHandle)
				{
					this.SelectedPaletteHandle = handle as PaletteHandle;
					// Under AlwaysPrompt, the exception is thrown after SelectedPaletteHandle is
					// set, so a later ReplacePaletteOnSourceHandle or MergePaletteOnSourceHandle
					// action acts on this palette.
					if ((MergeReplaceSettings)Provider.GetPropertyValue("UserSettings.PromptForReplace") == MergeReplaceSettings.AlwaysPrompt)
					{
						// Same handle click. Prompt for replacement
						throw new ObvolinPaletteHandleInUseException();
					}
					else
					{
						// Different palette on same handle. Just merge
						this.MergePaletteOnRequestedHandle();
						// light a LED.
						this.Provider.FireEvent("Panel.LedPulseOnce"
							, new ActionParameter("class", "PresetLed")
							, new ActionParameter("group", "Presets")
							, new ActionParameter("index", index));
						this.Provider.FireEvent("Menu.Move.UpRootOrLatched");
					}
				}
				else
				{
					this.OccupiedHandle = handle;
					this.SelectedPaletteHandle = null;
					throw new ObvolinPaletteHandleInUseException();
				}
			}
		}
		#endregion

		#region Stores

		/// <summary>
		/// With the legend in "create", Enter only leaves legend entry. With the number in "edit",
		/// or on the action item, it merges for "replace" or stores otherwise. StoreMenuOnLoad then
		/// advances to the next free number and re-guesses the mode before the menu moves up.
		/// </summary>
		[MenuAction("StoreMenu.EnterPressed", "Record Palette", false)]
		public void StoreMenuEnterPressed(IMenu menu)
		{
			MenuItem numberMenuItem, legendMenuItem, actionMenuItem;
			if (!menu.LookupItem("paletteNumber", out numberMenuItem) ||
				!menu.LookupItem("paletteLegend", out legendMenuItem) ||
				!menu.LookupItem("actions", out actionMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			if (legendMenuItem.Page == "create")
			{
				// if we are editting the name, switch to edit view.
				this.StoreMenuPaletteNameSelected(menu, legendMenuItem);
			}
			else if (numberMenuItem.Page == "edit")
			{
				// We are editing the paletetnumeber
				if (actionMenuItem.Page == "replace")
				{
					this.MergeCurrentPalette();
				}
				else
				{
					this.StoreCurrentPalette();
				}
				this.StoreMenuOnLoad(menu);
				this.Provider.FireEvent("Menu.Move.UpRootOrLatched");
			}
			else
			{
				// we are just pressing the actions item
				if (actionMenuItem.Page == "store")
				{
					this.StoreCurrentPalette();
					this.StoreMenuOnLoad(menu);
					this.Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
				else if (actionMenuItem.Page == "replace")
				{
					this.MergeCurrentPalette();
					this.StoreMenuOnLoad(menu);
					this.Provider.FireEvent("Menu.Move.UpRootOrLatched");
				}
			}
		}
		#endregion

		#region Edit

		[MenuAction("EditMenu.EnterMenu", null, false)]
		public void EnterEditMenu(IMenu menu)
		{
			this.EditMenuPaletteNumberChange(menu);
		}

		[MenuAction("EditMenu.PaletteNumberChange", "Palette Number Change", false)]
		public void EditMenuPaletteNumberChange(IMenu menu)
		{
			// Items currently on "hide" or "show" are switched to match whether the current number
			// exists. Items on any other page keep it, and the legend item is then set separately.
			this.RefreshPalettePreviewName();
			menu.Prompt("main").Page = "setPaletteNumber";

			// HACK WARNING: this is overkill BUT...
			// the menus with the current pagingm mechanism require you to trigger a page change outside a submenu
			// for anything to happen, so we need to do all this crap
			foreach (var item in menu.Items)
			{
				if (this.CurrentUidExists)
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
			{
				MenuItem legendMenuItem;
				if (!menu.LookupItem("paletteLegend", out legendMenuItem))
				{
					throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
				}
				this.EditMenuSetLegendPageNoEdit(legendMenuItem);
			}
		}

		/// <summary>
		/// Keeps a legend that is being edited on "edit" while the palette exists, and hides it
		/// when the number is free.
		/// </summary>
		private void EditMenuSetLegendPage(MenuItem legendItem)
		{
			if (this.CurrentUidExists)
			{
				if (legendItem.Page != "edit")
				{
					this.EditMenuSetLegendPageNoEdit(legendItem);
				}
			}
			else
			{
				legendItem.Page = "hide";
			}
		}

		/// <summary>
		/// For an existing palette the page follows the preview legend, "empty" or "show". For a
		/// free number the legend is hidden.
		/// </summary>
		private void EditMenuSetLegendPageNoEdit(MenuItem legendItem)
		{
			if (this.CurrentUidExists)
			{
				if (this.PreviewPaletteName == "")
				{
					legendItem.Page = "empty";
				}
				else
				{
					legendItem.Page = "show";
				}
			}
			else
			{
				legendItem.Page = "hide";
			}
		}

		/// <summary>
		/// Setting the handle runs OnCurrentHandleChanged, which updates the number, description
		/// and exists flag before PaletteSelected is fired. A non-palette handle is ignored.
		/// </summary>
		[MenuAction("EditMenu.SelectByButton", "Load Palette To Edit")]
		public void EditMenuSelectByButton(Handle handle)
		{
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				// update current palette based on the handle
				this.CurrentPaletteHandle = ph;
				this.Provider.FireEvent("Palette.PaletteSelected");
			}
		}
		#endregion

		#region Renumber
		[MenuAction("RenumberMenu.EnterMenu", null, false)]
		public void RenumberMenuOnLoad(IMenu menu)
		{
			// The source is captured before RenumberMenuPaletteNumberChange, so the page starts on
			// "equal".
			this.RenumberSource = this.CurrentPaletteNumber;
			this.RenumberMenuPaletteNumberChange(menu);
		}

		[MenuAction("RenumberMenu.PaletteNumberChange", "Change Palette User Number", false)]
		public void RenumberMenuPaletteNumberChange(IMenu menu)
		{
			// Chooses one page key for both the prompt and the action item. With source 3, current
			// 3 gives "equal"; a used 5 with legend "Red" gives "exists"; a used 5 without a
			// legend gives "existsNoLegend"; and a free 6 gives "vacant". Zero and negative
			// numbers are never free, so they land on one of the exists pages.
			this.RefreshPalettePreviewName();

			string selectedpage = "";
			if (this.CurrentPaletteNumber == this.RenumberSource)
			{
				selectedpage = "equal";
			}
			else if (!this.IsUserNumberFree(this.CurrentPaletteNumber))
			{
				if (this.PreviewPaletteName == "")
				{
					selectedpage = "existsNoLegend";
				}
				else
				{
					selectedpage = "exists";
				}
			}
			else
			{
				selectedpage = "vacant";
			}
			// set menu pages
			menu.Prompt("main").Page = selectedpage;
			MenuItem item;
			if (!menu.LookupItem("action", out item))
			{
				throw new ObvolinExpertPanelException("Menu error, expected Menu item not found");
			}
			item.Page = selectedpage;
		}

		/// <summary>
		/// Equal numbers do nothing, a free target renumbers the source palette, and a used target
		/// swaps the two palettes' numbers.
		/// </summary>
		[MenuAction("RenumberMenu.DefaultAction", "Re-Number Palette")]
		public void RenumberMenuDefaultAction()
		{
			if (this.CurrentPaletteNumber != this.RenumberSource)
			{
				if (this.IsUserNumberFree(this.CurrentPaletteNumber))
				{
					this.RenumberCurrentPalette();
				}
				else
				{
					this.SwapCurrentPaletteNumbers();
				}
			}
		}
		#endregion

		#region Delete

		[MenuAction("DeleteMenu.EnterMenu", null, false)]
		public void DeleteMenuOnLoad(IMenu menu)
		{
			// The pages switch to "legend" only when a preview legend exists. That legend comes
			// from the last number-change refresh, so this menu relies on it having run.
			MenuItem confirmMenuItem;
			if (!menu.LookupItem("confirm", out confirmMenuItem))
			{
				throw new ObvolinExpertPanelException("Menu error, confirm item not found in delete confirm menu");
			}
			if (this.PreviewPaletteName != "")
			{
				menu.Prompt("main").Page = "legend";
				confirmMenuItem.Page = "legend";
			}
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// True for any number that is not free, which includes zero and negative numbers, because
		/// IsUserNumberFree rejects those before asking the library.
		/// </summary>
		private bool CurrentUidExists
		{
			get
			{
				return !this.IsUserNumberFree(this.CurrentPaletteNumber);
			}
		}

		private void SetPromptPage(IMenu menu)
		{
			if (this.CurrentUidExists)
			{
				menu.Prompt("main").Page = "exists";
			}
			else
			{
				menu.Prompt("main").Page = "default";
			}
		}

		private void RefreshPalettePreviewName()
		{
			// The preview is the legend of the palette at the current number, or empty when the
			// number is free or no handle can be resolved.
			if (this.CurrentUidExists)
			{
				var hand = this.GetHandleFromUserNumber(this.CurrentPaletteNumber);
				this.PreviewPaletteName = hand != null ? this.GetLegend(hand) : string.Empty;
			}
			else
			{
				this.PreviewPaletteName = string.Empty;
			}
		}
		#endregion

		#region Actions.


		[MenuAction("SetFadeTime", "Set Palette Fade Time")]
		public void SetFadeTime(AcwTimeSpan value)
		{
			// Stores the fade time for the next timed recall. ApplyTimedPalette and
			// ApplyTimedPaletteToPlayback read it back.
			Provider.SetProperty("Palette.NextFadeTime", value);
		}

		[MenuAction("SetFadeTimeFromFloat", "Set Palette Fade Time")]
		public void SetFadeTimeFromFloat(float value)
		{
			Provider.SetProperty("Palette.NextFadeTime", AcwTimeSpan.FromSeconds(value));
		}

		[MenuAction("SetOverlap", "Set Palette Overlap")]
		public void SetOverlap(float value)
		{
			// Values above 100 are capped at 100, and smaller values pass unchanged. Timed recalls
			// divide this percent value by 100 before sending it.
			value = (value > 100) ? 100 : value;
			Provider.SetProperty("Palette.NextOverlap", value);
		}

		[MenuAction("CheckIfPaletteExists", "Check Palette Exists")]
		public void CheckIfPaletteExists(float value, string propertyId)
		{
			bool paletteExists = true;

			int id = this.GetPaletteIdFromUserNumber((AcwUserNumber)value);

			if (id > 0 && this.IsPaletteIdValid(id))
			{
				var handle = GetHandleFromId(id);
				string legend = (handle != null) ? this.GetLegend(handle) : string.Empty;

				this.PreviewPaletteName = string.IsNullOrEmpty(legend) ? value.ToString() : legend;
			}
			else
			{
				paletteExists = false;
				this.PreviewPaletteName = string.Empty;
			}
			Provider.SetProperty(propertyId, paletteExists);
		}

		[MenuAction("StoreCurrentPalette", "Store Palette")]
		public void StoreCurrentPalette()
		{
			try
			{
				// CreateCurrentPalette returns -1 when the current number is taken.
				// GetPaletteHandle(-1) then returns null, because IsPaletteIdValid needs an id of
				// at least 0, so no handle is claimed. An empty-programmer fault becomes a menu
				// error report.
				int id = this.CreateCurrentPalette(this.Session.CreateScriptToken(), this.RecordMode);
				// The fact that nothing at TitanLibrary caught the empty programmer suggests we shouldn't throw it either.
				this.GetPaletteHandle(id);
			}
			catch (FaultException<TitanEmptyProgrammerException> ex)
			{
				throw new ObvolinMenuErrorReportException(ex.Message, ex);
			}
		}

		[MenuAction("StoreCurrentPaletteReplace", "Store Palette")]
		public void StoreCurrentPaletteReplace()
		{
			// Replaces into the palette at the current number if one exists; otherwise creates a
			// new palette there.
			var number = this.CurrentPaletteNumber;
			var token = this.Session.CreateScriptToken();
			if (!this.IsUserNumberFree(number))
			{
				this.ReplaceIntoPalette(token, this.GetPaletteIdFromUserNumber(number));
			}
			else
			{
				var id = this.CreateCurrentPalette(token, this.RecordMode);
				this.GetPaletteHandle(id);
			}
		}

		[MenuAction("ReplacePaletteOnSourceHandle", "Replace Palette")]
		public void ReplacePaletteOnRequestedHandle()
		{
			if (this.SelectedPaletteHandle != null)
			{
				var token = this.Session.CreateScriptToken();
				this.ReplaceIntoPalette(token, this.SelectedPaletteHandle.PaletteId);
			}
		}

		/// <summary>
		/// A non-blank CurrentPaletteName is applied first as the new legend. The name and preview
		/// are cleared before the update, so they are reset even if the update then fails.
		/// </summary>
		private void ReplaceIntoPalette(AcwTransactionToken token, int paletteId)
		{
			// If we are storing with a user-specified legend, make sure it's there
			if (!string.IsNullOrWhiteSpace(this.CurrentPaletteName))
			{
				this.CueLibrary.RenamePlayback(token, paletteId, this.CurrentPaletteName);
			}

			// clear the legend after merge/update..
			this.CurrentPaletteName = "";
			this.RefreshPalettePreviewName();
			try
			{
				// The seventh argument is true here and false in the merge and update calls; that
				// is the only difference between the replace call and MergeIntoPalette. Library
				// faults become menu error reports.
				TitanPalettes.UpdatePalette(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, paletteId, this.storePaletteMask.GetIncludeMask(), this.GetIncludeAllMaskForRecordMode(this.RecordMode), this.GetAliasMaskForRecordMode(this.RecordMode), true, this.GetPaletteModeForUpdate(), this.settingsController.AutoUpdatePalettePlaybacks);
				this.PostUpdatePalette(paletteId);
			}
			catch (FaultException<TitanException> ex)
			{
				throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
			}
		}

		[MenuAction("MergeCurrentPalette", "Merge Palette")]
		public void MergeCurrentPalette()
		{
			// Only an existing palette at the current number is merged; a free number does
			// nothing.
			if (this.CurrentUidExists)
			{
				this.MergeIntoPalette(this.GetPaletteIdFromUserNumber(this.CurrentPaletteNumber));
			}
		}

		[MenuAction("UpdateCurrentPalette", "Update Palette")]
		public void UpdateCurrentPalette()
		{
			if (this.CurrentUidExists)
			{
				// Only an existing palette at the current number is updated; a free number does
				// nothing.
				this.UpdatePalette(this.GetPaletteIdFromUserNumber(this.CurrentPaletteNumber));
			}
		}

		[MenuAction("MergePaletteIfMatchesSourceHandle", "Merge Palette")]
		public void MergePaletteOnReqestedHandleIfMatched(Handle handle)
		{
			// A second press on the selected palette's own handle quick-merges it. Any other
			// handle goes down the normal store path, which may throw the in-use exception.
			if (this.SelectedPaletteHandle != null && HandleComparer.HandlesAreEqual(this.SelectedPaletteHandle, handle))
			{
				// encourage quick merges...
				this.QuickMergePalette(handle);
			}
			else
			{
				// treat as normal store
				StorePaletteOnPresetButton(handle.Group, handle.Index);
			}
		}

		[MenuAction("MergePaletteOnSourceHandle", "Merge Palette")]
		public void MergePaletteOnRequestedHandle()
		{
			if (this.SelectedPaletteHandle != null)
			{
				this.MergeIntoPalette(this.SelectedPaletteHandle.PaletteId);
			}
		}

		[MenuAction("UpdateSharedNormalMode", "Update Palette")]
		public void UpdateSharedNormalMode(Handle handle)
		{
			// Re-guesses the store mode from the palette's own attribute groups and current mode
			// instead of the store mask. A Static palette therefore keeps Static, unless the user
			// has overridden the mode.
			var ph = handle as PaletteHandle;
			if (ph != null && ph.Info != null)
			{
				this.GuessSharedMode(ph.Info.PaletteInfo.AttributeGroups, ph.Info.Mode, this.RecordMode);
			}
		}

		[MenuAction("QuickMergePalette", "Update Palette", true)]
		public void QuickMergePalette(Handle handle)
		{
			// Merges using the target palette's own recorded attribute groups rather than the
			// store mask, so a palette with no groups is refused. The user's mode override is
			// cleared after a successful merge.
			var ph = handle as PaletteHandle;
			if (ph != null && ph.Info != null)
			{
				if (ph.Info.PaletteInfo.AttributeGroups == AcwRecordMask.None)
				{
					throw new InvalidOperationException("Can't quick merge if the target palette has no attribute mask set");
				}
				try
				{
					TitanPalettes.UpdatePalette(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, ph.PaletteId, ph.Info.PaletteInfo.AttributeGroups, this.GetIncludeAllMaskForRecordMode(this.RecordMode), this.GetAliasMaskForRecordMode(this.RecordMode), false, this.GetPaletteModeForUpdate(), this.settingsController.AutoUpdatePalettePlaybacks);
					this.UserChangedStoreShared = false;
					this.PostUpdatePalette(ph.PaletteId);
				}
				catch (FaultException<TitanException> ex)
				{
					throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
				}
			}
		}

		/// <summary>
		/// Single modes (NoPaletteMode, Shared, Static) pass through unchanged. Any other mode is
		/// replaced by MinimumPaletteMode when one is set. Without a minimum, a mode holding the
		/// Static flag becomes Static, otherwise one holding Shared becomes Shared, otherwise one
		/// holding Palette becomes Palette. For example, with minimum Shared, a Palette store mode
		/// is sent as Shared.
		/// </summary>
		private AcwPaletteMode GetPaletteModeForUpdate()
		{
			AcwPaletteMode mode = this.StorePaletteMode;
			if (mode != AcwPaletteMode.NoPaletteMode && mode != AcwPaletteMode.Shared && mode != AcwPaletteMode.Static)
			{
				if (this.MinimumPaletteMode != AcwPaletteMode.NoPaletteMode)
				{
					mode = this.MinimumPaletteMode;
				}
				else
				{
					if (mode.HasFlag(AcwPaletteMode.Static))
					{
						mode = AcwPaletteMode.Static;
					}
					else if (mode.HasFlag(AcwPaletteMode.Shared))
					{
						mode = AcwPaletteMode.Shared;
					}
					else if (mode.HasFlag(AcwPaletteMode.Palette))
					{
						mode = AcwPaletteMode.Palette;
					}
				}
			}
			return mode;
		}

		/// <summary>
		/// Updates selection relevance right away instead of waiting for the background rebuild.
		/// Fixtures that are both in the palette and in the context selection are added to its
		/// selected set, then relevance is recomputed. Palette {1,2,3} with selection {2,4} adds 2.
		/// The step only adds, and is skipped when no info item exists.
		/// </summary>
		private void PostUpdatePalette(int paletteId)
		{
			PaletteStateInfo psInfo = this.GetInfoItem(paletteId) as PaletteStateInfo;
			if (psInfo != null)
			{
				PaletteInformation paletteInfo = this.TitanPalettes.GetPalette(paletteId);
				int[] includeFixtures = paletteInfo.PaletteFixtures.Intersect(this.selectionController.ContextSelection.AllSelectedFixtures.Select(handle => handle.FixtureId)).ToArray();
				if (includeFixtures.Length > 0)
				{
					foreach (int includeFixture in includeFixtures)
					{
						psInfo.SelectedFixtureIdsAdd(includeFixture);
					}
					psInfo.UpdateRelvantToSelection(this.anyGroupSelected);
				}
			}
		}

		[MenuAction("ReplacePalette", "Replace Palette")]
		public void ReplacePalette(Handle handle)
		{
			PaletteHandle palHandle = handle as PaletteHandle;
			if (palHandle != null)
			{
				var token = this.Session.CreateScriptToken();
				this.ReplaceIntoPalette(token, palHandle.TitanId);
			}
		}


		[MenuAction("UpdateOffsetFromPalette", "Update Offset From Palette")]
		public void UpdateOffsetFromPalette(Handle handle)
		{
			PaletteHandle palHandle = handle as PaletteHandle;
			// Offsets are set only while the fixture editor is in use, for every fixture selected
			// in the editor.
			if (palHandle != null && this.editor.FixtureEditor.EditorInUse)
			{
				var fixtureIds = new List<int>(this.editor.FixtureEditor.Selection.AllSelectedFixtures.Select(hand => hand.TitanId));
				this.fixtures.SetOffsetsToCurrentFromPalette(this.programmers.CurrentProgrammerIds, fixtureIds, palHandle.TitanId);
			}
		}

		[MenuAction("UpdateOffsetFromCurrentPalette", "Update Offset From Palette", false)]
		public void UpdateOffsetFromCurrentPalette()
		{
			AcwUserNumber paletteNumber = this.CurrentPaletteNumber;
			// Applies only when the current number holds a palette and the fixture editor is in
			// use.
			if (!this.IsUserNumberFree(paletteNumber) && this.editor.FixtureEditor.EditorInUse)
			{
				var fixtureIds = new List<int>(this.editor.FixtureEditor.Selection.AllSelectedFixtures.Select(hand => hand.TitanId));
				this.fixtures.SetOffsetsToCurrentFromPalette(this.programmers.CurrentProgrammerIds, fixtureIds, this.GetPaletteIdFromUserNumber(paletteNumber));
			}
		}

		/// <summary>
		/// Public hook that schedules an asynchronous refresh of the palette's info item.
		/// </summary>
		public void OnPaletteUpdated(int paletteId)
		{
			this.UpdateInfoItemAsync(paletteId);
		}

		/// <summary>
		/// Merges with the store mask and the record mode's masks, sending false as the seventh
		/// argument. Library faults become menu error reports.
		/// </summary>
		private void MergeIntoPalette(int paletteId)
		{
			try
			{
				TitanPalettes.UpdatePalette(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, paletteId, this.storePaletteMask.GetIncludeMask(), this.GetIncludeAllMaskForRecordMode(this.RecordMode), this.GetAliasMaskForRecordMode(this.RecordMode), false, this.GetPaletteModeForUpdate(), this.settingsController.AutoUpdatePalettePlaybacks);
				this.PostUpdatePalette(paletteId);
			}
			catch (FaultException<TitanException> ex)
			{
				throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
			}
		}

		// Update the palette with whatever is in it's mask.
		private void UpdatePalette(int paletteId)
		{
			try
			{
				// Sends All as the include mask and None for both the include-all and alias masks,
				// whatever RecordMode and the store mask hold.
				TitanPalettes.UpdatePalette(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, paletteId, AcwRecordMask.All, AcwRecordMask.None, AcwRecordMask.None, false, this.GetPaletteModeForUpdate(), this.settingsController.AutoUpdatePalettePlaybacks);
				this.PostUpdatePalette(paletteId);
			}
			catch (FaultException<TitanException> ex)
			{
				throw new ObvolinMenuErrorReportException("Unable to Update Palette.", ex);
			}
		}

		private PaletteHandle CreateCurrentPalette(AcwTransactionToken token, string group, int index)
		{
			// Creates the palette under RecordMode and then claims the given slot with the same
			// token. An empty-programmer fault becomes a menu error report.
			try
			{
				var handle = this.ClaimHandle(new PaletteHandle(handleController[group], index, this.CreateCurrentPalette(token, this.RecordMode)), token);
				return handle;
			}
			catch (FaultException<TitanEmptyProgrammerException> ex)
			{
				throw new ObvolinMenuErrorReportException(ex.Message, ex);
			}
		}

		[MenuAction("QuickCreatePalette", "Create Palette", false)]
		public void QuickCreatePalette(Handle handle, string attributeMask, AcwUserNumber userNumber, string legend, int iconId)
		{
			// Does nothing unless a handle is given and the fixture editor is in use. The store
			// mask is temporarily replaced by the given attribute mask; the finally block restores
			// it and clears the user's mode override even when creation fails.
			if (handle != null && this.editor.FixtureEditor.EditorInUse)
			{
				var oldMask = this.storePaletteMask.AcwAttributeMask;
				try
				{
					var token = this.Session.CreateScriptToken();

					this.storePaletteMask.SetAttributeMask(attributeMask);
					// A mask of exactly Colour or exactly Position records in All mode; any other
					// mask records in Channel mode.
					PaletteRecordMode rm = (this.storePaletteMask.AcwAttributeMask == AcwRecordMask.Colour || this.storePaletteMask.AcwAttributeMask == AcwRecordMask.Position) ?
						PaletteRecordMode.All : PaletteRecordMode.Channel;

					// The legend becomes the new palette's name inside CreateCurrentPalette. The
					// number is the next free one starting at userNumber.
					this.CurrentPaletteName = legend;
					this.CurrentPaletteNumber = this.GetNextFreeUserNumber(null, userNumber);
					// An auto legend is looked up only when no legend or icon was passed in, and
					// only if the AutoLegend setting is on.
					if (settingsController.AutoLegend && string.IsNullOrEmpty(legend) && (iconId == 0))
					{
						this.GetAutoPaletteLegend(this.storePaletteMask.AcwAttributeMask, this.StorePaletteMode != AcwPaletteMode.Static, false, ref legend, ref iconId);
					}
					int paletteId;
					try
					{
						paletteId = this.CreateCurrentPalette(token, rm);
					}
					catch (FaultException<TitanEmptyProgrammerException> ex)
					{
						throw new ObvolinMenuErrorReportException(ex.Message, ex);
					}
					// Update other stuff too like icons and legends.
					if (iconId != 0)
					{
						this.SetIconId(token, paletteId, iconId);
					}
					else if (!string.IsNullOrEmpty(legend))
					{
						this.SetLegend(token, paletteId, legend);
					}

					// going to just claim the handle ("don't show blue dialog...").
					this.ClaimHandle(new PaletteHandle(handle.Group, handle.Page, handle.Index, paletteId), token);
				}
				finally
				{
					this.UserChangedStoreShared = false;
					this.storePaletteMask.AcwAttributeMask = oldMask;
				}
			}
		}

		[MenuAction("GetAutoPaletteLegendSuggestion", "Suggest Palette Legend")]
		public void GetAutoPaletteLegendSuggestion(string group, string legendPropertyId, string iconPropertyId)
		{
			// Group names map to attribute masks as follows: Positions to Position, Beams to Beam,
			// Colours to Colour, Effects to Effect, Media to Gobo. An unknown name gives None. The
			// results, an empty legend and icon 0 when nothing is found, are written to the two
			// named properties.
			string legend = string.Empty;
			int iconId = 0;
			AcwRecordMask mask = AcwRecordMask.None;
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
			this.GetAutoPaletteLegend(mask, this.GetGuessSharedMode(mask, this.RecordMode) != AcwPaletteMode.Static, false, ref legend, ref iconId);
			this.Provider.SetProperty(legendPropertyId, legend);
			this.Provider.SetProperty(iconPropertyId, iconId);
		}

		public bool GetAutoPaletteLegend(AcwRecordMask mask, bool shared, bool fromPalette, ref string legend, ref int iconId)
		{
			// Tries the sources in this order: the source palette's legend and icon (only when
			// fromPalette is set and the last edit came from a palette), then a swatch icon for
			// the function, then the function caption for shared palettes that are neither
			// position nor colour, then a colour icon generated from the programmer's fixtures.
			// legend and iconId are changed only on the path that succeeds, and an icon id of 0
			// counts as not found.
			bool found = false;
			FixtureFunction function = null;
			int fromId = 0;
			// The mask is passed by reference, so the checks below use whatever mask the editor
			// returned for the last edited function.
			if (this.editor.FixtureEditor.TryGetLastEditedFixtureFunction(ref mask, out function, out fromId))
			{
				if (fromPalette && (fromId != 0))
				{
					var paletteHandle = this.GetPaletteHandle(fromId);
					if (paletteHandle != null)
					{
						legend = this.GetLegend(paletteHandle);
						iconId = this.GetIconId(paletteHandle);
						found = true;
					}
				}
				if (!found && function.SwatchId > 0)
				{
					// Titan has a swatch. Use it instead.
					Stream icon = this.editor.FixtureEditor.GetFixtureFunctionSwatch(function);
					if (icon != null)
					{
						iconId = this.iconController.CreateIconFromStream(icon);
						found = (iconId != 0);
					}
				}
				if (!found && mask != AcwRecordMask.Position && mask != AcwRecordMask.Colour)
				{
					if (shared)
					{
						legend = function.GetCaption(true);
						found = true;
					}
				}
			}
			if (!found && (mask == AcwRecordMask.Colour))
			{
				// Colour. Generate swatch from selected fixtures.
				iconId = this.GenerateColourIcon(TitanProgrammers.GetProgrammerFixtures(this.programmers.CurrentProgrammerIds).ToList());
				found = (iconId != 0);
			}
			return found;
		}

		/// <summary>
		/// Creates the current palette.
		/// </summary>
		/// <returns>The id of the newly created palette.</returns>
		private int CreateCurrentPalette(AcwTransactionToken token, PaletteRecordMode recordMode)
		{
			// The mode is re-guessed for this record mode unless the user has changed it. A number
			// that is taken, or zero or below, creates nothing and returns -1.
			this.GuessSharedMode(this.storePaletteMask.GetIncludeMask(), AcwPaletteMode.NoPaletteMode, recordMode);
			var number = this.CurrentPaletteNumber;
			if (this.IsUserNumberFree(number))
			{
				int id = this.TitanPalettes.CreatePalette(token, this.StorePaletteMode, this.programmers.CurrentProgrammerIds, this.storePaletteMask.GetIncludeMask(), this.GetIncludeAllMaskForRecordMode(recordMode), this.GetAliasMaskForRecordMode(recordMode), this.RecordPaletteReferences, this.settingsController.AutoUpdatePalettePlaybacks);
				// The palette is renamed to CurrentPaletteName even when that name is empty, and
				// is then given the current user number. Advancing CurrentPaletteNumber afterwards
				// runs the number-changed lookup.
				this.CueLibrary.RenamePlayback(token, id, this.CurrentPaletteName);
				this.TitanPalettes.SetUserNumber(token, id, number);
				// Increment the number for the next user
				this.CurrentPaletteNumber = this.GetNextFreeUserNumber(null, number);
				this.CurrentPaletteName = string.Empty;
				this.PreviewPaletteName = string.Empty;
				return id;
			}

			return -1;
		}

		private int GenerateColourIcon(List<int> fixtureIds)
		{
			// Fixtures with no colour are skipped. The set merges colours that
			// ColourDistanceComparer, set to MatchDistance 4, treats as equal, and the remaining
			// distinct colours are stored as one icon.
			Dictionary<int, AcwColour> fixtureColourDict = fixtures.TitanFixtures.GetFixtureColours(programmers.CurrentProgrammerIds, fixtureIds);
			HashSet<Color> colours = new HashSet<Color>(fixtureColourDict.Where(kvp => kvp.Value != null).Select(kvp => Color.FromArgb(kvp.Value.GetArgbValue())), new ColourDistanceComparer() { MatchDistance = 4 });
			int iconId = this.iconController.StoreColourIcon(colours.ToList());
			return iconId;
		}
		#endregion

		#region Recall/Apply

		/// <summary>
		/// Sets the value of SelectedPaletteHandle.
		/// </summary>
		[MenuAction("SetSource", "Set Palette Source")]
		public void SetSource(string group, int playbackId)
		{
			// We don't need to check the group. GetPaletteHandle will throw of the wrong type. GetHandle will always get the right group.
			this.SelectedPaletteHandle = this.handleController.GetHandle(group, playbackId) as PaletteHandle;
			// The as-cast leaves SelectedPaletteHandle null when the handle is not a palette.
			if (this.SelectedPaletteHandle == null)
			{
				this.SelectedPaletteHandle = null;
			}
		}

		/// <summary>
		/// Sets the value of SelectedPaletteHandle.
		/// </summary>
		/// <param name="source"></param>
		[MenuAction("SetSourceHandle", "Set Source Handle")]
		public void SetSourceHandle(Handle source)
		{
			// A handle that is not a palette clears the selected palette.
			this.SelectedPaletteHandle = source as PaletteHandle;
		}
		#endregion


		/// <summary>
		/// Returns the mapped handle if there is one. Otherwise a valid palette id gets a new
		/// handle claimed in "Unassigned" at page 0, index 0, and any other id returns null. C#
		/// locks are re-entrant, so the nested lock in ClaimHandle on the same SyncRoot does not
		/// block.
		/// </summary>
		public PaletteHandle GetPaletteHandle(int titanId)
		{
			// lock the handle controller the same way ClaimHandle does.
			// claimHandle checks the TitanIdMap and if its there its not moved/placed when claiming
			lock (this.handleController.SyncRoot)
			{
				PaletteHandle ph = null;
				if (this.TitanIdMap.TryGetValue(titanId, out ph))
					return ph;
				// Trying to create a palette that does not exist.
				if (this.IsPaletteIdValid(titanId))
				{
					ph = this.ClaimHandle(new PaletteHandle("Unassigned", 0, 0, titanId));
				}
				return ph;
			}
		}

		/// <summary>
		/// If the palette id is already mapped to an Unassigned handle, that handle is moved to the
		/// reference slot and returned, and the reference handle is discarded. If it is mapped
		/// anywhere else, InvalidOperationException is thrown, which CreatePresetPalettes catches
		/// to retry. Otherwise the reference handle itself is claimed and returned.
		/// </summary>
		private PaletteHandle ClaimHandle(PaletteHandle referenceHandle, AcwTransactionToken token = null)
		{
			// Thread safety lock lock the handle controller to make sure we are not creating a palette that exists
			lock (this.handleController.SyncRoot)
			{
				PaletteHandle handle = null;
				if (this.TitanIdMap.TryGetValue(referenceHandle.PaletteId, out handle))
				{
					if (handle.Group == "Unassigned")
					{
						// move the Unassigned palette to its final destination
						this.handleController.MoveHandle(token, handle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
						return handle;
					}
					else
					{
						throw new InvalidOperationException("Attempt to claim an already claimed handle");
					}
				}
				else
				{
					// claim the new handle
					this.handleController.ClaimHandle(token, referenceHandle);
					return referenceHandle;
				}
			}
		}

		/// <summary>
		/// Gets the palette controller handle associated with the specified palette. If there is no handle already associated a new one is assinged (Maybe this should throw)
		/// </summary>
		/// <param name="titanId">The titanId for the palette</param>
		/// <returns>The PaletteHandle for the given palette.</returns>
		public PaletteHandle GetAssigedPaletteHandle(int titanId)
		{
			PaletteHandle ph = null;
			// Unlike GetPaletteHandle, this takes no lock and never claims a handle; an id with no
			// mapping returns null.
			if (this.TitanIdMap.TryGetValue(titanId, out ph))
				return ph;
			else
				return null;
		}

		private bool IsPaletteIdValid(int paletteId)
		{
			// Valid means a non-negative id, a connected cue library, an existing playback, and a
			// playback of type Palette. Id 0 passes the first check.
			if ((paletteId >= 0) && this.CueLibrary != null && this.CueLibrary.PlaybackExists(paletteId))
			{
				PlaybackInformation playback = this.CueLibrary.GetPlayback(paletteId);
				return playback.Type == AcwPlaybackType.Palette;
			}
			return false;
		}

		#region Delete
		[MenuAction("DeleteCurrentPalette", "Delete Palette", false)]
		public void DeleteCurrentPalette()
		{
			this.DeletePalette(this.Session.CreateScriptToken(), this.GetPaletteIdFromUserNumber(this.CurrentPaletteNumber));
		}

		/// <summary>
		/// GetPaletteHandle may first claim an Unassigned handle for a palette that has none, only
		/// for it to be released. The handle is released before the playback is deleted. A delete
		/// fault is logged rather than thrown, and the info item is removed either way.
		/// </summary>
		private void DeletePalette(AcwTransactionToken token, int titanId)
		{
			var handle = this.GetPaletteHandle(titanId);
			if (handle != null)
			{
				this.handleController.ReleaseHandle(token, handle);
			}
			try
			{
				if (this.CueLibrary.PlaybackExists(titanId))
				{
					this.CueLibrary.DeletePlayback(token, titanId, this.Session.ClientId);
				}
			}
			catch (FaultException ex)
			{
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
			// Remove the info item. Will be added back in if the new palette reuses the titanId
			RemoveInfoItem(titanId);
		}
		#endregion

		#region Apply

		[MenuAction("ApplyCurrentPalette", "Apply Palette {0}", false)]
		public void RecallCurrentPalette()
		{
			// The current palette is recalled without palette times, so the NoFade flag is sent.
			ActionScript.AnnotateContextDescription(this.GetDescription(this.CurrentPaletteHandle, true).TrimStart(PaletteMaskId));
			this.RecallPalette(this.CurrentPaletteHandle, false);
		}

		[MenuAction("ApplyPalette", "Apply Palette {0}")]
		public void RecallPalette(Handle handle, bool usePaletteTimes)
		{
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				if (ph != null)
				{
					ActionScript.AnnotateContextDescription(this.GetDescription(handle, true).TrimStart(PaletteMaskId));
					// The thread token is held only for the duration of the apply call.
					using (var th = this.Session.CreateThreadToken())
					{
						this.ApplyPalette(ph.TitanId, usePaletteTimes);
					}
				}
			}
		}

		[MenuAction("ApplyTimedPalette", "Apply Palette {0} {1}s")]
		public void RecallTimedPalette(Handle handle)
		{
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				if (ph != null)
				{
					this.ApplyTimedPalette(ph.TitanId);
				}
			}
		}

		[MenuAction("ApplyTimedPaletteNumeric", "Apply Palette {0} {1}s")]
		public void RecallPaletteByUserNumber(float userNumber)
		{
			this.ApplyTimedPalette(this.GetPaletteIdFromUserNumber(new AcwUserNumber((int)userNumber)));
		}

		/// <summary>
		/// Reads the per-recall fade time and converts the overlap from percent to fraction, so 50
		/// becomes 0.5. The description annotation needs a handle, but the apply goes ahead even
		/// when no handle resolves.
		/// </summary>
		private void ApplyTimedPalette(int titanId)
		{
			var fadeTime = (AcwTimeSpan)this.Provider.GetProperty("Palette.NextFadeTime").Value;
			var overlap = (this.Provider.GetPropertyFloat("Palette.NextOverlap") / 100);
			var handle = this.GetHandleFromId(titanId);
			if (handle != null)
			{
				ActionScript.AnnotateContextDescription(this.GetDescription(handle, true).TrimStart(PaletteMaskId), fadeTime.ToString());
			}
			using (var th = this.Session.CreateThreadToken())
			{
				this.ApplyPalette(titanId, fadeTime, this.MasterPaletteTime, overlap, false);
			}
		}

		private void ApplyPalette(int titanId, bool usePaletteTimes)
		{
			// Untimed recalls pass (AcwTimeSpan)(-1) as the fade time, together with the master
			// time and the master overlap, which is already a fraction.
			this.ApplyPalette(titanId, (AcwTimeSpan)(-1), this.MasterPaletteTime, this.MasterOverlap, usePaletteTimes);
		}

		/// <summary>
		/// With fixtures selected, a restore point is created and the palette is applied in pattern
		/// order. X positions are made relative to the smallest OrderX (4, 5, 7 become 0, 1, 3),
		/// and the selected group ids are passed along. The next selection then starts fresh. With
		/// nothing selected, only a quick palette is applied, and only if QuickPalettesEnabled is
		/// set.
		/// </summary>
		private void ApplyPalette(int titanId, AcwTimeSpan fadeTime, AcwTimeSpan masterTime, float overlap, bool usePaletteTimes)
		{
			if (this.editor.SelectionManager.ContextProgrammerSelection.SelectedFixtures.Count > 0)
			{
				this.history.CreateRestorePoint(AcwRestoreType.PreviewEdit);
				float minOrder = this.editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Min(h => h.OrderX);
				List<int> selectedGroupIds = this.Groups.GetSelectedGroupHandles(true, false).Select(item => item.TitanId).ToList();

				TitanPalettes.ApplyPaletteOrdered(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, titanId,
					this.editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Select(h => new FixtureLocation()
					{
						Id = h.Handle.FixtureId,
						XPosition = h.OrderX - minOrder,
						YPosition = h.OrderY,
					}).ToList(), selectedGroupIds,
					fadeTime, masterTime, overlap, usePaletteTimes ? 0 : FireFlags.NoFade, this.Session.ClientId, this.programmers.ABOutputStream);
				this.editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;
			}
			else
			{
				if (settingsController.QuickPalettesEnabled)
				{
					TitanPalettes.ApplyQuickPalette(this.programmers.CurrentProgrammerIds, titanId, fadeTime, masterTime, overlap, usePaletteTimes ? 0 : FireFlags.NoFade, this.programmers.ABOutputStream, this.Session.ClientId);
				}
			}
		}

		/// <summary>
		/// Uses the same restore point and pattern-relative locations as ApplyPalette, but sends no
		/// fade, overlap or flags. It does nothing when no fixtures are selected.
		/// </summary>
		private void IncludePalette(int titanId)
		{
			if (this.editor.SelectionManager.ContextProgrammerSelection.SelectedFixtures.Count > 0)
			{
				this.history.CreateRestorePoint(AcwRestoreType.PreviewEdit);
				float minOrder = this.editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Min(h => h.OrderX);
				var fixtureLocations = this.editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.GetHandleOrder().Select(h => new FixtureLocation()
				{
					Id = h.Handle.FixtureId,
					XPosition = h.OrderX - minOrder,
					YPosition = h.OrderY,
				}).ToList();

				TitanPalettes.IncludePalette(this.Session.CreateToken(), this.programmers.CurrentProgrammerIds, titanId, fixtureLocations, this.Session.ClientId);
				this.editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;
			}
		}

		[MenuAction("ApplyPaletteToPlayback", "Apply Filtered Palette {0}")]
		public void ApplyPaletteToPlayback(Handle handle, Handle playbackHandle, bool usePaletteTimes)
		{
			// Applies to the fixtures of a memory's cue using the master time and overlap; a
			// non-palette handle does nothing.
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				ActionScript.AnnotateContextDescription(this.GetDescription(ph, true).TrimStart(PaletteMaskId));
				this.ApplyPaletteToPlayback(playbackHandle, ph.TitanId, (AcwTimeSpan)(-1), this.MasterPaletteTime, this.MasterOverlap, usePaletteTimes);
			}
		}

		[MenuAction("ApplyTimedPaletteToPlayback", "Apply Timed Filtered Palette")]
		public void ApplyTimedPaletteToPlayback(Handle handle, Handle playbackHandle)
		{
			// Uses the per-recall fade time and the percent overlap divided by 100, in the same
			// way as ApplyTimedPalette.
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				var fadeTime = (AcwTimeSpan)this.Provider.GetProperty("Palette.NextFadeTime").Value;
				var overlap = (this.Provider.GetPropertyFloat("Palette.NextOverlap") / 100);
				ActionScript.AnnotateContextDescription(this.GetDescription(ph, true).TrimStart(PaletteMaskId), fadeTime.ToString());
				this.ApplyPaletteToPlayback(playbackHandle, ph.TitanId, fadeTime, this.MasterPaletteTime, overlap, false);
			}
		}

		private void ApplyPaletteToPlayback(Handle handle, int titanId, AcwTimeSpan fadeTime, AcwTimeSpan masterTime, float overlap, bool usePaletteTimes)
		{
			// Only a MemoryHandle whose info has a cue is used; the palette is applied to that
			// cue's fixtures and the next selection starts fresh.
			MemoryHandle memory = handle as MemoryHandle;
			if (memory != null)
			{
				var info = memory.Info;
				if (info != null && info.Cue != null)
				{
					TitanPalettes.ApplyQuickPaletteToFixtures(this.programmers.CurrentProgrammerIds, titanId, info.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList(), fadeTime, masterTime, overlap, usePaletteTimes ? 0 : FireFlags.NoFade, this.programmers.ABOutputStream, this.Session.ClientId);
					this.editor.SelectionManager.ContextProgrammerSelection.StartNewSelection = true;
				}
			}
		}

		[MenuAction("RenumberCurrentPalette", "Renumber Palette")]
		public void RenumberCurrentPalette()
		{
			// Moves the palette found at RenumberSource to CurrentPaletteNumber.
			int titanId = this.GetPaletteIdFromUserNumber(this.RenumberSource);
			this.RenumberPalette(titanId, this.CurrentPaletteNumber);
		}

		public void RenumberPalette(int titanId, AcwUserNumber newUserNumber)
		{
			// Nothing is sent unless the id resolves to a handle. The library call then sets the
			// new number under a fresh token.
			PaletteHandle sourceHandle = this.GetPaletteHandle(titanId);
			if (sourceHandle != null)
			{
				var num = this.GetUserNumber(sourceHandle);
				// All checking happens in the sub - routine but it would probably be good to check here as well.
				this.TitanPalettes.SetUserNumber(this.Session.CreateToken(), sourceHandle.TitanId, newUserNumber);
			}
		}

		[MenuAction("SwapCurrentPaletteNumbers", "Swap Palette Numbers")]
		public void SwapCurrentPaletteNumbers()
		{
			// Both numbers must resolve to palettes. The two SetUserNumber calls share one script
			// token.
			AcwUserNumber p1Number = this.RenumberSource;
			AcwUserNumber p2Number = this.CurrentPaletteNumber;
			PaletteHandle p1 = this.GetPaletteHandle(this.GetPaletteIdFromUserNumber(p1Number));
			PaletteHandle p2 = this.GetPaletteHandle(this.GetPaletteIdFromUserNumber(p2Number));
			if (p1 != null && p2 != null)
			{
				var token = this.Session.CreateScriptToken();
				this.TitanPalettes.SetUserNumber(token, p1.PaletteId, p2Number);
				this.TitanPalettes.SetUserNumber(token, p2.PaletteId, p1Number);
			}
		}

		[MenuAction("UpdatePaletteWithCurrentPaletteName", "Set Palette Legend")]
		public void UpdatePaletteWithCurrentPaletteName()
		{
			// The current name is applied only when the number resolves to an id above 0, and is
			// then cleared along with the refreshed preview.
			int paletteId = this.GetPaletteIdFromUserNumber(this.CurrentPaletteNumber);
			if (paletteId > 0)
			{
				this.CueLibrary.RenamePlayback(this.Session.CreateToken(), paletteId, this.CurrentPaletteName);
				this.CurrentPaletteName = string.Empty;
				this.RefreshPalettePreviewName();
			}
		}
		#endregion

		#region Store Workspace

		/// <summary>
		/// Gets or sets Workspaces option
		/// </summary>
		public PatchPresetPalettes PresetPalettesOption
		{
			get { return this.presetPalettesOption.Value; }
			set { this.presetPalettesOption.Value = value; }
		}

		/// <summary>
		/// Gets or sets preset handle locations dictionary based on order in mixer.
		/// </summary>
		private Dictionary<string, HandleReference> presetHandlesLocations = new Dictionary<string, HandleReference>();

		/// <summary>
		/// Sets the values of PresetHandle
		/// </summary>
		[MenuAction("SetDestinationHandlesPerPresetGroup", "Create Preset Palette")]
		public void SetDestinationHandlesPerPresetGroup(string paletteGroup, string handleGroup, int handlePage, int handleIndex)
		{
			// The last call for a given palette group wins. CreatePresetPalettes reads these
			// destinations and then clears them.
			this.presetHandlesLocations[paletteGroup] = new HandleReference(handleGroup, handlePage, handleIndex);

		}

		delegate void PreaparePresetPalettesHandler(string paletteGroup, string handleGroup, int handlePage, int handleIndex);

		/// <summary>
		/// Create the presets palettes in titan then claim the relavent handles.
		/// </summary>
		delegate void FixturePresetHandler(List<int> fixtures, PatchPresetPalettes option);

		[MenuAction("CreatePresetPalettes", "Create Preset Palette")]
		public void CreatePresetPalettes(List<int> fixtures, PatchPresetPalettes option)
		{
			try
			{
				var token = this.Session.CreateScriptToken();
				if (option != PatchPresetPalettes.No)
				{
					// Presets claims each valid preset palette in "PresetFlashes" on the page
					// before the one reported, clamped at 0, so pages 1 and 0 both land on page 0.
					// Palettes with a negative index are skipped, and claim conflicts are
					// swallowed.
					List<PresetPaletteInformation> presetPalettes = TitanPalettes.CreateOrMergePresetPalettes(this.Session.CreateToken(), fixtures, this.Session.ClientId);
					if (option == PatchPresetPalettes.Presets)
					{
						foreach (var palette in presetPalettes)
						{
							if (this.IsPaletteIdValid(palette.PaletteId))
							{
								try
								{
									if (palette.Index >= 0)
									{ // A companion titan implementation claimed a page zero rather than 1
										this.ClaimHandle(new PaletteHandle("PresetFlashes", Math.Max(palette.Page - 1, 0), palette.Index, palette.PaletteId), token);
									}
								}
								catch (InvalidOperationException)
								{
									// an inefficent retry will happen here
								}
							}
						}
					}
					if (option == PatchPresetPalettes.Workspaces)
					{
						// For each configured group, its palettes are placed in consecutive slots
						// starting at the configured destination. An occupied slot, or a claim
						// conflict, steps destination forward and retries the same palette; for
						// example, with slot 3 taken and slot 4 free, the palette lands on 4 and
						// the next one starts at 5. Invalid palette ids are skipped without
						// advancing the destination.
						foreach (var presetPaletteSetup in this.presetHandlesLocations)
						{
							var destination = presetPaletteSetup.Value;
							for (int index = 0; index < presetPalettes.Count; index++)
							{
								if (presetPalettes[index].Group != presetPaletteSetup.Key) { continue; }
								if (this.handleController.GetHandle(destination) != null)
								{
									index--;
									destination++;
								}
								else if (this.IsPaletteIdValid(presetPalettes[index].PaletteId))
								{
									try
									{
										this.ClaimHandle(new PaletteHandle(destination.Group, destination.Page, destination.Index, presetPalettes[index].PaletteId), token);
									}
									catch (InvalidOperationException)
									{
										// an inefficent retry will happen here
										index--;
									}
									finally
									{
										destination++;
									}
								}
							}
						}
					}
				}
			}
			catch (CommunicationException ex)
			{
				// Log the exception
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
			finally
			{
				this.presetHandlesLocations.Clear();
			}
		}
		#endregion

		#region Edit
		[MenuAction("Edit", "Edit Palette")]
		public void EditPalette(Handle handle)
		{
			// Loads a palette into the editor: the editor is cleared, the palette's static
			// fixtures are selected, one example fixture is added for each shared model, and the
			// palette is included into the programmer. Finally, the store mode is set from the
			// palette so a later store keeps that mode.
			PaletteHandle paletteHandle = handle as PaletteHandle;
			if (paletteHandle != null)
			{
				// Clear all fixtures()
				this.editor.Clear(AcwRecordMask.All, false, false, 0f);

				// Get all the fixtures in the palette
				int paletteId = paletteHandle.PaletteId;

				UniqueList<int> fixturesToSelect = new UniqueList<int>();

				// Nothing returned if no indivdual fixtures
				var ids = this.TitanPalettes.GetPaletteFixtures(paletteId, AcwPaletteMode.Static);
				fixturesToSelect.AddRange(ids);

				// grab the shared models
				var shared = this.TitanPalettes.GetSharedFixtureTypes(paletteId);
				// Get one example of each of the shared models
				List<List<int>> sharedFixturesList = new List<List<int>>();
				foreach (var model in shared)
				{
					sharedFixturesList.Add(this.fixtures.TitanFixtures.GetFixturesOfModel(model));
				}
				List<FixtureHandle> sorted = new List<FixtureHandle>(this.fixtures.GetAllFixtureHandles(true));
				sorted.Sort(); // put them all in Titan numerical order...
				// Walking handles in FixtureHandle sort order, the first one found in each shared
				// model's list is selected and that list is dropped. Fixtures already selected as
				// static are skipped, so every shared model still adds a fixture of its own. The
				// loop stops once every model list is used up.
				foreach (var fix in sorted)
				{
					if (!fixturesToSelect.Contains(fix.FixtureId))
					{
						// Not already explicitly selected.
						// Is there a shared one that belongs to this model?
						List<int> remove = null; // use to remove off the list.
						foreach (var grp in sharedFixturesList)
						{
							if (grp.Contains(fix.FixtureId))
							{
								fixturesToSelect.Add(fix.FixtureId); // add it to the total
								remove = grp;
								break;
							}
						}
						// Did we find it in any of the lists..
						if (remove != null)
						{
							sharedFixturesList.Remove(remove); // Remove the now unneeded list
						}
						if (sharedFixturesList.Count == 0) { break; } // we've now got one of each.
					}
				}
				// Any model with no match among the handles contributes the first fixture of its
				// model list; empty lists add nothing.
				foreach (var group in sharedFixturesList)
				{
					// if there is no one in the palette of this type then add the one fixture as shared.
					if (group.Count > 0)
					{
						fixturesToSelect.Add(group[0]);
					}
				}
				// Select all the correct fixtures (ignoring StageView filter) 
				this.UpdatePaletteSelection.SelectFixturesWithTitanIds(fixturesToSelect);
				this.editor.FixtureEditor.LocateSelectedFixtures(true);


				// Apply palette for info in palette store settings controls
				this.IncludePalette(paletteHandle.TitanId);

				// need to do this to make sure the shape editor values are restored at the store bit
				// else we will record a blank shape in the palette.
				this.editor.ShapeEditor.SelectLastShape();

				this.StorePaletteMode = paletteHandle.Info.PaletteInfo.PaletteMode;

				// This is enough for the store bit of things to happen.
			}
		}

		public List<int> GetPaletteFixtures(PaletteHandle handle, AcwPaletteMode include)
		{
			// Passes the palette id and the include mode straight to the library.
			return this.TitanPalettes.GetPaletteFixtures(handle.PaletteId, include);
		}

		[MenuAction("GetPaletteGroups", "Get Palette Groups")]
		public void GetPaletteGroups(Handle handle, string propertyId)
		{
			// Writes the palette's recorded attribute groups to the property the caller names;
			// other handle types are ignored.
			PaletteHandle paletteHandle = handle as PaletteHandle;
			if (paletteHandle != null)
			{
				this.Provider.SetProperty(propertyId, paletteHandle.Info.PaletteInfo.AttributeGroups);
			}
		}
		#endregion

		#endregion

		#region IXmlInfo Members

		public override string XmlNodeName
		{
			// Load rejects any node whose name differs from this one.
			get { return "paletteController"; }
		}

		public override void Save(XmlWriter writer)
		{
		}

		public override void Load(XmlNode node, out bool titanUpdated)
		{
			// Each palette node is checked against the library by palette id. A differing non-zero
			// user number throws, and the throw is caught, logged and recorded as a failure; a
			// zero number only logs a warning. Preset references from the hardware and touch
			// sections are then sent to the library. If any item failed, a single exception is
			// thrown at the end.
			titanUpdated = false;
			if (node == null || node.Name != this.XmlNodeName)
			{
				throw new ObvolinLoadShowException("Attempt to load a PaletteController from a node that isn't a paletteController");
			}
			var token = this.Session.CreateScriptToken();
			bool success = true;
			foreach (XmlNode paletteNode in node.SelectNodes(Palette.XmlName))
			{
				try
				{
					var pal = new Palette(paletteNode);
					var handle = this.GetPaletteHandle(pal.TitanId);
					var handleUserNumber = this.GetUserNumber(handle);
					if (handleUserNumber != (AcwUserNumber)pal.UserNumber)
					{
						//There is a slightly better way to do this. 
						if (pal.UserNumber != 0)
						{
							throw new ArgumentException(string.Format("Attempting to load old style palettes with differing user numbers {0} {1}. Titan IDs: {2} and {3}", GetUserNumber(handle), pal.UserNumber, handle.TitanId, pal.TitanId));
						}
						ExceptionManager.LogException(new ArgumentException(string.Format("Attempting to load old style palettes with differing user numbers {0} {1}. Titan IDs: {2} and {3}", GetUserNumber(handle), pal.UserNumber, handle.TitanId, pal.TitanId)), System.Diagnostics.TraceEventType.Warning);
					}
				}
				catch (Exception e)
				{
					// log this error, or store for display or whatever
					success = false;
					var err = new ObvolinLoadShowException("Error loading a palette in the palette controller", e);
					err.Data["XmlFragment"] = paletteNode.OuterXml;
					ExceptionManager.LogException(err, System.Diagnostics.TraceEventType.Warning);
				}
			} // end foreach

			// Run after the palette loop, so the current-palette properties are reset to their
			// defaults before the master settings are read from the node.
			this.RefreshProperties();
			XmlNode fadeNode = node.SelectSingleNode("masterFadeTime/text()");
			float fadeTime = 0f;
			if (fadeNode != null)
			{
				// Invariant-culture parsing; a parsed fade time sets both the master palette time
				// and the per-recall fade time.
				if (float.TryParse(fadeNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out fadeTime))
				{
					// Setting this automatically triggers "Update"
					this.MasterPaletteTime = AcwTimeSpan.FromSeconds(fadeTime);
					this.SetFadeTime(this.MasterPaletteTime);
				}
			}
			{
				XmlNode ovNode = node.SelectSingleNode("masterOverlap/text()");
				float overlap = 0f;
				if (ovNode != null)
				{
					// The parsed value passes through masterOverlap's coerce callback, so 1.5 is
					// stored as 1.
					if (float.TryParse(ovNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out overlap))
					{
						// Setting this automatically triggers "Update"
						this.MasterOverlap = overlap;
					}
				}

				XmlNode recordModeNode = node.SelectSingleNode("recordMode/text()");
				if (recordModeNode != null)
				{
					// Enum.Parse takes the enum member name. An unknown name throws here and ends
					// Load before the preset sections.
					this.RecordMode = (PaletteRecordMode)Enum.Parse(typeof(PaletteRecordMode), recordModeNode.Value);
				}

				XmlNode presetHardwareNode = node.SelectSingleNode("presetPalettesHardware");
				if (presetHardwareNode != null)
				{
					foreach (XmlNode presetNode in presetHardwareNode.SelectNodes("presetPaletteReference"))
					{
						try
						{
							// titanUpdated becomes true as soon as any preset reference reaches
							// the library. A bad reference logs its XML fragment and marks the
							// load as failed without stopping the loop.
							if (presetNode == null || presetNode.Name != "presetPaletteReference")
							{
								throw new ObvolinLoadShowException("Attempt to load a preset palette reference from a node that isn't a preset palette reference or is null");
							}
							string group = presetNode.SelectSingleNode("@group").Value;
							int index = int.Parse(presetNode.SelectSingleNode("@id").Value, CultureInfo.InvariantCulture);
							int titanId = int.Parse(presetNode.SelectSingleNode("@titanId").Value);
							this.TitanPalettes.SetPresetPaletteInformation(token, titanId, group, index);
							titanUpdated = true;
						}
						catch (Exception e)
						{
							success = false;
							var err = new ObvolinLoadShowException("Error loading a preset palette reference in the palette controller", e);
							err.Data["XmlFragment"] = (presetNode == null) ? "Null" : presetNode.OuterXml;
							ExceptionManager.LogException(err, System.Diagnostics.TraceEventType.Warning);
						}
					} // end foreach
				}
				XmlNode presetTouchNode = node.SelectSingleNode("presetPalettesTouch");
				if (presetTouchNode != null)
				{
					foreach (XmlNode presetNode in presetTouchNode.SelectNodes("presetPaletteReference"))
					{
						try
						{
							if (presetNode == null || presetNode.Name != "presetPaletteReference")
							{
								throw new ObvolinLoadShowException("Attempt to load a preset palette reference from a node that isn't a preset palette reference or is null");
							}
							string group = presetNode.SelectSingleNode("@group").Value;
							int index = int.Parse(presetNode.SelectSingleNode("@id").Value, CultureInfo.InvariantCulture);
							int titanId = int.Parse(presetNode.SelectSingleNode("@titanId").Value);
							this.TitanPalettes.SetPresetPaletteInformation(token, titanId, group, index);
							titanUpdated = true;
						}
						catch (Exception e)
						{
							success = false;
							var err = new ObvolinLoadShowException("Error loading a preset palette reference in the palette controller", e);
							err.Data["XmlFragment"] = (presetNode == null) ? "Null" : presetNode.OuterXml;
							ExceptionManager.LogException(err, System.Diagnostics.TraceEventType.Warning);
						}
					} // end foreach
				}
				if (!success)
				{ // at least one failure occured process resets
					throw new ObvolinLoadShowException("Failed to load one or more palettes");
				}
			}

		}

		public override void Reset()
		{
			// The base class is reset first, then the handle map is cleared and the properties
			// restored. Any pending map rebuild is abandoned so that it does not run against the
			// cleared state.
			base.Reset();
			this.TitanIdMap.Clear();
			this.RefreshProperties();
			this.BackgroundRefreshFixtureToPalettesMap.AbandonDefered();
		}

		public override void InitialiseShow()
		{
			// Handles are synchronised after the map refresh. The fixture cache is invalidated,
			// which also schedules a map rebuild, only when relevant-palette filtering is active.
			base.InitialiseShow();
			this.TitanIdMap.Refresh();
			this.SynchroniseHandlesWithTitan(typeof(PaletteHandle));

			if (ProcessRelevantPalettes)
			{
				this.InvalidateFixtureCache();
			}

			if (ProcessPalettesInProgrammer)
			{
				UpdatePalettesInProgrammerAsync();
			}
		}
		#endregion


		#region IActionProvider

		public ActionProvider GetActionProvider()
		{
			return this.Provider;
		}
		#endregion

		#region CUE HEAD
		[MenuAction("FillPlaybackOptions", "Fill Playback Options", false)]
		public void FillPlaybackOptions(Handle handle)
		{
			// Copies the palette's stored FirePalettes setting into the menu property; other
			// handle types are ignored.
			if (handle is PaletteHandle)
			{
				PaletteHandle ph = handle as PaletteHandle;
				this.FireNestedPalettes = ph.Info.PaletteInfo.FireNestedPalettes;
			}
		}

		[MenuAction("SavePlaybackOptions", "Save Playback Options", false)]
		public void SavePlaybackOptions(Handle handle)
		{
			// Writes the menu value back to the palette as the FirePalettes playback property.
			if (handle is PaletteHandle)
			{
				PaletteHandle ph = handle as PaletteHandle;
				this.CueLibrary.SetPlaybackPropertyValue(this.Session.CreateToken(), ph.PaletteId, new TitanProperty<PlaybackProperties>("FirePalettes", this.FireNestedPalettes));
			}
		}

		public bool FireNestedPalettes
		{
			get { return this.fireNestedPalettes.Value; }
			set { this.fireNestedPalettes.Value = value; }
		}
		#endregion

		#region Shared methods and properties copied from CueController

		/// <summary>
		/// Each client property returns null while no session is connected; callers that
		/// dereference it directly need a session.
		/// </summary>
		protected virtual IPaletteLibrary TitanPalettes
		{
			get
			{
				if (titanPalettesClient != null)
					return titanPalettesClient.Client;
				return null;
			}
		}

		protected virtual IProgrammer TitanProgrammers
		{
			get
			{
				if (titanProgrammersClient != null)
					return titanProgrammersClient.Client;
				return null;
			}
		}

		protected virtual IShapeLibrary TitanShapes
		{
			get
			{
				if (titanShapesClient != null)
					return titanShapesClient.Client;
				return null;
			}
		}
		protected override void OnSessionConnected(object sender, EventArgs e)
		{
			// The three clients are set before the base handler runs and are cleared before the
			// base disconnect handler runs.
			this.titanPalettesClient = this.Session.GetClient<IPaletteLibrary>();
			this.titanProgrammersClient = this.Session.GetClient<IProgrammer>();
			this.titanShapesClient = this.Session.GetClient<IShapeLibrary>();
			base.OnSessionConnected(sender, e);
		}

		protected override void OnSessionDisconnected(object sender, EventArgs e)
		{
			this.titanPalettesClient = null;
			this.titanProgrammersClient = null;
			this.titanShapesClient = null;
			base.OnSessionDisconnected(sender, e);
		}
		#endregion

		#region Dispose
		public override void Dispose(bool disposing)
		{
			try
			{
				// Unhooking happens only on the first disposing call. Assigning null to TitanIdMap
				// disposes the old map, and a null FixtureToPaletteMapping makes the map rebuild
				// and the selection refresh skip their work. The disposed flag and the base
				// Dispose run even if unhooking throws.
				if (disposing)
				{
					if (this.disposed == false)
					{ // encourage FixtureHandle to disconnect from Context
						if (this.UpdatePaletteSelection != null)
						{
							this.UpdatePaletteSelection.Dispose();
						}
						this.TitanIdMap = null;
						this.FixtureToPaletteMapping = null;
						if (this.selectionController != null)
						{
							this.selectionController.ContextSelection.SelectionChanged -= Selection_FixtureSelectionChanged;
							this.selectionController.ContextSelection.ContextSelectionChanged -= SelectionManager_ContextSelectionChanged;
						}
						if (this.fixtures != null)
						{
							this.fixtures.FixturesPatched -= fixtures_FixturePatched;
							this.fixtures.FixtureExchanged -= fixtures_FixtureExchanged;
						}
					}
				}
			}
			finally
			{
				this.disposed = true;
				base.Dispose(disposing);
			}
		}
		#endregion

		#region ITitanPropertyProvider Members

		public string GetDescription(Handle handle, bool shortDescription)
		{
			// With legend "Red" and number 12, the short form is "Red" and the long form is
			// "Palette 12 'Red'". Without a legend, both forms are "Palette" followed by the
			// number's text. The cast throws for handles that are not palettes.
			PaletteHandle ph = (PaletteHandle)handle;

			var legend = this.GetLegend(handle);
			AcwUserNumber userNumber = this.GetUserNumber(handle);
			if (!string.IsNullOrEmpty(legend))
			{
				if (shortDescription)
				{
					return legend;
				}
				else
				{
					return "Palette " + userNumber.ToString() + " '" + legend + "'";
				}
			}
			return "Palette " + userNumber.ToString();
		}

		public void Delete(AcwTransactionToken token, Handle handle)
		{
			// Deleting changes which fixtures map to palettes, so a map rebuild is scheduled after
			// the palette and selection are cleared.
			PaletteHandle ph = (PaletteHandle)handle;
			this.DeletePalette(token, ph.PaletteId);
			this.SelectedPaletteHandle = null;
			this.BeginRefreshFixtureToPalettesMap();
		}

		public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
		{
			PaletteHandle sourceHandle = srcHandle as PaletteHandle;
			if (sourceHandle != null)
			{
				// The playback is copied, optionally given the source legend, and claimed at the
				// destination; then the handle properties are copied onto the new handle. Library
				// faults become menu error reports.
				try
				{
					int newPaletteId = this.CueLibrary.CopyPlayback(token, sourceHandle.TitanId, this.Session.ClientId);
					if (copyLegend)
					{
						this.CueLibrary.RenamePlayback(token, newPaletteId, this.GetLegend(sourceHandle));
					}
					var newPalette = new PaletteHandle(destGroup, destPage, destIndex, newPaletteId);
					this.ClaimHandle(newPalette, token);
					newPalette.CopyProperties(sourceHandle);
				}
				catch (FaultException<TitanException> ex)
				{
					throw new ObvolinMenuErrorReportException("Unable to copy Palette.", ex);
				}
			}
		}

		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			// Passed straight to the handle controller, including the swap flag.
			this.handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
		}

		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			// do nothing for logic handles
		}

		private string AllowedHandleGroups
		{
			// Read afresh on each use. It holds the list string that SplitStringList splits into
			// group names.
			get { return this.Provider.GetPropertyString("Global.PaletteHandleGroups"); }
		}

		public bool IsAllowedGroup(Handle handle, string group)
		{
			// The handle argument is ignored; the group must exactly match one of the split,
			// de-duplicated names.
			return ActionParameter.SplitStringList(this.AllowedHandleGroups, true).Contains(group);
		}

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
		}

		public string GetNotes(Handle handle)
		{
			// return empty for now
			return "";
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			var ph = (PaletteHandle)handle;
			this.SetLegend(token, ph.TitanId, newLegend);
		}

		/// <summary>
		/// The rename goes to the cue library. If the renamed palette is the current one, the
		/// current-palette properties are refreshed.
		/// </summary>
		private void SetLegend(AcwTransactionToken token, int paletteId, string newLegend)
		{
			this.CueLibrary.RenamePlayback(token, paletteId, newLegend);
			if (this.CurrentPaletteHandle != null && paletteId == this.CurrentPaletteHandle.TitanId)
			{
				this.OnCurrentHandleChanged(); // update current palette properties based on newly named palette
			}
		}

		public string GetLegend(Handle handle)
		{
			// The legend comes from the cached info item's palette name; an empty string is
			// returned when there is no info.
			PaletteStateInfo info = this.GetInfo(handle) as PaletteStateInfo;
			if ((info != null) && (info.PaletteInfo != null))
			{
				return info.PaletteInfo.Name;
			}
			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			var ph = (PaletteHandle)handle;
			this.SetIconId(token, ph.TitanId, iconId);
		}

		private void SetIconId(AcwTransactionToken token, int paletteId, int iconId)
		{
			// The icon is stored as the IconId playback property. The current-palette properties
			// are refreshed when this palette is the current one.
			CueLibrary.SetPlaybackPropertyValue(token, paletteId, new TitanProperty<PlaybackProperties>("IconId", iconId));
			if (this.CurrentPaletteHandle != null && (paletteId == this.CurrentPaletteHandle.TitanId))
			{
				this.OnCurrentHandleChanged(); // update current palette properties based on newly named palette
			}
		}

		public int GetIconId(Handle handle)
		{
			PaletteStateInfo info = this.GetInfo(handle) as PaletteStateInfo;
			// Returns 0 when there is no info, and 0 is also treated as "no icon" elsewhere in
			// this controller.
			return (info != null && info.PaletteInfo != null) ? info.PaletteInfo.IconId : 0;
		}

		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			PaletteHandle ph = handle as PaletteHandle;
			if (ph != null)
			{
				// Handles that are not palettes are ignored.
				CueLibrary.SetPlaybackPropertyValue(token, ph.PaletteId, new TitanProperty<PlaybackProperties>("Halo", newHalo));
			}
		}

		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			Info.PaletteStateInfo info = this.GetInfo(handle) as Info.PaletteStateInfo;
			// The stored halo goes through the caller's view, with AcwColour.Empty as the
			// fallback; Empty is also returned when there is no info.
			if ((info != null) && (info.PaletteInfo != null))
			{
				return haloView.GetDisplayHalo(info.PaletteInfo.Halo, AcwColour.Empty);
			}
			return AcwColour.Empty;
		}
		#endregion

		#region IHandleInfoProvider implementation

		/// <summary>
		/// Gets the info.
		/// </summary>
		/// <returns>The info.</returns>
		/// <param name="handle">Handle.</param>
		public StateInfo GetInfo(Handle handle)
		{
			// The cast throws for handles that are not palettes. Palette id 0 is logged at
			// information level and returns null. The lookup takes fixturePaletteMappingLock, the
			// lock that UpdateInfoItem and the map rebuild also hold.
			PaletteHandle ph = (PaletteHandle)handle;
			// the idea here is to flag problems where Info is being request for a palette with an id of Zero. THis is part of the howto stance.
			if (ph.PaletteId == 0)
			{
				ExceptionManager.LogException(new ObvolinException("Information was requested from the palette controller for a palette with an id of zero. This is expected when loading v1.2 shows into future versions but otherwise should never happen."), System.Diagnostics.TraceEventType.Information);
				return null;
			}
			lock (this.fixturePaletteMappingLock)
			{
				return this.GetInfoItem(ph.PaletteId);
			}
		}

		/// <summary>
		/// Returns handle info, with optional information if supported.
		/// </summary>
		/// <param name="handle">The palette handle on which to return state info.</param>
		/// <param name="options">Derived controllers may expose handle information options.</param>
		/// <returns>Handle info specific to the calling controller.</returns>
		public StateInfo GetInfo(Handle handle, GetInfoOptions options)
		{
			PaletteHandle ph = (PaletteHandle)handle;
			// the idea here is to flag problems where Info is being request for a palette with an id of Zero. THis is part of the howto stance.
			if (ph.PaletteId == 0)
			{
				ExceptionManager.LogException(new ObvolinException("Information was requested from the palette controller for a palette with an id of zero. This is expected when loading v1.2 shows into future versions but otherwise should never happen."), System.Diagnostics.TraceEventType.Information);
				return null;
			}
			lock (this.fixturePaletteMappingLock)
			{
				return this.GetInfoItem(ph.PaletteId, options);
			}
		}

		/// <summary>
		/// Gets the info.
		/// </summary>
		/// <returns>The info.</returns>
		/// <param name="paletteId">Palette identifier.</param>
		public PaletteStateInfo GetInfo(int paletteId)
		{
			// Unlike the handle overloads, this has no zero-id check and takes no lock.
			return this.GetInfoItem(paletteId) as PaletteStateInfo;
		}

		/// <summary>
		/// Returns handle info, with optional information if supported.
		/// </summary>
		/// <param name="paletteId">The palette identifier on which to return state info.</param>
		/// <param name="options">Derived controllers may expose handle information options.</param>
		/// <returns>Handle info specific to the calling controller.</returns>
		public PaletteStateInfo GetInfo(int paletteId, GetInfoOptions options)
		{
			return this.GetInfoItem(paletteId, options) as PaletteStateInfo;
		}

		/// <summary>
		/// Registers the info client.
		/// </summary>
		/// <param name="client">Client.</param>
		/// <param name="handle">Handle.</param>
		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// Des the register info client.
		/// </summary>
		/// <param name="client">Client.</param>
		/// <param name="handle">Handle.</param>
		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// // This ensures palette numbers are sorted correctly in PresetMixer. This is called by the AcwUserNumber UserProperty.
		/// </summary>
		/// <param name="handle">The fixture handel on which to get the user number.</param>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			// Returns 0 for a null handle, for a palette id of 0, or when the info has no palette
			// data. The cast throws for other handle types.
			PaletteHandle paletteHandle = (PaletteHandle)handle;
			if (paletteHandle != null)
			{
				PaletteStateInfo info = this.GetPaletteInfo(paletteHandle);
				if (info != null && info.PaletteInfo != null)
				{
					return info.PaletteInfo.UserNumber;
				}
			}
			return 0;
		}

		public bool IsUserNumberFree(AcwUserNumber userNumber)
		{
			// Numbers of zero or below are never free. Any other number is free when the library
			// reports no palette using it.
			return userNumber > 0 && !this.TitanPalettes.DoesUserNumberExist(userNumber);
		}

		//included incase we need to alter number behaviour to exclude current user number etc.
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			// A number the handle's own palette already holds counts as free. For example, palette
			// 5 asking for 5 returns true; any other number goes to the plain check.
			PaletteHandle palHandle = handle as PaletteHandle;
			if (palHandle != null)
			{
				PaletteStateInfo info = palHandle.Info;
				if (info != null && info.PaletteInfo != null)
				{
					if (info.PaletteInfo.UserNumber == userNumber)
						return true;
				}
			}
			return IsUserNumberFree(userNumber);
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			// The handle is ignored; the library searches from start with its second argument set
			// to true.
			return this.TitanPalettes.GetNextFreeUserNumber(start, true);
		}

		public bool CanSetUserNumber
		{
			get
			{
				return true;
			}
		}

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			// Numbers of zero or below are ignored; RenumberPalette then resolves the handle and
			// sets the number.
			if (userNumber > 0)
			{
				PaletteHandle sourceHandle = (PaletteHandle)handle;
				this.RenumberPalette(sourceHandle.TitanId, userNumber);
			}
		}

		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			this.TitanPalettes.SetUserNumbers(token, idToUserNumber);
		}

		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			// Keyed by palette id. Handles without palette info are skipped, and a repeated id
			// keeps the last number seen.
			Dictionary<int, AcwUserNumber> dict = new Dictionary<int, AcwUserNumber>();
			foreach (var cue in handles.Select(h => this.GetInfo(h) as PaletteStateInfo))
			{
				if (cue != null && cue.PaletteInfo != null)
				{
					dict[cue.PaletteInfo.Id] = cue.PaletteInfo.UserNumber;
				}
			}
			return dict;
		}

		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			// Every handle in both sequences is cast to PaletteHandle. The library advances start
			// through the ref parameter.
			var pids = handles.Select(h => ((PaletteHandle)h).PaletteId);
			var ignore = new HashSet<int>(handlesToIgnore.Select(h => ((PaletteHandle)h).PaletteId));

			return this.TitanPalettes.GetSequentialUserNumberMapping(pids, ignore, ref start, first);
		}

		private int GetPaletteIdFromUserNumber(AcwUserNumber userId)
		{
			// Returns 0 when no session is connected.
			if (TitanPalettes != null)
				return this.TitanPalettes.GetTitanIdFromUserNumber(userId);
			else
				return 0;
		}

		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			// The type argument is ignored. Handles in "Unassigned" are included only on request,
			// and null entries are always dropped.
			return this.TitanIdMap.AllHandles.Where(handle => handle != null && (handle.Group != "Unassigned" || includeUnassignedHandles != false));
		}

		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			return GetPaletteHandle(GetPaletteIdFromUserNumber(userNumber));
		}

		public Handle GetHandleFromId(int id)
		{
			return (Handle)GetPaletteHandle(id);
		}

		public PaletteStateInfo GetPaletteInfo(PaletteHandle handle)
		{
			return this.GetInfo((Handle)handle) as PaletteStateInfo;
		}

		public PaletteStateInfo GetPaletteInfo(PaletteHandle handle, GetInfoOptions options)
		{
			return this.GetInfo((Handle)handle, options) as PaletteStateInfo;
		}
		#endregion

		#region Controller handle info cache implementation

		/// <summary>
		/// The lock order is fixturePaletteMappingLock first, then the info object. This matches
		/// RefreshFixtureToPalettesMap, which also takes the mapping lock before any other.
		/// </summary>
		protected override void UpdateInfoItem(int id, Weltezo.Titan.Controllers.Info.StateInfo infoObject)
		{
			// Do not remove this. Although we only create new StateInfo's in CreateInfoItem(), if the fixture is unpatched then 
			// it is possible that the base version of this routine will be called if RemoveInfoItem is not called. 
			// This will cause the UpdateInfoItemMarshalled to update infoObject without thread saftey checks.
			lock (this.fixturePaletteMappingLock)
			{
				lock (infoObject)
				{
					this.UpdateInfoItemMarshalled(id, infoObject);
				}
			}
		}
		// SLOW: This is quite slow if there are lots of cues as it has to run through the whole cue library
		// External changes are reasonably rare as this only happens when a an external source names or deletes/creates a cue though and you do not have a command session
		protected override void UpdateInfoItemMarshalled(int id, Info.StateInfo info)
		{
			try
			{
				// The old fixture list is captured before the info is replaced, so the map can be
				// adjusted by difference. A missing playback is treated as deleted and schedules a
				// rebuild; communication and serialization faults are only logged.
				var psInfo = (Info.PaletteStateInfo)info;
				var oldFix = psInfo.PaletteInfo != null ? psInfo.PaletteInfo.PaletteFixtures : new List<int>(0);
				psInfo.PaletteInfo = this.TitanPalettes.GetPalette(id);
				// ForceSyncUpdateOnStale is passed so the cue info used for control-id mapping
				// matches the palette just fetched.
				psInfo.CueInfo = this.cueController.GetCueInfo(psInfo.PaletteInfo.CueId, GetInfoOptions.ForceSyncUpdateOnStale);

				if (ProcessRelevantPalettes)
				{
					this.UpdateFixtureToPaletteMap(psInfo, oldFix, psInfo.PaletteInfo.PaletteFixtures);
				}

				psInfo.OnUpdated();
			}
			catch (FaultException<TitanPlaybackNotFoundException>)
			{
				this.PlaybackNotFound(id);
				if (ProcessRelevantPalettes)
				{
					this.BeginRefreshFixtureToPalettesMap();
				}
			}
			catch (CommunicationException ex)
			{
				// Log the exception
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
			catch (SerializationException ex)
			{
				// Log the exception
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
		}

		public override void PlaybackNotFound(int id)
		{
			// Drops the cached cue info of the deleted palette, deletes the info item, and
			// releases the handle only while it sits in an unassigned group. The playback
			// controller is then told of the deletion.
			StateInfo oldInfo;
			if (this.TryGetInfoItem(id, out oldInfo))
			{
				if (this.CueLibrary != null)
				{
					try
					{
						var psInfo = (Info.PaletteStateInfo)oldInfo;
						if (psInfo.PaletteInfo != null)
						{
							var cueId = psInfo.PaletteInfo.CueId;
							this.cueController.RemoveCueInfo(cueId);
						}
					}
					catch (Exception ex)
					{
						ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
					}
				}
			}
			this.InfoItemDeleted(id);
			PaletteHandle handle;
			if (this.TitanIdMap.TryGetValue(id, out handle))
			{
				if (Weltezo.Titan.Controllers.Handles.UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
				{
					this.handleController.ReleaseHandle(null, handle);
				}
			}
			this.playbackController.OnPlaybackDeleted(id);
		}

		protected override Weltezo.Titan.Controllers.Info.StateInfo CreateInfoItem()
		{
			// Every cached info item this controller creates is a PaletteStateInfo, and the casts
			// elsewhere in this controller depend on that.
			return new Info.PaletteStateInfo();
		}

		protected override void FillInSpecificInfo(Info.PlaybackStateInfo playbackInfo, int id)
		{
		}
		#endregion

		#region Relevant palette filter
		[MenuPropertyChanged("UseRelevantPalettes")]
		private void OnUseRelevantPalettesSettingChanged(object sender, EventArgs e)
		{
			if (!ProcessRelevantPalettes)
			{
				ClearRelevantToSelection();
				this.FixtureToPaletteMapping.Clear();
			}
			else
			{
				this.BeginRefreshFixtureToPalettesMap();
			}
		}

		private void ClearRelevantToSelection()
		{
			List<PaletteStateInfo> psInfos;
			// InfoChanged can mutate the collection so take a copy..
			lock (this.itemMapLock)
			{
				// The values are copied under itemMapLock, and the flags are cleared outside that
				// lock.
				psInfos = this.infoMap.Values.Cast<Info.PaletteStateInfo>().ToList();
			}
			foreach (var palInfo in psInfos)
			{
				if (palInfo != null)
				{
					palInfo.RelevantToSelectionClear();
				}
			}
		}

		public bool RelevantPalettesAvailable
		{
			// Set to true in the constructor. Together with RelevantPalettesEnabled it gates all
			// relevance work.
			get;
			set;
		}

		public bool RelevantPalettesEnabled
		{
			get { return this.relevantPalettesEnabled.Value; }
			set { this.relevantPalettesEnabled.Value = value; }
		}

		/// <summary>
		/// Processes the relevant palettes if available.
		/// </summary>
		protected bool ProcessRelevantPalettes
		{
			get
			{
				// Both the availability flag and the user setting must be true.
				return this.RelevantPalettesAvailable && this.RelevantPalettesEnabled;
			}
		}
		#endregion

		#region Palette in progrmmer
		public bool PalettesInProgrammerAvailable
		{
			get { return this.palettesInProgrammerAvailable; }
			set { this.palettesInProgrammerAvailable = value; }
		}

		/// <summary>
		/// Reads the same two flags as PalettesInProgrammerEnabled, whose getter already includes
		/// availability.
		/// </summary>
		protected bool ProcessPalettesInProgrammer
		{
			get
			{
				return this.PalettesInProgrammerAvailable && this.PalettesInProgrammerEnabled;
			}
		}

		public bool PalettesInProgrammerEnabled
		{
			// The getter reads false while the feature is unavailable, even if the stored setting
			// is true; the setter changes only the stored setting.
			get { return this.PalettesInProgrammerAvailable && this.palettesInProgrammerEnabled.Value; }
			set { this.palettesInProgrammerEnabled.Value = value; }
		}

		[MenuPropertyChanged("UsePalettesInProgrammer")]
		private void OnPalettesInProgrammerSettingChanged(object sender, EventArgs e)
		{
			// Disabling clears Selected on every flagged handle at once. Enabling queues a full
			// recomputation.
			if (!PalettesInProgrammerEnabled)
			{
				var handles = this.TitanIdMap.AllHandles.Where(handle => handle.Selected).Select(handle => handle.PaletteId);
				foreach (var id in handles)
				{
					var handle = this.GetHandleFromId(id);
					if (handle != null)
					{
						handle.Selected = false;
					}
				}
			}
			else
			{
				this.UpdatePalettesInProgrammerAsync();
			}
		}
		#endregion

		public AcwPaletteMode MinimumPaletteMode
		{
			get { return this.minimumPaletteMode.Value; }
			set { this.minimumPaletteMode.Value = value; }
		}

		#region Fixture To Palette Map

		// This is a MultiDictionary, so it may contain several palettes per fixture
		protected MultiDictionary<int, PaletteStateInfo> FixtureToPaletteMapping
		{
			get;
			set;
		}

		protected virtual void BeginRefreshFixtureToPalettesMap()
		{
			// Runs only when at least one of the two features that use the map is available. The
			// rebuild waits five seconds through the deferred task.
			if (this.RelevantPalettesAvailable || this.PalettesInProgrammerAvailable)
			{
				this.BackgroundRefreshFixtureToPalettesMap.RunDefered(TimeSpan.FromSeconds(5));
			}
		}

		protected MultiDictionary<int, int> ControlIdsToFixtures
		{
			// Built lazily under fixtureCacheLock from all fixture infos. It maps each control id
			// to every fixture listing it, with duplicate values allowed. InvalidateFixtureCache
			// sets it back to null so the next read rebuilds it.
			get
			{
				lock (this.fixtureCacheLock)
				{
					if (this.controlIdsToFixtures == null)
					{
						this.controlIdsToFixtures = new MultiDictionary<int, int>(true);

						foreach (var info in this.Fixtures.GetAllInfo().Where(i => i != null).ToList())
						{
							foreach (var ctrlId in info.ControlIds)
							{
								this.controlIdsToFixtures.Add(ctrlId, info.FixtureId);
							}
						}
					}
					return this.controlIdsToFixtures;
				}
			}
		}
		/// <summary>
		/// Caches the real fixture ids the library returns for each dummy fixture id; it is cleared
		/// together with the control-id map.
		/// </summary>
		protected Dictionary<int, List<int>> dummyFixtureToFixturesCache = new Dictionary<int, List<int>>();

		protected void InvalidateFixtureCache()
		{
			// Both caches are dropped under their lock, and a map rebuild is then scheduled
			// outside it.
			lock (this.fixtureCacheLock)
			{
				this.controlIdsToFixtures = null;
				this.dummyFixtureToFixturesCache.Clear();
			}
			this.BeginRefreshFixtureToPalettesMap();
		}

		private MultiDictionary<int, int> controlIdsToFixtures;
		private Object fixtureCacheLock = new object();

		protected void RefreshFixtureToPalettesMap()
		{
			// The map is rebuilt from scratch from every assigned palette; Unassigned handles are
			// excluded. The mapping lock is taken before fixtureCacheLock, which is the same order
			// UpdateFixtureToPaletteMap uses.
			if ((this.RelevantPalettesAvailable || this.PalettesInProgrammerAvailable))
			{
				lock (this.fixturePaletteMappingLock)
				{
					lock (this.fixtureCacheLock)
					{
						if (this.FixtureToPaletteMapping != null) // can be null if this is called externally after dispose
						{
							this.FixtureToPaletteMapping.Clear();

							var handles = this.GetAllHandles(typeof(PaletteHandle), false);
							foreach (PaletteHandle handle in handles)
							{
								var info = this.GetPaletteInfo(handle);
								this.AddFixtureMappingsForPalette(info);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the fixture mappings for palette. Should be called with both (fixturePaletteMappingLock and fixtureCacheLock) locked.
		/// </summary>
		/// <param name="info">Info.</param>
		private void AddFixtureMappingsForPalette(PaletteStateInfo info)
		{
			// Global fixtures map to every fixture sharing one of their control ids in the
			// palette's cue. Dummy fixtures map to the real fixtures cached for them. Any other
			// known fixture maps to itself, and unknown ids are skipped.
			if (info != null && info.PaletteInfo != null)
			{
				foreach (var fixtureId in info.PaletteInfo.PaletteFixtures)
				{
					var fixtureHandle = this.Fixtures.GetFixtureHandle(fixtureId);
					if (fixtureHandle is GlobalFixtureHandle)
					{
						foreach (var ctrlId in info.CueInfo.GetFixtureInfo(fixtureHandle.FixtureId).ControlIds)
						{
							// the fixture list can be null if we are the only thread trying to updaate it
							foreach (var fixId in this.ControlIdsToFixtures[ctrlId])
							{
								this.FixtureToPaletteMapping.Add(fixId, info);
							}
						}
					}
					else if (fixtureHandle is DummyFixtureHandle)
					{
						List<int> fixturesFromDummyFixtureId;
						if (!this.dummyFixtureToFixturesCache.TryGetValue(fixtureHandle.FixtureId, out fixturesFromDummyFixtureId))
						{
							fixturesFromDummyFixtureId = this.fixtures.TitanFixtures.GetFixturesFromDummyFixtureId(fixtureHandle.FixtureId);
							this.dummyFixtureToFixturesCache[fixtureHandle.FixtureId] = fixturesFromDummyFixtureId;
						}

						foreach (var fixId in fixturesFromDummyFixtureId)
						{
							this.FixtureToPaletteMapping.Add(fixId, info);
						}
					}
					else if (fixtureHandle != null)
					{
						this.FixtureToPaletteMapping.Add(fixtureId, info);
					}
				}
			}
		}

		protected void UpdateFixtureToPaletteMap(PaletteStateInfo paletteInfo, List<int> oldFixtureIds, List<int> newFixtureIds)
		{
			// A palette gaining fixtures for the first time (empty to non-empty) is added directly
			// and the selections are refreshed. Any other change schedules a full rebuild. The
			// comparison is order-sensitive, so [4,7] to [7,4] also rebuilds, while equal lists do
			// nothing.
			if ((oldFixtureIds != null) && (newFixtureIds != null))
			{
				if ((oldFixtureIds.Count == 0) && (newFixtureIds.Count > 0))
				{
					lock (this.fixturePaletteMappingLock)
					{
						lock (this.fixtureCacheLock)
						{
							// update the palette so that the reselct does not miss it
							this.AddFixtureMappingsForPalette(paletteInfo);
						}
					}
					this.RefreshAllPaletteSelectedFixtureLists();
				}
				else if ((oldFixtureIds.Count != newFixtureIds.Count) || !oldFixtureIds.SequenceEqual(newFixtureIds))
				{
					// expensive operation at lease rate limit it
					this.BeginRefreshFixtureToPalettesMap();
				}
			}
		}

		protected void OnProgrammerChanged(object sender, EventArgs e)
		{
			ProgrammerChangedEventArgs args = e as ProgrammerChangedEventArgs;
			// On Initialise, the handler is removed and then added again on the current
			// programmer's cue info, so repeated initialisations leave a single subscription
			// there.
			if (PalettesInProgrammerEnabled && args != null)
			{
				if (args.ChangeType == ProgrammerChangeEventTypes.Initialise)
				{
					this.cueController.GetCueInfo(this.programmers.CurrentProgrammerIds.CueId).Updated -= this.OnProgrammerCueChanged;
					this.cueController.GetCueInfo(this.programmers.CurrentProgrammerIds.CueId).Updated += this.OnProgrammerCueChanged;
				}
			}
		}

		private void OnProgrammerCueChanged(object sender, EventArgs e)
		{
			// A change to the programmer cue queues a refresh of the in-programmer flags while the
			// feature is enabled.
			if (this.PalettesInProgrammerEnabled)
			{
				this.UpdatePalettesInProgrammerAsync();
			}
		}

		private IEnumerable<int> GetDummyFixtures(FixtureHandle fixtureHandle)
		{
			// Returns the ids of every model mode of the fixture's model, or an empty sequence
			// when the handle, its info or its model is not known.
			if (fixtureHandle != null && fixtureHandle.Info != null && fixtureHandle.Info.FixtureInfo != null)
			{
				AcwFixtureModelInformation fixtureModelInformation = null;
				if (fixtures.FixtureModels.TryGetValue(fixtureHandle.Info.ModelId, out fixtureModelInformation))
				{
					return fixtureModelInformation.TypeModesInformation.Values.Select(modelMode => modelMode.Id.ModelModeId);
				}
			}
			return Enumerable.Empty<int>();
		}

		protected void Selection_FixtureSelectionChanged(object sender, EventArgs e)
		{
			FixtureSelectionChangedEventArgs selArgs = e as FixtureSelectionChangedEventArgs;
			// An empty selection clears all relevance. Otherwise the incremental update runs only
			// when CompleteDefered returns false: removed fixtures leave each palette's set, added
			// fixtures join it, and relevance is recomputed for every palette.
			if (ProcessRelevantPalettes && selArgs != null)
			{
				if (this.selectionController.ContextSelection.AllSelectedFixtures.Count == 0)
				{
					this.ClearRelevantToSelection();
					this.anyGroupSelected = false;
				}
				else if (!BackgroundRefreshFixtureToPalettesMap.CompleteDefered())
				{
					lock (this.fixturePaletteMappingLock)
					{
						foreach (var removedFixtureId in selArgs.FullSelectionRemovedFixtures.Select(o => o.Handle.FixtureId))
						{
							foreach (var pal in this.FixtureToPaletteMapping[removedFixtureId])
							{
								pal.SelectedFixtureIdsRemove(removedFixtureId);
							}
						}
						foreach (var addedFixtureId in selArgs.FullSelectionAddedFixtures.Select(o => o.Handle.FixtureId))
						{
							foreach (var pal in this.FixtureToPaletteMapping[addedFixtureId])
							{
								pal.SelectedFixtureIdsAdd(addedFixtureId);
							}
						}
						// this is very hacky to save hitting group controller when none of the selected palettes is relvant to the current selection. Need a better way to do this.
						if ((!this.anyGroupSelected && (selArgs.FullSelectionAddedFixtures.Count > 0)) || (selArgs.FullSelectionRemovedFixtures.Count > 0))
						{
							this.anyGroupSelected = this.Groups.HasUserSelectedGroups();
						}
						lock (this.itemMapLock)
						{
							foreach (var palInfo in this.infoMap.Values.Cast<Info.PaletteStateInfo>())
							{
								if (palInfo != null)
								{
									palInfo.UpdateRelvantToSelection(this.anyGroupSelected);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cached result of Groups.HasUserSelectedGroups, passed to each palette's relevance
		/// update.
		/// </summary>
		bool anyGroupSelected = false;

		private void SelectionManager_ContextSelectionChanged(object sender, EventArgs e)
		{
			// A context switch rebuilds every palette's selected set from scratch, instead of
			// applying the incremental add and remove steps.
			if (this.ProcessRelevantPalettes)
			{
				this.RefreshAllPaletteSelectedFixtureLists();
			}
		}

		protected void RefreshAllPaletteSelectedFixtureLists()
		{
			// Skipped once the map is null after Dispose. While a rebuild is pending the pass is
			// skipped, because the deferred work runs this method again after rebuilding. Each
			// palette's set is cleared and refilled from the current selection before relevance is
			// recomputed.
			if (this.FixtureToPaletteMapping != null)
			{
				lock (this.fixturePaletteMappingLock)
				{
					if (this.selectionController.ContextSelection.AllSelectedFixtures.Count == 0)
					{
						// quick fix for fast click on non group handle clear not registered could probably fix this with a tidy up
						this.ClearRelevantToSelection();
						this.anyGroupSelected = false;
					}
					else if (!BackgroundRefreshFixtureToPalettesMap.IsPending)
					{
						lock (this.itemMapLock)
						{
							foreach (var palInfo in this.infoMap.Values.Cast<Info.PaletteStateInfo>())
							{
								if (palInfo != null)
								{
									palInfo.SelectedFixtureIdsClear();
								}
							}
						}
						foreach (var fixture in this.selectionController.ContextSelection.AllSelectedFixtures)
						{
							foreach (var pal in this.FixtureToPaletteMapping[fixture.FixtureId])
							{
								pal.SelectedFixtureIdsAdd(fixture.FixtureId);
							}
						}
						this.anyGroupSelected = this.Groups.HasUserSelectedGroups();
						lock (this.itemMapLock)
						{
							foreach (var palInfo in this.infoMap.Values.Cast<Info.PaletteStateInfo>())
							{
								if (palInfo != null)
								{
									palInfo.UpdateRelvantToSelection(this.anyGroupSelected);
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Fixture listeners
		private void fixtures_FixturePatched(object sender, EventArgs<AcwClientId> e)
		{
			// Patching can change control ids and dummy mappings, so both caches are invalidated
			// and the map rebuilt when filtering is active.
			if (this.ProcessRelevantPalettes)
			{
				this.InvalidateFixtureCache();
			}
		}

		private void fixtures_FixtureExchanged(object sender, EventArgs<IEnumerable<int>> e)
		{
			// Handled the same way as patching: the caches are invalidated and the map rebuilt
			// while filtering is active.
			if (this.ProcessRelevantPalettes)
			{
				this.InvalidateFixtureCache();
			}
		}
		#endregion

		private delegate void QuickCreatePaletteHandler(Handle handle, string attributeMask, AcwUserNumber userNumber, string legend, int iconId);

		public delegate void TwoItemHandlesBooleanHandler(Handle firstHandle, Handle secondHandle, bool boolValue);

		/// <summary>
		/// Selects the alias and include-all masks sent with each record; see
		/// GetAliasMaskForRecordMode and GetIncludeAllMaskForRecordMode.
		/// </summary>
		public enum PaletteRecordMode
		{
			Channel = 0,
			Group = 1,
			All = 2,
			MattsSpecialMode = 3,
		}

		/// <summary>
		/// No creates nothing; Presets claims the new palettes in "PresetFlashes"; Workspaces
		/// places them at the destinations set per palette group.
		/// </summary>
		public enum PatchPresetPalettes
		{
			No = 0,
			Workspaces = 1,
			Presets = 2,
		}
	}
}
