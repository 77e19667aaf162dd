/*
 * Callback contract: the hub pushes NewSelection one-way, without waiting for a reply.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Citp.Clients
{
    [ServiceContract]
    public interface ICitpHubEvents
    {
        [OperationContract(IsOneWay = true)]
        void NewSelection(List<int> fixtureIds);
    }
}
