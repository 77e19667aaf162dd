/*
 * Sets up the playback controller and maps Titan playback ids to on-screen playback handles. The
 * constructor stores its collaborators, builds the child controllers, registers this controller
 * for the playback handle types and for menu events, and subscribes to cue list, property and
 * selection events. Start must be called afterwards: it needs the editor to register the masks and
 * to build the palette controller and copy-cues editor. The handle lookups go through
 * TitanIdToHandleMap; GetPlaybackHandle and ClaimHandle hold the handle controller's SyncRoot so
 * that looking up, creating and claiming a handle happen as one step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.General;
using Weltezo.Titan.Controllers.Messages;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;
using Acn;
using Weltezo.Titan.Controllers.Handles.HandleGroup;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackController : DistributedController, Handles.IHandleFunctionProvider
	{
        /// <summary>
        /// Initializes a new instance of the PlaybackController class.
        /// </summary>
        public PlaybackController(HandleController handleController, FixtureController fixtureController,
                                            GroupController groupController, UserMacroController macroController,
                                            SettingsController settings, HistoryController history, IconController icon,
												Controller profile, 
												DistributedPropertiesController distributedProperties)
        {
            // Only handleController, fixtureController and groupController are null-checked; the
            // other collaborators are stored as given, and profile becomes null if it is not a
            // ProfileController.
            TrackLivePlaybacks = true;
            this.Handles = handleController.ThrowIfNull("handleController");
            this.fixtureController = fixtureController.ThrowIfNull("fixtureController");
			this.groupController = groupController.ThrowIfNull("groupController");
			this.macroController = macroController;
            this.settingsController = settings;
            this.distributedPropertiesController = distributedProperties;
            this.historyController = history;
            this.iconController = icon;
			this.profileController = profile as ProfileController;
            // Session must be set before CreateChildControllers, which copies it into every child
            // controller.
            this.Session = fixtureController.Session;

            // Child controllers must exist before the cueListController subscriptions below and
            // before Start assigns Palettes, whose setter writes to cueController.
            CreateChildControllers();

			titanIdToHandleMap = new TitanToHandleMap<PlaybackHandle>(handleController);

            // This controller is registered as the actions controller for each playback handle
            // type and for the programmer handle.
            handleController.RegisterHandleActionsController(typeof(PlaybackHandle), this);
            handleController.RegisterHandleActionsController(typeof(MemoryHandle), this);
            handleController.RegisterHandleActionsController(typeof(ChaseHandle), this);
            handleController.RegisterHandleActionsController(typeof(CueListHandle), this);
            handleController.RegisterHandleActionsController(typeof(Controllers.Custom.ProgrammerHandle), this);

            RegisterInterfaces();

			Reset();

			// Whenever the times-edit cue number property changes, TimesEditCueNumber_ValueChanged
			// runs.
			this.Provider.GetProperty("Playbacks.TimesEdit.CueNumber").ValueChanged += new EventHandler(TimesEditCueNumber_ValueChanged);

			cueListController.PlaybackActivated += new EventHandler<HandleEventArgs>(cueListController_PlaybackActivated);
			cueListController.CueListGo += new EventHandler<HandleEventArgs>(cueListController_CueListGo);

            // The selection's add, remove and change events are forwarded to this controller's
            // handlers.
            PlaybackSelection = new PanelHandleSelection<PlaybackHandle>(handleController);
            PlaybackSelection.ItemAdded += new EventHandler<HandleEventArgs>(PlaybackSelection_ItemAdded);
            PlaybackSelection.ItemRemoved += new EventHandler<HandleEventArgs>(PlaybackSelection_ItemRemoved);
            PlaybackSelection.Changed += new EventHandler<HandleSelectionChangedEventArgs<PlaybackHandle>>(PlaybackSelection_Changed);

			distributedProperties.RegisterDistributedPropertiesClient(this);
        }

		public void Start(EditorController editor, PixelMapController pixelMapController)
		{
			this.editor = editor;

			// FixtureSelection is assigned before the PaletteController constructor call, which
			// takes it as an argument.
			FixtureSelection = editor.SelectionManager;

			// Each mask is registered under its id field with binary selection mode; only the
			// global release mask is distributed.
			this.releaseMask = editor.MaskController.RegisterMask(releaseMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.tempReleaseMask = editor.MaskController.RegisterMask(tempReleaseMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.globalReleaseMask = editor.MaskController.RegisterDistributedMask(globalReleaseMaskId, IpcgbesMask.MaskSelectionModes.Binary, true);
			this.updateMask = editor.MaskController.RegisterMask(updateMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			this.recordMask = editor.MaskController.RegisterMask(recordMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			// The edit-times mask is registered here, but no reference to it is kept.
			editor.MaskController.RegisterMask(EditTimesMaskId, IpcgbesMask.MaskSelectionModes.Binary);

			// Assigning Palettes also pushes the new palette controller into cueController through
			// the property setter.
			Palettes = new PaletteController(this, handleController, cueController, editor, settingsController, fixtureController, groupController, historyController, iconController, Programmers, profileController, FixtureSelection, distributedPropertiesController, pixelMapController);
			AddChildController(Palettes);

			CopyCuesEditor = new CopyCuesEditor(cueController, fixtureController, handleController, this);
		}


		/// <summary>
        /// Creates child ontroller objects.
        /// </summary>
		protected void CreateChildControllers()
        {
            // Creation order matters: connectedPlaybackController is built from chaseController
            // and cueListController, so those two come first.
            cueController = new PlaybackCueController();
			cueController.Fixtures = this.fixtureController;
			cueController.Handles = this.handleController;
			Memories = new Weltezo.Titan.Controllers.Playbacks.MemoryController(this, cueController);
			chaseController = new ChaseController(this, handleController, cueController, distributedPropertiesController);
			cueListController = new CueListController(this, handleController, cueController);
			connectedPlaybackController = new ConnectedPlaybackController(chaseController, cueListController);
            Programmers = new ProgrammerController(this, cueController, historyController);
			PlaybackView = new PlaybackViewController(handleController, distributedPropertiesController);

            // Each child gets the Session captured in the constructor; a later change to this
            // controller's Session is not copied here.
            Programmers.Session = this.Session;
            cueListController.Session = this.Session;
            chaseController.Session = this.Session;
            Memories.Session = this.Session;
            cueController.Session = this.Session;
			PlaybackView.Session = this.Session;

            // Registering the children makes them part of this controller's child set.
            AddChildController(cueController);
            AddChildController(Memories);
            AddChildController(Programmers);
			AddChildController(chaseController);
			AddChildController(cueListController);
			AddChildController(connectedPlaybackController);
			AddChildController(PlaybackView);
        }

		/// <summary>
		/// The parameterless constructor leaves every collaborator unset and registers nothing.
		/// </summary>
		protected PlaybackController()
		{
		}


		/// <summary>
		/// Sets up interfaces with the UI.
		/// </summary>
		public override void RegisterInterfaces()
		{
			// Register properties and providers with the menu system
			this.Provider.RegisterProperty("Playbacks.Controller", this);
			// Besides the controller property, this object is registered as a provider so its
			// MenuAction methods are exposed.
			this.Provider.RegisterProvider(this);

			this.Provider.RegisterEvent("Playbacks.Select.Empty");
			this.Provider.RegisterEvent("Playbacks.Select.Cue");
			this.Provider.RegisterEvent("Playbacks.Select.Chase");
			this.Provider.RegisterEvent("Playbacks.Select.CueList");
            this.Provider.RegisterEvent("Playbacks.Select.Group");
			this.Provider.RegisterEvent("Playbacks.Select.UnfoldedChaseCue");
			this.Provider.RegisterEvent("Playbacks.Select.UnfoldedCueListCue");
			this.Provider.RegisterEvent("Playbacks.PlaybackActivated");
			this.Provider.RegisterEvent("Playbacks.PlaybackDeactivated");
			this.Provider.RegisterEvent("Playbacks.TimesEdit.PlaybackChanged");
            this.Provider.RegisterEvent("Playbacks.Selection.ItemAdded");
            this.Provider.RegisterEvent("Playbacks.Selection.ItemRemoved");
            this.Provider.RegisterEvent("Playbacks.Selection.Changed");
			this.Provider.RegisterEvent("Playbacks.PlaybackOptions.RefreshMenu");
		}

		private PaletteController paletteController;
		public PaletteController Palettes
		{
			get
			{
				return paletteController;
			}
			set
			{
				// A reference check keeps a repeated assignment of the same controller from
				// re-pushing it into cueController.
				if (paletteController != value)
				{
					paletteController = value;
					cueController.Palettes = value;
				}
			}
		}

		/// <summary>
		/// Synchronises handles with Titan.
		/// </summary>
		/// <param name="handleType">Type of the handle to synchronise, or null for all types.</param>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			// When no cue library is loaded, playback handles are skipped, but programmer handles
			// are still claimed below.
			if (TitanCueLibrary != null)
			{
				// A null handleType or PlaybackHandle synchronises every playback in the library;
				// any other type only reclaims programmer handles.
				if (handleType == null || handleType == typeof(PlaybackHandle))
				{
					foreach (PlaybackInformation playbackInfo in TitanCueLibrary.Playbacks)
					{
						CreateOrUpdateInfoAsync(playbackInfo.Id, playbackInfo.Type);
					}
				}
			}
			Programmers.ClaimProgrammerHandles();
		}

		#region setting menu items

        [MenuAction("AlwaysMergeMode", typeof(TestHandler))]
        public bool UserSettingAlwaysMerge()
        {
            // Returns true only for the AlwaysMerge setting; every other prompt-for-replace value
            // gives false.
            return (MergeReplaceSettings)this.Provider.GetPropertyValue("UserSettings.PromptForReplace") == MergeReplaceSettings.AlwaysMerge;
		}

        private string AllowedHandleGroups
        {
            get 
            {
                return this.Provider.GetPropertyString("Global.PlaybackHandleGroups");
            }
        }

		#endregion setting menu items		

		#region Record playback

		/// <summary>
		/// The pending legend starts as an empty string.
		/// </summary>
		MenuProperty<string> pendingLegend = new MenuProperty<string>(string.Empty);
		public string PendingLegend
		{
			get { return pendingLegend.Value; }
			set { pendingLegend.Value = value; }
		}

		// The playback type to record when recording new playbacks.
		private MenuProperty<AcwPlaybackType> playbackRecordType = new MenuProperty<AcwPlaybackType>(AcwPlaybackType.Chase);
		public AcwPlaybackType PlaybackRecordType
		{
			get	{ return playbackRecordType.Value; }
			set { playbackRecordType.Value=value; }	
		}

		[MenuAction("SetRecordType", typeof(StringHandler))]
		public void SetRecordType(string recordType)
		{
			// Enum.IsDefined with a string matches member names exactly and case-sensitively, so
			// "CueList" sets CueList while "cuelist" or "2" leave the record type unchanged.
			if (Enum.IsDefined(typeof(AcwPlaybackType), recordType))
			{
				this.PlaybackRecordType = (AcwPlaybackType)Enum.Parse(typeof(AcwPlaybackType), recordType);
			}
		}  


		/// <summary>
		/// These ids are the names under which Start registers the masks.
		/// </summary>
		string releaseMaskId = "Release";
		string tempReleaseMaskId = "TempRelease";
		string globalReleaseMaskId = "GlobalRelease";
		string updateMaskId = "Update";
		string recordMaskId = "Record";
		
		/// <summary>
		/// Whether to clear the fixture mask while recording.
		/// </summary>
       	private MenuProperty<Boolean> clearRecordMask = new DistributedProperty<bool>(true)
        {
            DisplayName = "Clear Record Mask",
        };
		public Boolean ClearRecordMask
		{
			get	{ return clearRecordMask.Value; }
			set	{ clearRecordMask.Value=value; }	
		}
        #endregion Record playback

		#region Handle Leak Prevention

		[MenuAction("GetPlaybackHandle")]
		public PlaybackHandle GetPlaybackHandle(int playbackId)
		{
			// Holding SyncRoot keeps another thread from creating a second handle for the same id
			// between the lookup and the claim.
			lock (handleController.SyncRoot)
			{
				{
					PlaybackHandle handle;

					// An id that already has a handle returns that handle without touching the cue
					// library.
					if (TitanIdToHandleMap.TryGetValue(playbackId, out handle))
					{
						return handle;
					}
				}

				// When the library has the playback but no handle exists, a handle of the matching
				// subclass is created with an "Unassigned" legend and the playback id. The
				// matching child controller is also told to refresh its info item.
				if (this.TitanCueLibrary.PlaybackExists(playbackId))
				{
					PlaybackHandle newHandle;

                    PlaybackInformation info = this.TitanCueLibrary.GetPlayback(playbackId);
                    switch (info.Type)
					{
						case AcwPlaybackType.Memory:
                            newHandle = new MemoryHandle( "Unassigned", 0, 0, playbackId );
                            Memories.CreateOrUpdateInfoItemAsync(playbackId);
                            break;
						case AcwPlaybackType.Chase:
                            newHandle = new ChaseHandle( "Unassigned", 0, 0, playbackId );
                            Chases.CreateOrUpdateInfoItemAsync(playbackId);
                            break;
						case AcwPlaybackType.CueList:
                            newHandle = new CueListHandle( "Unassigned", 0, 0, playbackId );
                            CueLists.CreateOrUpdateInfoItemAsync(playbackId);
                            break;
                        // A playback type other than memory, chase or cue list returns null, and
                        // nothing is claimed.
                        default:
                            return null;
					}

					// The new handle is claimed through the handle controller before it is
					// returned.
					this.handleController.ClaimUnassignedHandle(newHandle);

					return newHandle;
				}
			}

            // Reached when the library does not contain the id.
            return null;
		}


		/// <summary>
		/// Callers must use the returned handle, which may differ from referenceHandle.
		/// </summary>
		private PlaybackHandle ClaimHandle(AcwTransactionToken token, PlaybackHandle referenceHandle)
		{
            lock (this.handleController.SyncRoot)
            {
                PlaybackHandle handle;

                // If the playback already has a handle, that handle is moved to the reference's
                // group, page and index and returned; referenceHandle itself is not claimed.
                if (TitanIdToHandleMap.TryGetValue(referenceHandle.PlaybackId, out handle))
                {
                    this.handleController.MoveHandle(token, handle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                    return handle;
                }

                // With no existing handle, the reference handle itself is claimed and returned.
                this.handleController.ClaimHandle(token, referenceHandle);

                return referenceHandle;
            }
		}

        /// <summary>
        /// Gets the handle that a playback has been assigned to if one exists.
        /// </summary>
        /// <param name="playbackId">The playback id to look up to see if it has been assigned to a handle.</param>
        /// <returns>The handle that the playback is assigned to if it has one, otherwise null.</returns>
		public PlaybackHandle GetAssigedPlaybackHandle(int playbackId)
		{
			{
				PlaybackHandle handle;

				if (TitanIdToHandleMap.TryGetValue(playbackId, out handle))
				{
					return handle;
				}

                return null;
			}
		}

        /// <summary>
        /// Gets all handles currently assigned to a playback.
        /// </summary>
        /// <returns>Enumeration over all assigned playback handles.</returns>
		public IEnumerable<PlaybackHandle> GetAllPlaybackHandles()
		{
            // The handles come straight from TitanIdToHandleMap.AllHandles.
            return TitanIdToHandleMap.AllHandles;
		}

        /// <summary>
        /// Gets all handles currently assigned to a playback.
        /// </summary>
        /// <returns>Enumeration over all assigned playback handles.</returns>
        public IEnumerable<Handle> GetAllPlaybackHandlesAsHandles()
        {
            // The identity lambda converts each PlaybackHandle to its Handle base type, because
            // IEnumerable is not converted implicitly here.
            return Algorithms.Convert<PlaybackHandle, Handle>(GetAllPlaybackHandles(),
                handle => handle);
        }
		#endregion
	}
}
