namespace Weltezo.Acw.Titan
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Weltezo.Acw.Titan.Dmx;

    /// <summary>
    /// The DMX Module interface
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDfeStateNotification))]
    public interface IDmx
    {
        #region Public Properties

        /// <summary>
        /// Gets the number of universes
        /// </summary>
        int UniverseCount
        {
            // Only the getter is an operation, so clients cannot set this value remotely. The
            // accessor is exposed as the operation get_UniverseCount, so renaming the property
            // changes the operation name that existing clients call. Unlike most operations in
            // this contract, it declares no fault contract, so a TitanException cannot reach the
            // client as a typed fault from this call. The contract requires a session and declares
            // a callback contract, so clients need a sessionful duplex binding even to read this
            // single value.
            [OperationContract]
            get;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>Gets the DMX <see cref="DmxModuleInformation">Modules</see></summary>
        /// <param name="dfeNodeId">The DFE node</param>
        /// <returns>The DMX <see cref="DmxModuleInformation" /> for hardware on the specified node</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        List<DmxModuleInformation> GetModules(string dfeNodeId);


        /// <summary>Gets a subset of matching DMX <see cref="DmxNodeInformation" /></summary>
        /// <param name="dfeNodeId">The DFE node id</param>
        /// <param name="filter">The DMX node filter</param>
        /// <returns>The DMX <see cref="DmxNodeInformation" /> matching the specified <see cref="AcwDmxNodeFilter" /></returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<DmxNodeInformation> GetDmxNodes(string dfeNodeId, AcwDmxNodeFilter filter);

        /// <summary>Initiates a search for new nodes</summary>
        /// <param name="dfeNodeId">The DFE Node</param>
        /// <param name="moduleId">The DFE module id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SearchForNodes(string dfeNodeId, int moduleId);

        /// <summary>Gets the details of a specific node</summary>
        /// <param name="dfeNodeId">The DFE Node</param>
        /// <param name="moduleId">The DFE module id</param>
        /// <param name="nodeId">The DMX Node id</param>
        /// <returns>The <see cref="DmxNodeInformation" /> for the specified nodeId</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        DmxNodeInformation GetNode(string dfeNodeId, int moduleId, Guid nodeId);

        /// <summary>Gets a specific module</summary>
        /// <param name="dfeNodeId">The DFE Node</param>
        /// <param name="moduleId">The DMX RDM module id</param>
        /// <returns>The <see cref="DmxModuleInformation" />/</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        DmxModuleInformation GetModule(string dfeNodeId, int moduleId);

        /// <summary>Connects a node to the specified line/port</summary>
        /// <param name="dfeNodeId">The DFE Node id</param>
        /// <param name="moduleId">The DMX RDM module id</param>
        /// <param name="nodeId">The node id to connect</param>
        /// <param name="dmxLine">The line to connect to</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void ConnectNode(string dfeNodeId, int moduleId, Guid nodeId, int dmxLine);

        /// <summary>Creates a node of the DMX kind specified on the port specified</summary>
        /// <param name="dfeNodeId">The DFE node</param>
        /// <param name="nodeType">The type of node to create</param>
        /// <param name="titanLine">The Titan line</param>
        /// <param name="numberOfLines">The number of lines</param>
        /// <param name="outputLine">The DMX Output</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotSupportedException))]
        void CreateNode(string dfeNodeId, DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine);

        /// <summary>Disconnects the specified node from its port</summary>
        /// <param name="dfeNodeId">The DFE Node id</param>
        /// <param name="moduleId">The DMX RDM module id</param>
        /// <param name="nodeId">The node id to disconnect</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void DisconnectNode(string dfeNodeId, int moduleId, Guid nodeId);

        /// <summary>
        /// Sets the specified module property
        /// </summary>
        /// <param name="dfeNodeId">The DFE Node id</param>
        /// <param name="moduleId">The DMX RDM module id</param>
        /// <param name="property">The property to set</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void SetModuleProperty(string dfeNodeId, int moduleId, TitanProperty<DmxModuleProperties> property);

        /// <summary>
        /// Sets the specified node property
        /// </summary>
        /// <param name="dfeNodeId">The DFE Node id</param>
        /// <param name="moduleId">The DMX RDM module id</param>
        /// <param name="nodeId">The node id</param>
        /// <param name="property">The property value to set</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void SetNodeProperty(string dfeNodeId, int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property);

        /// <summary>
        /// Clears Faults of all module types
        /// </summary>
        [OperationContract]
        void ClearAllDmxNodeFaults();

        /// <summary>
        /// Saves all module types
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SaveSettings();

        #endregion

        #region Events

        /// <summary>Gets the information about the specified DFE node</summary>
        /// <param name="nodeId">The DFE node name</param>
        /// <returns>The <see cref="AcwDfeNodeInformation" /></returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwTitanNetMediaEngineInformation))]
        AcwDfeNodeInformation GetDfeNodeInfo(string nodeId);

        /// <summary>
        /// Gets all Lines
        /// </summary>
        List<AcwLineInformation> Lines
        {
            // The accessor is exposed as the operation get_Lines, so renaming the property changes
            // the operation clients call. The list is serialized for each call, so edits a client
            // makes to it never reach the server. Line assignment changes go through
            // AssignLinesToDfeNode and UnAssignLines. Those operations, along with
            // SubscribeLiveDmx, UnsubscribeLiveDmx and GetDmxValues, take plain int line numbers
            // rather than AcwLineInformation objects.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Gets the list of  discovered (all) DFE nodes
        /// </summary>
        List<AcwDfeNodeInformation> DfeNodes
        {
            // The accessor is exposed as the operation get_DfeNodes, so renaming the property
            // changes the operation clients call. The summary says this list covers every
            // discovered node, so it can be wider than the set of nodes in use that
            // AreAllActiveDfeNodesHealthy checks. The result is a serialized snapshot taken when
            // the call runs and does not update afterwards. To see later state, call
            // RefreshDfeNode and read again, or register with RegisterForDfeUpdates.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Checks to see if all the Dfe nodes that are in use are responding
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        bool AreAllActiveDfeNodesHealthy();

        /// <summary>Refreshes the Dfe node specified</summary>
        /// <param name="nodeId">The identifier for the node or <c>null</c> to refresh all nodes used by Titan</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RefreshDfeNode(string nodeId);

        /// <summary>Releases the Dfe node specified</summary>
        /// <param name="nodeId">The DFE node</param>
        /// <param name="deviceName">The machine name of the device releasing the DFE node</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ReleaseDfeNode(string nodeId, string deviceName);

        /// <summary>Assigns lines to a DFE node chosen by Titan</summary>
        /// <param name="lineNumbers">The list of Line numbers</param>
        /// <param name="deviceId">The id of the device that is claiming the line</param>
        /// <param name="deviceName">The machine name of the device that is claiming the line</param>
        /// <param name="steal">
        /// Forces a change to the node even if it is in use. Should be used with caution, and only if the
        /// user has decided to steal the node
        /// </param>
        /// <param name="addDefaultDmxOutputs">
        /// If true, will add default Midi Time Code / Mtc Sync outputs in addition to
        ///     DMX outputs
        /// </param>
        /// <returns>
        /// If successful, the <i>id</i> of the DFE2Input node to use. If there is already a node in use for any of the lines, the 
        /// return value is the name of the node, as a string. If a line isn't connected, there will be no response for that line (so there will be no return value for that line)
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string AssignLinesToDfeNode(List<int> lineNumbers, string deviceId, string deviceName, bool steal, bool addDefaultDmxOutputs);

        /// <summary>Un-assigns a line from a DFE node</summary>
        /// <param name="lineNumbers">The list of Line numbers</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotSupportedException))]
        void UnAssignLines(List<int> lineNumbers);

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Registers the client for notifications of DFE changes
        /// </summary>
        /// <param name="clientId">The client id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RegisterForDfeUpdates(AcwClientId clientId);

        /// <summary>
        /// Unregisters the client from notifications of DFE changes
        /// </summary>
        /// <param name="clientId">The client id</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnregisterForDfeUpdates(AcwClientId clientId);

        /// <summary>
        /// Freezes all DMX video for the DMX handler
        /// </summary>
        /// <param name="token"> The transaction token for the transaction which is requesting this freeze</param>
        /// <param name="freeze"> The freeze state to set. </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void FreezeDmx(AcwTransactionToken token, bool freeze);

       /// <summary>
       /// Forces a refresh of the module specified
       /// </summary>
       /// <param name="moduleType">The type of module</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RefreshDmx(DmxNodeTypes moduleType);

        /// <summary>
        /// Subscribes to live output
        /// </summary>
        /// <param name="lines">
        /// The list of Lines
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SubscribeLiveDmx(IEnumerable<int> lines);

        /// <summary>
        /// Unsubscribes from live output
        /// </summary>
        /// <param name="lines">
        /// The list of Lines
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnsubscribeLiveDmx(IEnumerable<int> lines);

        /// <summary>
        /// Gets the current DMX Values for the specified line
        /// </summary>
        /// <param name="lineNumber">
        /// The line number
        /// </param>
        /// <returns>
        /// The DMX values for the line
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        byte[] GetDmxValues(int lineNumber);

        /// <summary>
        /// Gets the currently available versions on the DFE Node specified
        /// </summary>
        /// <param name="dfeNodeId">The id of the DFE node</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        IEnumerable<AcwVersion> GetAvailableSoftwareVersions(string dfeNodeId);

        /// <summary>
        /// Updates the software version on the DFE specified.
        /// The DFE Must be Idle for this to succeed.
        /// </summary>
        /// <param name="dfeNodeId"></param>
        /// <param name="version"> The version to update to</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void UpdateSoftwareVersions(string dfeNodeId, AcwVersion version);

        #endregion
    }
}
