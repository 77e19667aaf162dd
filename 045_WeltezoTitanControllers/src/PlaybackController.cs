/*
 * Builds and wires the playback side of the controller tree. The constructor stores its
 * collaborating controllers, subscribes to show, world-change and selection events, and creates
 * the child controllers for cues, memories, chases, cue lists, connected playbacks, programmers
 * and the playback view. It also registers this controller as the action handler for five handle
 * types. The session is read from the fixture controller before the children are created, because
 * CreateChildControllers copies it into most of them. Start must be called afterwards with an
 * editor: only then are the release, update, record and FX masks, the fixture selection, the
 * palette controller and the copy cues editor set. Changes to the programmer output stream are
 * pushed to every playback handle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using System.Linq;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Editor;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Manages playback elements such as chases, executors, cues, etc.
	/// </summary>
	[MenuProvider("Playbacks", DefaultHandle = "playbackHandle")]
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider
	{
		#region Private Fields

		/// <summary>
		/// The two negative sentinels differ from each other, so an undefined time and a global
		/// time can be told apart.
		/// </summary>
		private const float AcwTimeUndefined = -1f;
		private const float AcwTimeGlobal = -2f;

		private object stateLock = new object();

		protected HandleController handleController;
		protected ConnectedHandleController connectedHandleController;
		protected PlaybackCueController cueController;
		protected ChaseController chaseController;
		protected UserMacroController macroController;
		protected SettingsController settingsController;
		protected DistributedPropertiesController distributedPropertiesController;
		protected HistoryController historyController;
		protected IconController iconController;
		protected ProfileController profileController;
		protected MastersController mastersController;
		protected CueListController cueListController;
		private ProgrammerController programmers;
		protected ConnectedPlaybackController connectedPlaybackController;
		protected EditorController editor;
		protected FixtureController fixtureController;
		protected GroupController groupController;
		protected ShowController showController;

		/// <summary>
		/// Each id is paired with the mask field below it; the mask fields stay null until Start
		/// registers masks under these ids.
		/// </summary>
		protected string releaseMaskId = "Release";
		protected IpcgbesMask releaseMask;
		protected string tempReleaseMaskId = "TempRelease";
		protected IpcgbesMask tempReleaseMask;
		protected string globalReleaseMaskId = "GlobalRelease";
		protected IpcgbesMask globalReleaseMask;
		protected string updateMaskId = "Update";
		protected IpcgbesMask updateMask;
		protected string recordMaskId = "Record";
		protected IpcgbesMask recordMask;
		protected string stopFXMaskId = "MaskFX";
		protected IpcgbesMask stopFXMask;

		/// <summary>
		/// Replacing the map through the TitanIdToHandleMap property disposes the old one; the
		/// constructor assigns this field directly.
		/// </summary>
		private TitanToHandleMultiMap<PlaybackHandle> titanIdToHandleMap;
		private CopyCuesEditor copyCuesEditor;
		private PaletteController paletteController;
		private PlaybackEditorController editorController;

		[MenuProperty("PendingLegend", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<string> pendingLegend = new MenuProperty<string>(string.Empty);

		[MenuProperty("PlaybackRecordType", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<RecordType> playbackRecordType = new MenuProperty<RecordType>(RecordType.PlaybackChase);

		/// <summary>
		/// Defaults to true; DisplayName is the label shown for this distributed setting.
		/// </summary>
		[MenuProperty("ClearRecordMask", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<bool> clearRecordMask = new DistributedProperty<bool>(true)
		{
			DisplayName = "Clear Record Mask"
		};

		private List<PlaybackHandle> livePlaybacks;

		[MenuProperty("EditHandle", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<Handle> editHandle = new MenuProperty<Handle>(default(Handle));

		[MenuProperty("EditHandles", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<IEnumerable<Handle>> editHandles = new MenuProperty<IEnumerable<Handle>>(default(IEnumerable<Handle>));

		private List<int> sourceQuickBuildPlaybacks = new List<int>();
		private int quickBuildCueId;

		[MenuProperty("MasterReleaseTime", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<AcwTimeSpan> masterReleaseTime = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(2f))
		{
			DisplayName = "Master Release Time",
			// Older shows stored the release time as a plain number of seconds
			CoerseOldCallback = (object val, Version version) =>
				version < new Version("1.0.0.0") && val is float ? (object)AcwTimeSpan.FromSeconds((float)val) : val,
			CoerceCallback = (AcwTimeSpan time) => time.HasValue ? time : AcwTimeSpan.Zero
		};

		[MenuProperty("ReleaseToHome", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<bool> releaseToHome = new DistributedProperty<bool>(true)
		{
			DisplayName = "Release To Home"
		};

		[MenuProperty("ReleasePriority", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<AcwDefaultPlaybackPriorities> releasePriority = new DistributedProperty<AcwDefaultPlaybackPriorities>(AcwDefaultPlaybackPriorities.MediumPriority)
		{
			DisplayName = "Release Priority"
		};

		[MenuProperty("SwopAllShapes", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<bool> swopAllShapes = new DistributedProperty<bool>(true)
		{
			DisplayName = "Swop Shapes"
		};

		private PlaybackHandle timesEditHandle;

		[MenuProperty("TimesEdit.PlaybackName", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<string> selectedPlaybackName = new MenuProperty<string>(string.Empty);

		[MenuProperty("TimesEdit.CueNumber", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<float> timeEditCueNumber = new MenuProperty<float>(1f);

		[MenuProperty("TimesEdit.CueNumber.Valid", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> timeEditCueNumberIsValid = new MenuProperty<bool>(true);

		[MenuProperty("TimesEdit.CueListViewColumns", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<string> timeEditCueListViewColumns = new MenuProperty<string>("Cue;Legend;FadeIn");

		[MenuProperty("PlaybackEdit.Handle", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<PlaybackHandle> playbackEditHandle = new MenuProperty<PlaybackHandle>(default(PlaybackHandle));

		[MenuProperty("PlaybackEdit.PlaybackName", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<string> playbackEditPlaybackName = new MenuProperty<string>(string.Empty);

		[MenuProperty("PlaybackEdit.StepCount", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<int> playbackEditStepCount = new MenuProperty<int>(0);

		[MenuProperty("PlaybackEdit.CurrentStep", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<float> playbackEditCurrentStep = new MenuProperty<float>(0f);

		[MenuProperty("PlaybackEdit.ActionAppendOverwriteInsertStep", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<RecordStepActions> playbackEditRecordAction = new MenuProperty<RecordStepActions>(RecordStepActions.Append);

		[MenuProperty("PlaybackEdit.InsertBeforeStep", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<float> playbackEditInsertBeforeStep = new MenuProperty<float>(0f);

		[MenuProperty("RecordAutoloads", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> recordAutoloads = new MenuProperty<bool>(false);

		[MenuProperty("RecordMode", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<RecordCueMode> recordMode = new DistributedProperty<RecordCueMode>(RecordCueMode.RecordCueModeFixture);

		/// <summary>
		/// Unlike the record mode fields around it, this has no MenuProperty attribute and starts
		/// as RecordCueModeFixture, matching recordMode's default.
		/// </summary>
		private readonly MenuProperty<RecordCueMode> lastStandardRecordMode = new MenuProperty<RecordCueMode>(RecordCueMode.RecordCueModeFixture);

		[MenuProperty("TrackingMode", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<AcwTrackingType> trackingMode = new MenuProperty<AcwTrackingType>(default(AcwTrackingType));

		[MenuProperty("UpdateMode", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<AcwUpdateMode> updateMode = new MenuProperty<AcwUpdateMode>(default(AcwUpdateMode));

		[MenuProperty("UpdateOnly", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> updateOnlyProperty = new MenuProperty<bool>(false);

		[MenuProperty("CopyTrackedValues", false, default(MenuAPIVisibility))]
		private readonly DistributedProperty<bool> copyTrackedValues = new DistributedProperty<bool>(true)
		{
			DisplayName = "Copy Tracked Values"
		};

		private ITitanSession session;
		private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;
		private TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient;
		private TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> titanMasterEventsClient;
		private TitanClientAdaptor<ILivePlayback, INullInterface> titanLivePlaybackClient;
		private TitanClientAdaptor<ICurveLibrary, INullInterface> titanCurveLibraryClient;
		private PanelHandleSelection<PlaybackHandle> selection;
		private int lastFiredPlaybackId;
		/// <summary>
		/// Each of these collections is declared next to its own lock object.
		/// </summary>
		private Dictionary<int, CurveInformation> CurveCache = new Dictionary<int, CurveInformation>();
		private object curveCacheLock = new object();
		private List<PlaybackCueMacroLinkEventData> macroQueue = new List<PlaybackCueMacroLinkEventData>();
		private object macroQueueLock = new object();
		private List<AvailableUpdateInformation> availableUpdates;

		[MenuProperty("Update.UpdatesAvailable", false, default(MenuAPIVisibility))]
		private readonly MenuProperty<bool> updateAvailable = new MenuProperty<bool>(false);

		/// <summary>
		/// Tap buffers keyed by an integer id.
		/// </summary>
		private TapBufferDictionary<int> tapBuffer = new TapBufferDictionary<int>();

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the handle controller
		/// </summary>
		public HandleController Handles
		{
			// The setter moves the CurrentWorldChanged subscription from the old controller to the
			// new one, so a replaced controller stops calling OnCurrentWorldChanged. Null is
			// accepted and leaves no subscription. The constructor assigns through this setter, so
			// the subscription exists from construction.
			get { return handleController; }
			protected set
			{
				if(handleController != null)
				{
					handleController.CurrentWorldChanged -= OnCurrentWorldChanged;
				}
				handleController = value;
				if(handleController != null)
				{
					handleController.CurrentWorldChanged += OnCurrentWorldChanged;
				}
			}
		}

		/// <summary>
		/// Any currently loaded live playbacks are now no longer loaded in the new world!
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnCurrentWorldChanged(object sender, EventArgs e)
		{
			// Nothing happens unless live playbacks are tracked; the constructor turns tracking on
			// first. Loaded states are updated before the live playback cache is invalidated.
			if (TrackLivePlaybacks)
			{
				// We should have unloaded all live playbacks on the old world.
				// Now we need to load any live playbacks into the new world.
				UpdateLoadedStates();

				InvalidateLivePlaybackCache();
			}
		}

		/// <summary>
		/// Gets or sets the Masters controller.
		/// </summary>
		public MastersController Masters
		{
			get { return mastersController; }
			set { mastersController = value; }
		}

		/// <summary>
		/// Gets the cue controller
		/// </summary>
		public PlaybackCueController CueController
		{
			get { return cueController; }
		}

		/// <summary>
		/// Gets the chase controller
		/// </summary>
		public ChaseController Chases
		{
			get { return chaseController; }
		}

		/// <summary>
		/// Gets the cue list controller
		/// </summary>
		public CueListController CueLists
		{
			get { return cueListController; }
			protected set { cueListController = value; }
		}

		/// <summary>
		/// Gets the history controller
		/// </summary>
		public HistoryController History
		{
			get { return historyController; }
			protected set { historyController = value; }
		}

		/// <summary>
		/// Gets the memory controller
		/// </summary>
		public MemoryController Memories { get; protected set; }

		/// <summary>
		/// Gets the programmer controller
		/// </summary>
		public ProgrammerController Programmers
		{
			get { return programmers; }
			protected set
			{
				// Assigning the same instance again is a no-op. Otherwise the old controller's
				// ABOutputStreamChanged handler is removed before the new one is hooked, and a
				// null value leaves no handler.
				if(programmers != value)
				{
					if(programmers != null)
					{
						programmers.ABOutputStreamChanged -= programmer_OutputStreamChanged;
					}

					programmers = value;

					if(programmers != null)
					{
						programmers.ABOutputStreamChanged += programmer_OutputStreamChanged;
					}
				}
			}
		}

		/// <summary>
		/// Sends the new stream from the event data to each handle that GetAllPlaybackHandles
		/// returns, so all playback handles share the programmer's current output stream.
		/// </summary>
		void programmer_OutputStreamChanged(object sender, EventArgs<AcwOutputStream> e)
		{
			foreach(PlaybackHandle handle in GetAllPlaybackHandles())
			{
				handle.SetContextStream(e.Data);
			}
		}

		/// <summary>
		/// Gets the whole cue/chase controller
		/// </summary>
		public ConnectedPlaybackController ConnectedPlaybackController
		{
			get { return connectedPlaybackController; }
		}

		/// <summary>
		/// Gets or sets the object that controls the playback view behaviour.
		/// </summary>
		public PlaybackViewController PlaybackView { get; protected set; }

		/// <summary>
		/// The release mask to apply to playbacks being released
		/// </summary>
		public IpcgbesMask ReleaseMask { get { return releaseMask; } }

		/// <summary>
		/// The global release mask
		/// </summary>
		public IpcgbesMask GlobalReleaseMask { get { return globalReleaseMask; } }

		/// <summary>
		/// The current titan id to playback handle map
		/// </summary>
		protected TitanToHandleMultiMap<PlaybackHandle> TitanIdToHandleMap
		{
			// The setter disposes the previous map before storing the new one, so this property
			// owns the map it replaces.
			get { return titanIdToHandleMap; }
			set
			{
				if(titanIdToHandleMap != null)
				{
					titanIdToHandleMap.Dispose();
				}
				titanIdToHandleMap = value;
			}
		}

		/// <summary>
		/// Gets or sets the current fixture selection
		/// </summary>
		protected FixtureSelectionController FixtureSelection
		{
			get; set;
		}

		/// <summary>
		/// Gets the current playback fixture selection
		/// </summary>
		internal ContextFixtureSelectionEditor ContextProgrammerSelection
		{
			// FixtureSelection is assigned only in Start, so this is usable only after Start has
			// run.
			get { return FixtureSelection.ContextProgrammerSelection; }
		}

		/// <summary>
		/// Gets or sets the copy cues editor
		/// </summary>
		internal CopyCuesEditor CopyCuesEditor
		{
			get { return copyCuesEditor; }
			set
			{
				if(copyCuesEditor != value)
				{
					copyCuesEditor = value;
				}
			}
		}

		#endregion

		#region Controller Management

		/// <summary>
		/// Create the playback controller.
		/// </summary>
		/// <param name="handleController">The master handle controller</param>
		/// <param name="fixtureController">The fixture controller</param>
		/// <param name="groupController">The group controller</param>
		/// <param name="macroController">A macro controller</param>
		/// <param name="settings">The titan settings</param>
		/// <param name="history">The history controller</param>
		/// <param name="icon">The icon controller</param>
		/// <param name="profile">The profile controller</param>
		/// <param name="distributedProperties">The distributed properties controller</param>
		/// <param name="showController">The current show controller.</param>
		/// <param name="connectedHandleController">The connected handle controller</param>
		public PlaybackController(
			HandleController handleController,
			FixtureController fixtureController,
			GroupController groupController,
			UserMacroController macroController,
			SettingsController settings,
			HistoryController history,
			IconController icon,
			ProfileController profile,
			DistributedPropertiesController distributedProperties,
			ShowController showController,
			ConnectedHandleController connectedHandleController
		)
		{
			// Set before the Handles assignment below, which subscribes OnCurrentWorldChanged, so
			// the handler sees tracking enabled.
			TrackLivePlaybacks = true;

			// The handle, fixture and group controllers go through ThrowIfNull with their
			// parameter names; the other dependencies are stored as given.
			this.Handles = handleController.ThrowIfNull("handleController");
			this.connectedHandleController = connectedHandleController;

			this.fixtureController = fixtureController.ThrowIfNull("fixtureController");
			this.groupController = groupController.ThrowIfNull("groupController");
			this.macroController = macroController;
			this.settingsController = settings;
			this.distributedPropertiesController = distributedProperties;
			this.historyController = history;
			this.iconController = icon;
			this.profileController = profile;
			this.showController = showController;
			// showController is dereferenced here to subscribe to show load and new-show events.
			this.showController.LoadShowFinished += ShowController_LoadShowFinished;
			this.showController.BeforeNewShowEvent += ShowController_BeforeNewShowEvent;

			// Must come before CreateChildControllers, which copies Session into the child
			// controllers it builds.
			this.Session = fixtureController.Session;

			InitialiseEditorsIfPossible();
			// Must come before the constructor code below that uses cueListController.
			CreateChildControllers();

			// Assigned straight to the field, so no earlier map is disposed.
			this.titanIdToHandleMap = new TitanToHandleMultiMap<PlaybackHandle>(handleController);

			// This controller becomes the actions controller for playback, memory, chase, cue list
			// and programmer handles.
			handleController.RegisterHandleActionsController(typeof(PlaybackHandle), this);
			handleController.RegisterHandleActionsController(typeof(MemoryHandle), this);
			handleController.RegisterHandleActionsController(typeof(ChaseHandle), this);
			handleController.RegisterHandleActionsController(typeof(CueListHandle), this);
			handleController.RegisterHandleActionsController(typeof(Controllers.Custom.ProgrammerHandle), this);

			RegisterInterfaces();

			// Runs after the child controllers and registrations exist.
			Reset();

			// The TimesEdit cue number property is looked up by its full menu path, "Playbacks."
			// followed by the MenuProperty name, matching the MenuProvider name on this class.
			this.Provider.GetProperty("Playbacks.TimesEdit.CueNumber").ValueChanged += TimesEditCueNumber_ValueChanged;

			// These subscriptions rely on cueListController having been created by
			// CreateChildControllers.
			cueListController.PlaybackActivated += cueListController_PlaybackActivated;
			cueListController.CueListGo += cueListController_CueListGo;

			// The selection is built on the same handle controller, and its add, remove and change
			// events are hooked right away.
			this.PlaybackSelection = new PanelHandleSelection<PlaybackHandle>(handleController);
			this.PlaybackSelection.ItemAdded += PlaybackSelection_ItemAdded;
			this.PlaybackSelection.ItemRemoved += PlaybackSelection_ItemRemoved;
			this.PlaybackSelection.Changed += PlaybackSelection_Changed;

			// Registered last, once every distributed property field and child controller is in
			// place.
			distributedProperties.RegisterDistributedPropertiesClient(this);
		}

		/// <summary>
		/// Create any controllers, but only if their dependency controllers have been set.
		/// </summary>
		protected void InitialiseEditorsIfPossible()
		{
			if (Handles != null && profileController != null)
			{
				var _ = fixtureController;
			}
		}

		/// <summary>
		/// Second setup step, after construction. editor is dereferenced at once, so it must not be
		/// null. pixelMapController is used only to build the palette controller.
		/// </summary>
		public void Start(EditorController editor, PixelMapController pixelMapController)
		{
			this.editor = editor;

			FixtureSelection = editor.SelectionManager;

			// The masks are registered in Binary selection mode. Only the global release mask is
			// registered as distributed, with an extra true argument.
			this.releaseMask = editor.MaskController.RegisterMask(releaseMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.tempReleaseMask = editor.MaskController.RegisterMask(tempReleaseMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.globalReleaseMask = editor.MaskController.RegisterDistributedMask(globalReleaseMaskId, IpcgbesMask.MaskSelectionModes.Binary, true);
			this.updateMask = editor.MaskController.RegisterMask(updateMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.recordMask = editor.MaskController.RegisterMask(recordMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.stopFXMask = editor.MaskController.RegisterMask(stopFXMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			// The edit-times mask is registered under EditTimesMaskId, but its return value is not
			// stored in a field.
			editor.MaskController.RegisterMask(EditTimesMaskId, IpcgbesMask.MaskSelectionModes.Binary);

			// The palette controller gets the cue controller and Programmers made by
			// CreateChildControllers, plus the selection set just above, so it must be created
			// after both. It joins the child controllers here, not in CreateChildControllers.
			this.Palettes = new PaletteController(this, handleController, cueController, editor, settingsController,
							 fixtureController,
							 groupController, historyController, iconController, Programmers, profileController, FixtureSelection, distributedPropertiesController, pixelMapController);

			this.AddChildController(this.Palettes);

			// Assigned through the CopyCuesEditor property, which stores the editor only when it
			// differs from the current one.
			this.CopyCuesEditor = new CopyCuesEditor(cueController, fixtureController, handleController, this);
		}

		/// <summary>
		/// Create controllers that this controller depends on
		/// </summary>
		protected void CreateChildControllers()
		{
			// The cue controller is built first because the memory, chase, cue list and programmer
			// controllers all take it as a constructor argument.
			cueController = new PlaybackCueController();
			cueController.Fixtures = fixtureController;
			cueController.Handles = handleController;
				
			// Create memory controller
			this.Memories = new MemoryController(this, cueController);

			// Create chase controller
			chaseController = new ChaseController(this, this.handleController, this.cueController, distributedPropertiesController);

			// Create cue list controller
			this.cueListController = new CueListController(this, this.handleController, this.cueController);

			// Create connected playback controller
			connectedPlaybackController = new ConnectedPlaybackController(chaseController, cueListController, connectedHandleController);

			// Create programmer controller
			Programmers = new ProgrammerController(this, cueController, historyController);
			
			// The playback view takes only the handle and distributed properties controllers.
			PlaybackView = new PlaybackViewController(handleController, distributedPropertiesController);
			
			// Session is copied into six of the children. The connected playback controller is not
			// given it here.
			Programmers.Session = this.Session;
			cueListController.Session = this.Session;
			chaseController.Session = this.Session;
			Memories.Session = this.Session;
			cueController.Session = this.Session;
			PlaybackView.Session = this.Session;

			// Propagate to child controllers
			// Set connection for child controller
			this.AddChildController(cueController);
			// The Memories, Programmers and PlaybackView properties are used here; the other
			// children are passed by their fields.
			this.AddChildController(Memories);
			this.AddChildController(Programmers);
			this.AddChildController(chaseController);
			this.AddChildController(cueListController);
			// Added after the chase and cue list controllers it was built from.
			this.AddChildController(connectedPlaybackController);
			this.AddChildController(PlaybackView);
		}

		#endregion

	}
}
