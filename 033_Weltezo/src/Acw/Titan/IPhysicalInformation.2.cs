namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Interface for information about physical layer (things in the stage world) or other things to be put there
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IPhysicalInformationStatus))]
    public interface IPhysicalInformation
    {
        /// <summary>
        /// Retrieve all the information (not state) for all of the physical items
        /// </summary>
        /// <returns>Collection of physical information</returns>
		[OperationContract]
		[ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
		[FaultContract(typeof(TitanException))]
		IEnumerable<PhysicalInfo> GetAllPhysicalInformation();

        /// <summary>
        /// Retrieve information (not state) for a specific physical item
        /// </summary>
        /// <param name="titanId">Id of item</param>
        /// <returns>Physical information</returns>
		[OperationContract]
        [ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
		[FaultContract(typeof(TitanException))]
		PhysicalInfo GetPhysicalInformation(int titanId);

        /// <summary>
        /// Change a property of an item - WARNING you MUST do a SINGLE transaction (not batching or ranges) as this will push out a poorly optimized UI update
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="titanId">Id of item</param>
        /// <param name="propertyId">Id of the property - needs to exist as an entity in the other collection somewhere e.g. PhysicalLocationInformation </param>
        /// <param name="value">Value of the property - must match in type</param>
        /// <returns>Changed</returns>
		[OperationContract]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
		[FaultContract(typeof(TitanException))]
		bool UpdatePhysicalInfoProperty(AcwTransactionToken token, int titanId, string propertyId, object value);
  
        /// <summary>
        /// Change one or more properties on an item- WARNING you MUST do a SINGLE transaction (not batching or ranges) as this will push out a poorly optimized UI update
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="propertiesToUpdate">Collection of titanId,propertyid,objectvalue triples</param>
        /// <returns>Changed</returns>
		[OperationContract]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
        [ServiceKnownType(typeof(UpdateStoreInfoProperty))]
        [ServiceKnownType(typeof(Weltezo.Menus.Property.PropertyDelta))]
		[FaultContract(typeof(TitanException))]
		bool UpdatePhysicalInfoProperties(AcwTransactionToken token, IEnumerable<UpdateStoreInfoProperty> propertiesToUpdate);
        
        /// <summary>
        /// Check for the existence of a physical item
        /// </summary>
        /// <param name="titanId">Titan Id</param>
        /// <returns>Identified</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesInformationExist(int titanId);

        /// <summary>
        /// Create a new item with all of it's physical information - this will give you a unique ID to use 
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="physicalInfo">Physical information - should NOT already exist. Provide a fixture for a fixture</param>
        /// <returns>Unique titan id</returns>
		[OperationContract]
		[ServiceKnownType(typeof(PhysicalInfo))]
        [ServiceKnownType(typeof(PhysicalLocationInformation))]
        [ServiceKnownType(typeof(PhysicalFixtureInformation))]
        [ServiceKnownType(typeof(PhysicalBoxInformation))]
        [ServiceKnownType(typeof(AcwColour))]
        [ServiceKnownType(typeof(AcwUserNumber))]
		[FaultContract(typeof(TitanException))]
		int StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo);

        /// <summary>
        /// Delete an item's physical information
        /// </summary>
        /// <param name="token">transaction token</param>
        /// <param name="titanId">Titan id</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void DeleteInformation(AcwTransactionToken token, int titanId);

		/// <summary>
		/// Delete all of the physical information
		/// </summary>
		/// <param name="token">transaction token</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void DeleteAllInformation(AcwTransactionToken token);

        /// <summary>
        /// Client that made the last update
        /// </summary>
        AcwClientId LastClientUpdate
        {
            // The getter is the operation, so every read is a round trip to the server. The value
            // names the client behind the most recent change, which lets a surface tell its own
            // edits apart from edits made by others. The same identity also arrives in the
            // clientId argument of the PhysicalInformationUpdated callback. That callback reaches
            // only clients registered through RegisterPhysicalInfoNotification, and it uses the
            // IPhysicalInformationStatus contract declared as this service's CallbackContract.
            // Since the service has a callback contract and requires sessions, it needs a duplex
            // binding; a plain request-reply binding cannot carry the callback.
            [OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
        }

		/// <summary>
		/// Register physical info for notification
		/// </summary>
		/// <param name="clientId">Client to register for physinfo notification</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RegisterPhysicalInfoNotification(AcwClientId clientId);

		/// <summary>
		/// Unregister physical info for notification
		/// </summary>
		/// <param name="clientId">Client to unregister for physinfo notification</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void UnRegisterPhysicalInfoNotification(AcwClientId clientId);
    }
}
