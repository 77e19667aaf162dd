/*
 * Returned by TransactionContext.PauseTransaction. Disposing it puts back the transaction the
 * thread had when paused, or clears the thread's slot if there was none.
 */
using Weltezo.Data;
using System;
using System.Linq;
using System.Threading;

namespace Weltezo.Data
{
    public class TransactionPauseHandle : IDisposable
    {
        private int threadId;
        private Transaction transaction;

        internal int ThreadId => threadId;
        internal Transaction Transaction => transaction;

        internal TransactionPauseHandle(int threadId, Transaction transaction)
        {
            this.threadId = threadId;
            this.transaction = transaction;
        }

        /// <summary>
        /// Must run on the pausing thread, because restoring works on the calling thread's entry.
        /// Restoring throws if that thread was given another transaction while paused.
        /// </summary>
        public void Dispose()
        {
            if (threadId != Thread.CurrentThread.ManagedThreadId)
            {
                throw new InvalidOperationException("An attempt was made to un-pause a transaction from a different thread.");
            }
            if (transaction != null)
            {
                TransactionContext.SetContextTransaction(transaction);
            }
            else
            {
                TransactionContext.ClearTransaction();
            }
        }
    }
}
