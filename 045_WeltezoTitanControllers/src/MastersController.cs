using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Xml;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.Maths;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Wintellect.PowerCollections;
using Weltezo.Menus;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Serves as the handle-functions provider for MasterHandle, ScaleableMasterHandle and
    /// ABMasterHandle, and as an InfoController keyed by master id whose items are MastersStateInfo
    /// objects made by CreateInfoItem and filled by SetMasterLevelUpdatingInfoItem.
    /// </summary>
    [MenuProvider("Masters", DefaultHandle = "masterHandle")]
    public class MastersController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider, IDistributedMenuProperties
    {
        /// <summary>
        /// Shared handle registry; masters are claimed, moved and released through it, and its
        /// SyncRoot guards the lookups in GetMasterHandle and SynchroniseHandlesWithTitan.
        /// </summary>
        protected Weltezo.Titan.Controllers.Handles.HandleController handleController = null;
        /// <summary>
        /// Backing field for ConnectedHandleCtrl; assign through the property so the found,
        /// connected and disconnect events are moved to the new instance.
        /// </summary>
        protected Weltezo.Titan.Controllers.Handles.ConnectedHandleController connectedHandleCtrl = null;
        /// <summary>
        /// Used to claim the handle of a freshly patched fixture in the two fixture-based assign
        /// actions.
        /// </summary>
        protected FixtureController fixtureController = null;

        /// <summary>
        /// Wiring order matters: dependencies and Session come first (setting Session hooks connect
        /// and disconnect), then handle-action registration, the two id maps, menu interfaces and
        /// start values, and last distributed-property registration. RegisterInterfaces has to run
        /// before RefreshProperties, which sets the Masters.* properties it registers. The tap
        /// buffer is created here, so TapTempo depends on this constructor having run.
        /// </summary>
        public MastersController(Handles.HandleController handles, FixtureController fixtures, DistributedPropertiesController distributedProperties, ProfileController profiles, ProgrammerController programmers, Handles.ConnectedHandleController connectedHandles)
            : base(true)
        {
            this.handleController = handles;
            // Going through the property subscribes to the connected-handle events at once.
            this.ConnectedHandleCtrl = connectedHandles;
            this.Programmers = programmers;
            this.fixtureController = fixtures;
            this.Profiles = profiles;

            // Obtain interfaces from parent hierarchy
            this.Session = fixtures.Session;

            // Register with HandleController as the master handle actions provider
            this.handleController.RegisterHandleActionsController(typeof(MasterHandle), this);
            // Each concrete handle class that AssignMaster and GetMasterHandle construct is
            // registered alongside MasterHandle.
            this.handleController.RegisterHandleActionsController(typeof(ScaleableMasterHandle), this);
            this.handleController.RegisterHandleActionsController(typeof(ABMasterHandle), this);

            // Create mapping for masters
            this.titanIdToHandleMap = new TitanToHandleMultiMap<MasterHandle>(this.handleController);

            // Create mapping from Acw Masters to Titan Ids
            this.MasterTypeToMasterIdMap = new Dictionary<AcwMaster, int>();

            // Register interfaces
            RegisterInterfaces();

            // Refresh properties
            RefreshProperties();

            // Register with distributed properties controller
            distributedProperties.RegisterDistributedPropertiesClient(this);

            //TapBuffer Init
            this.tapBuffer = new TapBufferDictionary<int>();
        }

        /// <summary>
        /// AB-mode commands (enter, commit, discard, preload) are delegated to this controller.
        /// </summary>
        public ProgrammerController Programmers { get; set; }
        public ProfileController Profiles { get; set; }

        /// <summary>
        /// Default constructor used for creating Collections.
        /// </summary>
        protected MastersController()
            : base(false)
        {
        }

        /// <summary>
        /// Registers this controller as the Masters.Controller property and as a menu provider, the
        /// two events it fires, and the six Masters.* level properties that RefreshProperties
        /// initialises and the preset, playback, flash and swop actions read and write.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Masters.Controller", this);
            Provider.RegisterProvider(this);

            // AssignSucceeded is fired after each successful assign action; UpdateGrandMasterLED
            // only from InitialiseShow while the grand master is enabled.
            Provider.RegisterEvent("Masters.AssignSucceeded");
            Provider.RegisterEvent("Masters.UpdateGrandMasterLED");

            // For preset and playback, the *FaderLevel property holds the physical fader position
            // and the *Level property holds the level last sent; flash and swop change only the
            // latter, and Restore copies the former back.
            Provider.RegisterProperty("Masters.FlashLevel");
            Provider.RegisterProperty("Masters.SwopLevel");
            Provider.RegisterProperty("Masters.PresetLevel");
            Provider.RegisterProperty("Masters.PresetFaderLevel");
            Provider.RegisterProperty("Masters.PlaybackLevel");
            Provider.RegisterProperty("Masters.PlaybackFaderLevel");
        }

        private delegate void AssignMasterHandler(string type, Handles.Handle handle);
        private delegate void AssignEffectLayerMasterHandler(int layerIndex, Weltezo.Titan.Controllers.Handles.Handle handle);

        /// <summary>
        /// Returns menu state to start values: flash, swop and the two sent levels at 0, the two
        /// fader positions at 1, grand master output at 0, the critically-low flag cleared and no
        /// connected master. Called from the constructor, Reset and InitialiseShow.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Set initial levels
            Provider.SetProperty("Masters.FlashLevel", 0.0F);
            Provider.SetProperty("Masters.SwopLevel", 0.0F);

            Provider.SetProperty("Masters.PresetLevel", 0.0F);
            Provider.SetProperty("Masters.PresetFaderLevel", 1.0F);

            Provider.SetProperty("Masters.PlaybackLevel", 0.0F);
            Provider.SetProperty("Masters.PlaybackFaderLevel", 1.0F);

            Provider.SetProperty("Masters.GrandMasterOutputLevel", 0.0F);

            this.isGrandMasterIntensityCriticallyLow.Reset();

            // Drops the connected master and unhooks its info events; a no-op when nothing is
            // connected.
            this.ConnectHandle(null);
        }

        #region Connected Handle Controller

        /// <summary>
        /// Moves the three event subscriptions from the old controller to the new one; assigning
        /// the same instance returns early, so handlers are never attached twice.
        /// </summary>
        protected Weltezo.Titan.Controllers.Handles.ConnectedHandleController ConnectedHandleCtrl
        {
            get
            {
                return this.connectedHandleCtrl;
            }
            set
            {
                if (this.connectedHandleCtrl == value)
                    return;

                if (this.connectedHandleCtrl != null)
                {
                    this.connectedHandleCtrl.OnFoundHandle -= this.ConnectedHandleCtrl_OnFoundHandle;
                    this.connectedHandleCtrl.OnConnectedHandle -= this.ConnectedHandleCtrl_OnConnectedHandle;
                    this.connectedHandleCtrl.OnDisconnectHandle -= this.ConnectedHandleCtrl_OnDisconnectHandle;
                }

                this.connectedHandleCtrl = value;

                if (this.connectedHandleCtrl != null)
                {
                    this.connectedHandleCtrl.OnFoundHandle += this.ConnectedHandleCtrl_OnFoundHandle;
                    this.connectedHandleCtrl.OnConnectedHandle += this.ConnectedHandleCtrl_OnConnectedHandle;
                    this.connectedHandleCtrl.OnDisconnectHandle += this.ConnectedHandleCtrl_OnDisconnectHandle;
                }
            }
        }

        /// <summary>
        /// Connected and found both make the handle the connected master; a handle that is not a
        /// MasterHandle casts to null and so disconnects.
        /// </summary>
        private void ConnectedHandleCtrl_OnConnectedHandle(object sender, (ITitanItemHandle handle, bool announce) e)
        {
            this.ConnectHandle(e.handle.AsHandle() as MasterHandle);
        }

        /// <summary>
        /// Any disconnect from the connected-handle controller clears the connected master
        /// regardless of which handle it names.
        /// </summary>
        private void ConnectedHandleCtrl_OnDisconnectHandle(object sender, ITitanItemHandle e)
        {
            this.ConnectHandle(null);
        }

        private void ConnectedHandleCtrl_OnFoundHandle(object sender, ITitanItemHandle handle)
        {
            this.ConnectHandle(handle.AsHandle() as MasterHandle);
        }

        #endregion

        #region Distributed DistributedProperty Controller

        /// <summary>
        /// Broadcast distributed flag, off by default; while false, SetGrandMasterFaderLevel
        /// ignores fader moves and InitialiseShow skips the LED event.
        /// </summary>
        [MenuProperty("GrandMasterEnabled", broadcast: true)]
        private readonly DistributedProperty<bool> grandMasterEnabled = new DistributedProperty<bool>(false)
        {
            DisplayName = "Grand Master Enable"
        };

        public bool GrandMasterEnabled
        {
            get { return this.grandMasterEnabled.Value; }
            set { this.grandMasterEnabled.Value = value; }
        }

        /// <summary>
        /// Recomputes GrandMasterOutputLevel from the blackout state and the grand master's fader
        /// level whenever the flag changes.
        /// </summary>
        [MenuPropertyChanged("GrandMasterEnabled")]
        private void OnGrandMasterEnabledChanged(object sender, EventArgs e)
        {
            this.RefreshGrandMasterOutput();
        }

        #endregion

        #region Master Handles

        /// <summary>
        /// Cache from AcwMaster (type plus index) to server master id. Filled by
        /// GetMasterIdFromMasterType, GetMasterHandle, AssignMaster and
        /// SynchroniseHandlesWithTitan; entries are removed when a master is released by another
        /// client or deleted, after which SetContext treats that master as having no handle.
        /// </summary>
        Dictionary<AcwMaster, int> MasterTypeToMasterIdMap;

        // TitanMultiMap to map TitanIds to Handles
        private TitanToHandleMultiMap<Weltezo.Titan.Controllers.Handles.Custom.MasterHandle> titanIdToHandleMap;

        /// <summary>
        /// Replacing the map disposes the old one first; Dispose assigns null here to release it.
        /// </summary>
        public TitanToHandleMultiMap<Weltezo.Titan.Controllers.Handles.Custom.MasterHandle> TitanIdToHandleMap
        {
            get { return this.titanIdToHandleMap; }
            set
            {
                if (this.titanIdToHandleMap != null)
                {
                    this.titanIdToHandleMap.Dispose();
                }

                this.titanIdToHandleMap = value;
            }
        }

        #endregion

        #region Properties

        #region Error state

        [MenuPropertyConverter("MasterHandleConverter")]
        private readonly MasterHandleConverter handleConverter = new MasterHandleConverter();

        /// <summary>
        /// Set to true by the assign actions when the target handle is not vacant; this class only
        /// ever sets it to true.
        /// </summary>
        [MenuProperty("ErrorState", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<bool> errorState = new MenuProperty<bool>(false);
        public bool ErrorState
        {
            get { return this.errorState.Value; }
            set { this.errorState.Value = value; }
        }

        /// <summary>
        /// Fixed text with no setter, paired with ErrorState.
        /// </summary>
        [MenuProperty("ErrorMessage", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<string> errorMessage = new MenuProperty<string>("Already in use - please select a vacant location.");
        public string ErrorMessage
        {
            get { return this.errorMessage.Value; }
        }

        #endregion

        #region Assign Master context

        /// <summary>
        /// Handle of the master named by the last SetContext call, or null when that master has no
        /// cached id, no handle, or only a handle still in the Unassigned group.
        /// </summary>
        [MenuProperty("Context", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<Weltezo.Titan.Controllers.Handles.Handle> masterContext = new MenuProperty<Weltezo.Titan.Controllers.Handles.Handle>(null);
        public Weltezo.Titan.Controllers.Handles.Handle MasterContext
        {
            get { return masterContext.Value; }
            set { masterContext.Value = value; }
        }

        #endregion

        #region Master Name

        [MenuProperty("ContextString", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<string> contextName = new MenuProperty<string>(null);
        public string ContextString
        {
            get { return contextName.Value; }
            set { contextName.Value = value; }
        }

        #endregion

        #region Master Description

        [MenuProperty("ContextDescription", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<string> contextDescription = new MenuProperty<string>(String.Empty);
        public string ContextDescription
        {
            get
            {
                return contextDescription.Value;
            }
            set { contextDescription.Value = value; }
        }

        /// <summary>
        /// Resolves a master name string into menu context. The TryParse result is ignored, so the
        /// lookup and description use whatever value it leaves in contextMaster. Only the cache is
        /// consulted, so a master never seen before gives a null context without a server call.
        /// </summary>
        [MenuAction("SetContext", converter: typeof(StringHandler))]
        public void SetContext(string context)
        {
            AcwMaster contextMaster = default(AcwMaster);
            AcwMaster.TryParse(context, out contextMaster);

            int masterId;
            if (this.MasterTypeToMasterIdMap.TryGetValue(contextMaster, out masterId)) // if we already know the MasterType to MasterId mapping (i.e. if a handle exists)
            {
                Weltezo.Titan.Controllers.Handles.Custom.MasterHandle handle = GetMasterHandle(masterId);

                // A handle parked in the Unassigned group, as GetMasterHandle creates them, does
                // not count as placed, so the context is cleared.
                if (handle != null && handle.Group != "Unassigned")
                {
                    this.MasterContext = handle;
                }
                else
                {
                    this.MasterContext = null;
                }
            }
            else
            {
                this.MasterContext = null;
            }
            // The string and description are updated in every case, including when MasterContext
            // was cleared.
            this.ContextString = context;
            this.ContextDescription = contextMaster.GetDescription();
        }

        /// <summary>
        /// Places the master named by masterType on the vacant slot described by handle. An
        /// existing handle is moved there; otherwise a handle of the class matching the type is
        /// created, assigned on the server, claimed, transparent-locked and its id cached.
        /// AssignSucceeded fires only when the target group is allowed; an occupied target sets
        /// ErrorState, while an unparsable type or a disallowed group returns without any signal.
        /// </summary>
        [MenuAction("AssignMaster", "Assign Master")]
        public void AssignMaster(string masterType, Handles.Handle handle)
        {
            AcwMaster type = default(AcwMaster);
            // Script token shared by the move or claim below; the server assignment itself uses a
            // separate plain token.
            AcwTransactionToken transaction = this.Session.CreateScriptToken(null);

            // check that the handle is available to use for this master
            if (this.handleController.Vacant(handle))
            {
                // attempts to parse the string as an AcwMaster
                if (AcwMaster.TryParse(masterType, out type))
                {
                    // This lookup may itself fetch the master from the server and create an
                    // Unassigned handle, in which case the branch below moves that handle instead
                    // of building a new one.
                    Weltezo.Titan.Controllers.Handles.Custom.MasterHandle masterHandle = GetMasterHandle(type);

                    if (masterHandle != null)
                    {
                        // check that the head is allowed in the desired location (not based on location)
                        if (this.handleController.IsAllowedGroup(masterHandle, handle.Group))
                        {
                            // Move the master to the desired location
                            this.Move(transaction, masterHandle, handle.Group, handle.Page, handle.Index, false);
                            Provider.FireEvent("Masters.AssignSucceeded");
                            return;
                        }

                    }
                    else // if GetMasterHandle fails (masterHandle is null)
                    {
                        // Reached when GetMasterHandle found no handle (no server record or a
                        // communication error), so the id comes straight from GetMasterId for the
                        // parsed type and index.
                        int masterId = this.TitanMasters.GetMasterId(type.Type, type.Index);
                        // Size, speed, shutter and 8- and 16-bit masters get
                        // ScaleableMasterHandle, the class TapTempo and SetSpeed act on; AB
                        // masters get ABMasterHandle; every other type gets MasterHandle.
                        // GetMasterHandle uses the same mapping.
                        switch (type.Type)
                        {
                            case AcwMasterType.SizeMaster:
                            case AcwMasterType.speedMaster:
                            case AcwMasterType.shutterMaster:
                            case AcwMasterType.eightBitMaster:
                            case AcwMasterType.sixteenBitMaster:
                                masterHandle = new ScaleableMasterHandle(handle.Group, handle.Page, handle.Index, type, masterId);
                                break;
                            case AcwMasterType.ABMaster:
                                masterHandle = new ABMasterHandle(handle.Group, handle.Page, handle.Index, type, masterId);
                                break;
                            default:
                                masterHandle = new MasterHandle(handle.Group, handle.Page, handle.Index, type, masterId);
                                break;
                        }

                        // check that the head is allowed in the desired location (not based on location)
                        if (masterHandle != null && this.handleController.IsAllowedGroup(masterHandle, handle.Group))
                        {
                            // Assign the master in Titan
                            this.TitanMasters.AssignMaster(this.Session.CreateToken(null), masterHandle.MasterId);

                            // Claim the master handle
                            this.handleController.ClaimHandle(transaction, masterHandle);
                            // Lock state is set only on this creation path, not when an existing
                            // handle is moved above.
                            masterHandle.LockState = Weltezo.Titan.Controllers.Handles.HandleGroup.LockStates.TransparentLocked;
                            // Caches the type-to-id pair so SetContext sees the master as known
                            // and GetMasterIdFromMasterType skips the server lookup.
                            this.MasterTypeToMasterIdMap[masterHandle.Master] = masterHandle.MasterId;
                            Provider.FireEvent("Masters.AssignSucceeded");
                            return;
                        }

                    }
                }

            }
            else
            {
                this.ErrorState = true;
            }

        }

        /// <summary>
        /// Creates a layer master as a patched fixture, not a server master: the fixture is patched
        /// on the MSEx output sink with a DmxAssignment built from the layer number, given a
        /// legend, and the given handle is claimed for it through the fixture controller. The patch
        /// uses its own named token, while the legend and the claim share the script token.
        /// </summary>
        [MenuAction("Effects.AssignLayerMaster", "Assign Layer Master")]
        public void AssignEffectLayerMaster(int layer, Handles.Handle handle)
        {
            if (this.handleController.Vacant(handle))
            {
                var assignment = new DmxAssignment(layer, 0);
                assignment.Output = ControlOutputSink.MSEx;

                AcwTransactionToken transaction = this.Session.CreateScriptToken(null);

                // Create the master
                int titanId = this.TitanFixtures.PatchFixture(this.Session.CreateToken("Create Pixel Mapper Layer Master"), "Weltezo", "Pixel Mapper Layer", "Layer", assignment, AcwUserNumber.Empty);
                // Legends are one-based: layer 0 becomes FX Layer 1, layer 3 becomes FX Layer 4.
                this.TitanFixtures.SetFixtureLegend(transaction, titanId, $"FX Layer {layer + 1}");

                // Claim the fixture handle
                this.fixtureController.ClaimHandle(titanId, new HandleReference(handle), transaction);

                Provider.FireEvent("Masters.AssignSucceeded");
                return;
            }

            this.ErrorState = true;
        }

        /// <summary>
        /// Follows the same vacancy check, patch-then-claim order and ErrorState handling as
        /// AssignEffectLayerMaster, using the output sink and fixture type named in these calls and
        /// no legend step.
        /// </summary>
        [MenuAction("Winamp.Assign", "Assign Winamp")]
        public void AssignWinamp(Handles.Handle handle)
        {
            if (this.handleController.Vacant(handle))
            {
                var assignment = new DmxAssignment(0, ControlOutputSink.Winamp);

                AcwTransactionToken transaction = this.Session.CreateScriptToken(null);

                // Create the fixture
                int titanId = this.TitanFixtures.PatchFixture(this.Session.CreateToken("Create Winamp fixture"), "Nullsoft", "Winamp", "Full", assignment, AcwUserNumber.Empty);

                // Claim the fixture handle
                this.fixtureController.ClaimHandle(titanId, new HandleReference(handle), transaction);

                Provider.FireEvent("Masters.AssignSucceeded");
                return;
            }

            this.ErrorState = true;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Releases all masters on the server, then leaves AB mode discarding changes, the same
        /// step ResetMaster takes for an AB handle.
        /// </summary>
        [MenuAction("ResetAllMasters", "Release All Masters")]
        public void ResetAllMasters()
        {
            this.TitanMasters.ResetAllMasters(this.Session.CreateToken(null));

            ExitDiscardABMode();
        }

        /// <summary>
        /// ABMasterHandle derives from MasterHandle (AssignMaster stores one in a MasterHandle
        /// variable), so the AB test has to come first or an AB handle would only get a level
        /// reset. Handles of other types are ignored.
        /// </summary>
        [MenuAction("ResetMaster", "Release Master")]
        public void ResetMaster(Handles.Handle handle)
        {
            if (handle is ABMasterHandle)
            {
                // Reset AB master (and release all changes)
                ExitDiscardABMode();
            }
            else if (handle is MasterHandle)
            {
                // set fader to zero, and zero the edge sync (speed masters)
                MasterHandle titanMaster = handle as MasterHandle;
                this.TitanMasters.ResetMasterLevel(this.Session.CreateToken(null), titanMaster.MasterId);
            }
        }

        /// <summary>
        /// Acts only on speed masters and releases the SpeedMultiplier property held under this
        /// session's client id; other handles and master types are ignored.
        /// </summary>
        [MenuAction("ResetSpeedMultiplier")]
        public void ResetSpeedMultiplier(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                if (titanMasterHandle.Master.Type == AcwMasterType.speedMaster)
                {
                    // speed multi properties are now only set when speed sources etc.... so reset them ourselves....
                    this.TitanMasters.ReleaseSpeedMasterProperty(this.Session.ClientId, titanMasterHandle.MasterId, "SpeedMultiplier");
                }
            }
        }

        #endregion

        #region Assigned/Temp masters

        public bool IsGrandMasterIntensityCriticallyLow
        {
            get { return this.isGrandMasterIntensityCriticallyLow.Value; }
            set { this.isGrandMasterIntensityCriticallyLow.Value = value; }
        }

        public bool IsDeskBlackedOut
        {
            get { return this.isDeskBlackOut.Value; }
            set { this.isDeskBlackOut.Value = value; }
        }

        const float criticalLowGrandMasterOutput = 0.0f;

        [MenuProperty("IsGrandMasterIntensityCriticallyLow", broadcast: false, visibility: MenuAPIVisibility.none)]
        private readonly MenuProperty<bool> isGrandMasterIntensityCriticallyLow = new MenuProperty<bool>(false);

        [MenuProperty("IsDeskBlackedOut", broadcast: false, visibility: MenuAPIVisibility.none)]
        private readonly MenuProperty<bool> isDeskBlackOut = new MenuProperty<bool>(false);

        [MenuProperty("GrandMasterOutputLevel", broadcast: false, visibility: MenuAPIVisibility.none)]
        private readonly MenuProperty<float> grandMasterOutputLevel = new MenuProperty<float>(0.0F);
        /// <summary>
        /// Zero and negative values are stored as 0 and raise the critically-low flag; any positive
        /// value clears it. Example: -0.2 is stored as 0 with the flag set, and 0.01 is stored
        /// unchanged with the flag cleared.
        /// </summary>
        public float GrandMasterOutputLevel
        {
            get { return this.grandMasterOutputLevel.Value; }
            set
            {
                if (value <= 0.0f)
                {
                    this.grandMasterOutputLevel.Value = 0f;
                    this.IsGrandMasterIntensityCriticallyLow = true;
                }
                else
                {
                    this.IsGrandMasterIntensityCriticallyLow = false;
                    this.grandMasterOutputLevel.Value = value;
                }
            }
        }

        /// <summary>
        /// Records the blackout state, drives the grand master's flash-out with active equal to
        /// that state, then recomputes output so it reads 0 while blacked out. Looking up the grand
        /// master may create its handle on first use. Flash-out with active true is the same call
        /// DeadBlackOut makes for a single master.
        /// </summary>
        [MenuAction("BlackOutDesk", "DBO")]
        public void BlackOutDesk(bool deskBlackOutState)
        {
            this.IsDeskBlackedOut = deskBlackOutState;
            this.TitanMasters.FlashMaster(this.GetMasterHandle(AcwMaster.GrandMaster).TitanId, flashIn: false, active: deskBlackOutState, clientId: this.Session.ClientId);
            this.RefreshGrandMasterOutput();
        }

        // Control generic masters
        [MenuAction("SetMasterLevel", "Set Master Level")]
        [Obsolete("Use SetMaster instead")]
        public void SetMasterFaderLevel(string group, int index, LevelAdjust value, float accuracy, bool initialise)
        {
            // The accuracy and initialise arguments are not used; only group and index pick the
            // handle passed on.
            this.SetMasterFaderLevel(this.handleController.GetHandle(group, index), value);
        }

        [MenuAction("SetMaster", "Set Master Level")]
        public void SetMasterFaderLevel(Handles.Handle handle, LevelAdjust value)
        {
            // Handles that are not masters are ignored.
            var masterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (masterHandle != null)
            {
                this.SetMasterFaderLevel(masterHandle, value);
            }
        }

        /// <summary>
        /// Resolves the master by type, which may query the server and create an Unassigned handle;
        /// if no handle comes back the private overload does nothing.
        /// </summary>
        public void SetMasterFaderLevel(AcwMaster acwMaster, LevelAdjust level)
        {
            SetMasterFaderLevel(GetMasterHandle(acwMaster), level);
        }

        /// <summary>
        /// The preset, playback, flash, swop, grand master, AB, nudge and speed actions all funnel
        /// here. It throws when the session has no masters client, skips null or disabled handles
        /// and handles without info, and otherwise sends the level either as a speed multiplier
        /// (when the info says the multiplier is on the fader) or as a plain level tagged with this
        /// client and the handle's entity id.
        /// </summary>
        private void SetMasterFaderLevel(Weltezo.Titan.Controllers.Handles.Custom.MasterHandle handle, LevelAdjust level)
        {
            if (this.TitanMasters == null)
            {
                throw new TitanNotConnectedException("Masters");
            }

            // A null handle counts as disabled; OnMasterABModeChange disables AB handles while
            // another client's change has the Storing bit clear.
            if (handle?.Disabled ?? true)
            {
                // Ignore disabled/unassigned masters.
                return;
            }

            var masterInformation = handle.Info;
            if (masterInformation != null)
            {
                if (masterInformation.SpeedMultiplierOnFader)
                {
                    // change the speed multiplier for speed masters set to be on speed only. These masters have level locked to scaling
                    this.TitanMasters.SetSpeedMultiplier(handle.MasterId, level, this.Session.ClientId);
                }
                else
                {
                    this.TitanMasters.SetMasterLevel(new AcwClientId(this.Session.ClientId, handle.EntityId), handle.MasterId, level);
                }
            }
        }

        [MenuAction("SetSpeed", "Set Speed Master Level")]
        public void SetSpeed(Handles.Handle handle, float value)
        {
            // Only ScaleableMasterHandle instances are handled; other handles are ignored.
            var scaleHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.ScaleableMasterHandle;
            if (scaleHandle != null)
            {
                LevelAdjust delta;
                // For a speed master the value passes through unchanged and SetMasterFaderLevel
                // decides whether it is a multiplier or a level.
                if (scaleHandle.Master.Type == AcwMasterType.speedMaster)
                {
                    delta = LevelAdjust.Absolute(value); // Speed multiplier is absolute

                }
                else
                {
                    // Example: a value of 50 is sent as Absolute(0.5).
                    delta = LevelAdjust.Absolute(value / 100); // Speed percentage is relative; for some reason.
                }
                this.SetMasterFaderLevel(scaleHandle, delta);
            }
        }

        /// <summary>
        /// Sets an absolute BPM on a rate master under this client's id; it is also the callback
        /// TapTempo registers for rate masters.
        /// </summary>
        public void SetRateMasterBPM(int masterId, float bpm)
        {
            this.TitanMasters.SetRateMasterBPM(this.Session.ClientId, masterId, LevelAdjust.Absolute(bpm));
        }

        /// <summary>
        /// Sends the previous (possibly null) and new fader positions as a LevelMatch adjustment;
        /// nothing is sent while GrandMasterEnabled is false.
        /// </summary>
        [MenuAction("SetGrandMasterFaderLevel", "Set Grand Master Level")]
        public virtual void SetGrandMasterFaderLevel(float? oldValue, float value)
        {
            if (this.GrandMasterEnabled)
            {
                this.SetMasterFaderLevel(AcwMaster.GrandMaster, LevelAdjust.LevelMatch(oldValue, value));
            }
        }

        /// <summary>
        /// Output is 0 while blacked out; otherwise the grand master's fader level, or 0 when its
        /// handle or info is missing. Example: fader at 0.8 without blackout gives 0.8; with
        /// blackout it gives 0 and the setter flags the level as critically low.
        /// </summary>
        public void RefreshGrandMasterOutput()
        {
            this.GrandMasterOutputLevel = this.IsDeskBlackedOut ? 0 :
                                                                  this.GetMasterHandle(AcwMaster.GrandMaster)?.Info?.FaderLevel ?? 0;
        }

        /// <summary>
        /// Sends the move, then records the value as both the sent level and the fader position,
        /// which is the value Restore returns to after a flash or swop. With initalise set it also
        /// fires the property-changed events for Masters.PlaybackLevel.
        /// </summary>
        [MenuAction("PlaybackLevel", "Set Playback Master Level")]
        public virtual void PlaybackLevel(float? oldValue, float value, bool initalise)
        {
            this.SetMasterFaderLevel(AcwMaster.PlaybackMaster, LevelAdjust.LevelMatch(oldValue, value));
            Provider.SetProperty("Masters.PlaybackLevel", value);
            Provider.SetProperty("Masters.PlaybackFaderLevel", value);

            if (initalise)
            {
                Provider.FirePropertyChangedEvents("Masters.PlaybackLevel");
            }
        }

        /// <summary>
        /// Jumps the playback master to the current Flash fader value as an absolute level.
        /// Example: Flash at 1.0 and playback fader at 0.4 sends 1.0, and a later Restore sends 0.4
        /// back.
        /// </summary>
        [MenuAction("PlaybackFlash", "Flash Playback Master")]
        public void PlaybackFlash()
        {
            float newLevel = Provider.GetPropertyFloat("Masters.FlashLevel");

            this.SetMasterFaderLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(newLevel));

            // Flash is temporary, so don't set the fader level
            Provider.SetProperty("Masters.PlaybackLevel", newLevel);
        }

        /// <summary>
        /// Playback takes the Swop fader value and preset is forced to 0; only the two sent-level
        /// properties change, so Restore can still use the fader positions. Example: Swop at 0.7
        /// gives playback 0.7 and preset 0.
        /// </summary>
        [MenuAction("PlaybackSwop", "Swop Playback Master")]
        public void PlaybackSwop()
        {
            float newLevel = Provider.GetPropertyFloat("Masters.SwopLevel");

            this.SetMasterFaderLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(newLevel));

            Provider.SetProperty("Masters.PlaybackLevel", newLevel);

            this.SetMasterFaderLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(0));

            Provider.SetProperty("Masters.PresetLevel", 0);
        }

        /// <summary>
        /// Mirror of PlaybackLevel for the preset master.
        /// </summary>
        [MenuAction("PresetLevel", "Set Master Level")]
        public virtual void PresetLevel(float? oldValue, float value, bool initalise)
        {
            this.SetMasterFaderLevel(AcwMaster.PresetMaster, LevelAdjust.LevelMatch(oldValue, value));
            Provider.SetProperty("Masters.PresetLevel", value);
            Provider.SetProperty("Masters.PresetFaderLevel", value);

            if (initalise)
            {
                Provider.FirePropertyChangedEvents("Masters.PresetLevel");
            }

        }

        /// <summary>
        /// Mirror of PlaybackFlash: the preset master jumps to the Flash fader value and only
        /// PresetLevel records it.
        /// </summary>
        [MenuAction("PresetFlash", "Flash Preset Master")]
        public void PresetFlash()
        {
            float newLevel = Provider.GetPropertyFloat("Masters.FlashLevel");

            this.SetMasterFaderLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(newLevel));
            // Flash is temporary, so don't set the fader level
            Provider.SetProperty("Masters.PresetLevel", newLevel);

        }

        /// <summary>
        /// Mirror of PlaybackSwop: preset takes the Swop value and playback is forced to 0.
        /// </summary>
        [MenuAction("PresetSwop", "Swop Preset Master")]
        public void PresetSwop()
        {
            float newLevel = Provider.GetPropertyFloat("Masters.SwopLevel");

            this.SetMasterFaderLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(newLevel));

            Provider.SetProperty("Masters.PresetLevel", newLevel);

            this.SetMasterFaderLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(0));

            Provider.SetProperty("Masters.PlaybackLevel", 0);
        }

        /// <summary>
        /// Undoes flash and swop by resending the stored fader positions of preset and then
        /// playback as absolute levels, copying them back into the sent-level properties, and then
        /// recomputing grand master output.
        /// </summary>
        [MenuAction("Restore", "Release Master Flash")]
        public void Restore()
        {
            float newLevel;

            newLevel = Provider.GetPropertyFloat("Masters.PresetFaderLevel");
            this.SetMasterFaderLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(newLevel));
            Provider.SetProperty("Masters.PresetLevel", newLevel);

            newLevel = Provider.GetPropertyFloat("Masters.PlaybackFaderLevel");
            this.SetMasterFaderLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(newLevel));
            Provider.SetProperty("Masters.PlaybackLevel", newLevel);

            this.RefreshGrandMasterOutput();
        }

        /// <summary>
        /// Moves the dedicated flash master and stores the value that PlaybackFlash and PresetFlash
        /// later read.
        /// </summary>
        [MenuAction("FlashLevel", "Flash Master")]
        public virtual void FlashLevel(float? oldValue, float newValue)
        {
            this.SetMasterFaderLevel(AcwMaster.FlashMaster, LevelAdjust.LevelMatch(oldValue, newValue));
            Provider.SetProperty("Masters.FlashLevel", newValue);
        }

        /// <summary>
        /// Moves the dedicated swop master and stores the value that PlaybackSwop and PresetSwop
        /// later read.
        /// </summary>
        [MenuAction("SwopLevel", "Swop Master")]
        public virtual void SwopLevel(float? oldValue, float newValue)
        {
            this.SetMasterFaderLevel(AcwMaster.SwopMaster, LevelAdjust.LevelMatch(oldValue, newValue));
            Provider.SetProperty("Masters.SwopLevel", newValue);
        }

        /// <summary>
        /// Speed masters only. The multiplier is read from the cached info rather than the server,
        /// so it doubles or halves the last received value. Example: 1.5 becomes 3.0 when doubling
        /// and 0.75 when halving; 0 stays 0.
        /// </summary>
        [MenuAction("DoubleOrHalfSpeedMultiplier")]
        public void DoubleOrHalfSpeedMultiplier(Handles.Handle handle, bool doubling)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                if (titanMasterHandle.Master.Type == AcwMasterType.speedMaster)
                {
                    var currentSpeedMultiplier = titanMasterHandle.Info.SpeedMultiplier;
                    if (doubling)
                        currentSpeedMultiplier *= 2;
                    else
                        currentSpeedMultiplier /= 2;


                    var delta = LevelAdjust.Absolute((float)currentSpeedMultiplier);
                    this.TitanMasters.SetSpeedMultiplier(titanMasterHandle.MasterId, delta, this.Session.ClientId);
                }
            }
        }

        /// <summary>
        /// Sets the multiplier to absolute 0, whereas ResetSpeedMultiplier releases the property
        /// instead.
        /// </summary>
        [MenuAction("ZeroSpeedMultiplier")]
        public void ZeroSpeedMultiplier(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                if (titanMasterHandle.Master.Type == AcwMasterType.speedMaster)
                {
                    var delta = LevelAdjust.Absolute(0f);
                    this.TitanMasters.SetSpeedMultiplier(titanMasterHandle.MasterId, delta, this.Session.ClientId);
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Reads the global setting on each access; IsAllowedGroup splits it into a list.
        /// </summary>
        private string AllowedHandleGroups
        {
            get { return this.Provider.GetPropertyString("Global.MasterHandleGroups"); }
        }

        #region Handle Functions

        /// <summary>
        /// The flash actions address the master by TitanId, while level actions use MasterId. Flash
        /// turns flash-in on; other handle types are ignored.
        /// </summary>
        [MenuAction("Flash", "Flash Master")]
        public void Flash(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                this.TitanMasters.FlashMaster(titanMasterHandle.TitanId, flashIn: true, active: true, clientId: this.Session.ClientId);
            }
        }

        [MenuAction("ClearFlash", converter: typeof(ItemHandleHandler))]
        public void ClearFlash(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                this.TitanMasters.FlashMaster(titanMasterHandle.TitanId, flashIn: true, active: false, clientId: this.Session.ClientId);
                // Both flash-in and flash-out are turned off, so one action ends a flash and a
                // dead blackout on the same master.
                this.TitanMasters.FlashMaster(titanMasterHandle.TitanId, flashIn: false, active: false, this.Session.ClientId);
            }
        }

        [MenuAction("DeadBlackOut", converter: typeof(ItemHandleHandler))]
        public void DeadBlackOut(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {

                // Flash-out with active true; ClearFlash is the action that turns it off again.
                this.TitanMasters.FlashMaster(titanMasterHandle.TitanId, flashIn: false, active: true, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Toggles on the cached level: any level above 0 sends Absolute(0), otherwise Absolute(1).
        /// Example: a level of 0.3 sends 0, a level of 0 sends 1. The call goes straight to the
        /// server rather than through SetMasterFaderLevel.
        /// </summary>
        [MenuAction("Latch", "Latch Master")]
        public void Latch(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                this.TitanMasters.SetMasterLevel(this.Session.ClientId, titanMasterHandle.MasterId, LevelAdjust.Absolute(titanMasterHandle.Info.Level > 0 ? 0 : 1, true));
            }
        }

        /// <summary>
        /// The first tap on a master creates its buffer entry, seeded with its current BPM (rate
        /// masters) or level (speed masters) and a callback that sends the computed tempo; every
        /// tap then adds the timestamp. Other master types are never added to the buffer.
        /// </summary>
        [MenuAction("TapTempo", "Tap Tempo")]
        public void TapTempo(Handles.Handle handle, DateTime panelTimeStamp)
        {
            Weltezo.Titan.Controllers.Handles.Custom.ScaleableMasterHandle rateHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.ScaleableMasterHandle;
            if (rateHandle != null)
            {
                if (!this.tapBuffer.Contains(rateHandle.MasterId))
                {
                    switch (rateHandle.Master.Type)
                    {
                        case AcwMasterType.RateMaster:
                        case AcwMasterType.rateTapOnlyMaster:
                            this.tapBuffer.Add(rateHandle.MasterId, rateHandle.Info.RateBPM, (id, bpm, time) =>
                            {
                                this.SetRateMasterBPM(id, (float)bpm);
                            });
                            break;
                        case AcwMasterType.speedMaster:
                            this.tapBuffer.Add(rateHandle.MasterId, rateHandle.Info.Level, (id, bpm, time) =>
                            {
                                // The callback converts the buffer's time value into a new
                                // DateTime through its ticks before syncing.
                                this.SetAndSyncMaster(rateHandle.MasterId, bpm, new DateTime(time.Ticks));
                            });
                            break;
                    }
                }

                // The panel's local timestamp is converted to server time before buffering, and
                // the speed-master callback passes a time on to SetAndSyncMaster.
                this.tapBuffer.Tap(rateHandle.MasterId, this.Session.ConvertLocalTimeToServerTime(panelTimeStamp));
            }
        }

        /// <summary>
        /// Keyed by master id; created in the constructor, cleared by Reset, and disposed and set
        /// to null by Dispose.
        /// </summary>
        TapBufferDictionary<int> tapBuffer = null;

        /// <summary>
        /// Distributed flag, on by default, passed to the server with every SetAndSyncMaster call.
        /// </summary>
        [MenuProperty("CompensateTappedTempo", broadcast: false)]
        private readonly DistributedProperty<bool> compensateTappedTempoProperty = new DistributedProperty<bool>(true);
        public bool CompensateTappedTempo
        {
            get
            {
                return this.compensateTappedTempoProperty.Value;
            }
            set
            {
                this.compensateTappedTempoProperty.Value = value;
            }
        }

        private void SetAndSyncMaster(int masterId, double bpm, DateTime time)
        {
            this.TitanMasters.SetAndSyncMaster(this.Session.ClientId, masterId, bpm, time, this.CompensateTappedTempo, AcwOverride.NotOverriding);
        }

        /// <summary>
        /// Resolves the id through the type cache, which asks the server the first time a master
        /// type is seen.
        /// </summary>
        public void SetAndSyncMaster(AcwMaster master, double bpm, DateTime time)
        {
            this.SetAndSyncMaster(this.GetMasterIdFromMasterType(master), bpm, time);
        }

        /// <summary>
        /// Set only by ConnectHandle; ConnectedMasterInformation and ConnectedMasterId read it to
        /// return null or 0 while disconnected.
        /// </summary>
        [MenuProperty("IsMasterConnected", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<bool> isMasterConnected = new MenuProperty<bool>(false);
        public bool IsMasterConnected
        {
            get { return this.isMasterConnected.Value; }
            set { this.isMasterConnected.Value = value; }
        }

        /// <summary>
        /// The master steered by the wheel and nudge actions; changed only through ConnectHandle.
        /// </summary>
        private Weltezo.Titan.Controllers.Handles.Custom.MasterHandle connectedHandle;
        public Weltezo.Titan.Controllers.Handles.Custom.MasterHandle ConnectedHandle
        {
            get { return this.connectedHandle; }
        }

        /// <summary>
        /// Passing the already connected handle returns early, so repeated found and connected
        /// events do not resubscribe. IsMasterConnected is set before the info and before firing
        /// ConnectedMasterUpdated, so listeners reading ConnectedMasterInformation through its
        /// getter see the new master rather than null.
        /// </summary>
        protected void ConnectHandle(Weltezo.Titan.Controllers.Handles.Custom.MasterHandle handle)
        {
            if (this.connectedHandle == handle)
                return;

            this.connectedHandle = handle;

            if (handle == null)
            {
                this.IsMasterConnected = false;
                this.ConnectedMasterInformation = null;
            }
            else
            {
                this.IsMasterConnected = true;

                this.ConnectedMasterInformation = this.connectedHandle.Info;
                this.OnConnectedMasterUpdated(this, null);
            }
        }

        private MastersStateInfo connectedMasterInformation;
        /// <summary>
        /// The setter moves the LevelChanged and Updated subscriptions from the old info to the new
        /// one, so changes of the connected master re-raise as ConnectedMasterUpdated. The getter
        /// hides the stored info while disconnected.
        /// </summary>
        public MastersStateInfo ConnectedMasterInformation
        {
            get
            {
                if (!this.IsMasterConnected)
                {
                    return null;
                }
                else
                {
                    return this.connectedMasterInformation;
                }
            }
            set
            {
                if (this.connectedMasterInformation != value)
                {
                    if (this.connectedMasterInformation != null)
                    {
                        this.connectedMasterInformation.LevelChanged -= this.OnConnectedMasterUpdated;
                        this.connectedMasterInformation.Updated -= this.OnConnectedMasterUpdated;
                    }

                    this.connectedMasterInformation = value;

                    if (this.connectedMasterInformation != null)
                    {
                        this.connectedMasterInformation.LevelChanged += this.OnConnectedMasterUpdated;
                        this.connectedMasterInformation.Updated += this.OnConnectedMasterUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Raised for the connected master's level and info changes, once on connect, and on each
        /// edge-sync change; the sender is either this controller or the info object.
        /// </summary>
        public event EventHandler ConnectedMasterUpdated;

        private void OnConnectedMasterUpdated(object sender, EventArgs e)
        {
            if (this.ConnectedMasterUpdated != null)
                this.ConnectedMasterUpdated(sender, e);
        }

        /// <summary>
        /// None while disconnected; otherwise the type from the connected master's info, which
        /// every wheel action checks first.
        /// </summary>
        public AcwMasterType ConnectedMasterType
        {
            get
            {
                if (!this.IsMasterConnected)
                    return AcwMasterType.None;

                return this.ConnectedMasterInformation.Type;
            }
        }

        /// <summary>
        /// True only for speedMaster; rate masters do not count.
        /// </summary>
        [MenuAction("IsConnectedMasterBPM")]
        public bool IsConnectedMasterBPM()
        {
            return this.ConnectedMasterType == AcwMasterType.speedMaster;
        }

        /// <summary>
        /// Returns 0 while disconnected; Delete compares handle ids against this value.
        /// </summary>
        public int ConnectedMasterId
        {
            get
            {
                if (!this.IsMasterConnected)
                {
                    return 0;
                }
                else
                {
                    return this.ConnectedMasterInformation.MasterId;
                }
            }
        }

        /// <summary>
        /// Only speed, intensity and size masters expose a level here: for other types the getter
        /// returns 0 and the setter does nothing. The setter sends an absolute level only when it
        /// differs from the cached level, so compound updates such as += and *= compute from the
        /// cached value.
        /// </summary>
        public float ConnectedMasterLevel
        {
            get
            {
                if (!this.ConnectedMasterType.IsTypeOfSpeedMaster() &&
                    !this.ConnectedMasterType.IsTypeOfIntensityMaster() &&
                    !this.ConnectedMasterType.IsTypeOfSizeMaster())
                {
                    return 0;
                }
                else
                {
                    return this.ConnectedMasterInformation.Level;
                }
            }
            private set
            {
                if (this.ConnectedMasterType.IsTypeOfSpeedMaster() ||
                    this.ConnectedMasterType.IsTypeOfIntensityMaster() ||
                    this.ConnectedMasterType.IsTypeOfSizeMaster())
                {
                    if (this.ConnectedMasterInformation.Level != value)
                    {
                        this.TitanMasters.SetMasterLevel(this.Session.ClientId, this.ConnectedMasterId, LevelAdjust.Absolute(value, false));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a relative step to the connected master's level on the server, skipping non-level
        /// master types; unlike the setter it sends even when the step is 0.
        /// </summary>
        [MenuAction("IncrementConnectedMasterLevel")]
        public void IncrementConnectedMasterLevel(float level, float acceleration)
        {
            if (!this.ConnectedMasterType.IsTypeOfSpeedMaster() &&
                !this.ConnectedMasterType.IsTypeOfIntensityMaster() &&
                !this.ConnectedMasterType.IsTypeOfSizeMaster())
            {
                return;
            }

            // Example: level 0.1 at acceleration 540 becomes 0.1 × 1 × 2.5 = 0.25, and for a speed
            // master the next line turns it into 25.
            level *= (acceleration / 540) * 2.5f;

            if (this.IsConnectedMasterBPM())
                level *= 100;

            this.TitanMasters.SetMasterLevel(this.Session.ClientId, this.ConnectedMasterId, LevelAdjust.Delta(level, false));
        }

        /// <summary>
        /// Non-speed masters take a percentage that is divided by 100 (75 becomes 0.75); speed
        /// masters take the value unchanged. Going through the setter means an unchanged value is
        /// not sent.
        /// </summary>
        [MenuAction("SetConnectedMasterLevel")]
        public void SetConnectedMasterLevel(float level)
        {
            if (!this.ConnectedMasterType.IsTypeOfSpeedMaster() &&
                !this.ConnectedMasterType.IsTypeOfIntensityMaster() &&
                !this.ConnectedMasterType.IsTypeOfSizeMaster())
            {
                return;
            }

            if (!this.IsConnectedMasterBPM())
                level = level / 100;

            this.ConnectedMasterLevel = level;
        }

        /// <summary>
        /// Holds the latest edge-sync offset for a connected speed master; writes for other types
        /// are ignored. Each write queues a call on edgeSyncQueue keyed by master id; the queued
        /// call reads connectedEdgeSync when it runs, so it sends the value current at that moment,
        /// not the one at queue time, then sleeps 200 ms.
        /// </summary>
        public float ConnectedMasterEdgeSync
        {
            get
            {
                return this.connectedEdgeSync;
            }
            private set
            {
                if (this.ConnectedMasterType == AcwMasterType.speedMaster)
                {
                    this.connectedEdgeSync = value;

                    this.edgeSyncQueue.UniqueInvoke(this.ConnectedMasterId, new Action<int>(masterId =>
                    {
                        this.TitanMasters.AdjustMasterEdgeTime(this.Session.ClientId, masterId, this.connectedEdgeSync);
                        System.Threading.Thread.Sleep(200);
                    }), this.ConnectedMasterId);

                    // Allow the panel to know the value has temporarily changed
                    OnConnectedMasterUpdated(this, null);
                }
            }
        }
        /// <summary>
        /// Example: wheel delta 1 at acceleration 54 gives 1 × (54 / 54 × 250) = 250. The result
        /// replaces the current edge sync rather than adding to it, and the 200 ms timer later sets
        /// it back to 0.
        /// </summary>
        [MenuAction("IncrementConnectedMasterEdgeSync")]
        public void IncrementConnectedMasterEdgeSync(float wheelDelta, float acceleration)
        {
            if (this.ConnectedMasterType == AcwMasterType.speedMaster)
            {
                wheelDelta = wheelDelta * ((acceleration / 54) * 250);

                this.ConnectedMasterEdgeSync = wheelDelta;
                this.SetConnectedMasterEdgeTimeout();
            }
        }

        private float connectedEdgeSync;
        private InvokeQueue edgeSyncQueue = new InvokeQueue(true);
        /// <summary>
        /// One-shot timer shared by the edge-sync actions; null when no reset is pending.
        /// </summary>
        private System.Threading.Timer edgeTimer;

        /// <summary>
        /// Delays the edge-sync reset: the first call starts a one-shot 200 ms timer (period -1
        /// disables repeats) and later calls push its due time back by 200 ms. When it fires it
        /// sets the edge sync to 0, which queues a final edge-time call, then disposes itself and
        /// clears the field so the next wheel move starts a new timer.
        /// </summary>
        private void SetConnectedMasterEdgeTimeout()
        {
            if (this.edgeTimer == null)
            {
                this.edgeTimer = new Timer(obj =>
                {
                    this.ConnectedMasterEdgeSync = 0;

                    this.edgeTimer.Dispose();
                    this.edgeTimer = null;

                    return;
                }, null, 200, -1);
            }
            else
            {
                this.edgeTimer.Change(200, -1);
            }
        }

        /// <summary>
        /// Same as IncrementWheelParameter with ten times the step: 0.01 becomes 0.1.
        /// </summary>
        [MenuAction("IncrementWheelParameterFast", "Wheel Master {0}")]
        public void IncrementWheelParameterFast(int wheelIndex, float value)
        {
            this.IncrementWheelParameter(wheelIndex, value * 10);
        }

        /// <summary>
        /// Wheel 0 adjusts the level: the step is multiplied by 2.5, and by a further 100 for speed
        /// masters, then added to the cached level through the ConnectedMasterLevel setter, so 0.02
        /// becomes +0.05, or +5 on a speed master. Wheel 1 sets the edge sync to value × 2500 on
        /// speed masters only and restarts the reset timer; other indices do nothing.
        /// </summary>
        [MenuAction("IncrementWheelParameter", "Wheel Master {0}")]
        public void IncrementWheelParameter(int wheelIndex, float value)
        {
            if (!this.ConnectedMasterType.IsTypeOfSpeedMaster() &&
                !this.ConnectedMasterType.IsTypeOfIntensityMaster() &&
                !this.ConnectedMasterType.IsTypeOfSizeMaster())
            {
                return;
            }

            switch (wheelIndex)
            {
                case 0:
                    ActionScript.AnnotateContextDescription("Level");
                    value *= 2.5f;

                    if (this.IsConnectedMasterBPM())
                        value *= 100;

                    this.ConnectedMasterLevel += value;
                    break;
                case 1:
                    if (this.IsConnectedMasterBPM())
                    {
                        ActionScript.AnnotateContextDescription("Edge");
                        this.ConnectedMasterEdgeSync = value * 2500;
                        this.SetConnectedMasterEdgeTimeout();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only wheel 0 does anything: the cached level is doubled or halved through the setter, so
        /// a level of 0 stays 0 and nothing is sent.
        /// </summary>
        public void NudgeConnectedMasterWheelParameter(int wheelIndex, bool nudgeUp)
        {
            if (!this.ConnectedMasterType.IsTypeOfSpeedMaster() &&
                !this.ConnectedMasterType.IsTypeOfIntensityMaster() &&
                !this.ConnectedMasterType.IsTypeOfSizeMaster())
            {
                return;
            }

            switch (wheelIndex)
            {
                case 0:
                    if (nudgeUp)
                        this.ConnectedMasterLevel *= 2f;
                    else
                        this.ConnectedMasterLevel /= 2f;
                    break;
            }
        }

        /// <summary>
        /// No-op while disconnected; otherwise resets the connected master's level on the server
        /// with a fresh token.
        /// </summary>
        [MenuAction("ReleaseConnectedMaster", "Release Connected Master")]
        public void ReleaseConnectedMaster()
        {
            if (this.IsMasterConnected)
            {
                this.TitanMasters.ResetMasterLevel(this.Session.CreateToken(null), this.ConnectedMasterId);
            }
        }

        /// <summary>
        /// Releases the named speed-master property under this client's id; the name is passed on
        /// as given.
        /// </summary>
        [MenuAction("ReleaseConnectedMasterProperty", "Release Connected Master Property")]
        public void ReleaseConnectedMasterProperty(string propertyId)
        {
            if (this.IsMasterConnected)
            {
                this.TitanMasters.ReleaseSpeedMasterProperty(this.Session.ClientId, this.ConnectedMasterId, propertyId);
            }
        }

        [MenuAction("ConnectToMaster")]
        [Obsolete("Use ConnectedHandle.Connect instead")]
        public void ConnectToMaster(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMasterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMasterHandle != null)
            {
                // Delegates to the connected-handle controller rather than calling ConnectHandle
                // directly.
                this.ConnectedHandleCtrl.ConnectHandle(titanMasterHandle);
            }
        }

        [MenuAction("DisconnectMaster")]
        [Obsolete("Use ConnectedHandle.Disconnect instead")]
        public void DisconnectMaster()
        {
            this.ConnectedHandleCtrl.DisconnectCurrentHandle();
        }

        /// <summary>
        /// Moves the Selected highlight from the master of the previous programmer speed source to
        /// the new one. Undefined and MSEx_0__SourceAllValues mean no master, so nothing is
        /// deselected or selected for them. The source is converted to AcwMaster for the lookup,
        /// which may create an Unassigned handle.
        /// </summary>
        public void UpdateProgrammerSpeedSourceHighlight(AcwSpeedSource speedSource)
        {
            // this means unset
            if (ProgrammerSpeedSource != AcwSpeedSource.Undefined && ProgrammerSpeedSource != AcwSpeedSource.MSEx_0__SourceAllValues)
            {
                var masterHandle = GetMasterHandle((AcwMaster)ProgrammerSpeedSource);
                if (masterHandle != null)
                {
                    masterHandle.Selected = false;
                }
            }

            ProgrammerSpeedSource = speedSource;

            // this means unset
            if (ProgrammerSpeedSource != AcwSpeedSource.Undefined && ProgrammerSpeedSource != AcwSpeedSource.MSEx_0__SourceAllValues)
            {
                var masterHandle = GetMasterHandle((AcwMaster)ProgrammerSpeedSource);

                if (masterHandle != null)
                {
                    masterHandle.Selected = true;
                }
            }
        }

        /// <summary>
        /// Last speed source passed to UpdateProgrammerSpeedSourceHighlight; starts at the enum's
        /// default value.
        /// </summary>
        private AcwSpeedSource ProgrammerSpeedSource;


        /// <summary>
        /// Ordinary masters step by a delta of 0.05; masters whose speed multiplier is on the fader
        /// step by 1, which SetMasterFaderLevel sends as a multiplier change. Example: a level of
        /// 0.40 steps to 0.45.
        /// </summary>
        [MenuAction("NudgeUp", "Nudge Master", allowCaptions: true)]
        public void NudgeUp(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMaster = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMaster != null)
            {
                if (!titanMaster.Info.SpeedMultiplierOnFader)
                {
                    this.SetMasterFaderLevel(titanMaster, LevelAdjust.Delta(0.05f, true));
                }
                else
                {
                    this.SetMasterFaderLevel(titanMaster, LevelAdjust.Delta(1, false));
                }
            }
        }

        /// <summary>
        /// Mirror of NudgeUp with negative steps.
        /// </summary>
        [MenuAction("NudgeDown", "Nudge Master", allowCaptions: true)]
        public void NudgeDown(Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanMaster = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanMaster != null)
            {
                if (!titanMaster.Info.SpeedMultiplierOnFader)
                {
                    this.SetMasterFaderLevel(titanMaster, LevelAdjust.Delta(-0.05f, true));
                }
                else
                {
                    this.SetMasterFaderLevel(titanMaster, LevelAdjust.Delta(-1, false));
                }
            }
        }

        // AB Master related settings - Note not exposed yet

        ActionParameter abMasterFaderOptionProperty;
        /// <summary>
        /// The provider lookup runs until it succeeds, after which the ActionParameter is cached in
        /// the field. While the property is not registered, AutoCommitAndInvert is returned and the
        /// lookup is retried on the next access.
        /// </summary>
        private ABMasterFaderOptions ABMasterFaderOption
        {
            get
            {
                if (this.abMasterFaderOptionProperty != null ||
                    this.Provider.TryGetProperty(ABMasterOptionsEditor.ABMasterFadeActionId, out this.abMasterFaderOptionProperty))
                {
                    return (ABMasterFaderOptions)this.abMasterFaderOptionProperty.Value;
                }

                return ABMasterFaderOptions.AutoCommitAndInvert;
            }
        }

        /// <summary>
        /// Auto-commits AB mode without a fade, staying in AB mode, when this client set the AB
        /// master's level exactly equal to its scale and the option includes AutoCommit; a level
        /// just short of scale, or one set by another client, does nothing. With
        /// AutoCommitAndInvert exactly, it also inverts the master on the server and stores the
        /// returned inverted flag on the handle.
        /// </summary>
        private void ProcessABMaster(MastersStateInfo masterInfo, Weltezo.Titan.Controllers.Handles.Custom.MasterHandle masterHandle, Acw.Titan.AcwClientId clientId)
        {
            if (clientId == this.Session.ClientId && masterInfo.Level == masterInfo.Scale && this.ABMasterFaderOption.HasFlag(ABMasterFaderOptions.AutoCommit))
            {
                this.Programmers.CommitABMode(AcwTimeSpan.NotUsed, false);

                if (this.ABMasterFaderOption == ABMasterFaderOptions.AutoCommitAndInvert)
                {
                    masterHandle.MasterLevelInverted = this.TitanMasters.InvertMaster(new AcwClientId(this.Session.ClientId, masterHandle.EntityId), masterInfo.MasterId);
                }
            }
        }

        /// <summary>
        /// Goes through SetMasterFaderLevel, so a disabled AB handle ignores the move.
        /// </summary>
        [MenuAction("SetABFaderLevel", "Set Master Level")]
        public void SetABFaderLevel(LevelAdjust level)
        {
            SetMasterFaderLevel(AcwMaster.ABMaster, level);
        }

        /// <summary>
        /// The AB mode actions below only delegate to the programmer controller; the AB handle's
        /// Active and Disabled flags are updated separately from server AB-change events in
        /// OnMasterABModeChange.
        /// </summary>
        [MenuAction("EnterABMode", "Enter AB Mode")]
        public void EnterABMode()
        {
            Programmers.EnterABMode();
        }

        [MenuAction("ExitDiscardABMode", "Exit AB Mode")]
        public void ExitDiscardABMode()
        {
            Programmers.ExitABMode();
        }

        // Commit and exit
        [MenuAction("Commit", "Commit AB Mode")]
        public void Commit(bool exitABMode)
        {
            // Passes AcwTimeSpan.NotUsed where CommitTimed passes the caller's fade time.
            Programmers.CommitABMode(AcwTimeSpan.NotUsed, exitABMode);
        }

        [MenuAction("CommitTimed", "Commit AB Mode")]
        public void CommitTimed(AcwTimeSpan fadeTime, bool exitABMode)
        {
            Programmers.CommitABMode(fadeTime, exitABMode);
        }

        [MenuAction("EnterExitDiscard", "Enter/Exit AB Mode")]
        public void EnterExitDiscard()
        {
            Programmers.EnterOrDiscardABMode();
        }

        [MenuAction("EnterCommitABMode", "Enter/Commit AB Mode")]
        public void EnterCommitABMode()
        {
            Programmers.EnterOrCommitABMode();
        }

        [MenuAction("PreloadABState", "Preload AB State")]
        public void PreloadABState(AcwTimeSpan preloadTime)
        {
            Programmers.PreloadABState(preloadTime);
        }

        [MenuAction("DiscardABMode", "Discard AB State")]
        public void DiscardABMode()
        {
            Programmers.DiscardABMode();
        }

        #endregion

        #region ITitanController Members

        private Titan.Controllers.Session.ITitanSession session;

        /// <summary>
        /// Moves the Connected and Disconnected subscriptions to the new session and pushes it to
        /// each child controller that is an ITitanController. There is no same-value check, but
        /// unsubscribing before subscribing keeps a repeated assignment from doubling the handlers.
        /// </summary>
        public Titan.Controllers.Session.ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                if (session != null)
                {
                    session.Connected -= new EventHandler(OnSessionConnected);
                    session.Disconnected -= new EventHandler(OnSessionDisconnected);
                }

                session = value;

                if (session != null)
                {
                    session.Connected += new EventHandler(OnSessionConnected);
                    session.Disconnected += new EventHandler(OnSessionDisconnected);
                }

                foreach (Controller child in this.childControllers)
                {
                    if (child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the six callback subscriptions from the old adaptor to the new one;
        /// OnSessionConnected sets it and OnSessionDisconnected clears it to null.
        /// </summary>
        protected Titan.Controllers.Session.TitanClientAdaptor<Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents, Weltezo.Acw.Titan.Clients.INotifyMasterEventsEvents> MasterEventsClient
        {
            get
            {
                return this.titanMasterEventsClient;
            }
            set
            {
                if (this.titanMasterEventsClient != value)
                {
                    if (this.titanMasterEventsClient != null)
                    {
                        this.titanMasterEventsClient.CallbackEvents.MasterLevelChanged -= MasterCallbackEvent_MasterLevelChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterLegendChanged -= MasterCallbackEvent_MasterLegendChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterReleased -= MasterCallbackEvent_MasterReleased;
                        this.titanMasterEventsClient.CallbackEvents.MasterPropertyChanged -= MasterCallbackEvent_MasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.SpeedMasterPropertyChanged -= MasterCallbackEvent_SpeedMasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterABModeChange -= MasterCallbackEvent_MasterABModeChange;
                    }

                    this.titanMasterEventsClient = value;

                    if (this.titanMasterEventsClient != null)
                    {
                        this.titanMasterEventsClient.CallbackEvents.MasterLevelChanged += MasterCallbackEvent_MasterLevelChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterLegendChanged += MasterCallbackEvent_MasterLegendChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterReleased += MasterCallbackEvent_MasterReleased;
                        this.titanMasterEventsClient.CallbackEvents.MasterPropertyChanged += MasterCallbackEvent_MasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.SpeedMasterPropertyChanged += MasterCallbackEvent_SpeedMasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterABModeChange += MasterCallbackEvent_MasterABModeChange;
                    }
                }
            }
        }

        /// <summary>
        /// The three adaptors are null until OnSessionConnected, and the TitanMasterEvents,
        /// TitanMasters and TitanFixtures getters return null while they are.
        /// </summary>
        private Titan.Controllers.Session.TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> titanMasterEventsClient;
        private Titan.Controllers.Session.TitanClientAdaptor<IIntensityMasters, INullInterface> titanMastersClient;

        private Titan.Controllers.Session.TitanClientAdaptor<IFixtures, INullInterface> titanFixturesClient;

        public virtual Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents TitanMasterEvents
        {
            get
            {
                if (this.MasterEventsClient != null)
                    return this.MasterEventsClient.Client;

                return null;
            }
        }

        public virtual Weltezo.Acw.Titan.IIntensityMasters TitanMasters
        {
            get
            {
                if (this.titanMastersClient != null)
                    return this.titanMastersClient.Client;

                return null;
            }
        }

        protected virtual Weltezo.Acw.Titan.IFixtures TitanFixtures
        {
            get
            {
                if (this.titanFixturesClient != null)
                    return this.titanFixturesClient.Client;

                return null;
            }
        }

        /// <summary>
        /// Fetches the fixtures and masters clients, then the events client with a setup callback
        /// and a teardown callback that unsubscribes everything for this client id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.titanFixturesClient = this.Session.GetClient<IFixtures>();
            this.titanMastersClient = this.Session.GetClient<IIntensityMasters>();

            // Note: If this client disconnects, it is reconnected (inc. the callbacks)
            this.MasterEventsClient = this.Session.GetClient<IMasterEvents, INotifyMasterEventsEvents>(
                client =>
                {
                    // The event frequency is passed as given; each subscription uses an allow-all
                    // filter and this session's client id.
                    client.EventFrequency = 3;

                    client.Subscribe(MasterEvents.MasterLevelChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                    client.Subscribe(MasterEvents.MasterLegendChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                    client.Subscribe(MasterEvents.MasterReleased, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                    client.Subscribe(MasterEvents.SpeedMasterPropertyChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                    client.Subscribe(MasterEvents.MasterABModeChange, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                },
            client => { client.UnSubscribeAll(this.Session.ClientId.ClientId); });
        }

        /// <summary>
        /// The events client is cleared first so its setter detaches the callbacks. Afterwards
        /// TitanMasters is null, and SetMasterFaderLevel throws TitanNotConnectedException until
        /// the next connect.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.MasterEventsClient = null;

            this.titanFixturesClient = null;
            this.titanMastersClient = null;
        }

        #endregion

        /// <summary>
        /// Legend, property and speed-property changes all refresh the whole info item for each
        /// listed master id through the base class's UpdateInfoItemAsync.
        /// </summary>
        private void MasterCallbackEvent_MasterLegendChanged(object sender, MasterLegendChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Id);
            }
        }

        /// <summary>
        /// Level changes carry the new level and the client that set it, so they are applied
        /// without a server call; each entry is marshalled with BeginInvoke to
        /// SetMasterLevelUpdateInfo. The foreach variable is fresh per iteration in current C#, so
        /// each queued call sees its own change.
        /// </summary>
        private void MasterCallbackEvent_MasterLevelChanged(object sender, MasterLevelChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.BeginInvoke(new Action(() =>
                {
                    this.SetMasterLevelUpdateInfo(change.Level, change.Id, change.ClientId);
                }));
            }
        }

        private void MasterCallbackEvent_SpeedMasterPropertyChanged(object sender, SpeedMasterPropertyChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Id);
            }
        }

        private void MasterCallbackEvent_MasterPropertyChanged(object sender, MasterPropertyChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Id);
            }
        }

        /// <summary>
        /// Passes the change type and the string id of the client that made the change.
        /// </summary>
        private void MasterCallbackEvent_MasterABModeChange(object sender, MasterABModeChangeEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.OnMasterABModeChange(change.Id, change.ChangeType, change.ClientId.ClientId);
            }
        }

        /// <summary>
        /// Releases made by this session's own client are ignored; only releases by other clients
        /// remove the handle here.
        /// </summary>
        private void MasterCallbackEvent_MasterReleased(object sender, MasterReleasedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                if (change.ClientId.ClientId != this.Session.ClientId.ClientId)
                {
                    this.OnMasterReleased(change.Id);
                }
            }
        }

        /// <summary>
        /// Drops the type-to-id cache entry and releases the handle in a named transaction; ids
        /// without a mapped handle are ignored.
        /// </summary>
        private void OnMasterReleased(int masterId)
        {
            // This method is called when programmer masters are released
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle handle;
            if (this.TitanIdToHandleMap.TryGetValue(masterId, out handle))
            {
                this.MasterTypeToMasterIdMap.Remove(handle.Master);
                this.handleController.ReleaseHandle(this.Session.CreateToken("Master Release"), handle);
            }
        }

        private void OnMasterABModeChange(int masterId, ABMasterChange changeType, string clientId)
        {
            // This method is called when a programmer masters changes its AB mode
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle handle;
            if (this.TitanIdToHandleMap.TryGetValue(masterId, out handle))
            {
                // For the client that owns the AB change, the handle is active while the Storing
                // bit is clear. Exited also re-enables a handle that was disabled earlier.
                if (this.Session.ClientId.ClientId == clientId)
                {
                    // Reset in AB mode
                    if (changeType == ABMasterChange.Exited)
                        handle.Disabled = false;

                    // Example: on the owning client a change with the Storing bit set makes the
                    // handle inactive, and one with it clear makes it active.
                    handle.Active = (changeType & ABMasterChange.Storing_VALUE) == 0;
                }
                else
                {
                    // For other clients the handle is disabled while the Storing bit is clear and
                    // never active, so SetMasterFaderLevel ignores its moves during that time.
                    handle.Disabled = (changeType & ABMasterChange.Storing_VALUE) == 0;
                    handle.Active = false;
                }
            }
        }

        /// <summary>
        /// Refreshes synchronously, and only for ids that already have an info item; server
        /// exceptions propagate to the caller here. RefreshMasters calls it for each mapped handle.
        /// </summary>
        private void UpdateMasterInfoItem(int masterId)
        {
            StateInfo info;
            if (this.infoMap.TryGetValue(masterId, out info))
            {
                if (info != null)
                {
                    // call helper
                    this.SetMasterLevelUpdatingInfoItem((MastersStateInfo)info, masterId);
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Setting TitanIdToHandleMap to null disposes the map through its setter; the tap buffer
        /// is disposed and cleared before the base class is disposed.
        /// </summary>
        public void Dispose()
        {
            this.TitanIdToHandleMap = null;

            if (this.tapBuffer != null)
            {
                this.tapBuffer.Dispose();
                this.tapBuffer = null;
            }

            base.Dispose();
        }

        #endregion

        #region IXmlEncoderDecoder Members

        public override string XmlNodeName
        {
            get { return "mastersController"; }
        }

        /// <summary>
        /// Reads nothing from the node: loading only rereads each mapped master from the server and
        /// sets titanUpdated to false.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            this.RefreshMasters();
        }

        /// <summary>
        /// Clears the context, tap history and connected master, restores default property values,
        /// then rereads each mapped master; existing handles and the id cache are kept.
        /// </summary>
        public override void Reset()
        {
            this.MasterContext = null;
            this.ContextString = null;
            if (this.tapBuffer != null)
            {
                this.tapBuffer.Reset();
            }

            this.ConnectHandle(null);

            this.RefreshProperties();
            this.RefreshMasters();
        }

        #endregion

        /// <summary>
        /// Handles are synchronised first so the id cache and map are complete, then properties are
        /// reset and each mapped master is reread.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            this.SynchroniseHandlesWithTitan(null);
            this.RefreshProperties();
            this.RefreshMasters();

            // Let the action panel decide what action it wants to do.
            if (this.GrandMasterEnabled)
                Provider.BeginFireEvent("Masters.UpdateGrandMasterLED");
        }

        /// <summary>
        /// Walks the handle map, so masters without a handle are not refreshed.
        /// </summary>
        public void RefreshMasters()
        {
            // Update all the masters
            foreach (var handle in this.TitanIdToHandleMap.AllHandles)
                this.UpdateMasterInfoItem(handle.MasterId);
        }

        #region IHandleFunctionProvider Members

        /// <summary>
        /// Registration is not tracked; GetInfo serves any caller.
        /// </summary>
        public void RegisterInfoClient(object client, Weltezo.Titan.Controllers.Handles.Handle handle)
        {
        }

        /// <summary>
        /// An id of 0 means not yet resolved: it is fetched from the server by type and index and
        /// stored on the handle before the base class's info item for that id is returned. Handles
        /// that are not masters throw ArgumentException.
        /// </summary>
        public Weltezo.Titan.Controllers.Info.StateInfo GetInfo(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                if (titanHandle.MasterId == 0)
                {
                    titanHandle.SetMasterId(this.TitanMasters.GetMasterId(titanHandle.Master.Type, titanHandle.Master.Index));
                }

                return this.GetInfoItem(titanHandle.MasterId);
            }

            throw new ArgumentException("Attempted to get MasterHandle info for a handle that is not of type MasterHandle", "handle");
        }

        public void DeRegisterInfoClient(object client, Weltezo.Titan.Controllers.Handles.Handle handle)
        {
        }

        /// <summary>
        /// shortDescription is not used: masters get their legend in both forms, and other handles
        /// an empty string.
        /// </summary>
        public string GetDescription(Weltezo.Titan.Controllers.Handles.Handle handle, bool shortDescription)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                return this.GetLegend(titanHandle);
            }

            return String.Empty;
        }

        /// <summary>
        /// For each master handle: disconnect it if it is the connected one, leave AB mode if it is
        /// an AB handle, then reset it on the server, drop its cache entry and release it, with the
        /// reset and release under the caller's token. Handles that are not masters are skipped.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handles.Handle> handles)
        {
            foreach (var handle in handles)
            {
                Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
                if (titanHandle != null)
                {
                    // Disconnect master if connected before reseting in titan... (and thus releasing the handle)
                    if (titanHandle.MasterId == this.ConnectedMasterId)
                        this.ConnectedHandleCtrl.DisconnectCurrentHandle();

                    if (titanHandle is ABMasterHandle)
                    {
                        // Exit AB mode if this is an AB master...
                        this.ExitDiscardABMode();
                    }

                    this.TitanMasters.ResetMaster(token, titanHandle.MasterId);
                    this.MasterTypeToMasterIdMap.Remove(titanHandle.Master);
                    this.handleController.ReleaseHandle(token, handle);
                }
            }
        }

        /// <summary>
        /// Masters can be neither copied nor linked; both operations throw a menu error report.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<Weltezo.Titan.Controllers.Handles.HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            throw new ObvolinMenuErrorReportException("Cannot copy a master handle.");
        }

        /// <summary>
        /// Moves go to the handle controller unchanged; AssignMaster uses this path for a handle
        /// that already exists.
        /// </summary>
        public void Move(AcwTransactionToken token, Handles.Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            this.handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handles.Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new ObvolinMenuErrorReportException("Cannot link a master handle.");
        }

        /// <summary>
        /// The handle argument is not consulted: a group is allowed only if it appears in the
        /// global master-groups list as split by ActionParameter.SplitStringList.
        /// </summary>
        public bool IsAllowedGroup(Weltezo.Titan.Controllers.Handles.Handle handle, string group)
        {
            var allowedGroups = ActionParameter.SplitStringList(this.AllowedHandleGroups, true);
            return allowedGroups.Contains(group);
        }

        /// <summary>
        /// Masters carry no notes or icon; these members store nothing and return empty or zero
        /// values.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle handle, string newNotes)
        {

        }

        public string GetNotes(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Legend and halo writes go straight to the server; the cached info changes only when a
        /// later event or refresh rereads it.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle handle, string newLegend)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                this.TitanMasters.SetMasterLegend(token, titanHandle.MasterId, newLegend);
            }
        }

        public string GetLegend(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                MastersStateInfo info = this.GetInfo(titanHandle) as MastersStateInfo;
                if (info != null)
                {
                    return info.Legend;
                }
            }

            return String.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle handle, int iconId)
        {
        }

        public int GetIconId(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handles.Handle handle, AcwColour newHalo)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                this.TitanMasters.SetMasterHalo(token, titanHandle.MasterId, newHalo);
            }
        }

        /// <summary>
        /// GetInfo throws for handles that are not masters, so the Empty fallback covers only a
        /// null or non-MastersStateInfo item.
        /// </summary>
        public AcwColour GetHaloColour(Handles.Handle handle, HandleHaloView haloView)
        {
            // get masters info
            var masterInfo = this.GetInfo(handle) as MastersStateInfo;
            if (masterInfo != null)
            {
                // get display halo for given view
                return haloView.GetDisplayHalo(masterInfo.Halo, AcwColour.Empty);
            }

            // default return error
            return AcwColour.Empty;
        }

        /// <summary>
        /// Masters have no user numbers: lookups return Empty, no number is free, CanSetUserNumber
        /// is false, the setters do nothing, and the mapping methods return null rather than an
        /// empty dictionary.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handles.Handle handle)
        {
            // masters don't have selection numbers
            return AcwUserNumber.Empty;
        }

        public bool IsUserNumberFree(Handles.Handle handle, AcwUserNumber userNumber)
        {
            // all user numbers for masters are already assigned!
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handles.Handle handle, AcwUserNumber start)
        {
            // masters don't have selection numbers
            return AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(AcwTransactionToken token, Handles.Handle handle, AcwUserNumber userNumber)
        {
            // masters don't have selection numbers and thus the command does nothing!
            // implements IHandleFunctionProvider.SetUserNumber
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handles.Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            // masters don't have selection numbers and thus the command does nothing!
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handles.Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handles.Handle> handles, IEnumerable<Handles.Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        /// <summary>
        /// includeUnassignedHandles is not consulted; the result is every mapped master handle
        /// whose runtime type is handleType or derives from it, so asking for MasterHandle also
        /// yields scaleable and AB handles.
        /// </summary>
        public IEnumerable<Handles.Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return this.TitanIdToHandleMap.AllHandles.Where(item => handleType.IsAssignableFrom(item.GetType()));
        }

        /// <summary>
        /// Matches a number whose Primary equals the master type's numeric value and whose
        /// Secondary equals its index, returning the first match or null.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return this.TitanIdToHandleMap.AllHandles.Where(item => (int)item.Master.Type == userNumber.Primary && item.Master.Index == userNumber.Secondary).FirstOrDefault();
        }
        /// <summary>
        /// Treats the id as a server master id, so it may create an Unassigned handle for it.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Handle GetHandleFromId(int id)
        {
            return GetMasterHandle(id);
        }

        /// <summary>
        /// Quick-assign never creates master handles; the result is an empty sequence.
        /// </summary>
        public IEnumerable<Handles.Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handles.Handle>();
        }


        #endregion

        #region InfoController Members

        /// <summary>
        /// Placeholder values; SetMasterLevelUpdatingInfoItem overwrites the real fields when the
        /// item is first refreshed.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new MastersStateInfo(0, AcwMasterType.FirstIntensityMaster, 0.0f, String.Empty, AcwColour.Empty, 0, 1.0f);
        }

        /// <summary>
        /// Refreshes only when both the info and a handle exist, and the handle lookup may itself
        /// create one. A not-found fault from the server deletes the info item; other communication
        /// errors are logged as warnings and the item keeps its old values.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = this.GetMasterHandle(id);
            MastersStateInfo titanInfo = (MastersStateInfo)info;
            if (titanInfo != null && titanHandle != null)
            {
                try
                {
                    this.SetMasterLevelUpdatingInfoItem((MastersStateInfo)info, id);
                }
                catch (System.ServiceModel.FaultException<TitanNotFoundException>)
                {
                    // Item has been deleted
                    this.InfoItemDeleted(id);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning);
                }
            }
        }

        /// <summary>
        /// Copies a full server snapshot into the info item. If a handle exists it then syncs the
        /// inverted flag, recomputes FaderLevel with GetLevelUnflashed and raises OnFaderUpdated
        /// with the client that last set the level. AB masters then run the auto-commit check and
        /// the grand master refreshes output; OnUpdated is raised last, once every field is set.
        /// </summary>
        private void SetMasterLevelUpdatingInfoItem(MastersStateInfo masterInfo, int masterId)
        {
            MasterInformation master = this.TitanMasters.GetMaster(masterId);

            masterInfo.MasterId = masterId;

            masterInfo.Legend = master.Legend;
            masterInfo.Halo = master.Halo;
            masterInfo.Level = master.Level;
            masterInfo.RateBPM = master.RateBPM;
            masterInfo.SpeedMultiplier = master.SpeedMultiplier;
            masterInfo.SpeedMultiplierOnFader = master.SpeedMultiplierOnFader;
            masterInfo.ResetSpeedMultiplierOnTap = master.ResetSpeedMultiplierOnSync;
            masterInfo.SpeedMultiplierFaderLevel = master.SpeedMultiplierFaderLevel;
            masterInfo.SpeedMultiplierFaderDisplayLevel = master.SpeedMultiplierFaderDisplayLevel;
            masterInfo.SpeedMultiplierScale = master.SpeedMultiplierScale;

            masterInfo.Type = master.MasterType.Type;
            masterInfo.Index = master.MasterType.Index;
            masterInfo.Scale = master.Scale;

            // Call OnFaderUpdated to indicate the fader has changed
            var masterHandle = this.GetMasterHandle(masterId);
            if (masterHandle != null)
            {
                masterHandle.MasterLevelInverted = master.IsInverted;

                masterInfo.FaderLevel = GetLevelUnflashed(masterHandle);
                masterInfo.OnFaderUpdated(master.LevelSetByClientId);
            }

            if (master.MasterType.Type == AcwMasterType.ABMaster)
            {
                ProcessABMaster(masterInfo, masterHandle, master.LevelSetByClientId);
            }

            if (master.MasterType.Type == AcwMasterType.GrandMaster)
            {
                this.RefreshGrandMasterOutput();
            }

            masterInfo.OnUpdated();
        }

        /// <summary>
        /// Applies a level event to a mapped master without a server call, updating only the level
        /// and the derived fader level. Preset and playback mirror into their sent-level
        /// properties, not the fader-position ones, so Restore still uses the physical fader; AB
        /// masters run the auto-commit check and the grand master refreshes output. Unmapped ids
        /// are ignored.
        /// </summary>
        private void SetMasterLevelUpdateInfo(float masterLevel, int masterId, AcwClientId clientId)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle masterHandle;
            if (this.TitanIdToHandleMap.TryGetValue(masterId, out masterHandle))
            {
                MastersStateInfo masterInfo = masterHandle.Info;
                if (masterInfo != null)
                {
                    masterInfo.Level = masterLevel;

                    masterInfo.FaderLevel = GetLevelUnflashed(masterHandle);
                    masterInfo.OnFaderUpdated(clientId);

                    // Update local properties
                    switch (masterHandle.Master.Type)
                    {
                        case AcwMasterType.PresetMaster:
                            Provider.SetProperty("Masters.PresetLevel", masterLevel);
                            break;

                        case AcwMasterType.PlaybackMaster:
                            Provider.SetProperty("Masters.PlaybackLevel", masterLevel);
                            break;
                        case AcwMasterType.ABMaster:
                            ProcessABMaster(masterInfo, masterHandle, clientId);
                            break;
                        case AcwMasterType.GrandMaster:
                            this.RefreshGrandMasterOutput();
                            break;
                    }

                    masterInfo.OnLevelChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// Type to id goes through the cache, possibly calling the server, then id to handle,
        /// possibly creating an Unassigned handle.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Custom.MasterHandle GetMasterHandle(AcwMaster master)
        {
            int masterId = this.GetMasterIdFromMasterType(master);
            return this.GetMasterHandle(masterId);
        }

        /// <summary>
        /// Locks the dictionary itself; on a miss it asks the server and caches whatever id comes
        /// back, so later calls for that type return the cached value without asking again.
        /// </summary>
        private int GetMasterIdFromMasterType(AcwMaster master)
        {
            lock (this.MasterTypeToMasterIdMap)
            {
                int masterId = 0;
                if (!this.MasterTypeToMasterIdMap.TryGetValue(master, out masterId))
                {
                    masterId = this.TitanMasters.GetMasterId(master.Type, master.Index);
                    this.MasterTypeToMasterIdMap[master] = masterId;
                }

                return masterId;
            }
        }

        /// <summary>
        /// Under the handle controller's SyncRoot, returns the mapped handle or fetches the master
        /// from the server, builds a handle of the matching class in the Unassigned group at page
        /// 0, index 0, claims it as unassigned and caches the type-to-id pair. Returns null when
        /// the server has no master or a communication error is logged.
        /// </summary>
        private Weltezo.Titan.Controllers.Handles.Custom.MasterHandle GetMasterHandle(int masterId)
        {
            lock (this.handleController.SyncRoot)
            {
                // Grab from local cache
                Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle;
                if (this.TitanIdToHandleMap.TryGetValue(masterId, out titanHandle))
                {
                    return titanHandle;
                }

                // Grab from Titan
                try
                {
                    MasterInformation master = this.TitanMasters.GetMaster(masterId);
                    if (master != null)
                    {
                        switch (master.MasterType.Type)
                        {
                            case AcwMasterType.SizeMaster:
                            case AcwMasterType.speedMaster:
                            case AcwMasterType.shutterMaster:
                            case AcwMasterType.eightBitMaster:
                            case AcwMasterType.sixteenBitMaster:
                                titanHandle = new ScaleableMasterHandle("Unassigned", 0, 0, master.MasterType, masterId);
                                break;
                            case AcwMasterType.ABMaster:
                                titanHandle = new ABMasterHandle("Unassigned", 0, 0, master.MasterType, masterId);
                                break;
                            default:
                                titanHandle = new MasterHandle("Unassigned", 0, 0, master.MasterType, masterId);
                                break;
                        }
                        this.handleController.ClaimUnassignedHandle(titanHandle);

                        this.MasterTypeToMasterIdMap[master.MasterType] = master.Id;

                        return titanHandle;
                    }
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                }

                return null;
            }
        }

        /// <summary>
        /// Re-raised from the SelectedMaster property's change notification with this controller as
        /// sender and empty args.
        /// </summary>
        public event EventHandler SelectedMaster_Changed;

        [MenuProperty("SelectedMaster", broadcast: false, visibility: MenuAPIVisibility.none)]
        readonly MenuProperty<Weltezo.Titan.Controllers.Handles.Handle> selectedMaster = new MenuProperty<Weltezo.Titan.Controllers.Handles.Handle>(null);
        public Weltezo.Titan.Controllers.Handles.Handle SelectedMaster
        {
            get { return this.selectedMaster.Value; }
            set { this.selectedMaster.Value = value; }
        }

        [MenuPropertyChanged("SelectedMaster")]
        private void SelectedMasterChanged(object sender, EventArgs args)
        {
            if (this.SelectedMaster_Changed != null)
                this.SelectedMaster_Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Scaleable types divide the cached level by the scale; speed masters divide by 60 ×
        /// scale, unless the multiplier is on the fader, in which case its fader level is used
        /// directly. Other masters return the raw level. Example: a speed master at level 120 with
        /// scale 2 gives 120 / 120 = 1, and a size master at 50 with scale 100 gives 0.5.
        /// Non-masters and missing info give 0.
        /// </summary>
        public float GetLevelUnflashed(Handles.Handle master)
        {
            Weltezo.Titan.Controllers.Handles.Custom.MasterHandle titanHandle = master as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
            if (titanHandle != null)
            {
                var info = titanHandle.Info;
                if (info != null)
                {
                    float fader = 0.0f;
                    if (info.Type.IsTypeOfScaleableMaster())
                    {
                        if (info.Type == AcwMasterType.speedMaster)
                        {
                            if (info.SpeedMultiplierOnFader)
                            {
                                fader = info.SpeedMultiplierFaderLevel;
                            }
                            else
                            {
                                fader = info.Level / (60 * info.Scale);
                            }
                        }
                        else
                        {
                            fader = info.Level / info.Scale;
                        }
                    }
                    else
                    {
                        fader = info.Level;
                    }

                    return fader;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Rebuilds the type-to-id cache from the handle controller's handles, unassigned ones
        /// included, resolving any id still 0 from the server and queuing an info refresh for each
        /// master. Only a null handleType or exactly MasterHandle triggers this; other types,
        /// subclasses included, do nothing. When no handle is the grand master, GetMasterHandle
        /// creates one so its info is refreshed too.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            lock (this.handleController.SyncRoot)
            {

                if (handleType == null || handleType == typeof(Weltezo.Titan.Controllers.Handles.Custom.MasterHandle))
                {
                    this.MasterTypeToMasterIdMap.Clear();

                    foreach (var handle in this.handleController.GetAllHandles(includeUnassigned: true))
                    {
                        Weltezo.Titan.Controllers.Handles.Custom.MasterHandle masterHandle = handle as Weltezo.Titan.Controllers.Handles.Custom.MasterHandle;
                        if (masterHandle != null)
                        {
                            if (masterHandle.MasterId == 0)
                            {
                                masterHandle.SetMasterId(this.TitanMasters.GetMasterId(masterHandle.Master.Type, masterHandle.Master.Index));
                            }

                            this.MasterTypeToMasterIdMap[masterHandle.Master] = masterHandle.MasterId;

                            this.UpdateInfoItemAsync(masterHandle.MasterId);
                        }
                    }

                    if (!this.MasterTypeToMasterIdMap.ContainsKey(AcwMaster.GrandMaster))
                    {
                        var handle = GetMasterHandle(AcwMaster.GrandMaster);
                        this.UpdateInfoItemAsync(handle.MasterId);
                    }
                }
            }
        }

        #region IHandleFunctionProvider interface
        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        /// <summary>
        /// Masters cannot change handle class; this always throws NotSupportedException.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Handle MutateHandle(Acw.AcwTransactionToken token, Handles.Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException("Cannot mutate a master handle.");
        }
        #endregion

        #region IWaitForAsync

        /// <summary>
        /// The two waits run one after the other, each given the full timeout; the result is true
        /// only when the edge-sync queue flushed and the base wait succeeded.
        /// </summary>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            var edgeSyncResult = this.edgeSyncQueue.Flush((int)timeout.TotalMilliseconds);
            var baseResult = base.WaitForAsync(timeout);

            return edgeSyncResult && baseResult;
        }

        #endregion
    }
}
