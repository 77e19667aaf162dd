/*
 * Exposes grand, preset, playback, flash, swop, speed, rate, BPM, size and AB masters as menu
 * actions and properties. It maps UI handles to master ids and forwards level, flash and
 * speed-multiplier changes to the TitanMasters client. An action usually casts its Handle to
 * MasterHandle and then goes through a SetMasterLevel overload. That overload resolves the id
 * through MasterTypeToMasterIdMap and the handle through TitanIdToHandleMap, querying the server
 * on a miss. In the other direction, OnSessionConnected subscribes to master events, and the
 * callbacks refresh each MastersStateInfo asynchronously or through BeginInvoke; this path also
 * drives AB auto-commit. TitanMasters is null until the session connects and again after it
 * disconnects, and most members dereference it.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Acw.Titan.IntensityMasters.Events;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Menus.Actions.StringHandlers;
    using Weltezo.Menus.Maths;
    using Weltezo.Menus.Providers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;

    /// <summary>
    /// Provides a controller for the Masters management interface
    /// </summary>
    [MenuProvider("Masters", DefaultHandle = "masterHandle")]
    public class MastersController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IDistributedMenuProperties
    {
        /// <summary>
        /// Floor for GrandMasterOutputLevel and its initial value. Any output at or below it is
        /// stored as this value and raises IsGrandMasterIntensityCriticallyLow.
        /// </summary>
        private const float criticalLowGrandMasterOutput = 0;
        protected HandleController handleController;
        protected FixtureController fixtureController;

        /// <summary>
        /// Level per handle used in place of the live level. When a handle has an entry,
        /// SetMasterLevel(group, index, ...) with a non-LevelMatch adjustment overwrites the entry
        /// instead of sending to the server. GetLevelUnflashed also returns the entry ahead of the
        /// handle's Info. Reset clears it.
        /// </summary>
        private readonly Dictionary<MasterHandle, float> savedFaderLevels = new Dictionary<MasterHandle, float>();

        protected GroupController Groups { get; set; }
        
        /// <summary>
        /// The order of steps matters. Setting Session hooks the connect and disconnect events that
        /// create the clients. Registering the three handle types routes their handle actions to
        /// this controller. The map and the type cache must exist before RefreshProperties and
        /// later lookups use them. The tap buffer is created last.
        /// </summary>
        public MastersController(HandleController handles, FixtureController fixtures, DistributedPropertiesController distributedProperties, GroupController groups)
            : base(true)
        {
            this.handleController = handles;
            this.fixtureController = fixtures;
            this.Groups = groups;
            this.Session = fixtures.Session;
            this.handleController.RegisterHandleActionsController(typeof(MasterHandle), this);
            this.handleController.RegisterHandleActionsController(typeof(ScaleableMasterHandle), this);
            this.handleController.RegisterHandleActionsController(typeof(ABMasterHandle), this);
            // Keyed by master id. GetMasterHandle(int) looks here first and asks the server only
            // on a miss.
            this.titanIdToHandleMap = new TitanToHandleMap<MasterHandle>(this.handleController);
            this.MasterTypeToMasterIdMap = new Dictionary<AcwMaster, int>();
            RegisterInterfaces();
            RefreshProperties();
            distributedProperties.RegisterDistributedPropertiesClient(this);
            this.tapBuffer = new TapBufferDictionary<int>();
        }

        /// <summary>
        /// Passes false to the base and initialises none of the maps, clients or tap buffer. A
        /// derived type using this constructor must set up whatever members it later calls.
        /// </summary>
        protected MastersController()
            : base(false)
        {
        }

        private delegate void AssignEffectLayerMasterHandler(int layerIndex, Handle handle);

        private delegate void AssignMasterHandler(string type, Handle handle);

        #region Titan Properties

        /// <summary>
        /// Registers this controller under "Masters.Controller" and adds it as a provider. It also
        /// registers the event that both assign actions fire, and the six level properties that
        /// RefreshProperties seeds and the preset and playback actions keep up to date.
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProperty("Masters.Controller", this);
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterEvent("Masters.AssignSucceeded");
            this.Provider.RegisterProperty("Masters.FlashLevel");
            this.Provider.RegisterProperty("Masters.SwopLevel");
            this.Provider.RegisterProperty("Masters.PresetLevel");
            this.Provider.RegisterProperty("Masters.PresetFaderLevel");
            this.Provider.RegisterProperty("Masters.PlaybackLevel");
            this.Provider.RegisterProperty("Masters.PlaybackFaderLevel");
        }

        /// <summary>
        /// Seeds the flash, swop, preset and playback levels at 0 and both fader levels at 1.
        /// Because Restore reads the fader levels, a Restore straight after this sends 1 to the
        /// preset and playback masters. It also clears the critical-low flag and drops any encoder
        /// connection through ConnectedHandle. It is called from the constructor, Reset and
        /// InitialiseShow.
        /// </summary>
        protected override void RefreshProperties()
        {
            this.Provider.SetProperty("Masters.FlashLevel", 0f);
            this.Provider.SetProperty("Masters.SwopLevel", 0f);
            this.Provider.SetProperty("Masters.PresetLevel", 0f);
            this.Provider.SetProperty("Masters.PresetFaderLevel", 1f);
            this.Provider.SetProperty("Masters.PlaybackLevel", 0f);
            this.Provider.SetProperty("Masters.PlaybackFaderLevel", 1f);
            this.Provider.SetProperty("Masters.GrandMasterOutputLevel", 0f);
            this.isGrandMasterIntensityCriticallyLow.Reset();
            this.ConnectedHandle = null;
        }

        #endregion

        #region Mastering Menu

        /// <summary>
        /// Gets or sets a value indicating whether the GrandMaster is enabled when fading intensity.
        /// </summary>
        [MenuProperty("GrandMasterEnabled", false)]
        private readonly DistributedProperty<bool> grandMasterEnabled = new DistributedProperty<bool>(false) { DisplayName = "Grand Master Enable" };

        /// <summary>
        /// Gets or sets a value indicating whether the level for AB masters should be auto committed and/or inverted after fading to the bottom
        /// of the slider.
        /// </summary>
        [MenuProperty("ABMasterFaderOption", false)]
        private readonly DistributedProperty<ABMasterFaderOptions> abMasterFaderOptionProperty = new DistributedProperty<ABMasterFaderOptions>(ABMasterFaderOptions.AutoCommitAndInvert);

        /// <summary>
        /// Gets or sets the master enabled value as a property
        /// </summary>
        public bool GrandMasterEnabled
        {
            get { return this.grandMasterEnabled.Value; }
            set { this.grandMasterEnabled.Value = value; }
        }

        /// <summary>
        /// Recomputes the grand master output whenever the enable setting changes. The setting also
        /// gates SetGrandMasterFaderLevel.
        /// </summary>
        [MenuPropertyChanged("GrandMasterEnabled")]
        private void OnGrandMasterEnabledChanged(object sender, EventArgs e)
        {
            this.RefreshGrandMasterOutput();
        }

        /// <summary>
        /// Read by ProcessABMaster. HasFlag(AutoCommit) turns on the commit at the top of the
        /// fader, and only an exact match with AutoCommitAndInvert also inverts the master on the
        /// server.
        /// </summary>
        public ABMasterFaderOptions ABMasterFaderOption
        {
            get { return this.abMasterFaderOptionProperty.Value; }
            set { this.abMasterFaderOptionProperty.Value = value; }
        }

        // Used for caching the corresponding masterID on AcwMaster lookups
        private Dictionary<AcwMaster, int> MasterTypeToMasterIdMap;

        private TitanToHandleMap<MasterHandle> titanIdToHandleMap;
        
        /// <summary>
        /// Gets or sets the Titan ID to Handle Map
        /// </summary>
        public TitanToHandleMap<MasterHandle> TitanIdToHandleMap
        {
            get
            {
                return this.titanIdToHandleMap;
            }

            // Disposes the map being replaced before storing the new one. Dispose assigns null
            // here so that the current map is disposed without a replacement.
            set
            {
                if (this.titanIdToHandleMap != null)
                {
                    this.titanIdToHandleMap.Dispose();
                }

                this.titanIdToHandleMap = value;
            }
        }

        [MenuPropertyConverter("MasterHandleConverter")]
        private readonly MasterHandleConverter handleConverter = new MasterHandleConverter();

        /// <summary>
        /// Gets or sets a value indicating whether there has been an error assigning a fader
        /// </summary>
        [MenuProperty("ErrorState", false)]
        private readonly MenuProperty<bool> errorState = new MenuProperty<bool>(false);

        /// <summary>
        /// Gets or sets value indicating whether there is an error assigning a fader
        /// </summary>
        public bool ErrorState
        {
            get { return this.errorState.Value; }
            set { this.errorState.Value = value; }
        }

        /// <summary>
        /// Default text for the error shown when AssignMaster or AssignEffectLayerMaster targets a
        /// handle location that is not vacant and sets ErrorState.
        /// </summary>
        [MenuProperty("ErrorMessage", false)]
        private readonly MenuProperty<string> errorMessage = new MenuProperty<string>("Already in use - please select a vacant location.");

        public string ErrorMessage
        {
            get { return this.errorMessage.Value; }
        }

        [MenuProperty("Context", false)]
        private readonly MenuProperty<Handle> masterContext = new MenuProperty<Handle>(null);

        public Handle MasterContext
        {
            get { return this.masterContext.Value; }
            set { this.masterContext.Value = value; }
        }

        [MenuProperty("ContextString", false)]
        private readonly MenuProperty<string> contextName = new MenuProperty<string>(null);

        public string ContextString
        {
            get { return this.contextName.Value; }
            set { this.contextName.Value = value; }
        }

        [MenuProperty("ContextDescription", false)]
        private readonly MenuProperty<string> contextDescription = new MenuProperty<string>(string.Empty);

        public string ContextDescription
        {
            get { return this.contextDescription.Value; }
            set { this.contextDescription.Value = value; }
        }

        /// <summary>
        /// Resolves the context only from the cached type-to-id map, so a master never cached yet
        /// gets a null context even if it exists on the server. A handle is accepted only when it
        /// is outside the "Unassigned" group, because placeholder handles have no visible location.
        /// ContextString and ContextDescription are written in every branch.
        /// </summary>
        [MenuAction("SetContext", typeof(StringHandler))]
        public void SetContext(string context)
        {
            AcwMaster type;
            AcwMaster.TryParse(context, out type);
            int id;
            if (this.MasterTypeToMasterIdMap.TryGetValue(type, out id))
            {
                MasterHandle handle = this.GetMasterHandle(id);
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

            this.ContextString = context;
            this.ContextDescription = type.GetDescription();
        }

        /// <summary>
        /// For a vacant target, an existing handle for the master is moved there. Otherwise a
        /// handle of the right subclass is created, checked against the allowed groups, assigned on
        /// the server, claimed and locked. A non-vacant target only sets ErrorState.
        /// GetMasterHandle builds an Unassigned placeholder whenever the server knows the master,
        /// so the creation branch runs only when that lookup returned null.
        /// </summary>
        [MenuAction("AssignMaster", "Assign Master")]
        public void AssignMaster(string masterType, Handle handle)
        {
            // Script token shared by the move or the claim. The server-side AssignMaster gets its
            // own token.
            var token = this.Session.CreateScriptToken(null);
            if (this.handleController.Vacant(handle))
            {
                AcwMaster acwMaster;
                if (AcwMaster.TryParse(masterType, out acwMaster))
                {
                    MasterHandle masterHandle = this.GetMasterHandle(acwMaster);
                    if (masterHandle != null)
                    {
                        // Moves with swapIfRequired false, and the vacancy was already confirmed
                        // above.
                        this.Move(token, masterHandle, handle.Group, handle.Page, handle.Index, false);
                        this.Provider.FireEvent("Masters.AssignSucceeded");
                        return;
                    }
                    // The server id is fetched before the handle is built so that the new handle
                    // carries it from the start.
                    int id = this.TitanMasters.GetMasterId(acwMaster.Type, acwMaster.Index);
                    // Speed, rate, BPM and size grand masters get ScaleableMasterHandle, which the
                    // scale and speed actions test for. AB masters get ABMasterHandle. Every other
                    // type gets a plain MasterHandle.
                    switch (acwMaster.Type)
                    {
                        case AcwMasterType.SpeedMaster:
                        case AcwMasterType.RateGrandMaster:
                        case AcwMasterType.RateMaster:
                        case AcwMasterType.BpmMaster:
                        case AcwMasterType.SizeGrandMaster:
                            masterHandle = new ScaleableMasterHandle(handle.Group, handle.Page, handle.Index, acwMaster, id);
                            break;
                        case AcwMasterType.AbMaster:
                            masterHandle = new ABMasterHandle(handle.Group, handle.Page, handle.Index, acwMaster, id);
                            break;
                        default:
                            masterHandle = new MasterHandle(handle.Group, handle.Page, handle.Index, acwMaster, id);
                            break;
                    }

                    // The target group must appear in the list read from
                    // Global.MasterHandleGroups. If it does not, nothing is assigned and neither
                    // the success event nor ErrorState is raised.
                    if (masterHandle != null && this.IsAllowedGroup(masterHandle, handle.Group))
                    {
                        this.TitanMasters.AssignMaster(this.Session.CreateToken(null), masterHandle.MasterId);
                        this.handleController.ClaimHandle(token, masterHandle);
                        masterHandle.LockState = HandleGroup.LockStates.TransparentLocked;
                        // Caches the id so that later type lookups for this master skip the server
                        // query.
                        this.MasterTypeToMasterIdMap[masterHandle.Master] = masterHandle.MasterId;
                        this.Provider.FireEvent("Masters.AssignSucceeded");
                    }
                }
            }
            else
            {
                this.ErrorState = true;
            }
        }

        /// <summary>
        /// Creates a fixture instead of a master. It patches a Pixel Mapper Layer fixture on DMX
        /// address (layer, 0) with PixelMapperCoarse output and labels it with a 1-based number, so
        /// layer 0 becomes "FX Layer 1". It then claims the handle through fixtureController. The
        /// patch uses its own named token, while the legend and the claim share the script token.
        /// </summary>
        [MenuAction("Effects.AssignLayerMaster", "Assign Layer Master")]
        public void AssignEffectLayerMaster(int layer, Handle handle)
        {
            if (this.handleController.Vacant(handle))
            {
                DmxAssignment assignment = new DmxAssignment(layer, 0) { Output = ControlOutputSink.PixelMapperCoarse };
                AcwTransactionToken token = this.Session.CreateScriptToken(null);
                int id = this.TitanFixtures.PatchFixture(this.Session.CreateToken("Create Pixel Mapper Layer Master"), "Weltezo", "Pixel Mapper Layer", "Layer", assignment, AcwUserNumber.Empty);
                this.TitanFixtures.SetFixtureLegend(token, id, string.Format("FX Layer {0}", layer + 1));
                this.fixtureController.ClaimHandle(id, new HandleReference(handle), token);
                this.Provider.FireEvent("Masters.AssignSucceeded");
            }
            else
            {
                this.ErrorState = true;
            }
        }

        /// <summary>
        /// The server reset comes first. Each AB handle, including ones outside assigned groups,
        /// then passes through ExitDiscardABMode, which touches the programmers only for handles
        /// still marked Active.
        /// </summary>
        [MenuAction("ResetAllMasters", "Release All Masters")]
        public void ResetAllMasters()
        {
            this.TitanMasters.ResetAllMasters(this.Session.CreateToken(null));

            foreach (Handle abHandle in this.GetAllHandles(typeof(ABMasterHandle), true))
            {
                this.ExitDiscardABMode(abHandle);
            }
        }

        /// <summary>
        /// The ABMasterHandle test must come before the MasterHandle test because an AB handle is
        /// also a MasterHandle. An AB handle only leaves AB mode here and does not get its level
        /// reset. Other handle types are ignored.
        /// </summary>
        [MenuAction("ResetMaster", "Release Master")]
        public void ResetMaster(Handle handle)
        {
            if (handle is ABMasterHandle)
            {
                this.ExitDiscardABMode(handle);
            }
            else if (handle is MasterHandle)
            {
                var masterHandle = handle as MasterHandle;

                this.TitanMasters.ResetMasterLevel(this.Session.CreateToken(null), masterHandle.MasterId);
            }
        }

        /// <summary>
        /// Only BPM masters have the "SpeedMultiplier" property released. Other master types and
        /// non-master handles do nothing.
        /// </summary>
        [MenuAction("ResetSpeedMultiplier")]
        public void ResetSpeedMultiplier(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                if (masterHandle.Master.Type == AcwMasterType.BpmMaster)
                {
                    this.TitanMasters.ReleaseSpeedMasterProperty(this.Session.ClientId, masterHandle.MasterId, "SpeedMultiplier");
                }
            }
        }

        #endregion

        #region Grand Master

        /// <summary>
        /// Gets or sets a value indicating whether the master is critically low and is
        /// going to crash the desk
        /// </summary>
        public bool IsGrandMasterIntensityCriticallyLow
        {
            get { return this.isGrandMasterIntensityCriticallyLow.Value; }
            set { this.isGrandMasterIntensityCriticallyLow.Value = value; }
        }

        [MenuProperty("IsGrandMasterIntensityCriticallyLow", false)]
        private readonly MenuProperty<bool> isGrandMasterIntensityCriticallyLow = new MenuProperty<bool>(false);

        [MenuProperty("IsDeskBlackedOut", false)]
        private readonly MenuProperty<bool> isDeskBlackOut = new MenuProperty<bool>(false);

        [MenuProperty("GrandMasterOutputLevel", false)]
        private readonly MenuProperty<float> grandMasterOutputLevel = new MenuProperty<float>(criticalLowGrandMasterOutput);

        public bool IsDeskBlackedOut
        {
            get { return this.isDeskBlackOut.Value; }
            set { this.isDeskBlackOut.Value = value; }
        }

        /// <summary>
        /// The critical-low flag follows the stored value. For example, -0.1 and 0 both store 0 and
        /// set the flag, while 0.3 clears the flag and stores 0.3.
        /// </summary>
        public float GrandMasterOutputLevel
        {
            get { return this.grandMasterOutputLevel.Value; }
            set
            {
                if (value <= criticalLowGrandMasterOutput)
                {
                    this.grandMasterOutputLevel.Value = criticalLowGrandMasterOutput;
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
        /// The flag is updated before the refresh so that RefreshGrandMasterOutput reports 0 during
        /// blackout and the fader level afterwards. The grand master handle must resolve, because
        /// its TitanId is read directly.
        /// </summary>
        [MenuAction("BlackOutDesk", "DBO")]
        public void BlackOutDesk(bool deskBlackOutState)
        {
            this.IsDeskBlackedOut = deskBlackOutState;
            this.TitanMasters.FlashMaster(this.GetMasterHandle(AcwMaster.GrandMaster).TitanId, false, deskBlackOutState, this.Session.ClientId);
            this.RefreshGrandMasterOutput();
        }

        /// <summary>
        /// A LevelMatch adjustment always goes to the server. Any other adjustment on a handle that
        /// has a saved level only replaces the saved value, so the server is not changed until that
        /// entry is cleared.
        /// </summary>
        [MenuAction("SetMasterLevel", "Set Master Level")]
        public void SetMasterLevel(string group, int index, LevelAdjust value, float accuracy, bool initialise)
        {
            var masterHandle = this.handleController.GetHandle(group, index) as MasterHandle;
            if (masterHandle != null)
            {
                if (value.Adjustment != AdjustmentType.LevelMatch && this.savedFaderLevels.ContainsKey(masterHandle))
                {
                    this.savedFaderLevels[masterHandle] = value.Level;
                }
                else
                {
                    this.SetMasterLevel(masterHandle, value, false);
                }
            }
        }

        /// <summary>
        /// Sends the change as a relative delta, for example +0.1 on the handle found at that group
        /// and index. Missing or non-master handles are ignored.
        /// </summary>
        [MenuAction("IncrementMasterLevel", "Set Master Level")]
        public void IncrementMasterLevel(string group, int index, float delta)
        {
            var masterHandle = this.handleController.GetHandle(group, index) as MasterHandle;
            if (masterHandle != null)
            {
                this.SetMasterLevel(masterHandle, LevelAdjust.Delta(delta), false);
            }
        }

        [MenuAction("SetMaster", "Set Master Level")]
        public void SetMasterLevel(Handle handle, float value)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.SetMasterLevel(masterHandle, LevelAdjust.Absolute(value), false);
            }
        }

        /// <summary>
        /// Values arrive as percentages for rate, speed and size masters and are divided by 100, so
        /// 50 becomes 0.5. BPM values are passed through unchanged, so 120 stays 120. Only
        /// ScaleableMasterHandle is handled. Intensity and AB masters are ignored here.
        /// </summary>
        [MenuAction("SetSpeed", "Set Speed Master Level")]
        public void SetSpeed(Handle handle, float value)
        {
            var speedHandle = handle as ScaleableMasterHandle;
            if (speedHandle != null)
            {
                AcwMaster master = speedHandle.Master;
                switch (master.Type)
                {
                    case AcwMasterType.RateGrandMaster:
                        this.RateGrandMasterLevel(LevelAdjust.Absolute(value / 100));
                        break;
                    case AcwMasterType.RateMaster:
                        this.RateLevel(speedHandle.Master.Index, LevelAdjust.Absolute(value / 100));
                        break;
                    case AcwMasterType.BpmMaster:
                        this.SetBPM(speedHandle.Master.Index, LevelAdjust.Absolute(value));
                        break;
                    case AcwMasterType.SpeedMaster:
                    case AcwMasterType.SizeGrandMaster:
                        this.SetMasterLevel(speedHandle.Master, LevelAdjust.Absolute(value / 100));
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches on master type. Singleton masters use the static AcwMaster values. Indexed
        /// masters build an AcwMaster from the handle's type and index. Rate and BPM go through the
        /// virtual helpers so that overrides apply. A grand master change also refreshes the output
        /// level, and an unknown type throws NotImplementedException.
        /// </summary>
        protected void SetMasterLevel(MasterHandle handle, LevelAdjust level, bool initialise)
        {
            AcwMaster master = handle.Master;
            switch (master.Type)
            {
                case AcwMasterType.GrandMaster:
                    this.SetMasterLevel(AcwMaster.GrandMaster, level);
                    this.RefreshGrandMasterOutput();
                    break;
                case AcwMasterType.FlashMaster:
                    this.SetMasterLevel(AcwMaster.FlashMaster, level);
                    break;
                case AcwMasterType.PlaybackMaster:
                    this.SetMasterLevel(AcwMaster.PlaybackMaster, level);
                    break;
                case AcwMasterType.PresetMaster:
                    this.SetMasterLevel(AcwMaster.PresetMaster, level);
                    break;
                case AcwMasterType.SwopMaster:
                    this.SetMasterLevel(AcwMaster.SwopMaster, level);
                    break;
                case AcwMasterType.RateGrandMaster:
                    this.RateGrandMasterLevel(level);
                    break;
                case AcwMasterType.RateMaster:
                    this.RateLevel(handle.Master.Index, level);
                    break;
                case AcwMasterType.BpmMaster:
                    this.SetBPM(handle.Master.Index, level);
                    break;
                case AcwMasterType.SizeGrandMaster:
                    this.SetMasterLevel(AcwMaster.SizeGrandMaster, level);
                    break;
                case AcwMasterType.SpeedMaster:
                    this.SetMasterLevel(new AcwMaster(handle.Master.Type, handle.Master.Index), level);
                    break;
                case AcwMasterType.AbMaster:
                    this.SetMasterLevel(new AcwMaster(handle.Master.Type, handle.Master.Index), level);
                    break;
                default:
                    throw new NotImplementedException("An unknown type of AcwMaster was passed in to SetMasterLevel.");
            }
        }

        /// <summary>
        /// Intensity masters are read synchronously from the server. Speed-type and AB masters
        /// return the cached Info.Level, or 0 while Info is not yet populated. A null handle
        /// returns 0.
        /// </summary>
        public float GetMasterLevelFromTitan(MasterHandle handle)
        {
            if (handle != null)
            {
                AcwMaster master = handle.Master;
                switch (master.Type)
                {
                    case AcwMasterType.GrandMaster:
                    case AcwMasterType.SwopMaster:
                    case AcwMasterType.FlashMaster:
                    case AcwMasterType.PresetMaster:
                    case AcwMasterType.PlaybackMaster:
                        return this.TitanMasters.GetMasterLevel(handle.MasterId);
                    case AcwMasterType.RateGrandMaster:
                    case AcwMasterType.RateMaster:
                    case AcwMasterType.BpmMaster:
                    case AcwMasterType.SizeGrandMaster:
                    case AcwMasterType.SpeedMaster:
                    case AcwMasterType.AbMaster:
                        if (handle.Info == null)
                        {
                            return 0;
                        }

                        return handle.Info.Level;
                    default:
                        throw new NotImplementedException("An unknown type of AcwMaster was passed in to GetMasterLevel.");
                }
            }

            return 0;
        }

        /// <summary>
        /// Sets an absolute BPM on a rate master. TapTempo uses it as the callback for rate and
        /// rate grand masters.
        /// </summary>
        public void SetRateMasterBPM(int masterId, float bpm)
        {
            this.TitanMasters.SetRateMasterBPM(this.Session.ClientId, masterId, LevelAdjust.Absolute(bpm));
        }

        /// <summary>
        /// Ignored while GrandMasterEnabled is false. Otherwise it sends a LevelMatch built from
        /// the old and new fader values and then refreshes the output level.
        /// </summary>
        [MenuAction("SetGrandMasterFaderLevel", "Set Grand Master Level")]
        public virtual void SetGrandMasterFaderLevel(float? oldValue, float value)
        {
            if (this.GrandMasterEnabled)
            {
                this.SetMasterLevel(AcwMaster.GrandMaster, LevelAdjust.LevelMatch(oldValue, value));
                this.RefreshGrandMasterOutput();
            }
        }

        /// <summary>
        /// During blackout the output is forced to 0, which the setter marks as critically low.
        /// Otherwise the output is the grand master's FaderLevel, which is computed by
        /// GetLevelUnflashed. The grand master handle and its Info must both be available.
        /// </summary>
        public void RefreshGrandMasterOutput()
        {
            this.GrandMasterOutputLevel = this.IsDeskBlackedOut ? 0.0f : this.GetMasterHandle(AcwMaster.GrandMaster).Info.FaderLevel;
        }

        /// <summary>
        /// Writes both PlaybackLevel and PlaybackFaderLevel. The fader level keeps the physical
        /// position so that Restore can return to it after a flash or swop, which write only
        /// PlaybackLevel. When initialising, it also fires the change events for the level
        /// property.
        /// </summary>
        [MenuAction("PlaybackLevel", "Set Playback Master Level")]
        public virtual void PlaybackLevel(float? oldValue, float value, bool initalise)
        {
            this.SetMasterLevel(AcwMaster.PlaybackMaster, LevelAdjust.LevelMatch(oldValue, value));
            this.Provider.SetProperty("Masters.PlaybackLevel", value);
            this.Provider.SetProperty("Masters.PlaybackFaderLevel", value);
            if (initalise)
            {
                this.Provider.FirePropertyChangedEvents("Masters.PlaybackLevel");
            }
        }

        /// <summary>
        /// Drives playback to the current FlashLevel property but leaves PlaybackFaderLevel alone,
        /// so Restore can undo the flash.
        /// </summary>
        [MenuAction("PlaybackFlash", "Flash Playback Master")]
        public void PlaybackFlash()
        {
            float value = this.Provider.GetPropertyFloat("Masters.FlashLevel");
            this.SetMasterLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(value));
            this.Provider.SetProperty("Masters.PlaybackLevel", value);
        }

        /// <summary>
        /// Playback goes to the swop level and preset goes to 0. Both fader-level properties stay
        /// untouched for Restore.
        /// </summary>
        [MenuAction("PlaybackSwop", "Swop Playback Master")]
        public void PlaybackSwop()
        {
            float value = this.Provider.GetPropertyFloat("Masters.SwopLevel");
            this.SetMasterLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(value));
            this.Provider.SetProperty("Masters.PlaybackLevel", value);

            this.SetMasterLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(0));
            this.Provider.SetProperty("Masters.PresetLevel", 0);
        }

        /// <summary>
        /// The preset counterpart of PlaybackLevel. It keeps PresetLevel and PresetFaderLevel in
        /// step and fires change events when initialising.
        /// </summary>
        [MenuAction("PresetLevel", "Set Master Level")]
        public virtual void PresetLevel(float? oldValue, float value, bool initalise)
        {
            this.SetMasterLevel(AcwMaster.PresetMaster, LevelAdjust.LevelMatch(oldValue, value));
            this.Provider.SetProperty("Masters.PresetLevel", value);
            this.Provider.SetProperty("Masters.PresetFaderLevel", value);
            if (initalise)
            {
                this.Provider.FirePropertyChangedEvents("Masters.PresetLevel");
            }
        }

        [MenuAction("PresetFlash", "Flash Preset Master")]
        public void PresetFlash()
        {
            float value = this.Provider.GetPropertyFloat("Masters.FlashLevel");
            this.SetMasterLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(value));
            this.Provider.SetProperty("Masters.PresetLevel", value);
        }

        /// <summary>
        /// The mirror of PlaybackSwop: preset goes to the swop level and playback goes to 0.
        /// </summary>
        [MenuAction("PresetSwop", "Swop Preset Master")]
        public void PresetSwop()
        {
            float value = this.Provider.GetPropertyFloat("Masters.SwopLevel");
            this.SetMasterLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(value));
            this.Provider.SetProperty("Masters.PresetLevel", value);

            this.SetMasterLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(0));
            this.Provider.SetProperty("Masters.PlaybackLevel", 0);
        }

        /// <summary>
        /// Returns both masters to their remembered fader positions. For example, with the preset
        /// fader at 0.7 and a flash to 1.0, PresetLevel is 1.0 and PresetFaderLevel is 0.7, so this
        /// sends 0.7 and writes it back to PresetLevel.
        /// </summary>
        [MenuAction("Restore", "Release Master Flash")]
        public void Restore()
        {
            float pValue = this.Provider.GetPropertyFloat("Masters.PresetFaderLevel");
            this.SetMasterLevel(AcwMaster.PresetMaster, LevelAdjust.Absolute(pValue));
            this.Provider.SetProperty("Masters.PresetLevel", pValue);

            pValue = this.Provider.GetPropertyFloat("Masters.PlaybackFaderLevel");
            this.SetMasterLevel(AcwMaster.PlaybackMaster, LevelAdjust.Absolute(pValue));
            this.Provider.SetProperty("Masters.PlaybackLevel", pValue);
            this.RefreshGrandMasterOutput();
        }

        /// <summary>
        /// Besides moving the flash master, it records the new level in the FlashLevel property,
        /// which PlaybackFlash and PresetFlash read.
        /// </summary>
        [MenuAction("FlashLevel", "Flash Master")]
        public virtual void FlashLevel(float? oldValue, float newValue)
        {
            this.SetMasterLevel(AcwMaster.FlashMaster, LevelAdjust.LevelMatch(oldValue, newValue));
            this.Provider.SetProperty("Masters.FlashLevel", newValue);
        }

        /// <summary>
        /// Records the level in the SwopLevel property, which PlaybackSwop and PresetSwop read.
        /// </summary>
        [MenuAction("SwopLevel", "Swop Master")]
        public virtual void SwopLevel(float? oldValue, float newValue)
        {
            this.SetMasterLevel(AcwMaster.SwopMaster, LevelAdjust.LevelMatch(oldValue, newValue));
            this.Provider.SetProperty("Masters.SwopLevel", newValue);
        }

        public virtual void RateGrandMasterLevel(LevelAdjust level)
        {
            this.SetMasterLevel(AcwMaster.RateGrandMaster, level);
        }

        public virtual void RateLevel(int index, LevelAdjust level)
        {
            this.SetMasterLevel(new AcwMaster(AcwMasterType.RateMaster, index), level);
        }

        /// <summary>
        /// Needs a resolved handle with populated Info, and otherwise does nothing. When
        /// SpeedMultiplierOnFader is set, the fader drives the speed multiplier instead of the BPM
        /// level.
        /// </summary>
        public virtual void SetBPM(int index, LevelAdjust level)
        {
            var acwmaster = new AcwMaster(AcwMasterType.BpmMaster, index);
            var bpmMaster = this.GetMasterHandle(acwmaster);
            if (bpmMaster != null && bpmMaster.Info != null)
            {
                if (bpmMaster.Info.SpeedMultiplierOnFader)
                {
                    this.SetSpeedMultiplier(acwmaster, level);
                }
                else
                {
                    this.SetMasterLevel(acwmaster, level);
                }
            }
        }

        /// <summary>
        /// Sets the speed multiplier of master specified by master index/type, by a greater than 0 and less than and equal to 1 float. Levels of great than 1 or
        /// less than or equal to zero should be specified explicitly
        /// </summary>
        /// <param name="master">The master whose rate is to be set</param>
        /// <param name="level">The speed to set the rate to</param>
        private void SetSpeedMultiplier(AcwMaster master, LevelAdjust level)
        {
            // Throws when no masters client exists. It returns quietly for a missing or disabled
            // handle or when Info has not arrived, so the multiplier is not changed in those
            // cases.
            if (this.TitanMasters == null)
            {
                throw new TitanNotConnectedException("Masters");
            }

            var masterHandle = this.GetMasterHandle(master);
            if (masterHandle == null || masterHandle.Disabled)
            {
                return;
            }

            var masterInfo = masterHandle.Info;
            if (masterInfo == null)
            {
                return;
            }

            this.TitanMasters.SetSpeedMultiplier(masterHandle.MasterId, level, this.Session.ClientId);
        }

        /// <summary>
        /// Works from the cached Info.SpeedMultiplier, so Info must already be populated. For
        /// example, 1.5 becomes 3 when doubling and 0.75 when halving, and the result is sent as an
        /// absolute value. Non-BPM masters are ignored.
        /// </summary>
        [MenuAction("DoubleOrHalfSpeedMultiplier")]
        public void DoubleOrHalfSpeedMultiplier(Handle handle, bool doubling)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null && masterHandle.Master.Type == AcwMasterType.BpmMaster)
            {
                double speed = masterHandle.Info.SpeedMultiplier;
                if (doubling)
                {
                    speed = speed * 2;
                }
                else
                {
                    speed = speed / 2;
                }
                this.TitanMasters.SetSpeedMultiplier(masterHandle.MasterId, LevelAdjust.Absolute((float)speed, false), this.Session.ClientId);
            }
        }

        /// <summary>
        /// Sends an absolute multiplier of 0, only for BPM masters.
        /// </summary>
        [MenuAction("ZeroSpeedMultiplier")]
        public void ZeroSpeedMultiplier(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null && masterHandle.Master.Type == AcwMasterType.BpmMaster)
            {
                this.TitanMasters.SetSpeedMultiplier(masterHandle.MasterId, LevelAdjust.Absolute(0, false), this.Session.ClientId);
            }
        }

        /// <summary>
        /// Sets the level of master specified by master index/type, by a greater than 0 and less than and equal to 1 float. Levels of great than 1 or
        /// less than or equal to zero should be specified explicitly
        /// </summary>
        /// <param name="acwMaster">The master to set</param>
        /// <param name="level">The level to set the master to</param>
        /// <exception cref="TitanNotConnectedException">If the Titan service is not connected</exception>
        private void SetMasterLevel(AcwMaster acwMaster, LevelAdjust level)
        {
            // Every typed level change ends here. It throws when disconnected. It quietly skips a
            // master with no handle, a handle that OnMasterABModeChange has disabled, or one whose
            // Info has not arrived.
            if (this.TitanMasters == null)
            {
                throw new TitanNotConnectedException("Masters");
            }

            var masterHandle = this.GetMasterHandle(acwMaster);
            if (masterHandle == null || masterHandle.Disabled)
            {
                return;
            }

            var masterInfo = masterHandle.Info;
            if (masterInfo == null)
            {
                return;
            }

            this.TitanMasters.SetMasterLevel(this.Session.ClientId, masterHandle.MasterId, level);
        }

        #endregion

        #region Flash Menu

        /// <summary>
        /// Read from the provider on every call, so a change to Global.MasterHandleGroups takes
        /// effect on the next IsAllowedGroup check.
        /// </summary>
        private string AllowedHandleGroups
        {
            get { return this.Provider.GetPropertyString("Global.MasterHandleGroups"); }
        }

        /// <summary>
        /// Flash, ClearFlash, DeadBlackOut and BlackOutDesk all use FlashMaster and differ only in
        /// the two flags. ClearFlash sends false under both values of the first flag.
        /// </summary>
        [MenuAction("Flash", "Flash Master")]
        public void Flash(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.FlashMaster(masterHandle.TitanId, true, true, this.Session.ClientId);
            }
        }

        [MenuAction("ClearFlash", typeof(ItemHandleHandler))]
        public void ClearFlash(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.FlashMaster(masterHandle.TitanId, true, false, this.Session.ClientId);
                this.TitanMasters.FlashMaster(masterHandle.TitanId, false, false, this.Session.ClientId);
            }
        }

        [MenuAction("DeadBlackOut", typeof(ItemHandleHandler))]
        public void DeadBlackOut(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.FlashMaster(masterHandle.TitanId, false, true, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Toggles between the two ends of the range. A current level above 0, for example 0.3,
        /// latches to 0, and a level of 0 latches to 1. Info must be populated.
        /// </summary>
        [MenuAction("Latch", "Latch Master")]
        public void Latch(Handle handle)
        {
            MasterHandle masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.SetMasterLevel(this.Session.ClientId, masterHandle.MasterId, LevelAdjust.Absolute((float)(masterHandle.Info.Level > 0 ? 0 : 1)));
            }
        }

        /// <summary>
        /// Passed with each tapped BPM to SetAndSyncMaster.
        /// </summary>
        public bool CompensateTappedTempo
        {
            get { return this.compensateTappedTempoProperty.Value; }
            set { this.compensateTappedTempoProperty.Value = value; }
        }

        [MenuProperty("CompensateTappedTempo", false)]
        private readonly DistributedProperty<bool> compensateTappedTempoProperty = new DistributedProperty<bool>(true);

        public bool ResetSpeedMultiplierOnTap
        {
            get { return this.resetSpeedMultiplierOnTapProperty.Value; }
            set { this.resetSpeedMultiplierOnTapProperty.Value = value; }
        }

        [MenuProperty("ResetSpeedMultiplierOnTap", false)]
        private readonly DistributedProperty<bool> resetSpeedMultiplierOnTapProperty = new DistributedProperty<bool>(false);

        /// <summary>
        /// Keeps track of taps in time to compute the average tempo of the taps.
        /// </summary>
        private TapBufferDictionary<int> tapBuffer;

        /// <summary>
        /// The first tap for a master registers a buffer entry with a seed value and a callback.
        /// BPM masters are seeded from Info.Level and call SetAndSyncMaster with the tap time. Rate
        /// masters are seeded from RateBPM and call SetRateMasterBPM. Every tap is stamped in
        /// server time so that the computed tempo lines up with the server.
        /// </summary>
        [MenuAction("TapTempo", "Tap Tempo")]
        public void TapTempo(Handle handle, System.DateTime panelTimeStamp)
        {
            var rateHandle = handle as ScaleableMasterHandle;
            if(rateHandle != null){
                if (!this.tapBuffer.Contains(rateHandle.MasterId))
                {
                    AcwMaster master = rateHandle.Master;
                    switch (master.Type)
                    {
                        case AcwMasterType.BpmMaster:
                            this.tapBuffer.Add(rateHandle.MasterId, rateHandle.Info.Level, (id, bpm, time) => this.SetAndSyncMaster(rateHandle.MasterId, bpm, new DateTime(time.Ticks)));
                            break;
                        case AcwMasterType.RateMaster:
                        case AcwMasterType.RateGrandMaster:
                            this.tapBuffer.Add(rateHandle.MasterId, rateHandle.Info.RateBPM, (id, bpm, time) => this.SetRateMasterBPM(id, (float)bpm));
                            break;
                    }
                }
                this.tapBuffer.Tap(rateHandle.MasterId, this.Session.ConvertLocalTimeToServerTime(panelTimeStamp));
            }
        }

        /// <summary>
        /// Passes both tap options with the BPM and time. The public overload resolves the id from
        /// the master type through the cache first.
        /// </summary>
        private void SetAndSyncMaster(int masterId, double bpm, DateTime time)
        {
            this.TitanMasters.SetAndSyncMaster(this.Session.ClientId, masterId, bpm, time, this.CompensateTappedTempo, this.ResetSpeedMultiplierOnTap);
        }

        public void SetAndSyncMaster(AcwMaster master, double bpm, DateTime time)
        {
            this.SetAndSyncMaster(this.GetMasterIdFromMasterType(master), bpm, time);
        }

        #endregion

        #region Encoder Parameter Control

        /// <summary>
        /// This is used to inform front ends if there's a valid connected master
        /// Mainly useful to set colour of an item that connects to masters using the UI
        /// </summary>
        public bool IsMasterConnected
        {
            get { return this.isMasterConnected.Value; }
            set { this.isMasterConnected.Value = value; }
        }

        [MenuProperty("IsMasterConnected", false)]
        private readonly MenuProperty<bool> isMasterConnected = new MenuProperty<bool>(false);

        private MasterHandle connectedHandle;
        /// <summary>
        /// Does nothing when the same handle is set again. On connect, IsMasterConnected is set
        /// first because the ConnectedMaster getters return null, None or 0 while it is false. A
        /// single update event is then raised for listeners. Disconnecting raises no event.
        /// </summary>
        public MasterHandle ConnectedHandle
        {
            get { return this.connectedHandle; }

            set
            {
                if (this.connectedHandle != value)
                {
                    this.connectedHandle = value;
                    if (this.connectedHandle != null)
                    {
                        this.IsMasterConnected = true;
                        this.ConnectedMasterInformation = this.connectedHandle.Info;
                        this.OnConnectedMasterUpdated(this, null);
                    }
                    else
                    {
                        this.IsMasterConnected = false;
                        this.ConnectedMasterInformation = null;
                    }
                }
            }
        }

        private MastersStateInfo connectedMasterInformation;
        /// <summary>
        /// Unsubscribes from the previous info before subscribing to the new one, so only the
        /// connected master's MasterLevelUpdated and Updated events reach ConnectedMasterUpdated.
        /// </summary>
        public MastersStateInfo ConnectedMasterInformation
        {
            get
            {
                if (!this.IsMasterConnected)
                {
                    return null;
                }

                return this.connectedMasterInformation;
            }
            set
            {
                if (this.connectedMasterInformation != value)
                {
                    if (this.connectedMasterInformation != null)
                    {
                        this.connectedMasterInformation.MasterLevelUpdated -= this.OnConnectedMasterUpdated;
                        this.connectedMasterInformation.Updated -= this.OnConnectedMasterUpdated;
                    }
                    this.connectedMasterInformation = value;

                    if (this.connectedMasterInformation != null)
                    {
                        this.connectedMasterInformation.MasterLevelUpdated += this.OnConnectedMasterUpdated;
                        this.connectedMasterInformation.Updated += this.OnConnectedMasterUpdated;
                    }
                }
            }
        }

        public event EventHandler ConnectedMasterUpdated;
        /// <summary>
        /// Relays the original sender, so listeners see either the info object or this controller.
        /// </summary>
        private void OnConnectedMasterUpdated(object sender, EventArgs e)
        {
            if (this.ConnectedMasterUpdated != null)
            {
                this.ConnectedMasterUpdated(sender, e);
            }
        }

        /// <summary>
        /// Reports None while disconnected, which makes every IsTypeOfSpeedMaster check in this
        /// region fail and turns the encoder actions into no-ops.
        /// </summary>
        public AcwMasterType ConnectedMasterType
        {
            get
            {
                if (!this.IsMasterConnected)
                {
                    return AcwMasterType.None;
                }

                return this.ConnectedMasterInformation.Type;
            }
        }

        [MenuAction("IsConnectedMasterBPM")]
        public bool IsConnectedMasterBPM()
        {
            return this.ConnectedMasterType == AcwMasterType.BpmMaster;
        }

        public int ConnectedMasterId
        {
            get
            {
                if (!this.IsMasterConnected)
                {
                    return 0;
                }

                return this.ConnectedMasterInformation.MasterId;
            }
        }

        /// <summary>
        /// The getter returns the level only for speed-type masters and 0 otherwise. The setter
        /// sends an absolute level only when it differs from the cached one. Compound assignments
        /// such as += read through the getter first, so a cached 0.4 nudged up becomes 0.8.
        /// </summary>
        public float ConnectedMasterLevel
        {
            get
            {
                if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType))
                {
                    return this.ConnectedMasterInformation.Level;
                }

                return 0;
            }

            private set
            {
                if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType) && this.ConnectedMasterInformation.Level != value)
                {
                    this.TitanMasters.SetMasterLevel(this.Session.ClientId, this.ConnectedMasterId, LevelAdjust.Absolute(value, false));
                }
            }
        }

        /// <summary>
        /// Scales the raw step by acceleration/540 × 2.5. For example, a step of 1 at acceleration
        /// 540 gives 2.5, and 250 for a BPM master after the extra ×100. The result is sent as a
        /// delta.
        /// </summary>
        [MenuAction("IncrementConnectedMasterLevel")]
        public void IncrementConnectedMasterLevel(float level, float acceleration)
        {
            if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType))
            {
                level *= (acceleration / 540) * 2.5f;
                if (this.IsConnectedMasterBPM())
                {
                    level *= 100;
                }
                this.TitanMasters.SetMasterLevel(this.Session.ClientId, this.ConnectedMasterId, LevelAdjust.Delta(level, false));
            }
        }

        /// <summary>
        /// Input is a percentage for non-BPM masters, so 75 becomes 0.75. BPM masters take the
        /// value as given. It then goes through the ConnectedMasterLevel setter, which skips
        /// unchanged values.
        /// </summary>
        [MenuAction("SetConnectedMasterLevel")]
        public void SetConnectedMasterLevel(float level)
        {
            if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType))
            {
                if (!this.IsConnectedMasterBPM())
                {
                    level /= 100;
                }
                this.ConnectedMasterLevel = level;
            }
        }

        /// <summary>
        /// One-shot timer that resets the edge sync to 0 after 200 ms without wheel movement. It is
        /// created lazily and set back to null when it fires.
        /// </summary>
        private System.Threading.Timer edgeTimer;

        private readonly InvokeQueue edgeSyncQueue = new InvokeQueue(true);

        private float connectedEdgeSync;
        /// <summary>
        /// Applies only to BPM masters. The queued action reads the field when it runs rather than
        /// capturing the value, so it sends the latest edge value.
        /// </summary>
        public float ConnectedMasterEdgeSync
        {
            get { return this.connectedEdgeSync; }
            private set
            {
                if (this.ConnectedMasterType == AcwMasterType.BpmMaster)
                {
                    this.connectedEdgeSync = value;
                    this.edgeSyncQueue.UniqueInvoke(this.ConnectedMasterId, new Action<int>((masterId) =>
                    {
                        this.TitanMasters.AdjustMasterEdgeTime(this.Session.ClientId, masterId, this.connectedEdgeSync);
                        System.Threading.Thread.Sleep(200); // do this so that the extra update to view does not occur;
                    }), this.ConnectedMasterId);
                    this.OnConnectedMasterUpdated(this, null);
                }
            }
        }

        /// <summary>
        /// Scales the wheel step by acceleration/54 × 250, so a step of 1 at acceleration 54 gives
        /// 250. It then re-arms the 200 ms reset timer.
        /// </summary>
        [MenuAction("IncrementConnectedMasterEdgeSync")]
        public void IncrementConnectedMasterEdgeSync(float wheelDelta, float acceleration)
        {
            if (this.ConnectedMasterType == AcwMasterType.BpmMaster)
            {
                wheelDelta *= (acceleration / 54) * 250;
                this.ConnectedMasterEdgeSync = wheelDelta;
                this.SetConnectedMasterEdgeTimeout();
            }
        }

        /// <summary>
        /// Each call pushes the deadline back by another 200 ms. When the timer finally fires on a
        /// thread-pool thread, it zeroes the edge sync, which queues a zero adjustment, and then
        /// disposes itself.
        /// </summary>
        private void SetConnectedMasterEdgeTimeout()
        {
            if (this.edgeTimer == null)
            {
                this.edgeTimer = new System.Threading.Timer((obj) =>
                {
                    this.ConnectedMasterEdgeSync = 0;
                    this.edgeTimer.Dispose();
                    this.edgeTimer = null;
                }, null, 200, System.Threading.Timeout.Infinite);
            }
            else
            {
                this.edgeTimer.Change(200, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Multiplies the step by ten before the normal wheel handling.
        /// </summary>
        [MenuAction("IncrementWheelParameterFast", "Wheel SpeedMaster {0}")]
        public void IncrementWheelParameterFast(int wheelIndex, float value)
        {
            this.IncrementWheelParameter(wheelIndex, value * 10);
        }

        /// <summary>
        /// Wheel 0 adjusts the level: a step of 0.01 becomes +0.025, or +2.5 for a BPM master,
        /// applied through the level setter. Wheel 1 sets the edge sync to step × 2500 for BPM
        /// masters only and arms the reset timer. Other wheel indexes and non-speed masters are
        /// ignored.
        /// </summary>
        [MenuAction("IncrementWheelParameter", "Wheel SpeedMaster {0}")]
        public void IncrementWheelParameter(int wheelIndex, float value)
        {
            if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType))
            {
                switch (wheelIndex)
                {
                    case 0:
                        ActionScript.AnnotateContextDescription("Level");
                        value *= 2.5f;
                        if (this.IsConnectedMasterBPM())
                        {
                            value *= 100;
                        }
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
        }

        /// <summary>
        /// Only wheel 0 on speed-type masters is affected. It doubles or halves the cached level,
        /// so 60 becomes 120 or 30.
        /// </summary>
        public void NudgeConnectedMasterWheelParameter(int wheelIndex, bool nudgeUp)
        {
            if (MasterTypeExtensions.IsTypeOfSpeedMaster(this.ConnectedMasterType) && wheelIndex == 0)
            {
                if (nudgeUp)
                {
                    this.ConnectedMasterLevel *= 2.0f;
                }
                else
                {
                    this.ConnectedMasterLevel /= 2.0f;
                }
            }
        }

        /// <summary>
        /// Resets the connected master's level on the server, only while a master is connected.
        /// </summary>
        [MenuAction("ReleaseConnectedMaster", "Release Connected Master")]
        public void ReleaseConnectedMaster()
        {
            if (this.IsMasterConnected)
            {
                this.TitanMasters.ResetMasterLevel(this.Session.CreateToken(null), this.ConnectedMasterId);
            }
        }

        [MenuAction("ReleaseConnectedMasterProperty", "Release Connected Master Property")]
        public void ReleaseConnectedMasterProperty(string propertyId)
        {
            if (this.IsMasterConnected)
            {
                this.TitanMasters.ReleaseSpeedMasterProperty(this.Session.ClientId, this.ConnectedMasterId, propertyId);
            }
        }

        /// <summary>
        /// Only speed-type masters can be connected. Any other handle leaves the current connection
        /// as it was.
        /// </summary>
        [MenuAction("ConnectToMaster")]
        public void ConnectToMaster(Handle handle)
        {
            MasterHandle masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                if (MasterTypeExtensions.IsTypeOfSpeedMaster(masterHandle.Master.Type))
                {
                    this.ConnectedHandle = masterHandle;
                }
            }
        }

        [MenuAction("DisconnectMaster")]
        public void DisconnectMaster()
        {
            this.ConnectedHandle = null;
        }

        #endregion

        #region Projector Speed Menu

        /// <summary>
        /// The speed source whose master handle is currently highlighted.
        /// </summary>
        private AcwSpeedSource ProgrammerSpeedSource;

        /// <summary>
        /// Clears the highlight on the previous source's master, stores the new source, and then
        /// highlights its master. Fade and UseFeatureTiming have no master, so they are skipped on
        /// both sides.
        /// </summary>
        public void UpdateProgrammerSpeedSourceHighlight(AcwSpeedSource speedSource)
        {
            if (this.ProgrammerSpeedSource != AcwSpeedSource.Fade && this.ProgrammerSpeedSource != AcwSpeedSource.UseFeatureTiming)
            {
                MasterHandle lastMaster = this.GetMasterHandle((AcwMaster)this.ProgrammerSpeedSource);
                if (lastMaster != null)
                {
                    lastMaster.Selected = false;
                }
            }

            this.ProgrammerSpeedSource = speedSource;

            if (this.ProgrammerSpeedSource != AcwSpeedSource.Fade && this.ProgrammerSpeedSource != AcwSpeedSource.UseFeatureTiming)
            {
                MasterHandle currentMaster = this.GetMasterHandle((AcwMaster)this.ProgrammerSpeedSource);
                if (currentMaster != null)
                {
                    currentMaster.Selected = true;
                }
            }
        }

        #endregion

        #region Nudger Menu

        /// <summary>
        /// The step is +0.05 of the level, or +1 (second argument false) when the fader drives the
        /// speed multiplier. Info must be populated.
        /// </summary>
        [MenuAction("NudgeUp", "Nudge Master", repeat: true)]
        public void NudgeUp(Handle handle)
        {
            var masterHandle = handle as MasterHandle;

            if (masterHandle != null)
            {
                if (!masterHandle.Info.SpeedMultiplierOnFader)
                {
                    this.SetMasterLevel(masterHandle, LevelAdjust.Delta(0.05f), false);
                }
                else
                {
                    this.SetMasterLevel(masterHandle, LevelAdjust.Delta(1.0f, false), false);
                }
            }
        }

        /// <summary>
        /// The downward counterpart: -0.05, or -1 when the fader drives the multiplier.
        /// </summary>
        [MenuAction("NudgeDown", "Nudge Master", repeat: true)]
        public void NudgeDown(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                if (!masterHandle.Info.SpeedMultiplierOnFader)
                {
                    this.SetMasterLevel(masterHandle, LevelAdjust.Delta(-0.05f), false);
                }
                else
                {
                    this.SetMasterLevel(masterHandle, LevelAdjust.Delta(-1.0f, false), false);
                }
            }
        }

        #endregion

        #region AB Master

        /// <summary>
        /// The Active flag stops a second press from entering programmer AB mode again.
        /// </summary>
        [MenuAction("EnterABMode", "Enter AB Mode")]
        public void EnterABMode(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null && !abHandle.Active)
            {
                this.fixtureController.Programmers.EnterABMode();
                abHandle.Active = true;
            }
        }

        /// <summary>
        /// Exits programmer AB mode only for an Active handle, so repeated or bulk calls are
        /// harmless no-ops.
        /// </summary>
        [MenuAction("ExitDiscardABMode", "Exit AB Mode")]
        public void ExitDiscardABMode(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null && abHandle.Active)
            {
                this.fixtureController.Programmers.ExitABMode();
                abHandle.Active = false;
            }
        }

        [MenuAction("Commit", "Commit AB Mode")]
        public void Commit(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                this.CommitMaster(abHandle, AcwTimeSpan.NotUsed, false);
            }
        }

        [MenuAction("CommitExit", "Commit AB Mode")]
        public void CommitExit(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                this.CommitMaster(abHandle, AcwTimeSpan.NotUsed, true);
            }
        }

        [MenuAction("CommitTimed", "Timed Commit AB Mode")]
        public void CommitTimed(Handle handle, float fadeTime)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                this.CommitMaster(abHandle, AcwTimeSpan.FromSeconds(fadeTime), false);
            }
        }

        [MenuAction("CommitExitTimed", "Timed Commit AB Mode")]
        public void CommitExitTimed(Handle handle, float fadeTime)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                this.CommitMaster(abHandle, AcwTimeSpan.FromSeconds(fadeTime), true);
            }
        }

        /// <summary>
        /// Ignored unless the handle is Active. A committing exit also clears Active so the handle
        /// matches the programmers' state.
        /// </summary>
        private void CommitMaster(ABMasterHandle masterHandle, AcwTimeSpan time, bool exitABMode)
        {
            if (masterHandle.Active)
            {
                fixtureController.Programmers.CommitABMode(time, exitABMode);
                if (exitABMode)
                {
                    masterHandle.Active = false;
                }
            }
        }

        /// <summary>
        /// Active follows the programmers' result: true when AB mode was entered, false when it was
        /// discarded.
        /// </summary>
        [MenuAction("EnterExitDiscard", "Enter/Exit AB Mode")]
        public void EnterExitDiscard(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                if (this.fixtureController.Programmers.EnterOrDiscardABMode())
                {
                    // entered ab mode
                    abHandle.Active = true;
                }
                else
                {
                    // exited ab mode
                    abHandle.Active = false;
                }
            }
        }

        /// <summary>
        /// The handle is marked Active after every call, whether the programmers entered or
        /// committed.
        /// </summary>
        [MenuAction("EnterCommitABMode", "Enter/Commit AB Mode")]
        public void EnterCommitABMode(Handle handle)
        {
            ABMasterHandle abHandle = handle as ABMasterHandle;
            if (abHandle != null)
            {
                this.fixtureController.Programmers.EnterOrCommitABMode();
                abHandle.Active = true;
            }
        }

        [MenuAction("PreloadABState", "Preload AB State")]
        public void PreloadABState(AcwTimeSpan preloadTime)
        {
            fixtureController.Programmers.PreloadABState(preloadTime);
        }

        #endregion

        #region Titan Service

        /// <summary>
        /// Gets or sets the current session
        /// </summary>
        public ITitanSession Session
        {
            // Moves the Connected and Disconnected handlers from the old session to the new one.
            // Assigning the same session again removes and re-adds them, so they are never
            // doubled. The session is also pushed to every child that is an ITitanController.
            get
            {
                return this.session;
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

                foreach (var child in this.childControllers)
                {
                    if (child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }
            }
        }

        private ITitanSession session;

        /// <summary>
        /// Gets the Titan Master Events Client
        /// </summary>
        protected TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> MasterEventsClient
        {
            get { return this.titanMasterEventsClient; }
            // Swaps all six callback subscriptions with the client. Setting null detaches them,
            // which OnSessionDisconnected relies on.
            set
            {
                if (this.titanMasterEventsClient != value)
                {
                    if (this.titanMasterEventsClient != null)
                    {
                        this.titanMasterEventsClient.CallbackEvents.MasterLevelChanged -= this.MasterCallbackEvent_MasterLevelChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterLegendChanged -= this.MasterCallbackEvent_MasterLegendChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterReleased -= this.MasterCallbackEvent_MasterReleased;
                        this.titanMasterEventsClient.CallbackEvents.MasterPropertyChanged -= MasterCallbackEvent_MasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.SpeedMasterPropertyChanged -= MasterCallbackEvent_SpeedMasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterABModeChange -= this.MasterCallbackEvent_MasterABModeChange;
                    }

                    this.titanMasterEventsClient = value;

                    if (this.titanMasterEventsClient != null)
                    {
                        this.titanMasterEventsClient.CallbackEvents.MasterLevelChanged += this.MasterCallbackEvent_MasterLevelChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterLegendChanged += this.MasterCallbackEvent_MasterLegendChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterReleased += this.MasterCallbackEvent_MasterReleased;
                        this.titanMasterEventsClient.CallbackEvents.MasterPropertyChanged += MasterCallbackEvent_MasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.SpeedMasterPropertyChanged += MasterCallbackEvent_SpeedMasterPropertyChanged;
                        this.titanMasterEventsClient.CallbackEvents.MasterABModeChange += MasterCallbackEvent_MasterABModeChange;
                    }
                }
            }
        }

        private TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> titanMasterEventsClient;

        private TitanClientAdaptor<Acw.Titan.IIntensityMasters, INullInterface> titanMastersClient;

        private TitanClientAdaptor<Acw.Titan.IFixtures, INullInterface> titanFixturesClient;

        /// <summary>
        /// Gets the Titan Master Events Interface
        /// </summary>
        public virtual IMasterEvents TitanMasterEvents
        {
            get { return this.MasterEventsClient == null ? null : this.MasterEventsClient.Client; }
        }

        /// <summary>
        /// Null until OnSessionConnected and after disconnect. Callers such as the private
        /// SetMasterLevel throw TitanNotConnectedException in that state. Most other members would
        /// fail on dereference.
        /// </summary>
        protected virtual Acw.Titan.IIntensityMasters TitanMasters
        {
            get { return this.titanMastersClient == null ? null : this.titanMastersClient.Client; }
        }

        protected virtual Acw.Titan.IFixtures TitanFixtures
        {
            get { return this.titanFixturesClient == null ? null : this.titanFixturesClient.Client; }
        }

        /// <summary>
        /// Obtains the fixtures and masters clients, then an events client at sixty hertz. It
        /// subscribes with allow-all filters to masters, speed masters, legends, AB mode changes
        /// and releases for this client id. The second delegate unsubscribes everything for the
        /// same id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.titanFixturesClient = this.Session.GetClient<Acw.Titan.IFixtures>();
            this.titanMastersClient = this.Session.GetClient<Acw.Titan.IIntensityMasters>();

            this.MasterEventsClient = this.Session.GetClient<IMasterEvents, INotifyMasterEventsEvents>(c =>
                {
                    c.EventFrequency = AcwEventSubscriptionFrequency.SixtyHertz;
                    c.Subscribe(MasterEvents.Masters, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                    c.Subscribe(MasterEvents.SpeedMasters, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                    c.Subscribe(MasterEvents.MasterLegends, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                    c.Subscribe(MasterEvents.MasterABModeChange, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                    c.Subscribe(MasterEvents.MasterReleased, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                }, c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
        }
        
        /// <summary>
        /// Clearing MasterEventsClient through its setter detaches every callback before the
        /// clients are dropped.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.MasterEventsClient = null;
            this.titanFixturesClient = null;
            this.titanMastersClient = null;
        }

        /// <summary>
        /// Legend, property and speed-property changes all trigger a full asynchronous info refresh
        /// per reported id.
        /// </summary>
        private void MasterCallbackEvent_MasterLegendChanged(object sender, MasterLegendChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Value.Id);
            }
        }

        /// <summary>
        /// Level changes avoid a full refresh. The info update is marshalled with BeginInvoke,
        /// while the preset and playback level properties are written immediately on the callback
        /// thread. GetMasterHandle may create an Unassigned placeholder for an id not seen before.
        /// </summary>
        private void MasterCallbackEvent_MasterLevelChanged(object sender, MasterLevelChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                var handle = this.GetMasterHandle(change.Value.Id);
                if (handle != null)
                {
                    Action action = () => this.SetMasterLevelUpdateInfo(handle, change.Value.Level, change.Value.Id, new AcwClientId(change.Value.ClientId));

                    this.BeginInvoke(action);

                    switch (handle.Master.Type)
                    {
                        case AcwMasterType.PresetMaster:
                            this.Provider.SetProperty("Masters.PresetLevel", change.Value.Level);
                            break;
                        case AcwMasterType.PlaybackMaster:
                            this.Provider.SetProperty("Masters.PlaybackLevel", change.Value.Level);
                            break;
                    }
                }
            }
        }

        private void MasterCallbackEvent_SpeedMasterPropertyChanged(object sender, SpeedMasterPropertyChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Value.Id);
            }
        }

        private void MasterCallbackEvent_MasterPropertyChanged(object sender, MasterPropertyChangedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                this.UpdateInfoItemAsync(change.Value.Id);
            }
        }

        /// <summary>
        /// Changes reported with this session's client id are skipped, because the local action
        /// already updated the handle.
        /// </summary>
        private void MasterCallbackEvent_MasterABModeChange(object sender, MasterABModeChangeEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                if (change.Value.ClientId != this.Session.ClientId.ClientId)
                {
                    this.OnMasterABModeChange(change.Value.Id, change.Value.EnterABMode);
                }
            }
        }

        /// <summary>
        /// Only releases made by other clients are handled here. Local releases already went
        /// through Delete.
        /// </summary>
        private void MasterCallbackEvent_MasterReleased(object sender, MasterReleasedEventArgs e)
        {
            foreach (var change in e.Masters.Items)
            {
                if (change.Value.ClientId != this.Session.ClientId.ClientId)
                {
                    this.OnMasterReleased(change.Value.Id);
                }
            }
        }

        /// <summary>
        /// Drops the cached type-to-id entry and releases the handle under a "Master Release"
        /// token. Ids without a mapped handle are ignored.
        /// </summary>
        private void OnMasterReleased(int masterId)
        {
            MasterHandle handle;
            if (this.TitanIdToHandleMap.TryGetValue(masterId, out handle))
            {
                this.MasterTypeToMasterIdMap.Remove(handle.Master);
                this.handleController.ReleaseHandle(this.Session.CreateToken("Master Release"), handle);
            }
        }

        /// <summary>
        /// Sets Disabled on the AB master at index 0 to match the other client's AB mode.
        /// SetMasterLevel and SetSpeedMultiplier skip disabled handles.
        /// </summary>
        private void OnMasterABModeChange(int masterId, bool enterAbMode)
        {
            MasterHandle handle = null;
            if (this.TitanIdToHandleMap.TryGetValue(this.TitanMasters.GetMasterId(AcwMasterType.AbMaster, 0), out handle))
            {
                handle.Disabled = enterAbMode;
            }
        }

        /// <summary>
        /// Refreshes synchronously from the server, only for ids that already have a non-null entry
        /// in infoMap.
        /// </summary>
        private void UpdateMasterInfoItem(int masterId)
        {
            StateInfo info;
            if (this.infoMap.TryGetValue(masterId, out info))
            {
                if (info != null)
                {
                    this.SetMasterLevelUpdatingInfoItem((MastersStateInfo)info, masterId);
                }
            }
        }

        #endregion

        /// <summary>
        /// Assigning null disposes the map through the property setter, and the tap buffer is
        /// disposed and dropped before the base cleanup.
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

        public override string XmlNodeName
        {
            get { return "mastersController"; }
        }

        /// <summary>
        /// Reads nothing from the node and reports no server change. It only re-fetches every
        /// mapped master's info.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
            this.RefreshMasters();
        }

        /// <summary>
        /// Clears the context, taps, saved fader levels and encoder connection. It then reseeds the
        /// properties and re-fetches master info.
        /// </summary>
        public override void Reset()
        {
            this.MasterContext = null;
            this.ContextString = null;

            if (this.tapBuffer != null)
            {
                this.tapBuffer.Reset();
            }

            this.savedFaderLevels.Clear();
            this.ConnectedHandle = null;
            this.RefreshProperties();
            this.RefreshMasters();
        }

        /// <summary>
        /// Handles are synchronised first so that the cache and ids are rebuilt before properties
        /// are reseeded and every master's info is fetched.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            this.SynchroniseHandlesWithTitan(null);
            this.RefreshProperties();
            this.RefreshMasters();
        }

        /// <summary>
        /// Runs one synchronous GetMaster call per mapped handle.
        /// </summary>
        public void RefreshMasters()
        {
            foreach (MasterHandle masterHandle in this.TitanIdToHandleMap.AllHandles)
            {
                this.UpdateMasterInfoItem(masterHandle.MasterId);
            }
        }

        #region IRemoteStateHandleController Members

        public void RegisterInfoClient(object client, Handle handle)
        {
            // mater information is continously updated
        }

        /// <summary>
        /// Fills a MasterId of 0 lazily from the server before the lookup. Any non-master handle
        /// throws ArgumentException, which also applies to GetHaloColour.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                if (masterHandle.MasterId == 0)
                {
                    masterHandle.MasterId = this.TitanMasters.GetMasterId(masterHandle.Master.Type, masterHandle.Master.Index);
                }

                return this.GetInfoItem(masterHandle.MasterId);
            }

            throw new ArgumentException("Attempted to get MasterHandle info for a handle that is not of type MasterHandle", "handle");
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            // no deregistration currently needed for info
        }

        #endregion

        #region IHandleController Members

        public string GetDescription(Handle handle, bool shortDescription)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                return this.GetLegend(masterHandle);
            }

            return string.Empty;
        }

        /// <summary>
        /// Disconnects the encoder if it points at this master. It exits AB mode before the server
        /// reset, then drops the cache entry and releases the handle, all under the caller's token.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                if (masterHandle.MasterId == this.ConnectedMasterId)
                {
                    this.DisconnectMaster();
                }

                if (masterHandle is ABMasterHandle)
                {
                    this.ExitDiscardABMode(handle);
                }

                this.TitanMasters.ResetMaster(token, masterHandle.MasterId);

                this.MasterTypeToMasterIdMap.Remove(masterHandle.Master);
                this.handleController.ReleaseHandle(token, handle);
            }
        }

        /// <summary>
        /// Master handles cannot be copied or linked. Both operations throw this menu error for the
        /// UI to report.
        /// </summary>
        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            throw new ObvolinMenuErrorReportException("Cannot copy a master handle.");
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            this.handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new ObvolinMenuErrorReportException("Cannot link a master handle.");
        }

        /// <summary>
        /// Checks group membership against the list read from Global.MasterHandleGroups. The handle
        /// itself is not inspected.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return ActionParameter.SplitStringList(this.AllowedHandleGroups, true).Contains(group);
        }

        /// <summary>
        /// Notes, icons and user numbers are not stored for masters. The setters do nothing, and
        /// the getters return empty, 0, false or null, so callers must accept a null mapping.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.SetMasterLegend(token, masterHandle.MasterId, newLegend);
            }
        }

        public string GetLegend(Handle handle)
        {
            MasterHandle masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                MastersStateInfo masterInfo = this.GetInfo(masterHandle) as MastersStateInfo;
                if (masterInfo != null)
                {
                    return masterInfo.Legend;
                }
            }

            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Handle handle)
        {
            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            var masterHandle = handle as MasterHandle;
            if (masterHandle != null)
            {
                this.TitanMasters.SetMasterHalo(token, masterHandle.MasterId, newHalo);
            }
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            MastersStateInfo info = this.GetInfo(handle) as MastersStateInfo;

            if (info != null)
            {
                return haloView.GetDisplayHalo(info.Halo, AcwColour.Empty);
            }

            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return AcwUserNumber.Empty;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber
        {
            get
            {
                return false;
            }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }
        /// <summary>
        /// Filters by assignable type, so typeof(MasterHandle) also returns ScaleableMasterHandle
        /// and ABMasterHandle instances.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return this.TitanIdToHandleMap.AllHandles.Where(item => handleType.IsAssignableFrom(item.GetType()));
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return this.GetMasterHandle(id);
        }
        #endregion

        #region InfoController Members

        /// <summary>
        /// Placeholder info that SetMasterLevelUpdatingInfoItem overwrites on the first refresh.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new MastersStateInfo(0, AcwMasterType.GrandMaster, 0.0f, string.Empty, AcwColour.Empty, 0, 1.0f);
        }

        /// <summary>
        /// Skips ids without a handle. If the server reports the master as not found, the info item
        /// is deleted. Communication errors are logged as warnings and leave the info stale until
        /// the next update.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            MasterHandle handle = this.GetMasterHandle(id);
            MastersStateInfo masterInfo = (MastersStateInfo)info;
            if (masterInfo != null && handle != null)
            {
                try
                {
                    // NOTE: This ignores possible concurrent access issues. As it's a 60Hz update it will eventually get updated.
                    this.SetMasterLevelUpdatingInfoItem(masterInfo, id);
                }
                catch (FaultException<TitanNotFoundException>)
                {
                    this.InfoItemDeleted(id);
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
            }
        }

        /// <summary>
        /// Copies every field from a fresh GetMaster call. FaderLevel is computed after Level,
        /// because GetLevelUnflashed reads info.Level when no saved level exists. OnFaderUpdated
        /// receives whether this client set the level. OnUpdated is raised last, so listeners see
        /// the complete state.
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
            masterInfo.SpeedMultiplierFaderDisplayLevel = master.SpeedMultiplierFaderDisplayLevel;
            masterInfo.SpeedMultiplierScale = master.SpeedMultiplierScale;
            masterInfo.Type = master.MasterType.Type;
            masterInfo.Index = master.MasterType.Index;
            masterInfo.Scale = master.Scale;

            MasterHandle masterHandle = this.GetMasterHandle(masterId);
            if (masterHandle != null)
            {
                masterHandle.InvertProgressBar = master.IsInverted;
                masterInfo.FaderLevel = this.GetLevelUnflashed(masterHandle);
                masterInfo.OnFaderUpdated(master.LevelSetByClientId == this.Session.ClientId);
            }

            if (master.MasterType.Type == AcwMasterType.AbMaster)
            {
                this.ProcessABMaster(masterInfo, masterHandle, master.LevelSetByClientId);
            }

            masterInfo.OnUpdated();
        }

        /// <summary>
        /// Auto-commit happens only when this client moved the level, the level equals the scale
        /// (1.0 on a scale of 1.0), and the option includes AutoCommit. The commit stays in AB
        /// mode. With AutoCommitAndInvert, the server inverts the master and the returned flag sets
        /// the progress-bar inversion.
        /// </summary>
        private void ProcessABMaster(MastersStateInfo masterInfo, MasterHandle masterHandle, AcwClientId clientId)
        {
            if (clientId == this.Session.ClientId && masterInfo.Level == masterInfo.Scale && ABMasterFaderOption.HasFlag(ABMasterFaderOptions.AutoCommit))
            {
                this.CommitMaster((ABMasterHandle)masterHandle, AcwTimeSpan.NotUsed, false);

                if (this.ABMasterFaderOption == ABMasterFaderOptions.AutoCommitAndInvert)
                {
                    masterHandle.InvertProgressBar = this.TitanMasters.InvertMaster(this.Session.ClientId, masterInfo.MasterId);
                }
            }
        }

        /// <summary>
        /// A lighter path than a full refresh: only Level and FaderLevel change, in that order,
        /// with no server query. The AB auto-commit check still runs before MasterLevelUpdated is
        /// raised.
        /// </summary>
        private void SetMasterLevelUpdateInfo(MasterHandle handle, float masterLevel, int masterId, AcwClientId clientId)
        {
            MastersStateInfo info = handle.Info;
            if (info != null)
            {
                info.Level = masterLevel;
                info.FaderLevel = this.GetLevelUnflashed(handle);
                info.OnFaderUpdated(clientId == this.Session.ClientId);

                if (handle.Master.Type == AcwMasterType.AbMaster)
                {
                    this.ProcessABMaster(info, handle, clientId);
                }

                info.OnMasterLevelUpdated();
            }
        }

        #endregion

        /// <summary>
        /// Gets the master handle for a master type
        /// </summary>
        /// <param name="master">The master to look up</param>
        /// <returns>The handle of the master, or null if none could be found</returns>
        private MasterHandle GetMasterHandle(AcwMaster master)
        {
            int masterId = this.GetMasterIdFromMasterType(master);
            return this.GetMasterHandle(masterId);
        }

        /// <summary>
        /// Locks the cache so that concurrent callbacks and actions don't race. A miss asks the
        /// server and stores whatever id it returns.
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
        /// Holds handleController.SyncRoot, the same lock as SynchroniseHandlesWithTitan. On a map
        /// miss it builds an Unassigned placeholder of the right subclass at page 0, index 0,
        /// claims it and caches its type. It returns null when the server has no master or a
        /// communication error is logged.
        /// </summary>
        private MasterHandle GetMasterHandle(int masterId)
        {
            lock (this.handleController.SyncRoot)
            {
                MasterHandle handle;
                if (this.TitanIdToHandleMap.TryGetValue(masterId, out handle))
                {
                    return handle;
                }

                try
                {
                    MasterInformation info = this.TitanMasters.GetMaster(masterId);
                    if (info != null)
                    {
                        switch (info.MasterType.Type)
                        {
                            case AcwMasterType.SpeedMaster:
                            case AcwMasterType.RateGrandMaster:
                            case AcwMasterType.RateMaster:
                            case AcwMasterType.BpmMaster:
                            case AcwMasterType.SizeGrandMaster:
                                handle = new ScaleableMasterHandle("Unassigned", 0, 0, info.MasterType, masterId);
                                break;
                            case AcwMasterType.AbMaster:
                                handle = new ABMasterHandle("Unassigned", 0, 0, info.MasterType, masterId);
                                break;
                            default:
                                handle = new MasterHandle("Unassigned", 0, 0, info.MasterType, masterId);
                                break;
                        }
                        
                        this.handleController.ClaimUnassignedHandle(handle);
                        this.MasterTypeToMasterIdMap[info.MasterType] = info.Id;
                        return handle;
                    }
                }
                catch (CommunicationException e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }

                return null;
            }
        }

        [MenuProperty("SelectedMaster", false)]
        readonly MenuProperty<Handle> selectedMaster = new MenuProperty<Handle>(null);

        public Handle SelectedMaster
        {
            get { return this.selectedMaster.Value; }
            set { this.selectedMaster.Value = value; }
        }

        /// <summary>
        /// Copies the scale, BPM flag and multiplier settings of a scaleable selection into the
        /// edit properties. Other selections leave the previous edit values in place. Info must be
        /// populated.
        /// </summary>
        [MenuPropertyChanged("SelectedMaster")]
        private void SelectedMasterChanged(object sender, EventArgs args)
        {
            var scaleHandle = this.SelectedMaster as ScaleableMasterHandle;
            if (scaleHandle != null)
            {
                this.EditScale = scaleHandle.Info.Scale;
                this.IsBpmMaster = scaleHandle.Master.Type == AcwMasterType.BpmMaster;
                this.SpeedMultiOnFader = scaleHandle.Info.SpeedMultiplierOnFader;
                this.MultiplierScale = scaleHandle.Info.SpeedMultiplierScale;
            }
        }

        /// <summary>
        /// Encoder Scale
        /// </summary>
        [MenuProperty("Edit.Scale", false)]
        private readonly MenuProperty<float> editScale = new MenuProperty<float>(1.0f);

        public float EditScale
        {
            get { return this.editScale.Value; }
            set { this.editScale.Value = value; }
        }

        /// <summary>
        /// Sends the new scale, then checks the current level against it. For a BPM master the
        /// limit is scale × 60, so a scale of 2 allows 120 and a level of 150 is reset to absolute
        /// 1.0. Otherwise the limit is the scale itself. A level within the limit only re-raises
        /// the info events.
        /// </summary>
        [MenuPropertyChanged("Edit.Scale", "Set Master Scale")]
        private void EditScaleChanged(Object sender, EventArgs args)
        {
            var masterHandle = this.SelectedMaster as ScaleableMasterHandle;
            if (masterHandle != null && masterHandle.Info != null)
            {
                var token = this.Session.CreateScriptToken(null);
                this.TitanMasters.SetIntensityMasterPropertyValue(token, masterHandle.MasterId, new TitanProperty<IntensityMasterProperties>(IntensityMasterProperties.Scale, this.EditScale));

                switch (masterHandle.Master.Type)
                {
                    case AcwMasterType.BpmMaster:
                        if (masterHandle.Info.Level > (this.EditScale * 60))
                        {
                            this.SetMasterLevel(masterHandle.Master, LevelAdjust.Absolute(1.0f, true));
                        }
                        else{
                            masterHandle.Info.OnUpdated();
                            masterHandle.Info.OnFaderUpdated(true);
                        }
                        break;
                    default:
                        if (masterHandle.Info.Level > this.EditScale)
                        {
                            this.SetMasterLevel(masterHandle.Master, LevelAdjust.Absolute(1.0f, true));
                        }
                        else{
                            masterHandle.Info.OnUpdated();
                            masterHandle.Info.OnFaderUpdated(true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Bpm Master Flag
        /// </summary>
        [MenuProperty("Edit.IsBpmMaster", false)]
        private readonly MenuProperty<bool> isBpmMasterProperty = new MenuProperty<bool>(false);

        public bool IsBpmMaster
        {
            get { return this.isBpmMasterProperty.Value; }
            set { this.isBpmMasterProperty.Value = value; }
        }

        /// <summary>
        /// Multiplier Scale
        /// </summary>
        [MenuProperty("Edit.MultiplierScale", false)]
        private readonly MenuProperty<double> multiplierScaleProperty = new MenuProperty<double>(3);

        public double MultiplierScale
        {
            get { return this.multiplierScaleProperty.Value; }
            set { this.multiplierScaleProperty.Value = value; }
        }

        /// <summary>
        /// Sends the new multiplier scale s. For a BPM master, a multiplier outside 2^-s to 2^s is
        /// reset: with s = 3 the range is 0.125 to 8, so 10 gets absolute 1.0 and 0.1 gets absolute
        /// 0. A multiplier inside the range only re-raises the info events.
        /// </summary>
        [MenuPropertyChanged("Edit.MultiplierScale", "Set Master Multiplier Scale")]
        protected void MultiplierScale_ValueChanged(Object sender, EventArgs args)
        {
            var scaleHandle = this.SelectedMaster as ScaleableMasterHandle;
            if (scaleHandle != null && scaleHandle.Info != null)
            {
                this.TitanMasters.SetSpeedMultiplierScale(this.Session.CreateToken(null), scaleHandle.MasterId, this.MultiplierScale);

                if (scaleHandle.Master.Type == AcwMasterType.BpmMaster)
                {
                    if (scaleHandle.Info.SpeedMultiplier > Math.Pow(2, this.MultiplierScale))
                    {
                        this.TitanMasters.SetSpeedMultiplier(scaleHandle.MasterId, LevelAdjust.Absolute(1.0f, true), this.Session.ClientId);
                    }
                    else if (scaleHandle.Info.SpeedMultiplier < Math.Pow(2, -this.MultiplierScale))
                    {
                        this.TitanMasters.SetSpeedMultiplier(scaleHandle.MasterId, LevelAdjust.Absolute(0, true), this.Session.ClientId);
                    }
                    else
                    {
                        scaleHandle.Info.OnUpdated();
                        scaleHandle.Info.OnFaderUpdated(true);
                    }
                }
            }
        }

        /// <summary>
        /// Speed Multi On Fader
        /// </summary>
        [MenuProperty("Edit.SpeedMultiOnFader", false)]
        private readonly MenuProperty<bool> speedMutliOnFaderProperty = new MenuProperty<bool>(false);

        public bool SpeedMultiOnFader
        {
            get { return this.speedMutliOnFaderProperty.Value; }
            set { this.speedMutliOnFaderProperty.Value = value; }
        }

        /// <summary>
        /// Changes authored by Owner, or arriving without ActionParameterChangedEventArgs, are not
        /// sent. Only a scaleable selection flagged as BPM reaches the server.
        /// </summary>
        [MenuPropertyChanged("Edit.SpeedMultiOnFader", "Set Speed Multiplier On Fader")]
        protected void SpeedMultiOnFader_ValueChanged(Object sender, EventArgs args)
        {
            var stateArgs = args as ActionParameterChangedEventArgs;
            if (stateArgs != null && stateArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                var scaleHandle = this.SelectedMaster as ScaleableMasterHandle;
                if (scaleHandle != null && this.IsBpmMaster)
                {
                    this.TitanMasters.SetSpeedMultiplierOnFader(this.Session.CreateToken(null), scaleHandle.MasterId, this.SpeedMultiOnFader);
                }
            }
        }

        /// <summary>
        /// A saved level wins. Otherwise rate masters are normalised by their scale, so level 1.5
        /// on scale 3 gives 0.5, and other masters return the raw level. It returns 0 without Info
        /// or for non-master handles.
        /// </summary>
        public float GetLevelUnflashed(Handle master)
        {
            MasterHandle handle = master as MasterHandle;
            if (handle != null)
            {
                if (this.savedFaderLevels.ContainsKey(handle))
                {
                    return this.savedFaderLevels[handle];
                }
                else
                {
                    MastersStateInfo info = handle.Info;
                    if (info != null)
                    {
                        float returnValue = (info.Type == AcwMasterType.RateGrandMaster || info.Type == AcwMasterType.RateMaster)
                            ? info.Level / info.Scale
                            : info.Level;
                        return returnValue;
                    }

                    return 0.0f;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Runs only for a null type or MasterHandle. It rebuilds the type cache from every handle,
        /// including unassigned ones, fills missing ids from the server, and queues an info refresh
        /// for each.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            lock (this.handleController.SyncRoot)
            {
                if (handleType == null || handleType == typeof(MasterHandle))
                {
                    this.MasterTypeToMasterIdMap.Clear();
                    foreach (Handle handle in this.handleController.GetAllHandles(true))
                    {
                        MasterHandle masterHandle = handle as MasterHandle;
                        if (masterHandle != null)
                        {
                            if (masterHandle.MasterId == 0)
                            {
                                masterHandle.MasterId = this.TitanMasters.GetMasterId(masterHandle.Master.Type, masterHandle.Master.Index);
                            }

                            this.MasterTypeToMasterIdMap[masterHandle.Master] = masterHandle.MasterId;
                            this.UpdateInfoItemAsync(masterHandle.MasterId);
                        }
                    }
                }
            }
        }

        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        /// <summary>
        /// Master handles cannot be converted to another handle type, so this always throws.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
    }
}
