using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Weltezo.Acw.Titan {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DfeNodeDmxClient : Weltezo.Acw.AcwClientBase<IDfeNodeDmx>, IDfeNodeDmx, Weltezo.Acw.IAcwServiceKeepAlive {
        
        public DfeNodeDmxClient() {
        }
        
        public DfeNodeDmxClient(string endpointConfigurationName, string address) : 
                base(endpointConfigurationName, address) {
        }
        
        public int ActiveUniverses {
            get {
                return base.Channel.ActiveUniverses;
            }
        }

        public System.Collections.Generic.List<DmxModuleInformation> Modules {
            get {
                return base.Channel.Modules;
            }
        }
        
        public System.Collections.Generic.List<DmxNodeInformation> GetDmxNodes(AcwDmxNodeFilter filter) {
            return base.Channel.GetDmxNodes(filter);
        }
        
        public void SearchForNodes(int moduleId) {
            base.Channel.SearchForNodes(moduleId);
        }
        
        public DmxModuleInformation GetModule(int moduleId) {
            return base.Channel.GetModule(moduleId);
        }
        
        public DmxNodeInformation GetNode(int moduleId, System.Guid nodeId) {
            return base.Channel.GetNode(moduleId, nodeId);
        }
        
        public void ConnectNode(int moduleId, System.Guid nodeId, int dmxLine) {
            base.Channel.ConnectNode(moduleId, nodeId, dmxLine);
        }
        
        public void DisconnectNode(int moduleId, System.Guid nodeId) {
            base.Channel.DisconnectNode(moduleId, nodeId);
        }
        
        public void SetModuleProperty(int moduleId, TitanProperty<DmxModuleProperties> property) {
            base.Channel.SetModuleProperty(moduleId, property);
        }
        
        public void SetNodeProperty(int moduleId, System.Guid nodeId, TitanProperty<DmxNodeProperties> property) {
            base.Channel.SetNodeProperty(moduleId, nodeId, property);
        }
        
        public bool TryConnectNodes(System.Collections.Generic.List<DmxNodeInformation> nodes, bool bForceConnectUnavailableNodes) {
            return base.Channel.TryConnectNodes(nodes, bForceConnectUnavailableNodes);
        }
        
        public void ClearLines() {
            base.Channel.ClearLines();
        }
        
        public void SetModuleProperties(System.Collections.Generic.List<DmxModuleInformation> settings) {
            base.Channel.SetModuleProperties(settings);
        }
        
        public void FreezeDmx(DmxFreezeReason reason, bool freeze) {
            base.Channel.FreezeDmx(reason, freeze);
        }
        
        public bool IsFrozen {
            get {
                return base.Channel.IsFrozen;
            }
        }
        
        public void RefreshDmx(DmxNodeTypes moduleType) {
            base.Channel.RefreshDmx(moduleType);
        }
        
        public void CreateNode(DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine) {
            base.Channel.CreateNode(nodeType, titanLine, numberOfLines, outputLine);
        }
        
        public void ClearAllNodeFaults() {
            base.Channel.ClearAllNodeFaults();
        }
        
        public void SubscribeLiveDmx(System.Collections.Generic.IEnumerable<LiveDmxSubscriptionInfo> info) {
            base.Channel.SubscribeLiveDmx(info);
        }
        
        public void UnsubscribeLiveDmx(System.Collections.Generic.IEnumerable<LiveDmxSubscriptionInfo> info) {
            base.Channel.UnsubscribeLiveDmx(info);
        }
        
        public byte[] GetDmxValues(AcwOutputStream stream, int lineNumber) {
            return base.Channel.GetDmxValues(stream, lineNumber);
        }
        
        public int SystemRenderFrameRate {
            get {
                return base.Channel.SystemRenderFrameRate;
            }
            set {
                base.Channel.SystemRenderFrameRate = value;
            }
        }
        
        public virtual bool Ping() {
            return base.Channel.Ping();
        }
    }
}
