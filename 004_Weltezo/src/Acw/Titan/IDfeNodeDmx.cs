/*
 * WCF session contract for the console's DMX output side. Clients list DMX modules and nodes,
 * search for nodes and connect them to DMX lines, set module and node properties, freeze or
 * refresh output, subscribe to live DMX and read raw line values. SessionMode.Required means every
 * call runs over a session channel, and keep-alive comes from the inherited IAcwServiceKeepAlive.
 * Typed faults are TitanException, plus TitanNotFoundException where a module or node is looked up
 * by id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    [ServiceContract( SessionMode = SessionMode.Required )]
    public interface IDfeNodeDmx : IAcwServiceKeepAlive
    {
        /// <summary>
        /// The attributes sit on the get accessor because WCF makes operations of methods, and a
        /// property's accessor is a method.
        /// </summary>
        List<DmxModuleInformation> Modules { [OperationContract, FaultContract( typeof( TitanException ) ), FaultContract( typeof( TitanNotFoundException ) )] get; }

        int ActiveUniverses { [OperationContract] get; }

        [OperationContract, FaultContract( typeof( TitanException ) )]
        List<DmxNodeInformation> GetDmxNodes( AcwDmxNodeFilter filter );

        /// <summary>
        /// One-way: the caller does not wait for the search and gets no result or typed fault back,
        /// so any nodes found have to be read afterwards, for example through GetDmxNodes.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void SearchForNodes( int moduleId );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        DmxNodeInformation GetNode( int moduleId, Guid nodeId );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        DmxModuleInformation GetModule( int moduleId );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        void ConnectNode( int moduleId, Guid nodeId, int dmxLine );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        void DisconnectNode( int moduleId, Guid nodeId );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        void SetModuleProperty( int moduleId, TitanProperty<DmxModuleProperties> property );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        void SetNodeProperty( int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property );

        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotFoundException) )]
        bool TryConnectNodes( List<DmxNodeInformation> nodes, bool bForceConnectUnavailableNodes );

        /// <summary>
        /// This is the only operation here that declares TitanNotSupportedException as a fault.
        /// </summary>
        [OperationContract, FaultContract( typeof(TitanException) ), FaultContract( typeof(TitanNotSupportedException) )]
        void CreateNode( DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine );

        [OperationContract, FaultContract( typeof(TitanException) )]
        void ClearLines();

        [OperationContract, FaultContract( typeof(TitanException) )]
        void SetModuleProperties( List<DmxModuleInformation> settings );

        /// <summary>
        /// No fault contract is declared, so a service-side error reaches the client as an untyped
        /// fault rather than a TitanException.
        /// </summary>
        [OperationContract]
        void ClearAllNodeFaults();

        [OperationContract, FaultContract( typeof(TitanException) )]
        void FreezeDmx( DmxFreezeReason reason, bool freeze );

        bool IsFrozen { [OperationContract, FaultContract( typeof(TitanException) )] get; }

        [OperationContract, FaultContract( typeof(TitanException) )]
        void RefreshDmx( DmxNodeTypes moduleType );
        
        [OperationContract, FaultContract( typeof(TitanException) )]
        void SubscribeLiveDmx( IEnumerable<LiveDmxSubscriptionInfo> info );

        [OperationContract, FaultContract( typeof(TitanException) )]
        void UnsubscribeLiveDmx( IEnumerable<LiveDmxSubscriptionInfo> info );

        [OperationContract, FaultContract( typeof( TitanException ) )]
        byte[] GetDmxValues( AcwOutputStream stream, int lineNumber );

        /// <summary>
        /// Each accessor has its own OperationContract, so reading and writing the frame rate are
        /// two separate service operations.
        /// </summary>
        int SystemRenderFrameRate
        {
            [OperationContract, FaultContract( typeof( TitanException ) )]
            get;
            [OperationContract, FaultContract( typeof( TitanException ) )]
            set;
        }
    }
}
