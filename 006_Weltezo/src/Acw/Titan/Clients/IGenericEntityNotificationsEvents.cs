/*
 * Generic entity notifications as three events: an item was created, deleted, or had a property
 * changed, each with typed arguments.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IGenericEntityNotificationsEvents {
        event EventHandler<ItemCreatedEventArgs> ItemCreated;
        event EventHandler<ItemDeletedEventArgs> ItemDeleted;
        event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;
    }
}
