using Weltezo.Acw.Titan.TrackingData;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// WCF service contract for the fade engine. It inherits the keep-alive contract from
    /// IAcwServiceKeepAlive, so clients of this contract also get those operations.
    /// </summary>
    [ServiceContract]
    public interface IFadeEngineStreaming : IAcwServiceKeepAlive
    {
        #region De-Serialisation

        /// <summary>
        /// Method to register and initialize another device for the central titan service.
        /// </summary>
        /// <param name="ownerDeviceId"></param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Claim(string ownerDeviceId);

        /// <summary>
        /// Method to unregister a device from the central titan service.
        /// </summary>
        /// <param name="ownerDeviceId"></param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Release(string ownerDeviceId);

        /// <summary>
        /// Method to reset all engines.
        /// </summary>
        [OperationContract]
        void New();

        #region IO operations

        /// <summary>
        /// Returns a Task, but WCF still treats this as one request and one reply. The stream body
        /// is written to the client only after the task completes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanIOException))]
        Task<Stream> SaveFixturesXml(DmxLineKey lineKey, int surfaceId);

        /// <summary>
        /// A fault listed here as TitanIOException reaches the client as a typed FaultException.
        /// Any other exception arrives as a generic fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanIOException))]
        void SendFile(UploadFileRequest file);
        #endregion
        #endregion

        #region Serialisation
        /// <summary>
        /// Takes more than one parameter next to a Stream return. That is allowed because only the
        /// reply is the stream, not the request.
        /// </summary>
        [OperationContract]
        Stream GetWritebackDataStream(string ownerDeviceId, long serverChangeCount);

        /// <summary>
        /// This is a normal request/reply call, not one-way. The client waits until the
        /// acknowledgement has been handled.
        /// </summary>
        [OperationContract]
        void AcknowledgeFixtureCueData(long sequenceId, string ownerDeviceId);
        #endregion

        #region Diagnostics
        [OperationContract]
        Stream GetFixtureCueHashes(string ownerDeviceId);

        /// <summary>
        /// The Stream must be the only parameter for WCF streamed transfer. Any extra data must
        /// travel inside the stream or in a message contract.
        /// </summary>
        [OperationContract]
        Task PublishEffectClocks(Stream clockSource);

        [OperationContract]
        Stream AcquirePixelSamples();

        /// <summary>
        /// Method to return a list of property names that can be used for tracking
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Task<TrackingDataColumns> GetTrackingDataColumns(IEnumerable<int> cueIds, IEnumerable<int> fixtureIds);
        #endregion
    }
}
