using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.Exceptions;
using Weltezo.Menus.Property;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A derived PhysicalInfo can only be serialised where its concrete type is listed as a
    /// ServiceKnownType on that operation. These lists are per operation, so a new PhysicalInfo
    /// subtype has to be added to every operation here that carries one.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPhysicalInformation
    {
        /// <summary>
        /// Organises all of the Physical Information into a list and returns it
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
        IEnumerable<PhysicalInfo> GetAllPhysicalInformation();

        /// <summary>
        /// Given the id of a Physical Info object (Location, Fixture or Box), this method will return its corresponding object or nothing is the id is invalid
        /// </summary>
        /// <param name="titanId">The physical helper of the object to return. This id needs to have been retrieved by searching through the data structure.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
        [ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
        PhysicalInfo GetPhysicalInformation(int titanId);

        /// <summary>
        /// Updates the value of a single property on a physical object if possible
        /// </summary>
        /// <param name="token">An acquired change token for this operation, will DLM if this is invalid</param>
        /// <param name="titanId">The physical id of the object to update</param>
        /// <param name="propertyId">The string key id of the object to update</param>
        /// <param name="value">The value to set the property to</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanUserNumberException))]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
        bool UpdatePhysicalInfoProperty(AcwTransactionToken token, int titanId, string propertyId, object value);

        /// <summary>
        /// Updates the value given a set of deltas
        /// </summary>
        /// <param name="token">An acquired change token for this operation, will DLM if this is invalid</param>
        /// <param name="propertiesToUpdate">A collection of StoreInfoProperties containing the titanId of the object to store the properties in and a list of PropertyDeltas</param>
        [OperationContract]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(UpdateStoreInfoProperty))]
        [FaultContract (typeof(TitanException))]
        bool UpdatePhysicalInfoProperties(AcwTransactionToken token, IEnumerable<UpdateStoreInfoProperty> propertiesToUpdate);
        
        /// <summary>
        /// Given the TitanId of a Physical Information object, return whether or not that object exists in the service
        /// </summary>
        /// <param name="titanId">The physical id to check for the existance of</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        bool DoesInformationExist(int titanId);

        /// <summary>
        /// Stores the given physical information to the local database. This method will return the physical id of the stored information.
        /// Returns -1 if information cannot be stored
        /// </summary>
        /// <param name="token">An acquired change token for this operation, will DLM if this is invalid</param>
        /// <param name="physicalInfo">The physical object to store</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
        [ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
        int StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo);

        /// <summary>
        /// Deletes a given Physical Information object from the service remaining Physical Informations will need to have their TitanId re-assigned
        /// </summary>
        /// <param name="token">An acquired change token for this operation, will DLM if this is invalid</param>
        /// <param name="titanId">The physical id of the object to delete</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        void DeleteInformation(AcwTransactionToken token, int titanId);

        /// <summary>
        /// Deletes all Physical Information from the Titan Service. Remaining Physical Informations will need to have their TitanId re-assigned, but currently they do not
        /// </summary>
        /// <param name="token">An acquired change token for this operation, will DLM if this is invalid</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        void DeleteAllInformation(AcwTransactionToken token);

        /// <summary>
        /// Provides information about the last client that made a successful update. To be used by connected instances to provide information on which client id is responsible for the last update to the service.
        /// </summary>
        AcwClientId LastClientUpdate
        {
            // This is a separate request, so the value can change between reading it and any other
            // call. It does not describe the state returned by an earlier fetch.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }
    }
}
