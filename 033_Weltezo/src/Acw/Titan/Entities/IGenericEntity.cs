using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.PhysicalInformation;

namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// Sessions are required. Change notifications reach the client as IGenericEntityNotifications
    /// calls on the same duplex channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IGenericEntityNotifications))]
    public interface IGenericEntityStore
    {
        /// <summary>
        /// Create a default, empty entity.
        /// 
        /// Returns the database id of the newly created entity.
        /// 
        /// type is the unique type identifier for the entity.
        /// Used to find or create the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int CreateEntity(AcwTransactionToken token, string type);
        
        /// <summary>
        /// Add an entity.
        /// 
        /// type is the unique type identifier for the entity.
        /// Used to find or create the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int AddEntity(AcwTransactionToken token, string type, AcwGenericEntity entityInformation, bool allocateUserNumber);

        /// <summary>
        /// Copy an entity.
        /// 
        /// Returns the database id of the newly copied entity.
        /// Copies entities of the same type.  User number is set to zero and must be explicitly
        /// allocated. 
        /// 
        /// type is the unique type identifier for the entity.
        /// Used to find or create the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int CopyEntity(AcwTransactionToken token, string type, int sourceId);

        /// <summary>
        /// Returns true if an entity of the specified database id and type (name) exists
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DoesItemExist(string type, int id);

        /// <summary>
        /// Returns all entities of the specified type in the current View (by database id).
        /// 
        /// type is the unique type identifier for the entity.  Used to find
        /// the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwGenericEntity> GetItemsInformation(string type);

        /// <summary>
        /// Returns a single entity of the specified type.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        AcwGenericEntity GetItemInformation(string type, int titanId);

        /// <summary>
        /// Return the unique id of an entity of the specified type and user number in the
        /// current View.
        /// 
        /// type is the unique type identifier for the entity.  Used to find
        /// the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int GetTitanIdFromUserNumber(string type, AcwUserNumber userNumber);

        /// <summary>
        /// Return the user number of an item.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        AcwUserNumber GetUserNumber(string type, int titanId);

        /// <summary>
        /// user number.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(Titan.Exceptions.TitanUserNumberException))]
        void SetUserNumber(AcwTransactionToken token, string type, int titanId, AcwUserNumber userNumber);

        /// <summary>
        /// Set the user number for multiple items in one operation.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetUserNumbers(AcwTransactionToken token, string type, Dictionary<int, AcwUserNumber> idToUserNumber);

        /// <summary>
        /// Return a mapping of entity ids to user numbers.  Each item in the collection is
        /// allocated a sequential user number starting from the specified starting point.  Gaps
        /// are not filled until after the stating point.
        /// 
        /// type is the unique type identifier for the entity.
        /// Used to find or create the datastore holding this type of entity.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(string type, IEnumerable<int> entityIds, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

        /// <summary>
        /// This is a read-only check and takes no transaction token, unlike the calls that change
        /// user numbers.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool DoesUserNumberExist(string type, AcwUserNumber userNumber);

        /// <summary>
        /// This is a separate call from any SetUserNumber, so another client can change the
        /// numbering between the two. AssignNextFreeUserNumber takes the entity id and token in one
        /// call.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        AcwUserNumber GetNextFreeUserNumber(string type, AcwUserNumber start, bool searchup);

        /// <summary>
        /// Needs a transaction token and the entity id, unlike GetNextFreeUserNumber; start and
        /// searchup are passed the same way.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        AcwUserNumber AssignNextFreeUserNumber(AcwTransactionToken token, string type, int titanId, AcwUserNumber start, bool searchup);

        /// <summary>
        /// value is declared as object, so its runtime type must be one the data contract
        /// serializer knows or the call cannot be sent.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetProperty(AcwTransactionToken token, string type, int titanId, string propertyId, object value);

        /// <summary>
        /// Setters for Legend, IconId and Halo of an entity; each takes a transaction token, like
        /// SetProperty.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SetLegend(AcwTransactionToken token, string type, int titanId, string value);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetIconId(AcwTransactionToken token, string type, int titanId, int iconId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetHalo(AcwTransactionToken token, string type, int titanId, AcwColour halo);

        /// <summary>
        /// The id is paired with the type string, as in DoesItemExist, to find the datastore
        /// holding it.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void DeleteEntity(AcwTransactionToken token, string type, int titanId);

        /// <summary>
        /// Subscriptions are keyed by type string and client id. Events arrive as
        /// IGenericEntityNotifications calls carrying the same type string.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void SubscribeToEvents(string type, AcwClientId clientId);

        /// <summary>
        /// Takes the same type and client id pair that was used to subscribe.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void UnSubscribeFromEvents(string type, AcwClientId clientId);
    }
}
