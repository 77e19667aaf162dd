using System.Collections.Generic;
using System.ServiceModel;
using System;
using System.Threading.Tasks;
using Weltezo.Acw.Titan.Exceptions;

namespace Weltezo.Acw.Titan.DistributedProperties
{
  /// <summary>
  /// None is 0, so an unset lock state means no lock is held.
  /// </summary>
  public enum AcwLockState
  {
    None = 0,
    SharedRead = 1,
    ExclusiveReadWrite = 2
  }

  /// <summary>
  /// Sessions are required because property change notifications come back through the callback
  /// contract on the session.
  /// </summary>
  [ServiceContract(CallbackContract = typeof(IDistributedPropertiesNotifications), SessionMode = SessionMode.Required)]
  public interface IDistributedProperties : IShowSections
  {
    /// <summary>
    /// Registers only. Use RegisterAndSetDistributedPropertyValue to set a value in the same call.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void RegisterDistributedProperty(AcwTransactionToken token, string showSectionId,
      AcwClientId clientId, AcwDistributedProperty distributedProperty);

    /// <summary>
    /// The bool result is presumably like TrySetDistributedPropertyValue's, false when the value
    /// was not set, but nothing shown confirms it.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool RegisterAndSetDistributedPropertyValue(AcwTransactionToken token, string showSectionId,
      AcwClientId clientId, AcwDistributedProperty distributedProperty);

    /// <summary>
    /// Try to set a distributed property value. Will only be set if nobody
    /// else has locked the property.
    /// </summary>
    /// <returns>False if the distributed property is locked.</returns>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    bool TrySetDistributedPropertyValue(AcwTransactionToken token, string showSectionId,
      AcwClientId clientId, AcwDistributedProperty distributedProperty);

    /// <summary>
    /// Get the current value of a Distributed property.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    AcwDistributedProperty GetDistributedPropertyValue(string showSectionId, 
      string distributedPropertyName);

    /// <summary>
    /// Get the current value of a list of Distributed properties.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwDistributedProperty> GetDistributedPropertyValues(string showSectionId,
      List<string> distributedPropertyNames);

    /// <summary>
    /// Allows registering of multiple distributed properties under one transaction
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwDistributedProperty> RegisterDistributedPropertyValues(AcwTransactionToken token, string showSectionId,
      AcwClientId clientId, List<AcwDistributedProperty> distributedProperties);

    /// <summary>
    /// Got all the current distributed properties for the given show section id.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwDistributedProperty> GetShowSectionDistributedProperties(string showSectionId);


    /// <summary>
    /// Got all the current distributed properties for the given show section id.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    List<AcwDistributedProperty> GetShowSectionDistributedPropertiesFromShow(string showName, string showSectionId);


    /// <summary>
    /// Version of the distributed properties. Clients should 
    /// check that this matches client.
    /// </summary>
    Version DistributedPropertiesVersion { [OperationContract] get; }

    /// <summary>
    /// Version of the distributed properties for the 
    /// given section. This is set when the section is created.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    Version GetDistributedPropertiesSectionVersion(string showSectionId);

    /// <summary>
    /// Used by a client that has upgraded Distributed properties
    /// and wants the TITAN DPs to be the same.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    void SetUpgradedDistributedProperties(AcwTransactionToken token,
      string showSectionId, AcwClientId clientId,
      List<AcwDistributedProperty> properties);

    /// <summary>
    /// Set the value of a distributed property, getting an exclusive lock.
    /// Throw an exception if the property already has a lock set.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanPropertyNotFoundFault))]
    [FaultContract(typeof(TitanException))]
    Task<AcwDistributedLockResults> LockPropertyAsync(string showSectionId, 
      AcwClientId clientId, string propertyId, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime);

    /// <summary>
    /// Unlock a distributed property.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(TitanException))]
    [FaultContract(typeof(TitanPropertyNotFoundFault))]
    AcwDistributedLockResults UnlockProperty(string showSectionId, AcwClientId clientId,
      string propertyId);
  }

  /// <summary>
  /// Only one-way members, so the service does not block on slow or disconnected clients.
  /// </summary>
  public interface IDistributedPropertiesNotifications
  {
    /// <summary>
    /// The clientId identifies the client whose change triggered the notification, so a receiver
    /// can tell its own changes apart from others'.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void OnDistributedPropertyChanged(AcwDistributedProperty distributedProperty,
      string showSection, AcwClientId clientId);
  }
}
