/*
 * Service contract of the DFE hub. It covers ping, status, ownership claim, release and reset,
 * line moves and notification subscription, and a client must supply an IDfeHubTalkback as the
 * duplex callback.
 */
using System.ServiceModel;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Dfe.Hub;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Acw.Dfe
{
    /// <summary>
    /// Exposes the interface of the ACW DFE Service
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDfeHubTalkback))]
    public interface IDfeHub
    {
        [OperationContract]
        AcwDfeNodePingReply Ping( string deviceId );

        /// <summary>
        /// The known types let GetStatus return these derived or nested types where the signature
        /// only names AcwDfeNodeInformation.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(AcwDfeNodeInformation))]
        [ServiceKnownType(typeof(AcwTitanNetMediaEngineInformation))]
        [ServiceKnownType(typeof(MediaServerSupportedFeatureMap))]
        AcwDfeNodeInformation GetStatus();

        DfeSinkInformation Information
        {
            // The attribute is on the getter, so each read of Information is a remote call.
            [OperationContract]
            get;
        }

        /// <summary>
        /// Operations with this fault contract can send a TitanException back as a typed
        /// FaultException; Ping, GetStatus and Information have no such contract.
        /// </summary>
        [OperationContract]
        [FaultContract( typeof( TitanException ) )]
        bool TryClaim( string ownerDeviceId, string deviceName, bool backupTakeover, bool steal );

        [OperationContract]
        [FaultContract( typeof( TitanException ) )]
        void Release( string ownerDeviceId );

        [OperationContract]
        [FaultContract( typeof( TitanException ) )]
        void New( string ownerId );

        [OperationContract]
        [FaultContract( typeof( TitanException ) )]
        void MoveLinesFromNodeToLocal( string requesterDeviceName );

        [OperationContract]
        [FaultContract( typeof( TitanException ) )]
        void SubscribeToNotifications( string ownerDeviceId );
    }
}
