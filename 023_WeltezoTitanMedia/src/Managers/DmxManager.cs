/*
 * Answers the DMX, DFE-node and keep-alive interfaces with fixed results and keeps no state of its
 * own apart from an initially empty Modules list. The module-id queries return an empty node list,
 * null for a single node or module, and false for TryConnectNodes. Commands such as ConnectNode,
 * SetModuleProperty, FreezeDmx or the live-DMX subscriptions return without any effect. Ping
 * answers true, so keep-alive checks see the service as reachable.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Managers;

namespace Weltezo.TitanMedia.Managers
{
    public class DmxManager : IDmxConfigNegotiator, IDfeNodeDmx, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Starts empty and nothing in this class adds to it; GetModule does not read it, so a
        /// module placed here is still not found by id.
        /// </summary>
        public List<DmxModuleInformation> Modules { get; } = new List<DmxModuleInformation>();
        /// <summary>
        /// Builds a fresh empty list on each call and ignores the filter, so callers may change the
        /// result without touching anything held here.
        /// </summary>
        public List<DmxNodeInformation> GetDmxNodes(AcwDmxNodeFilter filter)
        {
            return new List<DmxNodeInformation>();
        }

        public void SearchForNodes(int moduleId)
        {
        }

        /// <summary>
        /// Gives null for any module and node id, so callers must treat every node as absent.
        /// </summary>
        public DmxNodeInformation GetNode(int moduleId, Guid nodeId)
        {
            return null;
        }

        /// <summary>
        /// Gives null for any id, including ids of entries added to Modules, since the list is not
        /// searched.
        /// </summary>
        public DmxModuleInformation GetModule(int moduleId)
        {
            return null;
        }

        public void ConnectNode(int moduleId, Guid nodeId, int dmxLine)
        {
        }

        public void DisconnectNode(int moduleId, Guid nodeId)
        {
        }

        public void SetModuleProperty(int moduleId, TitanProperty<DmxModuleProperties> property)
        {
        }

        public void SetNodeProperty(int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property)
        {
        }

        /// <summary>
        /// Reports false for any input, including an empty list or bForceConnectUnavailableNodes
        /// set to true, so callers always take their not-connected path.
        /// </summary>
        public bool TryConnectNodes(List<DmxNodeInformation> nodes, bool bForceConnectUnavailableNodes)
        {
            return false;
        }

        public void CreateNode(DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine)
        {
        }

        public void ClearLines()
        {
        }

        public void SetModuleProperties(List<DmxModuleInformation> settings)
        {
        }

        /// <summary>
        /// Takes no action for either freeze value or any reason, which is why IsFrozen can stay
        /// fixed.
        /// </summary>
        public void FreezeDmx(DmxFreezeReason reason, bool freeze)
        {
        }

        public void RefreshDmx(DmxNodeTypes moduleType)
        {
        }

        /// <summary>
        /// Fixed at false, matching FreezeDmx recording nothing.
        /// </summary>
        public bool IsFrozen => false;

        public void SubscribeLiveDmx(IEnumerable<LiveDmxSubscriptionInfo> info)
        {
        }

        public void UnsubscribeLiveDmx(IEnumerable<LiveDmxSubscriptionInfo> info)
        {
        }

        public List<DmxModuleInformation> GetModules(string dfeNodeId)
        {
            throw new NotImplementedException();
        }

        public List<DmxNodeInformation> GetDmxNodes(string dfeNodeId, AcwDmxNodeFilter filter)
        {
            throw new NotImplementedException();
        }

        public void SearchForNodes(string dfeNodeId, int moduleId)
        {
            throw new NotImplementedException();
        }

        public DmxNodeInformation GetNode(string dfeNodeId, int moduleId, Guid nodeId)
        {
            throw new NotImplementedException();
        }

        public DmxModuleInformation GetModule(string dfeNodeId, int moduleId)
        {
            throw new NotImplementedException();
        }

        public void ConnectNode(string dfeNodeId, int moduleId, Guid nodeId, int dmxLine)
        {
            throw new NotImplementedException();
        }

        public void CreateNode(string dfeNodeId, DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine)
        {
            throw new NotImplementedException();
        }

        public void DisconnectNode(string dfeNodeId, int moduleId, Guid nodeId)
        {
            throw new NotImplementedException();
        }

        public void SetModuleProperty(string dfeNodeId, int moduleId, TitanProperty<DmxModuleProperties> property)
        {
            throw new NotImplementedException();
        }

        public void SetNodeProperty(string dfeNodeId, int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property)
        {
            throw new NotImplementedException();
        }

        public void SaveSettings()
        {
            throw new NotImplementedException();
        }

        public AcwDfeNodeInformation GetDfeNodeInfo(string nodeId)
        {
            throw new NotImplementedException();
        }

        public List<AcwLineInformation> Lines { get; }
        public List<AcwDfeNodeInformation> DfeNodes { get; }
        /// <summary>
        /// A plain stored value; nothing in this class reads it back.
        /// </summary>
        public int SystemRenderFrameRate { get; set; }

        /// <summary>
        /// Getter-only and initialised to 0, so it reads 0 for the object's whole lifetime.
        /// </summary>
        public int ActiveUniverses { get; } = 0;

        public void RefreshDfeNode(string nodeId)
        {
            throw new NotImplementedException();
        }

        public void ReleaseDfeNode(string nodeId, string deviceName)
        {
            throw new NotImplementedException();
        }

        public string AssignLinesToDfeNode(List<int> lineNumbers, string deviceId, string deviceName,
            bool steal, bool addDefaultDmxOutputs)
        {
            throw new NotImplementedException();
        }

        public void UnAssignLines(List<int> lineNumbers)
        {
            throw new NotImplementedException();
        }

        public byte[] GetDmxValues(int lineNumber)
        {
            throw new NotImplementedException();
        }

        public byte[] GetDmxValues(AcwOutputStream stream, int lineNumber)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AcwVersion> GetAvailableSoftwareVersions(string dfeNodeId)
        {
            throw new NotImplementedException();
        }

        public void UpdateSoftwareVersions(string dfeNodeId, AcwVersion version)
        {
            throw new NotImplementedException();
        }

        public void ClearAllNodeFaults()
        {
            throw new NotImplementedException();
        }

        public void ClearAllDmxNodeFaults()
        {
            throw new NotImplementedException();
        }

        public HashSet<int> GetUnavailableLines(string dfeNodeId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true at once without any I/O.
        /// </summary>
        public bool Ping()
        {
            return true;
        }
    }
}
