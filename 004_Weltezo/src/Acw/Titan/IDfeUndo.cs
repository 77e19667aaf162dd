/*
 * Contract that undoes a console transaction, named by a token and a transaction id.
 */
using Weltezo.Acw.Dfe;
using System;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{

    [ServiceContract]
    public interface IDfeUndo
    {
        [OperationContract()]
        void Undo( AcwTransactionToken token, Guid transactionId );
    }
}
