/*
 * Undo notification events; UndoClient implements both and raises each from its matching callback.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

public interface IUndoNotificationsEvents {
        event EventHandler<TransactionAddedEventArgs> TransactionAdded;
        event EventHandler TransactionsChanged;
    }
}
