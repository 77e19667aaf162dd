/*
 * Subscription contract for Subscribe and UnSubscribe, and a hub contract that requires a session
 * for sending selection updates.
 */
using Weltezo.Acw.Citp;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Citp
{
    [ServiceContract]
    public interface IAcwSubscription
    {
        [OperationContract()]
        void Subscribe();

        [OperationContract()]
        void UnSubscribe();
    }

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICitpHub
    {
        [OperationContract()]
        void UpdateSelection(List<int> titanIds);
    }
}
