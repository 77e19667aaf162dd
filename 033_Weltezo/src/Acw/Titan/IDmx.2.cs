using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Dmx;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Provides access to DMX node control and settings
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDfeStateNotification))]
    public interface IDmx
    {
        /// <summary>
        /// Gets the maximum number of DMX lines that can be distributed in this system
        /// </summary>
        int UniverseCount { [OperationContract]get; }


        /// <summary>
        /// returns the list of DMX modules for this dfe node
        /// </summary>
        /// <param name="dfeNodeId">identifier of the dfe node to act on</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        [FaultContract(typeof(TitanException))]
        List<DmxModuleInformation> GetModules(string dfeNodeId);


        /// <summary>
        /// returns the nodes associated with a dfe node
        /// </summary>
        /// <param name="dfeNodeId">Identifier of the dfe node to get nodes for</param>
        /// <param name="filter">optional filter; pass null to get all nodes</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<DmxNodeInformation> GetDmxNodes(string dfeNodeId, AcwDmxNodeFilter filter);

        /// <summary>
        /// Searches for dmx nodes on a given module
        /// </summary>
        /// <param name="dfeNodeId">Identifier of the dfe node whose modules will be searched</param>
        /// <param name="moduleId">module to update property on</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SearchForNodes(string dfeNodeId, int moduleId);

        /// <summary>
        /// Gets the node specified by the moduleId and nodeId
        /// </summary>
        /// <param name="moduleId">id of the module to get the node from</param>
        /// <param name="nodeId">id of the node</param>
        /// <param name="dfeNodeId">dfe node id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        DmxNodeInformation GetNode(string dfeNodeId, int moduleId, Guid nodeId);

        /// <summary>
        /// Gets the module specified by the dfe node id and module id
        /// </summary>
        /// <param name="dfeNodeId">id of the dfe node to get the module from</param>
        /// <param name="moduleId">id of the module</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        DmxModuleInformation GetModule(string dfeNodeId, int moduleId);

        /// <summary>
        /// Connects an node to a line
        /// </summary>
        /// <param name="dfeNodeId">Identifier of the dfe node to act on</param>
        /// <param name="moduleId">module to update property on</param>
        /// <param name="nodeId">id of the node</param>
        /// <param name="dmxLine">line to connect node to</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        void ConnectNode(string dfeNodeId, int moduleId, Guid nodeId, int dmxLine);

        /// <summary>
        /// Creates a new node of the specified type, setting the input to the titan line and then connecting single
        /// or multiple relevant outputs
        /// </summary>
        /// <param name="nodeType">Type of node to create</param>
        /// <param name="titanLine">refers to the starting titanLine</param>
        /// <param name="numberOfLines">number of output lines to use; is rounded up to a valid count for the specified node type</param>
        /// <param name="outputLine">the first output line to use</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotSupportedException))]
        void CreateNode(string dfeNodeId, DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine);

        /// <summary>
        /// Disconnects an node from a line
        /// </summary>
        /// <param name="dfeNodeId">Identifier of the dfe node to act on</param>
        /// <param name="moduleId">module to update property on</param>
        /// <param name="nodeId">id of the node</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void DisconnectNode(string dfeNodeId, int moduleId, Guid nodeId);

        /// <summary>
        /// Sets a DMX module property
        /// </summary>
        /// <param name="moduleId">module to update property on</param>
        /// <param name="property">property being modified</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void SetModuleProperty(string dfeNodeId, int moduleId, TitanProperty<DmxModuleProperties> property);

        /// <summary>
        /// Sets a node property on a dmx node
        /// </summary>
        /// <param name="dfeNodeId">Identifier of the dfe node to act on</param>
        /// <param name="moduleId">module to update property on</param>
        /// <param name="nodeId">id of the node</param>
        /// <param name="property">property being modified</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void SetNodeProperty(string dfeNodeId, int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property);


        /// <summary>
        /// Saves settings to the NCE XML file
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SaveSettings();
        /// <summary>
        /// Gets a detailed DfeNode information
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwTitanNetMediaEngineInformation))]
        [OperationContract]
        AcwDfeNodeInformation GetDfeNodeInfo(string nodeId);

        /// <summary>
        /// Lists the DMX node lines
        /// </summary>
        List<AcwLineInformation> Lines
        {
            // The operation attributes sit on the getter, as WCF requires for a property, so each
            // read is a separate remote call returning a fresh copy of every line rather than a
            // live view.
            [FaultContract(typeof(TitanException))]
            [OperationContract]
            get;
        }

        /// <summary>
        /// Returns the DFE node(s) of the Titan system
        /// </summary>
        List<AcwDfeNodeInformation> DfeNodes
        {
            // Each read is a separate remote call on the getter; the list may hold one or several
            // DFE nodes, and callers holding it across changes should refresh it after
            // RefreshDfeNode or a line reassignment.
            [FaultContract(typeof(TitanException))]
            [OperationContract]
            get;
        }

        /// <summary>
        /// Checks all active dfe nodes are healthy
        /// </summary>
        [OperationContract]
        bool AreAllActiveDfeNodesHealthy();

        /// <summary>
        /// Refreshes the specified dfe node and all dependant data
        /// </summary>
        /// <param name="nodeId">dfe node to refresh info on</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RefreshDfeNode(string nodeId);

        /// <summary>
        /// Releases the ownership of a dfe node
        /// </summary>
        /// <param name="nodeId">id of the node to release</param>
        /// <param name="deviceName">friendly name of the device requesting the release</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void ReleaseDfeNode(string nodeId, string deviceName);

        /// <summary>
        /// Assign the specified lines to a dfe node, stealing only if specified
        /// </summary>
        /// <returns>The dfe node id lines were assigned to</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string AssignLinesToDfeNode(List<int> lineNumbers, string deviceId, string deviceName, bool steal, bool addDefaultDmxOutputs);

        /// <summary>
        /// Unassigns the specified lines from whatever dfe node they are assigned to
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotSupportedException))]
        [OperationContract]
        void UnAssignLines(List<int> lineNumbers);


        #region Notifications
        /// <summary>
        /// Allows the caller to subscribe to dfe notifications
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RegisterForDfeUpdates(AcwClientId clientId);
        /// <summary>
        /// Allows the caller to un-subscribe to dfe notifications
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void UnregisterForDfeUpdates(AcwClientId clientId);

        #endregion

        #region Dmx Control
        /// <summary>
        /// Freezes dmx output
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void FreezeDmx(bool freeze);

        /// <summary>
        /// Refreshes all active dmx lines
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RefreshDmx(DmxNodeTypes moduleType);
        #endregion

        #region Live DMX output
        /// <summary>
        /// Subscribes to all the specified lines so the Titan Resource can publish the DMX state of that
        /// line over the event bus
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SubscribeLiveDmx(IEnumerable<int> lines);
        /// <summary>
        /// Unsubscribes from all the specified lines
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void UnsubscribeLiveDmx(IEnumerable<int> lines);

        /// <summary>
        /// Gets the channel output corresponging to a given dmx line
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        byte[] GetDmxValues(int lineNumber);
        #endregion
    }

}
