namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Dmx;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Carries the id of a DFE node that stopped responding, raised from OnActiveDfeNodeLost.
    /// </summary>
    public class ActiveDfeNodeLostEventArgs : System.EventArgs
    {
        
        private string nodeId;
        public virtual string NodeId
        {
            get
            {
                return this.nodeId;
            }
            set
            {
                this.nodeId = value;
            }
        }
    }

    /// <summary>
    /// Raised when another device requests a node. DeviceName identifies the requester and NodeId
    /// identifies the node requested.
    /// </summary>
    public class ActiveDfeNodeRequestedEventArgs : System.EventArgs
    {
        
        private string deviceName;
        
        private string nodeId;
        public virtual string DeviceName
        {
            get
            {
                return this.deviceName;
            }
            set
            {
                this.deviceName = value;
            }
        }
        public virtual string NodeId
        {
            get
            {
                return this.nodeId;
            }
            set
            {
                this.nodeId = value;
            }
        }
    }

    /// <summary>
    /// Carries the node id reported by OnActiveDfeNodeSyncClockError.
    /// </summary>
    public class ActiveDfeNodeSyncClockErrorEventArgs : System.EventArgs
    {
        
        private string nodeId;
        public virtual string NodeId
        {
            get
            {
                return this.nodeId;
            }
            set
            {
                this.nodeId = value;
            }
        }
    }

    /// <summary>
    /// Carries the node id reported by OnActiveDfeNodeDiskFull.
    /// </summary>
    public class ActiveDfeNodeDiskFullEventArgs : System.EventArgs
    {
        
        private string nodeId;
        public virtual string NodeId
        {
            get
            {
                return this.nodeId;
            }
            set
            {
                this.nodeId = value;
            }
        }
    }

    /// <summary>
    /// Duplex proxy for DMX output configuration and DFE node state callbacks. Callbacks may arrive
    /// concurrently on WCF threads, not on the UI thread.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class DmxClient : Weltezo.Acw.AcwSessionDuplexClientBase<IDmx>, IDmx, IDfeStateNotificationEvents, Weltezo.Acw.Titan.Dmx.IDfeStateNotification
    {
        /// <summary>
        /// Binding and endpoint must be set before Channel is first used.
        /// </summary>
        public DmxClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public DmxClient()
        {
        }

        /// <summary>
		/// The total number of DMX universes, meaning the sum of all node capabilities.
		/// </summary>
		public virtual int UniverseCount
        {
            get
            {
                // Each read is a service call, so the value can change between reads as nodes come
                // and go.
                return this.Channel.UniverseCount;
            }
        }

        /// <summary>
		/// Visually maps an overall polled output to it's aggregated output on a Dfe Node.
		/// </summary>
		public virtual List<AcwLineInformation> Lines
        {
            get
            {
                // Returns a fresh list from the service on every read. Changes made to it locally
                // are not sent back.
                return this.Channel.Lines;
            }
        }

        /// <summary>
		/// A list of all available DFE nodes.
		/// </summary>
		public virtual List<AcwDfeNodeInformation> DfeNodes
        {
            get
            {
                // Each read is a round trip that returns a new list.
                return this.Channel.DfeNodes;
            }
        }

        public event System.EventHandler<ActiveDfeNodeLostEventArgs> ActiveDfeNodeLost;

        public event System.EventHandler<ActiveDfeNodeRequestedEventArgs> ActiveDfeNodeRequested;

        public event System.EventHandler<ActiveDfeNodeSyncClockErrorEventArgs> ActiveDfeNodeSyncClockError;

        public event System.EventHandler<ActiveDfeNodeDiskFullEventArgs> ActiveDfeNodeDiskFull;

        /// <summary>
		/// Gets all of the modules on a specific Dfe Node
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <returns>The list of DmxModuleInformation</returns>
		public virtual List<DmxModuleInformation> GetModules(string dfeNodeId)
        {
            return this.Channel.GetModules(dfeNodeId);
        }

        /// <summary>
		/// Gets all of the nodes from a specific Dfe Node/Module and applies a filter
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node.</param>
		/// <param name="filter">The filter options for the return results.</param>
		/// <returns>The list of AcwDmxNodeInformation</returns>
		public virtual List<DmxNodeInformation> GetDmxNodes(string dfeNodeId, AcwDmxNodeFilter filter)
        {
            return this.Channel.GetDmxNodes(dfeNodeId, filter);
        }
        
        /// <summary>
		/// Search for nodes connected to a module, will start the node ethernet adapters in searchmode , and will search for
		/// nodes on the ethernet adapters for 3 seconds.  This will update the nodes property on AcwDfeNodeInformation when
		/// finished.
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node.</param>
		/// <param name="moduleId">The id of the module on a dfe node.</param>
		public virtual void SearchForNodes(string dfeNodeId, int moduleId)
        {
            // Per the contract comment, the search runs for about 3 seconds and updates the node
            // list when it finishes. Read DfeNodes again afterwards instead of expecting results
            // from this call.
            this.Channel.SearchForNodes(dfeNodeId, moduleId);
        }
        
        /// <summary>
		/// Gets a specific node from a Dfe Node/Module
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <param name="nodeId">The id of the node.</param>
		/// <returns></returns>
		public virtual DmxNodeInformation GetNode(string dfeNodeId, int moduleId, System.Guid nodeId)
        {
            return this.Channel.GetNode(dfeNodeId, moduleId, nodeId);
        }

        /// <summary>
		/// Gets a specific module from a Dfe Node
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <returns>The module information</returns>
		public virtual DmxModuleInformation GetModule(string dfeNodeId, int moduleId)
        {
            return this.Channel.GetModule(dfeNodeId, moduleId);
        }
        
        /// <summary>
		/// Connects a node to a module and to a specific line on the module 
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <param name="nodeId">The id of the node</param>
		/// <param name="dmxLine">The dmx line the node belongs to</param>
        public virtual void ConnectNode(string dfeNodeId, int moduleId, System.Guid nodeId, int dmxLine)
        {
            this.Channel.ConnectNode(dfeNodeId, moduleId, nodeId, dmxLine);
        }
        
        /// <summary>
		/// Creates a node on a module and to a specific line on the module 
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="nodeType"></param>
		/// <param name="titanLine">line</param>
		/// <param name="numberOfLines">numberOfLines</param>
		/// <param name="outputLine"></param>
		public virtual void CreateNode(string dfeNodeId, DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine)
        {
            this.Channel.CreateNode(dfeNodeId, nodeType, titanLine, numberOfLines, outputLine);
        }

        
        /// <summary>
		/// Disconnects a node from a module and line.
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <param name="nodeId">The id of the node</param>
		public virtual void DisconnectNode(string dfeNodeId, int moduleId, System.Guid nodeId)
        {
            this.Channel.DisconnectNode(dfeNodeId, moduleId, nodeId);
        }
        
        /// <summary>
		/// Sets the property of a Dmx Module
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <param name="property">The property to set.</param>
		public virtual void SetModuleProperty(string dfeNodeId, int moduleId, TitanProperty<DmxModuleProperties> property)
        {
            this.Channel.SetModuleProperty(dfeNodeId, moduleId, property);
        }
        
        /// <summary>
		/// Sets a property of a Dmx Node
		/// </summary>
		/// <param name="dfeNodeId">The id of the dfe node</param>
		/// <param name="moduleId">The id of the module</param>
		/// <param name="nodeId">The id of the node</param>
		/// <param name="property">The property to set.</param>
		public virtual void SetNodeProperty(string dfeNodeId, int moduleId, System.Guid nodeId, TitanProperty<DmxNodeProperties> property)
        {
            this.Channel.SetNodeProperty(dfeNodeId, moduleId, nodeId, property);
        }

        /// <summary>
		/// Saves the Dmx settings
		/// </summary>
		public virtual void SaveSettings()
        {
            this.Channel.SaveSettings();
        }
        
        /// <summary>
		/// Gets information on a node from the active dfe node.
		/// </summary>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		public virtual AcwDfeNodeInformation GetDfeNodeInfo(string nodeId)
        {
            return this.Channel.GetDfeNodeInfo(nodeId);
        }
        
        /// <summary>
		/// Checks each node for a fault and if any are detected return false.
		/// </summary>
		/// <returns>True if no faults, otherwise false</returns>
		public virtual bool AreAllActiveDfeNodesHealthy()
        {
            return this.Channel.AreAllActiveDfeNodesHealthy();
        }

        /// <summary>
		/// Clears all node faults.Also triggers a node check.
		/// </summary>
		public void ClearAllDmxNodeFaults()
        {
            // Unlike the other members, this one is not virtual, so subclasses cannot override it.
            this.Channel.ClearAllDmxNodeFaults();
        }

        /// <summary>
		/// Instructs a node to update its internal timer to avoid timing out.Allows for APC only lines to be locked in alignment mode.
		/// </summary>
		/// <param name="nodeId"></param>
		public virtual void RefreshDfeNode(string nodeId)
        {
            this.Channel.RefreshDfeNode(nodeId);
        }
        
        /// <summary>
		/// Releases a node if it has been requested by the same currently active device.
		/// </summary>
		/// <param name="nodeId"></param>
		/// <param name="deviceName"></param>
		public virtual void ReleaseDfeNode(string nodeId, string deviceName)
        {
            this.Channel.ReleaseDfeNode(nodeId, deviceName);
        }
        
        /// <summary>
		/// Assigns a collection of line numbers (random allowed) to a dfe node with a given deviceId.
		/// Ownership must not be already assigned to another device unless steal flag is set to true.
		/// </summary>
		/// <param name="lineNumbers"></param>
		/// <param name="deviceId"></param>
		/// <param name="deviceName"></param>
		/// <param name="steal"></param>
		/// <param name="addDefaultDmxOutputs"></param>
		/// <returns>
		/// The id of the DfeNode assigned.If requesting a specific dfe node, will return empty string if lines are not already assigned to this node.
		/// </returns>
		public virtual string AssignLinesToDfeNode(List<int> lineNumbers, string deviceId, string deviceName, bool steal, bool addDefaultDmxOutputs)
        {
            // Returns the assigned DFE node id. An empty string means lines requested for a
            // specific node were not already assigned to it, so check for it before using the id.
            return this.Channel.AssignLinesToDfeNode(lineNumbers, deviceId, deviceName, steal, addDefaultDmxOutputs);
        }
        
        /// <summary>
		/// Unassigns ownership of a range of lines.
		/// </summary>
		/// <param name="lineNumbers"></param>
		public virtual void UnAssignLines(List<int> lineNumbers)
        {
            this.Channel.UnAssignLines(lineNumbers);
        }
        
        /// <summary>
		/// Registers a client to recieve dfe node losts through IDfeStateNotification events
		/// </summary>
		/// <param name="clientId"></param>
		public virtual void RegisterForDfeUpdates(AcwClientId clientId)
        {
            // Node lost, requested, sync-clock and disk-full callbacks only arrive after this
            // registration.
            this.Channel.RegisterForDfeUpdates(clientId);
        }
        
        /// <summary>
		/// Unregisters a client with an Id to recieve dfe node losts.
		/// </summary>
		/// <param name="clientId"></param>
		public virtual void UnregisterForDfeUpdates(AcwClientId clientId)
        {
            this.Channel.UnregisterForDfeUpdates(clientId);
        }
        
        /// <summary>
		/// Freezes and thaws all node polling
		/// </summary>
		/// <param name="token"></param>
		/// <param name="freeze">when true, requests node to freeze</param>
		public virtual void FreezeDmx(AcwTransactionToken token, bool freeze)
        {
            this.Channel.FreezeDmx(token, freeze);
        }
        
        /// <summary>
		/// Refreshes all DMX nodes of a kind.
		/// </summary>
		/// <param name="moduleType"></param>
		public virtual void RefreshDmx(DmxNodeTypes moduleType)
        {
            this.Channel.RefreshDmx(moduleType);
        }
        
        /// <summary>
		/// Starts to stream DMX values from the selected lines. To unsubscribe call the UnsubscribeLiveDmx with the same values.
		/// Use GetDmxValues to retrive the latest values
		/// </summary>
		/// <param name="lines"></param>
		public virtual void SubscribeLiveDmx(IEnumerable<int> lines)
        {
            // GetDmxValues only has data for lines subscribed here. Unsubscribe with the same line
            // numbers to stop streaming.
            this.Channel.SubscribeLiveDmx(lines);
        }
        
        /// <summary>
		/// Stops streaming DMX values for the selected lines.
		/// </summary>
		/// <param name="lines"></param>
		public virtual void UnsubscribeLiveDmx(IEnumerable<int> lines)
        {
            this.Channel.UnsubscribeLiveDmx(lines);
        }
        
        /// <summary>
		/// Returns the last recorded DMX values for the selected line. 
		/// Client should first call SubscribeLiveDmx.
		/// </summary>		
		/// <param name="lineNumber"></param>
		public virtual byte[] GetDmxValues(int lineNumber)
        {
            // Returns the last recorded values for the line. Call SubscribeLiveDmx for that line
            // first.
            return this.Channel.GetDmxValues(lineNumber);
        }
        
        /// <summary>
		/// Gets the available firmware software versions for a Dfe node.
		/// </summary>		
		/// <param name="dfeNodeId"></param>
		public virtual System.Collections.Generic.IEnumerable<AcwVersion> GetAvailableSoftwareVersions(string dfeNodeId)
        {
            return this.Channel.GetAvailableSoftwareVersions(dfeNodeId);
        }
        
        /// <summary>
		/// Updates the software version for a Dfe Node and any connected Titan Dmx node controllers.
		/// </summary>		
		/// <param name="dfeNodeId"></param>
		/// <param name="version"></param>
		public virtual void UpdateSoftwareVersions(string dfeNodeId, AcwVersion version)
        {
            this.Channel.UpdateSoftwareVersions(dfeNodeId, version);
        }
        /// <summary>
        /// Service callback that raises ActiveDfeNodeLost. Handler exceptions go to
        /// RaiseUnhandledException so they are never sent back over the channel.
        /// </summary>
        void Weltezo.Acw.Titan.Dmx.IDfeStateNotification.OnActiveDfeNodeLost(string nodeId)
        {
            try
            {
                // If the last handler unsubscribes between this check and the invoke, the null
                // call throws, and the catch below absorbs it.
                if ((this.ActiveDfeNodeLost != null))
                {
                    ActiveDfeNodeLostEventArgs e = new ActiveDfeNodeLostEventArgs();
                    e.NodeId = nodeId;
                    this.ActiveDfeNodeLost(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
        /// <summary>
        /// Service callback with the requesting device name and node id, raised as
        /// ActiveDfeNodeRequested.
        /// </summary>
        void Weltezo.Acw.Titan.Dmx.IDfeStateNotification.OnActiveDfeNodeRequested(string deviceName, string nodeId)
        {
            try
            {
                if ((this.ActiveDfeNodeRequested != null))
                {
                    ActiveDfeNodeRequestedEventArgs e = new ActiveDfeNodeRequestedEventArgs();
                    e.DeviceName = deviceName;
                    e.NodeId = nodeId;
                    this.ActiveDfeNodeRequested(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
        /// <summary>
        /// Service callback for a sync clock error on a node. Handler faults are caught here.
        /// </summary>
        void Weltezo.Acw.Titan.Dmx.IDfeStateNotification.OnActiveDfeNodeSyncClockError(string nodeId)
        {
            try
            {
                if ((this.ActiveDfeNodeSyncClockError != null))
                {
                    ActiveDfeNodeSyncClockErrorEventArgs e = new ActiveDfeNodeSyncClockErrorEventArgs();
                    e.NodeId = nodeId;
                    this.ActiveDfeNodeSyncClockError(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
        /// <summary>
        /// Service callback for a full disk on a node. Handler faults are caught here.
        /// </summary>
        void Weltezo.Acw.Titan.Dmx.IDfeStateNotification.OnActiveDfeNodeDiskFull(string nodeId)
        {
            try
            {
                if ((this.ActiveDfeNodeDiskFull != null))
                {
                    ActiveDfeNodeDiskFullEventArgs e = new ActiveDfeNodeDiskFullEventArgs();
                    e.NodeId = nodeId;
                    this.ActiveDfeNodeDiskFull(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
    }
}
