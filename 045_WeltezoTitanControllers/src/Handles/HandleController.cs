/*
 * Keeps named HandleGroups of handles (slots addressed by group, page and index), claims,
 * releases, moves and copies them locally, and mirrors every handle whose StoreOnTitan flag is set
 * to the remote handle service reached through TitanHandles. Notifications from that service are
 * replayed through the same local claim, release and move routines, and any failure there falls
 * back to a full RevalidateAllHandles. The controller also owns the selection (SourceHandles with
 * add, not and through modifiers) and its menu properties. Type-specific work such as delete,
 * copy, legends and user numbers is passed to the IHandleFunctionProvider registered for each
 * runtime handle type. The constructor registers types and menu interfaces, Initialise must then
 * build the groups, setting Session hooks up connection, and InitialiseShow subscribes to the
 * current world and reconciles with the server.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    using Weltezo.Acw;
    using Weltezo.Acw.Ai;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Acw.Titan.Handles;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Menus.Maths;
    using Weltezo.Menus.Property;
    using Weltezo.Titan.Controllers.Editor.HandleOptions;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.MenuConverters;
    using Weltezo.Titan.Controllers.Session;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using Wintellect.PowerCollections;

    /// <summary>
    /// Menu provider named Handles whose default handle parameter name is "handle". It is the
    /// central handle registry, selection model and server bridge; most public members are menu
    /// actions or menu properties resolved by name through the menu system.
    /// </summary>
    [MenuProvider("Handles", DefaultHandle = "handle")]
    public class HandleController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable, ILoadOldUserSettings, IDistributedMenuProperties, IHandleSearcher
    {
        /// <summary>
        /// HandleFaderAction returns at once for this group name, so fader input reported for it
        /// never reaches the menu system.
        /// </summary>
        public static readonly string SpecialIgnoreGroup = "NoGroup";

        #region Managed Property

        /// <summary>
        /// Group name to group; Group() throws for an unknown name, GetHandle returns null for one,
        /// and AddGroup throws on a duplicate name because it uses Dictionary.Add.
        /// </summary>
        private Dictionary<string, HandleGroup> groups = new Dictionary<string, HandleGroup>();
        /// <summary>
        /// Maps each group name to the group a caller should treat as its parent: AddGroup maps a
        /// group to itself, and Initialise later overwrites child entries with their visible
        /// interlaced group.
        /// </summary>
        private Dictionary<string, HandleGroup> interlacedGroupParents = new Dictionary<string, HandleGroup>();
        /// <summary>
        /// Receives all synthesized input (key, fader, selection and range events) through
        /// InjectInput.
        /// </summary>
        private MenuManager menuManager;

        public const string EmptyHandlePath = "Handle.Empty";

        /// <summary>
        /// The three converters are registered under the menu parameter names handle, handleList
        /// and location, and are built with this controller so they can resolve handles through it.
        /// </summary>
        [MenuPropertyParameterConverter("handle", true)]
        private readonly HandleSearchMenuPropertyConverter handleSearchConverter;

        [MenuPropertyParameterConverter("handleList", true)]
        private readonly HandleListMenuPropertyConverter handleListSearchConverter;

        [MenuPropertyParameterConverter("location")]
        private readonly HandleLocationCastConverter handleLocationConverter;

        protected IconController IconController { get; set; }
        public SettingsController SettingsController { get; protected set; }
        public ProgrammerController Programmers { get; set; }
        public ProfileController Profiles { get; set; }

        /// <summary>
        /// Distributed hold-over setting; HandlesHeldover_ValueChanged copies each change to
        /// HoldOverride on every existing group, and Initialise copies the current value into newly
        /// created groups.
        /// </summary>
        [MenuProperty("HandlesHeldover", false, MenuAPIVisibility.Off)]
        private readonly DistributedProperty<HandleHoldStates> handlesHeldover = new DistributedProperty<HandleHoldStates>(HandleHoldStates.Normal) { DisplayName = "Handles Hold Over" };

        #endregion

        #region Protected Parameters

        /// <summary>
        /// List of Handles that are permitted to appear in the panel for editing when a macro is running
        /// </summary>
        private List<Handle> enabledHandles;

        /// <summary>
        /// Set once in RegisterHandleTypes and passed to every InjectInput call, so the menu system
        /// can ask this controller to build the handles parameter for range input.
        /// </summary>
        private RangeSelectFilterHandler rangeSelectCallback;

        #endregion

        #region Collections

        /// <summary>
        /// Maps the XML node name of a handle type to its .NET type; used to load handles from
        /// saved shows, to turn server handle type names into local types, and by GetHandleFromId
        /// and GetHandleFromUserNumber.
        /// </summary>
        protected Dictionary<string, Type> HandleTypes { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Construction wires converters, handle types and menu interfaces but creates no groups;
        /// Initialise must run before any group lookup, claim or load.
        /// </summary>
        public HandleController(MenuManager menuManager, IconController icons, DistributedPropertiesController distributedProperties, SettingsController settings)
        {
            SettingsController = settings;
            IconController = icons;

            HandleTypes = new Dictionary<string, Type>();

            handleSearchConverter = new HandleSearchMenuPropertyConverter(this);
            handleListSearchConverter = new HandleListMenuPropertyConverter(this);
            handleLocationConverter = new HandleLocationCastConverter(this);

            // The selection starts with no selection state before any menu property can read it.
            SourceHandles.SelectionState = SelectionState.None;

            this.menuManager = menuManager;

            // RegisterHandleTypes must run before anything that looks up HandleTypes, such as Load
            // or a server claim notification.
            RegisterHandleTypes();
            RegisterInterfaces();

            // Registers this controller so LoadOldUserSettings is called with legacy settings
            // nodes.
            ILoadOldUserSettingsExtensions.RegisterOldUserSettingsClient(this, distributedProperties);
        }

        /// <summary>
        /// Leaves HandleTypes, converters and callbacks unset; a subclass using this constructor
        /// has to provide whatever it later calls.
        /// </summary>
        protected HandleController()
        {
        }

        #region Handle Registration

        /// <summary>
        /// Besides the type table it stores the range-select callback. Each key must equal the
        /// VirtualXmlNodeName of its type, because GetHandleType indexes HandleTypes with that name
        /// and server handles carry it as their type.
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
            RegisterHandleType("timelineHandle", typeof(TimelineHandle));
            RegisterHandleType("timelineTriggerGroupHandle", typeof(TimelineTriggerGroupHandle));
            RegisterHandleType("timerHandle", typeof(TimerHandle));
            RegisterHandleType("titanSurfaceHandle", typeof(TitanSurfaceHandle));
            RegisterHandleType("playbackGroupHandle", typeof(PlaybackGroupHandle));
        }

        /// <summary>
        /// Uses Dictionary.Add, so registering the same node name twice throws ArgumentException.
        /// </summary>
        public void RegisterHandleType(string xmlNodeName, Type handleType)
        {
            HandleTypes.Add(xmlNodeName, handleType);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the handle's VirtualXmlNodeName was never registered.
        /// </summary>
        protected Type GetHandleType(Handle h)
        {
            return HandleTypes[h.VirtualXmlNodeName];
        }

        /// <summary>
        /// Only accepts objects that are also Handle instances; any other ITitanItemHandle
        /// implementation throws ArgumentException.
        /// </summary>
        protected Type GetHandleType(ITitanItemHandle h)
        {
            if (h is Handle)
            {
                return GetHandleType((Handle)h);
            }

            throw new ArgumentException("Passed object was not a handle", "h");
        }

        #endregion

        /// <summary>
        /// Publishes this controller as property Handles.Controller and as a menu provider,
        /// declares the four events fired later by OnValidSourceSelected,
        /// OnHandleOperationSucceeded and SetHaloToPickerColour, and adds the compatibility child
        /// controller, which the Session setter later updates.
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
            
            AddChildController(new CompatibilityController(this));
        }

        /// <summary>
        /// Restores the selection and every selection, pending and error property to its default;
        /// Reset calls this after the groups have been reset.
        /// </summary>
        protected override void RefreshProperties()
        {

            SourceHandles.Clear();
            this.contextSensitiveInfo.Reset();

            this.handleOperationMode.Reset();
            this.copyLegends.Reset();
            this.retainPattern.Reset();

            //user number related properties
            this.pendingLegend.Reset();
            this.pendingNotes.Reset();
            this.pendingIcon.Reset();

            // Goes through the property setter, so ValidateCurrentUserNumber runs; with the
            // selection just cleared it finds no numbered handles and marks the number valid.
            CurrentUserNumber = (AcwUserNumber)0;

            this.errorMessage.Reset();
            this.sourceHandle.Reset();
            this.sourceHandleLockState.Reset();

            this.swapWhenMoving.Reset();

            this.sourceHandleCanBeReleased.Reset();
            UpdateUnfoldActive();

            // For the default world id the legend is a fixed string; any other id is asked of the
            // server.
            CurrentWorldName = GetHandleWorldLegend(CurrentWorldId);
        }

        #endregion

        #region Groups
        /// <summary>
        /// Exposes the live dictionary, so callers see groups added later and can enumerate every
        /// group, including interlaced ones.
        /// </summary>
        public Dictionary<string, HandleGroup> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Registers a group under its name, makes it its own interlaced parent and subscribes to
        /// its page events so page changes are pushed to the server by OnPageChanged.
        /// </summary>
        public void AddGroup(HandleGroup group)
        {
            groups.Add(group.Name, group);

            interlacedGroupParents[group.Name] = group;

            group.PageChanged += OnPageChanged;
            group.PageLegendChanged += OnPageLegendChanged;
        }

        /// <summary>
        /// Idempotent form of AddGroup: a group whose name is already known is ignored, even if it
        /// is a different instance.
        /// </summary>
        public void DeclareGroup(HandleGroup group)
        {
            if (!groups.ContainsKey(group.Name))
            {
                AddGroup(group);
            }
        }

        /// <summary>
        /// Checks the slot the handle claims to occupy, which may differ from where the handle is
        /// currently stored.
        /// </summary>
        public bool Vacant(Handle handle)
        {
            return Vacant(handle.Group, handle.Page, handle.Index);
        }

        /// <summary>
        /// The third argument is always false here, and the group's own Unfolded flag is passed so
        /// unfolded pages are checked as the group currently shows them.
        /// </summary>
        public bool Vacant(string group, int page, int index)
        {
            HandleGroup handleGroup= Group(group);
            return handleGroup.Vacant(page, index, false, handleGroup.Unfolded);
        }

        /// <summary>
        /// Uses the group's current page; an unknown group throws from Group().
        /// </summary>
        public bool Vacant(string group, int index)
        {
            return Vacant(group, Group(group).Page, index);
        }

        #endregion

        #region Handle Access and Actions

        /// <summary>
        /// Claims a handle into its group. Server-stored handles are claimed remotely first and
        /// only claimed locally when the server accepts; a refusal throws InvalidOperationException
        /// and leaves local state untouched. Local-only handles are claimed directly.
        /// </summary>
        public void ClaimHandle(AcwTransactionToken token, Handle handle)
        {
            if (handle.StoreOnTitan)
            {
                AcwHandle convertedhandle = ConvertHandleToAcw(handle);
                // Rebuilds the server handle so its location is the group-translated one, while
                // type, Titan id, dimensions and properties come from ConvertHandleToAcw.
                AcwHandle passToTitan = new AcwHandle(GetHandleLocationForHandleGroup(handle), handle.Dimensions, convertedhandle.Type, convertedhandle.TitanId, convertedhandle.Properties);
                if (TitanHandles.TryClaimHandle(token, passToTitan, CurrentWorldId, this.Session.ClientId))
                {
                    // Clearing PendingHandle before the local claim releases any pending
                    // placeholder first, so it cannot occupy the slot being claimed.
                    PendingHandle = null;
                    ClaimHandleCommon(handle);
                }
                else
                {
                    throw new InvalidOperationException("Cannot claim the handle!");
                }
            }
            else
            {
                PendingHandle = null;
                ClaimHandleCommon(handle);
            }
        }

        /// <summary>
        /// Lightweight claim for unassigned groups only: the handle is added and marked claimed,
        /// but its PropertyChanged is not subscribed and neither HandleClaimed event is raised, so
        /// listeners and the server hear nothing of it.
        /// </summary>
        public void ClaimHandleLight(Handle handle)
        {
            #region Locals
            HandleGroup group;
            #endregion

            if (handle == null || !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group) )
            {
                throw new ArgumentException("The handle is a null reference or not unassigned. Claiming a real handle or a null reference is not allowed!");
            }

            group = Group(handle.Group);

            handle.Controller = this;

            group.Add(handle);

            handle.Claimed = true;
        }

        /// <summary>
        /// Claims a handle in an unassigned group with the full local claim (events and property
        /// forwarding) but never contacts the server, whatever StoreOnTitan says.
        /// </summary>
        public void ClaimUnassignedHandle(Handle handle )
        {

            if (!UnassignedHandleGroup.IsAnyUnassignedGroup(handle.GroupName))
            {
                throw new ArgumentException( "Handle is not unassigned");
            }

            PendingHandle = null;
            ClaimHandleCommon(handle);
        }

        /// <summary>
        /// Asks the handle's group to translate the handle into the location used on the server;
        /// this is where interlaced groups remap their slots. An unknown group throws from Group().
        /// </summary>
        private AcwHandleLocation GetHandleLocationForHandleGroup(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentException("The handle is a null reference. Cannot convert handle location for the handle group.");
            }
            return Group(handle.Group).GetAcwHandleLocationInGroup(handle);
        }

        /// <summary>
        /// Core local claim shared by ClaimHandle, moves, the pending setter, server notifications
        /// and revalidation: adds the handle to its group, marks it claimed, forwards its property
        /// changes and raises the controller event before the group's own.
        /// </summary>
        private void ClaimHandleCommon(Handle handle)
        {
            #region Locals
            HandleGroup group;
            #endregion

            if (handle == null)
            {
                throw new ArgumentException("The handle is a null reference. Claiming a handle with a null reference is not allowed!");
            }

            group = Group(handle.Group);

            handle.Controller = this;

            group.Add(handle);

            handle.Claimed = true;

            // Must be balanced by the unsubscribe in ReleaseHandleCommon; claiming the same handle
            // twice without a release adds this handler twice.
            handle.PropertyChanged += handle_PropertyChanged;

            OnHandleClaimed(handle);
            group.OnHandleClaimed(handle);
        }

        /// <summary>
        /// Forwards a handle property change to the server only when the handle is server-stored
        /// and the change came from the local programmer; changes applied from server notifications
        /// carry the Titan author and are therefore not sent back.
        /// </summary>
        private void handle_PropertyChanged(object sender, HandlePropertyChangedEventArgs e)
        {
            try
            {
                Handle handle = sender as Handle;

                // do not copy changes made on titan to other consoles
                if (handle.StoreOnTitan && e.Author == MenuPropertyAuthorTypes.LocalProgrammer)
                {
                    // Interlaced Groups and Properties do not match due to handle remapping
                    TitanHandles.SetPropertyValue(this.Session.CreateToken(), CurrentWorldId, this.Session.ClientId, GetHandleLocationForHandleGroup(handle), e.PropertyName, e.Value);
                }
            }
            catch (Exception ex)
            {
                // Runs inside an event raised by the handle, so failures are logged instead of
                // propagating into the handle's property setter.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Notifies other elements that a handle was claimed
        /// </summary>
        public event EventHandler<HandleEventArgs> HandleClaimed;

        /// <summary>
        /// Raises HandleClaimed with the claimed handle; ClaimHandleCommon calls this before the
        /// group's own OnHandleClaimed.
        /// </summary>
        private void OnHandleClaimed(Handle handle)
        {
            if (HandleClaimed != null)
            {
                HandleClaimed(this, new HandleEventArgs(handle));
            }
        }

        /// <summary>
        /// For server-stored handles a server release is attempted at the handle's own group, page
        /// and index; its result is not checked, and the local release plus HandleReleased event
        /// (move flag false) always follow.
        /// </summary>
        public virtual void ReleaseHandle(AcwTransactionToken token, Handle handle)
        {
            if (handle.StoreOnTitan)
            {
                ReleaseTitanHandle(token, GetHandleLocation(handle));
            }
            OnHandleReleased(handle, false);
        }

        /// <summary>
        /// Handles in the factory content group are never released on the server; other locations
        /// are released for the current world and this client.
        /// </summary>
        public void ReleaseTitanHandle(AcwTransactionToken token, AcwHandleLocation location)
        {
            if (location.Group == "FactoryContent")
            {
                return;
            }
            TitanHandles.TryReleaseHandle(token, location, CurrentWorldId, this.Session.ClientId, true);
        }

        /// <summary>
        /// Core local release: ignores null, removes the handle from its group, clears Claimed,
        /// stops forwarding its property changes and detaches the controller. It uses handle.Group,
        /// so it must run before a move changes the handle's location, as MoveHandleCommon does.
        /// </summary>
        private void ReleaseHandleCommon(Handle handle)
        {
            if (handle == null)
            {
                return;
            }
            Group(handle.Group).Release(handle);

            handle.Claimed = false;

            handle.PropertyChanged -= handle_PropertyChanged;

            handle.Controller = null;
        }

        /// <summary>
        /// Notifies other elements that a handle has been released
        /// </summary>
        public event EventHandler<HandleReleasedEventArgs> HandleReleased;

        /// <summary>
        /// Raises the HandleReleased event
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="move"></param>
        private void OnHandleReleased(Handle handle, bool move)
        {
            ReleaseHandleCommon(handle);

            if (HandleReleased != null)
            {
                HandleReleased(this, new HandleReleasedEventArgs(handle, move));
            }
        }

        /// <summary>
        /// Moves to the group's current page without swapping, so an occupied destination makes the
        /// call do nothing.
        /// </summary>
        public void MoveHandle(AcwTransactionToken token, Handle srcHandle, string group, int index)
        {
            MoveHandle(token, srcHandle, group, Group(group).Page, index, false);
        }

        /// <summary>
        /// Moves one handle, choosing between a server release, server move, server claim or
        /// local-only move from whether source and destination are server-stored. Each
        /// server-backed branch only changes local state after the server call succeeds, except the
        /// ITitanItemHandle branch below.
        /// </summary>
        public void MoveHandle(AcwTransactionToken token, Handle srcHandle, string group, int page, int index, bool swapIfRequired)
        {
            // Factory content is never moved; it is copied to the destination with legends,
            // leaving the original in place.
            if (srcHandle.Group == "FactoryContent")
            {
                Copy(token, new HandleAndDestinationIndex(srcHandle, index).ToEnumerable(), group, page, true);
                return;
            }

            // Held handles are not considered occupants here, because this GetHandle overload
            // excludes them.
            Handle destHandle = GetHandle(group, page, index);
            bool destHandleIsTitanItem = null != destHandle && destHandle.StoreOnTitan;

            // An occupied destination without permission to swap is silently left alone rather
            // than reported.
            if (destHandle != null && !swapIfRequired)
            {
                return;
            }

            // Dropping a handle on its own slot (same reference) is a no-op.
            if (destHandle == srcHandle)
            {
                return;
            }

            // The reference is used to derive the server-side location through the group, while
            // destHandleLocation is the plain local slot.
            HandleReference destHandleReference = new HandleReference(group, page, index);
            AcwHandleLocation destHandleLocation = new AcwHandleLocation(group, page, index);

            // Moving a server-stored handle to Unassigned releases it on the server with the final
            // argument false; the local move only happens if that release succeeds, and a failure
            // is not reported.
            if (srcHandle.StoreOnTitan && group == "Unassigned")
            {
                if (TitanHandles.TryReleaseHandle(token, GetHandleLocation(srcHandle), CurrentWorldId, this.Session.ClientId, false))
                {
                    MoveHandleCommon(srcHandle, destHandleLocation, swapIfRequired);
                }
            }
            else if (srcHandle.StoreOnTitan && (destHandle == null || destHandleIsTitanItem))
            {
                if (TitanHandles.TryMoveHandle(token, GetHandleLocation(srcHandle), GetHandleLocationForHandleGroup(destHandleReference), CurrentWorldId, this.Session.ClientId, swapIfRequired))
                {
                    MoveHandleCommon(srcHandle, destHandleLocation, swapIfRequired);
                }
                else
                {
                    throw new InvalidOperationException("Cannot move the handle!");
                }
            }
            else if (srcHandle.StoreOnTitan && destHandle != null && !destHandleIsTitanItem)
            {
                if (TitanHandles.TryMoveHandle(token, GetHandleLocation(srcHandle), GetHandleLocationForHandleGroup(destHandleReference), CurrentWorldId, this.Session.ClientId, swapIfRequired))
                {
                    MoveHandleCommon(srcHandle, destHandleLocation, swapIfRequired);
                }
                else
                {
                    throw new InvalidOperationException("Cannot move the handle!");
                }
            }
            else if (!srcHandle.StoreOnTitan && destHandle == null && UnassignedHandleGroup.IsAnyUnassignedGroup(srcHandle.GroupName) && !(srcHandle is MacroLibraryHandle))
            {
                AcwHandle convertedHandle = ConvertHandleToAcw(srcHandle);
                AcwHandleLocation destTitanLocation = GetHandleLocationForHandleGroup(new HandleReference(group, page, index));
                AcwHandle passToTitan = new AcwHandle(destTitanLocation, convertedHandle.Dimensions, convertedHandle.Type, convertedHandle.TitanId, convertedHandle.Properties);

                if (TitanHandles.TryClaimHandle(token, passToTitan, CurrentWorldId, this.Session.ClientId))
                {
                    PendingHandle = null;
                    MoveHandleCommon(srcHandle, destTitanLocation, false);
                }
                else
                {
                    throw new InvalidOperationException("Cannot move the handle as claim on Titan server failed");
                }
            }
            else if (!srcHandle.StoreOnTitan && destHandle == null && !(srcHandle is MacroLibraryHandle) && srcHandle is ITitanItemHandle)
            {
                MoveHandleCommon(srcHandle, destHandleLocation, false);

                AcwHandle convertedHandle = ConvertHandleToAcw(srcHandle);
                AcwHandle passToTitan = new AcwHandle(GetHandleLocationForHandleGroup(srcHandle), convertedHandle.Dimensions, convertedHandle.Type, convertedHandle.TitanId, convertedHandle.Properties);
                if (TitanHandles.TryClaimHandle(token, passToTitan, CurrentWorldId, this.Session.ClientId))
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
                MoveHandleCommon(srcHandle, GetHandleLocationForHandleGroup(destHandleReference), swapIfRequired);
            }
            else if (!srcHandle.StoreOnTitan && destHandle != null && destHandleIsTitanItem)
            {
                if (TitanHandles.TryMoveHandle(token, GetHandleLocation(destHandle), GetHandleLocation(srcHandle), CurrentWorldId, this.Session.ClientId, false))
                {
                    MoveHandleCommon(srcHandle, GetHandleLocation(destHandle), swapIfRequired);
                }
                else
                {
                    throw new InvalidOperationException("Cannot move the handle as the target location is already claimed on Titan");
                }
            }
            else if (!srcHandle.StoreOnTitan && destHandle != null && !destHandleIsTitanItem)
            {
                MoveHandleCommon(srcHandle, GetHandleLocationForHandleGroup(destHandleReference), swapIfRequired);
            }
        }
        /// <summary>
        /// Returns null for an unknown group rather than throwing, and ignores held handles.
        /// </summary>
        [MenuAction("GetHandle")]
        public Handle GetHandle(string group, int page, int index)
        {
            return GetHandle(group, page, index, false);
        }

        /// <summary>
        /// includeHeldHandles is passed to the group so a held handle can be returned for the slot.
        /// </summary>
        public Handle GetHandle(string group, int page, int index, bool includeHeldHandles)
        {
            if (groups.ContainsKey(group))
            {
                return groups[group].Item(page, index, includeHeldHandles);
            }

            return null;
        }

        /// <summary>
        /// Looks up a slot on the group's current page; unknown groups give null.
        /// </summary>
        [MenuAction("GetHandleOnCurrentPage")]
        public Handle GetHandle(string group, int index)
        {
            if (groups.ContainsKey(group))
            {
                return groups[group].Item(index);
            }

            return null;
        }

        public Handle GetHandle(HandleReference handleReference)
        {
            return GetHandle(handleReference.Group, handleReference.Page, handleReference.Index);
        }

        [MenuAction("CreateHandleReference")]
        public HandleReference CreateHandleReference(string group, int page, int index)
        {
            return new HandleReference(group, page, index);
        }

        /// <summary>
        /// Builds a reference spanning width slots and one row.
        /// </summary>
        [MenuAction("CreateHandleReferenceWide")]
        public HandleReference CreateHandleReference(string group, int page, int index, int width)
        {
            return new HandleReference(group, page, index, (AcwHandleDimensions)(width, 1));
        }

        /// <summary>
        /// An empty slot gives a null handle and a non-ITitanItemHandle gives an
        /// InvalidCastException, so callers must point at a server-backed handle.
        /// </summary>
        [MenuAction("GetTitanIdFromHandle", TestVisible = true)]
        public int GetTitanIdFromHandle(HandleReference handle)
        {
            return ((ITitanItemHandle)GetHandle(handle)).TitanId;
        }

        
        /// <summary>
        /// Lazily resolves each reference on its own page and drops references whose slot is empty
        /// or whose group is unknown.
        /// </summary>
        [MenuAction("GetHandles", typeof(Func<IEnumerable<HandleReference>, IEnumerable<Handle>>))]
        public IEnumerable<Handle> GetHandles(IEnumerable<HandleReference> handleReferences)
        {
            return handleReferences.SelectNotNull( reference => GetHandle(reference));
        }

        public Handle GetHandle(AcwHandleLocation location)
        {
            return GetHandle(location.Group, location.Page, location.Index);
        }

        /// <summary>
        /// The strict lookup used almost everywhere: an unknown name throws
        /// ArgumentOutOfRangeException, which callers such as RevalidateAllHandles catch as
        /// ArgumentException.
        /// </summary>
        public HandleGroup Group(string group)
        {
            HandleGroup thisGroup;
            if (!groups.TryGetValue(group, out thisGroup))
                throw new ArgumentOutOfRangeException("Request for an unknown group " + group);

            return thisGroup;
        }

        /// <summary>
        /// Returns the visible interlaced group containing the named group, or the group itself
        /// when it belongs to none; unknown names throw.
        /// </summary>
        public HandleGroup GetInterlacedGroupParent(string group)
        {
            HandleGroup thisGroup;
            if (!interlacedGroupParents.TryGetValue(group, out thisGroup))
                throw new ArgumentOutOfRangeException("Request for an unknown group " + group);

            return thisGroup;
        }

        /// <summary>
        /// Same as Group(), so unknown names throw.
        /// </summary>
        public HandleGroup this[string group]
        {
            get { return Group(group); }
        }
        #endregion

        #region Level Matching Interface

        /// <summary>
        /// Clears the match flag of the handle on the group's current page; empty slots and handles
        /// without level matching are ignored.
        /// </summary>
        [MenuAction("InvalidateLevelMatch", typeof(GroupItemSelectHandler))]
        public void InvalidateLevelMatch(string group, int index)
        {
            ILevelMatchHandle lmh = this.GetHandle(@group, index) as ILevelMatchHandle;
            if( lmh != null) lmh.IsMatched = false;
        }

        /// <summary>
        /// Walks every handle of every group and clears the match flag of those supporting level
        /// matching.
        /// </summary>
        [MenuAction("ClearAllLevelMatching", typeof(VoidHandler))]
        public void ClearAllLevelMatching()
        {
            foreach (HandleGroup handleGroup in this.groups.Values)
            {
                foreach (Handle handle in handleGroup.AllHandles())
                {
                    if (handle is ILevelMatchHandle)
                    {
                        ((ILevelMatchHandle)handle).IsMatched = false;
                    }
                }
            }
        }

        #endregion

        #region Handle Hold Over

        /// <summary>
        /// Delegates to the handle's group; an unknown group throws.
        /// </summary>
        public void HoldHandle(Handle item)
        {
            Group(item.Group).HoldHandle(item);
        }

        public void ReleaseHeldHandle(Handle item)
        {
            Group(item.Group).ReleaseHeldHandle(item);
        }

        /// <summary>
        /// Sets when handles are held over when they are released
        /// </summary>
        public HandleHoldStates HandlesHeldover
        {
            // Reads the distributed property; setting it triggers HandlesHeldover_ValueChanged.
            get { return handlesHeldover.Value; }
            set { handlesHeldover.Value = value; }
        }

        /// <summary>
        /// Runs on every change of the distributed property and overrides hold behaviour on every
        /// group currently registered.
        /// </summary>
        [MenuPropertyChanged("HandlesHeldover")]
        private void HandlesHeldover_ValueChanged(object sender, EventArgs eventArgs)
        {
            foreach (HandleGroup group in groups.Values)
            {
                group.HoldOverride = HandlesHeldover;
            }
        }

        #endregion

        #region Handle Restriction

        /// <summary>
        /// Restricts which handles are enabled; a null list means no restriction. Only handles
        /// whose enabled state actually changes are told to redraw. Example: enabled {A, B}
        /// replaced by {B, C} gives the symmetric difference {A, C}, while B, enabled both times,
        /// is left alone.
        /// </summary>
        public void SetEnabledHandles(IEnumerable<Handle> handles)
        {
            IEnumerable<Handle> handlesToUpdate;

            // logic to detect which handles need to be updated

            if (this.enabledHandles == null)
            {
                if (handles == null)
                {
                    // Unrestricted stays unrestricted, so nothing needs redrawing.
                    return; // redundant - but makes it clear what's happening
                }

                // Going from unrestricted to restricted disables every assigned, non-import handle
                // outside the new list; unassigned handles are not notified because
                // GetAllHandles(false) skips them.
                handlesToUpdate = Algorithms.SetDifference(GetAllHandles(false), handles);
            }
            else
            {
                if (handles == null)
                {
                    // Lifting a restriction re-enables the handles that were outside the old list.
                    handlesToUpdate = Algorithms.SetDifference(GetAllHandles(false), enabledHandles);
                }
                else
                {
                    handlesToUpdate = Algorithms.SetSymmetricDifference(handles, enabledHandles);
                }
            }

            // Update the handles

            enabledHandles = handles == null ? null : new List<Handle>(handles);

            foreach (Handle h in handlesToUpdate)
            {
                // An empty client id is passed as the origin of the content change.
                h.OnContentChange(AcwClientId.Empty);
            }
        }

        [MenuAction("ClearEnabledHandles", typeof(VoidHandler))]
        public void ClearEnabledHandles()
        {
            SetEnabledHandles(null);
        }

        /// <summary>
        /// Every handle counts as enabled while no restriction is set; otherwise List.Contains
        /// decides by the handles' equality.
        /// </summary>
        public bool IsHandleEnabled(Handle handle)
        {
            return !HandlesRestricted || enabledHandles.Contains(handle);
        }

        public bool HandlesRestricted
        {
            get { return enabledHandles != null; }
        }

        /// <summary>
        /// Called back by the menu system for range input; when no handles parameter exists it
        /// builds one entry per index, using a HandleReference placeholder for each empty slot, so
        /// the list lines up with the indexes.
        /// </summary>
        private void RangeSelectFilter(string group, List<int> indexes, ActionParameterDictionary parameters)
        {
            if (!parameters.ContainsKey("handles"))
            {
                List<Handle> handleList = new List<Handle>();
                foreach (int index in indexes)
                {
                    Handle item = GetHandle(group, index);

                    if (item == null)
                    {
                        item = new HandleReference(Group(group), index);
                    }

                    handleList.Add(item);
                }

                parameters.Set(new ActionParameter("handles", handleList));
            }
        }

        #endregion

        #region Actions

        public delegate void KeyActionHandler(string keyClass, MenuEventTypes eventType, string keyGroup, int keyIndex, string keyName, DateTime timeStamp);

        /// <summary>
        /// Turns a physical key event into menu input for the handle on the group's current page.
        /// An empty slot is passed as a HandleReference placeholder under the empty handle path, so
        /// empty-slot menus match.
        /// </summary>
        [MenuAction("HandleKeyAction", typeof(KeyActionHandler))]
        public void HandleKeyAction(string keyClass, MenuEventTypes eventType, string keyGroup, int keyIndex, string keyName, DateTime timeStamp)
        {
            Handle selectedHandle = GetHandle(keyGroup, keyIndex);
            Handle shadowedHandle = null;
            // check whether we need to include a shadowed handle parameter (ie key may be touched or pressed)
            if (keyGroup == "PresetFlashes" && keyName != "Touch")
            {
                // For keys in the PresetFlashes group, any key name other than Touch also passes
                // the handle at the same index in the Presets group as shadowedHandle.
                shadowedHandle = GetHandle("Presets", keyIndex);
            }
            if (selectedHandle == null)
            {
                selectedHandle = new HandleReference(this.Group(keyGroup), keyIndex);
                menuManager.InjectInput(
                        eventType, Handle.EmptyHandlePath, keyGroup, keyIndex, keyClass, this.rangeSelectCallback, 
                        new ActionParameter("handle", selectedHandle),
                        new ActionParameter("keyClass", keyClass),
                        new ActionParameter("shadowedHandle", shadowedHandle),
                        new ActionParameter("type", keyName),
                        new ActionParameter("timeStamp", timeStamp));
            }
            else
            {
                menuManager.InjectInput(
                      eventType, selectedHandle.HandlePath, keyGroup, keyIndex, keyClass, this.rangeSelectCallback,
                      new ActionParameter("handle", selectedHandle),
                      new ActionParameter("keyClass", keyClass),
                      new ActionParameter("shadowedHandle", shadowedHandle),
                      new ActionParameter("type", keyName),
                      new ActionParameter("timeStamp", timeStamp));
            }
        }


        public delegate void HandleKeyActionRangeHandler(string keyClass, MenuEventTypes eventType, string keyGroup, List<int> indexes, string keyName);

        /// <summary>
        /// Injects one range event for several keys; the handle at the first index only chooses the
        /// menu path, and the range callback builds the handles parameter. An empty indexList
        /// throws on indexList[0].
        /// </summary>
        [MenuAction("HandleKeyActionRange", typeof(HandleKeyActionRangeHandler))]
        public void HandleKeyActionRange(string keyClass, MenuEventTypes eventType, string keyGroup, List<int> indexList, string keyName)
        {
            // Provide the range select call back with keyGroup if possible..
            Handle tempHandle = GetHandle(keyGroup, indexList[0]);
            string tempPath = Handle.EmptyHandlePath;
            if (tempHandle != null)
            {
                tempPath = tempHandle.HandlePath;
            }

            // we don't pass the handle at the moment - as the menu system doesn't handle multiple
            // object types at the moment in a range for the same event - so these would be of
            // indeterminate type. The range filter callback fixes this by creating a parameter for
            // only the issueing menu.
            menuManager.InjectInput(eventType, tempPath, keyGroup, indexList, keyClass, this.rangeSelectCallback,
                new ActionParameter("type", keyName),
                new ActionParameter("keyClass", keyClass));
        }

        /// <summary>
        /// Selects slot(s). The last selection starts new highlighting.
        /// </summary>
        protected delegate void SelectHandlesHandler(IEnumerable<Handle> selected, string keyClass, string keyName);

        /// <summary>
        /// Selects without a shadowed handle; see SelectHandlesWithShadow.
        /// </summary>
        [MenuAction("SelectHandles", typeof(SelectHandlesHandler))]
        public void SelectHandles(IEnumerable<Handle> selectedHandles, string keyClass, string keyName)
        {
            this.SelectHandlesWithShadow(selectedHandles, keyClass, keyName, null);
        }

        /// <summary>
        /// Replays a selection as input: a single handle becomes a button-down followed by a
        /// button-up, several become one range-select event. The first handle supplies path, group
        /// and index; an empty selection does nothing.
        /// </summary>
        [MenuAction("SelectHandlesWithShadow")]
        public void SelectHandlesWithShadow(IEnumerable<Handle> selectedHandles, string keyClass, string keyName, Handle shadowedHandle)
        {
            Handle handle = selectedHandles.FirstOrDefault();
            if (handle != null)
            {
                List<int> indexList = selectedHandles.Select( item => item.Index).ToList();

                if (indexList.Count == 1)
                {
                    menuManager.InjectInput(MenuEventTypes.OnButtonDown, handle.HandlePath, handle.Group, handle.Index, keyClass, this.rangeSelectCallback,
                      new ActionParameter("handle", handle),
                      new ActionParameter("keyClass", keyClass),
                      new ActionParameter("shadowedHandle", shadowedHandle),
                      new ActionParameter("type", keyName),
                      new ActionParameter("indexList", indexList),
                      new ActionParameter("handles", selectedHandles));
                    menuManager.InjectInput(MenuEventTypes.OnButtonUp, handle.HandlePath, handle.Group, handle.Index, keyClass, this.rangeSelectCallback,
                      new ActionParameter("handle", handle),
                      new ActionParameter("keyClass", keyClass),
                      new ActionParameter("shadowedHandle", shadowedHandle),
                      new ActionParameter("type", keyName),
                      new ActionParameter("indexList", indexList),
                      new ActionParameter("handles", selectedHandles));
                }
                else
                {
                    menuManager.InjectInput(MenuEventTypes.OnRangeSelect, handle.HandlePath, handle.Group, handle.Index, keyClass, this.rangeSelectCallback,
                      new ActionParameter("handles", selectedHandles),
                      new ActionParameter("keyClass", keyClass),
                      new ActionParameter("shadowedHandle", shadowedHandle),
                      new ActionParameter("type", keyName),
                      new ActionParameter("indexList", indexList));
                }
            }
        }

        /// <summary>
        /// Always injects a preview range event, even for one handle, with no shadowed handle.
        /// </summary>
        [MenuAction("PreviewSelectHandles", typeof(SelectHandlesHandler))]
        public void PreviewSelectHandles(IEnumerable<Handle> selectedHandles, string keyClass, string keyName)
        {
            Handle handle = selectedHandles.FirstOrDefault();
            if (handle != null)
            {
                List<int> indexList = selectedHandles.Select(item => item.Index).ToList();
      
                menuManager.InjectInput(MenuEventTypes.OnPreviewRangeSelect, handle.HandlePath, handle.Group, handle.Index, keyClass, this.rangeSelectCallback,
                   new ActionParameter("handles", selectedHandles),
                   new ActionParameter("keyClass", keyClass),
                   new ActionParameter("shadowedHandle", null),
                   new ActionParameter("type", keyName),
                   new ActionParameter("indexList", indexList));

            }
        }

        /// <summary>
        /// Drops HandleReference placeholders to pick the anchor (the last real handle) and the
        /// index list, but still passes the unfiltered selection as the handles parameter; with no
        /// real handle nothing is injected.
        /// </summary>
        [MenuAction("SelectHandlesWithoutEmpty")]
        public void SelectHandlesWithoutEmpty(IEnumerable<Handle> selectedHandles, string keyClass, string keyName)
        {
            ICollection<Handle> handles = selectedHandles.Where(sh => !(sh is HandleReference)).ToList();
            Handle handle = handles.LastOrDefault();
            if (handle == null)
            {
                return;
            }
            
            List<int> indexList = handles.Select(item => item.Index).ToList();               
            menuManager.InjectInput(MenuEventTypes.OnRangeSelect, handle.HandlePath, handle.Group, handle.Index, keyClass, this.rangeSelectCallback,
              new ActionParameter("handles", selectedHandles),
              new ActionParameter("keyClass", keyClass),
              new ActionParameter("shadowedHandle", null),
              new ActionParameter("type", keyName),
              new ActionParameter("indexList", indexList));
        }

        
        protected delegate string StringFromHandleHandler(Handle handle);

        /// <summary>
        /// Null becomes the literal string Null so menu expressions always receive a string.
        /// </summary>
        [MenuAction("GetPath", typeof(StringFromHandleHandler))]
        public string GetHandlePath(Handle handle)
        {
            if (handle == null)
            { 
                return "Null"; 
            }
            return handle.HandlePath;
        }

        /// <summary>
        /// Same null convention as GetHandlePath.
        /// </summary>
        [MenuAction("GetGroup", typeof(StringFromHandleHandler))]
        public string GetHandleGroup(Handle handle)
        {
            if (handle != null)
            {
                return handle.Group;
            }
            return "Null";
        }

        /// <summary>
        /// Null handles count as not claimed.
        /// </summary>
        [MenuAction("IsClaimed", typeof(PlaybackController.HandleTestHandler))]
        public bool IsClaimed(Handle handle)
        {
            if (handle != null && handle.Claimed)
            {
                return true;
            }
            return false;
        }

        [MenuAction("IsNotClaimed", typeof(PlaybackController.HandleTestHandler))]
        public bool IsNotClaimed(Handle handle)
        {
            return IsClaimed(handle) == false;
        }

        #endregion

        #region Channel Stuff

        /// <summary>
        /// Injects fader movement under a path prefixed with FaderMove.; empty slots are passed as
        /// placeholders with the empty handle path, and both the raw level value and the
        /// LevelAdjust are passed.
        /// </summary>
        [MenuAction("HandleFaderAction")]
        public void HandleFaderAction(MenuEventTypes eventType, string handleGroup, int handleIndex, DateTime timeStamp, LevelAdjust level)
        {
            // Ignore input from a certain handle group
            if (handleGroup == SpecialIgnoreGroup) return;

            // first try and determine which handle is at this location
            Handle targetHandle = GetHandle(handleGroup, handleIndex);

            string path;

            if (targetHandle == null)
            {
                targetHandle = new HandleReference(Group(handleGroup), handleIndex);
                path = Handle.EmptyHandlePath;
            }
            else
            {
                path = targetHandle.HandlePath;
            }

            menuManager.InjectInput(eventType, "FaderMove." + path, handleGroup, handleIndex,
                new ActionParameter("handle", targetHandle),
                new ActionParameter("value", level.Level),
                new ActionParameter("level", level));
        }
       
        /// <summary>
        /// When no profile controller is set, or it yields no map, the default map gives the first
        /// fader Level mode and the rest Nothing.
        /// </summary>
        public IHandleFaderModeMap GetHandleFaderModes(Handle handle)
        {
            return Profiles?.GetHandleFaderMap(handle) ?? new FirstAndRestModeMap(HandleFaderMode.Level, HandleFaderMode.Nothing);
        }

        #endregion

        #region Handle Selection Properties

        /// <summary>
        /// The current selection, ordered, with LastSelected and StartNew used by the through and
        /// add logic.
        /// </summary>
        private HandleSelection<Handle> sourceHandles = new HandleSelection<Handle>();

        private HandleSelection<Handle> SourceHandles
        {
            get
            {
                return sourceHandles;
            }

            set
            {
                sourceHandles = value;
            }
        }

        /// <summary>
        /// True if no source handle is selected.
        /// </summary>
        [MenuProperty("SourceHandle.Empty", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> sourceHandleEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// Setting true also sets ErrorMessage, which sets ErrorState; setting false leaves any
        /// existing error message in place.
        /// </summary>
        public bool SourceHandleEmpty
        {
            get { return sourceHandleEmpty.Value; }
            set
            {
                if (value)
                {
                    ErrorMessage = "Handle is empty";
                }

                sourceHandleEmpty.Value = value;
            }
        }

        /// <summary>
        /// Set by SetContextInfo to the described handles, or null when nothing is described.
        /// </summary>
        [MenuProperty("ContextHandles", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<List<Handle>> contextHandles = new MenuProperty<List<Handle>>(new List<Handle>());

        /// <summary>
        /// Returns the live list held by the property, not a copy.
        /// </summary>
        public List<Handle> ContextHandles
        {
            get { return contextHandles.Value; }
            set { contextHandles.Value = value; }
        }

        [MenuProperty("ContextSensitiveInfo", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> contextSensitiveInfo = new MenuProperty<string>(string.Empty);

        public string ContextSensitiveInfo
        {
            get { return contextSensitiveInfo.Value; }
            set { contextSensitiveInfo.Value = value; }
        }

        [MenuProperty("SourceHandle", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<Handle> sourceHandle = new MenuProperty<Handle>(null);

        public Handle SourceHandle
        {
            get { return sourceHandle.Value; }
            set { sourceHandle.Value = value; }
        }

        [MenuProperty("SourceHandle.LockState", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<HandleGroup.LockStates> sourceHandleLockState = new MenuProperty<HandleGroup.LockStates>(HandleGroup.LockStates.Unlocked);

        public HandleGroup.LockStates SourceHandleLockState
        {
            get { return sourceHandleLockState.Value; }
            set { sourceHandleLockState.Value = value; }
        }

        [MenuProperty("SourceHandle.CanBeReleased", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> sourceHandleCanBeReleased = new MenuProperty<bool>(true);

        public bool SourceHandleCanBeReleased
        {
            get { return sourceHandleCanBeReleased.Value; }
            set { sourceHandleCanBeReleased.Value = value; }
        }

        #endregion

        #region Selection Modifiers

        /// <summary>
        /// Adds (+) to current selection.
        /// </summary>
        [MenuProperty("AddModifier", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<HandleSelectionModifier> addModifier = new MenuProperty<HandleSelectionModifier>(HandleSelectionModifier.None);

        /// <summary>
        /// Flags: Once and Held make the modifier active, and Pending marks a selection whose
        /// valid-source notification was deferred while a modifier key was held.
        /// </summary>
        public HandleSelectionModifier AddModifier
        {
            get
            {
                return addModifier.Value;
            }

            set
            {
                addModifier.Value = value;
            }
        }

        /// <summary>
        /// Completes a deferred selection: once Pending is set and neither add nor through is held,
        /// the valid-source step runs and Pending is cleared. Clearing it re-enters this handler,
        /// which then finds no Pending and stops.
        /// </summary>
        [MenuPropertyChanged("AddModifier")]
        private void AddModifierChanged(object sender, EventArgs e)
        {
            if (AddModifier.HasFlag(HandleSelectionModifier.Pending)
                && !AddModifier.HasFlag(HandleSelectionModifier.Held)
                && !ThroughModifier.HasFlag(HandleSelectionModifier.Held))
            {
                this.OnValidSourceSelected();
                AddModifier &= ~(HandleSelectionModifier.Pending);
            }
        }

        /// <summary>
        /// Removes (-) from current selection.
        /// </summary>
        [MenuProperty("NotModifier", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<HandleSelectionModifier> notModifier = new MenuProperty<HandleSelectionModifier>(HandleSelectionModifier.None);

        public HandleSelectionModifier NotModifier
        {
            get
            {
                return notModifier.Value;
            }

            set
            {
                notModifier.Value = value;
            }
        }

        /// <summary>
        /// Same deferred completion for the not modifier, gated on its own Held flag and on the
        /// through modifier's Held flag.
        /// </summary>
        [MenuPropertyChanged("NotModifier")]
        private void NotModifierChanged(object sender, EventArgs e)
        {
            if ( NotModifier.HasFlag(HandleSelectionModifier.Pending)
                && !NotModifier.HasFlag(HandleSelectionModifier.Held)
                && !ThroughModifier.HasFlag(HandleSelectionModifier.Held))
            {
                this.OnValidSourceSelected();
                NotModifier &= ~(HandleSelectionModifier.Pending);
            }

        }

        /// <summary>
        /// Includes all slots from the last selection up to and including the destination slot.
        /// </summary>
        [MenuProperty("ThroughModifier", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<HandleSelectionModifier> throughModifier = new MenuProperty<HandleSelectionModifier>(HandleSelectionModifier.None);

        public HandleSelectionModifier ThroughModifier
        {
            get
            {
                return throughModifier.Value; 
            }

            set
            {
                throughModifier.Value = value;
            }
        }

        /// <summary>
        /// Same deferred completion for the through modifier, gated on the add and through Held
        /// flags.
        /// </summary>
        [MenuPropertyChanged("ThroughModifier")]
        private void ThroughModifierChanged(object sender, EventArgs e)
        {
            if (ThroughModifier.HasFlag(HandleSelectionModifier.Pending)
                && !AddModifier.HasFlag(HandleSelectionModifier.Held)
                && !ThroughModifier.HasFlag(HandleSelectionModifier.Held))
            {
                OnValidSourceSelected();
                ThroughModifier &= ~(HandleSelectionModifier.Pending);
            }
        }

        #endregion

        /// <summary>
        /// Gets all source handles
        /// </summary>
        /// <returns></returns>
        public List<Handle> GetSourceHandles()
        {
            // Returns a snapshot, so later selection changes do not alter the returned list.
            return new List<Handle>(this.SourceHandles);
        }

        /// <summary>
        /// The first selected handle or null; the order is that kept by HandleSelection.
        /// </summary>
        public Handle GetContextSourceHandle()
        {
            return this.SourceHandles.FirstOrDefault();
        }

        /// <summary>
        /// Single selection with highlighting.
        /// </summary>
        [MenuAction("SetSourceHandleFromHandle", typeof(ItemHandleHandler))]
        public void SetSourceHandle(Handle handle)
        {
            SetSourceHandle(handle, true);
        }

        /// <summary>
        /// Replaces the selection with one handle. The old selection is cleared before validation,
        /// so a rejected handle leaves nothing selected and only an error message set. A null
        /// handle marks the source empty.
        /// </summary>
        [MenuAction("SetSourceHandleWithHighlight")]
        public void SetSourceHandle(Handle handle, bool highlight)
        {
            this.Session.ClearPropertyEditScriptToken();

            foreach (Handle srcHandle in SourceHandles)
            {
                if (srcHandle != handle)
                {
                    // The new handle keeps its highlight if it was already selected, avoiding a
                    // clear-then-highlight flicker.
                    ClearHighlight(srcHandle);
                }
            }
            this.SourceHandles.Clear();

            if (handle != null)
            {
                // In delete mode, fixtures can only be chosen when fixture deletion is allowed or
                // the fixture is patched.
                if (this.HandleOperationMode == HandleOperations.delete && !this.AllowDeleteFixtures && handle is FixtureHandle)
                {
                    var fh = (Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle)handle;

                    // A fixture is refused only if its output sink is not DMX and it has no
                    // surface layer key.
                    if (fh.Info.FixtureInfo.DmxAddress.Output != ControlOutputSink.Dmx
                        && fh.Info.SurfaceLayerKey.IsEmpty)
                    {
                        ErrorMessage = "Please enter patch to delete fixtures.";
                        return;
                    }
                }
                
                if (handle is WorkspaceHandle && !this.AllowEditWorkspaces)
                {
                    // The message names the current operation, for example copy gives Please enter
                    // view to copy workspaces.; workspaces are refused in every mode unless
                    // editing them is allowed.
                    ErrorMessage = string.Format("Please enter view to {0} workspaces.", this.HandleOperationMode.ToString());
                    return;
                }

                // Factory content can be selected for any operation except delete.
                if (this.HandleOperationMode == HandleOperations.delete && handle.Group == "FactoryContent")
                {
                    ErrorMessage = "Can't Delete factory content";
                    return;
                }
                SourceHandles.Add(handle);
                if (highlight)
                {
                    HighlightHandle(handle);
                }
                // Context info is set before the valid-source step so listeners of the event see
                // the new description.
                SetContextInfo(handle);
                OnValidSourceSelected();
            }
            else
            {
                // Goes through the setter, which also sets the Handle is empty error.
                SourceHandleEmpty = true;
            }
        }
        
        /// <summary>
        /// An empty slot on the current page resolves to null and so marks the source empty.
        /// </summary>
        [MenuAction("SetSourceHandle", typeof(GroupItemSelectHandler))]
        public void SetSourceHandle(string group, int index)
        {
            this.Session.ClearPropertyEditScriptToken();

            Handle handle = GetHandle(group, index);
            SetSourceHandle(handle);
        }

        /// <summary>
        /// Resolves indexes on the group's current page, skipping vacant slots, then applies them
        /// as a range with the current retain-pattern setting.
        /// </summary>
        [MenuAction("SetSourceHandleRange", typeof(MenuGroupMultiSelectHandler))]
        public void SetSourceHandleRange(string group, List<int> indexList)
        {
            SetSourceHandleRangeFromHandles(GetHandlesInRange(group, indexList).Select(item=>item.Handle), this.RetainPattern);
        }

        private delegate void SetSourceHandleRangeFromHandlesHandler(IEnumerable<Handle> handles, bool retainPattern);

        /// <summary>
        /// Core multi-selection: applies add, not and through modifiers to a new set of handles,
        /// validates the result for the current operation, highlights it and consumes the one-shot
        /// modifiers.
        /// </summary>
        [MenuAction("SetSourceHandleRangeFromHandles", typeof(SetSourceHandleRangeFromHandlesHandler))]
        public void SetSourceHandleRangeFromHandles(IEnumerable<Handle> handles, bool retainPattern)
        {
            this.Session.ClearPropertyEditScriptToken();

            // Only previously selected handles that are not part of the new set lose their
            // highlight.
            foreach (Handle srcHandle in this.SourceHandles.Except(handles))
            {
                ClearHighlight(srcHandle);
            }

            // A modifier counts as active whether it was latched for one use or is physically
            // held.
            var addMode = AddModifier.HasFlag(HandleSelectionModifier.Once) || AddModifier.HasFlag(HandleSelectionModifier.Held);
            var notMode = NotModifier.HasFlag(HandleSelectionModifier.Once) || NotModifier.HasFlag(HandleSelectionModifier.Held);
            // Placeholders and nulls are dropped and each handle gets its order offset here,
            // before any modifier is applied.
            var handlesToAdd = ProcessHandlesInRange(handles, retainPattern);

            // Through fills the slots strictly between the last selected handle and the first new
            // handle, on the current page of the same group. Example: last selected at 2, new
            // first at 6 adds the occupied slots among 3, 4 and 5; the endpoints come from the old
            // selection and handlesToAdd. Different groups fill nothing.
            if (ThroughModifier.HasFlag(HandleSelectionModifier.Once) || ThroughModifier.HasFlag(HandleSelectionModifier.Held))
            {
                Handle prevHandle = SourceHandles.LastSelected;
                Handle destinationHandle = handles.FirstOrDefault();
                if (prevHandle != null && destinationHandle != null && prevHandle.Group == destinationHandle.Group)
                {
                    var lowIndex = destinationHandle.Index < prevHandle.Index ? destinationHandle.Index : prevHandle.Index;
                    var highIndex = destinationHandle.Index < prevHandle.Index ? prevHandle.Index : destinationHandle.Index;
                    var indices = new List<int>();
                    for (var j = lowIndex + 1; j < highIndex; j++)
                    {
                        indices.Add(j);
                    }
                    if (indices.Count > 0)
                    {
                        var handlesToAdd1 = GetHandlesInRange(prevHandle.Group, indices);
                        this.SourceHandles.Add(handlesToAdd1, true);
                    }
                }
            }
            else
            {
                // Without through, StartNew is set true unless add or not is active.
                this.SourceHandles.StartNew = !(addMode | notMode);
            }

            // Not removes the new handles from the selection; otherwise they are added.
            if (notMode)
            {
                this.SourceHandles.Remove(handlesToAdd);
            }
            else
            {
                this.SourceHandles.Add(handlesToAdd, true);
            }

            ProcessSourceHandleRange();

            // Clear Add, Not, and Through Modifiers
            AddModifier &= ~(HandleSelectionModifier.Once);
            NotModifier &= ~(HandleSelectionModifier.Once);
            ThroughModifier &= ~(HandleSelectionModifier.Once);
        }

        /// <summary>
        /// Validates the selection for the current operation, removing handles that may not take
        /// part with a matching error message (a later message replaces an earlier one). Survivors
        /// are highlighted and described, and the valid-source step runs at once or is deferred as
        /// Pending while add or through is held.
        /// </summary>
        private void ProcessSourceHandleRange()
        {

            if (SourceHandles.Count == 0)
            {
                SourceHandleEmpty = true;
                return;
            }

            var playbackSelection = false;

            // Linking needs at least one playback; otherwise the whole selection is dropped. Other
            // handles selected along with a playback stay.
            if (this.HandleOperationMode == HandleOperations.link)
            {
                foreach (var handle in SourceHandles)
                {
                    if (handle is PlaybackHandle)
                    {
                        playbackSelection = true;
                        break;
                    }
                }

                if ( ! playbackSelection)
                {
                    SourceHandles.Clear();
                    ErrorMessage = "You can only link playbacks";
                    return;
                }
            }

            // Each check removes every handle of exactly that runtime type, so subclasses are not
            // caught by these checks.
            if (HandleOperationMode == HandleOperations.delete)
            {
                if (this.CheckForInvalidHandles(typeof(FixtureUnfoldHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete cells of a fixture.";
                }
                if (this.CheckForInvalidHandles(typeof(ImportFixtureHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete fixtures from an imported Show.";
                }
                if (this.CheckForInvalidHandles(typeof(ImportGroupHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete groups from an imported Show.";
                }
                if (this.CheckForInvalidHandles(typeof(ImportPaletteHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete palettes from an imported Show.";
                }
                if (this.CheckForInvalidHandles(typeof(ImportPlaybackHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete playbacks from an imported Show.";
                }

                // Factory content is removed from a delete selection while other handles remain.
                var factoryHandles = new List<Handle>(from h in SourceHandles where h.Group == "FactoryContent" select h);
                if (factoryHandles.Count > 0)
                {
                    ErrorMessage = "Cannot delete factory content";
                    foreach (var factoryHandle in factoryHandles)
                    {
                        SourceHandles.Remove(factoryHandle);
                    }
                }

                // If any selected fixture is unpatched and fixture deletion is off, every
                // FixtureHandle is removed, not only the unpatched ones.
                if (!this.AllowDeleteFixtures)
                {
                    if (SourceHandles.OfType<FixtureHandle>().Any(f => f.Info.FixtureInfo.DmxAddress.Output != ControlOutputSink.Dmx && f.Info.SurfaceLayerKey.IsEmpty))
                    {
                        ErrorMessage = "Please enter patch to delete fixtures.";
                        CheckForInvalidHandles(typeof(FixtureHandle), SourceHandles);
                    }
                }
                // Computed only in delete mode: true when at least one remaining handle can be
                // released.
                this.SourceHandleCanBeReleased = this.sourceHandles.Any(handle => handle.CanBeReleased);
            }

            // Workspaces are removed in every mode unless workspace editing is allowed.
            if (!this.AllowEditWorkspaces)
            {
                if (CheckForInvalidHandles(typeof(WorkspaceHandle), SourceHandles))
                {
                    ErrorMessage = string.Format("Please enter view to {0} workspaces.", this.HandleOperationMode.ToString());
                }
            }

            // Pruning may have emptied the selection; the error message stays, and the source is
            // neither highlighted nor marked valid.
            if (SourceHandles.Count == 0)
            {
                return;
            }

            foreach (var handle in SourceHandles)
            {
                HighlightHandle(handle);
            }

            SetContextInfo(SourceHandles);
            // While add or through is held, the valid-source step is postponed by setting Pending
            // on the held modifiers; their changed handlers run it once the key is released.
            if (!AddModifier.HasFlag(HandleSelectionModifier.Held)
                && !ThroughModifier.HasFlag(HandleSelectionModifier.Held))
            {
                OnValidSourceSelected();
            }
            else
            {
                if (AddModifier.HasFlag(HandleSelectionModifier.Held))
                {
                    AddModifier |= HandleSelectionModifier.Pending;
                }
                if (ThroughModifier.HasFlag(HandleSelectionModifier.Held))
                {
                    ThroughModifier |= HandleSelectionModifier.Pending;
                }
            }
        }

        /// <summary>
        /// Removes, from the given selection itself, every handle whose runtime type equals
        /// handleType exactly; matches are collected first because removing while enumerating would
        /// break the enumeration. Returns whether any were removed.
        /// </summary>
        private bool CheckForInvalidHandles(Type handleType, HandleSelection<Handle> sourceHandles)
        {
            var handlesToRemove = new List<Handle>();
            foreach (var handle in sourceHandles)
            {
                if (handleType == handle.GetType())
                {
                    handlesToRemove.Add(handle);
                }
            }

            foreach (var handle in handlesToRemove)
            {
                sourceHandles.Remove(handle);
            }

            return handlesToRemove.Count > 0;
        }

        /// <summary>
        /// Resolves indexes on the group's current page: vacant slots contribute null, which
        /// ProcessHandlesInRange then drops.
        /// </summary>
        private IEnumerable<HandleOrderPair<Handle>> GetHandlesInRange(string group, List<int> indexList)
        {
            var handles = new List<Handle>();
            foreach (var j in indexList)
            {
                if (Vacant(group, j))
                {
                    handles.Add(null);
                }
                else
                {
                    handles.Add(GetHandle(group, j));
                }
            }
            return ProcessHandlesInRange(handles, this.RetainPattern);
        }

        /// <summary>
        /// Assigns each real handle its order offset. With retainPattern, offset = index minus the
        /// lowest index; otherwise it counts kept handles. Example: handles at 4, 6, 9 give 0, 2, 5
        /// with the pattern and 0, 1, 2 without. Placeholders count for the minimum, so a
        /// placeholder at 3 shifts 4 and 6 to 1 and 3. Import and unassigned handles always use the
        /// counter. An empty list throws from Min.
        /// </summary>
        private IEnumerable<HandleOrderPair<Handle>> ProcessHandlesInRange(IEnumerable<Handle> handleList, bool retainPattern)
        {
            var orderedHandles = new List<HandleOrderPair<Handle>>();
            var index = 0;
            var minIndex = handleList.Min(item => item == null ? int.MaxValue : item.Index);
            foreach (var handle in handleList)
            {
                if (handle != null && !(handle is HandleReference))
                {
                    if (retainPattern && !(handle is IImportHandle) && !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
                    {
                        orderedHandles.Add(new HandleOrderPair<Handle>(handle, handle.Index - minIndex));
                    }
                    else
                    {
                        orderedHandles.Add(new HandleOrderPair<Handle>(handle, index));
                    }
                    index++;
                }
            }
            return orderedHandles;
        }

        /// <summary>
        /// Marks the selection valid: clears errors, fires the event and, from the first selected
        /// handle, loads the user number and the pending fields for editing. An empty selection
        /// still fires the event but skips these updates.
        /// </summary>
        private void OnValidSourceSelected()
        {
            ClearErrorState();
            this.SourceHandleEmpty = false;
            Provider.FireEvent("Handles.ValidSourceSelected");

            var enumerator = SourceHandles.GetEnumerator();
            if (enumerator.MoveNext())
            {

                // The setter revalidates the number against the whole selection each time it is
                // assigned.
                CurrentUserNumber = GetUserNumber(enumerator.Current);

                if (this.CurrentUserNumber == (AcwUserNumber)0)
                {
                    // A handle without a user number proposes the next free number from zero
                    // instead.
                    this.CurrentUserNumber = GetNextFreeUserNumber(enumerator.Current, (AcwUserNumber)0);
                }

                if (SourceHandles.Count == 1)
                {
                    SourceHandle = enumerator.Current;

                    // SteppedPlaybackHandle or any subclass raises the extra event.
                    if (enumerator.Current is SteppedPlaybackHandle)
                        Provider.FireEvent("Handles.SingleSteppedPlaybackSelected");

                    // Null legends and notes become empty strings so edit fields never hold null.
                    this.PendingLegend = GetLegend(enumerator.Current);
                    if (PendingLegend == null)
                        PendingLegend = string.Empty;

                    this.PendingNotes = GetNotes(enumerator.Current);
                    if (PendingNotes == null)
                        PendingNotes = string.Empty;

                    // The provider's icon id is translated through the icon controller; without
                    // one, the pending icon keeps its previous value.
                    if (this.IconController != null)
                        PendingIcon = this.IconController.GetIconIdFromTitanId(GetIconId(enumerator.Current));

                    SourceHandleLockState = GetLockState(enumerator.Current);
                }
                else
                {
                    // A multiple selection clears legend and icon but keeps the pending notes.
                    this.PendingLegend = "";
                    this.PendingIcon = null;
                }
            }
        }

        public event EventHandler HandleOptionsFilterChanged;

        /// <summary>
        /// Supplied from outside; FilterHandleOptions and ClearHandleOptionsFilter enumerate it
        /// without a null check, while Reset, InitialiseShow and Dispose tolerate null.
        /// </summary>
        public List<IOptionsEditor> handleOptionEditors { get; set; }

        /// <summary>
        /// Handle path to option group id. Null until InitialiseHandleGroupFilters and set back to
        /// null by every Reset.
        /// </summary>
        private Dictionary<string, string> handleOptionGroupFilters;

        [MenuAction("HasSourceHandles")]
        public bool HasSourceHandles()
        {
            return SourceHandles.Count > 0;
        }

        /// <summary>
        /// Uses the runtime type of the first selected handle, so the path describes the type
        /// rather than the instance.
        /// </summary>
        private string GetContextHandlePath()
        {
            Type handleCls = SourceHandles.FirstOrDefault()?.GetType();
            if (handleCls == null)
            {
                return string.Empty;
            }

            return Handle.GetHandlePath(handleCls);
        }

        /// <summary>
        /// With nothing selected the caller's fallback is returned without consulting the map.
        /// </summary>
        [MenuAction("GetHandleOptionGroupFilter")]
        public string GetHandleOptionGroupFilter(string fallbackFilter)
        {
            if (SourceHandles.Count <= 0)
            {
                return fallbackFilter;
            }

            return GetHandleOptionGroupFilterForPath(GetContextHandlePath(), fallbackFilter);
        }
        
        /// <summary>
        /// Looks the path up and, when missing, retries with its last dot-separated segment dropped
        /// until one segment remains, then returns the fallback. Example: A.B.C unknown tries A.B,
        /// then A. The map must have been initialised since the last Reset.
        /// </summary>
        private string GetHandleOptionGroupFilterForPath(string path, string fallbackFilter)
        {
            string filter;
            if (handleOptionGroupFilters.TryGetValue(path, out filter))
            {
                return filter;
            }

            string[] pathParts = path.Split('.');

            if (pathParts.Length > 1)
            {
                // drop the last part of the path
                string derivedPath = path.Remove(path.Length - pathParts[pathParts.Length - 1].Length - 1); // -1 for the separating .

                return GetHandleOptionGroupFilterForPath(derivedPath, fallbackFilter);
            }

            return fallbackFilter;
        }
        
        /// <summary>
        /// Records the chosen option group for the selection's handle path, but only when every
        /// selected handle has the same node name; an empty selection yields an empty path and
        /// nothing is stored.
        /// </summary>
        [MenuAction("UpdateHandleOptionGroupFilterMap")]
        public void UpdateHandleOptionGroupFilterMap(string groupFilter)
        {
            // make sure every handle in the selection is the same
            if (SourceHandles.Select(h => h.VirtualXmlNodeName).Distinct().Count() > 1)
            {
                return;
            }

            string path = GetContextHandlePath();

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            handleOptionGroupFilters[path] = groupFilter;
        }

        /// <summary>
        /// Builds the filter map once per Reset from the groups of the Expert.HandleOptions menu,
        /// mapping each path a group is default for to that group's id; a later group wins for a
        /// repeated path. A missing menu leaves the map empty but non-null, so it is not rebuilt.
        /// </summary>
        [MenuAction("InitialiseHandleGroupFilters")]
        public void InitialiseHandleGroupFilters()
        {
            if (handleOptionGroupFilters != null)
            {
                return;
            }

            handleOptionGroupFilters = new Dictionary<string, string>();
            Menu menu = this.menuManager.Library["Expert.HandleOptions"] as Menu;

            if (menu == null)
            {
                return;
            }

            foreach (var group in menu.LocalGroups)
            {
                foreach (var handle in group.IsDefaultFor)
                {
                    handleOptionGroupFilters[handle] = group.Id;
                }
            }
        }

        [MenuAction("FilterHandleOptions")]
        public void FilterHandleOptions()
        {
            // The editors receive a snapshot, so they are not affected by later selection changes.
            var selectedHandles = SourceHandles.ToList();
            foreach (var handleOptionEditor in handleOptionEditors)
            {
                handleOptionEditor.FilterOptionsForSelection(selectedHandles);
            }

            // Raised with null event data.
            this.HandleOptionsFilterChanged?.Invoke(this, null);
        }

        [MenuAction("ClearHandleOptionsFilter")]
        public void ClearHandleOptionsFilter()
        {
            foreach (IOptionsEditor handleOptionEditor in handleOptionEditors)
            {
                handleOptionEditor.ClearOptionsFilter();
            }

            HandleOptionsFilterChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Clears errors and fires the success event; called only after an operation completed
        /// without throwing.
        /// </summary>
        private void OnHandleOperationSucceeded()
        {
            ClearErrorState();
            Provider.FireEvent("Handles.OperationSucceeded");
        }

        /// <summary>
        /// Two-step confirmation: if the given handles match the selection including offsets, they
        /// are deleted; otherwise they become the selection, so a second identical call deletes
        /// them. This overload does not set OperationInProgress.
        /// </summary>
        [MenuAction("ConfirmDeleteRange", "Delete Handles")]
        public void ConfirmDelete(IEnumerable<Handle> handles)
        {
            if (DoSelectionsMatch(handles))
            {
                ConfirmDelete(this.Session.CreateScriptToken());
            }
            else
            {
                this.ClearSelection();
                SetSourceHandleRangeFromHandles(handles, this.RetainPattern);
            }
        }

        [MenuAction("ConfirmDelete","Delete Handle")]
        public void ConfirmDelete()
        {
            // The finally block clears OperationInProgress even when a provider's delete throws.
            try
            {
                OperationInProgress = true;
                ConfirmDelete(this.Session.CreateScriptToken());
            }
            finally
            {
                OperationInProgress = false;
            }
        }

        /// <summary>
        /// Deletes the whole selection through the providers, one call per handle type, then
        /// reports success.
        /// </summary>
        private void ConfirmDelete(AcwTransactionToken token)
        {
            Delete(token, SourceHandles);
            OnHandleOperationSucceeded();
        }

        #region Copy Mode Properties

        /// <summary>
        /// The copy mode, can be copy, move, or link in.
        /// </summary>
        [MenuProperty("OperationMode", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<HandleOperations> handleOperationMode = new MenuProperty<HandleOperations>(HandleOperations.none);

        /// <summary>
        /// Keeps track of which handle is currently being copied for what operation.  Set to NONE when no handle being copied.
        /// </summary>
        public HandleOperations HandleOperationMode
        {
            // Read by selection validation and by CopyDestination to decide which operation to
            // build.
            get
            {
                return handleOperationMode.Value;
            }

            set
            {
                handleOperationMode.Value = value;
            }
        }

        /// <summary>
        /// Kept up to date only by UpdateQuickAssign.
        /// </summary>
        [MenuProperty("CanQuickAssign", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> canQuickAssign = new MenuProperty<bool>(false);

        public bool CanQuickAssign
        {
            get
            {
                return canQuickAssign.Value;
            }

            set
            {
                canQuickAssign.Value = value;
            }
        }

        #endregion

        public bool DoesSelectionMatch(IEnumerable<Handle> handles)
        {
            return this.DoSelectionsMatch(handles);
        }

        /// <summary>
        /// True when the candidates, processed with the current retain-pattern setting, have the
        /// same count as the selection and each selected handle appears by reference with the same
        /// offset. Example: selection A at 0 and B at 2 matches A and B at indexes 4 and 6 with the
        /// pattern on, in any input order.
        /// </summary>
        [MenuAction("DoSelectionsMatch")]
        public bool DoSelectionsMatch(IEnumerable<Handle> handles)
        {
            IEnumerable<HandleOrderPair<Handle>> newSelection = ProcessHandlesInRange(handles, RetainPattern);

            var sameCount = SourceHandles.Count() == newSelection.Count();

            return sameCount && SourceHandles.GetHandleOrder(false).All( src => newSelection.Any(item => item.Handle == src.Handle && item.OrderX == src.OrderX));
        }

        /// <summary>
        /// Same two-step confirmation as ConfirmDelete, ending in ConfirmRelease.
        /// </summary>
        [MenuAction("ConfirmReleaseRange", "Handles Release")]
        public void ConfirmReleaseRange(IEnumerable<Handle> handles)
        {
            if (DoSelectionsMatch(handles))
            {
                ConfirmRelease(this.Session.CreateScriptToken());
            }
            else
            {
                this.ClearSelection();
                SetSourceHandleRangeFromHandles(handles, this.RetainPattern);
            }
        }

        [MenuAction("ConfirmRelease", "Release Handle")]
        public void ConfirmRelease()
        {
            ConfirmRelease(this.Session.CreateScriptToken());
        }

        /// <summary>
        /// Handles that cannot be released are deleted, and the rest are moved to Unassigned index
        /// 0 without swapping; for server-stored handles that move releases them on the server.
        /// </summary>
        private void ConfirmRelease(AcwTransactionToken token)
        {
            // remove non-releasable handles
            Delete(token, SourceHandles.Where(i => !i.CanBeReleased));
            foreach (Handle handle in SourceHandles.Where(i => i.CanBeReleased))
            {
                MoveHandle(token, handle, "Unassigned", 0);
            }
            OnHandleOperationSucceeded();
        }

        #region Copy Properties

        /// <summary>
        /// Move only, swap with any handle already in the destination slot.
        /// </summary>
        [MenuProperty("Move.SwapIfRequired", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> swapWhenMoving = new MenuProperty<bool>(true);

        /// <summary>
        /// Copied into the operation by CopyDestination; the Move menu action always turns swapping
        /// off.
        /// </summary>
        public bool SwapWhenMoving
        {
            get
            {
                return swapWhenMoving.Value;
            }

            set
            {
                swapWhenMoving.Value = value;
            }
        }

        /// <summary>
        /// Toggle: when on allows delete on fixtures
        /// </summary>
        [MenuProperty("AllowDeleteFixtures", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> allowDeleteFixtures = new MenuProperty<bool>(false);

        /// <summary>
        /// Consulted by SetSourceHandle and ProcessSourceHandleRange before unpatched fixtures can
        /// join a delete selection.
        /// </summary>
        public bool AllowDeleteFixtures
        {
            get
            {
                return allowDeleteFixtures.Value;
            }

            set
            {
                allowDeleteFixtures.Value = value;
            }
        }

        /// <summary>
        /// Toggle: when on allows delete/overwrite on workspaces
        /// </summary>
        [MenuProperty("AllowEditWorkspaces", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> allowEditWorkspaces = new MenuProperty<bool>(false);
        /// <summary>
        /// Consulted by the selection code before any workspace can join a selection.
        /// </summary>
        public bool AllowEditWorkspaces
        {
            get
            {
                return allowEditWorkspaces.Value;
            }

            set
            {
                allowEditWorkspaces.Value = value;
            }
        }

        /// <summary>
        /// Sets the copy mode from a string
        /// </summary>
        /// <param name="mode"></param>
        [MenuAction("SetOperationMode", typeof(StringHandler))]
        public void SetCopyMode(string mode)
        {
            // Enum.Parse is case-sensitive here, so the names must be the lowercase member names
            // such as move; an unknown name throws ArgumentException.
            HandleOperationMode = (HandleOperations)Enum.Parse(typeof(HandleOperations), mode);
        }

        /// <summary>
        /// Create copies that retain the original source handle index.
        /// </summary>
        [MenuProperty("RetainPattern", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> retainPattern = new MenuProperty<bool>(true);

        /// <summary>
        /// Read by the range selection and selection-matching code to choose between pattern
        /// offsets and packed offsets.
        /// </summary>
        public bool RetainPattern
        {
            get
            {
                return retainPattern.Value;
            }

            set
            {
                retainPattern.Value = value;
            }
        }
        
        #endregion

        #region Error Indication

        /// <summary>
        /// True when copying or deleting, false when not
        /// </summary>
        [MenuProperty("OperationInProgress", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> operationInProgress = new MenuProperty<bool>(false);

        /// <summary>
        /// True only while the parameterless ConfirmDelete or the menu CopyDestination is running.
        /// </summary>
        public bool OperationInProgress
        {
            get
            {
                return operationInProgress.Value;
            }

            set
            {
                operationInProgress.Value = value;
            }
        }

        /// <summary>
        /// True if ANY error is expressed dubbed useful for showing 
        /// the error message instead of "chosen source label" 
        /// on the dynamic command label
        /// </summary>
        [MenuProperty("ErrorState", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> errorState = new MenuProperty<bool>(false);

        /// <summary>
        /// Normally driven by the ErrorMessage setter; setting it directly leaves the message
        /// unchanged.
        /// </summary>
        public bool ErrorState
        {
            get
            {
                return errorState.Value;
            }

            set
            {
                errorState.Value = value;
            }
        }

        /// <summary>
        /// Holds copy/delete specific error codes to be shown in the error label when the dolly
        /// is on a label
        /// </summary>
        [MenuProperty("ErrorMessage", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> errorMessage = new MenuProperty<string>(string.Empty);

        public string ErrorMessage
        {
            get
            {
                return errorMessage.Value;
            }

            // ErrorState is updated before the message, so a null or empty message clears the
            // error state.
            set
            {
                ErrorState = !string.IsNullOrEmpty(value);
                errorMessage.Value = value;
            }
        }

        /// <summary>
        /// Setting an empty message also clears ErrorState.
        /// </summary>
        [MenuAction("ClearErrorState", typeof(VoidHandler))]
        public void ClearErrorState()
        {
            ErrorMessage = "";
        }

        #endregion

        #region Copy Legends

        [MenuProperty("CopyLegends", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> copyLegends = new MenuProperty<bool>(true);

        /// <summary>
        /// Passed as the copy-legend flag when CopyDestination builds its operation.
        /// </summary>
        public bool CopyLegends
        {
            get { return copyLegends.Value; }
            set { copyLegends.Value = value; }
        }

        #endregion

        #region Selections and Highlights

        /// <summary>
        /// Highlights every handle in the selection through its group.
        /// </summary>
        [MenuAction("HighlightSelection", typeof(VoidHandler))]
        public void HighlightSelection()
        {
            foreach (Handle handle in SourceHandles)
            {
                HighlightHandle(handle);
            }
        }

        /// <summary>
        /// Clears the highlight of every selected handle but keeps the selection.
        /// </summary>
        [MenuAction("ClearSelectionHighlights", typeof(VoidHandler))]
        public void ClearSelectionHighlights()
        {
            foreach (Handle handle in SourceHandles)
            {
                ClearHighlight(handle);
            }
        }

        #endregion

        #region Copy Actions

        [MenuAction("CopyDestination", "Copy Or Move Handle")]
        public void CopyDestination(string group, int index)
        {
            // OperationInProgress is cleared in finally, so a failing copy or move does not leave
            // it set.
            try
            {
                OperationInProgress = true;
                CopyDestination(this.Session.CreateScriptToken(), group, index);
            }
            finally
            {
                OperationInProgress = false;
            }
        }

        /// <summary>
        /// Builds an operation from the selection's order offsets; each handle goes to index plus
        /// its offset on the target group's current page. Example: offsets 0 and 2 with index 5
        /// target slots 5 and 7.
        /// </summary>
        public void CopyDestination(AcwTransactionToken token, string group, int index)
        {
            HandleOperation operation = new HandleOperation(HandleOperationMode, this.SourceHandles.GetHandleOrder(false).ToDictionary(key => key.Handle, value => (int)value.OrderX));
            operation.SetDestination(Group(group).Page, group, index);
            operation.SwapWhenMoving = this.SwapWhenMoving;
            operation.CopyLegend = this.copyLegends.Value;
            MoveCopyLinkHandle(token, operation);
        }

        /// <summary>
        /// Quick assign is offered only in move mode with at least one unassigned handle selected.
        /// </summary>
        [MenuAction("UpdateQuickAssign", typeof(VoidHandler))]
        public void UpdateQuickAssign()
        {
            if (HandleOperationMode == HandleOperations.move && SourceHandles.Any(h => h.Group == "Unassigned"))
            {
                CanQuickAssign = true;
            }
            else
            {
                CanQuickAssign = false;
            }
        }

        /// <summary>
        /// Assigns handles to their default groups: handles are bucketed by DefaultAssignGroup, an
        /// empty group name is skipped, and with unassigned set only handles currently in
        /// Unassigned are placed. Each bucket gets its own script token; success fires once
        /// afterwards even if nothing moved.
        /// </summary>
        [MenuAction("QuickAssign", "Quick Assign")]
        public void QuickAssign(List<Handle> handles, bool unassigned)
        {
            if (handles == null)
            {
                return;
            }

            ILookup<string, Handle> groups = handles.ToLookup(x => x.DefaultAssignGroup);

            foreach (var handleGroup in groups.Select(h => new { groupName = h.Key, GroupHandles = h.ToList() }))
            {
                if (handleGroup.groupName != string.Empty)
                {
                    var groupHandles = new List<Handle>();
                    foreach (Handle handle in handleGroup.GroupHandles)
                    {
                        if ((handle.Group != "Unassigned") && unassigned)
                        {
                            continue; // don't copy assigned handles
                        }
                        groupHandles.Add(handle);
                    }
                    this.PerformQuickAssign(this.Session.CreateScriptToken(), groupHandles, handleGroup.groupName);
                }
            }
            OnHandleOperationSucceeded();
        }

        /// <summary>
        /// Places handles one after another from the group's next free slot. A handle is moved only
        /// if the slot lies inside the visible width of an unpaged group (MaxPages at most 0) or on
        /// an allowed page of a group allowing the type. The destination advances whether or not
        /// the handle was moved.
        /// </summary>
        private void PerformQuickAssign(AcwTransactionToken token, IEnumerable<Handle> handles, string group)
        {
            var destinationGroup = Group(group);
            // Groups whose VisibleWidth is below 20000 take the next free handle after every
            // placement; wider groups just step the index on the same page.
            var oneRow = destinationGroup.VisibleWidth < 20000;
            var destination = destinationGroup.NextFreeHandle();
            foreach (var handle in handles)
            {
                // A group with MaxPages 0 or less is bounded by its visible width. Otherwise the
                // destination page must be below MaxPages and the handle must be allowed in the
                // group.
                if (((destination.Index < destinationGroup.VisibleWidth) && (destinationGroup.MaxPages <= 0)) || ((destinationGroup.MaxPages > destination.Page) && IsAllowedGroup(handle, group)))
                {
                    // Moves through the type's provider without swapping.
                    Move(token, handle, group, destination.Page, destination.Index, false);
                }

                if (oneRow)
                {
                    destination = destinationGroup.NextFreeHandle();
                }
                else
                {
                    destination.Index++;
                }
            }
        }

        private delegate void MoveHandleHandler(Dictionary<Handle, int> sourceHandles, string group, int index);

        /// <summary>
        /// Moves caller-supplied handles with caller-supplied offsets to the current page of the
        /// group, with swapping off and a new script token.
        /// </summary>
        [MenuAction("Move", "Move Handle")]
        public void Move(Dictionary<Handle, int> sourceHandles, string group, int index)
        {
            HandleOperation operation = new HandleOperation(HandleOperations.move, sourceHandles);
            operation.SetDestination(Group(group).Page, group, index);
            operation.SwapWhenMoving = false;
            MoveCopyLinkHandle(this.Session.CreateScriptToken(), operation);
        }


        /// <summary>
        /// Runs the three destination checks in order and stops at the first failure, which has set
        /// ErrorMessage; only copy, move and link are dispatched, any other mode throws. Success is
        /// reported only after dispatch.
        /// </summary>
        private void MoveCopyLinkHandle(AcwTransactionToken token, HandleOperation operation)
        {
            if (CheckDestinationIsAllowedGroup(operation) && CheckDestinationHasSpace(operation) && CheckDestinationRangeClear(operation))
            {
                HandleOperations handleMode = operation.Operation;
                switch (handleMode)
                {
                    case HandleOperations.copy:
                        var handleCopies = new List<HandleAndDestinationIndex>();
                        foreach (Handle srcHandle in operation.SourceHandles)
                        {
                            // The target of each copy is the anchor index plus the handle's
                            // offset.
                            var destinationHandle = operation.DestinationIndex + operation.GetOffset(srcHandle);
                            handleCopies.Add(new HandleAndDestinationIndex(srcHandle, destinationHandle));
                        }

                        // Copies go to the destination group's current page, with the operation's
                        // legend setting.
                        Copy(token, handleCopies, operation.DestinationGroup, Group(operation.DestinationGroup).Page, operation.CopyLegend);
                        break;

                    case HandleOperations.move:
                        // Moves use the multi-pass move below so handles shifting over each other
                        // can complete.
                        Move(token, operation);
                        break;

                    case HandleOperations.link:
                        foreach (Handle srcHandle in operation.SourceHandles)
                        {
                            // Links are made one by one through each handle's provider at anchor
                            // plus offset.
                            Link(token, srcHandle, operation.DestinationGroup, Group(operation.DestinationGroup).Page, operation.DestinationIndex + operation.GetOffset(srcHandle));
                        }
                        break;

                    default:
                        throw new ObvolinExpertPanelException("Unknown copy operation " + operation.Operation.ToString());
                }
                OnHandleOperationSucceeded();
            }
        }

        /// <summary>
        /// Moves in passes: each pass moves every remaining handle whose target is vacant (or all
        /// of them when swapping) and removes it from the operation, ending when none remain or a
        /// pass moves nothing. Example: handles at 3 and 4 shifted to 4 and 5: the first pass moves
        /// only the handle at 4, since slot 4 is occupied; the second pass moves the other into the
        /// freed slot.
        /// </summary>
        private void Move(AcwTransactionToken token, HandleOperation operation)
        {
            var destinateGroup = Group(operation.DestinationGroup);

            while (operation.Count > 0)
            {
                string group = string.Empty;
                var movedHandles = new List<Handle>(operation.Count);

                foreach (var srcHandle in operation.SourceHandles)
                {
                    if (operation.SwapWhenMoving ||
                        destinateGroup.Vacant(operation.DestinationIndex + operation.GetOffset(srcHandle), true, false))
                    {
                        movedHandles.Add(srcHandle);
                    }
                    // Ends up holding the group of the last source handle enumerated, used below
                    // as the target of the reverse check.
                    group = srcHandle.Group;
                }

                // When swapping, the handles now occupying the target range must be allowed to go
                // back to the source group; if they are not, the move stops. Example: anchor 10
                // with three handles left checks slots 10, 11 and 12.
                if (operation.SwapWhenMoving)
                {
                    var indexList = new List<int>();

                    for (var j = operation.DestinationIndex; j < (operation.DestinationIndex + operation.Count); j++)
                    {
                        indexList.Add(j);
                    }

                    var handlesInRange = GetHandlesInRange(operation.DestinationGroup, indexList);

                    var reverseMoveOperation = new HandleOperation(HandleOperations.move, handlesInRange.ToDictionary(key => key.Handle, value => (int)value.OrderX))
                    {
                        DestinationGroup = @group
                    };

                    if (!CheckDestinationIsAllowedGroup(reverseMoveOperation))
                    {
                        break;
                    }
                }

                // A pass that moved nothing ends the loop, so handles blocked by occupied slots
                // stay where they are.
                if (movedHandles.Count > 0)
                {
                    foreach (var srcHandle in movedHandles)
                    {
                        var destIndex = operation.DestinationIndex + operation.GetOffset(srcHandle);
                        // The offset is read before the handle is removed, because GetOffset fails
                        // for removed handles.
                        operation.RemoveSourceHandle(srcHandle);
                        this.Move(token, srcHandle, operation.DestinationGroup, destinateGroup.Page, destIndex, operation.SwapWhenMoving);
                        ClearHighlight(srcHandle);
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Checks the operation fits the destination's visible width. Example: width 10, anchor 7,
        /// offsets 0, 1 and 5: 7 + 5 = 12 is past the edge, but 7 + 3 handles = 10 would fit
        /// packed, so the message is the retain-layout one. Offsets below zero that reach before
        /// index 0 fail too; pages are not checked.
        /// </summary>
        private bool CheckDestinationHasSpace(HandleOperation operation)
        {
            int maxOffset = 0, minOffset = 0, maxIndex = 0;
            foreach (Handle srcHandle in operation.SourceHandles)
            {
                int offset = operation.GetOffset(srcHandle);
                if (offset > maxOffset)
                {
                    maxOffset = offset;
                }
                if (offset < minOffset)
                {
                    minOffset = offset;
                }
                maxIndex++;
            }

            var destinationGroup = Group(operation.DestinationGroup);

            if ((operation.DestinationIndex + maxOffset) >= destinationGroup.VisibleWidth)
            {
                if ((operation.DestinationIndex + maxIndex) > destinationGroup.VisibleWidth)
                {
                    ErrorMessage = "Not enough free handles";
                }
                else
                {
                    ErrorMessage = "Not enough free handles to retain layout";
                }

                return false;
            }

            if ((operation.DestinationIndex + minOffset) < 0)
            {
                ErrorMessage = "Destination out of bounds!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every source handle must be allowed in the destination group; the first refusal sets the
        /// error and fails.
        /// </summary>
        private bool CheckDestinationIsAllowedGroup(HandleOperation operation)
        {
            foreach (Handle srcHandle in operation.SourceHandles)
            {
                if (!IsAllowedGroup(srcHandle, operation.DestinationGroup))
                {
                    ErrorMessage = "You can't put that there";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each target slot must be vacant. Copy and link fail on any occupant; a move tolerates
        /// one only if the occupant's slot belongs to a source handle (a shift within the
        /// selection) or swapping is on.
        /// </summary>
        private bool CheckDestinationRangeClear(HandleOperation operation)
        {
            var destinationGroup = Group(operation.DestinationGroup);
            foreach (Handle srcHandle in operation.SourceHandles)
            {
                int offset = operation.GetOffset(srcHandle);
                if (!destinationGroup.Vacant(operation.DestinationIndex + offset, true, false))
                {
                    if ((operation.Operation != HandleOperations.move)
                        || (!this.IsSourceHandle(operation.SourceHandles, operation.DestinationGroup, operation.DestinationIndex + offset) && !operation.SwapWhenMoving))
                    {
                        ErrorMessage = "Handle is in use!";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Matches by group and index only, so a source on another page of the same group also
        /// counts.
        /// </summary>
        private bool IsSourceHandle(IEnumerable<Handle> handles, string group, int index)
        {
            foreach (Handle handle in handles)
            {
                if (handle.Group == group && handle.Index == index)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region User Numbers

        #region Pending Legends, Icons, Notes & Halos

        public string PendingNotes
        {
            // Writes with Owner credentials; SetColourPickerToCurrentHalo writes the halo with
            // User credentials instead.
            get { return pendingNotes.Value; }
            set { pendingNotes.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public string PendingLegend
        {
            get { return pendingLegend.Value; }
            set { pendingLegend.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public string PendingIcon
        {
            get { return pendingIcon.Value; }
            set { pendingIcon.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public AcwColour PendingHalo
        {
            get { return pendingHalo.Value; }
            set { pendingHalo.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        /// <summary>
        /// Sets the halo to the colour stored in the picker properties
        /// </summary>
        [MenuAction("SetHaloToPickerColour", "Set Halo")]
        public void SetHaloToPickerColour()
        {
            // Applies the pending halo to the whole selection before announcing that the picker
            // set it.
            SetHalos();
            this.Provider.FireEvent("Handles.HaloSetByPicker");
        }

        /// <summary>
        /// sets the pending halo colour by the id of the system colour
        /// </summary>
        /// <param name="id"></param>
        [MenuAction("SetPendingHaloToSystemColour", "Set Halo")]
        public void SetPendingHaloToSystemColour(string id)
        {
            // An unknown colour name yields an empty halo, which SetHalos then applies, removing
            // the halo from the selection.
            AcwColour haloToSet = AcwColour.Empty;
            if (this.HaloSystemColours.TryGetValue(id, out haloToSet))
            {
                PendingHalo = haloToSet;
            }
            else
            {
                PendingHalo = AcwColour.Empty;
            }
            // The session's property edit script token is cleared before the halo is applied, as
            // the selection setters also do.
            this.Session.ClearPropertyEditScriptToken();
            SetHalos();
        }

        /// <summary>
        /// Sets the in and out halos into the colour picker for editing
        /// </summary>
        [MenuAction("SetColourPickerToCurrentHalo")]
        public void SetColourPickerToCurrentHalo()
        {
            // Copies the custom halo of the first described handle into the pending halo, but only
            // when its A component equals 1.
            Handle handle = ContextHandles?.FirstOrDefault();
            if (handle != null)
            {
                AcwColour halo = GetHaloColour(handle, HandleHaloView.Custom);
                if (halo.A == 1)
                {
                    this.pendingHalo.SetValue(halo, MenuPropertyAuthorCredentials.User);
                }
            }
        }

        [MenuAction("HaloSystemColours", typeof(MenuItemsListHandler))]
        public List<string> GetHaloSystemColours()
        {
            // Names come out in the default string order, independent of the dictionary's
            // insertion order; lookups in SetPendingHaloToSystemColour use the dictionary's
            // default comparer.
            return HaloSystemColours.Keys.OrderBy(s => s).ToList<string>();
        }

        [MenuProperty("PendingNotes", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> pendingNotes = new MenuProperty<string>(string.Empty);
        [MenuProperty("PendingLegend", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> pendingLegend = new MenuProperty<string>(string.Empty);
        [MenuProperty("PendingIcon", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> pendingIcon = new MenuProperty<string>(null);
        [MenuProperty("PendingHalo", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<AcwColour> pendingHalo = new MenuProperty<AcwColour>(AcwColour.Empty);

        // this is a mapping used to convert the system colour id into a halo,
        // normally the ids are culture specific.
        private Dictionary<string, AcwColour> HaloSystemColours = new Dictionary<string, AcwColour>
        {
            { "Red",         new AcwColour(255, 225,  15,   0) },
            { "Orange",      new AcwColour(255, 234,  80,   0) },
            { "Brown",       new AcwColour(255, 197, 127,   0) },
            { "Yellow",      new AcwColour(255, 185, 178,   0) },
            { "Green",       new AcwColour(255,  91, 172,  18) },
            { "Light Green", new AcwColour(255,  16, 193,  74) },
            { "Blue",        new AcwColour(255,  30,  99, 179) },
            { "Cyan",        new AcwColour(255,  16, 193, 158) },
            { "Violet",      new AcwColour(255, 136,  54, 249) },
            { "Red Violet",  new AcwColour(255, 177,   0, 154) }
        };

        /// <summary>
        /// Registered as the menu converter named HaloConverter.
        /// </summary>
        [MenuPropertyConverter("HaloConverter")]
        private readonly HandleHaloConverter handleHaloConverter = new HandleHaloConverter();

        #endregion

        #region User Number

        /// <summary>
        /// The current user number to show in the UI
        /// </summary>
        [MenuProperty("CurrentUserNumber", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<AcwUserNumber> currentUserNumber = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty);

        /// <summary>
        /// Every assignment revalidates the number against the current selection, including the
        /// reset to zero in RefreshProperties.
        /// </summary>
        public AcwUserNumber CurrentUserNumber
        {
            get
            {
                return currentUserNumber.Value;
            }

            set
            {
                this.currentUserNumber.Value = value;
                this.ValidateCurrentUserNumber();
            }
        }

        /// <summary>
        /// Whether or not the current user number is valid for use
        /// </summary>
        [MenuProperty("CurrentUserNumberValid", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> currentUserNumberValid = new MenuProperty<bool>(false);

        /// <summary>
        /// Written only by ValidateCurrentUserNumber.
        /// </summary>
        public bool CurrentUserNumberValid
        {
            get
            {
                return currentUserNumberValid.Value;
            }

            set
            {
                currentUserNumberValid.Value = value;
            }
        }

        /// <summary>
        /// Decides whether the current number can be handed out in sequence to every selected
        /// handle that supports user numbers. With none such it is valid; otherwise the number must
        /// be non-empty and each handle in turn must be able to take the next consecutive value. A
        /// selected handle whose provider is unregistered throws from the map lookup.
        /// </summary>
        [MenuAction("ValidateCurrentUserNumber", typeof(VoidHandler))]
        public void ValidateCurrentUserNumber()
        {
            bool isValid = true;

            var userNumberHandles = SourceHandles.Where(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber).ToList();
            if (userNumberHandles.Count > 0)
            {
                isValid = !this.CurrentUserNumber.IsEmpty;
                if (isValid)
                {
                    var takenUserNumbers = new Dictionary<AcwUserNumber, Handle>();

                    foreach (Handle handle in userNumberHandles)
                    {
                        AcwUserNumber handleUserNumber = GetUserNumber(handle);
                        if (!handleUserNumber.IsEmpty)
                        {
                            // Numbers already held by selected handles are freed by the
                            // renumbering, so they count as available below.
                            takenUserNumbers[handleUserNumber] = handle;
                        }
                    }

                    // make sure we can assign all user numbers with the current user number
                    AcwUserNumber nextUserNumber = this.CurrentUserNumber;
                    foreach (Handle handle in userNumberHandles)
                    {
                        // Example: current 5 with three handles checks 5, 6 and 7; if 6 belongs to
                        // an item outside the selection, the result is invalid, but if it belongs
                        // to one of the selected handles it stays valid.
                        isValid &= IsUserNumberFree(handle, nextUserNumber) || takenUserNumbers.ContainsKey(nextUserNumber);
                        // Only the first component of the number, nextUserNumber[0], is
                        // incremented before converting back.
                        nextUserNumber = (AcwUserNumber)(nextUserNumber[0] + 1);
                    }
                }
            }

            this.CurrentUserNumberValid = isValid;
        }

        /// <summary>
        /// True when any selected handle's provider supports user numbers.
        /// </summary>
        [MenuAction("CanSelectionSetUserNumber")]
        public bool CanSelectionSetUserNumber()
        {
            return this.SourceHandles.Any(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber);
        }

        /// <summary>
        /// Applies the current number to the selection. With several handles they are split into
        /// consecutive runs and per-type buckets, a sequential mapping is planned run by run, and
        /// the original numbering is captured so a failed apply can be rolled back. A single handle
        /// is set directly and restored on failure.
        /// </summary>
        [MenuAction("SetUserNumber", "Set User Number")]
        public void SetUserNumber()
        {

            // The token is tied to the first server-backed selected handle when there is one.
            var token = this.CreatePropertyEditToken("UserNumber");

            if (SourceHandles.Count > 1)
            {
                var handleItems = new List<List<Handle>>{ new List<Handle>() };
                var groupedHandles = new Dictionary<string, List<Handle>>();
                var i = 0;
                var handleType1 = string.Empty;
                foreach (var handle in SourceHandles.Where(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber))
                {                    
                    // Runs and buckets are keyed by the name of the provider's class, so handle
                    // types served by the same provider class are numbered together.
                    var handleType2 = handleTypeToFunctorMap[handle.GetType()].GetType().Name;

                    // A run continues while the provider name repeats. Example: cue, cue, palette,
                    // cue gives runs [cue, cue], [palette], [cue] and buckets cue with three
                    // handles and palette with one.
                    if (handleType1 == handleType2 || string.IsNullOrEmpty(handleType1))
                    {
                        handleItems[i].Add(handle);
                    }
                    else
                    {
                        handleItems.Add(new List<Handle> { handle });
                        i++;
                    }

                    if (!groupedHandles.ContainsKey(handleType2))
                    {
                        groupedHandles[handleType2] = new List<Handle>() { handle };
                    }
                    else
                    {
                        groupedHandles[handleType2].Add(handle);
                    }

                    handleType1 = handleType2;

                }

                var getSeqUserNumMapping = new Dictionary<string, Dictionary<int, AcwUserNumber>>();

                try
                {
                    var first = true;
                    var tempUserNum = this.CurrentUserNumber;
                    foreach (var item in handleItems)
                    {
                        var handle = item.FirstOrDefault();
                        if (handle != null)
                        {
                            var handleType = handleTypeToFunctorMap[handle.GetType()].GetType().Name;
                            // The start number is advanced through ref from run to run, and the
                            // whole bucket is passed as handles to ignore; first is true only
                            // until the first run returns a mapping.
                            var userNumberList = GetSequentialUserNumberMapping(item, groupedHandles[handleType], ref tempUserNum, first);
                            if (userNumberList != null)
                            {
                                // Mappings of later runs of the same provider are merged into the
                                // earlier one by id.
                                if (getSeqUserNumMapping.ContainsKey(handleType))
                                {
                                    foreach (var userNum in userNumberList)
                                    {
                                        getSeqUserNumMapping[handleType][userNum.Key] = userNum.Value;
                                    }
                                }
                                else
                                {
                                    getSeqUserNumMapping[handleType] = userNumberList;
                                }

                                first = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Planning failures are reported as menu errors before anything has been
                    // changed.
                    throw new ObvolinMenuErrorReportException(ex.Message);
                }

                // The current numbering of every bucket is captured before applying, to serve as
                // the rollback state.
                var getUserNumMapping = new Dictionary<string, Dictionary<int, AcwUserNumber>>();
                foreach (var item in groupedHandles)
                {
                    var userNumberList = GetUserNumberMapping(item.Value);
                    if (userNumberList != null)
                    {
                        getUserNumMapping[item.Key] = userNumberList;
                    }
                }

                try
                {
                    foreach (var item in getSeqUserNumMapping)
                    {
                        // Each provider receives its full bucket together with the merged
                        // id-to-number mapping.
                        this.SetUserNumbers(token, groupedHandles[item.Key], item.Value);
                    }
                }
                catch (Exception ex)
                {
                    // On any failure every bucket is restored to its captured numbering before the
                    // error is reported.
                    foreach (var item in getUserNumMapping)
                    {
                        SetUserNumbers(token, groupedHandles[item.Key], item.Value);
                    }

                    throw new ObvolinMenuErrorReportException(ex.Message);
                }
                
                handleItems.Clear();
                groupedHandles.Clear();
                getUserNumMapping.Clear();
                getSeqUserNumMapping.Clear();                
            }
            else
            {
                // Count of at most one; an empty selection does nothing.
                var handle = SourceHandles.FirstOrDefault();
                if (handle != null)
                {                     
                    var originalUserNumber = GetUserNumber(handle);
                    try
                    {
                        this.SetUserNumber(token, handle, this.CurrentUserNumber);
                    }
                    catch
                    {
                        // The handle's original number is put back before the menu is told the
                        // number is in use.
                        SetUserNumber(token, handle, originalUserNumber);
                        throw new ObvolinMenuErrorReportException("User number already in use");
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a handle path to its registered type and that type's provider; null when either
        /// lookup fails.
        /// </summary>
        private IHandleFunctionProvider HandleProviderFromPath(string path)
        {
            Type handleCls;
            IHandleFunctionProvider provider;
            if (this.handlePathToTypeMap.TryGetValue(path, out handleCls) && handleTypeToFunctorMap.TryGetValue(handleCls, out provider))
            {
                return provider;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the property value from the parsed user number string
        /// </summary>
        /// <param name="propertyId">The Id of the property to set</param>
        /// <param name="userNumberValue">The string to be parsed</param>
        [MenuAction("SetPropertyFromUserNumber", typeof(StringStringHandler))]
        public void SetPropertyFromUserNumber(string propertyId, string userNumberValue)
        {
            // The result of TryParse is not checked, so the property receives whatever userNumber
            // holds after the call.
            AcwUserNumber userNumber = default(AcwUserNumber);
            AcwUserNumber.TryParse(userNumberValue, out userNumber, false);
            this.Provider.SetProperty(propertyId, userNumber);
        }

        [MenuAction("SetSourceFromUserNumber", typeof(StringUserNumberHandler))]
        public void SelectSourceFromUserNumber(string handlePath, AcwUserNumber userNumber)
        {
            // Selects the handle the path's provider finds for the number; a missing provider, a
            // number not above zero or no match selects null, which marks the source empty.
            IHandleFunctionProvider provider = this.HandleProviderFromPath(handlePath);
            if (provider != null && userNumber > (AcwUserNumber)0)
            {
                Handle item = provider.GetHandleFromUserNumber(userNumber);
                if (item != null)
                {
                    this.SetSourceHandle(item);
                    return;
                }
            }
            this.SetSourceHandle((Handle)null);
        }

        #endregion

        #endregion

        #region Context Sensitive Info

        public bool ContextInfoVisible
        {
            // Backed by the menu property ContextInfoVisible.
            get { return contextInfoVisibile.Value; }
            set { contextInfoVisibile.Value = value; }
        }

        [MenuProperty("ContextInfoVisible", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> contextInfoVisibile = new MenuProperty<bool>(false);

        private const string ContextInfoPageName = "contextInfo";

        [MenuAction("ShowHandleInfo", typeof(GroupItemSelectHandler))]
        public void ShowInfoPage(string group, int index)
        {
            // Shows the info page only when the description produced for the slot is non-empty.
            SetContextInfo(group, index);
            ContextInfoVisible = !string.IsNullOrEmpty(ContextSensitiveInfo);
        }

        [MenuAction("SetContextInfo", typeof(GroupItemSelectHandler))]
        public void SetContextInfo(string group, int index)
        {
            // Describes the handle on the group's current page; an empty slot is described as an
            // empty handle.
            SetContextInfo(GetHandle(group, index));
        }

        public void SetContextInfo(Handle itemHandle)
        {
            // A null handle is passed on as a null sequence, which the next overload reports as
            // Empty Handle.
            SetContextInfo(itemHandle == null ? null : itemHandle.ToEnumerable());
        }

        [MenuAction("SetContextInfoFromHandles", typeof(HandleRangeHandler))]
        public void SetContextInfo(IEnumerable<Handle> handles)
        {
            // Null or empty input shows Empty Handle and clears the described handles; several
            // handles show Group of Handles, and a single one gets its provider's long
            // description.
            if (handles == null || handles.Any() == false)
            {
                ContextSensitiveInfo = "Empty Handle";
                ContextHandles = null;
                return;
            }

            var list = handles.ToList();
            ContextHandles = list;

            if (list.Count > 1)
            {
                ContextSensitiveInfo = "Group of Handles";
            }
            else
            {
                ContextSensitiveInfo = GetDescription(list.First(), false);
            }
        }

        [MenuAction("RemoveHandleInfo", typeof(VoidHandler))]
        public void RemoveContextInfo()
        {
            ContextInfoVisible = false;
        }

        [MenuAction("GetHandleDescription", typeof(ItemHandleStringHandler))]
        public void GetHandleDescription(Handle handle, string propertyId)
        {
            // A null handle leaves the target property unchanged.
            if(handle != null)
                Provider.SetProperty(propertyId, handle.Description);
        }

        #endregion

        #region Misc. Handle Related Methods

        [MenuAction("FirstOrDefault", typeof(Func<IEnumerable<Handle>, Handle>))]
        public Handle FirstOrDefault(IEnumerable<Handle> handles)
        {
            // Null-safe wrappers for menu expressions: a null sequence gives null instead of
            // throwing.
            if (handles == null)
            {
                return null;
            }

            return handles.FirstOrDefault();
        }

        [MenuAction("LastOrDefault", typeof(Func<IEnumerable<Handle>, Handle>))]
        public Handle LastOrDefault(IEnumerable<Handle> handles)
        {
            if (handles == null)
            {
                return null;
            }

            return handles.LastOrDefault();
        }

        protected delegate bool ItemHandleComparison(Handle a, Handle b);

        [MenuAction("AreEqual", typeof(ItemHandleComparison))]
        public bool AreEqual(Handle a, Handle b)
        {
            // Two nulls, or one, are never equal; otherwise HandleComparer decides.
            return a != null && b != null && HandleComparer.HandlesAreEqual(a, b);
        }

        [MenuAction("AreAllEqual", typeof(Func<IEnumerable<Handle>, IEnumerable<Handle>, bool, bool>))]
        public bool AreAllEqual(IEnumerable<Handle> list1, IEnumerable<Handle> list2, bool compareByLocation)
        {
            IEqualityComparer<Handle> comparer;

            // Location comparison uses HandleComparer and object comparison uses
            // HandleObjectComparer; SequenceEqual also requires the same order and length.
            if (compareByLocation)
            {
                comparer = new HandleComparer();
            }
            else
            {
                comparer = new HandleObjectComparer();
            }

            return list1.SequenceEqual(list2, comparer);
        }

        [MenuAction("ParseUserNumber")]
        public AcwUserNumber ParseUserNumber(string userNumber)
        {
            // Uses Parse rather than TryParse, so malformed text is handled by AcwUserNumber.Parse
            // instead of being defaulted.
            return AcwUserNumber.Parse(userNumber);
        }

        [MenuAction("SetProperty.UserNumber")]
        public void SetPropertyUserNumber(string propertyId, string userNumber)
        {
            this.Provider.SetProperty(propertyId, AcwUserNumber.Parse(userNumber));
        }

        #endregion

        #region Unfold

        /// <summary>
        /// Unfolds an item for the first time; the token may be null.
        /// </summary>
        public void Unfold(List<string> handleGroups, HandleGroupUnfoldItem item, AcwTransactionToken token = null)
        {
            Unfold(token, handleGroups, item, false);
        }

        /// <summary>
        /// Lays the item's unfold handles across the given groups on negative pages (-1, -2, ...),
        /// claiming each in a free slot. Example: 10 items, two groups of visible width 4: page -1
        /// holds items 0-3 and 4-7, page -2 holds 8 and 9 in the first group; PageStride is 8 and
        /// PageCount 2. All groups are validated before anything changes.
        /// </summary>
        private void Unfold(AcwTransactionToken token, List<string> handleGroups, HandleGroupUnfoldItem item, bool refresh)
        {
            if (handleGroups.Count < 1)
            {
                throw new ArgumentException("The list of groups to unfold onto is empty. Please provide some handle groups to unfold onto.");
            }

            // Check the handle groups are all valid and the requested operation is legal
            foreach (var handleGroupName in handleGroups)
            {
                var handleGroup = this.Group(handleGroupName);

                // A fresh unfold needs groups that are not unfolded; a refresh needs every group
                // already unfolded with this very item.
                if (handleGroup.Unfolded && !refresh)
                {
                    throw new InvalidOperationException("You have tried to unfold an item on a group that already contains an unfold item. Either exit unfold on this group or unfold to a different group.");
                }

                if (!handleGroup.Unfolded && refresh)
                {
                    throw new ArgumentException( $"You have tried to refresh the unfold on a group that is not unfolded. "+
                        $"You must ensure the group {handleGroupName} is unfolded before refreshing.");
                }

                if (!(handleGroup.UnfoldItem == item) && refresh)
                {
                    throw new ArgumentException("The unfold refresh item must be the currently unfolded item in the group. You may have specified the wrong groups or something else is unfolded to this group.");
                }

            }

            item.HandleGroups = handleGroups;

            // If available release the old unfold Handles
            if (item.ClaimedHandles != null)
            {
                foreach (Handle h in item.ClaimedHandles)
                {
                    ReleaseHandle(token, h);
                }

                item.ClaimedHandles = null;
            }

            int currentUnfoldHandle = 0;
            Handle smoothieHarald;
            int unfoldPage = 0;
            bool wrappedIndexMoreThanOnce = false;
            item.PageStride = 0;


            // The page test guarantees at least one pass even when the item has no unfold handles.
            while ((currentUnfoldHandle < item.UnfoldItems.Count) || (unfoldPage == 0))
            {
                unfoldPage--;


                // Claim Handles on the current unfoldPage
                foreach (string handleGroupName in handleGroups)
                {
                    var group = this.Group(handleGroupName);
                    // Each group must have at least four slots per page that are not held.
                    if (group.PageWidth - group.HeldHandles.Count() < 4)
                    {
                        throw new ObvolinMenuErrorReportException("Not enough free handles to unfold! Requires 4 or more.");
                    }

                    int currentIndex;

                    // Fill the current page with Handles
                    for (currentIndex = 0; (currentIndex < group.VisibleWidth) && (currentUnfoldHandle < item.UnfoldItems.Count); currentIndex++)
                    {
                        smoothieHarald = item.UnfoldItems[currentUnfoldHandle];
                        // Each item must implement IUnfoldHandle, checked as it is placed.
                        if (!(smoothieHarald is IUnfoldHandle))
                        {
                            throw new ArgumentException("All unfold items must implement from IUnfoldHandle. You have tried to unfold and item that does not implement IUnfoldHandle.");
                        }

                        // The item's location is overwritten with the candidate slot before the
                        // vacancy test and claim.
                        smoothieHarald.Group = group.Name;
                        smoothieHarald.Page = unfoldPage;
                        smoothieHarald.Index = currentIndex;

                        // An occupied slot is skipped without consuming the item, so it tries the
                        // next slot, unless the item hides held handles.
                        if (item.HideHeldHandles || Vacant(smoothieHarald))
                        {
                            // Goes through ClaimHandle, so server-stored unfold handles are
                            // claimed on the server too.
                            ClaimHandle(token, smoothieHarald);
                            currentUnfoldHandle++;
                        }
                    }

                    // Records whether the last group processed filled its visible width. Example:
                    // exactly 8 items over two width-4 groups fill page -1 completely, so the
                    // extra decrement below still gives PageCount 2.
                    wrappedIndexMoreThanOnce = currentIndex == group.VisibleWidth;

                    if (unfoldPage == -1)
                    {
                        // The stride is the total visible width of the groups on the first unfold
                        // page.
                        item.PageStride += group.VisibleWidth;
                    }

                    if (!group.Unfolded)
                    {
                        // Each group enters unfold mode once, on the first page it receives.
                        group.EnterUnfold(item);
                    }
                }
            }

            if (wrappedIndexMoreThanOnce)
            {
                unfoldPage--;
            }

            item.PageCount = -unfoldPage;

            // Records every unfold handle so a later unfold or refresh can release them.
            item.ClaimedHandles = new List<Handle>(item.UnfoldItems);

            UpdateUnfoldActive();
            return;
        }
        
        /// <summary>
        /// Re-lays the same item onto the groups it used before; each must still be unfolded with
        /// it.
        /// </summary>
        public void RefreshUnfold(HandleGroupUnfoldItem item, AcwTransactionToken token = null)
        {
            Unfold(token, item.HandleGroups, item, true);
        }

        [MenuAction("Unfold.Exit","Exit Unfold")]
        public void ExitUnfold(string handleGroups)
        {
            // The group list is a separated string split by ActionParameter.SplitStringList.
            ExitUnfold(ActionParameter.SplitStringList(handleGroups, true), this.Session.CreateScriptToken());
        }

        [MenuAction("Unfold.ExitAll", "Exit unfold for all groups")]
        public void ExitAll()
        {
            // One script token covers the exit of every unfolded group.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            foreach (HandleGroup group in groups.Values)
            {
                if (group.Unfolded)
                {
                    ExitUnfold(token, group.UnfoldItem);
                }
            }

            // reserved for fixture content on presets
            IsFixtureGroupUnfoldedOnPresets = false;
            UnfoldActive = false;
        }

        /// <summary>
        /// Exits unfold on each named group that is unfolded; unknown names throw, groups not
        /// unfolded are skipped.
        /// </summary>
        public void ExitUnfold(List<string> handleGroups, AcwTransactionToken token = null)
        {
            foreach (var handleGroupName in handleGroups)
            {
                HandleGroup handleGroup = this.Group(handleGroupName);

                if (handleGroup.Unfolded)
                {
                    ExitUnfold(token, handleGroup.UnfoldItem);
                }
            }
            UpdateUnfoldActive();
        }

        /// <summary>
        /// The item leaves unfold mode before its handles are released.
        /// </summary>
        private void ExitUnfold(AcwTransactionToken token, HandleGroupUnfoldItem item)
        {
            // Update the handle group
            item.Exit();

            // Release the handles claimed for unfolding
            foreach (var h in item.UnfoldItems)
            {
                ReleaseHandle(token, h);
            }
        }

        /// <summary>
        /// Recomputes both unfold flags; the presets flag needs a Presets group unfolded with a
        /// fixture unfold item.
        /// </summary>
        private void UpdateUnfoldActive()
        {
            UnfoldActive = Groups.Values.Any(group => group.Unfolded);

            IsFixtureGroupUnfoldedOnPresets =
                groups.ContainsKey("Presets") && Group("Presets").UnfoldItem is FixtureUnfoldItem;
        }

        [MenuAction("IsGroupUnfolded", typeof(TestStringHandler))]
        public bool IsGroupUnfolded(string group)
        {
            // Null or empty names give false; unknown names throw.
            if (String.IsNullOrEmpty(group))
                return false;

            return this.Group(group).Unfolded;
        }

        [MenuAction("GetUnfoldedHandle", typeof(StringStringHandler))]
        public void GetUnfoldedHandle(string group, string propertyId)
        {
            if (!String.IsNullOrEmpty(group))
            {
                // Writes the source handle of the group's unfold item to the property, or null
                // when the group is not unfolded or no name is given.
                HandleGroupUnfoldItem item = this.Group(group).UnfoldItem;
                if (item != null)
                {
                    Provider.SetProperty(propertyId, item.SourceHandle);
                    return;
                }
            }

            Provider.SetProperty(propertyId, null);
        }

        public bool UnfoldActive
        {
            get { return unfoldActive.Value; }
            set { unfoldActive.Value = value; }
        }

        [MenuProperty("Unfold.Active", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> unfoldActive = new MenuProperty<bool>(false);

        private bool IsFixtureGroupUnfoldedOnPresets
        {
            get { return groupUnfoldedOnPresets.Value; }
            set { groupUnfoldedOnPresets.Value = value; }
        }

        [MenuProperty("Unfold.IsGroupUnfoldedOnPresets", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> groupUnfoldedOnPresets = new MenuProperty<bool>(false);

        #endregion

        #region Template Pattern Stuffs

        /// <summary>
        /// Registers the provider for an exact handle type. Non-handle types are rejected, and a
        /// handle path already used by another type throws; re-registering the same type replaces
        /// its provider. Types without a path are reachable only by type.
        /// </summary>
        public void RegisterHandleActionsController(Type handleType, IHandleFunctionProvider controller)
        {
            if (!typeof(Handle).IsAssignableFrom(handleType))
            {
                throw new ObvolinException("You have tried to register a handle type that is not derived from Handle.");
            }

            var handlePath = Handle.GetHandlePath(handleType);

            if (!string.IsNullOrEmpty(handlePath) && handlePathToTypeMap.ContainsKey(handlePath) && handlePathToTypeMap[handlePath] != handleType)
            {
                throw new ObvolinException($"Two handle types have been registered with the path \"{handlePath}\".");
            }

            handleTypeToFunctorMap[handleType] = controller;

            if (!string.IsNullOrEmpty(handlePath))
            {
                handlePathToTypeMap[handlePath] = handleType;
            }
        }

        [MenuAction("GetHandleFromId")]
        public Handle GetHandleFromId(string handleXmlNodeName, int id)
        {
            // The name handle asks every registered provider in turn and returns the first match;
            // any other name picks the provider of that registered node name, and unknown names
            // give null.
            if (handleXmlNodeName == "handle")
            {
                foreach (IHandleFunctionProvider p in handleTypeToFunctorMap.Values)
                {
                    Handle result = p.GetHandleFromId(id);
                    if (result != null)
                        return result;
                }
            }
            else
            {
                Type t;
                if (HandleTypes.TryGetValue(handleXmlNodeName, out t))
                {
                    IHandleFunctionProvider p = null;
                    if (handleTypeToFunctorMap.TryGetValue(t, out p))
                        return p.GetHandleFromId(id);
                }
            }

            return null;
        }

        /// <summary>
        /// Only registered node names with a provider are searched; otherwise null.
        /// </summary>
        [MenuAction("GetHandleFromUserNumber")]
        public Handle GetHandleFromUserNumber(string handleXmlNodeName, AcwUserNumber userNumber )
        {
            Type t;
            if (HandleTypes.TryGetValue(handleXmlNodeName, out t))
            {
                IHandleFunctionProvider p = null;
                if (handleTypeToFunctorMap.TryGetValue(t, out p))
                    return p.GetHandleFromUserNumber(userNumber);
            }

            return null;
        }

        /// <summary>
        /// Keyed by exact runtime type; most delegating members index it directly and throw
        /// KeyNotFoundException for an unregistered type, so subclasses need their own
        /// registration.
        /// </summary>
        private Dictionary<Type, IHandleFunctionProvider> handleTypeToFunctorMap = new Dictionary<Type, IHandleFunctionProvider>();

        /// <summary>
        /// Bijective, so a type can be looked up by path and a path by type (IsAllowedGroup uses
        /// the reverse lookup).
        /// </summary>
        private BijectiveDictionary<string, Type> handlePathToTypeMap = new BijectiveDictionary<string, Type>();

        /// <summary>
        /// Returns null for a handle type without a provider instead of throwing.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            IHandleFunctionProvider provider;
            if (handleTypeToFunctorMap.TryGetValue(handle.GetType(), out provider))
            {
                return provider.GetInfo(handle);
            }

            return null;
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
            handleTypeToFunctorMap[handle.GetType()].RegisterInfoClient(client, handle);
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            handleTypeToFunctorMap[handle.GetType()].DeRegisterInfoClient(client, handle);
        }

        public string GetDescription(Handle obj, bool shortDescription)
        {
            return handleTypeToFunctorMap[obj.GetType()].GetDescription(obj, shortDescription);
        }

        public string GetNotesDescription(Handle obj)
        {
            return handleTypeToFunctorMap[obj.GetType()].GetNotes(obj);
        }

        /// <summary>
        /// Groups the handles by runtime type and gives each provider its own handles in a single
        /// call.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            var groupedHandles = GetGroupedHandles(handles);
            foreach (var item in groupedHandles)
            {
                handleTypeToFunctorMap[item.Key].Delete(token, item.Value);
            }            
        }

        /// <summary>
        /// Materializes the grouping into a dictionary keyed by runtime type.
        /// </summary>
        private static Dictionary<Type, IEnumerable<Handle>> GetGroupedHandles(IEnumerable<Handle> handles)
        {
            return handles.GroupBy(r => r.GetType()).ToDictionary(t => t.Key, t => (IEnumerable<Handle>)t);
        }

        /// <summary>
        /// Copies through each type's provider, then gives every copy that appeared at its
        /// destination slot on destPage the lock state of its source.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            var groupedHandles = srcHandles.GroupBy(r => r.Handle.GetType());

            foreach (var item in groupedHandles)
            {
                handleTypeToFunctorMap[item.Key].Copy(token, item, destGroup, destPage, copyLegend);
            }
            
            foreach (HandleAndDestinationIndex srcHandle in srcHandles)
            {
                Handle destHandle = GetHandle(destGroup, destPage, srcHandle.DestinationIndex);
                if (destHandle != null)
                {
                    SetLockState(destHandle, GetLockState(srcHandle.Handle));
                }
            }
        }

        /// <summary>
        /// Delegates the move to the provider registered for the source's runtime type.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle src, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleTypeToFunctorMap[src.GetType()].Move(token, src, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle src, string destGroup, int destPage, int destIndex)
        {
            handleTypeToFunctorMap[src.GetType()].Link(token, src, destGroup, destPage, destIndex);
        }

        public bool IsAllowedGroup(Handle handle, string groupName)
        {
            // The path comes from the handle instance.
            return IsAllowedGroup(handle.GetType(), handle, groupName);
        }

        public bool IsAllowedGroup<THandle>(string groupName)
        {
            // Type-only check with no instance; the path comes from the registration or from
            // Handle.GetHandlePath.
            return IsAllowedGroup(typeof(THandle), null, groupName);
        }

        private bool IsAllowedGroup(Type handleType, Handle handle, string groupName)
        {
            string handlePath;
            if (handle != null)
            {
                handlePath = handle.HandlePath;
            }
            else if (!handlePathToTypeMap.TryGetByValue(handleType, out handlePath))
            {
                handlePath = Handle.GetHandlePath(handleType);
            }

            return IsAllowedGroup(handleType, handle, groupName, handlePath);
        }

        /// <summary>
        /// An empty group name is never allowed. A group that explicitly allows the path wins;
        /// otherwise the provider decides, including for group names not registered here.
        /// </summary>
        private bool IsAllowedGroup(Type handleType, Handle handle, string groupName, string handlePath)
        { 
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }

            HandleGroup group;

            if (Groups.TryGetValue(groupName, out group) && group.IsAllowedInGroup(handlePath))
            {
                return true;
            }

            return handleTypeToFunctorMap[handleType].IsAllowedGroup(handle, groupName);
        }

        #endregion

        #region Unify Haloes, Icons etc
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            // Halo lookup through the type's provider for the requested view.
            return handleTypeToFunctorMap[handle.GetType()].GetHaloColour(handle, haloView);
        }

        /// <summary>
        /// Delegates to the group; an unknown group throws.
        /// </summary>
        public bool CheckHandleGroupRangeValid(string group, int handleIndex, int additionalHandles)
        {
            return Group(group).CheckHandleGroupInRange(handleIndex, additionalHandles);
        }

        public HandleReferenceList GetPagedHandleReferences(int firstIndex, int width, string group)
        {
            return Group(group).GetPagedHandleReferences(firstIndex, width);
        }

        public HandleReferenceList ConvertHandleReferences(string group, List<int> index)
        {
            return Group(group).ConvertHandleReferences(index);
        }

        public HandleReferenceList ConvertHandleReferences(IEnumerable<Handle> handles)
        {
            // Each handle becomes a reference to its current location.
            return new HandleReferenceList(handles.Select(h => new HandleReference(h)));
        }

        [MenuAction("ToReferenceList")]
        public HandleReferenceList ToHandleReferenceList(IEnumerable handleList)
        {
            // Every element must be a Handle; anything else throws InvalidCastException from Cast.
            return ConvertHandleReferences(handleList.Cast<Handle>());
        }

        [MenuAction("HighlightHandleReferenceList", typeof(System.Action<HandleReferenceList>))]
        public void HighlightHandleReferenceList(HandleReferenceList handleList)
        {
            // References whose slots are empty are skipped.
            HighlightHandles(handleList.SelectNotNull(reference => GetHandle(reference)));
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            handleTypeToFunctorMap[handle.GetType()].SetNotes(token, handle, newNotes);
        }

        public string GetNotes(Handle handle)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetNotes(handle);
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            handleTypeToFunctorMap[handle.GetType()].SetLegend(token, handle, newLegend);
        }

        public string GetLegend(Handle handle)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetLegend(handle);
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            handleTypeToFunctorMap[handle.GetType()].SetIconId(token, handle, iconId);
        }

        [MenuAction("GetIconId", typeof(ItemHandleToIntegerHandler))]
        public int GetIconId(Handle handle)
        {
             return handleTypeToFunctorMap[handle.GetType()].GetIconId(handle);
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            handleTypeToFunctorMap[handle.GetType()].SetHalo(token, handle, newHalo);
        }

        /// <summary>
        /// Unlike the other delegating members, an unregistered type yields zero instead of
        /// throwing.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            IHandleFunctionProvider provider;
            if (handleTypeToFunctorMap.TryGetValue(handle.GetType(), out provider))
            {
                return provider.GetUserNumber(handle);
            }
            return (AcwUserNumber)0;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return handleTypeToFunctorMap[handle.GetType()].IsUserNumberFree(handle, userNumber);
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetNextFreeUserNumber(handle, start);
        }

        #region CanSetUserNumber

        /// <summary>
        /// As a provider itself, the controller never sets user numbers.
        /// </summary>
        public bool CanSetUserNumber
        {
            get { return false; }
        }

        #endregion

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            handleTypeToFunctorMap[handle.GetType()].SetUserNumber(token, handle, userNumber);
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int,AcwUserNumber> idToUserNumber)
        {
            // The provider is chosen by the first handle's type and receives all handles; an empty
            // sequence does nothing.
            var handle = handles.FirstOrDefault();
            if (handle != null)
            {
                handleTypeToFunctorMap[handle.GetType()].SetUserNumbers(token, handles, idToUserNumber);
            }
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            var handle = handles.FirstOrDefault();
            if (handle != null)
            {
                return handleTypeToFunctorMap[handle.GetType()].GetUserNumberMapping(handles);
            }
            return null;
        }

        /// <summary>
        /// The start number is passed by reference to the provider, so SetUserNumber can chain
        /// runs; an empty sequence yields null and leaves start unchanged.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            var handle = handles.FirstOrDefault();
            if (handle != null)
            {
                return handleTypeToFunctorMap[handle.GetType()].GetSequentialUserNumberMapping(handles, handlesToIgnore, ref start, first);
            }
            return null;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // As a provider the controller owns no handles, so both lookups return null.
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }

        /// <summary>
        /// Forwards to the provider registered for exactly that type.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            handleTypeToFunctorMap[handleType].SynchroniseHandlesWithTitan(handleType);
        }

        /// <summary>
        /// Asks each distinct provider once, so a provider registered for several types is not
        /// asked repeatedly, and concatenates their results.
        /// </summary>
        IEnumerable<Handle> IHandleFunctionProvider.QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            var result = new List<Handle>();

            foreach (IHandleFunctionProvider provider in this.handleTypeToFunctorMap.Values.Distinct())
            {
                result.AddRange(provider.QuickAssignHandlesFromTitanIds(titanIds, unassigned));
            }

            return result;
        }

        [MenuAction("QuickAssignHandlesFromTitanIds", "Quick Assign From Titan Id", TestVisible = true)]
        public void QuickAssignHandlesFromTitanIdsFromMenu(List<int> titanIds, bool unassigned)
        {
            ((IHandleFunctionProvider)this).QuickAssignHandlesFromTitanIds(titanIds, unassigned);
        }

        /// <summary>
        /// Only copy, move and link are dispatched by MoveCopyLinkHandle; delete and link also
        /// change selection validation, and SetCopyMode parses these names case-sensitively.
        /// </summary>
        public enum HandleOperations
        {
            none = 0,
            copy = 1,
            link = 2,
            move = 3,
            delete = 4,
            setLegend = 5,
            paste = 6,
        }

        /// <summary>
        /// One operation's source handles with their order offsets plus a destination anchor; the
        /// multi-pass move shrinks it with RemoveSourceHandle, and Count reaches zero when all are
        /// placed.
        /// </summary>
        public class HandleOperation
        {
            public HandleOperation(HandleOperations operation, Dictionary<Handle, int> sourceHandles)
            {
                this.operation = operation;
                // Copies the caller's dictionary with HandleObjectComparer keys, so removals here
                // do not touch the caller's map.
                this.sourceHandles = new Dictionary<Handle, int>(sourceHandles, new HandleObjectComparer());
            }

            private Dictionary<Handle, int> sourceHandles;

            private readonly HandleOperations operation;
            public HandleOperations Operation
            {
                get
                {
                    return operation;
                }
            }

            private bool swapWhenMoving;
            public bool SwapWhenMoving
            {
                get
                {
                    return swapWhenMoving;
                }
                set
                {
                    swapWhenMoving = value;
                }
            }

            private bool copyLegend;
            public bool CopyLegend
            {
                get
                {
                    return copyLegend;
                }
                set
                {
                    copyLegend = value;
                }
            }

            public IEnumerable<Handle> SourceHandles
            {
                get
                {
                    return sourceHandles.Keys;
                }
            }

            public void RemoveSourceHandle(Handle handle)
            {
                sourceHandles.Remove(handle);
            }

            public int Count
            {
                get
                {
                    return sourceHandles.Count;
                }
            }

            /// <summary>
            /// Throws KeyNotFoundException for a handle not in the operation, including one already
            /// removed.
            /// </summary>
            public int GetOffset(Handle handle)
            {
                return sourceHandles[handle];
            }

            public int DestinationPage
            {
                get { return destinationPage; }
                set { destinationPage = value; }
            }

            public string DestinationGroup
            {
                get { return destinationGroup; }
                set { destinationGroup = value; }
            }

            public int DestinationIndex
            {
                get { return desstinationIndex; }
                set { desstinationIndex = value; }
            }

            private int destinationPage;

            private int desstinationIndex;

            private string destinationGroup = string.Empty;

            /// <summary>
            /// Sets page, group and anchor index together.
            /// </summary>
            public void SetDestination(int page, string group, int index)
            {
                DestinationPage = page;
                DestinationGroup = group;
                DestinationIndex = index;
            }
        }

        #endregion

        #region Unify with SelectedHandles

        [MenuAction("SetHaloForHandles", "Set Halo Colour")]
        public void SetHaloForHandles(IEnumerable<Handle> handles, AcwColour colour)
        {
            // The token is derived from the current selection, not from the handles being changed.
            var token = this.CreatePropertyEditToken("Halo");

            foreach (Handle handle in handles)
            {
                SetHalo(token, handle, colour);
            }
        }

        [MenuAction("RemoveHalo", "Remove Halo")]
        public void RemoveHalos()
        {
            // An empty colour is written to every selected handle.
            var token = this.Session.CreateScriptToken();
            foreach (Handle handle in SourceHandles)
            {
                SetHalo(token, handle, AcwColour.Empty);
            }
        }

        [MenuAction("SetNotes", "Add Notes")]
        public void SetNotes()
        {
            var token = this.Session.CreateScriptToken();

            foreach (Handle handle in SourceHandles)
            {
                // Every selected handle gets the same pending notes under one script token.
                this.SetNotes(token, handle, this.PendingNotes);
            }
        }

        [MenuAction("SetNotesForHandles", "Add Notes")]
        public void SetNotesForHandles(IEnumerable<Handle> handles, string note)
        {
            var token = this.Session.CreateScriptToken();

            foreach (Handle handle in handles)
            {
                this.SetNotes(token, handle, note);
            }
        }

        [MenuAction("SetLegend", "Set Legend")]
        public void SetLegends()
        {
            // Every selected handle gets the pending legend; handles that cannot show both lose
            // their icon, mirroring SetIcons.
            AcwTransactionToken token = this.CreatePropertyEditToken("Legend");

            foreach (Handle handle in SourceHandles)
            {
                this.SetLegend(token, handle, this.PendingLegend);
                if (!handle.CanHaveIconAndLegend)
                {
                    this.SetIconId(token, handle, 0);
                }
            }
        }

        [MenuAction("SetLegendForHandles", "Add Legend")]
        public void SetLegendForHandles(IEnumerable<Handle> handles, string legend)
        {
            var token = this.Session.CreateScriptToken();

            foreach (Handle handle in handles)
            {
                this.SetLegend(token, handle, legend);
            }
        }

        /// <summary>
        /// Uses a property-edit token bound to the first server-backed selected handle and the
        /// property id; with no such handle a plain script token is used.
        /// </summary>
        private AcwTransactionToken CreatePropertyEditToken(string propertyId)
        {
            AcwTransactionToken token;

            var titanHandle = this.SourceHandles.OfType<ITitanItemHandle>().FirstOrDefault();
            if (titanHandle != null)
            {
                token = this.Session.CreatePropertyEditToken(titanHandle.TitanId, propertyId);
            }
            else
            {
                token = this.Session.CreateScriptToken();
            }

            return token;
        }

        /// <summary>
        /// Sets the icon of the selected handles, clearing the legend where a handle can't show both.
        /// </summary>
        [MenuAction("SetIcon", "Set Icon")]
        public void SetIcons(int iconId)
        {
            // Handles that cannot show an icon and a legend together have their legend cleared.
            var token = CreatePropertyEditToken("IconId");

            foreach (var handle in SourceHandles)
            {
                this.SetIconId(token, handle, iconId);
                if (!handle.CanHaveIconAndLegend)
                {
                    this.SetLegend(token, handle, string.Empty);
                }
            }
        }

        [MenuAction("SetIconForHandles", "Set Halo Colour")]
        public void SetIconForHandles(IEnumerable<Handle> handles, int iconId)
        {
            var token = CreatePropertyEditToken("Halo");

            foreach (Handle handle in handles)
            {
                this.SetIconId(token, handle, iconId);
            }
        }

        [MenuAction("SetHalo", "Set Halo")]
        public void SetHalos()
        {
            // Applies the pending halo to every selected handle under one token.
            var token = CreatePropertyEditToken("Halo");

            foreach (var handle in SourceHandles)
            {
                this.SetHalo(token, handle, this.PendingHalo);
            }
        }

        /// <summary>
        /// Delegate used to define the menu action that sets the lock state of handles
        /// </summary>
        /// <param name="state"></param>        
        public delegate void LockStateHandler(HandleGroup.LockStates state);

        /// <summary>
        /// Setting the lock state for the selected handles
        /// </summary>
        /// <param name="state"></param>
        [MenuAction("SetLockState", "Set Lock State")]
        public void SetLockState(HandleGroup.LockStates state)
        {
            // Applies the state through each handle's group with the local programmer as author.
            foreach (var handle in SourceHandles)
            {
                this.SetLockState(handle, state);
            }
        }

        [MenuAction("ClearSelection", typeof(VoidHandler))]
        public void ClearSelection()
        {
            // Highlights are cleared before the selection is emptied, since clearing walks the
            // selection; all modifiers, including Held and Pending, return to None.
            ClearSelectionHighlights();
            SourceHandles.Clear();
            AddModifier = HandleSelectionModifier.None;
            NotModifier = HandleSelectionModifier.None;
            ThroughModifier = HandleSelectionModifier.None;
        }

        #endregion

        #region Change Group Fail Over Pages

        [MenuAction("ChangeGroupPage", typeof(GroupItemSelectHandler))]
        public void ChangePage(string group, int index)
        {
            // Page changes are ignored while the group is unfolded, because its unfold pages are
            // in use.
            if (!Group(group).Unfolded)
            {
                Group(group).Page = index;
            }
        }

        [MenuAction("ChangeRollerPage", typeof(GroupItemSelectHandler))]
        public void ChangeRollerPage(string group, int index)
        {
            // Only rollered groups have roller pages; any other group throws.
            RolleredHandleGroup rolleredHandleGroup = Group(group) as RolleredHandleGroup;

            if (rolleredHandleGroup != null)
            {
                if (!rolleredHandleGroup.Unfolded)
                {
                    rolleredHandleGroup.RollerPage = index;
                }
            }
            else
            {
                throw new ObvolinExpertPanelException("Can't change roller page on " + group + " it isn't a rollered group");
            }
        }

        [MenuAction("ChangePlaybackPage", typeof(RollerPlaybackPageHandler))]
        public void ChangePlaybackPage(string group, float level)
        {
            RolleredHandleGroup rolleredHandleGroup = Group(group) as RolleredHandleGroup;

            if (rolleredHandleGroup != null)
            {
                if (!rolleredHandleGroup.Unfolded)
                {
                    // The level is one-based and truncated: 3.0 selects page 2 and 2.7 selects
                    // page 1.
                    rolleredHandleGroup.PlaybackPage = (int)(level - 1);
                }
            }
            else
            {
                throw new ObvolinExpertPanelException("Can't change playback page on " + group + " it isn't a rollered group");
            }
        }

        [MenuAction("SetGroupPage", typeof(GroupItemSelectHandler))]
        public void SetGroupPage(string groupName, int page)
        {
            // Changes the page unless the group is unfolded.
            HandleGroup group = Group(groupName);

            if (group != null && !group.Unfolded)
            {
                group.Page = page;
            }
        }

        #endregion

        #region Handle Highlighting

        [MenuAction("HighlightVacantHandles", typeof(GroupSelectHandler))]
        public void HighlightVacantHandles(string groupList)
        {
            // Each named group highlights its vacant slots; unknown names throw.
            foreach (string group in ActionParameter.SplitStringList(groupList, true))
            {
                Group(group).HighlightVacantHandles();
            }
        }

        [MenuAction("StopHighlightingVacantHandles", typeof(GroupSelectHandler))]
        public void StopHighlightingVacantHandles(string groupList)
        {
            foreach (string group in ActionParameter.SplitStringList(groupList, true))
            {
                Group(group).StopHighlightingVacantHandles();
            }
        }

        [MenuAction("HighlightVacantHandlesByType")]
        public void HighlightVacantHandlesByType(string handlePath)
        {
            Type handleType;

            // Unknown paths throw; otherwise every group allowing the type highlights its vacant
            // slots.
            if (!handlePathToTypeMap.TryGetValue(handlePath, out handleType))
            {
                throw new ArgumentException($"Unknown handle type \"{handlePath}\"", "handlePath");
            }

            foreach (KeyValuePair<string, HandleGroup> group in Groups)
            {
                if (IsAllowedGroup(handleType, null, group.Key, handlePath))
                {
                    group.Value.HighlightVacantHandles();
                }
            }
        }

        [MenuAction("StopHighlightingVacantHandlesByType")]
        public void StopHighlightingVacantHandlesByType(string handlePath)
        {
            Type handleType;

            if (!handlePathToTypeMap.TryGetValue(handlePath, out handleType))
            {
                throw new ArgumentException($"Unknown handle type \"{handlePath}\"", "handlePath");
            }

            foreach (KeyValuePair<string, HandleGroup> group in Groups)
            {
                if (IsAllowedGroup(handleType, null, group.Key, handlePath))
                {
                    group.Value.StopHighlightingVacantHandles();
                }
            }
        }

        public List<Handle> GetAllHandles(bool includeUnassigned)
        {
            // Collects assigned handles for reconciliation and reset: interlaced groups and import
            // handles are skipped, and unassigned groups are included only on request.
            var allHandles = new List<Handle>();

            foreach (HandleGroup group in Groups.Values)
            {
                if (!(group is InterlacedHandleGroup) &&
                    (includeUnassigned || !(group is UnassignedHandleGroup)))
                {
                    foreach (Handle handle in group.AllHandles())
                    {
                        if (!(handle is IImportHandle))
                        {
                            allHandles.Add(handle);
                        }
                    }
                }
            }

            return allHandles;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            IHandleFunctionProvider provider;
            // Delegates to the type's provider; an unregistered type gives null rather than an
            // empty sequence.
            if (handleTypeToFunctorMap.TryGetValue(handleType, out provider))
            {
                return provider.GetAllHandles(handleType, includeUnassignedHandles);
            }

            return null;
        }

        [MenuAction("HighlightHandleItem", typeof(GroupItemSelectHandler))]
        public void HighlightHandle(string group, int index)
        {
            // Uses the group's current page; an empty slot is ignored.
            Handle item = Group(group).Item(index);
            HighlightHandle(item);
        }

        [MenuAction("HighlightHandle", typeof(ItemHandleHandler))]
        public void HighlightHandle(Handle item)
        {
            SetHandleHighlight(item, true);
        }

        [MenuAction("HighlightHandles", typeof(HandleRangeHandler))]
        public void HighlightHandles(IEnumerable<Handle> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    HighlightHandle(item);
                }
            }
        }

        [MenuAction("ClearHighlightItem", typeof(GroupItemSelectHandler))]
        public void ClearHighlight(string group, int index)
        {
            Handle item = Group(group).Item(index);
            ClearHighlight(item);
        }

        [MenuAction("ClearHighlight", typeof(ItemHandleHandler))]
        public void ClearHighlight(Handle item)
        {
            SetHandleHighlight(item, false);
        }

        [MenuAction("ClearHighlights", typeof(HandleRangeHandler))]
        public void ClearHighlights(IEnumerable<Handle> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    ClearHighlight(item);
                }
            }
        }

        public void SetHandleHighlight(Handle item, bool highlight)
        {
            // A null handle is ignored; otherwise the handle's group adds or removes the
            // highlight.
            if (item != null)
            {
                if (highlight)
                {
                    Group(item.Group).Highlight(item);
                }
                else
                {
                    Group(item.Group).RemoveHighlight(item);
                }
            }
        }

        [MenuAction("ClearAllHighlights", typeof(VoidHandler))]
        public void ClearAllHighlights()
        {
            // Clears highlights in every group, not only those of the selection.
            foreach (HandleGroup group in Groups.Values)
            {
                group.ClearHighlights();
            }
        }

        #endregion

        #region Page Synchronisation

        public bool SyncPagesWithTitan
        {
            // Persisted by Save as the worldPageSync attribute and passed to the server with page
            // changes and group queries.
            get { return syncPagesProperty.Value; }
            set { syncPagesProperty.Value = value; }
        }

        [MenuProperty(@"SyncPagesWithTitan", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<bool> syncPagesProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Applies a page change from the server when it is shared and sync is on, or whenever this
        /// client's server info reports client mode. Groups excluded from sync are skipped, and
        /// ChangePage ignores unfolded groups. Unlike the other notifications it runs without
        /// BeginInvoke.
        /// </summary>
        private void HandleNotifications_PageIndexChanged(object sender, PageIndexChangedEventArgs e)
        {
            // We can ignore messages that are NOT shared unless the block has been updated and is in Client Mode
            if ((SyncPagesWithTitan && e.Shared) ||
                (this.Session.ServerInfo != null && this.Session.ServerInfo.ServerMode == AcwDeviceMode.Client))
            {
                try
                {
                    if (!Group(e.Group).ExcludeFromPageSync)
                    {
                        ChangePage(e.Group, e.Index);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    RevalidateAllHandles();
                }
            }
        }

        /// <summary>
        /// Skips changes made by this client and applies the others through BeginInvoke.
        /// </summary>
        private void HandleNotifications_PageLegendChanged(object sender, PageLegendChangedEventArgs e)
        {
            try
            {
                if (e.ClientId != this.Session.ClientId)
                {
                    BeginInvoke(() =>
                    {
                        Group(e.Group).SetPageName(e.Index, e.Legend);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                RevalidateAllHandles();
            }
        }

        /// <summary>
        /// Pushes a local page change to the server when connected, unless the group is excluded
        /// from page sync.
        /// </summary>
        public void OnPageChanged(object sender, EventArgs e)
        {
            if (this.Session != null && this.TitanHandles != null)
            {
                HandleGroup group = sender as HandleGroup;

                if (group != null && !group.ExcludeFromPageSync)
                {
                    TitanHandles.SetPageIndex(group.Name, group.Page, CurrentWorldId, this.Session.ClientId, SyncPagesWithTitan);
                }
            }
        }

        public void OnPageLegendChanged(object sender, EventArgs<int> e)
        {

        }

        #endregion

        #region Titan Comms

        [MenuProperty("PendingHandle", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<PendingHandle> pendingHandle = new MenuProperty<PendingHandle>(null);

        /// <summary>
        /// A placeholder handle occupying a slot. Setting a different value releases the old one
        /// (including on the server when it is server-stored) and claims the new one locally only;
        /// setting the same value does nothing. Claims and moves set it to null first.
        /// </summary>
        public PendingHandle PendingHandle
        {
            get
            {
                return pendingHandle.Value;
            }

            private set
            {
                if (pendingHandle.Value != value)
                {
                    if (pendingHandle.Value != null)
                    {
                        ReleaseHandle(this.Session.CreateToken("Release Handle"), pendingHandle.Value);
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
            // Indexes Groups directly, so an unknown group throws KeyNotFoundException.
            PendingHandle = new PendingHandle(this.Groups[group], index);
        }

        [MenuAction("ClearPendingHandle", typeof(VoidHandler))]
        public void ClearPendingHandle()
        {
            PendingHandle = null;
        }

        /// <summary>
        /// Only ITitanItemHandle handles can be sent; the server copy uses the handle's own
        /// location, its node name as type, its Titan id and all its properties.
        /// </summary>
        public AcwHandle ConvertHandleToAcw(Handle handle)
        {
            if (!(handle is ITitanItemHandle))
            {
                throw new ArgumentException("Tried to send a handle item to Titan which wasn't associated with a Titan ID - handle must derive from ITitanItemHandle");
            }

            Dictionary<string, string> properties = handle.GetAllProperties();
            return new AcwHandle(GetHandleLocation(handle), handle.Dimensions, handle.VirtualXmlNodeName, ((ITitanItemHandle)handle).TitanId, properties);
        }

        /// <summary>
        /// The untranslated location, which is also the key RevalidateAllHandles uses.
        /// </summary>
        internal static AcwHandleLocation GetHandleLocation(Handle handle)
        {
            return new AcwHandleLocation(handle.Group, handle.Page, handle.Index);
        }

        /// <summary>
        /// Reconciles local state with the server's handle list for the current world: local
        /// server-stored handles that do not match are released, server handles without a local
        /// match are loaded and claimed, then page indexes and legends are synced. Any failure is
        /// logged as critical and not rethrown.
        /// </summary>
        private void RevalidateAllHandles()
        {
            try
            {
                // rebuild the handle collection
                var invalidatedHandles = this.TitanHandles.GetShowSectionHandles(CurrentWorldId).ToDictionary(h => h.HandleLocation);

                var token = this.Session.CreateScriptToken("Remove Invalid Handle");

                // release all handles that do not match those that are on titan
                foreach (var handle in GetAllHandles(false))
                {
                    var location = GetHandleLocation(handle);

                    AcwHandle matchingTitanHandle;
                    if (invalidatedHandles.TryGetValue(location, out matchingTitanHandle))
                    {
                        if (handle.StoreOnTitan)
                        {
                            // The location already matches through the key; type name and Titan id
                            // must also match for the handle to be kept.
                            if (handle.Page == matchingTitanHandle.HandleLocation.Page
                                && handle.Index == matchingTitanHandle.HandleLocation.Index
                                && handle.Group == matchingTitanHandle.HandleLocation.Group
                                && handle.VirtualXmlNodeName == matchingTitanHandle.Type
                                && ((ITitanItemHandle)handle).TitanId == matchingTitanHandle.TitanId)
                            {
                                // valid handle
                                invalidatedHandles.Remove(location);
                            }
                            else
                            {
                                // A mismatched handle is released locally only, and the server
                                // entry stays so it is loaded below.
                                OnHandleReleased(handle, false);
                            }
                        }
                        else
                        {
                            // A local-only handle in a slot the server has occupied is logged and
                            // released locally, and the server entry is dropped so it is not
                            // loaded.
                            ExceptionManager.LogException(new NotSupportedException("A handle has been found in Titan that is either a workspace or does not implement ITitanItemHandle."), TraceEventType.Error);
                            ReleaseHandle(token, handle);
                            invalidatedHandles.Remove(location);
                        }
                    }
                    else if (handle.StoreOnTitan)
                    {
                        // Server-stored handles the server no longer knows are released locally.
                        OnHandleReleased(handle, false);
                    }
                }

                // bring in all remaining handles
                foreach (var v in invalidatedHandles.Keys)
                {
                    var titanHandle = invalidatedHandles[v];
                    Type expertHandleType;
                    // Server handles of unregistered type names are ignored.
                    if (this.HandleTypes.TryGetValue(titanHandle.Type, out expertHandleType))
                    {
                        var newhandle = Handle.LoadHandle(expertHandleType, titanHandle, this);
                        try
                        {
                            this.ClaimHandleCommon(newhandle);
                        }
                        catch (HandleMapConflictException<int>)
                        {
                            // A map conflict undoes the local claim and releases the handle on the
                            // server as well.
                            this.ReleaseHandleCommon(newhandle);
                            if (newhandle.StoreOnTitan)
                            {
                                this.TitanHandles.TryReleaseHandle(token, v, CurrentWorldId, this.Session.ClientId, true);
                            }
                        }
                        catch (ArgumentException)
                        {
                            // An unknown group surfaces as ArgumentOutOfRangeException, an
                            // ArgumentException, so the handle is claimed in Unassigned instead.
                            newhandle.Group = "Unassigned";
                            this.ClaimHandleCommon(newhandle);
                        }
                    }
                }

                // revalidate handle properties
                CurrentWorldName = this.GetHandleWorldLegend(CurrentWorldId);

                var groupsSynchronised = new List<string>();

                foreach (var g in this.TitanHandles.GetGroupInformation(CurrentWorldId, this.Session.ClientId, SyncPagesWithTitan))
                {
                    HandleGroup group = this.Group(g.Id);
                    if (!group.ExcludeFromPageSync)
                    {
                        // Negative server pages are clamped to zero; groups excluded from sync
                        // keep their page.
                        group.Page = g.CurrentPage < 0 ? 0 : g.CurrentPage;
                    }
                    

                    // interlaces have custom legends
                    if (!(group is InterlacedHandleGroup))
                    {
                        // Interlaced groups keep their own legends and are not overwritten here.
                        foreach (KeyValuePair<int, string> kvp in g.PageLegend)
                        {
                            group.SetPageName(kvp.Key, kvp.Value);
                        }
                    }

                    groupsSynchronised.Add(g.Id);
                }

                // set all other groups back to null
                foreach (KeyValuePair<string, HandleGroup> group in this.groups)
                {
                    // Groups the server did not report return to page 0 unless excluded from sync.
                    if (!groupsSynchronised.Contains(group.Key))
                    {
                        if (!group.Value.ExcludeFromPageSync)
                        {
                            group.Value.Page = 0;
                        }
                        groupsSynchronised.Add(group.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(new ApplicationException("Unable to revalidate handles in HandleController!", ex), TraceEventType.Critical);
            }
        }

        private void HandleNotifications_HandlesReset(object sender, EventArgs e)
        {
            // A server reset triggers a full local Reset on the controller's invocation queue;
            // failures fall back to revalidation.
            BeginInvoke(() =>
            {
                try
                {
                    this.Reset();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    RevalidateAllHandles();
                }
            });
        }

        private void HandleNotifications_HandleMoved(object sender, HandlesMovedEventArgs e)
        {
            BeginInvoke(() =>
            {
                try
                {
                    // Moves made by this client were already applied locally, so only other
                    // clients' moves are replayed, carrying the swap flag.
                    if (e.ClientId != this.Session.ClientId)
                    {
                        if (!e.IsSwap)
                        {
                            MoveHandleCommon(GetHandle(e.Source), e.Destination, false);
                        }
                        else
                        {
                            MoveHandleCommon(GetHandle(e.Source), e.Destination, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    RevalidateAllHandles();
                }
            });
        }

        /// <summary>
        /// Local-only move used by every move path and by notifications. Highlight, hold and lock
        /// state are captured before the release clears them, the handle is relocated and
        /// reclaimed, and the states are restored. Example: A at slot 2 swapping with B at slot 5:
        /// A is released and set to 5, B is moved to 2 without swap, then A is claimed at 5.
        /// </summary>
        private void MoveHandleCommon(Handle srcHandle, AcwHandleLocation destinationLocation, bool isSwap)
        {
            // save handle state before releasing it
            bool srcHandleIsHighlighted = srcHandle.Highlighted;
            // Read before the release, which would clear the handle's hold.
            bool srcHandleIsHeld = Group(srcHandle.Group).IsHeld(srcHandle.Index);
            HandleGroup.LockStates srcHandleLockState = GetLockState(srcHandle);

            // get the current location
            AcwHandleLocation srcLocation = GetHandleLocation(srcHandle);

            // release the source
            OnHandleReleased(srcHandle, true);

            // A moved handle loses its level match.
            if (srcHandle is ILevelMatchHandle)
            {
                ((ILevelMatchHandle)srcHandle).IsMatched = false;
            }

            // update it
            srcHandle.Group = destinationLocation.Group;
            srcHandle.Page = destinationLocation.Page;
            srcHandle.Index = destinationLocation.Index;

            // get the destination handle
            Handle destinationHandle = GetHandle(destinationLocation);

            // if there is a destination
            if (isSwap && destinationHandle != null)
            {
                // move it in its place
                MoveHandleCommon(GetHandle(destinationLocation), srcLocation, false);
            }
            
            // The pending placeholder is released before the claim so it cannot occupy the
            // destination.
            PendingHandle = null;

            // re-claim handle
            ClaimHandleCommon(srcHandle);

            // restore states
            if (srcHandleIsHighlighted)
            {
                HighlightHandle(srcHandle);
            }

            // Hold is restored only if the new slot is not already held.
            if (srcHandleIsHeld && !Group(srcHandle.Group).IsHeld(srcHandle.Index))
            {
                HoldHandle(srcHandle);
            }


            // The lock state is restored with the local programmer as author.
            SetLockState(srcHandle, srcHandleLockState);
            srcHandle.OnHandleMoved();
        }


        private void HandleNotifications_HandleReleased(object sender, Weltezo.Acw.Titan.Clients.HandleReleasedEventArgs e)
        {
            this.BeginInvoke(() =>
            {
                try
                {
                    // A deletion elsewhere releases the local handle; a plain release moves it to
                    // Unassigned page 0 index 0. A location without a local handle makes the move
                    // throw, which is caught and triggers revalidation.
                    if (e.ClientId != this.Session.ClientId)
                    {
                        Handle handle = this.GetHandle(e.Handle.HandleLocation);
                        if (e.Deleted)
                        {
                            this.OnHandleReleased(handle, false);
                        }
                        else
                        {
                            // move it to unassigned

                            this.MoveHandleCommon(handle, new AcwHandleLocation("Unassigned", 0, 0), false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    RevalidateAllHandles();
                }
            });
        }

        private void HandleNotifications_HandleClaimed(object sender, HandleClaimedEventArgs e)
        {
            BeginInvoke(() =>
            {
                try
                {
                    // Other clients' claims of registered types are loaded and claimed locally
                    // only, without another server claim.
                    if (e.ClientId != this.Session.ClientId && this.HandleTypes.ContainsKey(e.Handle.Type))
                    {
                        var handle = Handle.LoadHandle(this.HandleTypes[e.Handle.Type], e.Handle, this);
                        this.ClaimHandleCommon(handle);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    RevalidateAllHandles();
                }
            });
        }

        private void HandleNotifications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.ClientId != this.Session.ClientId)
                {
                    Handle handle = GetHandle(e.Location);
                    if (handle != null)
                    {
                        // Applied with the Titan author so handle_PropertyChanged does not send
                        // the change back.
                        handle.SetProperty(e.PropertyId, e.NewValue, MenuPropertyAuthorTypes.Titan);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                RevalidateAllHandles();
            }
        }

        /// <summary>
        /// Creates a new handle of the source's registered type at the given location and
        /// dimensions and claims it, on the server too when it is server-stored.
        /// </summary>
        public ITitanItemHandle CreateNewHandleAssignment(AcwTransactionToken token, ITitanItemHandle sourceHandle, AcwHandleLocation location, AcwHandleDimensions dimensions)
        {
            Handle newUnassignedHandle = Handle.LoadHandle<Handle>(GetHandleType(sourceHandle), sourceHandle.AsHandle(), this, location, dimensions);
            ITitanItemHandle convertedHandle = newUnassignedHandle as ITitanItemHandle;
            // The newly loaded handle must be server-backed, or the assignment is abandoned with
            // an exception.
            if (!(newUnassignedHandle is ITitanItemHandle))
            {
                throw new Exception("LoadHandle generated an unexpected Handle type");
            }

            this.ClaimHandle(token, newUnassignedHandle);

            return convertedHandle;
        }

        [MenuAction("CreateNewHandleAssignment", "Create Handle Assignment")]
        public ITitanItemHandle CreateNewHandleAssignment(Handle sourceHandle, HandleReference location)
        {
            // The source must be an ITitanItemHandle; the cast throws otherwise.
            return this.CreateNewHandleAssignment(this.Session.CreateScriptToken(), (ITitanItemHandle)sourceHandle, location.Location, location.Dimensions);
        }

        [MenuAction("ReleaseHandleAssignment", "Release Handle Assignment")]
        public void ReleaseHandleAssignment(Handle handle)
        {
            // Releases through ReleaseHandle, so server-stored handles are released remotely as
            // well.
            this.ReleaseHandle(this.Session.CreateScriptToken(), handle);
        }

        public void ReleaseHandleAssignment(ITitanItemHandle handle)
        {
            ReleaseHandleAssignment(handle.AsHandle());
        }

        private ITitanSession session;

        private TitanClientAdaptor<IHandles, IHandlesNotificationsEvents> titanHandlesClient;

        /// <summary>
        /// Moves the connect and disconnect handlers from the old session to the new one and passes
        /// the session to child controllers implementing ITitanController; the handles client is
        /// only created once the session reports a connection.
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
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                foreach (var controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the notification handlers from the old client to the new one; assigning the same
        /// client does nothing.
        /// </summary>
        protected TitanClientAdaptor<IHandles, IHandlesNotificationsEvents> HandlesClient
        {
            get
            {
                return titanHandlesClient;
            }

            set
            {
                if (this.titanHandlesClient != value)
                {
                    if (titanHandlesClient != null)
                    {
                        this.titanHandlesClient.CallbackEvents.HandleClaimed -= this.HandleNotifications_HandleClaimed;
                        this.titanHandlesClient.CallbackEvents.HandleReleased -= this.HandleNotifications_HandleReleased;
                        this.titanHandlesClient.CallbackEvents.HandlesMoved -= this.HandleNotifications_HandleMoved;
                        this.titanHandlesClient.CallbackEvents.HandlesReset -= this.HandleNotifications_HandlesReset;
                        this.titanHandlesClient.CallbackEvents.PageIndexChanged -= this.HandleNotifications_PageIndexChanged;
                        this.titanHandlesClient.CallbackEvents.PageLegendChanged -= this.HandleNotifications_PageLegendChanged;
                        this.titanHandlesClient.CallbackEvents.HandleWorldPropertyChanged -= OnHandleWorldPropertyChanged;
                        this.titanHandlesClient.CallbackEvents.HandleWorldDeleted -= OnHandleWorldDeleted;
                        
                    }

                    this.titanHandlesClient = value;

                    if (titanHandlesClient != null)
                    {
                        this.titanHandlesClient.CallbackEvents.HandleClaimed += this.HandleNotifications_HandleClaimed;
                        this.titanHandlesClient.CallbackEvents.HandleReleased += this.HandleNotifications_HandleReleased;
                        this.titanHandlesClient.CallbackEvents.HandlesMoved += this.HandleNotifications_HandleMoved;
                        this.titanHandlesClient.CallbackEvents.HandlesReset += this.HandleNotifications_HandlesReset;
                        this.titanHandlesClient.CallbackEvents.PageIndexChanged += this.HandleNotifications_PageIndexChanged;
                        this.titanHandlesClient.CallbackEvents.PageLegendChanged += this.HandleNotifications_PageLegendChanged;
                        this.titanHandlesClient.CallbackEvents.PropertyChanged += this.HandleNotifications_PropertyChanged;
                        this.titanHandlesClient.CallbackEvents.HandleWorldPropertyChanged += OnHandleWorldPropertyChanged;
                        this.titanHandlesClient.CallbackEvents.HandleWorldDeleted += OnHandleWorldDeleted;
                    }
                }
            }
        }

        /// <summary>
        /// Null while disconnected; callers such as OnPageChanged, Load and InitialiseShow test for
        /// that.
        /// </summary>
        public virtual IHandles TitanHandles
        {
            get
            {
                if (HandlesClient != null)
                {
                    return HandlesClient.Client;
                }

                return null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The subscribe and unsubscribe callbacks read CurrentWorldId when they run, so they
            // use the world current at that moment.
            HandlesClient = this.Session.GetClient<IHandles, IHandlesNotificationsEvents>(client =>
            {
                client.SubscribeToShowSection(CurrentWorldId, this.Session.ClientId);
            },
            client =>
            {
                client.UnsubscribeToShowSection(CurrentWorldId, this.Session.ClientId);
            });
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Dropping the client unhooks the notification handlers through the HandlesClient
            // setter.
            HandlesClient = null;
        }


        public string CurrentWorldId
        {
            // Distributed property whose default is the default world id.
            get { return currentWorldIdProperty.Value; }
            set { currentWorldIdProperty.Value = value; }
        }

        /// <summary>
        /// Switches handle worlds for changes not authored by Owner: an unknown world reverts the
        /// property, otherwise the old world is unsubscribed, local state is reset and rebuilt from
        /// the new world, providers resync unless the change comes from show load, the new world is
        /// subscribed and CurrentWorldChanged fires.
        /// </summary>
        [MenuPropertyChanged("CurrentWorldId","Change Handle World")]
        protected void CurrentWorldIdChanged(object sender, EventArgs a)
        {
            var e = (ActionParameterChangedEventArgs)a;
            if ((e.Author != MenuPropertyAuthorCredentials.Owner))
            {
                // A world the server does not have puts the property back to its default instead
                // of switching.
                if (!this.TitanHandles.DoesShowSectionExist((string)e.NewValue))
                {
                    currentWorldIdProperty.Reset();
                    return;
                }
                
                TitanHandles.UnsubscribeToShowSection((string)e.OldValue, this.Session.ClientId);
                CurrentWorldName = this.GetHandleWorldLegend((string)e.NewValue);

                Reset();              
                RevalidateAllHandles();

                // Changes applied during show load skip provider synchronisation.
                if (e.Author != DistributedPropertiesController.DistributedPropertySyncFromLoad)
                {
                    foreach (KeyValuePair<Type, IHandleFunctionProvider> provider in handleTypeToFunctorMap)
                    {
                        try
                        {
                            provider.Value.SynchroniseHandlesWithTitan(provider.Key);
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.LogException(ex, TraceEventType.Error);
                        }
                    }
                }
                
                TitanHandles.SubscribeToShowSection(CurrentWorldId, this.Session.ClientId);

                // If the handle manager conflicts with any other current world changed events, we will have to
                // change to one eventless event.
                if (CurrentWorldChanged != null)
                {
                    // Send event to appropriate catching panel elements
                    CurrentWorldChanged(this, new EventArgs<string>(CurrentWorldId));
                }
            }
        }

        public event EventHandler<EventArgs<string>> CurrentWorldChanged;

        /// <summary>
        /// Used to indicate the id of the currently selected handle world
        /// </summary>
        [MenuProperty("CurrentWorldId", false, MenuAPIVisibility.Off)]
        private readonly DistributedProperty<string> currentWorldIdProperty = new DistributedProperty<string>("Weltezo.Expert.Panel") { DisplayName = "Selected Handle World" };

        /// <summary>
        /// Used to indicate the friendly (legend) of the currently selected handle world.
        /// </summary>
        public string CurrentWorldName
        {
            get { return currentWorldNameProperty.Value; }
            set { currentWorldNameProperty.Value = value; }
        }

        [MenuProperty("CurrentWorldName", false, MenuAPIVisibility.Off)]
        private readonly MenuProperty<string> currentWorldNameProperty = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Sets the current handle world to the specified world id, when the world exists
        /// </summary>
        /// <param name="worldId">The world to set to</param>
        [MenuAction("SetHandleWorld", typeof(StringHandler))]
        public void SetHandleWorld(string worldId)
        {
            // Unknown worlds are ignored without an error.
            if (this.TitanHandles.DoesShowSectionExist(worldId))
            {
                this.CurrentWorldId = worldId;
            }
        }

        [MenuAction("NewHandleWorld", "Create New Empty Handle World")]
        public void NewHandleWorld(string worldLegend)
        {
            // World creation and naming share one script token inside a thread token scope, and
            // the switch happens inside that scope.
            using (this.Session.CreateThreadToken())
            {
                var token = this.Session.CreateScriptToken();

                // New worlds get a fresh GUID id.
                var newWorldId = Guid.NewGuid().ToString();

                TitanHandles.CreateShowSection(token, newWorldId);
                TitanHandles.SetHandleWorldLegend(token, newWorldId, worldLegend);

                this.SetHandleWorld(newWorldId);
            }
        }

        /// <summary>
        /// Gets all handle worlds as a list of menu items
        /// </summary>
        [MenuAction("GetWorldListMenuItems", typeof(Func<bool, List<MenuItem>>))]
        public List<MenuItem> GetWorldMenuItems(bool includeDefault)
        {
            // One item per world with its legend, highlighting the current one; the default world
            // is removed unless requested.
            var worldMenu = TitanHandles.GetShowSectionIds().Select(id => new MenuItem(id, id, GetHandleWorldLegend(id))
            {
                Highlight = (CurrentWorldId == id)
            }).ToList();

            // Should we include the default handle world in the menu list
            if (!includeDefault)
            {
                worldMenu.RemoveAll(menu => menu.Id == "Weltezo.Expert.Panel");
            }

            return worldMenu;
        }

        /// <summary>
        /// The default world id maps to a fixed legend without asking the server; any other id is
        /// resolved by the server.
        /// </summary>
        private string GetHandleWorldLegend(string id)
        {
            // clumsy, but required due to clashing between 
            // differently versions of Titan.
            if (id == "Weltezo.Expert.Panel")
            {
                return "Mapping World 1";
            }

            return TitanHandles.GetHandleWorldLegend(id);
        }

        [MenuAction("CopyHandleWorld", "Copy Handle World")]
        public string CopyHandleWorld(string sourceWorldId, string newWorldLegend)
        {
            var destinationId = Guid.NewGuid().ToString();
            // Accepts the default world's legend in place of its id.
            if (sourceWorldId == "Mapping World 1")
            {
                sourceWorldId = "Weltezo.Expert.Panel";
            }

            var token = this.Session.CreateScriptToken();
            TitanHandles.CopyHandleWorld(token, sourceWorldId, destinationId);
            TitanHandles.SetHandleWorldLegend(token, destinationId, newWorldLegend);

            // HandleWorldCopied fires before the switch, so its listeners run before
            // CurrentWorldChanged.
            if (HandleWorldCopied != null)
            {
                HandleWorldCopied(this, new HandleWorldCopiedEventArgs() { SourceId = sourceWorldId, DestinationId = destinationId });
            }

            this.SetHandleWorld(destinationId);

            return destinationId;
        }

        public event EventHandler<HandleWorldCopiedEventArgs> HandleWorldCopied;

        [MenuAction("WorldLegendExists", typeof(Func<string, bool>))]
        public bool WorldLegendExists(string legend)
        {
            // Case-insensitive legend check over every world, with one legend lookup per
            // non-default world.
            return TitanHandles.GetShowSectionIds().Any(id => string.Equals(GetHandleWorldLegend(id), legend, StringComparison.OrdinalIgnoreCase));
        }

        [MenuAction("RenameHandleWorld", "Rename Handle World")]
        public void RenameHandleWorld(string worldId, string worldLegend)
        {
            TitanHandles.SetHandleWorldLegend(this.Session.CreateToken(), worldId, worldLegend);
        }

        [MenuAction("DeleteHandleWorld", "Delete Handle World")]
        public void DeleteHandleWorld(string worldId)
        {
            TitanHandles.DeleteHandleWorld(this.Session.CreateToken(), worldId);
        }

        private void OnHandleWorldPropertyChanged(object sender, HandleWorldPropertyChangedEventArgs e)
        {
            try
            {
                // Only a legend change of the current world updates the displayed name.
                if (CurrentWorldId == e.ShowSection && e.PropertyId == "Legend")
                {
                    CurrentWorldName = e.NewValue;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                RevalidateAllHandles();
            }
        }

        private void OnHandleWorldDeleted(object sender, HandleWorldDeletedEventArgs e)
        {
            try
            {
                // If the current world is deleted, its property returns to the default world.
                if (CurrentWorldId == e.ShowSection)
                {
                    currentWorldIdProperty.Reset();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                RevalidateAllHandles();
            }
        }
        #endregion

        #region Touch preview

        /// <summary>
        /// Gets or sets the handles to be highlighted as touched
        /// </summary>
        protected HashSet<Handle> TouchPreview
        {
            // Replaces the set only when a different instance is assigned.
            get { return touchPreviewHandles; }
            set
            {
                if (this.touchPreviewHandles != value)
                {
                    touchPreviewHandles = value;
                }
            }
        }
        /// <summary>
        /// Uses HandleGroupIndexComparer for equality, so membership follows that comparer rather
        /// than reference identity.
        /// </summary>
        private HashSet<Handle> touchPreviewHandles = new HashSet<Handle>(new HandleGroupIndexComparer());

        /// <summary>
        /// Adds handle touched for preview
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        /// <param name="active"></param>
        [MenuAction("TouchPreviewHandle", typeof(Action<string, int, bool>))]
        public void TouchPreviewHandle(string group, int index, bool active)
        {
            // Tracks touches by a page-0 reference; the event fires only when the set actually
            // changes, so repeated activations or releases are silent.
            var added = false;
            var handle = new HandleReference(group, 0, index);
            if (active)
            {
                added = TouchPreview.Add(handle);
            }
            else
            {
                added = TouchPreview.Remove(handle);
            }
            if (added && TouchPreviewHandlesChanged != null)
            {
                TouchPreviewHandlesChanged(this, new HandleEventArgs(handle));
            }
        }

        /// <summary>
        /// Used to query whether a handle is being touched
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool IsHandleTouched(Handle handle)
        {
            // Membership is decided by the set's comparer.
            return TouchPreview.Contains(handle);
        }

        /// <summary>
        /// Notifies other elements that a handle was touched for preview
        /// </summary>
        public event EventHandler<HandleEventArgs> TouchPreviewHandlesChanged;
        #endregion

        #region Handle Mutations

        /// <summary>
        /// Creates an replacement handle for the supplied source handle and type - returns a null reference if the handle isn't claimed
        /// </summary>
        /// <param name="sourceHandle">The handle to convert</param>
        /// <param name="targetType">Must be a handle type - can't currently target sub types</param>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Replaces a claimed handle with one of targetType from that type's provider: the lock
            // state is read first, the old handle is released (remotely too when server-stored),
            // the new one claimed and given the old properties and lock state. Unclaimed handles
            // yield null.
            Handle result = null;

            if (sourceHandle.Claimed)
            {
                var lockState = sourceHandle.LockState;

                this.ReleaseHandle(token, sourceHandle);

                result = handleTypeToFunctorMap[targetType].MutateHandle(token, sourceHandle, targetType);
                
                this.ClaimHandle(token, result);

                result.CopyProperties(sourceHandle);

                result.LockState = lockState;
            }

            return result;
        }

        #endregion

        #region Load Old User Settings
        public void LoadOldUserSettings(XmlNode node)
        {
            if (node != null)
            {
                // Legacy settings must come from a node with this controller's node name.
                if (node.Name != this.XmlNodeName)
                    throw new ApplicationException("Attempt to load HandleController settings from a node that isn't handleController");

                XmlNode singleHandleModeNode = node.SelectSingleNode(@"ForceHandlesHeldover/@value");

                if (singleHandleModeNode != null)
                {
                    bool active = true;

                    // A boolean ForceHandlesHeldover value maps to AlwaysHold or Normal; a missing
                    // or unparsable value leaves the setting unchanged.
                    if (bool.TryParse(singleHandleModeNode.Value, out active))
                    {
                        this.HandlesHeldover = active ? HandleHoldStates.AlwaysHold : HandleHoldStates.Normal;
                    }
                }
            }
        }

        public void SaveUserSettings(XmlWriter writer)
        {
        }
        #endregion

        #region Save and Load

        public override string XmlNodeName
        {
            get
            {
                // Shared by Save for the element name and by LoadOldUserSettings for its check.
                return @"handleController";
            }
        }

        /// <summary>
        /// Writes the controller element with the page-sync attribute and every group; a failing
        /// group is logged with its name and type and the others still save. The element is closed
        /// in finally, and the base data is written after it.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);

            writer.WriteAttributeString("worldPageSync", this.SyncPagesWithTitan.ToString());

            try
            {
                foreach (HandleGroup group in this.groups.Values)
                {
                    try
                    {
                        group.Save(writer);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(new ObvolinSaveShowException("Error saving the show, failed to save a handle group, attempted to save the other groups", ex) { Data = { { "GroupName", group.Name }, { "GroupType", group.GetType().ToString() } } }, TraceEventType.Error);
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }

            base.Save(writer);
        }

        /// <summary>
        /// Lock object exposed as SyncRoot; Load holds it for its whole run.
        /// </summary>
        private object criticalSyncObject = new object();

        public object SyncRoot
        {
            get
            {
                return criticalSyncObject;
            }
        }

        /// <summary>
        /// Rebuilds handles from a saved show under the lock: Reset, read page sync, load known
        /// groups and push their page legends and non-zero page indexes to the server when
        /// connected, then load handles of each registered node name. Per-group and per-handle
        /// exceptions are logged with context and loading continues; the errored flag decides
        /// whether one ObvolinLoadShowException is thrown at the end.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            lock (SyncRoot)
            {
                Reset();
                bool errored = true;

                XmlNode pageSync = node.SelectSingleNode("@worldPageSync");
                bool pageSyncStatus;
                if (pageSync != null && bool.TryParse(pageSync.Value, out pageSyncStatus))
                {
                    this.SyncPagesWithTitan = pageSyncStatus;
                }

                // Without a session no token is created and null is used.
                AcwTransactionToken token = this.Session != null ? this.Session.CreateScriptToken("Loading Handles") : null;

                foreach (XmlNode groupNode in node.SelectNodes("handleGroup"))
                {
                    try
                    {
                        XmlNode groupName = groupNode.SelectSingleNode("@name");

                        if (groupName != null && groups.ContainsKey(groupName.Value))
                        {
                            HandleGroup group = this.Group(groupName.Value);
                            group.Load(groupNode);

                            if (this.Session != null && this.TitanHandles != null)
                            {

                                foreach (HandleGroupPage handleGroupPage in group.Pages)
                                {
                                    if (handleGroupPage != null && !string.IsNullOrEmpty(handleGroupPage.Name))
                                    {
                                        this.TitanHandles.SetPageLegend(token, groupName.Value,
                                            handleGroupPage.Index, handleGroupPage.Name, CurrentWorldId, this.Session.ClientId);

                                        titanUpdated = true;
                                    }
                                }

                                // Page 0 is not pushed to the server; any other page is.
                                if (group.Page > 0)
                                {
                                    TitanHandles.SetPageIndex(groupName.Value, group.Page, CurrentWorldId, this.Session.ClientId, this.SyncPagesWithTitan);
                                    titanUpdated = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(new ObvolinLoadShowException("Error loading a handle group, attempted to continue loading", ex), TraceEventType.Error);
                        errored = false;
                    }
                }

                // Handles are read type by type, so nodes whose names are not registered are
                // ignored.
                foreach (KeyValuePair<string, Type> type in HandleTypes)
                {
                    foreach (XmlNode handleNode in node.SelectNodes(type.Key))
                    {
                        try
                        {
                            Handle handle = Handle.LoadHandle(type.Value, this, handleNode);

                            // Handles whose group is not registered are skipped without an error.
                            if (groups.ContainsKey(handle.Group))
                            {
                                this.ClaimHandle(token, handle);
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.LogException(new ObvolinLoadShowException("Error loading a handle, attempted to continue loading", ex) { Data = { { "XmlFragment", handleNode.OuterXml }, { "NodeName", type.Key } } }, TraceEventType.Error);
                            errored = false;
                        }
                    }
                }

                if (!errored)
                {
                    throw new ObvolinLoadShowException("There was an error loading handles, consult the error log for more information");
                }
            }
        }

        /// <summary>
        /// True once the Initialise method has been called, false otherwise.
        /// </summary>
        public bool IsInitialised { get; protected set; }

        /// <summary>
        /// Builds all groups from the descriptions: Unassigned and FactoryContent always come
        /// first, paged and rollered groups next, and interlaced groups last, so their child groups
        /// already exist. Unknown group kinds throw, and Reset runs before the controller is marked
        /// initialised.
        /// </summary>
        public void Initialise(IEnumerable<HandleGroupDescription> handleGroups)
        {
            this.groups = new Dictionary<string, HandleGroup>();
            this.interlacedGroupParents = new Dictionary<string, HandleGroup>();

            AddGroup(new UnassignedHandleGroup("Unassigned"));

            // Factory group is special - it shares the unassigned group behaviour, with restrictions
            AddGroup(new FactoryHandleGroup("FactoryContent"));
                   
            var interlacedGroups = new List<HandleGroupDescription>();

            foreach (var description in handleGroups)
            {
                HandleGroup group = null;
                switch (description.Type)
                {
                    case HandleGroupDescription.GroupTypes.Pages:
                        group = new HandleGroup(description.Id, description.Stride, description.MaxPages);

                        group.DisplayName = description.DisplayName;
                        break;

                    case HandleGroupDescription.GroupTypes.Rollered:
                        group = new RolleredHandleGroup(description.Id, description.Segments, description.Stride, description.MaxPages);
                        group.DisplayName = description.DisplayName;
                        group.ExcludeFromPageSync = description.ExcludeFromPageSync;
                        group.HoldInhibited = description.HoldInhibited;
                        break;

                    case HandleGroupDescription.GroupTypes.Interlaced:
                        interlacedGroups.Add(description);
                        break;

                    default:
                        throw new ObvolinExpertPanelException("Can't create handle group of unkown type " + description.Type.ToString());
                }

                if (group != null)
                {
                    // Settings shared by paged and rollered groups; a missing allow or deny list
                    // becomes an empty set.
                    group.DefaultHoldEnabled = description.HoldEnabled;
                    group.HoldOverride = this.HandlesHeldover;
                    group.ExcludeFromPageSync = description.ExcludeFromPageSync;
                    group.HoldInhibited = description.HoldInhibited;
                    group.ZeroBasedPages = description.ZeroBasedPages;
                    group.AllowInSystem = description.AllowInSystem;
                    group.AllowHandles = description.AllowHandles != null ? new HashSet<string>(description.AllowHandles) : new HashSet<string>();
                    group.DenyHandles = description.DenyHandles != null ? new HashSet<string>(description.DenyHandles) : new HashSet<string>();
                    this.AddGroup(group);
                }
            }

            foreach (var iDescription in interlacedGroups)
            {
                var groups = new List<HandleGroup>();

                foreach (var groupId in iDescription.ChildGroups)
                {
                    HandleGroup group = null;

                    // Child ids that are not registered groups are left out of the interlaced
                    // group.
                    if (Groups.TryGetValue(groupId, out group))
                    {
                        groups.Add(group);
                    }
                }

                var interlacedGroup = new InterlacedHandleGroup(iDescription.Id, iDescription.Stride, iDescription.MaxPages, groups.ToArray());
                interlacedGroup.Hidden = iDescription.Hidden;
                interlacedGroup.DisplayName = iDescription.DisplayName;
                interlacedGroup.AllowHandles = iDescription.AllowHandles != null ? new HashSet<string>(iDescription.AllowHandles) : new HashSet<string>();
                interlacedGroup.DenyHandles = iDescription.DenyHandles != null ? new HashSet<string>(iDescription.DenyHandles) : new HashSet<string>();
                interlacedGroup.ExcludeFromPageSync = iDescription.ExcludeFromPageSync;
                interlacedGroup.HoldInhibited = iDescription.HoldInhibited;
                this.AddGroup(interlacedGroup);

                // Only visible interlaced groups become the parent of their children.
                if (!iDescription.Hidden)
                {
                    foreach (var group in groups)
                    {
                        interlacedGroupParents[group.Name] = interlacedGroup;
                    }
                }
            }

            Reset();
            IsInitialised = true;
        }

        public override void Reset()
        {
            // Every handle, including unassigned ones, is marked unclaimed and detached before the
            // groups reset, because the walk reads the groups.
            foreach (Handle handle in GetAllHandles(true))
            {
                handle.Claimed = false;
                handle.Controller = null;
            }

            foreach (var group in Groups.Values)
            {
                group.Reset();
            }
            // Properties are refreshed after the groups reset, and HandlesReset fires after that.
            RefreshProperties();
            OnReset();

            // The option filter map is discarded and rebuilt the next time
            // InitialiseHandleGroupFilters runs.
            this.handleOptionGroupFilters = null;
            if (handleOptionEditors != null)
            {
                foreach (var optionsEditor in handleOptionEditors)
                    optionsEditor.Reset();
            }

            base.Reset();
        }

        public override void InitialiseShow()
        {
            // When connected, the current world is created on the server if missing (with its
            // legend) and subscribed before reconciliation.
            base.InitialiseShow();

            if (this.TitanHandles != null)
            {
                if (!TitanHandles.DoesShowSectionExist(CurrentWorldId))
                {
                    var token = this.Session.CreateScriptToken();
                    TitanHandles.CreateShowSection(token, CurrentWorldId);
                    TitanHandles.SetHandleWorldLegend(token, CurrentWorldId, this.GetHandleWorldLegend(CurrentWorldId));
                }
                TitanHandles.SubscribeToShowSection(CurrentWorldId, this.Session.ClientId);
            }


            // Reconciles local handles with the server before option editors initialise.
            RevalidateAllHandles();

            if (this.handleOptionEditors != null)
            {
                foreach (var optionsEditor in handleOptionEditors)
                    optionsEditor.InitialiseShow();
            }
        }

        public override void Dispose(bool disposing)
        {
            // The base is disposed first; then each non-null option editor is disposed and the
            // list dropped.
            base.Dispose(disposing);

            if (handleOptionEditors != null)
            {
                foreach (var optionsEditor in handleOptionEditors)
                    optionsEditor?.Dispose(disposing);

                handleOptionEditors = null;
            }
        }

        /// <summary>
        /// Event for when the controller resets, used to indicate when handle restrictions, that do not 
        /// effect the entire controller, are removed.
        /// </summary>
        public event EventHandler HandlesReset;

        /// <summary>
        /// Raised by Reset after properties have been refreshed.
        /// </summary>
        private void OnReset()
        {
            if (HandlesReset != null)
            {
                HandlesReset(this, EventArgs.Empty);
            }
        }

        internal HandleGroup.LockStates GetLockState(Handle handle)
        {
            // Delegates to the handle's group; an unknown group throws.
            return Group(handle.Group).GetLockState(handle);
        }

        internal void SetLockState(Handle handle, HandleGroup.LockStates value)
        {
            // Uses the local programmer as author; the overload below accepts any author.
            Group(handle.Group).SetLockState(handle, value, false, MenuPropertyAuthorTypes.LocalProgrammer);
        }

        internal void SetLockState(Handle handle, HandleGroup.LockStates value, MenuPropertyAuthorTypes author)
        {
            Group(handle.Group).SetLockState(handle, value, false, author);
        }

        [MenuAction("GetGroupPageName", typeof(StringStringHandler))]
        public void GetGroupPageName(string group, string propertyId)
        {
            // Writes the name of the group's current page into the target property.
            Provider.SetProperty(propertyId, Group(group).CurrentPage.Name);
        }

        [MenuAction("SetGroupPageName", "Set Page Legend", true)]
        public void SetGroupPageName(string group, string name)
        {
            // Renames the current page locally, then pushes the name to the server under a
            // property-edit token keyed by group. For an interlaced group the current page is
            // translated to its source group and page index, and that group's page name is sent
            // instead.
            var handleGroup = Group(group);

            handleGroup.SetPageName(name);
            if (this.Session != null && this.TitanHandles != null)
            {
                var token = this.Session.CreatePropertyEditToken(0, "HandleGroupLegend:" + handleGroup.Name);
                var titanGroup = group;
                var titanIndex = handleGroup.Page;
                var titanLegend = handleGroup.GetHandlePage(titanIndex).Name;
                var interlacedGroup = handleGroup as InterlacedHandleGroup;
                if (interlacedGroup != null)
                {
                    HandleGroup destinationGroup;
                    interlacedGroup.GetSourceGroupAndIndexForPage(titanIndex, out destinationGroup, out titanIndex);

                    titanGroup = destinationGroup.Name;
                    titanLegend = destinationGroup.GetHandlePage(titanIndex).Name;
                }

                TitanHandles.SetPageLegend(token, titanGroup, titanIndex, titanLegend, CurrentWorldId, this.Session.ClientId);
            }
        }

        #endregion
    }
}
