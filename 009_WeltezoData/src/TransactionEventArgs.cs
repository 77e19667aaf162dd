/*
 * Carries the transaction passed to Transaction.SwitchInPlace to ContextSwitch handlers.
 */
using Weltezo.Data;
using System;

namespace Weltezo.Data
{
    public class TransactionEventArgs : EventArgs
    {
        public Transaction Transaction
        {
            get; set;
        }
    }
}
