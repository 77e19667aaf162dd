/*
 * Routes physical-information events to a client. NotifyClient checks that the client implements
 * INotifyPhysicalInformationEvents, picks the handler for the event id, and passes the data cast
 * to a collection of PhysicalChangedData. It returns true once a handler has been called and false
 * otherwise.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PhysicalInformation.Events
{
    public class PhysicalInformationCallbackFilter : ICallbackFilter<PhysicalInformationEvents>
    {
        public bool NotifyClient(IAcwEventNotify<PhysicalInformationEvents> client, PhysicalInformationEvents eventId, AcwEventData data)
        {
            // The as-cast gives null for clients without the interface, and such clients fall
            // through to false.
            INotifyPhysicalInformationEvents notify = client as INotifyPhysicalInformationEvents;
            if (notify != null)
            {
                switch (eventId)
                {
                    case PhysicalInformationEvents.Created:
                        // All three events carry the same data type; a payload of any other type
                        // makes the cast throw InvalidCastException.
                        notify.OnPhysicalCreated((AcwEventDataCollection<PhysicalChangedData>)data);
                        return true;
                    case PhysicalInformationEvents.Deleted:
                        notify.OnPhysicalDeleted((AcwEventDataCollection<PhysicalChangedData>)data);
                        return true;
                    case PhysicalInformationEvents.Updated:
                        notify.OnPhysicalUpdated((AcwEventDataCollection<PhysicalChangedData>)data);
                        return true;
                }
            }

            return false; //ignore;
        }
    }
}
