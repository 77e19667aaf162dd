/*
 * Callback contract the DFE hub uses to call into its client: id allocation, lookup and release by
 * item type, mapping between strings and ids, a shutdown notice, and notices that a node was
 * requested or stolen.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Dfe.Hub
{
    [ServiceContract]
    public interface IDfeHubTalkback
    {
        /// <summary>
        /// One-way operations give the hub no result or fault; every other operation here makes the
        /// hub wait for the client's reply.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void InvalidateNodeInformation( string nodeDeviceId );
        
        [OperationContract]
        int AllocateId( int itemType );
        
        [OperationContract]
        int AllocateTemporaryId( int itemType );
        
        [OperationContract]
        int AllocateStringId( string str, int itemType ); 
        
        [OperationContract]
        string GetStringFromId( int Id );
        
        [OperationContract]
        bool IsIdValid( int Id );
        
        [OperationContract]
        void ReleaseId( int titanId );
        
        [OperationContract]
        bool StoreId( int Id, bool useReserved, int itemType );
        
        [OperationContract]
        bool TryStoreId( int id, bool useReserved, int itemType );
        
        [OperationContract]
        Task PreShutdownAsync( string deviceId );
        
        [OperationContract( IsOneWay = true )]
        void NodeRequested( string deviceName, string nodeDeviceId ); 
        
        [OperationContract( IsOneWay = true )]
        void NodeStolen( string deviceName, string nodeDeviceId, bool takeover );
    }
}
