/*
 * Contracts for a generic entity store where each entity is addressed by a type string and an
 * integer id, and can also carry a user number that maps back to that id. IGenericEntityStore
 * requires a session and sends entity creation, deletion and property changes back through the
 * IGenericEntityNotifications callback channel, subscribed to per type with SubscribeToEvents.
 * Every call that creates, copies, deletes or sets entity data takes an AcwTransactionToken, while
 * the lookups do not.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// Callback side of the store, made of one-way calls that identify the entity by the same type
    /// string and integer id the store uses.
    /// </summary>
    public interface IGenericEntityNotifications
    {
        [OperationContract(IsOneWay = true)]
        void OnItemCreated(string type, int itemId);

        [OperationContract(IsOneWay = true)]
        void OnItemDeleted(string type, int itemId);

        /// <summary>
        /// newValue is typed object, so the serializer can only carry an AcwUserNumber because it
        /// is declared here as a known type; other non-primitive values would need the same
        /// declaration.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(AcwUserNumber))]
        void OnItemPropertyChanged(string type, int itemId, string propertyId, object newValue);
    }

    [ServiceContract(CallbackContract = typeof(IGenericEntityNotifications), SessionMode = SessionMode.Required)]
    public interface IGenericEntityStore
    {
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateEntity(AcwTransactionToken token, string type);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int AddEntity(AcwTransactionToken token, string type, AcwGenericEntity entityInformation, bool allocateUserNumber);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CopyEntity(AcwTransactionToken token, string type, int sourceId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesItemExist(string type, int id);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwGenericEntity> GetItemsInformation(string type);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwGenericEntity GetItemInformation(string type, int titanId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int GetTitanIdFromUserNumber(string type, AcwUserNumber userNumber);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserNumber GetUserNumber(string type, int titanId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetUserNumber(AcwTransactionToken token, string type, int titanId, AcwUserNumber userNumber);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetUserNumbers(AcwTransactionToken token, string type, Dictionary<int, AcwUserNumber> idToUserNumber);

        /// <summary>
        /// start is a ref parameter, so WCF sends its value in and returns the updated value to the
        /// caller along with the resulting id to user number dictionary.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Dictionary<int,AcwUserNumber> GetSequentialUserNumberMapping(string type, IEnumerable<int> entityIds, 
          HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesUserNumberExist(string type, AcwUserNumber userNumber);

        /// <summary>
        /// Takes no token and no titanId, so it only looks a number up; AssignNextFreeUserNumber
        /// takes the same start and searchup plus a token and the entity id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserNumber GetNextFreeUserNumber(string type, AcwUserNumber start, bool searchup);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserNumber AssignNextFreeUserNumber(AcwTransactionToken token, string type, int titanId, AcwUserNumber start, bool searchup);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetProperty(AcwTransactionToken token, string type, int titanId, string propertyId, object value);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetLegend(AcwTransactionToken token, string type, int titanId, string value);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetIconId(AcwTransactionToken token, string type, int titanId, int iconId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetHalo(AcwTransactionToken token, string type, int titanId, AcwColour halo);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteEntity(AcwTransactionToken token, string type, int titanId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SubscribeToEvents(string type, AcwClientId clientId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnSubscribeFromEvents(string type, AcwClientId clientId);
    }

    /// <summary>
    /// A plain interface rather than a service contract; its settable members match what the
    /// store's SetLegend, SetIconId, SetHalo and SetUserNumber calls change by id.
    /// </summary>
    public interface ITitanEntity
    {
        int Id { get; set; }
        string Legend { get; set; }
        int IconId { get; set; }
        AcwColour Halo { get; set; }
        AcwUserNumber UserNumber { get; set; }
    }
}
