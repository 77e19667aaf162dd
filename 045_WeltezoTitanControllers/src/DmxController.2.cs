/*
 * Exposes a Titan device's DMX node and module settings to the menu system and sends menu edits
 * back to the remote IDmx service. SetContextNode and SetContextModule copy a node's or module's
 * TitanProperty list into dictionaries keyed by property name and push each value into a
 * MenuProperty using Owner credentials. The MenuPropertyChanged handlers then write edits back
 * through Dmx.SetNodeProperty or Dmx.SetModuleProperty. Node handlers ignore Owner-authored
 * changes, and module handlers send only when the author type is not Device. Assigning Session
 * hooks connect and disconnect, which create or drop the two client adaptors carrying DFE node
 * callbacks and per-line DMX data. Per-line state items come from the InfoController base, and
 * each added or removed line rewrites a shared subscription filter so LineChanged data reaches the
 * matching DmxLineStateInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;


using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Dialogs;
using Weltezo.Titan.Controllers.DeviceDiscovery;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Discovery;


using Weltezo.Menus;
using Weltezo.Titan.Controllers.MenuConverters;
using Weltezo.Personality;
using Weltezo.General.Utilities;
using Weltezo.General.Collections;
using Weltezo.General.ExceptionHandling;


namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Dmx")]
    public class DmxController : InfoController<int>, ITitanController, IDisposable
    {
        /// <summary>
        /// Raised by SetContextNode after it loads a node, and by each node handler after a
        /// successful SetNodeProperty call.
        /// </summary>
        public event EventHandler NodePropertyChanged;
        /// <summary>
        /// Raised by the module handlers and EnableDmxModule, including when a Device-authored
        /// change is not written back.
        /// </summary>
        public event EventHandler ModulePropertyChanged;
        /// <summary>
        /// Invokes NodePropertyChanged with empty arguments, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnNodePropertyChanged()
        {
            if (NodePropertyChanged != null)
            {
                NodePropertyChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Invokes ModulePropertyChanged with empty arguments, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnModulePropertyChanged()
        {
            if (ModulePropertyChanged != null)
            {
                ModulePropertyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every MenuProperty and converter field is readonly, so each must be created here, before
        /// RegisterInterfaces hands this instance to Provider.
        /// </summary>
        public DmxController() : base(true)
        {
            // Renders the value -1 as "Auto"; that value is also the ClearValue.
            protocolUniverseConverter = new IntConverter() { ClearValue = -1, ZeroBase = false, Aliases = new Dictionary<object, string>() { { -1, "Auto" } } };
            modulePropertyConverter = new TitanPropertyMapConverter<DmxModuleProperties>();
            // ModuleSettings starts as an empty list. SetContextModule later clears and refills
            // that same list rather than replacing it.
            moduleSettings = new MenuProperty<List<TitanProperty<DmxModuleProperties>>>(new List<TitanProperty<DmxModuleProperties>>());
            // CurrentDmxNode starts as null. Every node handler checks it, so no node write
            // happens before SetContextNode has run.
            currentDmxNode = new MenuProperty<DmxNodeInformation>(null);
            currentNodeName = new MenuProperty<string>(string.Empty) { DisplayName = "Name" };
            currentNodeBlind = new MenuProperty<bool>(false);
            // The initial value is 0, while DefaultValue is 1. SetContextNode overwrites the value
            // with the node's own universe.
            currentNodeUniverse = new MenuProperty<int>(0) { DisplayName = "Universe", DefaultValue = 1 };
            currentNodeSystem = new MenuProperty<int>(0);
            currentNodeIpAddress = new MenuProperty<string>(string.Empty);

            isDmxOutputEnabled = new MenuProperty<bool>(false);
            blockRDM = new MenuProperty<bool>(false);
            isContinuousArtNetDataStream = new MenuProperty<bool>(false);
            doesAlwaysBroadcastArtNet = new MenuProperty<bool>(false);
            dmxOverrun = new MenuProperty<bool>(false);
            legacyMode = new MenuProperty<bool>(false);
            hasExtraStopBit = new MenuProperty<bool>(false);
            // Break Length accepts 100 to 12000 with a default of 968; Mark After Break accepts 50
            // to 12000 with a default of 100.
            breakLength = new MenuProperty<int>(0) { DisplayName = "Break Length", DefaultValue = 968, MinValue = 100, MaxValue = 12000 };
            markAfterBreakLength = new MenuProperty<int>(0) { DisplayName = "Mark After Break", DefaultValue = 100, MinValue = 50, MaxValue = 12000 };
            // Merge Priority is the only numeric setting here whose initial value equals its
            // default, 100. The allowed range is 0 to 200.
            mergePriority = new MenuProperty<int>(100) { DisplayName = "Merge Priority", DefaultValue = 100, MinValue = 0, MaxValue = 200 };

            // Holds the interface toggles that SetContextModule rebuilds; NetworkInterfaceMenuList
            // returns this same instance.
            networkInterfaceMenuList = new List<MenuItem>();
            dfeNodes = new MenuProperty<List<AcwDfeNodeInformation>>(new List<AcwDfeNodeInformation>());
            dfeLines = new MenuProperty<List<AcwLineInformation>>(new List<AcwLineInformation>());
            // A single filter instance is reused for every LineChanged subscription.
            // OnSessionConnected, InfoItemAdded and InfoItemRemoved all send it.
            DmxLineEventFilter = new DmxEventFilter();
            // RefreshProperties is empty in this class, so only the registration has an effect
            // here.
            RegisterInterfaces();
            RefreshProperties();
        }
        /// <summary>
        /// Optional. UpdateDfeNodes passes device information on only when this is set.
        /// </summary>
        public DeviceInformationController DeviceInfoController { get; set; }

        #region EquipmentController Members
        /// <summary>
        /// Register the interfaces for the module.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registration is under the provider name "Dmx". The menu links built in
            // SetContextModule ("Dmx.ModuleSettings", "Dmx.ModulePropertyConverter") combine that
            // name with the attributed field names below.
            Provider.RegisterProperty("Dmx.Controller", this);
            Provider.RegisterProvider(this);

            // These three events must be registered before anything fires them. TitanNetNodeStatus
            // is fired by the node-lost and clock-error handlers, TitanNetNodeRequested by
            // OnActiveDfeNodeRequested, and NodeUsed by AssignLinesToProcessingNode.
            Provider.RegisterEvent("Dmx.TitanNetNodeStatus");
            Provider.RegisterEvent("Dmx.TitanNetNodeRequested");
            Provider.RegisterEvent("Dmx.NodeUsed");
        }

        /// <summary>
        /// Left empty; the constructor calls it after RegisterInterfaces.
        /// </summary>
        protected override void RefreshProperties() { }
        #endregion
        /// <summary>
        /// Used as the DFE node id of this device: the default in EnableDmxModule, the source for
        /// the expert-port queries, and the target in AssignLinesFromNodeToLocal.
        /// </summary>
        public const string LocalDeviceId = "LocalDevice";

        /// <summary>
        /// Loads one node into the menu properties. Missing Name or IP Address gives an empty
        /// string, missing Blind Dmx gives false, and missing Universe gives 0. NetworkClient nodes
        /// must carry "System" and Wendi nodes must carry "Wendi Universe", otherwise the indexer
        /// throws KeyNotFoundException. NodePropertyChanged is raised only after all values are
        /// set.
        /// </summary>
        public void SetContextNode(DmxNodeInformation nodeInfo)
        {
            CurrentDmxNode = nodeInfo;
            // Replacing the dictionary means the node handlers only ever look up the current
            // node's properties.
            nodePropertyDictionary = new Dictionary<string, TitanProperty<DmxNodeProperties>>();
            // Properties with a null or empty name are skipped. Two properties with the same name
            // make Dictionary.Add throw ArgumentException.
            foreach (TitanProperty<DmxNodeProperties> prop in nodeInfo.Properties.Where(prop => !string.IsNullOrEmpty(prop.Name)))
            {
                nodePropertyDictionary.Add(prop.Name, prop);
            }
            TitanProperty<DmxNodeProperties> entry;
            string strEntry = string.Empty;
            if (nodePropertyDictionary.TryGetValue("Name", out entry))
            {
                // The value must be a string or null for the cast to work; null and "" both become
                // string.Empty.
                strEntry = string.IsNullOrEmpty((string)entry.Value) ? string.Empty : (string)entry.Value;
            }
            // Owner credentials matter here, because each node handler returns early when the
            // author is Owner, so loading a node does not write its values straight back.
            currentNodeName.SetValue(strEntry, MenuPropertyAuthorCredentials.Owner);
            bool blindEntry = false;
            if (nodePropertyDictionary.TryGetValue("Blind Dmx", out entry))
                blindEntry = (bool)entry.Value;

            currentNodeBlind.SetValue(blindEntry, MenuPropertyAuthorCredentials.Owner);
            strEntry = string.Empty;
            if (nodePropertyDictionary.TryGetValue("IP Address", out entry))
            {
                strEntry = string.IsNullOrEmpty((string)entry.Value) ? string.Empty : (string)entry.Value;
            }
            currentNodeIpAddress.SetValue(strEntry, MenuPropertyAuthorCredentials.Owner);
            int intEntry = 0;
            if (nodePropertyDictionary.TryGetValue("Universe", out entry))
            {
                // The value must be a boxed int. For Wendi nodes this value is replaced again
                // below.
                intEntry = (int)entry.Value;
            }
            currentNodeUniverse.SetValue(intEntry, MenuPropertyAuthorCredentials.Owner);

            switch (nodeInfo.Type)
            {
                case DmxNodeTypes.NetworkClient:
                    // Read through ExplicitValue<int> rather than a cast, so the stored value need
                    // not already be a boxed int.
                    intEntry = nodePropertyDictionary["System"].ExplicitValue<int>();
                    currentNodeSystem.SetValue(intEntry, MenuPropertyAuthorCredentials.Owner);
                    break;
                case DmxNodeTypes.Wendi:
                    // For Wendi nodes the menu universe shows "Wendi Universe" instead of
                    // "Universe", matching the key OnDmxNodeUniverseChanged writes to.
                    intEntry = (int)nodePropertyDictionary["Wendi Universe"].Value;
                    currentNodeUniverse.SetValue(intEntry, MenuPropertyAuthorCredentials.Owner);
                    break;
            }
            OnNodePropertyChanged();
        }
        /// <summary>
        /// Loads one module into the module menu properties and rebuilds the network-interface
        /// toggles. With null, currentModule becomes null and the dictionary is empty, so every
        /// module handler's guard fails. ModuleSettings and the toggle list then keep their
        /// previous contents. Every module must carry "Enable DMX Output", and each type in the
        /// switch needs its listed keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void SetContextModule(DmxModuleInformation moduleInfo)
        {
            currentModule = moduleInfo;
            modulePropertyDictionary = new Dictionary<string, TitanProperty<DmxModuleProperties>>();
            if (moduleInfo != null)
            {
                // The list is cleared and refilled through the property getter, so its instance
                // stays the same and only its contents change.
                ModuleSettings.Clear();
                foreach (TitanProperty<DmxModuleProperties> prop in moduleInfo.Properties)
                {
                    ModuleSettings.Add(prop);
                    // Unlike SetContextNode, names are not filtered here: a null name makes Add
                    // throw ArgumentNullException, and a duplicate name makes it throw
                    // ArgumentException.
                    modulePropertyDictionary.Add(prop.Name, prop);
                }

                isDmxOutputEnabled.SetValue((bool)modulePropertyDictionary["Enable DMX Output"].Value, MenuPropertyAuthorCredentials.Owner);
                
                // Module types not listed here only get the output-enabled flag; the other module
                // menu properties keep whatever value they held before.
                switch (moduleInfo.Type)
                {
                    case DmxNodeTypes.NetworkClient:
                        blockRDM.SetValue((bool)modulePropertyDictionary["Block RDM"].Value, MenuPropertyAuthorCredentials.Owner);
                        isContinuousArtNetDataStream.SetValue((bool)modulePropertyDictionary["Continuous ArtNet Data Stream"].Value, MenuPropertyAuthorCredentials.Owner);
                        doesAlwaysBroadcastArtNet.SetValue((bool)modulePropertyDictionary["Always Broadcast ArtNet"].Value, MenuPropertyAuthorCredentials.Owner);
                        dmxOverrun.SetValue((bool)modulePropertyDictionary["DMX Overrun"].Value, MenuPropertyAuthorCredentials.Owner);
                        legacyMode.SetValue((bool)modulePropertyDictionary["Legacy Compatibility Mode"].Value, MenuPropertyAuthorCredentials.Owner);
                        break;
                    case DmxNodeTypes.ArtNetTransmitter:
                        blockRDM.SetValue((bool)modulePropertyDictionary["Block RDM"].Value, MenuPropertyAuthorCredentials.Owner);
                        mergePriority.SetValue((int)modulePropertyDictionary["Merge Priority"].Value, MenuPropertyAuthorCredentials.Owner);
                        break;
                    // DMX and RDM modules share the same line-timing keys.
                    case DmxNodeTypes.DMX:
                    case DmxNodeTypes.RDM:
                        breakLength.SetValue((int)modulePropertyDictionary["Break Length"].Value, MenuPropertyAuthorCredentials.Owner);
                        markAfterBreakLength.SetValue((int)modulePropertyDictionary["Mark After Break Length"].Value, MenuPropertyAuthorCredentials.Owner);
                        hasExtraStopBit.SetValue((bool)modulePropertyDictionary["Extra Stop Bit"].Value, MenuPropertyAuthorCredentials.Owner);
                        break;
                }

                // Selects properties whose numeric PropertyId lies between NetInt1IsActive and
                // NetInt100IsActive inclusive. The comparison is on enum values, so the bounds
                // depend on how DmxModuleProperties is numbered.
                networkInterfaceMenuList.Clear();
                foreach (var prop in moduleInfo.Properties.Where(item => (int)item.PropertyId >= (int)DmxModuleProperties.NetInt1IsActive && (int)item.PropertyId <= (int)DmxModuleProperties.NetInt100IsActive))
                {
                    // The enum name serves as the item's key and as the page target, and the
                    // property name serves as both captions.
                    MenuItem item = new MenuItem(prop.PropertyId.ToString(), prop.Name, prop.Name);
                    item.MoveAfter = MenuMove.OneMenuUp;
                    item.DisplayStyle = DisplayStyles.Selectable;
                    // A "True" value shows the highlighted caption "Allowed", and "False" shows
                    // "Denied".
                    item.AddPage("True", new MenuCaptionPage(new MenuCaption("Allowed") { Highlight = true , ParentCaption = prop.Name}, prop.PropertyId.ToString()));
                    item.AddPage("False", new MenuCaptionPage(new MenuCaption("Denied") { Highlight = false, ParentCaption = prop.Name}, prop.PropertyId.ToString()));
                    // Binds the item to the ModuleSettings list through the map converter, keyed
                    // by the enum name, so the toggle reads and flips that one entry.
                    item.OptionBoundPropertyName = new MenuPropertyLink("Dmx.ModuleSettings", "Dmx.ModulePropertyConverter", prop.PropertyId.ToString());
                    item.PageBoundToProperty = true;
                    item.ToggleProperty = true;
                    // Build is called only after the pages and bindings are in place.
                    item.Build();
                    networkInterfaceMenuList.Add(item);
                }
            }
        }
        /// <summary>
        /// Null until the first SetContextNode call; the node handlers check for null before using
        /// it.
        /// </summary>
        Dictionary<string, TitanProperty<DmxNodeProperties>> nodePropertyDictionary;
        Dictionary<string, TitanProperty<DmxModuleProperties>> modulePropertyDictionary;
        /// <summary>
        /// Null until SetContextModule receives a module; every module handler and the
        /// moduleId-less path of EnableDmxModule read it.
        /// </summary>
        DmxModuleInformation currentModule;

        [MenuPropertyConverter("ProtocolUniverseConverter")]
        readonly IntConverter protocolUniverseConverter;

        [MenuPropertyConverter("ModulePropertyConverter")]
        readonly TitanPropertyMapConverter<DmxModuleProperties> modulePropertyConverter;

        /// <summary>
        /// The list whose entries the network-interface toggles bind to.
        /// </summary>
        [MenuProperty("ModuleSettings", false)]
        readonly MenuProperty<List<TitanProperty<DmxModuleProperties>>> moduleSettings;
        public List<TitanProperty<DmxModuleProperties>> ModuleSettings
        {
            get { return moduleSettings.Value; }
            set { moduleSettings.Value = value; }
        }
        /// <summary>
        /// Handles the <see cref="ModuleSettings"/> <see cref="E:Changed"/> event.
        /// </summary>
        [MenuPropertyChanged("ModuleSettings")]
        void OnModuleSettings_Changed(object sender, EventArgs e)
        {
            // Sends every property in ModuleSettings, one SetModuleProperty call per entry, not
            // just the changed one. No write happens when the author type is Device or no module
            // is loaded. ModulePropertyChanged is still raised for Device-authored changes. A
            // CommunicationException is logged, and the loop stops at the failing entry.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (currentModule != null)
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        foreach (TitanProperty<DmxModuleProperties> prop in ModuleSettings)
                        {
                            Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                        }
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        /// <summary>
        /// Set by SetContextNode; its DfeNodeId, ModuleId and Id address every node write below.
        /// </summary>
        [MenuProperty("Settings.CurrentDmxNode", false)]
        readonly MenuProperty<DmxNodeInformation> currentDmxNode;
        public DmxNodeInformation CurrentDmxNode
        {
            get { return currentDmxNode.Value; }
            set { currentDmxNode.Value = value; }
        }

        [MenuProperty("Settings.CurrentNode.Name", false)]
        readonly MenuProperty<string> currentNodeName;
        public string CurrentNodeName
        {
            get { return currentNodeName.Value; }
            set { currentNodeName.Value = value; }
        }
        [MenuPropertyChanged("Settings.CurrentNode.Name")]
        void OnDmxNodeNameChanged(object sender, EventArgs e)
        {
            // Sends only when a node is loaded, the author is not Owner and the node has a "Name"
            // property. The cached property's value is replaced with the menu value before it is
            // sent.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (CurrentDmxNode != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("Name"))
            {
                try
                {
                    TitanProperty<DmxNodeProperties> prop = nodePropertyDictionary["Name"];
                    prop.Value = CurrentNodeName;
                    Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
                    OnNodePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("Settings.CurrentNode.Blind", false)]
        readonly MenuProperty<bool> currentNodeBlind;
        public bool CurrentNodeBlind
        {
            get { return currentNodeBlind.Value; }
            set { currentNodeBlind.Value = value; }
        }
        [MenuPropertyChanged("Settings.CurrentNode.Blind")]
        void OnDmxNodeBlindChanged(object sender, EventArgs e)
        {
            // Same guard and flow as the name handler, using the "Blind Dmx" key.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (CurrentDmxNode != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("Blind Dmx"))
            {
                try
                {
                    TitanProperty<DmxNodeProperties> prop = nodePropertyDictionary["Blind Dmx"];
                    prop.Value = CurrentNodeBlind;
                    Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
                    OnNodePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("Settings.CurrentNode.Universe", false)]
        readonly MenuProperty<int> currentNodeUniverse;
        public int CurrentNodeUniverse
        {
            get { return currentNodeUniverse.Value; }
            set { currentNodeUniverse.Value = value; }
        }
        [MenuPropertyChanged("Settings.CurrentNode.Universe")]
        void OnDmxNodeUniverseChanged(object sender, EventArgs e)
        {
            // The guard does not check for a key here; the key is chosen below by node type, and
            // if it is absent nothing is sent and no event is raised.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (CurrentDmxNode != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null)
            {
                try
                {
                    TitanProperty<DmxNodeProperties> prop = null;
                    if (CurrentDmxNode.Type == DmxNodeTypes.Wendi )
                    {
                        // wendi is special case
                        if (nodePropertyDictionary.ContainsKey("Wendi Universe"))
                            prop = nodePropertyDictionary["Wendi Universe"];
                    }
                    else
                    {
                        if (nodePropertyDictionary.ContainsKey("Universe"))
                            prop = nodePropertyDictionary["Universe"];
                    }
                    if (prop != null)
                    {
                        prop.Value = CurrentNodeUniverse;
                        Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);

                        // keeping node name consistent with universe, update name and set
                        TitanProperty<DmxNodeProperties> nameProp = null;
                        // Keeps the text before the first colon and replaces the rest. For
                        // example, the name "Stage Left: Universe 3" with a new universe of 5
                        // becomes "Stage Left: Universe 5". A name without "Universe", or without
                        // a colon, is left as it is.
                        nodePropertyDictionary.TryGetValue("Name", out nameProp);
                        if (nameProp != null)
                        {
                            string strEntry = (string)nameProp.Value;
                            if (!string.IsNullOrEmpty(strEntry) && strEntry.Contains("Universe"))
                            {
                                int index = strEntry.IndexOf(':');
                                if (index > -1)
                                {
                                    strEntry = strEntry.Substring(0, index);
                                    nameProp.Value = string.Format("{0}: Universe {1}", strEntry, prop.Value);

                                    // The name goes out as a second SetNodeProperty call, after
                                    // the universe write has already succeeded.
                                    Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, nameProp);
                                }
                            }
                        }

                        // Raised once for both writes, and only when a universe property was
                        // found.
                        OnNodePropertyChanged();
                    }
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("Settings.CurrentNode.System", false)]
        readonly MenuProperty<int> currentNodeSystem;
        public int CurrentNodeSystem
        {
            get { return currentNodeSystem.Value; }
            set { currentNodeSystem.Value = value; }
        }
        [MenuPropertyChanged("Settings.CurrentNode.System")]
        void OnDmxNodeSystemChanged(object sender, EventArgs e)
        {
            // Same guard and flow as the name handler, using the "System" key.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (CurrentDmxNode != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("System"))
            {
                try
                {
                    TitanProperty<DmxNodeProperties> prop = nodePropertyDictionary["System"];
                    // The System value is written to the node as a string; SetContextNode converts
                    // it back to an int.
                    prop.Value = CurrentNodeSystem.ToString();
                    Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
                    OnNodePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("Settings.CurrentNode.IPAddress", false)]
        readonly MenuProperty<string> currentNodeIpAddress;
        public string CurrentNodeIPAddress
        {
            get { return currentNodeIpAddress.Value; }
            set { currentNodeIpAddress.Value = value; }
        }
        [MenuPropertyChanged("Settings.CurrentNode.IPAddress")]
        void OnDmxNodeIPAddressChanged(object sender, EventArgs e)
        {
            // Same guard and flow as the name handler, using the "IP Address" key. The text is
            // sent exactly as entered.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (CurrentDmxNode != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("IP Address"))
            {
                try
                {
                    TitanProperty<DmxNodeProperties> prop = nodePropertyDictionary["IP Address"];
                    prop.Value = CurrentNodeIPAddress;
                    Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
                    OnNodePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuProperty("ModuleSettings.IsDmxOutputEnabled", false)]
        readonly MenuProperty<bool> isDmxOutputEnabled;
        public bool IsDmxOutputEnabled
        {
            get { return isDmxOutputEnabled.Value; }
            set { isDmxOutputEnabled.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.IsDmxOutputEnabled")]
        void OnModuleSettings_IsDmxOutputEnabledChanged(object sender, EventArgs e)
        {
            // The pattern shared by all single-setting module handlers: send only when a module is
            // loaded, its dictionary has the key, and the author type is not Device, then raise
            // ModulePropertyChanged. A CommunicationException is logged and swallowed.
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Enable DMX Output"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Enable DMX Output"];
                        prop.Value = IsDmxOutputEnabled;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuAction("EnableDmxModule")]
        public void EnableDmxModule(string dfeNodeId, string moduleId, bool enable)
        {
            try
            {
                DmxNodeTypes moduleType;
                if (string.IsNullOrEmpty(moduleId))
                {
                    dfeNodeId = currentModule.DfeNodeId;
                    moduleType = (DmxNodeTypes)currentModule.Id;
                }
                else
                {
                    if (string.IsNullOrEmpty(dfeNodeId))
                    {
                        dfeNodeId = LocalDeviceId;
                    }

                    if (!Enum.TryParse(moduleId, out moduleType))
                    {
                        moduleType = DmxNodeTypes.DMX;
                    }
                }

                // The enum value is used as the module id, and a new property carrying only
                // ModuleIsActive is sent, independent of the cached dictionary.
                Dmx.SetModuleProperty(dfeNodeId, (int)moduleType, new TitanProperty<DmxModuleProperties>(DmxModuleProperties.ModuleIsActive, enable));
                OnModulePropertyChanged();
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        [MenuProperty("ModuleSettings.BlockRDM", false)]
        readonly MenuProperty<bool> blockRDM;        
        public bool BlockRDM
        {
            get { return blockRDM.Value; }
            set { blockRDM.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.BlockRDM")]
        void ModuleSettings_BlockRDMChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Block RDM" key, which both
            // NetworkClient and ArtNetTransmitter modules load.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Block RDM"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Block RDM"];
                        prop.Value = BlockRDM;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuProperty("ModuleSettings.IsContinuousArtNetDataStream", false)]
        readonly MenuProperty<bool> isContinuousArtNetDataStream;
        public bool IsContinuousArtNetDataStream
        {
            get { return isContinuousArtNetDataStream.Value; }
            set { isContinuousArtNetDataStream.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.IsContinuousArtNetDataStream")]
        void OnModuleSettings_IsContinuousArtNetDataStreamChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Continuous ArtNet Data Stream"
            // key, loaded only for NetworkClient modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Continuous ArtNet Data Stream"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Continuous ArtNet Data Stream"];
                        prop.Value = IsContinuousArtNetDataStream;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        /// <summary>
        /// Its change handler comes after LegacyMode's, below.
        /// </summary>
        [MenuProperty("ModuleSettings.DoesAlwaysBroadcastArtNet", false)]
        readonly MenuProperty<bool> doesAlwaysBroadcastArtNet;
        public bool DoesAlwaysBroadcastArtNet
        {
            get { return doesAlwaysBroadcastArtNet.Value; }
            set { doesAlwaysBroadcastArtNet.Value = value; }
        }

        [MenuProperty("ModuleSettings.DmxOverrunEnabled", false)]
        readonly MenuProperty<bool> dmxOverrun;
        public bool DmxOverrun
        {
            get { return dmxOverrun.Value; }
            set { dmxOverrun.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.DmxOverrunEnabled")]
        void ModuleSettings_DmxOverrunChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "DMX Overrun" key, loaded only
            // for NetworkClient modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("DMX Overrun"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["DMX Overrun"];
                        prop.Value = DmxOverrun;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuProperty("ModuleSettings.LegacyModeEnabled", false)]
        readonly MenuProperty<bool> legacyMode;
        public bool LegacyMode
        {
            get { return legacyMode.Value; }
            set { legacyMode.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.LegacyModeEnabled")]
        void ModuleSettings_LegacyModeEnabled(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Legacy Compatibility Mode" key,
            // loaded only for NetworkClient modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Legacy Compatibility Mode"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Legacy Compatibility Mode"];
                        prop.Value = LegacyMode;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuPropertyChanged("ModuleSettings.DoesAlwaysBroadcastArtNet")]
        void ModuleSettings_DoesAlwaysBroadcastArtNetChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Always Broadcast ArtNet" key,
            // loaded only for NetworkClient modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Always Broadcast ArtNet"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Always Broadcast ArtNet"];
                        prop.Value = DoesAlwaysBroadcastArtNet;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("ModuleSettings.HasExtraStopBit", false)]
        readonly MenuProperty<bool> hasExtraStopBit;
        public bool HasExtraStopBit
        {
            get { return hasExtraStopBit.Value; }
            set { hasExtraStopBit.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.HasExtraStopBit")]
        void ModuleSettings_HasExtraStopBitChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Extra Stop Bit" key, loaded for
            // DMX and RDM modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Extra Stop Bit"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Extra Stop Bit"];
                        prop.Value = HasExtraStopBit;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuProperty("ModuleSettings.BreakLength", false)]
        readonly MenuProperty<int> breakLength;
        public int BreakLength
        {
            get { return breakLength.Value; }
            set { breakLength.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.BreakLength")]
        void ModuleSettings_BreakLengthChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Break Length" key. The value
            // sent is whatever the menu property holds; this handler does no range check of its
            // own.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Break Length"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Break Length"];
                        prop.Value = BreakLength;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [MenuProperty("ModuleSettings.MarkAfterBreakLength", false)]
        readonly MenuProperty<int> markAfterBreakLength;
        public int MarkAfterBreakLength
        {
            get { return markAfterBreakLength.Value; }
            set { markAfterBreakLength.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.MarkAfterBreakLength")]
        void ModuleSettings_MarkAfterBreakLengthChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Mark After Break Length" key,
            // loaded for DMX and RDM modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Mark After Break Length"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Mark After Break Length"];
                        prop.Value = MarkAfterBreakLength;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuProperty("ModuleSettings.MergePriority", false)]
        readonly MenuProperty<int> mergePriority;
        public int MergePriority
        {
            get { return mergePriority.Value; }
            set { mergePriority.Value = value; }
        }
        [MenuPropertyChanged("ModuleSettings.MergePriority")]
        void ModuleSettings_MergePriorityChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
            // Follows the shared module-handler pattern with the "Merge Priority" key, loaded only
            // for ArtNetTransmitter modules.
            if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Merge Priority"))
            {
                try
                {
                    if (eventArgs.Author.AuthorType != MenuPropertyAuthorTypes.Device)
                    {
                        TitanProperty<DmxModuleProperties> prop = modulePropertyDictionary["Merge Priority"];
                        prop.Value = MergePriority;
                        Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
                    }
                    OnModulePropertyChanged();
                }
                catch (CommunicationException exception)
                {
                    ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }
        [MenuAction("SetMergePriority", typeof(IntHandler))]
        public void SetMergePriority(int mergePriority)
        {
            // Inside this method mergePriority is the parameter, which hides the field of the same
            // name. The first ArtNetTransmitter module of the hub's own device is targeted; if
            // there is none, nothing is sent. The menu property and the cached dictionary are not
            // updated, and communication exceptions are not caught here.
            DmxModuleInformation module = Dmx.GetModules(Session.TitanHub.DeviceInfo.Id).Where(item => item.Type == DmxNodeTypes.ArtNetTransmitter).FirstOrDefault();
            if (module != null)
            {
                Dmx.SetModuleProperty(Session.TitanHub.DeviceInfo.Id, module.Id, new TitanProperty<DmxModuleProperties>(DmxModuleProperties.MergePriority, mergePriority));
            }
        }

        [MenuAction("NetworkInterfaceList", typeof(MenuItemsHandler))]
        public List<MenuItem> NetworkInterfaceMenuList()
        {
            // Returns the same list instance that SetContextModule clears and refills; it is empty
            // until a module is loaded.
            return networkInterfaceMenuList;
        }
        List<MenuItem> networkInterfaceMenuList;

        [MenuAction("FreezeDmx", typeof(BooleanHandler))]
        public void FreezeDmx(bool freeze)
        {
            // Passes the flag straight to the service without catching exceptions.
            Dmx.FreezeDmx(freeze);
        }

        [MenuAction("IsExpertDmxPortOutput", typeof(TestIntIntHandler))]
        public bool IsExpertDmxPortOutput(int panelId, int portId)
        {
            // Returns true when any local node of type DMX reports a HardwarePort equal to portId.
            // Every DMX node must expose HardwarePort for the lookup to succeed.
            return
                Dmx.GetDmxNodes(LocalDeviceId, AcwDmxNodeFilter.LocalOnly)
                    .Any(
                        p =>
                        p.Type == DmxNodeTypes.DMX &&
                        p.GetPropertyById(DmxNodeProperties.HardwarePort).ExplicitValue<int>() == portId);
        }

        [MenuAction("DisconnectExpertDmxPort", typeof(IndexedIntHandler))]
        public void DisconnectExpertDmxPort(int panelId, int portId)
        {
            // The matches are collected into an array first, so the node query runs once, before
            // any disconnect starts.
            DmxNodeInformation[] nodes =
                Dmx.GetDmxNodes(LocalDeviceId, AcwDmxNodeFilter.LocalOnly)
                    .Where(p => p.Type == DmxNodeTypes.DMX && p.GetPropertyById(DmxNodeProperties.HardwarePort).ExplicitValue<int>() == portId)
                    .ToArray();
            
            foreach (DmxNodeInformation node in nodes)
            {
                // Each node is addressed on the local device by its module id and node id; with no
                // matches, nothing is sent.
                Dmx.DisconnectNode(LocalDeviceId, node.ModuleId, node.Id);
            }
        }

        public List<DmxNodeInformation> AvailableNodes(string dfeNodeId)
        {
            try
            {
                // Returns an empty list instead of calling the service when there is no client,
                // and also after a logged CommunicationException.
                if (Dmx != null)
                {
                    return Dmx.GetDmxNodes(dfeNodeId, AcwDmxNodeFilter.All);
                }
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }

            return new List<DmxNodeInformation>();
        }
        public override string XmlNodeName
        {
            get
            {
                return "dmx";
            }
        }

        /// <summary>
        /// Moves the Connected and Disconnected handlers from the old session to the new one.
        /// Re-assigning the same session therefore leaves exactly one subscription. The value is
        /// passed on to every child controller that implements ITitanController, including null. No
        /// client is created here; that waits for Connected.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return session;
            }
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


                foreach (Controller c in childControllers)
                {
                    if (c is ITitanController)
                    {
                        ((ITitanController)c).Session = value;
                    }
                }
            }
        }

        ITitanSession session;

        /// <summary>
        /// Assigning the current value does nothing, so callbacks are never attached twice. A new
        /// adaptor has the three DFE callbacks moved onto it from the old one.
        /// </summary>
        protected TitanClientAdaptor<IDmx, IDfeStateNotificationEvents> DmxClient
        {
            get
            {
                return titanDmxClient;
            }

            set
            {
                if (titanDmxClient != value)
                {
                    if (titanDmxClient != null)
                    {
                        titanDmxClient.CallbackEvents.ActiveDfeNodeLost -= DfeEvents_ActiveDfeNodeLost;
                        titanDmxClient.CallbackEvents.ActiveDfeNodeRequested -= OnActiveDfeNodeRequested;
                        titanDmxClient.CallbackEvents.ActiveDfeNodeSyncClockError -= dfeEvents_ActiveDfeNodeSyncClockError;
                    }

                    titanDmxClient = value;

                    if (titanDmxClient != null)
                    {
                        titanDmxClient.CallbackEvents.ActiveDfeNodeLost += DfeEvents_ActiveDfeNodeLost;
                        titanDmxClient.CallbackEvents.ActiveDfeNodeRequested += OnActiveDfeNodeRequested;
                        titanDmxClient.CallbackEvents.ActiveDfeNodeSyncClockError += dfeEvents_ActiveDfeNodeSyncClockError;
                    }
                }
            }
        }


        TitanClientAdaptor<IDmx, IDfeStateNotificationEvents> titanDmxClient = null;

        /// <summary>
        /// Null while no DmxClient is set, which is the case before the first connect and after a
        /// disconnect.
        /// </summary>
        public virtual IDmx Dmx
        {
            get
            {
                if (DmxClient != null)
                {
                    return DmxClient.Client;
                }
                return null;
            }
        }


        /// <summary>
        /// Follows the same swap rule as DmxClient, for the single LineChanged callback.
        /// </summary>
        protected TitanClientAdaptor<IDmxEvents, INotifyDmxEventsEvents> DmxEventsClient
        {
            get
            {
                return titanDmxEventsClient;
            }

            set
            {
                if (titanDmxEventsClient != value)
                {
                    if (titanDmxEventsClient != null)
                    {
                        titanDmxEventsClient.CallbackEvents.LineChanged -= DmxEventsEvents_LineChanged;
                    }

                    titanDmxEventsClient = value;
                    if (titanDmxEventsClient != null)
                    {
                        titanDmxEventsClient.CallbackEvents.LineChanged += DmxEventsEvents_LineChanged;
                    }
                }
            }
        }

        TitanClientAdaptor<IDmxEvents, INotifyDmxEventsEvents> titanDmxEventsClient = null;

        /// <summary>
        /// Null while no events client is set; InfoItemAdded and InfoItemRemoved call it directly.
        /// </summary>
        public virtual IDmxEvents TitanDmxEvents
        {
            get
            {
                if (DmxEventsClient != null)
                {
                    return DmxEventsClient.Client;
                }
                return null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The first callback registers this session's client id for DFE updates by way of
            // OnTitanDmxClientSubscribed; the second unregisters the same id.
            DmxClient = Session.GetClient<IDmx, IDfeStateNotificationEvents>(c =>
                                                                                       {
                                                                                           OnTitanDmxClientSubscribed(this, new EventArgs<IDmx>(c));
                                                                                       },
                                                                                       c =>
                                                                                       {
                                                                                           c.UnregisterForDfeUpdates(Session.ClientId);
                                                                                       });

            // Subscribes LineChanged with the shared filter, which holds the lines registered so
            // far, and sets EventFrequency; the second callback removes all subscriptions for this
            // client id.
            DmxEventsClient = Session.GetClient<IDmxEvents, INotifyDmxEventsEvents>(c =>
                                                                                               {
                                                                                                   c.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId);
                                                                                                   c.EventFrequency = 5;
                                                                                               },
                                                                                               c =>
                                                                                               {
                                                                                                   c.UnSubscribeAll(Session.ClientId.ClientId);
                                                                                               });
           
        }
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Setting both adaptors to null runs the setters, which detach every callback handler.
            DmxClient = null;
            DmxEventsClient = null;
        }

        protected virtual void OnTitanDmxClientSubscribed(object sender, EventArgs<IDmx> e)
        {
            // Registration happens before TitanDmxClientSubscribed is raised, so subscribers see a
            // client that is already registered.
            e.Data.RegisterForDfeUpdates(Session.ClientId);
            if (TitanDmxClientSubscribed != null)
            {
                TitanDmxClientSubscribed(sender, e);
            }
        }
        public event EventHandler<EventArgs<IDmx>> TitanDmxClientSubscribed;

        /// <summary>
        /// Filled by UpdateDfeNodes. GetTitanNetNodeDescription and OnActiveDfeNodeRequested look
        /// nodes up here first.
        /// </summary>
        [MenuProperty("DfeNodes", false)]
        readonly MenuProperty<List<AcwDfeNodeInformation>> dfeNodes;
        public List<AcwDfeNodeInformation> DfeNodes
        {
            get { return dfeNodes.Value; }
            set { dfeNodes.Value = value; }
        }

        [MenuAction("UpdateDfeNodes", typeof(VoidHandler))]
        public void UpdateDfeNodes()
        {
            try
            {
                // Null entries from the service are dropped before the list is stored.
                DfeNodes = Dmx.DfeNodes.Where(n => n != null).ToList();
                if (DeviceInfoController != null)
                {
                    // Only nodes of type AcwTitanNetDeviceInformation are passed on to the device
                    // information controller.
                    DeviceInfoController.UpdateDeviceInfo(DfeNodes.OfType<AcwTitanNetDeviceInformation>());
                }
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        [MenuAction("AssignLinesToProcessingNode")]
        public void AssignLinesToProcessingNode(List<int> selectedLines, string titanNetNodeId, bool assignDefaultOutputs, bool steal)
        {
            try
            {
                // This device's legend is both the claim sent with the request and the value the
                // returned owner is compared with.
                string selectedLegend = Session.TitanHub.DeviceInfo.Legend;
                string nodeOwner = Dmx.AssignLinesToDfeNode(selectedLines, titanNetNodeId, selectedLegend, steal, assignDefaultOutputs);
                if (nodeOwner != selectedLegend)
                {
                    // Node wasn't free, so it was actually stolen from the indicated owner.
                    Provider.FireEvent("Dmx.NodeUsed", new ActionParameter("Owner", nodeOwner), new ActionParameter("Lines", selectedLines), new ActionParameter("TitanNetNodeId", titanNetNodeId));
                }
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        [MenuAction("UnAssignLines")]
        public void UnAssignLines(List<int> selectedLines)
        {
            try
            {
                // FaultException derives from CommunicationException, so the specific catch must
                // come first. Otherwise the not-supported fault would be logged and swallowed
                // instead of rethrown as ObvolinDmxUnassignLineException with its message.
                Dmx.UnAssignLines(selectedLines);
            }
            catch (FaultException<TitanNotSupportedException> exception)
            {
                throw new ObvolinDmxUnassignLineException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// Supplies a list of selected lines and assigns them to a node
        /// in steal mode - ie grabbing them whoever had them.
        public delegate void LinesNodeIdHandler(List<int> lines, string nodeId);
        [MenuAction("ConfirmNodeSteal", typeof(LinesNodeIdHandler))]
        public void ConfirmNodeSteal(List<int> selectedLines, string titanNetNodeId)
        {
            // Always steals and assigns default outputs. Unlike AssignLinesToProcessingNode, it
            // catches nothing and fires no NodeUsed event.
            Dmx.AssignLinesToDfeNode(selectedLines, titanNetNodeId, Session.TitanHub.DeviceInfo.Legend, true, true);
        }

        [MenuAction("AssignLinesFromNodeToLocal", typeof(StringHandler))]
        public void AssignLinesFromNodeToLocal(string titanNetNodeId)
        {
            // Collects the numbers of lines currently assigned to the given node and reassigns
            // them to the local device in steal mode. If no lines match, an empty list is still
            // sent.
            List<int> selectedLines = Dmx.Lines.Where(line => line.AssignedNodeId == titanNetNodeId).Select(line => line.Number).ToList();
            Dmx.AssignLinesToDfeNode(selectedLines, LocalDeviceId, Session.TitanHub.DeviceInfo.Legend, true, true);
        }

        public void RefreshTitanNetNodeAsync(string titanNetNodeId)
        {
            // Defers the refresh through the inherited BeginInvoke and returns without waiting.
            BeginInvoke(new Action(() => RefreshTitanNetNode(titanNetNodeId)));
        }

        public void RefreshTitanNetNode(string titanNetNodeId)
        {
            Dmx.RefreshDfeNode(titanNetNodeId);
        }

        [MenuAction("ConfirmNodeRelease", typeof(StringHandler))]
        public void ReleaseTitanNetNodeAsync(string titanNetNodeId)
        {
            // The menu's ConfirmNodeRelease action lands here, and the release itself is deferred
            // through BeginInvoke.
            BeginInvoke(new Action(() => ReleaseTitanNetNode(titanNetNodeId)));
        }

        public void ReleaseTitanNetNode(string titanNetNodeId)
        {
            // This device's legend is sent along with the release.
            Dmx.ReleaseDfeNode(titanNetNodeId, Session.TitanHub.DeviceInfo.Legend);
        }

        public string GetTitanNetNodeDescription(string titanNetNodeId)
        {
            // The cached DfeNodes list is tried first, then the service, and an empty string is
            // returned when neither knows the id.
            AcwDfeNodeInformation node = DfeNodes.FirstOrDefault(n => n.Id == titanNetNodeId);
            if (node != null)
            {
                return node.Legend;
            }
            node = Dmx.GetDfeNodeInfo(titanNetNodeId);
            if (node != null)
            {
                return node.Legend;
            }
            return string.Empty;
        }

        [MenuProperty("DfeLines", false)]
        readonly MenuProperty<List<AcwLineInformation>> dfeLines;
        public List<AcwLineInformation> DfeLines
        {
            get { return dfeLines.Value; }
            set { dfeLines.Value = value; }
        }

        [MenuAction("UpdateLines", typeof(VoidHandler))]
        public void UpdateLines()
        {
            try
            {
                // Replaces the whole list with the service's current lines; on a
                // CommunicationException the previous list stays.
                DfeLines = Dmx.Lines;
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        [MenuAction("AreAllActiveDfeNodesHealthy")]
        public bool AreAllActiveDfeNodesHealthy()
        {
            // Passes through to the service without catching exceptions.
            return Dmx.AreAllActiveDfeNodesHealthy();
        }

        #region DFE Events

        void DfeEvents_ActiveDfeNodeLost(object sender, ActiveDfeNodeLostEventArgs e)
        {
            try
            {
                // Fires the event through BeginFireEvent with only a status parameter, and logs
                // any exception as Critical instead of letting it escape.
                Provider.BeginFireEvent("Dmx.TitanNetNodeStatus", new ActionParameter("Status", TitanNetStatus.NodeLost));
            }
            catch (Exception exception)
            {
                // This is possibly called from a thread event, so we can't raise an error dialog.
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
            }
        }

        void OnActiveDfeNodeRequested(object sender, EventArgs e)
        {
            try
            {
                ActiveDfeNodeRequestedEventArgs args = e as ActiveDfeNodeRequestedEventArgs;
                if (args != null)
                {
                    // The requested node's legend is looked up only in the cached DfeNodes. If the
                    // node is not there, for example before UpdateDfeNodes has run, no event is
                    // fired.
                    var nodes = DfeNodes.Where(node => node.Id == args.NodeId);
                    if (nodes.Count() > 0)
                    {
                        string nodeLabel = nodes.First().Legend;
                        Provider.BeginFireEvent("Dmx.TitanNetNodeRequested", new ActionParameter("Requester", args.DeviceName), new ActionParameter("NodeName", nodeLabel), new ActionParameter("NodeId", args.NodeId));
                    }
                }
            }
            catch (Exception exception)
            {
                // This is possibly called from a thread event, so we can't raise an error dialog.
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
            }
        }

        void dfeEvents_ActiveDfeNodeSyncClockError(object sender, ActiveDfeNodeSyncClockErrorEventArgs e)
        {
            try
            {
                // Uses the same status event as the node-lost handler, with NodeClockSyncError as
                // its status.
                Provider.BeginFireEvent("Dmx.TitanNetNodeStatus", new ActionParameter("Status", TitanNetStatus.NodeClockSyncError));
            }
            catch (Exception exception)
            {
                // This is possibly called from a thread event, so we can't raise an error dialog.
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
            }
        }

        #endregion

        #region DmxController Specific (Not Connection related)
        /// <summary>
        /// Each line tracked by the base is represented by a DmxLineStateInfo.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new DmxLineStateInfo();
        }

        /// <summary>
        /// Stores the id as the line number, which DmxEventsEvents_LineChanged uses to find the
        /// item.
        /// </summary>
        protected override void InitialiseInfoItem(int id, StateInfo info)
        {
            ((DmxLineStateInfo)info).Line = id;
        }

        /// <summary>
        /// Left empty; line data is written by DmxEventsEvents_LineChanged when LineChanged events
        /// arrive.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
        }

        public void RegisterDmxLineClient(object client, int line)
        {
            // The line number is the info item id; the base decides when InfoItemAdded runs for
            // it.
            RegisterInfoClient(client, line);
        }

        public void DeRegisterDmxLineClient(object client, int line)
        {
            DeRegisterInfoClient(client, line);
        }

        protected override void InfoItemAdded(int id)
        {
            // The lock serialises changes to the shared filter together with re-sending it. The
            // whole filter is sent again, replacing the server's view of which lines this client
            // wants.
            lock (DmxLineEventFilter)
            {
                DmxLineEventFilter.Subscribe(id);
                TitanDmxEvents.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId);
            }
        }

        protected override void InfoItemRemoved(int id)
        {
            // Same as InfoItemAdded, removing the line from the filter before re-sending it.
            lock (DmxLineEventFilter)
            {
                DmxLineEventFilter.UnSubscribe(id);
                TitanDmxEvents.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId);
            }
        }
        public DmxLineStateInfo GetDmxLineInfo(int line)
        {
            // Returns null when the stored item is not a DmxLineStateInfo.
            return GetInfoItem(line, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate) as DmxLineStateInfo;
        }

        DmxEventFilter DmxLineEventFilter;

        /// <summary>
        /// Lines with no matching info item are ignored. Each matched item receives the new data
        /// and raises its own update notification.
        /// </summary>
        void DmxEventsEvents_LineChanged(object sender, LineChangedEventArgs e)
        {
            foreach (var p in e.Lines.Items)
            {
                DmxLineStateInfo info;
                if (TryGetInfoItem(p.Value.Line, out info))
                {
                    info.Data = p.Value.Data;
                    info.OnUpdated();
                }
            }
        }

        public void RefreshTitanDMX(Acw.Titan.DmxNodeTypes moduleType)
        {
            try
            {
                // SocketException and CommunicationException are logged and swallowed; any other
                // exception propagates to the caller.
                Dmx.RefreshDmx(moduleType);
            }
            catch (System.Net.Sockets.SocketException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }
        #endregion
    }
}
