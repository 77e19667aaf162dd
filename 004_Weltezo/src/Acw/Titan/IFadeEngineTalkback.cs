using System.Threading.Tasks;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Talkback contract for ID allocation and node ownership. Its calls that are not one-way block
    /// the caller until the service replies.
    /// </summary>
    [ServiceContract]
    public interface IFadeEngineTalkback
    {
        /// <summary>
        /// One-way: the caller gets no reply and sees no service-side exception. Delivery is not
        /// confirmed.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InvalidateNodeInformation(string nodeDeviceId);

        /// <summary>
        /// Method to allocate a non-zero ID for general permanent titan use.
        /// </summary>
        /// <param name="itemType">Item type. e.g. engine registration, trigger etc</param>
        [OperationContract]
        int AllocateId(int itemType);

        /// <summary>
        /// Method to allocate a non-zero ID for temporary titan use.
        /// </summary>
        /// <param name="itemType"></param>
        [OperationContract]
        int AllocateTemporaryId(int itemType);

        /// <summary>
        /// Method to allocate a non-zero hashed ID for general permanent titan use.
        /// The IDs are always equal for the hash of every instance of the given string.
        /// </summary>
        /// <param name="str">String to be hashed into an ID.</param>
        /// <param name="itemType">Item type. e.g. engine registration, trigger etc</param>
        [OperationContract]
        int AllocateStringId(string str, int itemType);

        /// <summary>
        /// Method to get back the original uploaded string from its 
        /// string ID.
        /// </summary>
        /// <param name="Id">Must be a valid string ID from Titan</param>
        /// <returns>The original string</returns>
        [OperationContract]
        string GetStringFromId(int Id);

        /// <summary>
        /// Method to check for the existence of an ID.
        /// </summary>
        /// <param name="Id">ID to check.</param>
        [OperationContract]
        bool IsIdValid(int Id);

        /// <summary>
        ///  Method to release an ID that has been allocated by an engine.
        /// </summary>
        /// <param name="titanId">ID to release.</param>
        [OperationContract]
        void ReleaseId(int titanId);

        /// <summary>
        /// Method to reserve an ID for a specific use. e.g. initial connect.
        /// </summary>
        /// <param name="Id">Non-zero numeric ID to store.</param>
        /// <param name="itemType">Item type. e.g. engine registration</param>
        /// <param name="useReserved">True if this is a well known ID that should</param>
        [OperationContract]
        bool StoreId(int Id, bool useReserved, int itemType);

        /// <summary>
        /// Takes the same arguments as StoreId, in the same order: id, then useReserved, then
        /// itemType.
        /// </summary>
        [OperationContract]
        bool TryStoreId(int id, bool useReserved, int itemType);

        /// <summary>
        /// An async method on the server still looks like one request/reply operation to WCF
        /// clients. The call returns only after the task completes.
        /// </summary>
        [OperationContract]
        Task PreShutdownAsync(string deviceId);

        /// <summary>
        /// One-way, so nothing comes back. A failure during processing is not reported to the
        /// device that sent it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NodeRequested(string deviceName, string nodeDeviceId);

        /// <summary>
        /// One-way like NodeRequested. This contract has no reply that confirms a takeover
        /// happened.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NodeStolen(string deviceName, string nodeDeviceId, bool takeover);

    }
}
