using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.RDM
{
    /// <summary>
    /// Call back filter for RDM events
    /// </summary>
    public class RdmCallbackFilter : ICallbackFilter<RdmEvents>
    {
        /// <summary>
        /// Notifies the client unit of a change
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="eventId">The event id.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public bool NotifyClient(IAcwEventNotify<RdmEvents> client, RdmEvents eventId, AcwEventData data)
        {
            // Clients that do not implement INotifyRdmEvents are never told and get false.
            INotifyRdmEvents rdmEventClient = client as INotifyRdmEvents;
            if (rdmEventClient != null)
            {
                switch (eventId)
                {
                    // This is the only event that is sent on; any other event id returns false.
                    case RdmEvents.DeviceInfoUpdated:
                        // The cast assumes DeviceInfoUpdated data is always a collection of
                        // RdmEventData; any other type throws InvalidCastException.
                        rdmEventClient.OnDeviceInfoUpdated((AcwEventDataCollection<RdmEventData>)data);
                        return true;
                }
            }
            return false;
        }
    }
}
