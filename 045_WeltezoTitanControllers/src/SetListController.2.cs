/*
 * Keeps the selection and activation state of set lists and their tracks in MenuProperty fields,
 * and turns menu actions into calls on the set list service client that the session supplies when
 * it connects. Change handlers tagged MenuPropertyChanged chain these values together: activating
 * a track selects it and, unless the owner made the change, makes its set list active, which in
 * turn selects that list. Write actions mostly create one script token and pass it to every
 * service call they make. Firing a track applies its workspace, page and macros, and NextTrack and
 * PreviousTrack step through the active set list, skipping parked tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Acw;
using System.ServiceModel;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.SetLists;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller class for SetLists and Tracks
    /// @ingroup ObvolinModel
    /// </summary>
    [MenuProvider("SetList"), CallbackBehavior(UseSynchronizationContext = false)]
    public class SetListController : Controller, ITitanController, IDisposable
    {
        #region Variables
        /// <summary>
        /// Created in the constructor before anything else. It resolves track ids to handles and
        /// TrackStateInfo, and its OnTrackDeleting event clears ContextTrack.
        /// </summary>
        protected TrackInfoController trackInfoController;
        /// <summary>
        /// Resolves set list ids to handles and SetListStateInfo. It also supplies the set list
        /// count that CreateSetList uses to build default names.
        /// </summary>
        protected SetListInfoController setListInfoController;
        InvokeQueue workQueue = new InvokeQueue();

        // SetList
        [MenuProperty("CurrentLegend")]
        private readonly MenuProperty<String> currentLegend = new MenuProperty<String>(String.Empty);

        [MenuProperty("CurrentNote")]
        private readonly MenuProperty<String> currentNote = new MenuProperty<String>(String.Empty);

        [MenuProperty("EditMode")]
        private readonly MenuProperty<Boolean> editMode = new MenuProperty<Boolean>(false);

        /// <summary>
        /// Each change of this property reaches BuildTargetChanged, which passes it on to
        /// BuildTargetChangedEvent subscribers.
        /// </summary>
        [MenuProperty("SetListBuildTarget")]
        private readonly MenuProperty<SetListHandle> buildingTargetList = new MenuProperty<SetListHandle>(null);
        
        /// <summary>
        /// Starts null and is replaced in the constructor. Replacing the selection object, rather
        /// than its contents, is what OnSelectedTracksChanged reacts to when it moves the
        /// ContextHandleChanged subscription.
        /// </summary>
        [MenuProperty("SelectedTracks")]
        private readonly MenuProperty<HandleSelection<TrackHandle>> selectedTracks = new MenuProperty<HandleSelection<TrackHandle>>(null);

        [MenuProperty("ContextTrack")]
        private readonly MenuProperty<TrackHandle> contextTrack = new MenuProperty<TrackHandle>(null);

        /// <summary>
        /// Written through ActiveTrack, or by Load with owner credentials. ActiveTrackChanged
        /// checks the author to decide whether to mark the handle Active or to look up the track's
        /// set list.
        /// </summary>
        [MenuProperty("ActiveTrack")]
        private readonly MenuProperty<TrackHandle> activeTrack = new MenuProperty<TrackHandle>(null);

        [MenuProperty("SelectedWorkspace")]
        private readonly MenuProperty<WorkspaceHandle> selectedworkspace = new MenuProperty<WorkspaceHandle>(null);

        [MenuProperty("SelectedMacros")]
        private readonly MenuProperty<HandleSelection<Handle>> selectedMacros = new MenuProperty<HandleSelection<Handle>>(null);

        /// <summary>
        /// Follows the same pattern as the track selection. Its context handle is mirrored into
        /// ContextSetList.
        /// </summary>
        [MenuProperty("SelectedSetLists")]
        private readonly MenuProperty<HandleSelection<SetListHandle>> selectedSetLists = new MenuProperty<HandleSelection<SetListHandle>>(null);

        [MenuProperty("ContextSetList")]
        private readonly MenuProperty<SetListHandle> contextSetList = new MenuProperty<SetListHandle>(null);

        [MenuProperty("ActiveSetList")]
        private readonly MenuProperty<SetListHandle> activeSetList = new MenuProperty<SetListHandle>(null);

        /// <summary>
        /// Persisted as the bindToPages attribute. Turning it on while no set list is active fires
        /// the first track of the first set list.
        /// </summary>
        [MenuProperty("BindPagesToSetList")]
        private readonly MenuProperty<Boolean> bindPagesToSetList = new MenuProperty<Boolean>(false);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SetListController"/> class.
        /// </summary>
        public SetListController(ITitanSession Session, VduController Vdu, UserMacroController UserMacros, IconController Icon, HandleController Handles)
        {
            // The child controllers must exist before the Handles and Session setters run below,
            // because those setters hand their values straight on to both children.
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
            // The selections must exist before Reset is called, since Reset calls Clear on the
            // track and set list selections.
            SelectedSetLists = new HandleSelection<SetListHandle>();
            SelectedTracks = new HandleSelection<TrackHandle>();
            SelectedMacros = new HandleSelection<Handle>();
            // Leaves the controller with blank legend and note, no active track or set list, empty
            // track and set list selections, and page binding off.
            Reset();
        }
        public override void RegisterInterfaces()
        {
            // These two event names are the ones that RemoveMacroFromTrack and CopyMacroFromTrack
            // fire later.
            Provider.TryRegisterEvent("SetList.DeleteMacro");
            Provider.TryRegisterEvent("SetList.CopyTrackProperties");
            // Registers this object as a menu provider, and also publishes it under the property
            // name "SetList.Controller".
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("SetList.Controller", this);
        }

        private void InitialiseEventHandlers() 
        { 
            // The handler is named for deletion but is attached to OnTrackDeleting. It clears
            // ContextTrack as soon as a track starts being removed.
            trackInfoController.OnTrackDeleting += new EventHandler<Int32>(trackInfoController_TrackDeleted); 
        }
        
        void trackInfoController_TrackDeleted(object sender, Int32 e) 
        { 
            ContextTrack = null; 
        }
        #region Status Legend 


        /// <summary>
        /// Called from Reset. It only blanks the legend and the note; no other state is touched
        /// here.
        /// </summary>
        protected override void RefreshProperties()
        {
            CurrentLegend = string.Empty;
            CurrentNote = string.Empty;
        }

        #endregion

        #region Reset

        public override void Reset()
        {
            // The base reset runs first; this controller's own state is cleared after it.
            base.Reset();
            RefreshProperties();
            ActiveTrack = null;
            ActiveSetList = null;
            // The macro selection is not cleared here, only the track and set list selections.
            SelectedTracks.Clear();
            SelectedSetLists.Clear();
            this.BindPagesToSetList = false;
        }

        #endregion

        #region Show

        public override void InitialiseShow()
        {
            base.InitialiseShow();
        }

        #endregion

        #region Properties

        public string CurrentLegend
        {
            get
            {
                return this.currentLegend.Value;
            }
            set
            {
                this.currentLegend.Value = value;
            }
        }

        public string CurrentNote
        {
            get
            {
                return this.currentNote.Value;
            }
            set
            {
                this.currentNote.Value = value;
            }
        }

        /// <summary>
        /// Only stored here and exposed to menus as "EditMode". Nothing in this class reads it.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return this.editMode.Value;
            }
            set
            {
                this.editMode.Value = value;
            }
        }

        /// <summary>
        /// A plain auto-property rather than a MenuProperty, so a change raises no menu property
        /// notification. Within this class, only SetAllowMacroWorkspaceEdit writes it.
        /// </summary>
        public bool AllowMacroWorkspaceEdit
        {
            get;
            private set;
        }

        #endregion

        #region Build functions
        [MenuAction("SetAllowMacroWorkspaceEdit", typeof(BooleanHandler))]
        public void SetAllowMacroWorkspaceEdit(bool flag)
        {
            this.AllowMacroWorkspaceEdit = flag;
        }
        #endregion

        #region Build Target Events
        /// <summary>
        /// Occurs when [build target changed event].
        /// </summary>
        public event EventHandler BuildTargetChangedEvent;
        /// <summary>
        /// Builds the target changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [MenuPropertyChanged("SetListBuildTarget")]
        void BuildTargetChanged(object sender, EventArgs args)
        {
            // The event is raised only when someone has subscribed.
            if (BuildTargetChangedEvent != null)
            {
                BuildTargetChangedEvent(sender, args);
            }
        }
        #endregion

        /// <summary>
        /// Backed by the "SetListBuildTarget" property, so assigning it notifies
        /// BuildTargetChangedEvent subscribers through BuildTargetChanged.
        /// </summary>
        public SetListHandle BuildTargetList
        {
            get
            {
                return this.buildingTargetList.Value;
            }
            set
            {
                this.buildingTargetList.Value = value;
            }
        }

        /// <summary>
        /// The setter is protected. The constructor and Dispose are the only places in this class
        /// that replace the selection object.
        /// </summary>
        public HandleSelection<TrackHandle> SelectedTracks
        {
            get
            {
                return this.selectedTracks.Value;
            }
            protected set
            {
                this.selectedTracks.Value = value;
            }
        }

        [MenuPropertyChanged("SelectedTracks")]
        void OnSelectedTracksChanged(object sender, EventArgs args)
        {
            // Expects ActionParameterChangedEventArgs that carry the old and new selection
            // objects.
            ActionParameterChangedEventArgs actionargs = args as ActionParameterChangedEventArgs;
            // The old value is null on the first assignment from the constructor. Unsubscribing
            // the old selection means only the current one can drive ContextTrack.
            if (actionargs.OldValue != null)
            {
                ((HandleSelection<TrackHandle>)actionargs.OldValue).ContextHandleChanged -= new EventHandler(selectedTracks_ContextHandleChanged);
            }

            // The new value is null when Dispose clears SelectedTracks, so nothing is subscribed
            // then.
            if (actionargs.NewValue != null)
            {
                ((HandleSelection<TrackHandle>)actionargs.NewValue).ContextHandleChanged += new EventHandler(selectedTracks_ContextHandleChanged);
            }
        }

        void selectedTracks_ContextHandleChanged(object sender, EventArgs e)
        {
            // Copies the selection's context handle into ContextTrack each time the selection
            // reports a change.
            ContextTrack = SelectedTracks.ContextHandle;
        }

        /// <summary>
        /// Set from the selection's context handle, and cleared when trackInfoController raises
        /// OnTrackDeleting.
        /// </summary>
        public TrackHandle ContextTrack
        {
            get
            {
                return this.contextTrack.Value;
            }
            set
            {
                this.contextTrack.Value = value;
            }
        }

        /// <summary>
        /// Selects the given track.
        /// </summary>
        /// <param name="handle">The track handle.</param>
        [MenuAction("SelectTrack", typeof(ItemHandleHandler))]
        public void SelectTrack(Handle handle)
        {
            // Handles that are not tracks are ignored, and the selection is left as it was.
            TrackHandle track = handle as TrackHandle;
            if (track != null)
            {
                SelectedTracks.StartNew = true;
                SelectedTracks.Add(track);
            }
        }

        [MenuAction("SelectTracks", typeof(HandleRangeHandler))]
        public void SelectTracks(IEnumerable<Handle> handles)
        {
            SelectedTracks.StartNew = true;
            // Handles that are not tracks become null entries in the sequence passed to Add,
            // unlike SelectTrack, which drops them before adding.
            SelectedTracks.Add(handles.Select(handle => handle as TrackHandle));
        }

        [MenuAction("ClearSelectedTracks")]
        public void ClearSelectedTracks()
        {
            SelectedTracks.Clear();
        }

        /// <summary>
        /// Assigning this property runs ActiveTrackChanged. FireTrack and Load are its main
        /// writers.
        /// </summary>
        public TrackHandle ActiveTrack
        {
            get
            {
                return this.activeTrack.Value;
            }
            set
            {
                this.activeTrack.Value = value;
            }
        }

        [MenuPropertyChanged("ActiveTrack")]
        protected void ActiveTrackChanged(object sender, EventArgs a)
        {
            ActionParameterChangedEventArgs args = a as ActionParameterChangedEventArgs;
            // The outgoing handle loses its Active flag before the new value is looked at.
            TrackHandle oldTrackHandle = args.OldValue as TrackHandle;
            if (oldTrackHandle != null)
            {
                oldTrackHandle.Active = false;
            }

            TrackHandle newTrackHandle = args.NewValue as TrackHandle;
            if (newTrackHandle != null)
            {
                // A newly active track also becomes the sole track passed to SelectTrack.
                this.SelectTrack(newTrackHandle);
                // A change by anyone but the owner sets the active set list from the track's
                // SetListId. An owner change, as Load makes through activeTrack.SetValue, only
                // marks the handle Active and leaves ActiveSetList alone.
                if (args.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
                {
                    var trackInfo = newTrackHandle.Info;
                    if ((trackInfo != null) && (trackInfo.TrackInfo != null))
                    {
                        ActiveSetList = GetSetListHandle(trackInfo.TrackInfo.SetListId);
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

        /// <summary>
        /// Holds the workspace chosen by RecordWorkspace until ConfirmWorkspaceAddition uses it and
        /// resets it to null. Null there means a new workspace is created.
        /// </summary>
        public WorkspaceHandle SelectedWorkspace
        {
            get 
            {
                return this.selectedworkspace.Value;
            }
            set 
            { 
                this.selectedworkspace.Value = value;
            }
        }

        [MenuAction("HighlightSourceTracks")]
        public void HighlightSourceCues()
        {
            // Cast<Handle> turns the typed track selection into the plain handle sequence that
            // HighlightHandles takes.
            this.Handles.HighlightHandles(this.SelectedTracks.Cast<Handle>());
        }

        /// <summary>
        /// Unlike the track and set list selections, no change handler is wired for this one, so it
        /// has no context property.
        /// </summary>
        public HandleSelection<Handle> SelectedMacros
        {
            get
            {
                return this.selectedMacros.Value;
            }
            protected set
            {
                this.selectedMacros.Value = value;
            }
        }

        [MenuAction("ClearSelectedMacros")]
        public void ClearSelectedMacros()
        {
            // Highlights are removed while the selection still holds its members. Emptying it
            // first would leave nothing to pass to ClearHighlights.
            this.Handles.ClearHighlights(this.SelectedMacros);
            this.SelectedMacros.Clear();
        }

        [MenuAction("SelectMacros", typeof(HandleRangeHandler))]
        public void SelectMacros(IEnumerable<Handle> handles)
        {
            SelectedMacros.StartNew = true;
            // The identity Select passes every handle through unchanged, so handles of any type
            // can enter the macro selection.
            SelectedMacros.Add(handles.Select(handle => handle));
        }

        [MenuAction("HighlightSourceMacros")]
        public void HighlightSourceMacros()
        {
            this.Handles.HighlightHandles(this.SelectedMacros);
        }

        [MenuAction("CopyTrackProperties", "Copy track properties")]
        public void CopyTrackProperties(Handle destinationHandle, bool copyLegend)
        {
            // Collects macro ids from the handles that HandleController reports as copy sources,
            // then records them on the destination track in a single RecordSnapshot call under one
            // token.
            AcwTransactionToken token = Session.CreateToken();
            List<Handle> sourceHandles = Handles.GetSourceHandles();
            var MacroIdToAdd = new List<Int32>();
            int titanWorkspaceId = -1;

            foreach (Handle handle in sourceHandles)
            {
                string legend = string.Empty;

                // A macro handle contributes its TitanId, a workspace handle sets the workspace to
                // record, and a macro library handle is first copied into a macro by
                // AddMacroLinkFromId. Any other type throws ArgumentException before the snapshot
                // is recorded.
                if (handle is MacroHandle)
                {
                    MacroStateInfo macroInfo = handle.Info as MacroStateInfo;
                    MacroIdToAdd.Add(macroInfo.TitanId);
                }
                else if (handle is WorkspaceHandle)
                {
                    WorkspaceHandle workspaceHandle = (WorkspaceHandle)handle;
                    //Can only have one workspace on a track
                    titanWorkspaceId = workspaceHandle.TitanId;
                }
                else if (handle is MacroLibraryHandle)
                {
                    MacroLibraryHandle matchingMacroId = (MacroLibraryHandle)handle;
                    MacroIdToAdd.Add(AddMacroLinkFromId(token, matchingMacroId.MacroId));
                }
                else
                {
                    throw new ArgumentException(string.Format("Invalid Handle: Can not copy {0} Handle", handle));
                }
            }

            TrackHandle dest = destinationHandle as TrackHandle;
            // The destination's existing macros are appended after the new ones, and duplicates
            // are kept. For example, sources 5 and 7 onto a track holding 2 give [5, 7, 2].
            MacroIdToAdd.AddRange(dest.Info.TrackInfo.MacroIds);
            // The page argument is -1, the value RecordSnapshot passes when no page is recorded.
            SetList.RecordSnapshot(token, dest.TitanId, titanWorkspaceId, -1, MacroIdToAdd);   
        }

        [MenuAction("MoveTrackProperties", "Move track properties")]
        public void MoveTrackProperties(TrackHandle sourceTrackHandle, Handle destinationHandle, bool copyLegend)
        {
            // Collects ids from the source handles and asks the service to move them from the
            // source track to the destination track under one token.
            AcwTransactionToken token = this.Session.CreateToken();
            TrackHandle trackHandle = destinationHandle as TrackHandle;

            // The destination must be a track. A null or non-track destination throws before any
            // source handle is read.
            if (trackHandle == null)
            {
                throw new ArgumentException("Destination is unselected");
            }

            string legend = string.Empty;

            List<Handle> sourceHandles = this.Handles.GetSourceHandles();
            var MacroIdToAdd = new List<Int32>();

            foreach (Handle handle in sourceHandles)
            {
                // Macro TitanIds and workspace TitanIds go into the same list. Other handle kinds,
                // including macro library handles, are skipped without error.
                if (handle is MacroHandle)
                {
                    MacroHandle macroHandle = (MacroHandle)handle;
                    MacroIdToAdd.Add(macroHandle.Info.TitanId);
                }
                else if (handle is WorkspaceHandle)
                {
                    WorkspaceHandle workspaceHandle = (WorkspaceHandle)handle;
                    MacroIdToAdd.Add(workspaceHandle.TitanId);
                }
            }

            // Both tracks are named by TrackId here, while CopyTrackProperties names its
            // destination by TitanId.
            this.SetList.MoveTrackProperty(token, sourceTrackHandle.TrackId, trackHandle.TrackId, MacroIdToAdd);
        }

        public void RemoveMacroFromTrack(IList<Handle> Selectedhandles)
        {
            // Only raises the "SetList.DeleteMacro" event with the handles under the parameter
            // "selectedHandles". The removal itself happens wherever that event is handled.
            Provider.FireEvent("SetList.DeleteMacro", new ActionParameter("selectedHandles", Selectedhandles));
        }

        public void CopyMacroFromTrack(IList<Handle> Selectedhandles)
        {
            // Raises "SetList.CopyTrackProperties" in the same way. No copy is made here.
            Provider.FireEvent("SetList.CopyTrackProperties", new ActionParameter("selectedHandles", Selectedhandles));
        }

        public HandleSelection<SetListHandle> SelectedSetLists
        {
            get
            {
                return this.selectedSetLists.Value;
            }
            protected set
            {
                this.selectedSetLists.Value = value;
            }
        }

        [MenuPropertyChanged("SelectedSetLists")]
        void OnSelectedSetListsChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs actionargs = args as ActionParameterChangedEventArgs;
            // Same rewiring as for the track selection: detach from the old selection and attach
            // to the new one.
            if (actionargs.OldValue != null)
            {
                ((HandleSelection<SetListHandle>)actionargs.OldValue).ContextHandleChanged -= new EventHandler(selectedSetLists_ContextHandleChanged);
            }

            if (actionargs.NewValue != null)
            {
                ((HandleSelection<SetListHandle>)actionargs.NewValue).ContextHandleChanged += new EventHandler(selectedSetLists_ContextHandleChanged);
            }
        }

        /// <summary>
        /// Selecteds the set lists_ context handle changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void selectedSetLists_ContextHandleChanged(object sender, EventArgs e)
        {
            // Copies the set list selection's context handle into ContextSetList. Within this
            // class, this handler is the only writer of ContextSetList.
            ContextSetList = SelectedSetLists.ContextHandle;
        }

        /// <summary>
        /// Changes run ContextSetListChanged, which may empty the track selection.
        /// </summary>
        public SetListHandle ContextSetList
        {
            get
            {
                return this.contextSetList.Value;
            }
            set
            {
                this.contextSetList.Value = value;
            }
        }

        /// <summary>
        /// Contexts the set list changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="a">a.</param>
        [MenuPropertyChanged("ContextSetList")]
        protected void ContextSetListChanged(object sender, EventArgs a)
        {
            ActionParameterChangedEventArgs args = a as ActionParameterChangedEventArgs;
            // A null context set list empties the track selection.
            if (args.NewValue == null)
            {
                SelectedTracks.Clear();
            }
            else
            {
                SetListHandle newList = (SetListHandle)args.NewValue;
                if (newList.Info != null && newList.Info.SetListInfo != null)
                {
                    var setListInfo = newList.Info;
                    // The track selection survives only if every selected TitanId is in the new
                    // list's TrackList, and one outsider clears all of it. For example, tracks 3
                    // and 9 against list [3, 4] are cleared. With no info for the list yet, the
                    // selection stays.
                    if (SelectedTracks.Any(h => !setListInfo.SetListInfo.TrackList.Contains(h.TitanId)))
                    {
                        SelectedTracks.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the set list.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [MenuAction("SelectSetList", typeof(ItemHandleHandler))]
        public void SelectSetList(Handle handle)
        {
            // Handles that are not set lists, including null, are ignored.
            SetListHandle setlist = handle as SetListHandle;
            if (setlist != null)
            {
                SelectedSetLists.StartNew = true;
                SelectedSetLists.Add(setlist);
            }
        }

        /// <summary>
        /// Assigning this property runs ActiveSetListChanged. It is also set when a non-owner
        /// change activates a track.
        /// </summary>
        public SetListHandle ActiveSetList
        {
            get
            {
                return this.activeSetList.Value;
            }
            set
            {
                this.activeSetList.Value = value;
            }
        }

        [MenuPropertyChanged("ActiveSetList")]
        protected void ActiveSetListChanged(object sender, EventArgs a)
        {
            ActionParameterChangedEventArgs args = a as ActionParameterChangedEventArgs;
            SetListHandle oldSetList = args.OldValue as SetListHandle;
            // The outgoing set list loses its Active flag before the incoming one gets it.
            if (oldSetList != null)
            {
                oldSetList.Active = false;
            }

            SetListHandle newSetList = args.NewValue as SetListHandle;
            if (newSetList != null)
            {
                // The incoming list is flagged Active and then made the set list selection.
                newSetList.Active = true;
                this.SelectSetList(newSetList);
            }
        }

        [MenuAction("EnsureSetListSelected", "Create New Set List")]
        public void EnsureSetListSelected()
        {
            // Only acts when no set list is in context. It tries the first set list handle that
            // setListInfoController knows; FirstOrDefault may give null, which SelectSetList
            // ignores.
            if (ContextSetList == null)
            {
                SelectSetList(setListInfoController.GetAllHandles(typeof(SetListHandle)).FirstOrDefault());
                // ContextSetList is read again because SelectSetList reaches it only through the
                // selection's ContextHandleChanged handler. If it is still null, a set list is
                // created.
                if (ContextSetList == null)
                {
                    // An empty name makes CreateSetList choose a default "Set List n" name.
                    this.NewSetList(string.Empty);
                }
            }
        }

        #region Add Macro methods

        [MenuAction("AddMacroLink", "Add Macro")]
        public void AddMacroLink(Handle handle)
        {
            // Handles that are not macros are ignored, so no service call is made.
            if (!(handle is MacroHandle))
            {
                // ignore if selected handle is not a macro
                return;
            }

            MacroHandle macroHandle = handle as MacroHandle;
            // The same one-item list goes to every selected track. Each call gets its own token
            // from CreateToken rather than one shared script token.
            List<int> macroIdToAdd = new List<Int32> { macroHandle.TitanId };
            for (int i = 0; i < this.SelectedTracks.Count; i++)
            {
                int trackid = (this.SelectedTracks.ElementAt(i)).TrackId;
                this.SetList.AddMacros(this.Session.CreateToken(), trackid, macroIdToAdd);
            }
        }

        #endregion

        #region Add Track

        /// <summary>
        /// Adds the track to given selectedSetList.
        /// </summary>
        /// <param name="setList">The selected set list.</param>
        [MenuAction("AddTrack", "Add track to set list")]
        public void AddTrack(SetListHandle setList, int page, string trackName)
        {
            // One script token covers the whole action, including a set list created on the way.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            AddTrack(token, setList, page, trackName);
        }


        private void AddTrack(AcwTransactionToken token, SetListHandle setList, int page, string trackName)
        {
            // Nothing happens while SetList is null, which is the case before a session client is
            // connected.
            if (this.SetList != null)
            {
                // A missing set list, or one whose SetListId is below 1, is replaced by a new
                // default-named list. That list is selected, and the track is then added to it.
                if ((setList == null) || (setList.SetListId < 1))
                {
                    setList = CreateSetList(token, string.Empty);
                    SelectSetList(setList);
                }

                // The service returns the new track's id. The handle for that id is selected, and
                // SelectTrack ignores the result if it is not a TrackHandle.
                int trackId = this.SetList.AddTrack(token, setList.TitanId, trackName, page);
                SelectTrack(trackInfoController.GetHandleFromId(trackId)); 
			}
        }

        #endregion

        #region TrackLegend

        [MenuAction("SuggestTrackLegend", typeof(SetListHandleHandler))]
        public string SuggestTrackLegend(SetListHandle setList)
        {
            // The suggestion is one past the current track count. Four tracks give "Track 5", and
            // a null list or missing info gives "Track 1".
            int count = 0;
            if (setList != null && setList.Info != null && setList.Info.SetListInfo != null)
            {
                count = setList.Info.SetListInfo.TrackList.Count;
            }

            return string.Format("Track {0}", count + 1);
        }

        #endregion

        #region GetTrackIds

        /// <summary>
        /// Gets the track ids.
        /// </summary>
        /// <param name="setListId">The set list id.</param>
        /// <returns>returns track ids</returns>
        private List<int> GetTrackIds(int setListId)
        {
            // Returns the set list's TrackList, or null when no info is held for that id.
            SetListStateInfo setListInfo = setListInfoController.GetSetListInfo(setListId);
            if ((setListInfo != null) && (setListInfo.SetListInfo != null))
            {
                return setListInfo.SetListInfo.TrackList;
            }
            return null;
        }
        #endregion

        #region UpdateName

        /// <summary>
        /// Updates the name.
        /// </summary>
        /// <param name="trackId">The track id.</param>
        /// <param name="trackName">Name of the track.</param>
        [MenuAction("UpdateName", "Update Track Name")]
        public void UpdateName(int trackId, string trackName)
        {
            // Does nothing while disconnected. It uses a plain token rather than a script token.
            if (this.SetList != null)
            {
                AcwTransactionToken token = Session.CreateToken();
                this.SetList.UpdateTrackName(token, trackId, trackName);
            }
        }
        #endregion

        #region New SetList

        /// <summary>
        /// Creates a new selectedSetList
        /// </summary>
        [MenuAction("NewSetList", "Create New Set List")]
        public void NewSetList(string newSetListName)
        {
            // The script token is created before the connection check, so it exists even when
            // nothing is done.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            if (this.SetList != null)
            {
                SetListHandle setListHandle = CreateSetList(token, newSetListName);
                SelectSetList(setListHandle);
            }
        }

        /// <summary>
        /// Creates the set list, giving it a default name when none is given.
        /// </summary>
        /// <param name="newSetListName">New name of the set list.</param>
        /// <returns>SetList Handle</returns>
        [MenuAction("CreateSetList", "Create New Set List")]
        public SetListHandle CreateSetList(string newSetListName)
        {
            // Uses a plain token. The overload below holds the naming rule and the service call.
            AcwTransactionToken token = Session.CreateToken();
            return CreateSetList(token, newSetListName); ;
        }

        public SetListHandle CreateSetList(AcwTransactionToken token, string newSetListName)
        {
            // Blank or whitespace names become "Set List n", with n one more than the current
            // count. For example, three set lists give "Set List 4".
            if (string.IsNullOrWhiteSpace(newSetListName))
            {
                newSetListName = string.Format("Set List {0}", setListInfoController.GetSetListCount() + 1);
            }
            // The service returns the new list's information, and its id is resolved to a handle
            // through setListInfoController.
            AcwSetListInformation setList = SetList.Create(token, newSetListName);
            return GetSetListHandle(setList.Id);
        }
        #endregion

        #region Add Note

        /// <summary>
        /// Adds a note on the given serlected track.
        /// </summary>
        /// <param name="note">The note.</param>
        [MenuAction("AddNote", "Add Note to track")]
        public void AddNote(IEnumerable<TrackHandle> tracks, string note)
        {
            // Does nothing while disconnected. Otherwise every track's note goes under one script
            // token.
            if (this.SetList != null)
            {
                AddNote(Session.CreateScriptToken(), tracks, note);
            }
        }

        private void AddNote(AcwTransactionToken token, IEnumerable<TrackHandle> tracks, string note)
        {
            // Notes are added one track at a time in the order the tracks are listed, all under
            // the caller's token.
            foreach (var trackId in tracks.Select(t => t.TrackId))
            {
                this.SetList.AddNote(token, trackId, note);
            }
        }
        #endregion

        #region Remove Note

        /// <summary>
        /// Removes the note from given selected track list.
        /// </summary>
        [MenuAction("RemoveNotes", "Remove Note from track")]
        public void RemoveNotes(IEnumerable<TrackHandle> tracks)
        {
            if (this.SetList != null)
            {
                RemoveNote(Session.CreateScriptToken(), tracks);
            }
        }

        /// <summary>
        /// Removes all notes from each listed track under the caller's token. UpdateNotes shares
        /// that token.
        /// </summary>
        private void RemoveNote(AcwTransactionToken token, IEnumerable<TrackHandle> tracks)
        {
            foreach (var trackId in tracks.Select(t => t.TrackId))
            {
                this.SetList.RemoveNotes(token, trackId);
            }
        }
        #endregion

        #region UpdateNotes

        [MenuAction("UpdateNotes", "Update notes on track")]
        public void UpdateNotes(IEnumerable<TrackHandle> tracks, string note)
        {
            // All notes are removed before the new note is added, both under one script token, so
            // the result replaces what was there.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            RemoveNote(token, tracks);
            AddNote(token, tracks, note);
        }

        #endregion

        #region Remove Macro
        /// <summary>
        /// Removes the macro.
        /// </summary>
        /// <param name="handleList">The handles to remove.</param>
        [MenuAction("RemoveMacro", "Remove macros from track")]
        public void RemoveMacro(IEnumerable<Handle> handleList)
        {
            // Works only on the first selected track and the first selected set list. An empty
            // selection makes ElementAt throw before anything is removed.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            List<int> macroIds = new List<int>();
            List<int> defaultMacroIds = new List<int>();

            int trackId = this.SelectedTracks.ElementAt(0).TrackId;
            int setListId = this.SelectedSetLists.ElementAt(0).Info.SetListInfo.Id;
            var defaultMacros = this.SelectedSetLists.ElementAt(0).Info.SetListInfo.Macros;

            foreach (Handle handle in handleList)
            {
                if (handle is MacroHandle)
                {
                    MacroHandle macroHandle = (MacroHandle)handle;

                    // Ids found among the set list's default macros are removed from the set list,
                    // and the rest from the track. For example, macros 4 and 8 with defaults [8]
                    // give RemoveMacros(track, [4]) and RemoveDefaultMacros(list, [8]).
                    if (defaultMacros.Contains(macroHandle.Info.TitanId))
                    {
                        defaultMacroIds.Add(macroHandle.Info.TitanId);
                    }
                    else
                    {
                        macroIds.Add(macroHandle.Info.TitanId);
                    }
                }
                else if (handle is WorkspaceHandle)
                {
                    // A workspace handle removes the track's workspace at once, before the batched
                    // macro removals. Other handle types are ignored.
                    this.SetList.RemoveWorkspace(token, trackId);
                }
            }

            // Each batch is sent only if it has ids, so an empty batch makes no service call.
            if (macroIds.Count > 0)
            {
                this.SetList.RemoveMacros(token, trackId, macroIds);
            }

            if (defaultMacroIds.Count > 0)
            {
                this.SetList.RemoveDefaultMacros(token, setListId, defaultMacroIds);
            }
        }

        /// <summary>
        /// Returns true when every selected handle appears among the source handles, using default
        /// equality. An empty selection gives true.
        /// </summary>
        bool DoesSelectionMatch(IEnumerable<Handle> sourcehandles, IEnumerable<Handle> selectedHandles)
        {
            foreach (Handle selectedhandle in selectedHandles)
            {
                if (!sourcehandles.Contains(selectedhandle))
                {
                    return false;
                }
            }
            return true;
        }

        [MenuAction("ConfirmRemoveMacro", "Remove macros from track")]
        public void ConfirmRemoveMacro(IEnumerable<Handle> handles, IEnumerable<Handle> selectedHandles)
        {
            // Removal goes ahead only when the selection is a subset of the handles. It then
            // removes every handle passed, not just the selected ones.
            if (DoesSelectionMatch(handles, selectedHandles))
            {
                RemoveMacro(handles);
            }
        }
        #endregion

        /// <summary>
        /// Execute Record Workspace
        /// </summary>
        /// <param name="tracks">tracks</param>
        /// <param name="recordWorkspace">record workspace</param>
        /// <param name="recordPage">record page</param>
        [MenuAction("RecordSnapshot", "Record Snap shot on to track")]
        public void RecordSnapshot(IEnumerable<TrackHandle> tracks, int pageId, bool recordWorkspace, bool recordPage)
        {
            // The in-use check looks at SelectedTracks, not at the tracks argument. Any selected
            // track whose workspace id is above zero aborts the action before a token is created.
            if (recordWorkspace)
            {
                var usedTracks = SelectedTracks.Where(track => track.Info.TrackInfo.WorkspaceId > 0);
                if (usedTracks.Count() > 0)
                {
                    throw new ObvolinTrackWorkspaceInUseException("Workspace Already Exists On Track");
                }
            }

            AcwTransactionToken token = this.Session.CreateScriptToken();
            // The page stays -1 unless recordPage is set; then pageId is used for every track.
            int page = -1;

            foreach (TrackHandle track in tracks)
            {
                // Each track's state is looked up again by TitanId before its workspace is
                // handled.
                TrackStateInfo trackInfo = trackInfoController.GetTrack(track.TitanId);
                int workspaceIdToRecord = -1;

                if (recordWorkspace)
                {
                    // IsWorkspaceUsedInOtherTracks returns true when another track in the same set
                    // list shares the workspace id, so deletion happens only when no such track
                    // exists.
                    if (!IsWorkspaceUsedInOtherTracks(trackInfo.TrackInfo.SetListId, trackInfo.TrackInfo))
                    {
                        // Delete workspace only if is it not used by tracks.
                        Vdu.DeleteWorkspace(trackInfo.TrackInfo.WorkspaceId);
                    }

                    // Each track gets its own new workspace. When recordWorkspace is false, the id
                    // stays -1.
                    workspaceIdToRecord = this.Vdu.CreateWorkspace(AcwUserNumber.Empty, string.Empty, 0, false, true);
                }

                if (recordPage)
                {
                    page = pageId;
                }

                if (this.SetList != null)
                {
                    // Null is passed for the macro list. Tracks are skipped while disconnected,
                    // though workspaces may already have been created or deleted.
                    this.SetList.RecordSnapshot(token, track.TitanId, workspaceIdToRecord, page, null);
                }
            }
        }

        /// <summary>
        /// Executes Record Workspace and establishes whether a Vdu.Workspace handle is created, or assigns
        /// the Selected Workspace handle passed in.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="createWorkspace">if set to <c>true</c> [create workspace].</param>
        /// <exception cref="System.ArgumentException">Invalid handle, Select Workspace Handle</exception>
        [MenuAction("RecordWorkspace", "Record Workspace")]
        public void RecordWorkspace(Handle handle, bool createWorkspace)
        {
            // Without a workspace handle, a new workspace is allowed only when createWorkspace is
            // true.
            WorkspaceHandle workspace = handle as WorkspaceHandle;

            //Catch cases where creating the workspace fails and we should throw an exception.
            if (workspace == null && createWorkspace == false)
            {
                throw new ArgumentException("Invalid handle, Select Workspace Handle");
            }

            // The choice is stored before the in-use check. If that check throws,
            // SelectedWorkspace keeps this value.
            SelectedWorkspace = workspace;

            // This is the same check as in RecordSnapshot: any selected track that already holds a
            // workspace id above zero stops the record.
            var usedTracks = SelectedTracks.Where(track => track.Info.TrackInfo.WorkspaceId > 0);

            if (usedTracks.Count() > 0)
            {
                throw new ObvolinTrackWorkspaceInUseException("Workspace Already Exists On Track");
            }
            ConfirmWorkspaceAddition();
        }
        /// <summary>
        /// Adds the selected workspace to the selected tracks. A new workspace is created when none is selected,
        /// and factory content workspaces are copied rather than used directly.
        /// </summary>
        [MenuAction("ConfirmWorkspaceRecord", "Record Workspace")]
        public void ConfirmWorkspaceAddition()
        {
            // One script token covers the workspace copy and every AddWorkspace call.
            AcwTransactionToken token = this.Session.CreateScriptToken();

            int workspaceID = 0;

            if (this.SelectedWorkspace == null) // Ctrl+[n] to record a workspace on a track, no selected Vdu.Workspace handle is passed here.
            {
                workspaceID = this.Vdu.CreateWorkspace(AcwUserNumber.Empty, string.Empty, 0, false, true);
            }
            else if (this.SelectedWorkspace.Group == "FactoryContent") // Factory content is [admin|engineering].[title] and in use, cannot be modified, copy instead
            {
                workspaceID = Vdu.Manager.CopyWorkspace(SelectedWorkspace.Id, token);

                WorkspaceHandle copiedWorkspace = new WorkspaceHandle("Unassigned", 0, 0, workspaceID); //make a new Vdu.Workspace handle
                this.Handles.ClaimUnassignedHandle(copiedWorkspace); //pull the handle from 'unassigned' to the vdu handle group
                copiedWorkspace.CopyProperties(this.SelectedWorkspace); // copy the properties over for display purposes
            }
            else
            {
                workspaceID = SelectedWorkspace.Id;
            }

            // The single workspace id is added to every selected track, so they all share one
            // workspace.
            foreach (TrackHandle track in this.SelectedTracks)
            {
                this.SetList.AddWorkspace(token, track.TitanId, workspaceID);
            }
            // Resetting the choice means the next confirmation creates a new workspace unless
            // RecordWorkspace picks one first.
            this.SelectedWorkspace = null;
        }

        [MenuAction("SelectListHandle", typeof(handleHandler))]
        public void SelectListHandle(Handle setListHandle)
        {
            // Handles that are not set lists are ignored. Otherwise this is the same as
            // SelectSetList.
            SetListHandle setlist = setListHandle as SetListHandle;
            if (setlist != null)
            {
                SelectSetList(setlist);
            }
        }
        
        /// <summary>
        /// Converts the handle to handle list.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>returns a list of handles</returns>
        [MenuAction("HandleToTrackList", typeof(HandleToHandleListDelegate))]
        public IEnumerable<TrackHandle> HandleToTrackList(Handle handle)
        {
            // A handle of another type throws InvalidCastException at the cast.
            return ((TrackHandle)handle).ToEnumerable();
        }

        /// <summary>
        /// Determines whether [is workspace used in other tracks] [the specified set list with used workspace id].
        /// </summary>
        /// <param name="setListWithUsedWorkspaceId">The set list with used workspace id.</param>
        /// <param name="trackWithUsedWorkspaceId">The track with used workspace id.</param>
        /// <returns>
        ///   <c>true</c> if [is workspace used in other tracks] [the specified set list with used workspace id]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsWorkspaceUsedInOtherTracks(int setListWithUsedWorkspaceId, AcwTrackInformation trackWithUsedWorkspaceId)
        {
            // Despite the variable's name, true here means another track shares the workspace, and
            // RecordSnapshot then skips the delete.
            bool allowDelete = false;
            List<int> trackIds = GetTrackIds(setListWithUsedWorkspaceId);
            foreach (var trackId in trackIds)
            {
                // Each track in the set list is compared with the given track by TrackId and
                // WorkspaceId. For example, if tracks 10 and 11 both use workspace 6, checking 10
                // returns true on reaching 11.
                TrackStateInfo trackInfo = trackInfoController.GetTrack(trackId);

                // Check whether any other track with the same workspace exists
                if ((trackInfo.TrackInfo.TrackId != trackWithUsedWorkspaceId.TrackId) && (trackInfo.TrackInfo.WorkspaceId == trackWithUsedWorkspaceId.WorkspaceId))
                {
                    // there is another track pointing to this workspace, don't delete
                    allowDelete = true;
                    break;
                }
            }
            return allowDelete;
        }

        [MenuAction("FireTrack", typeof(ItemHandleHandler))]
        public void FireTrack(Handle trackHandle)
        {
            // ActiveTrack is assigned before firing, so ActiveTrackChanged runs even if firing
            // later fails. A handle that is not a track gives null, which clears the active track
            // and the active set list.
            ActiveTrack = trackHandle as TrackHandle;
            if (ActiveTrack != null)
            {
                FireTrack(ActiveTrack.TrackId);
            }
        }

        private void FireTrack(int trackId)
        {
            try
            {
                // The steps run in order: apply the workspace, set the page, recall the macros,
                // then mark the handle active.
                TrackStateInfo trackInfo = trackInfoController.GetTrack(trackId);

                // Workspace ids and pages of zero or below mean there is nothing to apply.
                if (trackInfo.TrackInfo.WorkspaceId > 0)
                {
                    this.Vdu.ApplyWorkspaceById(trackInfo.TrackInfo.WorkspaceId);
                }

                if (trackInfo.TrackInfo.Page > 0)
                {
                    // Track pages count from 1 and group pages from 0, so page 3 selects index 2
                    // of the "Playbacks" group. This matches CreateSetListFromPages storing i + 1
                    // for page index i.
                    this.Vdu.HandleController.SetGroupPage(@"Playbacks", trackInfo.TrackInfo.Page - 1);
                }

                foreach (int macroId in trackInfo.TrackInfo.MacroIds)
                {
                    // Macros are recalled in the order the track stores them.
                    Handle handle = this.userMacros.GetHandleFromId(macroId);
                    UserMacros.RecallMacro(handle);
                }

                TrackHandle th = trackInfoController.GetHandleFromId(trackId) as TrackHandle;
                if (th != null)
                {
                    th.Active = true;
                }

                // When NextTrack fires a track, this assignment is what moves the active track
                // forward.
                ActiveTrack = th;
            }
            catch (System.Exception e)
            {
                // Failures are logged, not rethrown. Steps that finished before the failure stay
                // applied.
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Adds the macro library.
        /// </summary>
        /// <param name="macroLibraryHandle">The marco library handle.</param>
        [MenuAction("AddMacroLibary", "Add Macro To Track")]
        public void AddMacroLibary(MacroLibraryHandle macroLibraryHandle)
        {
            //retrieve the macro and the full id
            string macroId = macroLibraryHandle.MacroId;

            AcwTransactionToken token = this.Session.CreateScriptToken();

            // The library entry becomes one macro id before the connection check, so the copy
            // happens even while disconnected. That one id is then added to every selected track
            // under the same token.
            var macroIdToAdd = new List<Int32>
                {
                   AddMacroLinkFromId(token, macroId)
                };

            if (this.SetList != null)
            {
                foreach (TrackHandle trackHandle in this.SelectedTracks)
                {
                    this.SetList.AddMacros(token, trackHandle.TrackId, macroIdToAdd);
                }
            }
        }

        [MenuAction("AddLinkFromId", "Add Macro To Track")]
        public void AddLinkFromId(string macroId)
        {
            AcwTransactionToken token = this.Session.CreateScriptToken();

            // Same as AddMacroLibary, but the caller gives the macro id string directly.
            var macroIdToAdd = new List<Int32>
                {
                   AddMacroLinkFromId(token, macroId)
                };

            if (this.SetList != null)
            {
                foreach (TrackHandle trackHandle in this.SelectedTracks)
                {
                    this.SetList.AddMacros(token, trackHandle.TrackId, macroIdToAdd);
                }
            }
        }

        [MenuAction("AddMacroToSetList", "Add Macro To Set List")]
        public void AddMacroToSetList(string macroId)
        {
            AcwTransactionToken token = this.Session.CreateScriptToken();

            // The resolved id is added as a default macro to every selected set list, not to
            // tracks.
            var macroIdToAdd = new List<Int32>
                {
                   AddMacroLinkFromId(token, macroId)
                };

            if (this.SetList != null)
            {
                foreach (SetListHandle setList in this.SelectedSetLists)
                {
                    this.SetList.AddDefaultMacros(token, setList.TitanId, macroIdToAdd);
                }
            }
        }

        [MenuAction("AddMacroHandleToSetList", "Add Macro To Set List")]
        public void AddMacroHandleToSetList(Handle handle)
        {
            AcwTransactionToken token = this.Session.CreateScriptToken();

            // The token is created before the type check. Handles that are not macros are ignored.
            if (!(handle is MacroHandle))
            {
                // ignore if selected handle is not a macro
                return;
            }

            var macroIdToAdd = new List<Int32> { ((MacroHandle)handle).TitanId};

            if (this.SetList != null)
            {
                foreach (SetListHandle setList in this.SelectedSetLists)
                {
                    this.SetList.AddDefaultMacros(token, setList.TitanId, macroIdToAdd);
                }
            }
        }

        /// <summary>
        /// Adds the macro library.
        /// </summary>
        /// <param name="macroLibraryHandle">The marco library handle.</param>
        [MenuAction("AddMacroLibraryToSetList", "Add Macro To Set List")]
        public void AddMacroLibraryToSetList(MacroLibraryHandle macroLibraryHandle)
        {
            //retrieve the macro and the full id
            string macroId = macroLibraryHandle.MacroId;

            AcwTransactionToken token = this.Session.CreateScriptToken();

            var macroIdToAdd = new List<Int32>
                {
                   AddMacroLinkFromId(token, macroId)
                };

            if (this.SetList != null)
            {
                foreach (SetListHandle setList in this.SelectedSetLists)
                {
                    this.SetList.AddDefaultMacros(token, setList.TitanId, macroIdToAdd);
                }
            }
        }

        /// <summary>
        /// Adds the macro link from id.
        /// </summary>
        /// <param name="macroId">The macro id.</param>
        /// <returns>returns macro id of macro link</returns>
        private int AddMacroLinkFromId(AcwTransactionToken token, string macroId)
        {
            var macroIdToAdd = 0;

            // UserMacros resolves the id string. A library macro is copied into a real macro, and
            // its new id comes back through the out parameter.
            Handle foundMacroHandle = this.UserMacros.GetMacroHandleFromId(macroId);
            if (foundMacroHandle is MacroLibraryHandle)
            {
                UserMacros.CopyMacroLibrary(token, foundMacroHandle, "Unassigned", 1, 1, true, out macroIdToAdd);
            }
            else
            {
                // Any handle that is not a library macro is treated as a MacroHandle, and its
                // TitanId is returned.
                var matchingMacroId = foundMacroHandle as MacroHandle;
                macroIdToAdd = matchingMacroId.Info.TitanId;
            }

            return macroIdToAdd;
        }

        /// <summary>
        /// Parks the track.
        /// </summary>
        /// <param name="tracks">The tracks.</param>
        [MenuAction("ParkTracks", "Park track")]
        public void ParkTracks(IEnumerable<TrackHandle> tracks)
        {
            if (this.SetList != null)
            {
                foreach (var trackId in tracks.Select(t => t.TitanId))
                {
                    // Each track is parked with its own plain token rather than one shared script
                    // token.
                    SetList.ParkTrack(this.Session.CreateToken(), 0, trackId);
                }
            }
        }

        /// <summary>
        /// Unparks the track.
        /// </summary>
        /// <param name="tracks">tracks</param>
        [MenuAction("UnparkTracks", "Unpark track")]
        public void UnparkTracks(IEnumerable<TrackHandle> tracks)
        {
            if (this.SetList != null)
            {
                foreach (var trackId in tracks.Select(t => t.TitanId))
                {
                    // Each track is unparked with its own token, as in ParkTracks.
                    SetList.UnParkTrack(this.Session.CreateToken(), trackId);
                }
            }
        }




        #region CopyMove Operations

        [MenuAction("CopyMoveTracks", "{0} tracks")]
        public void CopyMoveTracks(HandleController.HandleOperations operation, Handle destinationHandle, bool insertAfter, bool copyLegends)
        {
            // The operation name is annotated with a capital first letter. For example, "copy"
            // becomes "Copy".
            Weltezo.Menus.ActionScript.AnnotateContextDescription(char.ToUpper(operation.ToString()[0]) + operation.ToString().Substring(1));
            AcwTransactionToken token = Session.CreateScriptToken();

            CopyMoveTracks(token, operation, destinationHandle, insertAfter, copyLegends);
        }

        /// <summary>
        /// Shares the caller's token, except when a new set list has to be created.
        /// </summary>
        public void CopyMoveTracks(AcwTransactionToken token, HandleController.HandleOperations operation, Handle destinationHandle, bool insertAfter, bool copyLegends)
        {
            switch (operation)
            {
                case HandleController.HandleOperations.copy:
                case HandleController.HandleOperations.move:
                    // The source set list comes from the context track's SetListId, or else from
                    // ContextSetList. If neither exists, it stays -1 and nothing is moved or
                    // copied.
                    int currentSetListId = -1;
                    if (CopyMoveTrackSelection.ContextHandle != null && CopyMoveTrackSelection.ContextHandle.Info != null)
                    {
                        currentSetListId = CopyMoveTrackSelection.ContextHandle.Info.TrackInfo.SetListId;
                    }
                    else if (this.ContextSetList != null)
                    {
                        currentSetListId = this.ContextSetList.TitanId;
                    }

                    if (currentSetListId != -1)
                    {
                        // A track destination places the tracks in that track's set list at that
                        // track. A destination with no info is assumed to be in the source list.
                        if (destinationHandle is TrackHandle)
                        {
                            var dest = destinationHandle as TrackHandle;
                            int destSetListId = -1;
                            if (dest.Info != null)
                            {
                                destSetListId = dest.Info.TrackInfo.SetListId;
                            }
                            else
                            {
                                destSetListId = currentSetListId;
                            }
                            if (operation == HandleController.HandleOperations.move)
                            {
                                // insertAfter picks InsertAfter; otherwise the tracks swap places
                                // with the destination.
                                this.SetList.MoveTrack(token, currentSetListId, this.GetCopyMoveSourceTrackTitanIds(), destSetListId, dest.TitanId, insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Swap);
                            }
                            else
                            {
                                this.SetList.CopyTrack(token, currentSetListId, this.GetCopyMoveSourceTrackTitanIds(), destSetListId, dest.TitanId, insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Swap);
                            }
                        }
                        else
                        {
                            // A non-track destination is treated as a set list. A TitanId of -1
                            // means a new list, which CreateSetListFromSelectedTracks creates
                            // under its own script token before calling back here with the new
                            // handle.
                            var dest = destinationHandle as SetListHandle;
                            if (dest != null && dest.TitanId == -1)
                            {
                                CreateSetListFromSelectedTracks(operation);
                            }
                            else
                            {
                                // A set list destination passes -1 as the destination track.
                                if (operation == HandleController.HandleOperations.move)
                                {
                                    this.SetList.MoveTrack(token, currentSetListId, this.GetCopyMoveSourceTrackTitanIds(), dest.TitanId, -1, insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Swap);
                                }
                                else
                                {
                                    this.SetList.CopyTrack(token, currentSetListId, this.GetCopyMoveSourceTrackTitanIds(), dest.TitanId, -1, insertAfter ? AcwSetListMoveOptions.InsertAfter : AcwSetListMoveOptions.Swap);
                                }
                            }
                        }
                    }
                    break;

                case HandleController.HandleOperations.link:
                default:
                    // Link operations are rejected the same way as any unknown mode.
                    throw new InvalidOperationException("Invalid handle operation mode for CopyMoveTracks");
            }
        }

        /// <summary>
        /// The source of a copy or move is always the current track selection.
        /// </summary>
        protected HandleSelection<TrackHandle> CopyMoveTrackSelection
        {
            get
            {
                return this.SelectedTracks;
            }
        }

        /// <summary>
        /// Get the track titan ids that should be transferred to a different set list or a different location within
        /// the same set list.
        /// </summary>
        /// <remarks>
        /// Only ids greater than zero are returned, so that no placeholder ids are sent to the server.
        /// </remarks>
        /// <returns>A list of ids to move or copy.</returns>
        private List<int> GetCopyMoveSourceTrackTitanIds()
        {
            // For example, selected TitanIds [5, 0, 8] give [5, 8].
            return this.CopyMoveTrackSelection.Select(h => h.TitanId).Where(id => id > 0).ToList();
        }

        #endregion


        /// <summary>
        /// Create a new set list containing the selected tracks
        /// </summary>
        [MenuAction("CreateSetListFromSelectedTracks", "Create set list from selected tracks")]
        public void CreateSetListFromSelectedTracks(HandleController.HandleOperations operation)
        {
            // singleton functions should be self-contained, don't inherit a transaction token or allow a new one to be created
            AcwTransactionToken token = this.Session.CreateScriptToken();

            // create a selectedSetList with a default name
            SetListHandle setList = CreateSetList(token, String.Empty);

            // move the sources tracks to the new selectedSetList
            this.CopyMoveTracks(token, operation, setList, true, true);

            // select the new list
            this.SelectSetList(setList);
        }

        /// <summary>
        /// Create a new set list with a track for each occupied page of the given group
        /// </summary>
        [MenuAction("CreateSetListFromPages", "Create Set List From Pages")]
        public void CreateSetListFromPages(String groupName)
        {
            // Walks page indexes 0 to the highest occupied one, inclusive. Each non-empty page
            // becomes a track whose page is the index plus one. For example, pages 0 and 3
            // occupied give tracks with pages 1 and 4.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            HandleGroup group = this.Handles.Group(groupName);
            SetListHandle setList = CreateSetList(token, String.Empty);
            int max = group.GetMaxOccupiedPage();
            for (int i = 0; i <= max; i++)
            {
                HandleGroupPage page_handles;
                if (group.TryGetHandlePage(i, out page_handles) && page_handles.Any())
                {
                    // All tracks go in under the one script token, and each AddTrack also selects
                    // the track it creates.
                    this.AddTrack(token, setList, i + 1, group.GetPageName(i, HandleGroup.PageNameFormat.LegendIfSetLabelOtherwise));
                }
            }
            SelectSetList(setList);
        }

        #region Transport

        /// <summary>
        /// Determines whether [is track parked] [the specified track].
        /// </summary>
        /// <param name="track">The track.</param>
        /// <returns></returns>
        [MenuAction("IsTrackParked", typeof(GetTrackInfoHandler))]
        public void IsTrackParked(TrackHandle track, string propertyId)
        {
            // The result is written to the provider property named by propertyId rather than
            // returned. It is false when the track or its info is missing.
            bool trackParked = false;
            if (track != null)
            {
                TrackStateInfo trackInfo = track.Info;
                if (trackInfo != null)
                {
                    trackParked = trackInfo.TrackInfo.Parked;
                }
            }

            Provider.SetProperty(propertyId, trackParked);
        }

        /// <summary>
        /// NextTrack uses this to skip parked tracks. It is false when no state is held for the id.
        /// </summary>
        public bool IsTrackParked(int trackId)
        {
            TrackStateInfo trackInfo = trackInfoController.GetTrack(trackId);
            return ((trackInfo != null) && (trackInfo.TrackInfo != null) && trackInfo.TrackInfo.Parked);
        }
        #endregion

        #region Properties

        public VduController Vdu
        {
            get
            {
                return this.vdu;
            }
            set
            {
                this.vdu = value;
            }
        }

        public UserMacroController UserMacros
        {
            get
            {
                return this.userMacros;
            }
            set
            {
                this.userMacros = value;
            }
        }

        public IconController IconController
        {
            get;
            set;
        }

        /// <summary>
        /// Moves the HandleReleased subscription from the old controller to the new one. It also
        /// hands the same controller to both child info controllers.
        /// </summary>
        public HandleController Handles
        {
            get
            {
                return this.handles;
            }
            set
            {
                if (this.handles != null)
                {
                    this.handles.HandleReleased -= new EventHandler<HandleReleasedEventArgs>(handles_HandleReleased);
                }

                this.handles = value;
                trackInfoController.Handles = value;
                setListInfoController.Handles = value;

                if (this.handles != null)
                {
                    this.handles.HandleReleased += new EventHandler<HandleReleasedEventArgs>(handles_HandleReleased);
                }
            }
        }

        /// <summary>
        /// A released set list handle leaves the selection and SetListsChanged is raised. Other
        /// handle types are ignored.
        /// </summary>
        void handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            if (e.Handle is SetListHandle)
            {
                if (this.SelectedSetLists.Contains(e.Handle as SetListHandle))
                {
                    this.SelectedSetLists.Remove(e.Handle as SetListHandle);
                }

                OnSetListsChanged();
            }
        }

        /// <summary>
        /// Moves the connect and disconnect subscriptions to the new session and pushes it to every
        /// child that implements ITitanController.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return session;
            }
            set
            {
                if (this.session != null)
                {
                    this.session.Connected -= new EventHandler(OnSessionConnected);
                    this.session.Disconnected -= new EventHandler(OnSessionDisconnected);
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += new EventHandler(OnSessionConnected);
                    this.session.Disconnected += new EventHandler(OnSessionDisconnected);
                }

                foreach (Controller controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Null until a session connects and again after it disconnects. Most actions check it and
        /// do nothing while it is null.
        /// </summary>
        public virtual Weltezo.Acw.Titan.ISetList SetList
        {
            get
            {
                if (setListClient != null)
                {
                    return setListClient.Client;
                }
                return null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // A fresh client adaptor is fetched on every connection.
            this.setListClient = this.Session.GetClient<ISetList>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            setListClient = null;
        }
        #endregion
        #region Xml Persistence

        public override String XmlNodeName
        {
            get { return "setListController"; }
        }

        /// <summary>
        /// Each attribute is optional, and a missing one leaves the current value. Int32.Parse and
        /// Boolean.Parse throw on malformed text.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            XmlNode setListIdAttribute = node.SelectSingleNode("@activeSetList");
            if (setListIdAttribute != null)
            {
                // The set list is restored before the track, so it is already in place when the
                // track's change handler runs.
                this.ActiveSetList = this.GetSetListHandle(Int32.Parse(setListIdAttribute.Value));
            }

            XmlNode trackIdAttribute = node.SelectSingleNode("@activeTrack");
            if (trackIdAttribute != null)
            {
                // Owner credentials make ActiveTrackChanged mark the handle Active without
                // replacing the active set list restored above.
                this.activeTrack.SetValue(this.GetTrackHandle(Int32.Parse(trackIdAttribute.Value)), Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
            }

            XmlNode bindToPagesAttribute = node.SelectSingleNode("@bindToPages");
            if (bindToPagesAttribute != null)
            {
                // Because the active set list is restored first, the binding handler fires a first
                // track only when no active set list was saved.
                this.BindPagesToSetList = Boolean.Parse(bindToPagesAttribute.Value);
            }
        }

        public override void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);

            if (this.ActiveSetList != null)
            {
                // Only the active ids that are set are written. bindToPages is always written as
                // True or False, which Boolean.Parse reads back.
                writer.WriteAttributeString("activeSetList", this.ActiveSetList.SetListId.ToString());
            }

            if (this.ActiveTrack != null)
            {
                writer.WriteAttributeString("activeTrack", this.ActiveTrack.TrackId.ToString());
            }

            writer.WriteAttributeString("bindToPages", this.BindPagesToSetList.ToString());

            writer.WriteEndElement();
        }

        #endregion

        #region Dispose

        public override void Dispose(Boolean disposing)
        {
            try
            {
                // The disposed flag keeps this cleanup to the first call. Setting SelectedTracks
                // to null goes through the property, whose change handler detaches from a non-null
                // old selection.
                if (disposing && (!disposed))
                {
                    this.SelectedTracks = null;
                }
            }
            finally
            {
                // These run in the finally block, so the flag is set and the base class is
                // disposed even if the cleanup throws.
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Variables
        private VduController vdu;
        private UserMacroController userMacros;
        private HandleController handles;
        private ITitanSession session;
        /// <summary>
        /// Replaced on every connect and set to null on disconnect. The SetList property reads its
        /// Client.
        /// </summary>
        private TitanClientAdaptor<ISetList, INullInterface> setListClient;
        private Boolean disposed = false;
        #endregion

        #region Utilities

        /// <summary>
        /// Gives the signature for the IsTrackParked menu action that takes a track and a property
        /// id.
        /// </summary>
        private delegate void GetTrackInfoHandler(TrackHandle track, string propertyId);
        protected delegate void HandleOpertationHandler(HandleController.HandleOperations operation);

        /// <summary>
        /// Converts the handle to handle list.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>returns a list of handles</returns>
        public delegate IEnumerable<TrackHandle> HandleToHandleListDelegate(Handle handle);

        /// <summary>
        /// Gives the signature that SuggestTrackLegend follows.
        /// </summary>
        private delegate String SetListHandleHandler(SetListHandle setList);
        public delegate void SetListHandleIntStringHandler(SetListHandle setList, int intValue2, string stringValue);

        public Weltezo.Titan.Controllers.Handles.Custom.SetListHandle GetSetListHandle(int setListId)
        {
            return setListInfoController.GetHandle(setListId);
        }

        public Weltezo.Titan.Controllers.Handles.Custom.TrackHandle GetTrackHandle(int trackId)
        {
            return trackInfoController.GetHandle(trackId);
        }

        /// <summary>
        /// Track ids become handles in list order, and ids with no handle are dropped. The result
        /// is never null: an unknown list gives an empty list.
        /// </summary>
        public List<TrackHandle> GetSetListTracks(SetListHandle setListHandle)
        {
            if (setListHandle != null)
            {
                SetListStateInfo setListInfo = setListInfoController.GetSetListInfo(setListHandle);
                if (setListInfo != null && setListInfo.SetListInfo != null)
                {
                    List<int> trackList = setListInfo.SetListInfo.TrackList;
                    return trackList.Select(trackId => GetTrackHandle(trackId)).Where(h => h != null).ToList();
                }
            }
            return new List<TrackHandle>();
        }

        public IEnumerable<SetListHandle> GetAllSetLists()
        {
            // Every handle of type SetListHandle that setListInfoController knows, cast to the
            // typed sequence.
            return this.setListInfoController.GetAllHandles(typeof(SetListHandle)).Cast<SetListHandle>();
        }
        public event EventHandler SetListsChanged;

        protected void OnSetListsChanged()
        {
            // Raised only when there are subscribers. handles_HandleReleased triggers it.
            if (SetListsChanged != null)
            {
                SetListsChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        public bool BindPagesToSetList
        {
            get
            {
                return this.bindPagesToSetList.Value;
            }
            set
            {
                this.bindPagesToSetList.Value = value;
            }
        }

        [MenuPropertyChanged("BindPagesToSetList")]
        void OnBindPagesToSetListChanged(object sender, EventArgs args)
        {
            // Expects ActionParameterChangedEventArgs whose NewValue is a Boolean.
            ActionParameterChangedEventArgs actionargs = args as ActionParameterChangedEventArgs;
            
            // If bindPagesToSetList is set, but did not have a value (nothin fired off yet)
            if ((bool)actionargs.NewValue && ActiveSetList == null)
            {
                // The first set list handle setListInfoController knows is taken, or null if there
                // are none.
                var list = setListInfoController.GetAllHandles(typeof(SetListHandle)).FirstOrDefault() as SetListHandle;

                // If there is a set list to fire, fire from the first track on the first set list
                if (list != null)
                {
                    // A list with no tracks passes null, and FireTrack then clears the active
                    // track.
                    this.FireTrack(this.GetSetListTracks(list).FirstOrDefault());
                }
            }
        }

        [MenuAction("NextTrack")]
        public void NextTrack()
        {
            NextTrack(1);
        }

        [MenuAction("PreviousTrack")]
        public void PreviousTrack()
        {
            NextTrack(-1);
        }

        private void NextTrack(int increment)
        {
            if (ActiveSetList != null)
            {
                SetListStateInfo info = ActiveSetList.Info;
                if (info != null)
                {
                    // With no active track the start index is -1, so after the increment NextTrack
                    // begins at the first track (index 0). PreviousTrack gives -2
                    // and fires nothing.
                    int index = -1;
                    if (ActiveTrack != null)
                    {
                        // IndexOf gives -1 when the active track is not in this list, so stepping
                        // forward starts again at the first track.
                        index = info.SetListInfo.TrackList.IndexOf(ActiveTrack.TitanId);
                    }

                    // For example, with TrackList [10, 11, 12], active track 10, track 11 parked
                    // and an increment of 1, the index goes to 1, skips to 2, and track 12 fires.
                    index += increment;
                    // Skip parked tracks
                    for (; (index >= 0 && index < info.SetListInfo.TrackList.Count) && IsTrackParked(info.SetListInfo.TrackList[index]); index += increment) ;

                    // Fire 
                    if (index >= 0 && index < info.SetListInfo.TrackList.Count)
                    {
                        FireTrack(info.SetListInfo.TrackList[index]);
                    }
                }
            }
        }

        /// <summary>
        /// checks whether a track is valid (part of a setlist)
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>true if it is</returns>
        [MenuAction("IsTrackValid", typeof(TrackTestHandler))]
        public bool IsTrackValid(TrackHandle handle)
        {
            // Zero or negative TitanIds count as invalid, the same threshold that
            // GetCopyMoveSourceTrackTitanIds uses.
            return ((handle != null) && (handle.TitanId > 0));
        }

        /// <summary>
        /// Gives the signature for the IsTrackValid menu action.
        /// </summary>
        private delegate bool TrackTestHandler(TrackHandle handle);

        /// <summary>
        /// Gives the signature for SelectListHandle.
        /// </summary>
        public delegate void handleHandler(Handle setListHandle);
    }
}
