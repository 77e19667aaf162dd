/*
 * Keeps the panel's handle groups, keyed by name, and routes every claim, release and move of a
 * handle through this controller, so the local groups and the remote handle store behind
 * TitanHandles stay in step. For a handle with StoreOnTitan set, the remote change is made first
 * under an AcwTransactionToken, and only then the local one, through ClaimHandleCommon,
 * ReleaseHandleCommon or MoveHandleCommon; other handles change locally only. Notifications from
 * other clients arrive through the HandlesClient callbacks and are applied with the same local
 * helpers. RevalidateAllHandles rebuilds local state from the remote store after errors or a world
 * change. The class also turns key presses into menu input, tracks a pending placeholder handle,
 * restricts which handles are enabled, and manages the handle worlds selected by CurrentWorldId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.MenuConverters;
using Wintellect.PowerCollections;
using Weltezo.Acw.Titan;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Handles.Direct;

namespace Weltezo.Titan.Controllers.Handles
{
    [MenuProvider("Handles")]
    public partial class HandleController : DistributedController, IHandleFunctionProvider, ILoadOldUserSettings, IDistributedMenuProperties, IHandleSearcher
    {
        #region Constructor

        /// <summary>
        /// Target of every InjectInput call in the key and selection actions; only the public
        /// constructor sets it.
        /// </summary>
        private MenuManager menuManager;

        /// <summary>
        /// Both converters are built around this controller in the constructor, so they can resolve
        /// handles through it when menu parameters named "handle" and "location" are converted.
        /// </summary>
        [MenuPropertyParameterConverter("handle", true)]
        private readonly HandleSearchMenuPropertyConverter handleSearchConverter;

        [MenuPropertyParameterConverter("location")]
        private readonly HandleLocationCastConverter handleLocationConverter;

        /// <summary>
        /// Order matters here. HandleTypes must exist before RegisterHandleTypes fills it, and
        /// RegisterHandleTypes also points rangeSelectCallback at RangeSelectFilter; the key
        /// actions pass that callback to the menu manager. RegisterInterfaces then publishes the
        /// controller and its events on Provider, and the legacy-settings client is registered
        /// last.
        /// </summary>
        public HandleController(MenuManager menuManager, IconController icons, DistributedPropertiesController distributedProperties)
            : base()
        {
            IconController = icons;
            HandleTypes = new Dictionary<string, Type>();
            handleSearchConverter = new HandleSearchMenuPropertyConverter(this);
            handleLocationConverter = new HandleLocationCastConverter(this);
            this.menuManager = menuManager;
            RegisterHandleTypes();
            RegisterInterfaces();

            this.RegisterOldUserSettingsClient(distributedProperties);
        }

        /// <summary>
        /// Leaves IconController, HandleTypes and menuManager unset and registers no handle types,
        /// events or child controllers; a subclass using it must not rely on anything the public
        /// constructor sets up.
        /// </summary>
        protected HandleController()
        {
        }

        #endregion

        #region Child Controllers

        /// <summary>
        /// May be null; OnValidSourceSelected checks it before mapping a handle's icon id into
        /// PendingIcon.
        /// </summary>
        protected IconController IconController
        {
            get;
            set;
        }

        public ProgrammerController Programmers
        {
            get;
            set;
        }

        #endregion

        #region Handle Types to Strings

        /// <summary>
        /// Maps an XML element name, which is also the type string stored with each remote handle,
        /// to the Handle subclass built for it. Load selects child elements by each key.
        /// RevalidateAllHandles, HandleNotifications_HandleClaimed and GetHandleFromId resolve
        /// remote type strings through this map, so a remote handle whose type string has no entry
        /// is skipped.
        /// </summary>
        protected Dictionary<string, Type> HandleTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Besides filling HandleTypes, this gives rangeSelectCallback its target, so it must run
        /// before any key action reaches the menu manager. The keys are the names written to XML
        /// and sent remotely, not type names: for example "cueHandle" builds a MemoryHandle and
        /// "rateMasterHandle" builds a ScaleableMasterHandle.
        /// </summary>
        private void RegisterHandleTypes()
        {
            rangeSelectCallback = RangeSelectFilter;

            RegisterHandleType("fixtureHandle", typeof(FixtureHandle));
            RegisterHandleType("playbackHandle", typeof(PlaybackHandle));
            RegisterHandleType("cueHandle", typeof(MemoryHandle));
            RegisterHandleType("chaseHandle", typeof(ChaseHandle));
            RegisterHandleType("cueListHandle", typeof(CueListHandle));
            RegisterHandleType("groupHandle", typeof(GroupHandle));
            RegisterHandleType("paletteHandle", typeof(PaletteHandle));
            RegisterHandleType("macroHandle", typeof(MacroHandle));
            RegisterHandleType("macroLibraryHandle", typeof(MacroLibraryHandle));
            RegisterHandleType("workspaceHandle", typeof(WorkspaceHandle));
            RegisterHandleType("masterHandle", typeof(MasterHandle));
            RegisterHandleType("rateMasterHandle", typeof(ScaleableMasterHandle));
            RegisterHandleType("abMasterHandle", typeof(ABMasterHandle));
            RegisterHandleType("trackHandle", typeof(TrackHandle));
            RegisterHandleType("KeyFrameShapeHandle", typeof(KeyFrameShapeHandle));

        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the name is already registered, so each
        /// element name maps to exactly one type. Registering later only affects shows loaded and
        /// remote handles resolved after the call.
        /// </summary>
        public void RegisterHandleType( string xmlNodeName, Type handleType)
        {
            HandleTypes.Add( xmlNodeName, handleType);
        }

        #endregion

        #region IController Interface

        /// <summary>
        /// The four events registered here are fired elsewhere in the controller:
        /// ValidSourceSelected by OnValidSourceSelected, OperationSucceeded by
        /// OnHandleOperationSucceeded, SingleSteppedPlaybackSelected when a single stepped playback
        /// is selected, and HaloSetByPicker by SetHaloToPickerColour.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Handles.Controller", this);
            Provider.RegisterProvider(this);

            // Events
            Provider.RegisterEvent("Handles.ValidSourceSelected");
            Provider.RegisterEvent("Handles.OperationSucceeded");
            Provider.RegisterEvent("Handles.SingleSteppedPlaybackSelected");
            Provider.RegisterEvent("Handles.HaloSetByPicker");

            // Child controllers added here receive the session through the Session setter when
            // they implement ITitanController.
            AddChildController(new CompatibilityController(this));
        }


        /// <summary>
        /// Called from Reset to put selection and editing state back to defaults. CurrentUserNumber
        /// is set after SourceHandles is cleared, so ValidateCurrentUserNumber runs on an empty
        /// selection and marks the number valid. CurrentWorldName is read again for the current
        /// world, which asks TitanHandles unless the id is the default world's.
        /// </summary>
        protected override void RefreshProperties()
        {
            SourceHandles.Clear();
            contextSensitiveInfo.Reset();
            handleOperationMode.Reset();
            copyLegends.Reset();
            retainPattern.Reset();
            pendingLegend.Reset();
            pendingNotes.Reset();
            pendingIcon.Reset();
            CurrentUserNumber = (AcwUserNumber)0;
            errorMessage.Reset();
            sourceHandle.Reset();
            sourceHandleLockState.Reset();
            swapWhenMoving.Reset();
            sourceHandleCanBeReleased.Reset();
            UpdateUnfoldActive();
            CurrentWorldName = GetHandleWorldLegend(CurrentWorldId);
        }

        #endregion

        #region Handle Claiming and Releasing


        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see groups added later and can
        /// change it.
        /// </summary>
        public Dictionary<string, HandleGroup> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Keyed by HandleGroup.Name; Initialise replaces both this dictionary and
        /// interlacedGroupParents with new ones.
        /// </summary>
        private Dictionary<string, HandleGroup> groups = new Dictionary<string, HandleGroup>();
        /// <summary>
        /// For each group name, the group that stands for it. AddGroup maps every group to itself,
        /// and Initialise then points the children of each non-hidden interlaced group at that
        /// interlaced parent.
        /// </summary>
        private Dictionary<string, HandleGroup> interlacedGroupParents = new Dictionary<string, HandleGroup>();

        /// <summary>
        /// groups.Add throws ArgumentException for a duplicate name, so DeclareGroup is the call to
        /// use when the group may already exist; the indexer write to interlacedGroupParents
        /// overwrites without error. Subscribing to PageChanged makes every page change of the
        /// group reach OnPageChanged, and from there the remote page index.
        /// </summary>
        public void AddGroup(HandleGroup group)
        {
            groups.Add(group.Name, group);
            interlacedGroupParents[group.Name] = group; // Fixture groups need to be overriden

            group.PageChanged += OnPageChanged;
            group.PageLegendChanged += OnPageLegendChanged;
        }

        /// <summary>
        /// Idempotent by name: a second group with an existing name is ignored and the existing
        /// instance is kept.
        /// </summary>
        public void DeclareGroup(HandleGroup group)
        {
            if (!groups.ContainsKey(group.Name))
            {
                AddGroup(group);
            }
        }

        public bool Vacant(Handle handle)
        {
            return Vacant(handle.Group, handle.Page, handle.Index);
        }

        /// <summary>
        /// Group throws ArgumentOutOfRangeException for an unknown group name. The group's own
        /// Unfolded flag is passed as the last argument.
        /// </summary>
        public bool Vacant(string group, int page, int index)
        {
            HandleGroup cGroup = Group(group);
            return cGroup.Vacant(page, index, false, cGroup.Unfolded);
        }

        /// <summary>
        /// Uses the group's current page, so the answer changes when the page is switched.
        /// </summary>
        public bool Vacant(string group, int index)
        {
            return Vacant(group, Group(group).Page, index);
        }


        /// <summary>
        /// For a StoreOnTitan handle the remote claim comes first. The handle is converted
        /// (ConvertHandleToAcw throws ArgumentException unless it is an ITitanItemHandle) and
        /// placed at the location its group computes. Only if TryClaimHandle succeeds is it added
        /// locally; a refused claim throws InvalidOperationException and leaves local state
        /// unchanged. Both branches clear PendingHandle first, which releases any pending
        /// placeholder before the real handle is claimed.
        /// </summary>
        public void ClaimHandle(AcwTransactionToken token, Handle handle)
        {
            if (handle.StoreOnTitan)
            {
                AcwHandle acwHandle = ConvertHandleToAcw(handle);
                AcwHandleLocation location = this.GetHandleLocationForHandleGroup(handle);
                // Only the type, TitanId and properties of the converted handle are kept. The
                // location is replaced by the group-computed one, which can differ from the raw
                // group, page and index that ConvertHandleToAcw put in.
                AcwHandle newHandle = new AcwHandle(location, acwHandle.Type, acwHandle.TitanId, acwHandle.Properties);

                if (TitanHandles.TryClaimHandle(token, newHandle, CurrentWorldId, Session.ClientId))
                {
                    this.PendingHandle = null;
                    this.ClaimHandleCommon(handle);
                }
                else
                {
                    throw new InvalidOperationException("Cannot claim the handle!");
                }
            }
            else
            {
                this.PendingHandle = null;
                this.ClaimHandleCommon(handle);
            }

        }

        /// <summary>
        /// A lighter claim, only for handles in an unassigned group. It adds the handle to its
        /// group and marks it claimed, but does not subscribe to PropertyChanged, raise
        /// HandleClaimed, clear PendingHandle or contact the remote store. A null handle, or one in
        /// any other group, throws ArgumentException.
        /// </summary>
        public void ClaimHandleLight(Handle handle)
        {
            if (handle == null || !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
            {
                throw new ArgumentException("The handle is a null reference or not unassigned. Claiming a real handle or a null reference is not allowed!");
            }
            HandleGroup cGroup = Group(handle.Group);

            cGroup.Add(handle);
            handle.Controller = this;
            handle.Claimed = true;
        }

        /// <summary>
        /// Accepts only the literal group names "Unassigned" and "FactoryContent". It performs a
        /// full local claim with events but no remote claim.
        /// </summary>
        public void ClaimUnassignedHandle(Handle handle)
        {
            if (handle.GroupName != "Unassigned" && handle.GroupName != "FactoryContent")
                throw new ArgumentException("Handle is not unassigned");
            this.PendingHandle = null;
            this.ClaimHandleCommon(handle);
        }

        /// <summary>
        /// Lets the handle's group decide the remote location, unlike GetHandleLocation, which
        /// copies the handle's group, page and index as they are. MoveHandle passes a
        /// HandleReference here to address an empty destination.
        /// </summary>
        private AcwHandleLocation GetHandleLocationForHandleGroup(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentException("The handle is a null reference. Cannot convert handle location for the handle group.");
            }
            HandleGroup cGroup = Group(handle.Group);
            return cGroup.GetAcwHandleLocationInGroup(handle);
        }

        /// <summary>
        /// Every full local claim goes through here, and ReleaseHandleCommon undoes each step. The
        /// order is: add to the group, attach the controller, mark claimed, listen for property
        /// changes, then raise the controller's HandleClaimed before the group's own notification.
        /// An unknown group makes Group throw before anything has changed.
        /// </summary>
        private void ClaimHandleCommon(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentException("The handle is a null reference. Claiming a handle with a null reference is not allowed!");
            }
            HandleGroup cGroup = Group(handle.Group);

            cGroup.Add(handle);
            handle.Controller = this;
            handle.Claimed = true;
            // ReleaseHandleCommon removes this subscription; each claim needs exactly one matching
            // release to keep a single subscription.
            handle.PropertyChanged += handle_PropertyChanged;

            OnHandleClaimed(handle);
            cGroup.OnHandleClaimed(handle);
        }

        /// <summary>
        /// Pushes a property change to the remote store only for StoreOnTitan handles, and only
        /// when the user authored it. Changes from other clients arrive through
        /// HandleNotifications_PropertyChanged with author MenuPropertyChanged, so they are not
        /// sent back. Failures are logged and swallowed, so the local value stays changed even if
        /// the remote write fails.
        /// </summary>
        void handle_PropertyChanged(object sender, HandlePropertyChangedEventArgs e)
        {
            try
            {
                Handle handle = sender as Handle;
                if (handle.StoreOnTitan &&  e.Author == MenuPropertyAuthorTypes.User)
                {
                    TitanHandles.SetPropertyValue(Session.CreateToken(), CurrentWorldId, Session.ClientId, GetHandleLocationForHandleGroup(handle), e.PropertyName, e.Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public event EventHandler<HandleEventArgs> HandleClaimed;

        /// <summary>
        /// Raised after the handle is in its group and marked claimed, so handlers can already look
        /// it up.
        /// </summary>
        private void OnHandleClaimed(Handle handle)
        {
            if (HandleClaimed != null)
                HandleClaimed( this, new HandleEventArgs(handle));
        }

        /// <summary>
        /// The move flag is true when the release is the first half of MoveHandleCommon, and false
        /// for a plain release.
        /// </summary>
        public event EventHandler<HandleReleasedEventArgs> HandleReleased;

        /// <summary>
        /// Release the handle and push it on the Titan
        /// </summary>
        /// <param name="handle"></param>
        public virtual void ReleaseHandle(AcwTransactionToken token, Handle handle)
        {
            // FactoryContent handles are never released. For a StoreOnTitan handle the remote
            // release is tried first, at the location from GetHandleLocation. If TryReleaseHandle
            // refuses, the method returns with nothing changed locally; otherwise the handle
            // leaves its group and HandleReleased is raised with move false.
            if (handle.Group != "FactoryContent")
            {

                if (handle.StoreOnTitan)
                {

                    AcwHandleLocation location = GetHandleLocation(handle);


                    // The last argument is true here, while MoveHandle's release into Unassigned
                    // passes false.
                    if (!TitanHandles.TryReleaseHandle(token, location, CurrentWorldId, Session.ClientId, true))
                    {
                        return;
                    }

                }
                OnHandleReleased(handle, false);

            }
        }

        /// <summary>
        /// Finds the group through the handle's current Group, so that value must still be the old
        /// location when this runs; MoveHandleCommon changes the location only after the release.
        /// </summary>
        private void ReleaseHandleCommon(Handle handle)
        {
            Group(handle.Group).Release(handle);
            handle.Claimed = false;
            handle.PropertyChanged -= handle_PropertyChanged;
            handle.Controller = null;
        }


        /// <summary>
        /// Listeners receive the handle already removed from its group, with Controller set to
        /// null.
        /// </summary>
        private void OnHandleReleased(Handle handle, bool move)
        {
            ReleaseHandleCommon(handle);

            if (HandleReleased != null)
                HandleReleased(this, new HandleReleasedEventArgs(handle, move));
        }


        /// <summary>
        /// Move the handle and push it to the Titan.
        /// </summary>
        /// <param name="handle"></param>
        public void MoveHandle(AcwTransactionToken token, Handle srcHandle, string group, int index)
        {

            // Uses the destination group's current page and never swaps, so an occupied
            // destination makes the move do nothing.
            MoveHandle(token, srcHandle, group, Group(group).Page, index, false);
        }

        /// <summary>
        /// Move the handle and push it to the Titan.
        /// </summary>
        /// <param name="handle"></param>
        public void MoveHandle(AcwTransactionToken token, Handle srcHandle, string group, int page, int index, bool swapIfRequired)
        {

            // Factory handles are never moved; a copy with legends is placed instead. For other
            // handles the path depends on whether source and destination are StoreOnTitan and
            // whether the destination is empty. The remote step comes before the local
            // MoveHandleCommon, except for a local ITitanItemHandle outside the unassigned groups,
            // which moves locally and is then claimed. Example: a StoreOnTitan handle moved from
            // index 3 to empty index 5 of group G, page 0, calls TryMoveHandle from (G,0,3) to G's
            // location for (G,0,5), then becomes (G,0,5) locally.
            if (srcHandle.Group == "FactoryContent")
            {
                // Do not move from the factory handle group Do copy instead
                Copy(token, srcHandle, group, page, index, true);
            }
            else
            {
                Handle destHandle = GetHandle(group, page, index);
                // Captured before anything moves, because the destination handle may be relocated
                // by the remote step below.
                var destHandleWasOnTitan = destHandle != null && destHandle.StoreOnTitan;
                // An occupied destination without swap permission, and a move onto itself, both
                // end without any change or error.
                if (destHandle != null && !swapIfRequired) return;
                if (destHandle == srcHandle) return;

                // A reference to the destination slot, used to ask the destination group for its
                // remote location.
                HandleReference des = new HandleReference(group, page, index);
                // A StoreOnTitan handle sent to Unassigned is released remotely (last argument
                // false) instead of moved, and then moved locally. If the release is refused,
                // nothing changes.
                if (srcHandle.StoreOnTitan && group == "Unassigned")
                {
                    if (TitanHandles.TryReleaseHandle(token, GetHandleLocation(srcHandle), CurrentWorldId, Session.ClientId, false))
                    {
                        this.MoveHandleCommon(srcHandle, new AcwHandleLocation(group, page, index), swapIfRequired);
                    }
                    return;
                }

                // A remote source going into an empty slot or onto another remote handle: the
                // remote store performs the move or swap. A refusal throws
                // InvalidOperationException with local state unchanged.
                if (srcHandle.StoreOnTitan && (destHandle == null || destHandleWasOnTitan))
                {
                    if (TitanHandles.TryMoveHandle(token, GetHandleLocation(srcHandle), GetHandleLocationForHandleGroup(des), CurrentWorldId, Session.ClientId, swapIfRequired))
                    {
                        this.MoveHandleCommon(srcHandle, new AcwHandleLocation(group, page, index), swapIfRequired);
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot move the handle!");
                    }

                }

                // A remote source going onto a local-only handle uses the same remote move, and
                // then the local move with the requested swap flag.
                if (srcHandle.StoreOnTitan && (destHandle != null && !destHandleWasOnTitan))
                {
                    if (TitanHandles.TryMoveHandle(token, GetHandleLocation(srcHandle), GetHandleLocationForHandleGroup(des), CurrentWorldId, Session.ClientId, swapIfRequired))
                    {
                        this.MoveHandleCommon(srcHandle, new AcwHandleLocation(group, page, index), swapIfRequired);
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot move the handle!");
                    }
                }

                // A local handle leaving an unassigned group is claimed remotely at the
                // destination before the local move. MacroLibraryHandle is kept out of this branch
                // and the next one, so it is only ever moved locally.
                if (!srcHandle.StoreOnTitan && destHandle == null && UnassignedHandleGroup.IsAnyUnassignedGroup(srcHandle.GroupName) && !(srcHandle is MacroLibraryHandle))
                {
                    AcwHandle acwHandle = ConvertHandleToAcw(srcHandle);
                    AcwHandleLocation location = GetHandleLocationForHandleGroup(new HandleReference(group, page, index));
                    AcwHandle newHandle = new AcwHandle(location, acwHandle.Type, acwHandle.TitanId, acwHandle.Properties);
                    if ((TitanHandles.TryClaimHandle(token, newHandle, CurrentWorldId, Session.ClientId)))
                    {
                        PendingHandle = null;
                        this.MoveHandleCommon(srcHandle, location, false);
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot move the handle as claim on Titan server failed");
                    }
                }
                else if (!srcHandle.StoreOnTitan && destHandle == null && !(srcHandle is MacroLibraryHandle) && srcHandle is ITitanItemHandle)
                {
                    // Other local handles with a TitanId move locally first and are then claimed
                    // remotely at the location their new group computes. If that claim is refused,
                    // the exception leaves the handle at its new local position.
                    this.MoveHandleCommon(srcHandle, new AcwHandleLocation(group, page, index), false);
                    AcwHandle acwHandle = ConvertHandleToAcw(srcHandle);
                    AcwHandleLocation location = GetHandleLocationForHandleGroup(srcHandle);
                    AcwHandle newHandle = new AcwHandle(location, acwHandle.Type, acwHandle.TitanId, acwHandle.Properties);
                    if ((TitanHandles.TryClaimHandle(token, newHandle, CurrentWorldId, Session.ClientId)))
                    {
                        PendingHandle = null;
                    }
                    else
                    {
                        throw new InvalidOperationException("Cannot move the handle as claim on Titan server failed");
                    }

                }
                else if (!srcHandle.StoreOnTitan && destHandle == null)
                {
                    // Local handles without a TitanId just move locally to the group-computed
                    // location.
                    this.MoveHandleCommon(srcHandle, GetHandleLocationForHandleGroup(des), swapIfRequired);
                }
                else if (!srcHandle.StoreOnTitan && destHandle != null)
                {
                    // This point is reached only with swapIfRequired true, since an occupied
                    // destination without swap returned earlier. When the occupant is remote, the
                    // store first moves it into the source's slot, with no swap; then the source
                    // moves locally into the destination. A refusal throws.
                    if (destHandleWasOnTitan)
                    {
                        if (TitanHandles.TryMoveHandle(token, GetHandleLocation(destHandle), GetHandleLocation(srcHandle), CurrentWorldId, Session.ClientId, false))
                        {
                            this.MoveHandleCommon(srcHandle, GetHandleLocation(destHandle), swapIfRequired);
                        }
                        else
                        {
                            throw new InvalidOperationException("Cannot move the handle as the target location is already claimed on Titan");
                        }
                    }
                }

                // A local source onto a local occupant is purely local. As in the branch above,
                // swapIfRequired is always true here, so MoveHandleCommon trades the two handles.
                if (!srcHandle.StoreOnTitan && destHandle != null && !destHandleWasOnTitan)
                {
                    this.MoveHandleCommon(srcHandle, GetHandleLocationForHandleGroup(des), swapIfRequired);

                }
            }
        }


        #endregion

        #region Handle Accessors

        /// <summary>
        /// Get a handle at the page specified or null if there is nothing there as in fact
        /// that handle doesn't exist
        /// </summary>
        /// <returns>the handle or null depending on what is in the field</returns>
        /// <param name="group">The handle group to return a handle from</param>
        /// <param name="page">The page of the handle group</param>
        /// <param name="index">The index of the handle in the group</param>
        [MenuAction("GetHandle")]
        public Handle GetHandle(string group, int page, int index)
        {
            // Unlike Group, an unknown group name gives null instead of an exception.
            if (groups.ContainsKey(group))
            {
                return groups[group].Item(page, index);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Gets the handle on the current page of the group, or null if there's no handle at that index and the group is not dynamic
        /// </summary>
        /// <param name="group">The handle group to return a handle from</param>
        /// <param name="index">The index of the handle on the current page</param>
        /// <returns></returns>
        [MenuAction("GetHandleOnCurrentPage")]
        public Handle GetHandle(string group, int index)
        {
            // Reads the group's current page, and likewise gives null for an unknown group.
            if (groups.ContainsKey(group))
            {
                return groups[group].Item(index);
            }
            else
            {
                return null;
            }
        }

        public Handle GetHandle(HandleReference handleReference)
        {
            // A HandleReference carries its own page, so this can address pages other than the
            // current one.
            return GetHandle(handleReference.Group, handleReference.Page, handleReference.Index);
        }

        /// <summary>
        /// Lets menus build a reference to a slot even when the slot is empty.
        /// </summary>
        [MenuAction("CreateHandleReference")]
        public HandleReference CreateHandleReference(string group, int page, int index)
        {
            return new HandleReference(group, page, index);
        }

        [MenuAction("GetTitanIdFromHandle", TestVisible=true)]
        public int GetTitanIdFromHandle(HandleReference handle)
        {
            // The slot must hold a handle that implements ITitanItemHandle; otherwise the cast
            // throws InvalidCastException, or reading TitanId fails on null.
            return ((ITitanItemHandle)GetHandle(handle)).TitanId;
        }

        [MenuAction("GetHandles", typeof(Func<IEnumerable<HandleReference>, IEnumerable<Handle>>))]
        public IEnumerable<Handle> GetHandles(IEnumerable<HandleReference> handleReferences)
        {
            // Each reference is resolved through GetHandle, and the results pass through
            // SelectNotNull.
            return handleReferences.SelectNotNull(reference => GetHandle(reference));
        }

        public Handle GetHandle(AcwHandleLocation location)
        {
            // Used for remote notifications, whose locations carry group, page and index.
            return GetHandle( location.Group, location.Page, location.Index);
        }

        public HandleGroup Group(string group)
        {
            HandleGroup handleGroup;
            // Throws ArgumentOutOfRangeException for an unknown name. Callers that must tolerate
            // unknown names check groups.ContainsKey first, as GetHandle and Load do.
            if (!groups.TryGetValue(group, out handleGroup))
            {
                throw new ArgumentOutOfRangeException("Request for an unknown group " + group);
            }
            return handleGroup;
        }

        public HandleGroup GetInterlacedGroupParent(string group)
        {
            HandleGroup handleGroup;
            // Same rule as Group, but over interlacedGroupParents.
            if (!interlacedGroupParents.TryGetValue(group, out handleGroup))
            {
                throw new ArgumentOutOfRangeException("Request for an unknown group " + group);
            }
            return handleGroup;
        }

        public HandleGroup this[string group]
        {
            get
            {
                return Group(group);
            }
        }

        [MenuAction("InvalidateLevelMatch", typeof(GroupItemSelectHandler))]
        public void InvalidateLevelMatch(string group, int index)
        {
            // Looks only at the current page; an empty slot, or a handle that is not an
            // ILevelMatchHandle, is ignored.
            var destinationFixture = this.GetHandle(group, index) as ILevelMatchHandle;
            if (destinationFixture != null)
            {
                destinationFixture.IsMatched = false;
            }
        }

        [MenuAction("ClearAllLevelMatching", typeof(VoidHandler))]
        public void ClearAllLevelMatching()
        {
            // Covers every group, including the unassigned and factory groups, and every handle
            // each group reports through AllHandles.
            foreach (var handleGroup in groups.Values)
            {
                foreach (var handle in handleGroup.AllHandles())
                {
                    if (handle is ILevelMatchHandle)
                    {
                        ((ILevelMatchHandle)handle).IsMatched = false;
                    }
                }
            }
        }

        #endregion

        #region "Holding Over"

        public void HoldHandle(Handle item)
        {
            // Holding is tracked per group. MoveHandleCommon reads the held state before a move
            // and applies it again at the destination.
            Group(item.Group).HoldHandle(item);
        }

        public void ReleaseHeldHandle(Handle item)
        {
            Group(item.Group).ReleaseHeldHandle(item);
        }

        /// <summary>
        /// Defaults to Normal. Its change handler copies the value into every existing group's
        /// HoldOverride, and Initialise copies it into each group it creates, so groups made later
        /// also follow it.
        /// </summary>
        [MenuProperty("HandlesHeldover")]
        readonly DistributedProperty<HandleHoldStates> handlesHeldover = new DistributedProperty<HandleHoldStates>(HandleHoldStates.Normal) { DisplayName = "Handles Hold Over" };
        /// <summary>
        /// Get and Set whether handles should be held over by default or normal behaviour when handles are touched.
        /// </summary>
        public HandleHoldStates HandlesHeldover
        {
            get { return handlesHeldover.Value; }
            set { handlesHeldover.Value = value; }
        }

        /// <summary>
        /// Runs on every change of the property and overwrites HoldOverride on all groups,
        /// including any a caller set by hand.
        /// </summary>
        [MenuPropertyChanged("HandlesHeldover")]
        private void HandlesHeldover_ValueChanged(object sender, EventArgs eventArgs)
        {
            foreach (var handleGroup in groups.Values)
            {
                handleGroup.HoldOverride = HandlesHeldover;
            }
        }
        #endregion

        #region Handles restriction


        /// <summary>
        /// Null means no restriction: HandlesRestricted is false and IsHandleEnabled returns true
        /// for every handle. A non-null list, even an empty one, enables only its members.
        /// </summary>
        private List<Handle> enabledHandles;

        /// <summary>
        /// Works out which handles change enabled state, so only those are refreshed. Going from no
        /// restriction to a set refreshes every handle outside the set. Going from a set to no
        /// restriction refreshes every handle outside the old set. Going from one set to another
        /// refreshes their symmetric difference: old {A, B} and new {B, C} refresh A and C.
        /// GetAllHandles(false) leaves out unassigned, interlaced-group and import handles.
        /// </summary>
        public void SetEnabledHandles(IEnumerable<Handle> handles)
        {
            IEnumerable<Handle> handlesToRefresh;
            if (this.enabledHandles == null)
            {
                if (handles == null)
                {
                    // Already unrestricted and staying so, so there is nothing to refresh.
                    return;
                }
                else
                {
                    handlesToRefresh = Algorithms.SetDifference(GetAllHandles(false), handles);
                }
            }
            else if (handles == null)
            {
                handlesToRefresh = Algorithms.SetDifference(GetAllHandles(false), this.enabledHandles);
            }
            else
            {
                handlesToRefresh = Algorithms.SetSymmetricDifference(handles, this.enabledHandles);
            }

            // The new list is stored, as a copy, before any handler runs, so OnContentChange
            // already sees the new state through IsHandleEnabled.
            this.enabledHandles = (handles == null ? null : new List<Handle>(handles));
            foreach (var handle in handlesToRefresh)
            {
                handle.OnContentChange(false);
            }
        }

        [MenuAction("ClearEnabledHandles", typeof(VoidHandler))]
        public void ClearEnabledHandles()
        {
            SetEnabledHandles(null);
        }

        /// <summary>
        /// List.Contains uses Handle equality, so a handle counts as enabled only if it equals an
        /// entry stored by SetEnabledHandles.
        /// </summary>
        public bool IsHandleEnabled(Handle handle)
        {
            return (!HandlesRestricted || this.enabledHandles.Contains(handle));
        }

        /// <summary>
        /// Are the handles enabled currently, if not then they
        /// may be restricted by a filter
        /// </summary>
        public bool HandlesRestricted
        {
            get { return (this.enabledHandles != null); }
        }

        /// <summary>
        /// Set to RangeSelectFilter in RegisterHandleTypes and passed to every InjectInput call.
        /// </summary>
        private RangeSelectFilterHandler rangeSelectCallback;

        /// <summary>
        /// Supplies the "handles" parameter for range input from the indexes on the group's current
        /// page, unless the caller already gave one, as SelectHandles does. An empty slot becomes a
        /// HandleReference for that index, so the list keeps one entry per index, in the given
        /// order.
        /// </summary>
        private void RangeSelectFilter(string group, List<int> indexes, ActionParameterDictionary parameters)
        {
            // Check whether we already have a handle list, so downstream functions don't need
            // to do this
            if (!parameters.ContainsKey("handles"))
            {
                var handles = new List<Handle>();
                foreach (int index in indexes)
                {
                    Handle handle = this.GetHandle(@group, index);
                    if (handle == null)
                    {
                        handle = new HandleReference(Group(@group), index);
                    }
                    handles.Add(handle);
                }
                parameters.Set(new ActionParameter("handles", handles));
            }
        }

        #endregion

        #region Key Actions
        public delegate void KeyActionHandler(string keyClass, MenuEventTypes eventType, string keyGroup, int keyIndex, string keyName, DateTime timeStamp);

        [MenuAction("HandleKeyAction", typeof(KeyActionHandler))]
        public void HandleKeyAction(string keyClass, MenuEventTypes eventType, string keyGroup, int keyIndex, string keyName, DateTime timeStamp)
        {
            // Resolved on the group's current page.
            Handle handle = GetHandle(keyGroup, keyIndex);
            Handle shadowedHandle = null;
            // For PresetFlashes keys other than touches, the handle at the same index in Presets
            // is sent along as shadowedHandle.
            if (keyGroup == "PresetFlashes" && keyName != "Touch")
            {
                shadowedHandle = GetHandle("Presets", keyIndex); // don't really need to feed this back all sources are passed as handles parameter
            }

            // An empty slot is sent under the path "Handle.Empty" with a HandleReference as its
            // handle, so menus still get a group and index. An occupied slot is routed by the
            // handle's own HandlePath.
            if (handle == null)
            {
                handle = new HandleReference(Group(keyGroup), keyIndex);
                menuManager.InjectInput(eventType, "Handle.Empty", keyGroup, keyIndex, keyClass, rangeSelectCallback, new ActionParameter("handle", handle), new ActionParameter("keyClass", keyClass), new ActionParameter("shadowedHandle", shadowedHandle), new ActionParameter("type", keyName), new ActionParameter("timeStamp", timeStamp));
            }
            else
            {
                menuManager.InjectInput(eventType, handle.HandlePath, keyGroup, keyIndex, keyClass, rangeSelectCallback, new ActionParameter("handle", handle), new ActionParameter("keyClass", keyClass), new ActionParameter("shadowedHandle", shadowedHandle), new ActionParameter("type", keyName), new ActionParameter("timeStamp", timeStamp));
            }
        }

        public delegate void HandleKeyActionRangeHandler(string keyClass, MenuEventTypes eventType, string keyGroup, List<int> indexes, string keyName );

        [MenuAction("HandleKeyActionRange", typeof(HandleKeyActionRangeHandler))]
        public void HandleKeyActionRange(string keyClass, MenuEventTypes eventType, string keyGroup, List<int> indexList, string keyName )
        {
            // The path comes from the first index only, so the whole range is routed by the type
            // of its first slot, or "Handle.Empty" if that slot is empty. An empty indexList
            // throws ArgumentOutOfRangeException. No handles are passed, so RangeSelectFilter
            // builds them.
            Handle handle = GetHandle(keyGroup, indexList[0]);
            string path = "Handle.Empty";
            if (handle != null)
            {
                path = handle.HandlePath;
            }

            // Don't actually do anything we are handling it on the range select event..
            menuManager.InjectInput(eventType, path, keyGroup, indexList, keyClass, rangeSelectCallback, new ActionParameter("type", keyName), new ActionParameter("keyClass", keyClass ));
        }
        #endregion

        #region Selected Handles

        protected delegate void SelectHandlesHandler(IEnumerable<Handle> selected, string keyClass, string keyName);


        [MenuAction("SelectHandles", typeof(SelectHandlesHandler))]
        public void SelectHandles(IEnumerable<Handle> selectedHandles, string keyClass, string keyName)
        {
            // An empty selection does nothing. The first handle's path, group and index address
            // the input, and every handle's Index goes into indexList.
            var singleHandle = selectedHandles.FirstOrDefault();
            if (singleHandle != null)
            {
                var indexList = selectedHandles.Select(item => item.Index).ToList();

                // A single handle is replayed as a key press: a KeyMouseDown followed by a
                // KeyMouseUp with the same parameters. Both carry "handles", so RangeSelectFilter
                // leaves them alone.
                if (indexList.Count == 1)
                {
                    menuManager.InjectInput(MenuEventTypes.KeyMouseDown, singleHandle.HandlePath, singleHandle.Group, singleHandle.Index, keyClass, rangeSelectCallback,
                        new ActionParameter("handle", singleHandle), new ActionParameter("keyClass", keyClass),
                        new ActionParameter("shadowedHandle", null), new ActionParameter("type", keyName),
                        new ActionParameter("indexList", indexList),
                        new ActionParameter("handles", selectedHandles));

                    menuManager.InjectInput(MenuEventTypes.KeyMouseUp, singleHandle.HandlePath, singleHandle.Group, singleHandle.Index, keyClass, rangeSelectCallback,
                        new ActionParameter("handle", singleHandle), new ActionParameter("keyClass", keyClass),
                        new ActionParameter("shadowedHandle", null), new ActionParameter("type", keyName),
                        new ActionParameter("indexList", indexList),
                        new ActionParameter("handles", selectedHandles));
                }
                else
                {

                    // Several handles become one KeyMouseUpRange event carrying the whole
                    // selection.
                    menuManager.InjectInput(MenuEventTypes.KeyMouseUpRange, singleHandle.HandlePath, singleHandle.Group, singleHandle.Index, keyClass, rangeSelectCallback,
                        new ActionParameter("handles", selectedHandles), new ActionParameter("keyClass", keyClass),
                        new ActionParameter("shadowedHandle", null), new ActionParameter("type", keyName),
                        new ActionParameter("indexList", indexList));
                }
            }
        }


        [MenuAction("PreviewSelectHandles", typeof(SelectHandlesHandler))]
        public void PreviewSelectHandles(IEnumerable<Handle> selectedHandles, string keyClass, string keyName)
        {
            // Always sends KeyMouseActiveRange, even for a single handle, and never a key down or
            // up.
            var singleHandle = selectedHandles.FirstOrDefault();
            if (singleHandle != null)
            {
                var indexList = selectedHandles.Select(item => item.Index).ToList();
                    menuManager.InjectInput(MenuEventTypes.KeyMouseActiveRange, singleHandle.HandlePath, singleHandle.Group, singleHandle.Index, keyClass, rangeSelectCallback,
                        new ActionParameter("handles", selectedHandles), new ActionParameter("keyClass", keyClass),
                        new ActionParameter("shadowedHandle", null), new ActionParameter("type", keyName),
                        new ActionParameter("indexList", indexList));
            }
        }
        #endregion

        #region Misc
        protected delegate string StringFromHandleHandler(Handle handle);

        [MenuAction("GetPath", typeof(StringFromHandleHandler))]
        public string GetHandlePath(Handle handle)
        {
            // Returns the literal "Null" for a missing handle, so menus can match it as a path
            // string.
            if (handle == null)
            {
                return "Null";
            }
            return handle.HandlePath;
        }

        [MenuAction("GetGroup", typeof(StringFromHandleHandler))]
        public string GetHandleGroup(Handle handle)
        {
            // Uses the same "Null" convention as GetHandlePath.
            if (handle != null)
            {
                return handle.Group;
            }
            return "Null";
        }

        [MenuAction("IsClaimed", typeof(PlaybackController.HandleTestHandler))]
        public bool IsClaimed( Handle handle)
        {
            // Null counts as not claimed, so IsNotClaimed is true for null.
            return (handle!=null && handle.Claimed);
        }

        [MenuAction("IsNotClaimed", typeof(PlaybackController.HandleTestHandler))]
        public bool IsNotClaimed(Handle handle)
        {
            return !IsClaimed(handle);
        }
        #endregion

        #region Copy Controller

        /// <summary>
        /// The current selection: each selected handle mapped to its slot offset from the start of
        /// the selection, as computed in ProcessHandlesInRange. Copy, move and link place each
        /// handle at the destination index plus its offset. RefreshProperties and ClearSelection
        /// empty it.
        /// </summary>
        private Dictionary<Handle, int> sourceHandles = new Dictionary<Handle, int>();

        Dictionary<Handle, int> SourceHandles
        {
            get { return sourceHandles; }
            set { sourceHandles = value; }
        }

        /// <summary>
        /// Starts true; the SourceHandleEmpty setter also sets an error message whenever it is set
        /// to true.
        /// </summary>
        [MenuProperty("SourceHandle.Empty")]
        readonly MenuProperty<bool> sourceHandleEmpty = new MenuProperty<bool>(true);

        [MenuProperty("ContextHandles")]
        readonly MenuProperty<List<Handle>> contextHandles = new MenuProperty<List<Handle>>(new List<Handle>());

        /// <summary>
        /// Holds a provider description, "Empty Handle" or "Group of Handles"; RefreshProperties
        /// resets it.
        /// </summary>
        [MenuProperty("ContextSensitiveInfo")]
        readonly MenuProperty<string> contextSensitiveInfo = new MenuProperty<string>(string.Empty);

        [MenuProperty("SourceHandle")]
        readonly MenuProperty<Handle> sourceHandle = new MenuProperty<Handle>(null);

        [MenuProperty("SourceHandle.LockState")]
        readonly MenuProperty<HandleGroup.LockStates> sourceHandleLockState = new MenuProperty<HandleGroup.LockStates>(HandleGroup.LockStates.Unlocked);

        [MenuProperty("SourceHandle.CanBeReleased")]
        readonly MenuProperty<bool> sourceHandleCanBeReleased = new MenuProperty<bool>(true);

        /// <summary>
        /// Defaults to copy. SetCopyMode parses the enum name, and the mode decides both how
        /// sources are validated and what MoveCopyLinkHandle does.
        /// </summary>
        [MenuProperty("OperationMode")]
        readonly MenuProperty<HandleOperations> handleOperationMode = new MenuProperty<HandleOperations>(HandleOperations.copy);

        [MenuProperty("CanQuickAssign")]
        readonly MenuProperty<bool> canQuickAssign = new MenuProperty<bool>(false);

        /// <summary>
        /// Defaults to true. CopyDestination copies it into each HandleOperation, while the Move
        /// menu action always turns swapping off.
        /// </summary>
        [MenuProperty("Move.SwapIfRequired")]
        readonly MenuProperty<bool> swapWhenMoving = new MenuProperty<bool>(true);

        [MenuProperty("AllowDeleteFixtures")]
        readonly MenuProperty<bool> allowDeleteFixtures = new MenuProperty<bool>(false);

        [MenuProperty("AllowEditWorkspaces")]
        readonly MenuProperty<bool> allowEditWorkspaces = new MenuProperty<bool>(false);

        /// <summary>
        /// Defaults to true; GetHandlesInRange and the confirm actions read it when they compute
        /// offsets.
        /// </summary>
        [MenuProperty("RetainPattern")]
        readonly MenuProperty<bool> retainPattern = new MenuProperty<bool>(true);

        /// <summary>
        /// Never written directly in this controller; the ErrorMessage setter sets it from whether
        /// the message is empty.
        /// </summary>
        [MenuProperty("ErrorState")]
        readonly MenuProperty<bool> errorState = new MenuProperty<bool>(false);

        [MenuProperty("ErrorMessage")]
        readonly MenuProperty<string> errorMessage = new MenuProperty<string>(string.Empty);

        [MenuProperty("CopyLegends")]
        readonly MenuProperty<bool> copyLegends = new MenuProperty<bool>(true);

        [MenuProperty("PendingNotes")]
        readonly MenuProperty<string> pendingNotes = new MenuProperty<string>(string.Empty);

        [MenuProperty("PendingLegend")]
        readonly MenuProperty<string> pendingLegend = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Starts as null, unlike the other pending strings; a multi-handle selection sets it back
        /// to null.
        /// </summary>
        [MenuProperty("PendingIcon")]
        readonly MenuProperty<string> pendingIcon = new MenuProperty<string>(null);

        /// <summary>
        /// SetHalos applies this value to the selection.
        /// </summary>
        [MenuProperty("PendingHalo")]
        readonly MenuProperty<AcwColour> pendingHalo = new MenuProperty<AcwColour>(AcwColour.Empty);

        /// <summary>
        /// Named halo colours listed by GetHaloSystemColours and applied by
        /// SetPendingHaloToSystemColour; a name not in this table clears the halo instead.
        /// </summary>
        private Dictionary<string, AcwColour> HaloSystemColours = new Dictionary<string, AcwColour>()
        {
            { "Red", new AcwColour(255, 225, 15, 0) },
            { "Orange", new AcwColour(255, 234, 80, 0) },
            { "Brown", new AcwColour(255, 197, 127, 0) },
            { "Yellow", new AcwColour(255, 185, 178, 0) },
            { "Green", new AcwColour(255, 91, 172, 18) },
            { "Light Green", new AcwColour(255, 16, 193, 74) },
            { "Blue", new AcwColour(255, 30, 99, 179) },
            { "Cyan", new AcwColour(255, 16, 193, 158) },
            { "Violet", new AcwColour(255, 136, 54, 249) },
            { "Red Violet", new AcwColour(255, 177, 0, 154) }
        };

        [MenuPropertyConverter("HaloConverter")]
        readonly HandleHaloConverter handleHaloConverter = new HandleHaloConverter();

        /// <summary>
        /// Starts Empty; every write revalidates it against the current selection.
        /// </summary>
        [MenuProperty("CurrentUserNumber")]
        readonly MenuProperty<AcwUserNumber> currentUserNumber = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty);

        [MenuProperty("CurrentUserNumberValid")]
        readonly MenuProperty<bool> currentUserNumberValid = new MenuProperty<bool>(false);

        /// <summary>
        /// ShowInfoPage sets this true only when it found some info text.
        /// </summary>
        [MenuProperty("ContextInfoVisible")]
        readonly MenuProperty<bool> contextInfoVisibile = new MenuProperty<bool>(false);

        [MenuProperty("Unfold.Active")]
        readonly MenuProperty<bool> unfoldActive = new MenuProperty<bool>(false);

        [MenuProperty("Unfold.IsGroupUnfoldedOnPresets")]
        readonly MenuProperty<bool> groupUnfoldedOnPresets = new MenuProperty<bool>(false);

        private const string ContextInfoPageName = "contextInfo";

        /// <summary>
        /// Maps a handle's exact runtime type to the provider that implements its operations;
        /// RegisterHandleActionsController fills it. Lookups use GetType(), so a subclass needs its
        /// own registration. Most dispatch methods index it directly and throw KeyNotFoundException
        /// for an unregistered type; GetInfo, GetUserNumber, GetAllHandles(Type) and the id and
        /// user-number lookups return a default instead.
        /// </summary>
        Dictionary<Type, IHandleFunctionProvider> handleTypeToFunctorMap = new Dictionary<Type, IHandleFunctionProvider>();
        /// <summary>
        /// Maps a handle path string to its type, so SelectSourceFromUserNumber can go from a menu
        /// path to a provider.
        /// </summary>
        Dictionary<string, Type> handlePathToTypeMap = new Dictionary<string, Type>();

        /// <summary>
        /// Exposed as SyncRoot; Load holds it for the whole load.
        /// </summary>
        object criticalSyncObject = new object();
        
        #endregion

        #region Pending Handle

        [MenuProperty("PendingHandle")]
        readonly MenuProperty<Custom.PendingHandle> pendingHandle = new MenuProperty<Custom.PendingHandle>(null);

        public Custom.PendingHandle PendingHandle
        {
            get { return pendingHandle.Value; }
            // Changing the pending handle releases the previous one under its own "Release Handle"
            // token, then claims the new one locally through ClaimHandleCommon; setting the same
            // value does nothing. ClaimHandle, ClaimUnassignedHandle and MoveHandleCommon set this
            // to null, so a real claim always displaces the pending placeholder.
            private set
            {
                if (pendingHandle.Value != value)
                {
                    if (pendingHandle.Value != null)
                    {
                        ReleaseHandle(Session.CreateToken("Release Handle"), pendingHandle.Value);
                    }
                    pendingHandle.Value = value;
                    if (value != null)
                    {
                        ClaimHandleCommon(value);
                    }
                }
            }
        }

        [MenuAction("SetPendingHandle", typeof(GroupItemSelectHandler))]
        public void SetPendingHandle(string group, int index)
        {
            // Groups[group] throws KeyNotFoundException for an unknown name; the placeholder is
            // built for that group and index.
            this.PendingHandle = new Weltezo.Titan.Controllers.Handles.Custom.PendingHandle(this.Groups[group], index);
        }

        [MenuAction("ClearPendingHandle", typeof(VoidHandler))]
        public void ClearPendingHandle()
        {
            this.PendingHandle = null;
        }

        #endregion
        #region Support for Legacy User Settings

        public void LoadOldUserSettings(XmlNode node)
        {
            // A null node is accepted and ignored.
            if (node != null)
            {
                // Only the element named by XmlNodeName, "handleController", is accepted.
                if (node.Name != XmlNodeName)
                {
                    throw new ApplicationException("Attempt to load HandleController settings from a node that isn't handleController");
                }

                // Reads the value attribute of a ForceHandlesHeldover child. "true" maps to
                // OverrideOn and "false" to OverrideOff, in any letter case; a value bool.TryParse
                // rejects leaves HandlesHeldover unchanged.
                XmlNode handlesHeldoverElement = node.SelectSingleNode("ForceHandlesHeldover/@value");
                if (handlesHeldoverElement != null)
                {
                    bool handlesHeldover = true;
                    if (bool.TryParse(handlesHeldoverElement.Value, out handlesHeldover))
                    {
                        this.HandlesHeldover = handlesHeldover ? HandleHoldStates.OverrideOn : HandleHoldStates.OverrideOff;
                    }
                }
            }
        }

        /// <summary>
        /// Writes nothing and leaves the writer untouched.
        /// </summary>
        public void SaveUserSettings(XmlWriter writer)
        {
            // empty user save any more
        }

        #endregion

        /// <summary>
        /// Backing field of Session; only the Session setter writes it, which keeps the event
        /// subscriptions paired with it.
        /// </summary>
        private ITitanSession session;

        public AcwHandle ConvertHandleToAcw(Handle handle)
        {
            // Only handles with a TitanId can be sent to the remote store; anything else throws
            // ArgumentException.
            if (!(handle is ITitanItemHandle))
            {
                throw new ArgumentException(
                    "Tried to send a handle item to Titan which wasn't associated with a Titan ID - handle must derive from ITitanItemHandle");
            }
            Dictionary<string, string> properties = handle.GetAllProperties();
            // The type string is VirtualXmlNodeName, the same key space as HandleTypes, so the
            // handle can be rebuilt from the remote record. The location is the handle's raw
            // group, page and index.
            AcwHandle acwHandle = new AcwHandle(GetHandleLocation(handle), handle.VirtualXmlNodeName,
                ((ITitanItemHandle)handle).TitanId, properties);
            return acwHandle;
        }

        internal static AcwHandleLocation GetHandleLocation(Handle handle)
        {
            // Copies group, page and index as they are, without asking the group; compare
            // GetHandleLocationForHandleGroup.
            return new AcwHandleLocation(handle.Group, handle.Page, handle.Index);
        }

        #region Page Changed

        public void OnPageChanged(object sender, EventArgs e)
        {
            // Skipped while there is no session or no client; the SyncPagesWithTitan flag is sent
            // along with the page index.
            if (Session != null && TitanHandles != null)
            {
                TitanHandles.SetPageIndex(((HandleGroup)sender).Name, ((HandleGroup)sender).Page, CurrentWorldId, Session.ClientId, SyncPagesWithTitan);
            }
        }

        public void OnPageLegendChanged(object sender, EventArgs<int> e)
        {
        }

        #endregion
        #region Properties
        /// <summary>
        /// Defaults to false. Save writes it as the worldPageSync attribute and Load reads it back.
        /// It decides whether page changes from others are applied, and it is passed with each page
        /// index sent remotely.
        /// </summary>
        [MenuProperty("SyncPagesWithTitan")]
        readonly MenuProperty<bool> syncPagesProperty = new MenuProperty<bool>(false);

        public bool SyncPagesWithTitan
        {
            get { return this.syncPagesProperty.Value; }
            set { this.syncPagesProperty.Value = value; }
        }

        private void HandleNotifications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Changes that started here were already applied locally, so they are skipped by
                // client id.
                if (e.ClientId != Session.ClientId)
                {
                    Handle handle = GetHandle(e.Location);
                    if (handle != null)
                    {
                        // Written with author MenuPropertyChanged, so handle_PropertyChanged does
                        // not push the value back.
                        handle.SetProperty(e.PropertyId, e.NewValue, MenuPropertyAuthorTypes.MenuPropertyChanged);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while applying a notification is followed by a full
                // RevalidateAllHandles, which rebuilds local handles from the remote store; the
                // other notification handlers follow the same pattern.
                ExceptionManager.LogException(ex, TraceEventType.Error);
                this.RevalidateAllHandles();
            }
        }

        private void HandleNotifications_PageIndexChanged(object sender, PageIndexChangedEventArgs e)
        {
            // Applied when page syncing is on and the change is marked shared, or whenever the
            // server reports Offline mode; the client id is not checked. ChangePage ignores groups
            // that are unfolded.
            if ((SyncPagesWithTitan && e.Shared) || (Session.ServerInfo != null && Session.ServerInfo.ServerMode == AcwDeviceMode.Offline))
            {
                try
                {
                    this.ChangePage(e.Group, e.Index);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    this.RevalidateAllHandles();
                }
            }
        }


        private void HandleNotifications_PageLegendChanged(object sender, PageLegendChangedEventArgs e)
        {
            try
            {
                if (e.ClientId != Session.ClientId)
                {

                    // The legend is applied later through BeginInvoke, so exceptions thrown inside
                    // the queued action happen outside this try block.
                    Action action = () =>
                    {
                        this.Group(e.Group).SetPageName(e.Index, e.Legend);
                    };
                    BeginInvoke(action);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                this.RevalidateAllHandles();
            }
        }

        #endregion

        #region Session and Client

        public ITitanSession Session
        {
            get { return session; }
            // Moves the Connected and Disconnected subscriptions from the old session to the new
            // one, so a replaced session no longer drives this controller. Null is allowed and
            // only detaches. The session is then handed to every child controller that implements
            // ITitanController.
            set
            {
                if (session != null)
                {
                    session.Connected -= this.OnSessionConnected;
                    session.Disconnected -= this.OnSessionDisconnected;
                }
                session = value;
                if (session != null)
                {
                    session.Connected += this.OnSessionConnected;
                    session.Disconnected += this.OnSessionDisconnected;
                }


                foreach (Controller controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }


        /// <summary>
        /// Backing field of HandlesClient; set on connect and cleared on disconnect.
        /// </summary>
        TitanClientAdaptor<IHandles, IHandlesNotificationsEvents> titanHandlesClient;

        protected TitanClientAdaptor<IHandles, IHandlesNotificationsEvents> HandlesClient
        {
            get { return titanHandlesClient; }
            set
            {
                // Assigning the same client does nothing. Otherwise the callback handlers are
                // detached from the old client and attached to the new one, so notifications come
                // only from the current client.
                if (titanHandlesClient != value)
                {
                    if (titanHandlesClient != null)
                    {
                        titanHandlesClient.CallbackEvents.HandleClaimed -= this.HandleNotifications_HandleClaimed;
                        titanHandlesClient.CallbackEvents.HandleReleased -= this.HandleNotifications_HandleReleased;
                        titanHandlesClient.CallbackEvents.HandlesMoved -= this.HandleNotifications_HandleMoved;
                        titanHandlesClient.CallbackEvents.HandlesReset -= this.HandleNotifications_HandlesReset;
                        titanHandlesClient.CallbackEvents.PageIndexChanged -= this.HandleNotifications_PageIndexChanged;
                        titanHandlesClient.CallbackEvents.PageLegendChanged -= this.HandleNotifications_PageLegendChanged;
                        titanHandlesClient.CallbackEvents.HandleWorldPropertyChanged -= this.OnHandleWorldPropertyChanged;
                        titanHandlesClient.CallbackEvents.HandleWorldDeleted -= this.OnHandleWorldDeleted;

                    }
                    titanHandlesClient = value;
                    if (titanHandlesClient != null)
                    {
                        titanHandlesClient.CallbackEvents.HandleClaimed += this.HandleNotifications_HandleClaimed;
                        titanHandlesClient.CallbackEvents.HandleReleased += this.HandleNotifications_HandleReleased;
                        titanHandlesClient.CallbackEvents.HandlesMoved += this.HandleNotifications_HandleMoved;
                        titanHandlesClient.CallbackEvents.HandlesReset += this.HandleNotifications_HandlesReset;
                        titanHandlesClient.CallbackEvents.PageIndexChanged += this.HandleNotifications_PageIndexChanged;
                        titanHandlesClient.CallbackEvents.PageLegendChanged += this.HandleNotifications_PageLegendChanged;
                        titanHandlesClient.CallbackEvents.PropertyChanged += this.HandleNotifications_PropertyChanged;
                        titanHandlesClient.CallbackEvents.HandleWorldPropertyChanged += this.OnHandleWorldPropertyChanged;
                        titanHandlesClient.CallbackEvents.HandleWorldDeleted += this.OnHandleWorldDeleted;
                    }
                }
            }
        }

        public virtual IHandles TitanHandles
        {
            get
            {
                // Null while disconnected, because HandlesClient is set only in OnSessionConnected
                // and cleared in OnSessionDisconnected; code that may run offline tests it before
                // use.
                if (HandlesClient != null)
                {
                    return HandlesClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }


        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The subscribe and unsubscribe callbacks read CurrentWorldId when they run, not when
            // the client is created, so they follow later world changes.
            this.HandlesClient = Session.GetClient<IHandles, IHandlesNotificationsEvents>(
                c => c.SubscribeToShowSection(this.CurrentWorldId, Session.ClientId)
                ,
                c => c.UnsubscribeToShowSection(this.CurrentWorldId, Session.ClientId));

        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the client detaches all notification handlers and makes TitanHandles null.
            this.HandlesClient = null;
        }

        #endregion

        #region Handle Worlds

        /// <summary>
        /// Defaults to the built-in world id, whose legend GetHandleWorldLegend supplies locally.
        /// Its change handler does the actual switch to another world.
        /// </summary>
        [MenuProperty("CurrentWorldId")]
        readonly DistributedProperty<string> currentWorldIdProperty = new DistributedProperty<string>("Weltezo.Expert.Panel") { DisplayName = "Selected Handle World" };

        public string CurrentWorldId
        {
            get { return currentWorldIdProperty.Value; }
            set { currentWorldIdProperty.Value = value; }
        }

        [MenuPropertyChanged("CurrentWorldId")]
        protected void CurrentWorldIdChanged(object sender, EventArgs a)
        {
            // Changes written with Owner credentials are ignored. An unknown world resets the
            // property to its default and stops. Otherwise the old world is unsubscribed, the name
            // refreshed, all local handles reset and rebuilt from the new world, and every
            // registered provider synchronised unless the change came from loading distributed
            // properties. Then the new world is subscribed and CurrentWorldChanged raised.
            // Unsubscribing before Reset stops the old world's notifications before local handles
            // are cleared.
            var changeEventArgs = (ActionParameterChangedEventArgs)a;
            if (changeEventArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                if (!TitanHandles.DoesShowSectionExist((string)changeEventArgs.NewValue))
                {
                    this.currentWorldIdProperty.Reset();
                    return;
                }

                TitanHandles.UnsubscribeToShowSection((string)changeEventArgs.OldValue, Session.ClientId);
                CurrentWorldName = GetHandleWorldLegend((string)changeEventArgs.NewValue);
                Reset();
                RevalidateAllHandles();

                if (changeEventArgs.Author != DistributedPropertiesController.DistributedPropertySyncFromLoad)
                {
                    foreach (var handleControllerPair in handleTypeToFunctorMap)
                    {
                        // Each provider is synchronised on its own, so one failure is logged
                        // without stopping the others.
                        try
                        {
                            handleControllerPair.Value.SynchroniseHandlesWithTitan(handleControllerPair.Key);
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                    }
                }

                TitanHandles.SubscribeToShowSection(this.CurrentWorldId, Session.ClientId);

                if (this.CurrentWorldChanged != null)
                {
                    this.CurrentWorldChanged(this, new EventArgs<string>(this.CurrentWorldId));
                }
            }
        }

        public event EventHandler<EventArgs<string>> CurrentWorldChanged;

        [MenuProperty("CurrentWorldName")]
        readonly MenuProperty<string> currentWorldNameProperty = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// The Handle World Legend
        /// </summary>
        /// <remarks>This is just a cache of Handle World Legend from Titan, when Titan updates it gets updated</remarks>
        public string CurrentWorldName
        {
            get { return currentWorldNameProperty.Value; }
            set { currentWorldNameProperty.Value = value; }
        }

        [MenuAction("SetHandleWorld", typeof(StringHandler))]
        public void SetHandleWorld(string worldId)
        {
            // An id the remote store does not know is ignored without error.
            if (TitanHandles.DoesShowSectionExist(worldId))
            {
                this.CurrentWorldId = worldId;
            }
        }



        [MenuAction("NewHandleWorld", "Create New Empty Handle World", false)]
        public void NewHandleWorld(string worldLegend)
        {
            // Creates the world and its legend under one script token, inside a thread-token
            // scope, with a fresh Guid as its id, then switches to it; SetHandleWorld checks that
            // the new id exists before selecting it.
            using (this.Session.CreateThreadToken())
            {
                AcwTransactionToken token = Session.CreateScriptToken();
                string newHandleWorldId = System.Guid.NewGuid().ToString();
                TitanHandles.CreateShowSection(token, newHandleWorldId);
                TitanHandles.SetHandleWorldLegend(token, newHandleWorldId, worldLegend);
                SetHandleWorld(newHandleWorldId);
            }
        }

        [MenuAction("GetWorldListMenuItems", typeof(Func<bool, List<MenuItem>>))]
        public List<MenuItem> GetWorldMenuItems(bool includeDefault)
        {
            // One menu item per remote world id, labelled with its legend and highlighted when it
            // is the current world. Each legend lookup is a separate remote call, except for the
            // default world.
            List<MenuItem> menuItems = TitanHandles.GetShowSectionIds().Select(id => new MenuItem(id, id, GetHandleWorldLegend(id)) { Highlight = CurrentWorldId == id }).ToList();
            if (!includeDefault)
            {
                // The default world id is removed when includeDefault is false.
                menuItems.RemoveAll(menu => menu.Id == "Weltezo.Expert.Panel"); // Remove the default world from list
            }

            return menuItems;
        }

        /// <summary>
        /// Gets the current Handle World legend from Titan
        /// </summary>
        /// <param name="id">The Titan ID of the Handle World</param>
        /// <returns>The Name of the Handle World</returns>
        private string GetHandleWorldLegend(string id)
        {
            // The default world is never looked up remotely; its legend is fixed here.
            if (id == "Weltezo.Expert.Panel")
            {
                return "Mapping World 1";
            }
            else
            {
                return TitanHandles.GetHandleWorldLegend(id);
            }
        }

        [MenuAction("CopyHandleWorld", "Copy Handle World", false)]
        public string CopyHandleWorld(string sourceWorldId, string newWorldLegend)
        {
            string destinationWorldId = System.Guid.NewGuid().ToString();
            // The default world's fixed legend is accepted as another name for its id.
            if (sourceWorldId == "Mapping World 1")
            {
                sourceWorldId = "Weltezo.Expert.Panel";
            }

            // The copy and its legend share one script token. HandleWorldCopied is raised before
            // the controller switches to the copy, and the new id is returned.
            AcwTransactionToken token = Session.CreateScriptToken();
            TitanHandles.CopyHandleWorld(token, sourceWorldId, destinationWorldId);
            TitanHandles.SetHandleWorldLegend(token, destinationWorldId, newWorldLegend);

            if (HandleWorldCopied != null)
            {
                HandleWorldCopied(this, new HandleWorldCopiedEventArgs() { SourceId = sourceWorldId, DestinationId = destinationWorldId });
            }

            SetHandleWorld(destinationWorldId);
            return destinationWorldId;
        }

        public event EventHandler<HandleWorldCopiedEventArgs> HandleWorldCopied;

        [MenuAction("WorldLegendExists", typeof(Func<string, bool>))]
        public bool WorldLegendExists(string legend)
        {
            // Legends are compared ordinally, ignoring case, so "Stage" and "STAGE" count as the
            // same.
            return TitanHandles.GetShowSectionIds().Any(id => string.Equals(GetHandleWorldLegend(id), legend, StringComparison.OrdinalIgnoreCase));
        }

        [MenuAction("RenameHandleWorld", "Rename Handle World", false)]
        public void RenameHandleWorld(string worldId, string worldLegend)
        {
            // Only the remote store changes here; CurrentWorldName follows when
            // OnHandleWorldPropertyChanged receives the legend change.
            TitanHandles.SetHandleWorldLegend(Session.CreateToken(), worldId, worldLegend);
        }

        [MenuAction("DeleteHandleWorld", "Delete Handle World", false)]
        public void DeleteHandleWorld(string worldId)
        {
            // Only the remote store changes here; if this was the current world,
            // OnHandleWorldDeleted resets the selection when the notification arrives.
            TitanHandles.DeleteHandleWorld(Session.CreateToken(), worldId);
        }

        private void OnHandleWorldPropertyChanged(object sender, HandleWorldPropertyChangedEventArgs e)
        {
            try
            {
                // Only a Legend change to the current world is copied into CurrentWorldName; other
                // properties and other worlds are ignored.
                if (this.CurrentWorldId == e.ShowSection)
                {
                    if (e.PropertyId == "Legend")
                    {
                        CurrentWorldName = e.NewValue;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                this.RevalidateAllHandles();
            }
        }
        private void OnHandleWorldDeleted(object sender, HandleWorldDeletedEventArgs e)
        {
            try
            {
                // Deleting the current world falls back to the default world id.
                if (this.CurrentWorldId == e.ShowSection)
                {
                    this.currentWorldIdProperty.Reset();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                this.RevalidateAllHandles();
            }
        }

        #endregion

        #region Touch Preview

        protected HashSet<Handle> TouchPreview
        {
            get { return touchPreviewHandles; }
            set
            {
                // Stores a different set instance only; the set is not copied.
                if (this.touchPreviewHandles != value)
                {
                    this.touchPreviewHandles = value;
                }
            }
        }

        /// <summary>
        /// Membership uses HandleGroupIndexComparer instead of object identity, so IsHandleTouched
        /// can match a real handle against the HandleReference entries that TouchPreviewHandle
        /// stores.
        /// </summary>
        private HashSet<Handle> touchPreviewHandles = new HashSet<Handle>(new HandleGroupIndexComparer());

        [MenuAction("TouchPreviewHandle", typeof(Action<string, int, bool>))]
        public void TouchPreviewHandle(string group, int index, bool active)
        {
            bool previewStateChanges = false;

            // Always built with page 0, whatever the group's current page is.
            var previewHandle = new HandleReference(group, 0, index);
            if (active)
            {
                previewStateChanges = TouchPreview.Add(previewHandle);
            }
            else
            {
                previewStateChanges = TouchPreview.Remove(previewHandle);
            }

            // HashSet.Add returns false for a handle already present and Remove returns false for
            // one that is absent, so repeated touches or releases raise no event.
            if (previewStateChanges && TouchPreviewHandlesChanged != null)
            {
                this.TouchPreviewHandlesChanged(this, new HandleEventArgs(previewHandle));
            }


        }

        public bool IsHandleTouched(Handle handle)
        {
            return this.TouchPreview.Contains(handle);
        }

        public event EventHandler<HandleEventArgs> TouchPreviewHandlesChanged;

        #endregion

 
        #region Handle Type Mutation

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            Handle mutatedHandle = null;
            // Only a claimed handle can be mutated; otherwise null is returned and nothing
            // changes.
            if (sourceHandle.Claimed)
            {
                // The lock state is read through the group before the release, then put back on
                // the new handle after its properties are copied.
                var oldLockState = sourceHandle.LockState;
                this.ReleaseHandle(token, sourceHandle);

                // The provider registered for the target type builds the replacement, which is
                // then claimed through ClaimHandle, and so also remotely when it is StoreOnTitan.
                mutatedHandle = handleTypeToFunctorMap[targetType].MutateHandle(token, sourceHandle, targetType);
                ClaimHandle(token, mutatedHandle);
                mutatedHandle.CopyProperties(sourceHandle);
                mutatedHandle.LockState = oldLockState;
            }

            return mutatedHandle;
        }
        #endregion
    }
}
