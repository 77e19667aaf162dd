/*
 * Declares a session-based WCF contract for handle worlds, scoped per show section. It lists
 * handles, claims, releases and moves them, and sets handle properties, page indices and page
 * legends. It can also set a world legend, copy a whole handle world between sections or delete
 * it. The contract inherits IShowSections, and state changes reach clients through the
 * IHandlesNotifications callback.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Acw.Titan.Handles
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IHandlesNotifications))]
    public interface IHandles : IShowSections
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwHandle> GetShowSectionHandles(string showSectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        IEnumerable<AcwHandle> GetShowSectionHandlesFromShow(string showName, string showSectionId);

        /// <summary>
        /// Claiming takes a full AcwHandle, while releasing and moving identify the handle only by
        /// AcwHandleLocation. Each of the three returns a bool instead of returning nothing.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool TryClaimHandle(AcwTransactionToken token, AcwHandle handle, string showSectionId, AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        bool TryReleaseHandle(AcwTransactionToken token, AcwHandleLocation location, string showSectionId, AcwClientId clientId, bool delete);

        /// <summary>
        /// swapIfRequired pairs with the isSwap flag that OnHandlesMoved reports back to clients.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool TryMoveHandle(AcwTransactionToken token, AcwHandleLocation fromLocation, AcwHandleLocation toLocation, string showSectionId, AcwClientId clientId, bool swapIfRequired);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwHandleLocation handle, string propertyKey, string propertyValue);

        /// <summary>
        /// SetPageIndex is the only changing operation here without an AcwTransactionToken. Its
        /// setShared flag matches getShared in GetGroupInformation and shared in
        /// OnPageIndexChanged.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPageIndex(string group, int index, string showSectionId, AcwClientId clientId, bool setShared);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetPageLegend(AcwTransactionToken token, string group, int index, string legend, string showSectionId, AcwClientId clientId);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwHandleGroupInformation> GetGroupInformation(string showSectionId, AcwClientId clientId, bool getShared);

        /// <summary>
        /// The handle-world operations below address a whole section by id and take no client id.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetHandleWorldLegend(AcwTransactionToken token, string sectionId, string legend);

        [OperationContract, FaultContract(typeof(TitanException))]
        string GetHandleWorldLegend(string sectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void CopyHandleWorld(AcwTransactionToken token, string sourceSectionId, string destinationSectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        bool DeleteHandleWorld(AcwTransactionToken token, string showSectionId);
    }
}
