/*
 * Bridges the menu system and the Titan DMX service: it copies the settings of a chosen DMX node
 * or module into menu properties, and writes menu edits back through the service. SetContextNode
 * and SetContextModule load the selection into name-keyed property dictionaries and seed the menu
 * properties with owner credentials. Each change handler then decides from the change's author
 * whether to call SetNodeProperty or SetModuleProperty. Assigning Session wires connect and
 * disconnect handlers; on connect the controller obtains a DMX client, whose DFE callbacks are
 * re-raised as provider events, and an events client that streams changed line values. Per-line
 * DMX data is kept as info items of the base controller, with one shared event filter listing the
 * lines that have registered clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Personality;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.General.ExceptionHandling;
using System.ServiceModel;
using System.Diagnostics;
using System.Net.Sockets;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Handles;
using EventArgs = System.EventArgs;
using Property = Weltezo.Menus.Property;
using System.Reflection;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Menus address members by the provider name plus the attribute key, as in the
	/// "Dmx.ModuleSettings" link built in SetContextModule, so the string keys on the attributes
	/// below are the names menus bind to.
	/// </summary>
	[MenuProvider("Dmx")]
	public class DmxController : InfoController<int>, ITitanController, IDisposable
	{
		/// <summary>
		/// Raised after a node property has been sent to the service, and at the end of every
		/// SetContextNode.
		/// </summary>
		public event EventHandler NodePropertyChanged;

		/// <summary>
		/// Raised after a module change handler has run, whether or not it sent anything to the
		/// service, and after EnableDmxModule succeeds.
		/// </summary>
		public event EventHandler ModulePropertyChanged;

		protected void OnNodePropertyChanged()
		{
			if (NodePropertyChanged != null)
				NodePropertyChanged(this, EventArgs.Empty);
		}

		protected void OnModulePropertyChanged()
		{
			if (ModulePropertyChanged != null)
				ModulePropertyChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// RefreshProperties is empty here, so the node and module menu properties keep their
		/// initial values until SetContextNode or SetContextModule runs.
		/// </summary>
		public DmxController()
			: base(true)
		{
			RegisterInterfaces();
			RefreshProperties();
		}

		/// <summary>
		/// Optional; UpdateDfeNodes forwards TitanNet device information to it only when it is set.
		/// </summary>
		public DeviceInformationController DeviceInfoController { get; set; }

		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Dmx.Controller", this);
			Provider.RegisterProvider(this);
			// These are the event names this class fires: node status from the DFE callbacks, node
			// requests from OnActiveDfeNodeRequested, and NodeUsed from
			// AssignLinesToProcessingNode.
			Provider.RegisterEvent("Dmx.TitanNetNodeStatus");
			Provider.RegisterEvent("Dmx.TitanNetNodeRequested");
			Provider.RegisterEvent("Dmx.NodeUsed");
		}

		protected override void RefreshProperties()
		{
		}

		#region Node and Module Properties

		/// <summary>
		/// Keyed by property Name and rebuilt by every SetContextNode. The node change handlers
		/// look properties up here and do nothing while it is still null, before the first
		/// SetContextNode.
		/// </summary>
		Dictionary<string, TitanProperty<DmxNodeProperties>> nodePropertyDictionary;
		/// <summary>
		/// Rebuilt by every SetContextModule. It stays empty when that call gets a null module, so
		/// no module handler finds its key.
		/// </summary>
		Dictionary<string, TitanProperty<DmxModuleProperties>> modulePropertyDictionary;
		/// <summary>
		/// Its DfeNodeId and Id address every SetModuleProperty call made by the module handlers. A
		/// null value switches those handlers off.
		/// </summary>
		DmxModuleInformation currentModule;

		/// <summary>
		/// -1 is both the clear value and the value shown as "Auto"; every other integer is shown
		/// as it is.
		/// </summary>
		[MenuPropertyConverter("ProtocolUniverseConverter")]
		readonly IntConverter protocolUniverseConverter = new IntConverter()
		{
			ClearValue = -1,
			ZeroBase = false,
			Aliases = new Dictionary<object, string>() { { -1, "Auto" } }
		};

		/// <summary>
		/// Used by the network-interface toggles built in SetContextModule to reach one entry of
		/// the ModuleSettings list through its property id string.
		/// </summary>
		[MenuPropertyConverter("ModulePropertyConverter")]
		readonly MenuConverters.TitanPropertyMapConverter<DmxModuleProperties> modulePropertyConverter = new MenuConverters.TitanPropertyMapConverter<DmxModuleProperties>();

		/// <summary>
		/// Makes nodeInfo the menu's context node. Properties with an empty name are skipped. Name,
		/// Blind Dmx, IP Address and Universe fall back to "", false, "" and 0 when absent. Every
		/// value is written with Owner credentials, so the node change handlers don't send it
		/// straight back to the service. A duplicate name throws from Dictionary.Add, and a null
		/// nodeInfo throws when its Properties are read.
		/// </summary>
		public void SetContextNode(DmxNodeInformation nodeInfo)
		{
			CurrentDmxNode = nodeInfo;
			nodePropertyDictionary = new Dictionary<string, TitanProperty<DmxNodeProperties>>();

			foreach (var item in nodeInfo.Properties.Where(prop => !string.IsNullOrEmpty(prop.Name)))
			{
				nodePropertyDictionary.Add(item.Name, item);
			}

			TitanProperty<DmxNodeProperties> property;

			string text = string.Empty;
			if (nodePropertyDictionary.TryGetValue("Name", out property))
				text = string.IsNullOrEmpty((string)property.Value) ? string.Empty : (string)property.Value;
			currentNodeName.SetValue(text, Property.MenuPropertyAuthorCredentials.Owner);

			bool blindDmx = false;
			if (nodePropertyDictionary.TryGetValue("Blind Dmx", out property))
				blindDmx = (bool)property.Value;
			currentNodeBlind.SetValue(blindDmx, Property.MenuPropertyAuthorCredentials.Owner);

			text = string.Empty;
			if (nodePropertyDictionary.TryGetValue("IP Address", out property))
				text = string.IsNullOrEmpty((string)property.Value) ? string.Empty : (string)property.Value;
			currentNodeIpAddress.SetValue(text, Property.MenuPropertyAuthorCredentials.Owner);

			int number = 0;
			if (nodePropertyDictionary.TryGetValue("Universe", out property))
				number = (int)property.Value;
			currentNodeUniverse.SetValue(number, Property.MenuPropertyAuthorCredentials.Owner);

			// DmxBnc nodes overwrite the universe just set with "Wendi Universe". ArtNet nodes
			// read "System", which is stored as a string, through ExplicitValue. Each key must
			// exist for its type, or the indexer throws KeyNotFoundException. For any other type,
			// currentNodeSystem keeps whatever an earlier node set.
			switch (nodeInfo.Type)
			{
				case DmxNodeTypes.DmxBnc:
					number = (int)nodePropertyDictionary["Wendi Universe"].Value;
					currentNodeUniverse.SetValue(number, Property.MenuPropertyAuthorCredentials.Owner);
					break;
				case DmxNodeTypes.ArtNet:
					number = nodePropertyDictionary["System"].ExplicitValue<int>();
					currentNodeSystem.SetValue(number, Property.MenuPropertyAuthorCredentials.Owner);
					break;
			}

			OnNodePropertyChanged();
		}

		/// <summary>
		/// Makes moduleInfo the context module. currentModule and the dictionary are replaced even
		/// when moduleInfo is null. In that case ModuleSettings and the network-interface menu keep
		/// the previous module's contents, but the module handlers stop, because currentModule is
		/// null.
		/// </summary>
		public void SetContextModule(DmxModuleInformation moduleInfo)
		{
			currentModule = moduleInfo;
			modulePropertyDictionary = new Dictionary<string, TitanProperty<DmxModuleProperties>>();

			if (moduleInfo != null)
			{
				// The list held by the menu property is cleared and refilled in place, so these
				// edits never go through the ModuleSettings setter.
				ModuleSettings.Clear();
				foreach (var item in moduleInfo.Properties)
				{
					ModuleSettings.Add(item);
					// A duplicate property name throws here after the item has already been added
					// to ModuleSettings, leaving the list and the dictionary out of step.
					modulePropertyDictionary.Add(item.Name, item);
				}

				// "Enable DMX Output" is read for every module type. Each type-specific name below
				// must also exist, or the indexer throws KeyNotFoundException partway through
				// loading.
				isDmxOutputEnabled.SetValue((bool)modulePropertyDictionary["Enable DMX Output"].Value, Property.MenuPropertyAuthorCredentials.Owner);

				// Only the menu properties that belong to the module's type are refreshed; the
				// others keep the values of the previously loaded module.
				switch (moduleInfo.Type)
				{
					case DmxNodeTypes.ArtNet:
						blockRDM.SetValue((bool)modulePropertyDictionary["Block RDM"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						isContinuousArtNetDataStream.SetValue((bool)modulePropertyDictionary["Continuous ArtNet Data Stream"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						doesAlwaysBroadcastArtNet.SetValue((bool)modulePropertyDictionary["Always Broadcast ArtNet"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						dmxOverrun.SetValue((bool)modulePropertyDictionary["DMX Overrun"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						legacyMode.SetValue((bool)modulePropertyDictionary["Legacy Compatibility Mode"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						break;
					case DmxNodeTypes.ObvolinTvBreakout:
						blockRDM.SetValue((bool)modulePropertyDictionary["Block RDM"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						mergePriority.SetValue((int)modulePropertyDictionary["Merge Priority"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						synchronizationAddress.SetValue((int)modulePropertyDictionary["Synchronization Address"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						break;
					case DmxNodeTypes.ExpertDmx:
					case DmxNodeTypes.LocalDmx:
						breakLength.SetValue((int)modulePropertyDictionary["Break Length"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						markAfterBreakLength.SetValue((int)modulePropertyDictionary["Mark After Break Length"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						hasExtraStopBit.SetValue((bool)modulePropertyDictionary["Extra Stop Bit"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						mergePriority.SetValue((int)modulePropertyDictionary["Merge Priority"].Value, Property.MenuPropertyAuthorCredentials.Owner);
						break;
				}

				// The toggles are rebuilt from scratch: one for each property whose id lies in
				// 200..299 inclusive. For ids 199, 200, 299 and 300, only 200 and 299 get items.
				networkInterfaceMenuList.Clear();
				foreach (var item in moduleInfo.Properties.Where(prop => (int)prop.PropertyId >= 200 && (int)prop.PropertyId <= 299))
				{
					var menuItem = new MenuItem(item.PropertyId.ToString(), item.Name, item.Name);
					menuItem.MoveAfter = MenuMove.hold;
					menuItem.DisplayStyle = DisplayStyles.Toggle;
					// The pages keyed "True" and "False" show Allowed and Denied under the
					// property's name, and both carry the property id string.
					menuItem.AddPage("True", new MenuCaptionPage(new MenuCaption("Allowed") { Highlight = true, ParentCaption = item.Name }, item.PropertyId.ToString()));
					menuItem.AddPage("False", new MenuCaptionPage(new MenuCaption("Denied") { Highlight = false, ParentCaption = item.Name }, item.PropertyId.ToString()));
					// The link names the ModuleSettings property, the ModulePropertyConverter and
					// the property id string that picks the entry.
					menuItem.OptionBoundPropertyName = new MenuPropertyLink("Dmx.ModuleSettings", "Dmx.ModulePropertyConverter", item.PropertyId.ToString());
					menuItem.PageBoundToProperty = true;
					menuItem.ToggleProperty = true;
					menuItem.Build();
					networkInterfaceMenuList.Add(menuItem);
				}
			}
		}

		/// <summary>
		/// Holds the current module's properties in the order the service returned them, and backs
		/// the network-interface toggles.
		/// </summary>
		[MenuProperty("ModuleSettings", false, MenuAPIVisibility.None)]
		readonly MenuProperty<List<TitanProperty<DmxModuleProperties>>> moduleSettings = new MenuProperty<List<TitanProperty<DmxModuleProperties>>>(new List<TitanProperty<DmxModuleProperties>>());
		public List<TitanProperty<DmxModuleProperties>> ModuleSettings
		{ 
			get{ return moduleSettings.Value; }
			set{ moduleSettings.Value = value; }
		}

		/// <summary>
		/// For any author type other than Processing, every property in the list is sent to the
		/// module, not only the one that changed. A communication error stops the loop at the
		/// failing property, so later ones stay unsent, and is then logged. ModulePropertyChanged
		/// is raised only when all sends succeed.
		/// </summary>
		[MenuPropertyChanged("ModuleSettings")]
		private void OnModuleSettings_Changed(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null)
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						foreach (var item in ModuleSettings)
						{
							Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, item);
						}
					}

					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Set by SetContextNode. The node handlers address the service with its DfeNodeId,
		/// ModuleId and Id.
		/// </summary>
		[MenuProperty("Settings.CurrentDmxNode", false, MenuAPIVisibility.None)]
		readonly MenuProperty<DmxNodeInformation> currentDmxNode = new MenuProperty<DmxNodeInformation>(null);
		public DmxNodeInformation CurrentDmxNode
		{ 
			get{ return currentDmxNode.Value; }
			set{ currentDmxNode.Value = value; }
		}

		[MenuProperty("Settings.CurrentNode.Name", false, MenuAPIVisibility.None)]
		readonly MenuProperty<string> currentNodeName = new MenuProperty<string>(string.Empty) { DisplayName = "Name" };
		public string CurrentNodeName
		{ 
			get{ return currentNodeName.Value; }
			set{ currentNodeName.Value = value; }
		}

		/// <summary>
		/// Node handlers ignore changes whose Author equals Owner, which covers the writes made by
		/// SetContextNode. They send only when a context node exists and its property dictionary
		/// has the matching key. Module handlers instead filter on AuthorType Processing.
		/// </summary>
		[MenuPropertyChanged("Settings.CurrentNode.Name")]
		private void OnDmxNodeNameChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (CurrentDmxNode != null && arg.Author != Property.MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("Name"))
			{
				try
				{
					// The property object from the dictionary is updated and sent as a whole, so
					// its other fields go out unchanged.
					var prop = nodePropertyDictionary["Name"];
					prop.Value = CurrentNodeName;
					Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
					OnNodePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuProperty("Settings.CurrentNode.Blind", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> currentNodeBlind = new MenuProperty<bool>(false);
		public bool CurrentNodeBlind
		{
			get { return currentNodeBlind.Value; }
			set { currentNodeBlind.Value = value; }
		}

		[MenuPropertyChanged("Settings.CurrentNode.Blind")]
		private void OnDmxNodeBlindChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (CurrentDmxNode != null && arg.Author != Property.MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("Blind Dmx"))
			{
				try
				{
					var prop = nodePropertyDictionary["Blind Dmx"];
					prop.Value = CurrentNodeBlind;
					Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
					OnNodePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Starts at 0 and declares 1 as its default value. SetContextNode overwrites it with the
		/// node's universe, or with 0 when the node has none.
		/// </summary>
		[MenuProperty("Settings.CurrentNode.Universe", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> currentNodeUniverse = new MenuProperty<int>(0) { DisplayName = "Universe", DefaultValue = 1 };
		public int CurrentNodeUniverse
		{ 
			get{ return currentNodeUniverse.Value; }
			set{ currentNodeUniverse.Value = value; }
		}

		/// <summary>
		/// DmxBnc nodes write "Wendi Universe"; every other type writes "Universe". When the chosen
		/// key is missing, nothing is sent and no event is raised.
		/// </summary>
		[MenuPropertyChanged("Settings.CurrentNode.Universe")]
		private void OnDmxNodeUniverseChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (CurrentDmxNode != null && arg.Author != Property.MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null)
			{
				try
				{
					TitanProperty<DmxNodeProperties> prop = null;

					if (CurrentDmxNode.Type == DmxNodeTypes.DmxBnc)
					{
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

						// A name that contains "Universe" and a colon is rebuilt around the new
						// number. "Desk A: Universe 3" with universe 5 becomes "Desk A: Universe
						// 5". A name without a colon, or without "Universe", is left as it is.
						TitanProperty<DmxNodeProperties> nameProp = null;
						nodePropertyDictionary.TryGetValue("Name", out nameProp);
						if (nameProp != null)
						{
							var name = (string)nameProp.Value;
							if (!string.IsNullOrEmpty(name) && name.Contains("Universe"))
							{
								int index = name.IndexOf(':');
								if (index > -1)
								{
									name = name.Substring(0, index);
									// Only the stored node property is renamed here; the
									// currentNodeName menu property keeps its old text.
									nameProp.Value = string.Format("{0}: Universe {1}", name, prop.Value);
									Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, nameProp);
								}
							}
						}

						OnNodePropertyChanged();
					}
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// The DFE node id used for operations on this console's own DMX nodes and modules.
		/// </summary>
		public const string LocalDeviceId = "LocalDevice";


		/// <summary>
		/// Filled only for ArtNet nodes by SetContextNode; other node types leave the last value in
		/// place.
		/// </summary>
		[MenuProperty("Settings.CurrentNode.System", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> currentNodeSystem = new MenuProperty<int>(0);
		public int CurrentNodeSystem
		{
			get { return currentNodeSystem.Value; }
			set { currentNodeSystem.Value = value; }
		}

		[MenuPropertyChanged("Settings.CurrentNode.System")]
		private void OnDmxNodeSystemChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (CurrentDmxNode != null && arg.Author != Property.MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("System"))
			{
				try
				{
					var prop = nodePropertyDictionary["System"];
					// The value is stored as its string form; SetContextNode converts it back.
					prop.Value = CurrentNodeSystem.ToString();
					Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
					OnNodePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuProperty("Settings.CurrentNode.IPAddress", false, MenuAPIVisibility.None)]
		readonly MenuProperty<string> currentNodeIpAddress = new MenuProperty<string>(string.Empty);
		public string CurrentNodeIPAddress
		{
			get { return currentNodeIpAddress.Value; }
			set { currentNodeIpAddress.Value = value; }
		}

		[MenuPropertyChanged("Settings.CurrentNode.IPAddress")]
		private void OnDmxNodeIPAddressChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (CurrentDmxNode != null && arg.Author != Property.MenuPropertyAuthorCredentials.Owner && nodePropertyDictionary != null && nodePropertyDictionary.ContainsKey("IP Address"))
			{
				try
				{
					var prop = nodePropertyDictionary["IP Address"];
					prop.Value = CurrentNodeIPAddress;
					Dmx.SetNodeProperty(CurrentDmxNode.DfeNodeId, CurrentDmxNode.ModuleId, CurrentDmxNode.Id, prop);
					OnNodePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuProperty("ModuleSettings.IsDmxOutputEnabled", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> isDmxOutputEnabled = new MenuProperty<bool>(false);
		public bool IsDmxOutputEnabled
		{
			get { return isDmxOutputEnabled.Value; }
			set { isDmxOutputEnabled.Value = value; }
		}

		/// <summary>
		/// Module handlers need a context module and the matching key in its dictionary. Changes
		/// whose AuthorType is Processing are not sent, but ModulePropertyChanged is still raised
		/// for them.
		/// </summary>
		[MenuPropertyChanged("ModuleSettings.IsDmxOutputEnabled")]
		private void OnModuleSettings_IsDmxOutputEnabledChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Enable DMX Output"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Enable DMX Output"];
						prop.Value = IsDmxOutputEnabled;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Sets DmxOutputEnabled on one module. With an empty moduleId, the context module's
		/// DfeNodeId and Id are used; the Id passes through DmxNodeTypes and back unchanged, and
		/// currentModule must be set. Otherwise a missing dfeNodeId becomes LocalDeviceId and
		/// moduleId is parsed as a DmxNodeTypes. For example, "LocalDmx" with a null dfeNodeId
		/// addresses module (int)DmxNodeTypes.LocalDmx on LocalDeviceId.
		/// </summary>
		[MenuAction("EnableDmxModule", null, false, MenuAPIVisibility.None)]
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
						dfeNodeId = LocalDeviceId;
					// Enum.TryParse accepts member names and numeric strings. Anything else falls
					// back to ExpertDmx instead of failing.
					if (!Enum.TryParse(moduleId, out moduleType))
						moduleType = DmxNodeTypes.ExpertDmx;
				}

				// A new single-property object is sent; isDmxOutputEnabled is not updated by this
				// action.
				Dmx.SetModuleProperty(dfeNodeId, (int)moduleType, new TitanProperty<DmxModuleProperties>(DmxModuleProperties.DmxOutputEnabled, enable));

				OnModulePropertyChanged();
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Loaded from "Block RDM" for ArtNet and ObvolinTvBreakout modules.
		/// </summary>
		[MenuProperty("ModuleSettings.BlockRDM", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> blockRDM = new MenuProperty<bool>(false);
		public bool BlockRDM
		{
			get { return blockRDM.Value; }
			set { blockRDM.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.BlockRDM")]
		private void ModuleSettings_BlockRDMChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Block RDM"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Block RDM"];
						prop.Value = BlockRDM;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Loaded only for ArtNet modules, from "Continuous ArtNet Data Stream".
		/// </summary>
		[MenuProperty("ModuleSettings.IsContinuousArtNetDataStream", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> isContinuousArtNetDataStream = new MenuProperty<bool>(false);
		public bool IsContinuousArtNetDataStream
		{
			get { return isContinuousArtNetDataStream.Value; }
			set { isContinuousArtNetDataStream.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.IsContinuousArtNetDataStream")]
		private void OnModuleSettings_IsContinuousArtNetDataStreamChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Continuous ArtNet Data Stream"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Continuous ArtNet Data Stream"];
						prop.Value = IsContinuousArtNetDataStream;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuProperty("ModuleSettings.DoesAlwaysBroadcastArtNet", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> doesAlwaysBroadcastArtNet = new MenuProperty<bool>(false);
		public bool DoesAlwaysBroadcastArtNet
		{
			get { return doesAlwaysBroadcastArtNet.Value; }
			set { doesAlwaysBroadcastArtNet.Value = value; }
		}

		/// <summary>
		/// The menu key "DmxOverrunEnabled" maps to the module property "DMX Overrun", which is
		/// loaded only for ArtNet modules.
		/// </summary>
		[MenuProperty("ModuleSettings.DmxOverrunEnabled", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> dmxOverrun = new MenuProperty<bool>(false);
		public bool DmxOverrun
		{
			get { return dmxOverrun.Value; }
			set { dmxOverrun.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.DmxOverrunEnabled")]
		private void ModuleSettings_DmxOverrunChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("DMX Overrun"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["DMX Overrun"];
						prop.Value = DmxOverrun;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// The menu key "LegacyModeEnabled" maps to "Legacy Compatibility Mode", which is loaded
		/// only for ArtNet modules.
		/// </summary>
		[MenuProperty("ModuleSettings.LegacyModeEnabled", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> legacyMode = new MenuProperty<bool>(false);
		public bool LegacyMode
		{
			get { return legacyMode.Value; }
			set { legacyMode.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.LegacyModeEnabled")]
		private void ModuleSettings_LegacyModeEnabled(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Legacy Compatibility Mode"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Legacy Compatibility Mode"];
						prop.Value = LegacyMode;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Loaded only for ObvolinTvBreakout modules.
		/// </summary>
		[MenuProperty("ModuleSettings.SynchronizationAddress", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> synchronizationAddress = new MenuProperty<int>(0);
		public int SynchronizationAddress
		{
			get { return synchronizationAddress.Value; }
			set { synchronizationAddress.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.SynchronizationAddress")]
		private void ModuleSettings_SynchronizationAddress(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Synchronization Address"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Synchronization Address"];
						prop.Value = SynchronizationAddress;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuPropertyChanged("ModuleSettings.DoesAlwaysBroadcastArtNet")]
		private void ModuleSettings_DoesAlwaysBroadcastArtNetChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Always Broadcast ArtNet"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Always Broadcast ArtNet"];
						prop.Value = DoesAlwaysBroadcastArtNet;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Loaded for ExpertDmx and LocalDmx modules.
		/// </summary>
		[MenuProperty("ModuleSettings.HasExtraStopBit", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> hasExtraStopBit = new MenuProperty<bool>(false);
		public bool HasExtraStopBit
		{
			get { return hasExtraStopBit.Value; }
			set { hasExtraStopBit.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.HasExtraStopBit")]
		private void ModuleSettings_HasExtraStopBitChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Extra Stop Bit"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Extra Stop Bit"];
						prop.Value = HasExtraStopBit;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Declares a default of 968 and a range of 100..12000. It starts at 0 and is loaded for
		/// ExpertDmx and LocalDmx modules.
		/// </summary>
		[MenuProperty("ModuleSettings.BreakLength", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> breakLength = new MenuProperty<int>(0) { DisplayName = "Break Length", DefaultValue = 968, MinValue = 100, MaxValue = 12000 };
		public int BreakLength
		{
			get { return breakLength.Value; }
			set { breakLength.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.BreakLength")]
		private void ModuleSettings_BreakLengthChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Break Length"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Break Length"];
						prop.Value = BreakLength;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Declares a default of 100 and a range of 50..12000. It is stored under the module key
		/// "Mark After Break Length".
		/// </summary>
		[MenuProperty("ModuleSettings.MarkAfterBreakLength", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> markAfterBreakLength = new MenuProperty<int>(0) { DisplayName = "Mark After Break", DefaultValue = 100, MinValue = 50, MaxValue = 12000 };
		public int MarkAfterBreakLength
		{
			get { return markAfterBreakLength.Value; }
			set { markAfterBreakLength.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.MarkAfterBreakLength")]
		private void ModuleSettings_MarkAfterBreakLengthChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Mark After Break Length"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Mark After Break Length"];
						prop.Value = MarkAfterBreakLength;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		[MenuProperty("ModuleSettings.MergePriority", false, MenuAPIVisibility.None)]
		readonly MenuProperty<int> mergePriority = new MenuProperty<int>(100) { DisplayName = "Merge Priority", DefaultValue = 100, MinValue = 0, MaxValue = 200 };
		public int MergePriority
		{
			get { return mergePriority.Value; }
			set { mergePriority.Value = value; }
		}

		[MenuPropertyChanged("ModuleSettings.MergePriority")]
		private void ModuleSettings_MergePriorityChanged(object sender, EventArgs e)
		{
			var arg = e as ActionParameterChangedEventArgs;

			if (currentModule != null && modulePropertyDictionary != null && modulePropertyDictionary.ContainsKey("Merge Priority"))
			{
				try
				{
					if (arg.Author.AuthorType != Property.MenuPropertyAuthorTypes.Processing)
					{
						var prop = modulePropertyDictionary["Merge Priority"];
						prop.Value = MergePriority;
						Dmx.SetModuleProperty(currentModule.DfeNodeId, currentModule.Id, prop);
					}
					OnModulePropertyChanged();
				}
				catch (CommunicationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Works independently of the context module: it addresses the hub's own device id and
		/// leaves the mergePriority menu property unchanged.
		/// </summary>
		[MenuAction("SetMergePriority", typeof(IntHandler), null, false, MenuAPIVisibility.None)]
		public void SetMergePriority(int mergePriority)
		{
			// Only the first ObvolinTvBreakout module on this console is changed. Nothing happens when
			// there is none, and communication errors are not caught here.
			var module = Dmx.GetModules(Session.TitanHub.DeviceInfo.Id).Where(item => item.Type == DmxNodeTypes.ObvolinTvBreakout).FirstOrDefault();
			if (module != null)
			{
				Dmx.SetModuleProperty(Session.TitanHub.DeviceInfo.Id, module.Id, new TitanProperty<DmxModuleProperties>(DmxModuleProperties.MergePriority, mergePriority));
			}
		}

		//Network Link Menu--
		List<MenuItem> networkInterfaceMenuList = new List<MenuItem>();

		[MenuAction("NetworkInterfaceList", typeof(MenuItemsHandler), null, false, MenuAPIVisibility.None)]
		public List<MenuItem> NetworkInterfaceMenuList()
		{
			// Returns the same list instance that SetContextModule clears and refills, so a caller
			// holding it sees later rebuilds.
			return networkInterfaceMenuList;
		}

		/// <summary>
		/// The token comes from the session with a null argument and is marked as a system token
		/// before the freeze request is sent. Errors are not caught here.
		/// </summary>
		[MenuAction("FreezeDmx", "Freeze Dmx", false, MenuAPIVisibility.None)]
		public void FreezeDmx(bool freeze)
		{
			var token = Session.CreateToken(null);
			token.System = true;
			Dmx.FreezeDmx(token, freeze);
		}

		/// <summary>
		/// True when any local ExpertDmx node has its panel port number property equal to portId.
		/// </summary>
		[MenuAction("IsExpertDmxPortOutput", typeof(TestIntIntHandler), null, false, MenuAPIVisibility.None)]
		public bool IsExpertDmxPortOutput(int panelId, int portId)
		{
			return Dmx.GetDmxNodes(LocalDeviceId, AcwDmxNodeFilter.Local).Any(p => p.Type == DmxNodeTypes.ExpertDmx && p.GetPropertyById(DmxNodeProperties.ExpertDmxPanelPortNumber).ExplicitValue<int>() == portId);
		}

		[MenuAction("DisconnectExpertDmxPort", typeof(IndexedIntHandler), null, false, MenuAPIVisibility.None)]
		public void DisconnectExpertDmxPort(int panelId, int portId)
		{
			// ToArray collects every match before the first DisconnectNode call, so the loop never
			// enumerates the query while nodes are being disconnected.
			foreach (var node in Dmx.GetDmxNodes(LocalDeviceId, AcwDmxNodeFilter.Local).Where(p => p.Type == DmxNodeTypes.ExpertDmx && p.GetPropertyById(DmxNodeProperties.ExpertDmxPanelPortNumber).ExplicitValue<int>() == portId).ToArray())
			{
				Dmx.DisconnectNode(LocalDeviceId, node.ModuleId, node.Id);
			}
		}

		/// <summary>
		/// Returns the service's list for dfeNodeId. When there is no DMX client, or a
		/// communication error is logged, it returns a new empty list, never null.
		/// </summary>
		public List<DmxNodeInformation> AvailableNodes(string dfeNodeId)
		{
			try
			{
				if (Dmx != null)
					return Dmx.GetDmxNodes(dfeNodeId, AcwDmxNodeFilter.All);
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}

			return new List<DmxNodeInformation>();
		}

		#endregion

		#region Settings

		public override string XmlNodeName
		{
			get { return "dmx"; }
		}

		#region Properties

		private ITitanSession session;
		/// <summary>
		/// The old session's handlers are detached before the new ones are attached, so reassigning
		/// the same or another session never doubles them. Assigning null detaches only.
		/// </summary>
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

				// The session, including null, is passed on to every child controller that
				// implements ITitanController.
				foreach (var controller in childControllers)
				{
					if (controller is ITitanController)
					{
						((ITitanController)controller).Session = value;
					}
				}
			}
		}

		TitanClientAdaptor<IDmx, IDfeStateNotificationEvents> titanDmxClient;
		/// <summary>
		/// Assigning the current instance again does nothing. Otherwise the four DFE callbacks move
		/// from the old client to the new one, and null simply detaches them.
		/// </summary>
		protected TitanClientAdaptor<IDmx, IDfeStateNotificationEvents> DmxClient
		{
			get { return titanDmxClient; }
			set 
			{
				if (titanDmxClient != value)
				{
					if (titanDmxClient != null)
					{
						titanDmxClient.CallbackEvents.ActiveDfeNodeLost -= DfeEvents_ActiveDfeNodeLost;
						titanDmxClient.CallbackEvents.ActiveDfeNodeRequested -= OnActiveDfeNodeRequested;
						titanDmxClient.CallbackEvents.ActiveDfeNodeSyncClockError -= dfeEvents_ActiveDfeNodeSyncClockError;
						titanDmxClient.CallbackEvents.ActiveDfeNodeDiskFull -= dfeEvents_ActiveDfeNodeDiskFull;
					}

					titanDmxClient = value;
				
					if (titanDmxClient != null)
					{
						titanDmxClient.CallbackEvents.ActiveDfeNodeLost += DfeEvents_ActiveDfeNodeLost;
						titanDmxClient.CallbackEvents.ActiveDfeNodeRequested += OnActiveDfeNodeRequested;
						titanDmxClient.CallbackEvents.ActiveDfeNodeSyncClockError += dfeEvents_ActiveDfeNodeSyncClockError;
						titanDmxClient.CallbackEvents.ActiveDfeNodeDiskFull += dfeEvents_ActiveDfeNodeDiskFull;
					}
				}
			}
		}

		/// <summary>
		/// Null while no client is held. Only AvailableNodes checks for that; the other members use
		/// Dmx directly and need a connected session.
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

		TitanClientAdaptor<IDmxEvents, INotifyDmxEventsEvents> titanDmxEventsClient;
		/// <summary>
		/// Same swap pattern as DmxClient, for the single LineChanged callback.
		/// </summary>
		protected TitanClientAdaptor<IDmxEvents, INotifyDmxEventsEvents> DmxEventsClient
		{
			get { return titanDmxEventsClient; }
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

		#endregion

		#region Public Methods

		/// <summary>
		/// Both clients are requested with a subscribe and an unsubscribe callback. The DMX client
		/// registers for DFE updates through OnTitanDmxClientSubscribed and unregisters by the
		/// session's client id. The events client subscribes to LineChanged with the current line
		/// filter and later unsubscribes everything for this client id.
		/// </summary>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			DmxClient = Session.GetClient<IDmx, IDfeStateNotificationEvents>((c) => OnTitanDmxClientSubscribed(this, new EventArgs<IDmx>(c)),
				(c) =>
				{
					c.UnregisterForDfeUpdates(Session.ClientId);
				});

			DmxEventsClient = Session.GetClient<IDmxEvents, INotifyDmxEventsEvents>((c) =>
			{
				c.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId, false);
				c.EventFrequency = 5;
			}, (c) => { c.UnSubscribeAll(Session.ClientId.ClientId); });

		}

		/// <summary>
		/// Clearing both clients through their setters also detaches all callback handlers.
		/// </summary>
		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			DmxClient = null;
			DmxEventsClient = null;
		}

		/// <summary>
		/// Registers for DFE updates before TitanDmxClientSubscribed is raised, so its handlers see
		/// an already registered client.
		/// </summary>
		protected virtual void OnTitanDmxClientSubscribed(object sender, EventArgs<IDmx> e)
		{
			e.Data.RegisterForDfeUpdates(Session.ClientId);

			if (TitanDmxClientSubscribed != null)
				TitanDmxClientSubscribed(sender, e);
		}

		#endregion

		#region Public Events

		public event EventHandler<EventArgs<IDmx>> TitanDmxClientSubscribed;

		#endregion

		#endregion

		#region Dfe and Lines

		/// <summary>
		/// Cache filled by UpdateDfeNodes; GetTitanNetNodeDescription and OnActiveDfeNodeRequested
		/// search it before or instead of asking the service.
		/// </summary>
		[MenuProperty("DfeNodes", false, MenuAPIVisibility.None)]
		readonly MenuProperty<List<AcwDfeNodeInformation>> dfeNodes = new MenuProperty<List<AcwDfeNodeInformation>>(new List<AcwDfeNodeInformation>());
		public List<AcwDfeNodeInformation> DfeNodes
		{
			get { return dfeNodes.Value; }
			set { dfeNodes.Value = value; }
		}

		[MenuAction("UpdateDfeNodes", typeof(VoidHandler), null, false, MenuAPIVisibility.None)]
		public void UpdateDfeNodes()
		{
			try
			{
				// Null entries from the service are dropped before caching.
				DfeNodes = Dmx.DfeNodes.Where(n => n != null).ToList();

				//Update device information
				if (DeviceInfoController != null)
				{
					DeviceInfoController.UpdateDeviceInfo(DfeNodes.OfType<AcwTitanNetDeviceInformation>());
				}
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Assigns the lines to the given node on behalf of this console's legend. When the owner
		/// returned by the service differs from that legend, Dmx.NodeUsed is fired with the owner,
		/// the lines and the node id. Communication errors are logged and fire no event.
		/// </summary>
		[MenuAction("AssignLinesToProcessingNode", null, false, MenuAPIVisibility.None)]
		public void AssignLinesToProcessingNode(List<int> selectedLines, string titanNetNodeId, bool assignDefaultOutputs, bool steal)
		{
			try
			{
				var legend = Session.TitanHub.DeviceInfo.Legend;
				var owner = Dmx.AssignLinesToDfeNode(selectedLines, titanNetNodeId, legend, steal, assignDefaultOutputs);
				if (owner != legend)
				{
					Provider.FireEvent("Dmx.NodeUsed", new ActionParameter("Owner", owner),
						new ActionParameter("Lines", selectedLines),
						new ActionParameter("TitanNetNodeId", titanNetNodeId));
				}

			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		[MenuAction("UnAssignLines", null, false, MenuAPIVisibility.None)]
		public void UnAssignLines(List<int> selectedLines)
		{
			try
			{
				Dmx.UnAssignLines(selectedLines);
			}
			catch (FaultException<TitanNotSupportedException> tnse)
			{
				// A not-supported fault reaches the caller as ObvolinDmxUnassignLineException. Other
				// communication errors are only logged.
				throw new ObvolinDmxUnassignLineException(tnse.Message);
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}


		public delegate void LinesNodeIdHandler(List<int> lines, string nodeId);

		/// <summary>
		/// Repeats the assignment with steal and default outputs both set to true; the returned
		/// owner is not used.
		/// </summary>
		[MenuAction("ConfirmNodeSteal", typeof(LinesNodeIdHandler), null, false, MenuAPIVisibility.None)]
		public void ConfirmNodeSteal(List<int> selectedLines, string titanNetNodeId)
		{
			var legend = Session.TitanHub.DeviceInfo.Legend;
			var _ = Dmx.AssignLinesToDfeNode(selectedLines, titanNetNodeId, legend, true, true);
		}

		/// <summary>
		/// Finds every line currently assigned to the given node and reassigns it to LocalDeviceId
		/// under this console's legend, with steal and default outputs set. A node with no lines
		/// produces an empty request.
		/// </summary>
		[MenuAction("AssignLinesFromNodeToLocal", typeof(StringHandler), null, false, MenuAPIVisibility.None)]
		public void AssignLinesFromNodeToLocal(string titanNetNodeId)
		{
			//assign assigned lines to node back to local
			var assignedLines = Dmx.Lines.Where(line => line.AssignedNodeId == titanNetNodeId).Select(line => line.Number).ToList();
			var localNodeId = Session.TitanHub.DeviceInfo.Legend;
			var _ = Dmx.AssignLinesToDfeNode(assignedLines, LocalDeviceId, localNodeId, true, true);
		}

		/// <summary>
		/// Hands RefreshTitanNetNode to BeginInvoke; any error is not caught by this method.
		/// </summary>
		public void RefreshTitanNetNodeAsync(string titanNetNodeId)
		{
			BeginInvoke(new Action(() => RefreshTitanNetNode(titanNetNodeId)));
		}

		public void RefreshTitanNetNode(string titanNetNodeId)
		{
			Dmx.RefreshDfeNode(titanNetNodeId);
		}

		/// <summary>
		/// The menu action for releasing a node goes through BeginInvoke; ReleaseTitanNetNode
		/// releases under this console's legend.
		/// </summary>
		[MenuAction("ConfirmNodeRelease", typeof(StringHandler), null, false, MenuAPIVisibility.None)]
		public void ReleaseTitanNetNodeAsync(String titanNetNodeId)
		{
			BeginInvoke(new Action(() => ReleaseTitanNetNode(titanNetNodeId)));
		}

		public void ReleaseTitanNetNode(String titanNetNodeId)
		{
			Dmx.ReleaseDfeNode(titanNetNodeId, Session.TitanHub.DeviceInfo.Legend);
		}

		/// <summary>
		/// Looks in the cached DfeNodes first, then asks the service, and returns "" when neither
		/// knows the id.
		/// </summary>
		public string GetTitanNetNodeDescription(string titanNetNodeId)
		{
			var dfeNode = DfeNodes.FirstOrDefault(n => n.Id == titanNetNodeId);
			if (dfeNode != null)
			{
				return dfeNode.Legend;
			}

			dfeNode = this.Dmx.GetDfeNodeInfo(titanNetNodeId);
			if (dfeNode != null)
			{
				return dfeNode.Legend;
			}

			return string.Empty;
		}

		[MenuProperty("DfeLines", false, MenuAPIVisibility.None)]
		readonly MenuProperty<List<AcwLineInformation>> dfeLines = new MenuProperty<List<AcwLineInformation>>(new List<AcwLineInformation>());
		public List<AcwLineInformation> DfeLines
		{
			get { return dfeLines.Value; }
			set { dfeLines.Value = value; }
		}

		/// <summary>
		/// Replaces the cached line list with the service's current lines; on a communication error
		/// the old list stays.
		/// </summary>
		[MenuAction("UpdateLines", typeof(VoidHandler), null, false, MenuAPIVisibility.None)]
		public void UpdateLines()
		{
			try
			{
				DfeLines = Dmx.Lines;
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		[MenuAction("AreAllActiveDfeNodesHealthy", null, false, MenuAPIVisibility.None)]
		public bool AreAllActiveDfeNodesHealthy()
		{
			return Dmx.AreAllActiveDfeNodesHealthy();
		}

		[MenuProperty("UpdateInProgress", false, MenuAPIVisibility.None)]
		readonly MenuProperty<bool> updateInProgressProperty = new MenuProperty<bool>(false);
		public bool UpdateInProgress
		{
			get { return updateInProgressProperty.Value; }
			set { updateInProgressProperty.Value = value; }
		}

		/// <summary>
		/// Each available version becomes a menu item whose id, name and text are the version
		/// string and whose Tag holds the version object. Faults are logged and then rethrown to
		/// the caller.
		/// </summary>
		[MenuAction("AvailableSoftwareVersions", null, false, MenuAPIVisibility.None)]
		public List<MenuItem> AvailableSoftwareVersions(string nodeId)
		{
			var menu = new List<MenuItem>();
			try
			{
				var versions = Dmx.GetAvailableSoftwareVersions(nodeId);
				MenuItem mi;
				foreach (var v in versions)
				{
					mi = new MenuItem(v.Version.ToString(), v.Version.ToString(), v.Version.ToString());
					mi.Tag = v;
					menu.Add(mi);
				}
			}
			catch (FaultException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
				throw;
			}

			return menu;
		}

		/// <summary>
		/// The version string is parsed with System.Version, so a malformed value throws before any
		/// request is made and is not caught here. A fault from the service is logged, and the node
		/// cache is refreshed afterwards either way.
		/// </summary>
		[MenuAction("UpdateSoftware", null, false, MenuAPIVisibility.None)]
		public void UpdateSoftware(string nodeId, string version)
		{

			try
			{
				Dmx.UpdateSoftwareVersions(nodeId, new AcwVersion { Version = new System.Version(version) });
			}
			catch (FaultException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}

			UpdateDfeNodes();
		}

		/// <summary>
		/// DFE callbacks are turned into asynchronous Dmx.TitanNetNodeStatus events. Any exception
		/// is logged as critical instead of being thrown back into the callback.
		/// </summary>
		void DfeEvents_ActiveDfeNodeLost(object sender, Weltezo.Acw.Titan.Clients.ActiveDfeNodeLostEventArgs e)
		{
			try
			{
				Provider.BeginFireEvent("Dmx.TitanNetNodeStatus", new ActionParameter("Status", TitanNetStatus.NodeLost));
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

		/// <summary>
		/// A request is reported only when the node id is found in the cached DfeNodes, so
		/// UpdateDfeNodes must have run. The first match supplies the node name.
		/// </summary>
		void OnActiveDfeNodeRequested(object sender, EventArgs e)
		{
			try
			{
				var requested = e as ActiveDfeNodeRequestedEventArgs;
				if (requested != null)
				{
					var foundNodes = from node in DfeNodes
									 where node.Id == requested.NodeId
									 select node;

					if (foundNodes.Count() > 0)
					{
						var foundNode = foundNodes.First();

						var nodeName = foundNode.Legend;

						Provider.BeginFireEvent("Dmx.TitanNetNodeRequested"
						, new ActionParameter("Requester", requested.DeviceName)
						, new ActionParameter("NodeName", nodeName)
						, new ActionParameter("NodeId", requested.NodeId)
						);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

		void dfeEvents_ActiveDfeNodeSyncClockError(object sender, ActiveDfeNodeSyncClockErrorEventArgs e)
		{
			try
			{
				Provider.BeginFireEvent("Dmx.TitanNetNodeStatus", new ActionParameter("Status", TitanNetStatus.NodeClockSyncError));
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

		void dfeEvents_ActiveDfeNodeDiskFull(object sender, ActiveDfeNodeDiskFullEventArgs e)
		{
			try
			{
				Provider.BeginFireEvent("Dmx.TitanNetNodeStatus", new ActionParameter("Status", TitanNetStatus.NodeDiskFull));
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

		#endregion

		#region Node Properties

		/// <summary>
		/// Each registered line gets a DmxLineStateInfo whose Line is set to the line number by
		/// InitialiseInfoItem.
		/// </summary>
		protected override StateInfo CreateInfoItem()
		{
			return new DmxLineStateInfo();
		}

		protected override void InitialiseInfoItem(int id, StateInfo info)
		{
			((DmxLineStateInfo)info).Line = id;
		}

		/// <summary>
		/// Polls the service for the line's values and notifies the info item's listeners;
		/// LineChanged events update the same field without polling.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
			((DmxLineStateInfo)info).Data = Dmx.GetDmxValues(id);
			info.OnUpdated();
		}

		/// <summary>
		/// Clients register per line; the base controller calls InfoItemAdded and InfoItemRemoved
		/// as lines gain or lose tracking.
		/// </summary>
		public void RegisterDmxLineClient(object client, int line)
		{
			RegisterInfoClient(client, line);
		}

		public void DeRegisterDmxLineClient(object client, int line)
		{
			DeRegisterInfoClient(client, line);
		}

		protected override void InfoItemAdded(int id)
		{
			// The filter is shared and changed under its own lock, and the whole filter is re-sent
			// with Subscribe after every change. Removal re-sends the reduced filter the same way,
			// with no separate unsubscribe call. An events client must exist at that point.
			lock (DmxLineEventFilter)
			{
				DmxLineEventFilter.Subscribe(id);
				TitanDmxEvents.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId, false);
			}
		}

		protected override void InfoItemRemoved(int id)
		{
			lock (DmxLineEventFilter)
			{
				DmxLineEventFilter.UnSubscribe(id);
				TitanDmxEvents.Subscribe(DmxEvents.LineChanged, DmxLineEventFilter, Session.ClientId.ClientId, false);
			}
		}

		//Store a list of events for which we want notifications, so we are not overwhelmed with other events
		DmxEventFilter DmxLineEventFilter = new DmxEventFilter();

		public DmxLineStateInfo GetDmxLineInfo(int line)
		{
			return GetInfoItem(line) as DmxLineStateInfo;
		}

		/// <summary>
		/// Only lines that have an info item are updated; data for any other line in the event is
		/// ignored.
		/// </summary>
		private void DmxEventsEvents_LineChanged(object sender, LineChangedEventArgs e)
		{
			foreach (var line in e.Lines.Items)
			{
				StateInfo info;
				if (TryGetInfoItem(line.Line, out info))
				{
					((DmxLineStateInfo)info).Data = line.Data;
					info.OnUpdated();
				}
			}
		}

		#endregion

		/// <summary>
		/// Socket and communication errors from the refresh are logged and not passed on; other
		/// exceptions reach the caller.
		/// </summary>
		public void RefreshTitanDMX(DmxNodeTypes moduleType)
		{
			try
			{
				Dmx.RefreshDmx(moduleType);
			}
			catch (SocketException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
	}
}
