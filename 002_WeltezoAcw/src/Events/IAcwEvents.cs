/*
 * The service contract through which clients list the available events and manage subscriptions.
 * Each EventFrequency accessor is its own operation. Subscribe and UnSubscribe declare
 * AcwEventNotFoundException as a fault, so an unknown id reaches the client as a typed fault. The
 * known-type attribute lets an AcwAllowAllEventFilter be sent where TFilter is expected.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Events
{
    [ServiceContract]
    public interface IAcwEvents<TEventId, TFilter>
        where TEventId : IComparable
        where TFilter : IAcwEventFilter
    {
        /// <summary>
        /// This is the number of pulses to wait before firing events.
        /// </summary>
        int EventFrequency
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        List<AcwEventDefinition<TEventId>> AvailableEvents
        {
            [OperationContract]
            get;
        }

        [OperationContract]
        [FaultContract( typeof( AcwEventNotFoundException ) )]
        [ServiceKnownType( typeof( AcwAllowAllEventFilter ) )]
        void Subscribe( TEventId eventId, TFilter filter, string clientId, bool masterClient );

        [OperationContract]
        [FaultContract( typeof( AcwEventNotFoundException ) )]
        void UnSubscribe( TEventId eventId, string clientId );

        [OperationContract]
        void UnSubscribeAll( string clientId );
    }
}
