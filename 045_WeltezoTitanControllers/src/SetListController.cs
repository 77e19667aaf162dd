using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.SetLists;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// SetListController manages SetList, their Tracks and Macro Links.
	/// It also handles their editing.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	[MenuProviderAttribute("SetList")]
	public class SetListController : Controller, ITitanController, IDisposable
	{
		#region Fields - OK
		[MenuProperty("CurrentLegend", MenuAPIVisibility.None)]
		private readonly MenuProperty<string> currentLegend = new MenuProperty<string>(string.Empty);

		[MenuProperty("CurrentNote", MenuAPIVisibility.None)]
		private readonly MenuProperty<string> currentNote = new MenuProperty<string>(string.Empty);

		[MenuProperty("EditMode", MenuAPIVisibility.None)]
		private readonly MenuProperty<bool> editMode = new MenuProperty<bool>(false);
		
		[MenuProperty("SetListBuildTarget", MenuAPIVisibility.None)]
		private readonly MenuProperty<SetListHandle> buildingTargetList = new MenuProperty<SetListHandle>(null);

		[MenuProperty("SelectedTracks", MenuAPIVisibility.None)]
		private readonly MenuProperty<HandleSelection<TrackHandle>> selectedTracks =
			new MenuProperty<HandleSelection<TrackHandle>>(null);

		[MenuProperty("ContextTrack", MenuAPIVisibility.None)]
		private readonly MenuProperty<TrackHandle> contextTrack = new MenuProperty<TrackHandle>(null);

		[MenuProperty("ActiveTrack", MenuAPIVisibility.None)]
		private readonly MenuProperty<TrackHandle> activeTrack = new MenuProperty<TrackHandle>(null);

		[MenuProperty("SelectedWorkspace", MenuAPIVisibility.None)]
		private readonly MenuProperty<WorkspaceHandle> selectedworkspace = new MenuProperty<WorkspaceHandle>(null);

		[MenuProperty("SelectedMacros", MenuAPIVisibility.None)]
		private readonly MenuProperty<HandleSelection<Handle>> selectedMacros =
			new MenuProperty<HandleSelection<Handle>>(null);

		[MenuProperty("SelectedSetLists", MenuAPIVisibility.None)]
		private readonly MenuProperty<HandleSelection<SetListHandle>> selectedSetLists =
			new MenuProperty<HandleSelection<SetListHandle>>(null);

		[MenuProperty("ContextSetList", MenuAPIVisibility.None)]
		private readonly MenuProperty<SetListHandle> contextSetList = new MenuProperty<SetListHandle>(null);

		[MenuProperty("ActiveSetList", MenuAPIVisibility.None)]
		private readonly MenuProperty<SetListHandle> activeSetList = new MenuProperty<SetListHandle>(null);

		[MenuProperty("BindPagesToSetList", MenuAPIVisibility.None)]
		private readonly MenuProperty<bool> bindPagesToSetList = new MenuProperty<bool>(false);
		
		protected TrackInfoController trackInfoController;
		protected SetListInfoController setListInfoController;
		private VduController vdu;
		private UserMacroController userMacros;
		private HandleController handles;
		private ITitanSession session;
		private TitanClientAdaptor<ISetList, Weltezo.Acw.INullInterface> setListClient;
		private bool disposed;
		#endregion Fields

		#region SetList - Constructor - OK

		/// <summary>
		/// Initializes a new instance of the <see cref="SetListController"/> class.
		/// </summary>
		/// <param name="Session">The session.</param>
		/// <param name="Vdu">The VDU controller.</param>
		/// <param name="UserMacros">The user macro controller.</param>
		/// <param name="Icon">The icon controller.</param>
		/// <param name="Handles">The handle controller.</param>
		public SetListController(ITitanSession Session, VduController Vdu, UserMacroController UserMacros,
			IconController Icon, HandleController Handles)
		{
			trackInfoController = new TrackInfoController();
			setListInfoController = new SetListInfoController();
			AddChildController(trackInfoController);
			AddChildController(setListInfoController);

			this.Session = Session;
			this.Vdu = Vdu;
			this.UserMacros = UserMacros;
			this.Handles = Handles;
			this.IconController = Icon;

			RegisterInterfaces();
			InitialiseEventHandlers();
			
			SelectedSetLists = new HandleSelection<SetListHandle>();
			SelectedTracks = new HandleSelection<TrackHandle>();
			SelectedMacros = new HandleSelection<Handle>();

			// Reset calls Clear on the selections, so it must run after they are created above.
			Reset();
		}

		/// <summary>
		/// Registers the interfaces.
		/// </summary>
		public override void RegisterInterfaces()
		{
			// Registers the event fired by CopyMacroFromTrack.
			Provider.TryRegisterEvent("SetList.CopyTrackProperties");

			Provider.RegisterProvider(this);
			Provider.RegisterProperty("SetList.Controller", this);
		}

		/// <summary>
		/// Initialises the event handlers.
		/// </summary>
		private void InitialiseEventHandlers()
		{
			trackInfoController.OnTrackDeleting += new EventHandler<int>(trackInfoController_TrackDeleted);
		}

		/// <summary>
		/// Handles the track deleting event of the trackInfoController control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The identifier of the track being deleted.</param>
		private void trackInfoController_TrackDeleted(object sender, int e)
		{
			// Clears the context track before deletion so it does not refer to the deleted track.
			ContextTrack = null;
		}

		protected override void RefreshProperties()
		{
			CurrentLegend = string.Empty;
			CurrentNote = string.Empty;
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			RefreshProperties();
			// Clearing ActiveTrack also clears ActiveSetList through ActiveTrackChanged; the next
			// line sets it explicitly as well.
			ActiveTrack = null;
			ActiveSetList = null;
			SelectedTracks.Clear();
			SelectedSetLists.Clear();
			BindPagesToSetList = false;
		}

		public override void InitialiseShow()
		{
			base.InitialiseShow();
		}

		#endregion SetList - Constructor

		#region Miscellaneous Code - OK

		public string CurrentLegend
		{
			get { return currentLegend.Value; }
			set { currentLegend.Value = value; }
		}

		public string CurrentNote
		{
			get { return currentNote.Value; }
			set { currentNote.Value = value; }
		}
		
		public bool EditMode
		{
			get { return editMode.Value; }
			set { editMode.Value = value; }
		}
		/// <summary>
		/// Gets a value indicating whether macro workspace editing is allowed.
		/// </summary>
		public bool AllowMacroWorkspaceEdit { get; private set; }

		/// <summary>
		/// Sets the allow macro workspace edit bool.
		/// </summary>
		/// <param name="flag">if set to <c>true</c> true/false.</param>
		[MenuActionAttribute("SetAllowMacroWorkspaceEdit", typeof(BooleanHandler))]
		public void SetAllowMacroWorkspaceEdit(bool flag)
		{
			AllowMacroWorkspaceEdit = flag;
		}
		#endregion Miscellaneous Code

		#region Build Target Properties - OK

		/// <summary>
		/// Occurs when the build target changes.
		/// </summary>
		public event EventHandler BuildTargetChangedEvent;

		/// <summary>
		/// Handles when the build target changes..
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("SetListBuildTarget")]
		private void BuildTargetChanged(object sender, EventArgs args)
		{
			if (BuildTargetChangedEvent != null)
				BuildTargetChangedEvent(sender, args);
		}

		public SetListHandle BuildTargetList
		{
			get { return buildingTargetList.Value; }
			set { buildingTargetList.Value = value; }
		}

		#endregion Build Target Properties

		#region Selected Track Handling - OK
		/// <summary>
		/// Gets or sets the selection of Tracks.
		/// </summary>
		/// <value>
		/// The selected Tracks.
		/// </value>
		public HandleSelection<TrackHandle> SelectedTracks
		{
			get { return selectedTracks.Value; }
			protected set { selectedTracks.Value = value; }
		}


		/// <summary>
		/// Handles the SelectedTracks changed event of the selection control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("SelectedTracks")]
		private void OnSelectedTracksChanged(object sender, EventArgs args)
		{
			var e = args as ActionParameterChangedEventArgs;
			// The handler is detached from the old selection so that a replaced selection no
			// longer drives ContextTrack. A null on either side is tolerated, as when Dispose
			// clears the property.
			if (e.OldValue != null)
			{
				((HandleSelection<TrackHandle>) e.OldValue).ContextHandleChanged -= selectedTracks_ContextHandleChanged;
			}
			if (e.NewValue != null)
				((HandleSelection<TrackHandle>) e.NewValue).ContextHandleChanged += selectedTracks_ContextHandleChanged;
		}

		/// <summary>
		/// Handles the ContextHandleChanged event of the selectedTracks control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void selectedTracks_ContextHandleChanged(object sender, EventArgs e)
		{
			ContextTrack = SelectedTracks.ContextHandle;
		}

		/// <summary>
		/// Gets or sets the context Track.
		/// </summary>
		/// <value>
		/// The context handle.
		/// </value>
		public TrackHandle ContextTrack
		{
			get { return contextTrack.Value; }
			set { contextTrack.Value = value; }
		}

		#region Track Selection Actions
		
		/// <summary>
		/// Selects the track.
		/// </summary>
		/// <param name="handle">The handle.</param>
		[MenuActionAttribute("SelectTrack", typeof(ItemHandleHandler))]
		public void SelectTrack(Handle handle)
		{
			var trackHandle = handle as TrackHandle;
			if (trackHandle != null)
			{
				SelectedTracks.StartNew = true;
				SelectedTracks.Add(trackHandle);
			}
		}

		/// <summary>
		/// Selects the tracks.
		/// </summary>
		/// <param name="handles">The handles.</param>
		[MenuActionAttribute("SelectTracks", typeof(HandleRangeHandler))]
		public void SelectTracks(IEnumerable<Handle> handles)
		{
			SelectedTracks.StartNew = true;
			// Handles that are not TrackHandle become null in the sequence passed to Add.
			SelectedTracks.Add(handles.Select(handle => handle as TrackHandle));
		}
		
		#endregion Track Selection Actions

		[MenuActionAttribute("ClearSelectedTracks", typeof(VoidHandler))]
		public void ClearSelectedTracks()
		{
			SelectedTracks.Clear();
		}

		#endregion Selected Track Handling

		#region Active Track Handling - OK

		public TrackHandle ActiveTrack
		{
			get { return activeTrack.Value; }
			set { activeTrack.Value = value; }
		}

		/// <summary>
		/// Handles when the active track is changed.
		/// This method sets the track{ }s Active property.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="a">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("ActiveTrack")]
		protected void ActiveTrackChanged(object sender, EventArgs a)
		{
			var e = a as ActionParameterChangedEventArgs;
			// The previous track's Active flag is cleared before the new one is handled.
			var oldTrackHandle = e.OldValue as TrackHandle;
			if (oldTrackHandle != null)
				oldTrackHandle.Active = false;
			var newTrackHandle = e.NewValue as TrackHandle;
			if (newTrackHandle != null)
			{
				SelectTrack(newTrackHandle);
				// Only a non-Owner change derives ActiveSetList from the track's SetListId. An
				// Owner change (from Load) only sets the Active flag, and FireTrack sets that flag
				// itself before assigning ActiveTrack.
				if (e.Author != MenuPropertyAuthorCredentials.Owner)
				{
					TrackStateInfo ts = newTrackHandle.Info;
					if (ts != null && ts.TrackInfo != null)
					{
						ActiveSetList = GetSetListHandle(newTrackHandle.Info.TrackInfo.SetListId);
					}
				}
				else
				{
					newTrackHandle.Active = true;
				}
			}
			else
			{
				// Clearing the active track also clears the active set list.
				ActiveSetList = null;
			}
		}
		#endregion Active Track Handling

		
		/// <summary>
		/// Gets or sets the selected workspace.
		/// </summary>
		/// <value>The selected workspace.</value>
		public WorkspaceHandle SelectedWorkspace
		{
			get { return selectedworkspace.Value; }
			set { selectedworkspace.Value = value; }
		}

		/// <summary>
		/// Highlights the source cues.
		/// </summary>
		[MenuActionAttribute("HighlightSourceTracks", typeof (VoidHandler))]
		public void HighlightSourceCues()
		{
			Handles.HighlightHandles(SelectedTracks.Cast<Handle>());
		}

		#region Selected Macro Handling - OK
		/// <summary>
		/// Gets or sets the selected Macros.
		/// </summary>
		/// <value>
		/// The selected macros.
		/// </value>
		public HandleSelection<Handle> SelectedMacros
		{
			get { return selectedMacros.Value; }
			protected set { selectedMacros.Value = value; }
		}


		/// <summary>
		/// Clears the selected macros.
		/// </summary>
		[MenuActionAttribute("ClearSelectedMacros", typeof(VoidHandler))]
		public void ClearSelectedMacros()
		{
			Handles.ClearHighlights(SelectedMacros);
			SelectedMacros.Clear();
		}
		
		/// <summary>
		/// Selects the macros.
		/// </summary>
		/// <param name="handles">The handles.</param>
		[MenuActionAttribute("SelectMacros", typeof(HandleRangeHandler))]
		public void SelectMacros(IEnumerable<Handle> handles)
		{
			SelectedMacros.StartNew = true;
			SelectedMacros.Add(handles.Select(handle => handle));
		}


		/// <summary>
		/// Highlights the source handles.
		/// </summary>
		[MenuActionAttribute("HighlightSourceMacros", typeof (VoidHandler))]
		public void HighlightSourceMacros()
		{
			Handles.HighlightHandles(SelectedMacros);
		}
		#endregion Selected Macro Handling
		
		/// <summary>
		/// Copies the track properties.
		/// </summary>
		/// <param name="destinationHandle">The destination handle.</param>
		/// <param name="copyLegend">The value indicating whether the legend is also copied.</param>
		[MenuActionAttribute("CopyTrackProperties", "Copy track properties")]
		public void CopyTrackProperties(Handle destinationHandle, bool copyLegend)
		{
			AcwTransactionToken token = Session.CreateToken();

			// Find out what things to copy from the selected handles
			var sourceHandles = Handles.GetSourceHandles();
			var sourceMacroIds = new List<int>();
			// -1 means no workspace among the sources. If several workspaces are selected, the
			// last one iterated wins.
			int workspaceId = -1;
			foreach (Handle handle in sourceHandles)
			{
				if (handle is MacroHandle)
				{
					MacroStateInfo macroInfo = handle.Info as MacroStateInfo;
					sourceMacroIds.Add(macroInfo.TitanId);
				}
				
				else if (handle is WorkspaceHandle)
				{
					workspaceId = (handle as WorkspaceHandle).TitanId;
				}
				else if (handle is MacroLibraryHandle)
				{
					MacroLibraryHandle link = (MacroLibraryHandle)handle;
					// A library macro is copied into a new user macro, and that copy's id is what
					// gets linked.
					sourceMacroIds.Add(AddMacroLinkFromId(token, link.MacroId));
				}
				
				else
				{
					// Any MacroLibraryHandle met earlier in the loop has already been copied under
					// this token when this throws.
					throw new ArgumentException(string.Format("Invalid Handle: Can not copy {0} Handle", handle));
				}
			}
			var destination = destinationHandle as TrackHandle;
			// The destination's existing macros are appended so the snapshot keeps them beside the
			// copied ones. A macro present in both is listed twice.
			sourceMacroIds.AddRange(destination.Info.TrackInfo.MacroIds); // Macros in the destination
			SetList.RecordSnapshot(token, destination.TitanId, workspaceId, -1, sourceMacroIds);
		}

		/// <summary>
		/// Moves the track properties.
		/// </summary>
		/// <param name="sourceTrackHandle">The source track handle.</param>
		/// <param name="destinationHandle">The destination track handle.</param>
		/// <param name="copyLegend">The value indicating whether the legend is also copied.</param>
		[MenuActionAttribute("MoveTrackProperties", "Move track properties")]
		public void MoveTrackProperties(TrackHandle sourceTrackHandle, Handle destinationHandle, bool copyLegend)
		{
			AcwTransactionToken token = Session.CreateToken();

			var destination = destinationHandle as TrackHandle;
			if (destination == null)
			{
				throw new ArgumentException("Destination is unselected");
			}

			var sourceHandles = Handles.GetSourceHandles();
			var sourceMacroIds = new List<int>();
			foreach (Handle handle in sourceHandles)
			{
				if (handle is MacroHandle)
				{
					MacroHandle macroHandle = (MacroHandle) handle;
					sourceMacroIds.Add(macroHandle.Info.TitanId);
				}
				else if (handle is WorkspaceHandle)
				{
					WorkspaceHandle libHandle = (WorkspaceHandle) handle;
					// Workspace ids go into the same list as the macro ids. Handles of any other
					// type are ignored here, unlike in CopyTrackProperties, which throws.
					sourceMacroIds.Add(libHandle.TitanId);
				}
			}
			SetList.MoveTrackProperty(token, sourceTrackHandle.TrackId, destination.TrackId, sourceMacroIds);
		}
			
		/// <summary>
		/// Copy macro properties from a track to the selected pools track.
		/// </summary>
		/// <param name="Selectedhandles">The currently selected handle group.</param>
		public void CopyMacroFromTrack(IList<Handle> Selectedhandles)
		{
			Provider.FireEvent("SetList.CopyTrackProperties", 
				new ActionParameter("selectedHandles", Selectedhandles));
		}

		#region Selected SetList Handling

		/// <summary>
		/// Gets or sets the selection of set lists.
		/// </summary>
		/// <value>
		/// The selected set lists.
		/// </value>
		public HandleSelection<SetListHandle> SelectedSetLists
		{
			get { return selectedSetLists.Value; }
			protected set { selectedSetLists.Value = value; }
		}

		/// <summary>
		/// Handles the SelectedSetListsChanged event of the selectedSetLists control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("SelectedSetLists")]
		private void OnSelectedSetListsChanged(object sender, EventArgs args)
		{
			var e = args as ActionParameterChangedEventArgs;
			// This is the same detach and attach rule as for SelectedTracks, here feeding
			// ContextSetList.
			if (e.OldValue != null)
				((HandleSelection<SetListHandle>)e.OldValue).ContextHandleChanged -= selectedSetLists_ContextHandleChanged;
			if (e.NewValue != null)
				((HandleSelection<SetListHandle>)e.NewValue).ContextHandleChanged += selectedSetLists_ContextHandleChanged;
		}

		/// <summary>
		/// Handles the ContextHandleChanged event of the selectedSetLists control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void selectedSetLists_ContextHandleChanged(object sender, EventArgs e)
		{
			ContextSetList = SelectedSetLists.ContextHandle;
		}

		/// <summary>
		/// Gets or sets the context Set List.
		/// </summary>
		/// <value>
		/// The context Set List.
		/// </value>
		public SetListHandle ContextSetList
		{
			get { return contextSetList.Value; }
			set { contextSetList.Value = value; }
		}

		/// <summary>
		/// Handles when the context SetList is changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="a">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("ContextSetList")]
		protected void ContextSetListChanged(object sender, EventArgs a)
		{
			var args = a as ActionParameterChangedEventArgs;
			if (args.NewValue == null)
			{
				SelectedTracks.Clear();
				return;
			}

			var handle = args.NewValue as SetListHandle;
			SetListStateInfo setListInfo  = handle.Info;
			// Selected tracks survive a context set list change only if every one belongs to the
			// new list; a single foreign track clears the whole selection. A null context always
			// clears them.
			if(setListInfo != null && setListInfo.SetListInfo != null)
				if( SelectedTracks.Any(h => !setListInfo.SetListInfo.TrackList.Contains(h.TitanId) ) )
					SelectedTracks.Clear();
		}
		
		#region SetList Selection Actions

		[MenuActionAttribute("SelectSetList", typeof(ItemHandleHandler))]
		public void SelectSetList(Handle handle)
		{
			var handleInstance = handle as SetListHandle;
			if (handleInstance != null)
			{
				SelectedSetLists.StartNew = true;
				SelectedSetLists.Add(handleInstance);
			}
		}

		#endregion SetList Selection Actions
		#endregion Selected SetList Handling

		#region Active SetList Handling
		/// <summary>
		/// Gets or sets the active set list.
		/// </summary>
		/// <value>
		/// The active set list.
		/// </value>
		public SetListHandle ActiveSetList
		{
			get { return activeSetList.Value; }
			set { activeSetList.Value = value; }
		}

		/// <summary>
		/// Handles when the active SetList is changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="a">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("ActiveSetList")]
		protected void ActiveSetListChanged(object sender, EventArgs a)
		{
			var args = a as ActionParameterChangedEventArgs;

			// The old set list loses its Active flag before the new one gains it, so at most one
			// is flagged through this property.
			var oldValue = args.OldValue as SetListHandle;
			if (oldValue != null)
				oldValue.Active = false;

			var newValue = args.NewValue as SetListHandle;
			if (newValue != null)
			{
				newValue.Active = true;
				SelectSetList(newValue);
			}
		}
		#endregion SetList Selection Actions
		
		/// <summary>
		/// Creates a new SetList if None is selected.
		/// </summary>
		[MenuActionAttribute("EnsureSetListSelected", "Create New Set List")]
		public void EnsureSetListSelected()
		{
			if (ContextSetList == null)
			{
				// Selecting the first existing set list updates ContextSetList through the
				// selection's ContextHandleChanged. A new list is created only when there is none,
				// since SelectSetList ignores null.
				SelectSetList(setListInfoController.GetAllHandles(typeof(SetListHandle), true).FirstOrDefault());
				if (ContextSetList == null)
				{
					NewSetList(string.Empty);
				}
			}
		}


		[MenuActionAttribute("AddMacroLink", "Add Macro")]
		public void AddMacroLink(Handle handle)
		{
			MacroHandle macroHandle = handle as MacroHandle;
			if (macroHandle == null)
			{
				return;
			}
			var macroIds = new List<int>() { macroHandle.TitanId }; 
			for (int i = 0; i < SelectedTracks.Count; i++)
			{
				int trackId = SelectedTracks.ElementAt(i).TrackId;
				// Each track's macro link is sent with its own token.
				SetList.AddMacros(Session.CreateToken(), trackId, macroIds);
			}
		}

		#region SetList - Functions - OK

		/// <summary>
		/// Adds a Track to the specified page on the currently selected SetList
		/// </summary>
		/// <param name="setList">The List ID</param>
		/// <param name="page">The Page ID</param>
		/// <param name="trackName">The name of the new Track</param>
		[MenuActionAttribute("AddTrack", "Add track to set list")]
		public void AddTrack(SetListHandle setList, int page, string trackName)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			AddTrack(token, setList, page,trackName);
		}

		private void AddTrack(AcwTransactionToken token, SetListHandle setList, int page,string trackName = null)
		{
			if (SetList != null)
			{
				// A missing set list or one with SetListId below 1 causes a new set list to be
				// created and selected first. The new track is then selected.
				if (setList == null || setList.SetListId < 1)
				{
					setList = CreateSetList(token,string.Empty);
					SelectSetList(setList);
				}
				int trackId = SetList.AddTrack(token,setList.TitanId,trackName,page);
				SelectTrack(trackInfoController.GetHandleFromId(trackId));
			}
		}

		[MenuActionAttribute("SuggestTrackLegend", typeof(SetListHandleHandler))]
		public string SuggestTrackLegend(SetListHandle setList)
		{
			int trackCount = 0;
			if (setList != null && setList.Info != null && setList.Info.SetListInfo != null )
			{
				trackCount = setList.Info.SetListInfo.TrackList.Count;
			}
			// The legend is one past the current track count. Example: 4 tracks give "Track 5",
			// and a list with no info gives "Track 1".
			return string.Format("Track {0}", trackCount + 1);
		}

		private delegate string SetListHandleHandler(SetListHandle setList);

		private List<int> GetTrackIds(int setListId) // LEGACY Compatibility functions
		{
			SetListStateInfo ss = setListInfoController.GetSetListInfo(setListId);
			if (ss != null && ss.SetListInfo != null)
			{
				return ss.SetListInfo.TrackList;
			}
			return null;
		}


		#region Track Actions
		/// <summary>
		/// Updates the name of the Track.
		/// </summary>
		/// <param name="trackId">The Track Identifier.</param>
		/// <param name="trackName">New name of the Track.</param>
		[MenuActionAttribute("UpdateName", "Update Track Name")]
		public void UpdateName(int trackId, string trackName)
		{
			if (SetList != null)
			{
				SetList.UpdateTrackName(Session.CreateToken(), trackId, trackName);
			}
		}

		/// <summary>
		/// Used by the Interface Buttons to create a new Setlist and make it the default Setlist
		/// </summary>
		/// <param name="newSetListName">The name of the new Setlist</param>
		[MenuActionAttribute("NewSetList", "Create New Set List")]
		public void NewSetList(string newSetListName)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			if (SetList != null)
			{
				SetListHandle setList = CreateSetList(token, newSetListName);
				SelectSetList(setList);
			}
		}

		/// <summary>
		/// Creates a new setlist.
		/// </summary>
		/// <param name="newSetListName">New name of the set list.</param>
		[MenuActionAttribute("CreateSetList", "Create New Set List")]
		public SetListHandle CreateSetList(string newSetListName)
		{
			var token = Session.CreateToken();
			return CreateSetList(token,newSetListName);
		}

		public SetListHandle CreateSetList(AcwTransactionToken token,string newSetListName)
		{
			if (string.IsNullOrWhiteSpace(newSetListName))
			{
				// Default names count existing set lists. Example: with 2 lists the new one is
				// "Set List 3".
				newSetListName = "Set List " + (setListInfoController.GetSetListCount() + 1);
			}

			AcwSetListInformation info = SetList.Create(token, newSetListName);
			return GetSetListHandle(info.Id);
		}

		[MenuActionAttribute("AddNote", "Add Note to track")]
		public void AddNote(IEnumerable<TrackHandle> tracks, string note)
		{
			if (SetList != null)
				AddNote(Session.CreateScriptToken(),tracks, note);
		}
		private void AddNote(AcwTransactionToken token,IEnumerable<TrackHandle> tracks, string note)
		{
			foreach (int trackId in tracks.Select(t => t.TrackId))
			{
				SetList.AddNote(token, trackId, note);
			}
		}

		[MenuActionAttribute("RemoveNotes", "Remove Note from track")]
		public void RemoveNotes(IEnumerable<TrackHandle> tracks)
		{
			if (SetList != null)
				RemoveNote(Session.CreateScriptToken(),tracks);
		}
		private void RemoveNote(AcwTransactionToken token,IEnumerable<TrackHandle> tracks)
		{
			foreach (int trackId in tracks.Select(t => t.TrackId))
			{
				SetList.RemoveNotes(token, trackId);
			}
		}

		[MenuActionAttribute("UpdateNotes", "Update notes on track")]
		public void UpdateNotes(IEnumerable<TrackHandle> tracks, string note)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			RemoveNote(token,tracks);
			// The old notes are removed before the new one is added, under one token, so the note
			// replaces rather than joins the existing ones.
			AddNote(token,tracks, note);
		}

		/// <summary>
		/// Removes the macro link from a track.
		/// </summary>
		/// <param name="handleList">Handles.</param>
		[MenuActionAttribute("RemoveMacro", "Remove macros from track")]
		public void RemoveMacro(IEnumerable<Handle> handleList)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			
			List<int> macroIds = new List<int>();
			List<int> defaultMacroIds = new List<int>();

			// Precondition: at least one selected track and one selected set list. Only the first
			// of each is used, and ElementAt throws on an empty selection.
			int trackId = SelectedTracks.ElementAt(0).TrackId;
			int setListId = SelectedSetLists.ElementAt(0).Info.SetListInfo.Id;
			var defaultMacros = SelectedSetLists.ElementAt(0).Info.SetListInfo.Macros;
			foreach (Handle handle in handleList)
			{
				if (handle is MacroHandle )
				{
					var macroHandle = (MacroHandle)handle;
					// A macro that is one of the set list's default macros is removed from the set
					// list's defaults, not from the track.
					if (defaultMacros.Contains(macroHandle.Info.TitanId))
					{
						defaultMacroIds.Add(macroHandle.Info.TitanId);
					}
					else
					{
						macroIds.Add(macroHandle.Info.TitanId);
					}
				}
				else if ((handle is WorkspaceHandle) )
				{
					// This removes the track's workspace once for each WorkspaceHandle in the
					// list.
					SetList.RemoveWorkspace(token, trackId);
				}				
			}
			if (macroIds.Count > 0)
			{
				SetList.RemoveMacros(token, trackId, macroIds);
			}
			if (defaultMacroIds.Count > 0)
			{
				SetList.RemoveDefaultMacros(token,setListId, defaultMacroIds);
			}
		}

		/// <summary>
		/// Checks if list1 contains all handles of list2.
		/// </summary>
		/// <param name="sourcehandles">The sourcehandles.</param>
		/// <param name="selectedHandles">The handles to check for.</param>
		/// <returns>true/false.</returns>
		private bool DoesSelectionMatch(IEnumerable<Handle> sourcehandles, IEnumerable<Handle> selectedHandles)
		{
			// Returns true only when every selected handle is among the source handles; an empty
			// selection always matches.
			foreach( Handle selectedHandle in selectedHandles)
			{
				if(!sourcehandles.Contains(selectedHandle))
				{
					return false;
				}
			}
			return true;
		}

		[MenuActionAttribute("ConfirmRemoveMacro", "Remove macros from track")]
		public void ConfirmRemoveMacro(IEnumerable<Handle> handles, IEnumerable<Handle> selectedHandles)
		{
			if (DoesSelectionMatch(handles, selectedHandles))
			{
				RemoveMacro(handles);
			}
		}

		/// <summary>
		/// Copies Current State to track
		/// </summary>
		/// <param name="tracks">The tracks.</param>
		/// <param name="pageId">The page.</param>
		/// <param name="recordWorkspace">Whether a workspace is recorded.</param>
		/// <param name="recordPage">Whether the page is recorded.</param>
		[MenuActionAttribute("RecordSnapshot", "Record Snap shot on to track")]
		public void RecordSnapshot(IEnumerable<TrackHandle> tracks, int pageId, bool recordWorkspace, bool recordPage)
		{
			// This in-use check looks at SelectedTracks, while the loop below records onto the
			// tracks argument.
			if (recordWorkspace)
			{
				if (SelectedTracks.Where(track => track.Info.TrackInfo.WorkspaceId > 0).Count() > 0)
				{
					throw new ObvolinTrackWorkspaceInUseException("Workspace Already Exists On Track");
				}
			}

			AcwTransactionToken token = Session.CreateScriptToken();

			// -1 is passed when the page is not recorded, and likewise workspaceId stays -1 when
			// no workspace is recorded. The page value is the same for every track.
			int pageNumber = -1;
			foreach (TrackHandle handle in tracks)
			{
				int workspaceId = -1;
				TrackStateInfo trackInfo = trackInfoController.GetTrack(handle.TitanId);
				if (recordWorkspace)
				{
					// The track's old workspace is deleted only when no other track in the same
					// set list shares it. A new workspace is then created for each track, so
					// tracks recorded together do not share one.
					if (!IsWorkspaceUsedInOtherTracks(trackInfo.TrackInfo.SetListId, trackInfo.TrackInfo))
					{
						Vdu.DeleteWorkspace(trackInfo.TrackInfo.WorkspaceId);
					}
					workspaceId = Vdu.CreateWorkspace(AcwUserNumber.Empty, string.Empty, 0, false, true);
				}
				if (recordPage)
					pageNumber = pageId;

				if (SetList != null)
					SetList.RecordSnapshot(token, handle.TitanId, workspaceId, pageNumber, null);
			}
		}

	
		
		[MenuActionAttribute("RecordWorkspace", "Record Workspace")]
		public void RecordWorkspace(Handle handle, bool createWorkspace)
		{
			WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
			// A null handle is accepted only with createWorkspace. SelectedWorkspace then stays
			// null and ConfirmWorkspaceAddition creates a new workspace.
			if (workspaceHandle == null && !createWorkspace)
			{
				throw new ArgumentException("Invalid handle, Select Workspace Handle");
			}
			// Assigned before the in-use check, so it stays set when the exception is thrown and
			// ConfirmWorkspaceAddition can still use it afterwards.
			SelectedWorkspace = workspaceHandle;
			if (SelectedTracks.Where(track => track.Info.TrackInfo.WorkspaceId > 0).Count() > 0)
			{
				throw new ObvolinTrackWorkspaceInUseException("Workspace Already Exists On Track");
			}
			else
			{
				ConfirmWorkspaceAddition();
			}
		}

		[MenuActionAttribute("ConfirmWorkspaceRecord", "Record Workspace")]
		public void ConfirmWorkspaceAddition()
		{
			AcwTransactionToken token = Session.CreateScriptToken();

			int workspaceId = 0;

			if (SelectedWorkspace == null)
			{
				workspaceId = Vdu.CreateWorkspace(AcwUserNumber.Empty, string.Empty, 0, false, true);
			}
			else if (SelectedWorkspace.Group == "FactoryContent")
			{
				// FactoryContent workspaces are never linked directly. A copy is made, claimed as
				// an unassigned handle and given the source's properties, and the copy's id is
				// linked.
				workspaceId = Vdu.Manager.CopyWorkspace(SelectedWorkspace.Id,token);
				var workspacehandle = new WorkspaceHandle("Unassigned",0,0,workspaceId);
				Handles.ClaimUnassignedHandle(workspacehandle);
				workspacehandle.CopyProperties(SelectedWorkspace);
			}
			else
			{
				workspaceId = SelectedWorkspace.Id;
			}

			foreach (TrackHandle track in SelectedTracks)
			{
				SetList.AddWorkspace(token, track.TitanId, workspaceId);
			}
			// Cleared after linking, so a later confirm without a new RecordWorkspace creates a
			// fresh workspace.
			SelectedWorkspace = null;
		}

		#endregion Track Action
		
		#region set list handling function api

		[MenuActionAttribute("SelectListHandle", typeof(handleHandler))]
		public void SelectListHandle(Handle setListHandle)
		{
			SetListHandle handle = setListHandle as SetListHandle;
			if (handle != null)
			{
				SelectSetList(handle);
			}
		}

		[MenuActionAttribute("HandleToTrackList", typeof(HandleToHandleListDelegate))]
		public IEnumerable<TrackHandle> HandleToTrackList(Handle handle)
		{
			// Casts without checking, so a handle that is not a TrackHandle throws.
			return ((TrackHandle)handle).ToEnumerable();
		}

		/// <summary>
		/// Determines whether [is track workspace used in other tracks] [the specified setList identifier].
		/// </summary>
		/// <param name="setListId">The setList identifier.</param>
		/// <param name="track">The track.</param>
		/// <returns><c>true</c> if [is track workspace used in other tracks] [the specified setList identifier]; otherwise, <c>false</c>.</returns>
		private bool IsWorkspaceUsedInOtherTracks(int setListId, AcwTrackInformation track)
		{
			bool used = false;
			List<int> trackIds = GetTrackIds(setListId);
			foreach (int trackId in trackIds)
			{
				TrackStateInfo s = trackInfoController.GetTrack(trackId);
				// The track itself is excluded by TrackId, so only another track with the same
				// WorkspaceId counts as sharing it.
				if ((s.TrackInfo.TrackId != track.TrackId) && (s.TrackInfo.WorkspaceId == track.WorkspaceId))
				{
					used = true;
					break;
				}
			}
			return used;
		}

		#endregion set list handling function api

		#region Fire Track API

		/// <summary>
		/// Fires the track.
		/// </summary>
		/// <param name="trackHandle">The track handle.</param>
		[MenuActionAttribute("FireTrack", typeof(ItemHandleHandler))]
		public void FireTrack(Handle trackHandle)
		{
			// Assigned before firing, so a handle that is not a track clears ActiveTrack and,
			// through ActiveTrackChanged, the active set list.
			ActiveTrack = trackHandle as TrackHandle;
			if (ActiveTrack != null)
				FireTrack(ActiveTrack.TrackId);
		}

		private void FireTrack(int trackId)
		{
			// Failures are logged and swallowed. A macro that fails to recall skips the remaining
			// macros and the Active update, while ActiveTrack keeps whatever the caller already
			// assigned.
			try
			{
				TrackStateInfo trackInfo = trackInfoController.GetTrack(trackId);
				if (trackInfo.TrackInfo.WorkspaceId > 0)
				{
					Vdu.ApplyWorkspaceById(trackInfo.TrackInfo.WorkspaceId);
				}

				// Track Page acts on interface pages.
				if (trackInfo.TrackInfo.Page > 0)
				{
					// Track pages are 1-based and group pages 0-based; a Page of 0 or less means
					// the track recalls no page. Example: Page 3 selects index 2 of the
					// "Playbacks" group.
					Vdu.HandleController.SetGroupPage("Playbacks", trackInfo.TrackInfo.Page - 1);
				}

				foreach (int macroTitanId in trackInfo.TrackInfo.MacroIds)
				{
					Handle userMacroHandle = userMacros.GetHandleFromId(macroTitanId);
					UserMacros.RecallMacro(userMacroHandle);
				}
				var trackHandle = trackInfoController.GetHandleFromId(trackId) as TrackHandle;
				if(trackHandle != null)
					trackHandle.Active = true;
				ActiveTrack = trackHandle;
			}
			catch (Exception exc)
			{
				ExceptionManager.LogException(exc, TraceEventType.Error);
			}
		}

		#endregion
		
		[MenuActionAttribute("AddMacroLibary", "Add Macro To Track")]
		public void AddMacroLibary(MacroLibraryHandle macroLibraryHandle)
		{
			string macroId = macroLibraryHandle.MacroId;
			AcwTransactionToken token = Session.CreateScriptToken();
			// The library macro is copied once, and that single copy is linked to every selected
			// track.
			var macroIds = new List<int>() { AddMacroLinkFromId(token,macroId) };
			if (SetList != null)
			{
				foreach (TrackHandle track in SelectedTracks)
				{
					SetList.AddMacros(token, track.TrackId, macroIds);
				}
			}
			
		}

		[MenuActionAttribute("AddLinkFromId", "Add Macro To Track")]
		public void AddLinkFromId(string macroId)
		{
			AcwTransactionToken token = Session.CreateScriptToken();

			var macroIds = new List<int>() { AddMacroLinkFromId(token, macroId) };
			if (SetList != null)
			{
				foreach (TrackHandle track in SelectedTracks)
				{
					SetList.AddMacros(token, track.TrackId, macroIds);
				}
			}

		}

		[MenuActionAttribute("AddMacroToSetList", "Add Macro To Set List")]
		public void AddMacroToSetList(string macroId)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			var macroIds = new List<int>() { AddMacroLinkFromId(token, macroId) };
			if (SetList != null)
			{
				foreach (SetListHandle setList in SelectedSetLists)
				{
					SetList.AddDefaultMacros(token, setList.TitanId, macroIds);
				}
			}
		}

		[MenuActionAttribute("AddMacroHandleToSetList", "Add Macro To Set List")]
		public void AddMacroHandleToSetList(Handle handle)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			MacroHandle macroHandle = handle as MacroHandle;
			if (macroHandle == null)
			{
				return;
			}
			var macroIds = new List<int>() { macroHandle.TitanId };
			if (SetList != null)
			{
				foreach (SetListHandle setList in SelectedSetLists)
				{
					SetList.AddDefaultMacros(token, setList.TitanId, macroIds);
				}
			}
		}

		[MenuActionAttribute("AddMacroLibraryToSetList", "Add Macro To Set List")]
		public void AddMacroLibraryToSetList(MacroLibraryHandle macroLibraryHandle)
		{
			string macroId = macroLibraryHandle.MacroId;
			AcwTransactionToken token = Session.CreateScriptToken();
			var macroIds = new List<int>() { AddMacroLinkFromId(token, macroId) };
			if (SetList != null)
			{
				foreach (SetListHandle setList in SelectedSetLists)
				{
					SetList.AddDefaultMacros(token, setList.TitanId, macroIds);
				}
			}
		}
		private int AddMacroLinkFromId(AcwTransactionToken token, string macroId)
		{
			int newMacroId = 0;
			Handle macroLibraryHandle = UserMacros.GetMacroHandleFromId(macroId);
			if (macroLibraryHandle is MacroLibraryHandle)
			{
				// The macro id must resolve to a MacroLibraryHandle or a MacroHandle. A library
				// macro is copied into the "Unassigned" group and the copy's new id returned; a
				// user macro's own id is returned unchanged.
				UserMacros.CopyMacroLibrary(token, macroLibraryHandle, "Unassigned", 1, 1, true, out newMacroId);
			}
			else
			{
				newMacroId = (macroLibraryHandle as MacroHandle).Info.TitanId;
			}
			return newMacroId;
		}

		/// <summary>
		/// Parks the tracks.
		/// </summary>
		/// <param name="tracks">The tracks.</param>
		[MenuActionAttribute("ParkTracks", "Park track")]
		public void ParkTracks(IEnumerable<TrackHandle> tracks)
		{
			if (SetList != null)
			{
				foreach (int trackId in tracks.Select(t => t.TitanId))
				{
					// Each track is parked with a separate token.
					SetList.ParkTrack(Session.CreateToken(), 0, trackId);
				}
			}
		}

		/// <summary>
		/// Unparks the tracks.
		/// </summary>
		/// <param name="tracks">The tracks.</param>
		[MenuActionAttribute("UnparkTracks", "Unpark track")]
		public void UnparkTracks(IEnumerable<TrackHandle> tracks)
		{
			if (SetList != null)
			{
				foreach (int trackId in tracks.Select(t => t.TitanId))
				{
					SetList.UnParkTrack(Session.CreateToken(), trackId);
				}
			}
		}

		#endregion SetList - Functions - OK

		/// <summary>
		/// Gets or sets the VDU Controller.
		/// </summary>
		/// <value>
		/// The VDU Controller.
		/// </value>
		public VduController Vdu
		{
			get { return vdu; }
			set
			{
				vdu = value;
			}
		}

		/// <summary>
		/// Gets or sets the User Macro Controller.
		/// </summary>
		/// <value>The macro controller</value>
		public UserMacroController UserMacros
		{
			get { return userMacros; }
			set
			{
				userMacros = value;
			}
		}

		/// <summary>
		/// Gets or sets the icon controller.
		/// </summary>
		/// <value>The Icon controller.</value>
		public IconController IconController { get; set; }

		/// <summary>
		/// Gets or sets the program handle controller which controlls all the handles (sets, pages and other controls)
		/// </summary>
		/// <value>The Handle controller.</value>
		public HandleController Handles
		{
			get { return handles; }
			set
			{
				// The HandleReleased subscription moves with the value, so a replaced controller
				// no longer reaches this instance.
				if (handles != null)
					handles.HandleReleased -= handles_HandleReleased;
				handles = value;
				// The info controllers share this handle controller. That is why they are created
				// first in the constructor, before Handles is assigned.
				trackInfoController.Handles = value;
				setListInfoController.Handles = value;
				if (handles != null)
					handles.HandleReleased += handles_HandleReleased;
			}
		}

		/// <summary>
		/// Handles the HandleReleased event of the handles control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Weltezo.Titan.Controllers.Handles.HandleReleasedEventArgs"/> instance containing the event data.</param>
		private void handles_HandleReleased(object sender, HandleReleasedEventArgs e)
		{
			if (e.Handle is SetListHandle)
			{
				// Released set lists leave the selection. SetListsChanged is raised for every
				// released set list, selected or not.
				if (SelectedSetLists.Contains(e.Handle as SetListHandle))
					SelectedSetLists.Remove((SetListHandle)e.Handle);
				OnSetListsChanged();
			}
		}
		/// <summary>
		/// Gets or sets the DataSource.
		/// </summary>
		/// <value>
		/// The Data Source.
		/// </value>
		public ITitanSession Session
		{
			get { return session; }
			set
			{
				if (session != null)
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}
				session = value;
				if (session != null)
				{
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}

				// Child controllers are given the same session. The constructor adds them before
				// assigning Session so that they receive it.
				foreach (var cItem in childControllers)
				{
					if (cItem is ITitanController)
					{
						(cItem as ITitanController).Session = value;
					}
				}
			}
		}

		public virtual ISetList SetList
		{
			// Null while disconnected. The client is created on Connected and dropped on
			// Disconnected, which is why actions test SetList before use.
			get { return ((setListClient != null) ? setListClient.Client : null); }
		}

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			setListClient = Session.GetClient<ISetList>();
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			setListClient = null;
		}

		#region Load / Save - OK

		/// <summary>
		/// Gets the name of the XML node.
		/// </summary>
		/// <value>The name of the XML node.</value>
		public override string XmlNodeName
		{
			get { return "setListController"; }
		}

		/// <summary>
		/// Loads the node.
		/// </summary>
		/// <param name="node">The node.</param>
		public override void Load(XmlNode node,out bool titanUpdated )
		{
			titanUpdated = false;
			XmlNode n;
			if ((n = node.SelectSingleNode("@activeSetList")) != null)
			{
				// ActiveSetListChanged also marks the set list Active and selects it.
				ActiveSetList = GetSetListHandle(int.Parse(n.Value));
			}
			if ((n = node.SelectSingleNode("@activeTrack")) != null)
			{
				// The active track is restored with Owner credentials, so ActiveTrackChanged marks
				// the track Active instead of deriving ActiveSetList from the track's info. The
				// set list is therefore restored separately, from its own attribute above.
				activeTrack.SetValue(GetTrackHandle(int.Parse(n.Value)),MenuPropertyAuthorCredentials.Owner);
			}
			if ((n = node.SelectSingleNode("@bindToPages")) != null)
			{
				// This is applied after ActiveSetList is restored. OnBindPagesToSetListChanged
				// fires a track only while ActiveSetList is null, so a show saved with an active
				// set list does not jump to the first track on load.
				BindPagesToSetList = bool.Parse(n.Value);
			}
		}

		/// <summary>
		/// Saves the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNodeName);
			if (ActiveSetList != null)
			{
				// Ids are saved, and Load resolves them back to handles through the info
				// controllers.
				writer.WriteAttributeString("activeSetList", ActiveSetList.SetListId.ToString());
			}
			if (ActiveTrack != null)
			{
				writer.WriteAttributeString("activeTrack", ActiveTrack.TrackId.ToString());
			}
			// Always written. bool.ToString gives "True" or "False", which bool.Parse in Load
			// accepts.
			writer.WriteAttributeString("bindToPages", BindPagesToSetList.ToString());
			writer.WriteEndElement();
		}

		#endregion Load / Save

		#region IDisposable Members - OK

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>True</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		public override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && !disposed)
				{
					// Assigning null lets the SelectedTracks change handler detach from the old
					// selection's ContextHandleChanged.
					SelectedTracks = null;
				}
			}
			finally
			{
				// Runs even if clearing the selection throws, so the instance is always marked
				// disposed and the base still disposes.
				disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion IDisposable Members

		#region Misc - OK

		public SetListHandle GetSetListHandle(int setListId)
		{
			return setListInfoController.GetHandle(setListId);
		}
		public TrackHandle GetTrackHandle(int trackId)
		{
			return trackInfoController.GetHandle(trackId);
		}

		public List<TrackHandle> GetSetListTracks(SetListHandle setListHandle)
		{
			// Never returns null. Track ids whose handle cannot be resolved are dropped, and a
			// null set list gives an empty list.
			if (setListHandle != null)
			{
				SetListStateInfo temp = setListInfoController.GetSetListInfo(setListHandle);
				if (temp != null && temp.SetListInfo != null)
					return temp.SetListInfo.TrackList.Select(trackId => GetTrackHandle(trackId)).Where(h => h != null).ToList();
			}
			return new List<TrackHandle>();
		}

		public IEnumerable<SetListHandle> GetAllSetLists()
		{
			return setListInfoController.GetAllHandles(typeof(SetListHandle), true).Cast<SetListHandle>();
		}



		#endregion Misc

		#region Events and Invokers - OK
		/// <summary>
		/// Occurs when the SetLists change.
		/// </summary>
		public event EventHandler SetListsChanged;

		/// <summary>
		/// Invokes the SetListsChanged event.
		/// </summary>
		protected void OnSetListsChanged()
		{
			if (SetListsChanged != null)
			{
				SetListsChanged(this, EventArgs.Empty);
			}
		}

		#endregion Events and Invokers

		#region Bind to Pages - OK
		#region Bind to Pages - Properties - OK
		/// <summary>
		/// Gets or sets a value indicating whether [bind pages to set list].
		/// </summary>
		/// <value>
		/// <c>true</c> if [bind pages to set list]; otherwise, <c>false</c>.
		/// </value>
		public bool BindPagesToSetList
		{
			get { return bindPagesToSetList.Value; }
			set { bindPagesToSetList.Value = value; }
		}

		/// <summary>
		/// Called when [bind pages to set list changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChangedAttribute("BindPagesToSetList")]
		private void OnBindPagesToSetListChanged(object sender, EventArgs args)
		{
			// Only switching binding on acts; switching it off leaves the active set list and
			// track as they are.
			if ((bool)((args as ActionParameterChangedEventArgs).NewValue))
			{
				if (ActiveSetList == null)
				{
					SetListHandle firstHandle = setListInfoController.GetAllHandles(typeof(SetListHandle), true).FirstOrDefault() as SetListHandle;
					if (firstHandle != null)
					{
						// Only the first set list in the handle order is used. If it has no
						// tracks, FirstOrDefault yields null, ActiveTrack is cleared and nothing
						// is recalled.
						FireTrack(GetSetListTracks(firstHandle).FirstOrDefault());
					}
				}
			}
		}
		#endregion Bind to Pages Properties - OK

		/// <summary>
		/// Plays the next track.
		/// </summary>
		[MenuActionAttribute("NextTrack", typeof(VoidHandler))]
		public void NextTrack()
		{
			NextTrack(1);
		}

		/// <summary>
		/// Plays the previous track.
		/// </summary>
		[MenuActionAttribute("PreviousTrack", typeof(VoidHandler))]
		public void PreviousTrack()
		{
			NextTrack(-1);
		}

		private void NextTrack(int increment)
		{
			if (ActiveSetList != null)
			{
				SetListStateInfo setListInfo = ActiveSetList.Info;
				if (setListInfo != null)
				{
					int index = -1;
					if (ActiveTrack != null)
					{
						// IndexOf returns -1 when the active track is not in this list. NextTrack
						// then starts at index 0, and PreviousTrack lands on -2 and fires nothing.
						index = setListInfo.SetListInfo.TrackList.IndexOf(ActiveTrack.TitanId);
					}
					index += increment;
					// Parked tracks are stepped over in the direction of travel, and there is no
					// wrap at either end. Example: tracks [10, 11, 12] with 10 active and 11
					// parked: NextTrack fires 12, and a further NextTrack does nothing.
					while (index >= 0 && index < setListInfo.SetListInfo.TrackList.Count && IsTrackParked(setListInfo.SetListInfo.TrackList[index]))
					{
						index += increment;
					}
					// An index outside the list after skipping means no track is fired and the
					// active track is left unchanged.
					if (index >= 0 && index < setListInfo.SetListInfo.TrackList.Count)
					{
						FireTrack(setListInfo.SetListInfo.TrackList[index]);
					}
				}
			}
		}

		#endregion

		#region HandleControllerCallBacks

		#region Handle Operations - Copy Move
		/// <summary>
		/// Used by the Console
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="destinationHandle"></param>
		/// <param name="insertAfter"></param>
		[MenuActionAttribute("CopyMoveTracks", "{0} tracks")]
		public void CopyMoveTracks(HandleController.HandleOperations operation, Handle destinationHandle,
			bool insertAfter, bool copyLegends)
		{
			// Capitalises the operation name for the script description, for example "move"
			// becomes "Move".
			ActionScript.AnnotateContextDescription(new[] {
			string.Concat(operation.ToString()[0].ToString().ToUpper(), operation.ToString().Substring(1)) });
			AcwTransactionToken token = Session.CreateScriptToken();
			CopyMoveTracks(token,operation, destinationHandle, insertAfter, copyLegends);
		}
		public void CopyMoveTracks(AcwTransactionToken token,HandleController.HandleOperations operation, Handle destinationHandle,
			bool insertAfter, bool copyLegends)
		{
			if (operation == HandleController.HandleOperations.copy || operation == HandleController.HandleOperations.move)
			{
				int sourceSetListId = -1;
				// The source set list comes from the context track's set list, falling back to the
				// context set list. With neither, the call does nothing and raises no error.
				if (CopyMoveTrackSelection.ContextHandle != null
					&& CopyMoveTrackSelection.ContextHandle.Info != null)
				{
					sourceSetListId = CopyMoveTrackSelection.ContextHandle.Info.TrackInfo.SetListId;
				}
				else if (ContextSetList != null)
				{
					sourceSetListId = ContextSetList.TitanId;
				}

				if (sourceSetListId != -1)
				{
					if (destinationHandle is TrackHandle)
					{
						TrackHandle dest = (TrackHandle)destinationHandle;
						int destSetListId = -1;
						if (dest.Info != null)
						{
							destSetListId = dest.Info.TrackInfo.SetListId;
						}
						else
						{
							// A destination track without Info is treated as lying in the source
							// set list.
							destSetListId = sourceSetListId;
						}
						if (operation == HandleController.HandleOperations.move)
						{
							SetList.MoveTrack(token, sourceSetListId, GetCopyMoveSourceTrackTitanIds(), destSetListId,dest.TitanId, (insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Overwrite));
						}
						else
						{
							SetList.CopyTrack(token, sourceSetListId, GetCopyMoveSourceTrackTitanIds(), destSetListId, dest.TitanId, (insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Overwrite));
						}
					}
					else if (destinationHandle is SetListHandle)
					{
						SetListHandle dest = (SetListHandle)destinationHandle;
						// A set list handle with TitanId -1 stands for a new list. The selected
						// tracks are copied or moved into a freshly created set list under its own
						// script token.
						if (dest.TitanId == -1)
						{
							CreateSetListFromSelectedTracks(operation);
						}
						else
						{
							if (operation == HandleController.HandleOperations.move)
							{
								// -1 as the destination track is used when the drop target is a
								// whole set list.
								SetList.MoveTrack(token, sourceSetListId, GetCopyMoveSourceTrackTitanIds(), dest.TitanId,-1, (insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Overwrite));
							}
							else
							{
								SetList.CopyTrack(token, sourceSetListId, GetCopyMoveSourceTrackTitanIds(), dest.TitanId, -1,(insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Overwrite));
							}
						}
					}
				}
			}
			else
				throw new InvalidOperationException("Invalid handle operation mode for CopyMoveTracks");
		}

		protected HandleSelection<TrackHandle> CopyMoveTrackSelection
		{
			get { return SelectedTracks; }
		}

		private List<int> GetCopyMoveSourceTrackTitanIds()
		{
			// Handles without a positive TitanId are left out of copy and move.
			return CopyMoveTrackSelection.Select(h => h.TitanId).Where(id => id > 0).ToList();
		}

		[MenuActionAttribute("CreateSetListFromSelectedTracks", "Create set list from selected tracks")]
		public void CreateSetListFromSelectedTracks(HandleController.HandleOperations operation)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			// First create a new setlist
			SetListHandle newSetListHandle = CreateSetList(token, string.Empty);

			// Then copy-move the actual tracks
			CopyMoveTracks(token,operation, newSetListHandle, true, true);
			SelectSetList(newSetListHandle);
		}

		[MenuActionAttribute("CreateSetListFromPages", "Create Set List From Pages")]
		public void CreateSetListFromPages(string groupName)
		{
			AcwTransactionToken token = Session.CreateScriptToken();
			HandleGroup group = Handles.Group(groupName);
			SetListHandle newSetListHandle = CreateSetList(token, string.Empty);

			int maxPage = group.GetMaxOccupiedPage();
			// The bound is inclusive so the highest occupied page is included; pages that are
			// absent or have no handles get no track.
			for (int i = 0; i <= maxPage; i++)
			{
				HandleGroupPage page;
				if (group.TryGetHandlePage(i, out page) && page.Handles.Any())
				{
					// The 0-based group page index is stored as a 1-based track page, matching the
					// -1 in FireTrack. Example: occupied pages 0 and 2 give tracks with pages 1
					// and 3.
					AddTrack(token,newSetListHandle,i+1);
				}
			}
			SelectSetList(newSetListHandle);
		}

		#endregion Handle Operations

		#region MenuProvider functions

		[MenuActionAttribute("IsTrackParked", typeof(GetTrackInfoHandler))]
		public void IsTrackParked(TrackHandle track, string propertyId)
		{
			bool trackParked = false;
			if (track != null && track.Info != null)
			{
				trackParked = track.Info.TrackInfo.Parked;
			}
			// The answer is returned through the menu property named by propertyId, not as a
			// return value.
			Provider.SetProperty(propertyId, trackParked);
		}

		public bool IsTrackParked(int trackId)
		{
			TrackStateInfo track = trackInfoController.GetTrack(trackId);
			// A track with no stored info counts as not parked.
			return (track != null && track.TrackInfo != null && track.TrackInfo.Parked);
		}

		private delegate void GetTrackInfoHandler(TrackHandle track, string propertyId);

		[MenuActionAttribute("IsTrackValid", typeof(TrackTestHandler))]
		public bool IsTrackValid(TrackHandle handle)
		{
			// Only handles with a positive TitanId count as valid tracks.
			return (handle != null && handle.TitanId > 0);
		}

		private delegate bool TrackTestHandler(TrackHandle handle);
		#endregion

		#endregion

		protected delegate void HandleOpertationHandler(HandleController.HandleOperations operation);
		public delegate IEnumerable<TrackHandle> HandleToHandleListDelegate(Handle handle);
		public delegate void SetListHandleIntStringHandler(SetListHandle setList,int intValue2,string stringValue);
		public delegate void handleHandler(Handle setListHandle);
	}
}
