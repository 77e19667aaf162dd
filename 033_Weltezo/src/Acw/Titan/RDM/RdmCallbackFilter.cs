/*
 * Sends DeviceInfoUpdated events, cast to a collection of RdmEventData, to clients implementing
 * INotifyRdmEvents; every other client or event id gets false.
 */
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.RDM
{
	public class RdmCallbackFilter : ICallbackFilter<RdmEvents>
	{
		public bool NotifyClient(IAcwEventNotify<RdmEvents> client, RdmEvents eventId, AcwEventData data)
		{
			INotifyRdmEvents notify = client as INotifyRdmEvents;

			if (notify != null && eventId == RdmEvents.DeviceInfoUpdated)
			{
				notify.OnDeviceInfoUpdated((AcwEventDataCollection<RdmEventData>)data);
				return true;
			}

			return false; //ignore;
		}
	}
}
