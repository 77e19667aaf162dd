/*
 * Three events for physical records: created, deleted and updated, each with its own argument
 * type.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyPhysicalInformationEventsEvents {
        event EventHandler<PhysicalCreatedEventArgs> PhysicalCreated;
        event EventHandler<PhysicalDeletedEventArgs> PhysicalDeleted;
        event EventHandler<PhysicalUpdatedEventArgs> PhysicalUpdated;
    }
}
