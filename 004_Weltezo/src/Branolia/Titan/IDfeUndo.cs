using Weltezo.Branolia.Dfe;
using System;
using System.ServiceModel;

namespace Weltezo.Branolia.Titan
{

    [ServiceContract]
    public interface IDfeUndo
    {
        /// <summary>
        /// The token and the transaction id are passed together to say which transaction is undone.
        /// </summary>
        [OperationContract()]
        void Undo( BranoliaTransactionToken token, Guid transactionId );
    }
}
