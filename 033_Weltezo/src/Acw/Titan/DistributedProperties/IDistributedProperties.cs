using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Weltezo.Acw.Titan.Exceptions;

namespace Weltezo.Acw.Titan.DistributedProperties
{

    /// <summary>
    /// <para>
    /// Use this enumeration to lock properties during get and set operations.
    ///  This example attempts to lock a property for read operations, where
    /// </para>
    /// <code>
    /// AcwLockResults results = await distrubutedProps.LockPropertyAsync(showsection,
    ///     clientToken, properyId, AcwLockState.SharedRead, TimeSpan.FromSeconds(4),
    ///     TimeSpan.FromSeconds(30));
    /// </code>
    /// </summary>
    public enum AcwLockState
    {
        /// <summary>
        /// Used when no lock is held on a property.
        /// </summary>
        None,

        /// <summary>
        /// Used for read-only properties. This state allows for multiple threads to hold a lock on the property at the same time.
        /// </summary>
        SharedRead,

        /// <summary>
        /// Used for read-write properties. This state does not allow threads to share the lock, and any pending operations for other
        /// threads will be put on a queue to be processed when access is available.
        /// </summary>
        ExclusiveReadWrite,
        EnterHighConcurrency,
        WriteShare,
    }

    /// <summary>
    /// Requires a session and a duplex channel for IDistributedPropertiesNotifications.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDistributedPropertiesNotifications))]
    public interface IDistributedProperties : IShowSections
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        void RegisterDistributedProperty(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty);

        /// <summary>
        /// The bool result and a TitanException fault are separate outcomes, and callers must
        /// handle both. The same holds for TrySetDistributedPropertyValue.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool RegisterAndSetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty);

        [OperationContract, FaultContract(typeof(TitanException))]
        bool TrySetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty);

        [OperationContract, FaultContract(typeof(TitanException))]
        AcwDistributedProperty GetDistributedPropertyValue(string showSectionId, string distributedPropertyName);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwDistributedProperty> GetDistributedPropertyValues(string showSectionId, List<string> distributedPropertyNames);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwDistributedProperty> RegisterDistributedPropertyValues(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> distributedProperties);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwDistributedProperty> GetShowSectionDistributedProperties(string showSectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        List<AcwDistributedProperty> GetShowSectionDistributedPropertiesFromShow(string showName, string showSectionId);

        /// <summary>
        /// Only the getter is an operation, exposed as get_DistributedPropertiesVersion, so clients
        /// can read the version but not set it remotely.
        /// </summary>
        Version DistributedPropertiesVersion { [OperationContract] get; }

        [OperationContract, FaultContract(typeof(TitanException))]
        Version GetDistributedPropertiesSectionVersion(string showSectionId);

        [OperationContract, FaultContract(typeof(TitanException))]
        void SetUpgradedDistributedProperties(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> properties);

        // Locking
        [OperationContract, FaultContract(typeof(TitanPropertyNotFoundFault)), FaultContract(typeof(TitanException))]
        Task<AcwDistributedLockResults> LockPropertyAsync(string showSectionId, AcwClientId clientId, string propertyId, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime);
        
        /// <summary>
        /// Unlike LockPropertyAsync above, this call is synchronous, while the lock returns a Task
        /// that completes when the service replies. Both declare TitanPropertyNotFoundFault next to
        /// TitanException, so a client can catch FaultException&lt;TitanPropertyNotFoundFault&gt;
        /// on its own before the general case.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanPropertyNotFoundFault)), FaultContract(typeof(TitanException))]
        AcwDistributedLockResults UnlockProperty(string showSectionId, AcwClientId clientId, string propertyId);
    }
}
