/*
 * Keeps one current Transaction per managed thread in a static, lock-guarded map keyed by
 * ManagedThreadId, so property setters on bound data objects can find the transaction of the
 * thread calling them. A thread gets a transaction through SetContextTransaction and can hold at
 * most one at a time. It drops the transaction with ClearTransaction, or temporarily with
 * PauseTransaction. Work moved to another thread does not see it.
 */
using Weltezo.Data.Undo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Weltezo.Data
{
    public class TransactionContext
    {
        private static Dictionary<int, Transaction> transactionAffinity = new Dictionary<int, Transaction>();

        /// <summary>
        /// Throws if this thread already has a transaction, so the thread must clear or pause the
        /// current one first.
        /// </summary>
        public static void SetContextTransaction(Transaction transaction)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            lock (transactionAffinity)
            {
                try
                {
                    transactionAffinity.Add(threadId, transaction);
                }
                catch (ArgumentException ex)
                {
                    throw new InvalidOperationException("Attempt to associate a thread with more than one context transaction", ex);
                }

            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the thread has no transaction; TryGetContextTransaction
        /// returns null instead.
        /// </summary>
        public static Transaction GetContextTransaction()
        {
            try
            {
                int threadId = Thread.CurrentThread.ManagedThreadId;

                lock (transactionAffinity)
                {
                    return transactionAffinity[threadId];
                }
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException("Failed to get a transaction for the current thread", ex);
            }
        }


        public static Transaction TryGetContextTransaction()
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;

            lock (transactionAffinity)
            {
                Transaction transaction;
                transactionAffinity.TryGetValue(threadId, out transaction);
                return transaction;
            }
        }


        /// <summary>
        /// Goes through GetContextTransaction, so it throws rather than returning false when the
        /// thread has no transaction; ThrowIfNull and ThrowIfNotNull inherit this.
        /// </summary>
        public static bool IsNull()
        {
            return GetContextTransaction() is NullTransaction;
        }

        public static void ThrowIfNull(string message)
        {
            if (IsNull())
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void ThrowIfNotNull(string message)
        {
            if (!IsNull())
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Removing a missing entry is a no-op.
        /// </summary>
        public static void ClearTransaction()
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            lock (transactionAffinity)
            {
                transactionAffinity.Remove(threadId);
            }
        }

        /// <summary>
        /// The handle keeps the thread id and whatever transaction was current, possibly null;
        /// disposing the handle on this thread restores that state.
        /// </summary>
        public static TransactionPauseHandle PauseTransaction()
        {
            TransactionPauseHandle handle = new TransactionPauseHandle(Thread.CurrentThread.ManagedThreadId, TryGetContextTransaction());
            lock (transactionAffinity)
            {
                transactionAffinity.Remove(handle.ThreadId);
            }
            return handle;
        }

        public static void ClearTransaction(Transaction transaction)
        {
            lock (transactionAffinity)
            {
                // ToArray takes a snapshot because entries can't be removed while the dictionary
                // is being enumerated. Every thread mapped to this transaction is released.
                foreach (var item in transactionAffinity.Where(kvp => kvp.Value == transaction).ToArray())
                {
                    transactionAffinity.Remove(item.Key);
                }
            }
        }

        public static void Add(UndoOperation operation)
        {
            GetContextTransaction().Add(operation);
        }

        /// <summary>
        /// Null when the thread has no transaction, rather than throwing.
        /// </summary>
        public static string ClientId
        {
            get
            {
                Transaction transaction = TryGetContextTransaction();
                return transaction == null ? null : transaction.ClientId;
            }
        }
    }
}
