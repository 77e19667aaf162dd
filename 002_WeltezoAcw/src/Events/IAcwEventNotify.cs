/*
 * A one-way callback contract through which the service pushes each event to a client.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Events
{
    [ServiceContract]
    public interface IAcwEventNotify<TEventId>
    {
        [OperationContract( IsOneWay = true )]
        void OnEvent( TEventId id, AcwEventData eventData );
    }
}
