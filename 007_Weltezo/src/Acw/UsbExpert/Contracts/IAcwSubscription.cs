/*
 * Request-reply contract with one call to subscribe to a service and one to unsubscribe.
 */
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    [ServiceContract]
    public interface IAcwSubscription
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void UnSubscribe();
    }
}
