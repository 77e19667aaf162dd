/*
 * Declares the one-way callback of the distributed-properties service, which carries the changed
 * property, its show section and the client id.
 */
using System.ServiceModel;
using Weltezo.Acw.Titan.DistributedProperties;

namespace Weltezo.Acw.Titan.DistributedProperties
{
    public interface IDistributedPropertiesNotifications
    {
        [OperationContract(IsOneWay = true)]
        void OnDistributedPropertyChanged(AcwDistributedProperty distributedProperty, string showSection, AcwClientId clientId);
    }
}
