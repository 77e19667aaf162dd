/*
 * Dispatches DJ-player events to clients that implement INotifyPioneerDJEvents, casting the
 * payload to the collection type each handler expects: player data, play-head data or status data.
 * A client without that interface, or an id outside the three cases, gets false and no call.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{
    public class PioneerDJCallbackFilter : ICallbackFilter<PioneerDJEvents>
    {
        public bool NotifyClient(IAcwEventNotify<PioneerDJEvents> client, PioneerDJEvents eventId, AcwEventData data)
        {
            INotifyPioneerDJEvents notify = client as INotifyPioneerDJEvents;
            if (notify != null)
            {
                switch (eventId)
                {
                    case PioneerDJEvents.PlayerUpdate:
                        // Each case casts data to its own element type, so pairing an event id
                        // with the wrong payload throws here.
                        notify.OnPlayerDataChanged((AcwEventDataCollection<PioneerDJPlayerData>)data);
                        return true;
                    case PioneerDJEvents.PlayHead:
                        notify.OnPlayHeadChanged((AcwEventDataCollection<PioneerDJPlayHeadData>)data);
                        return true;
                    case PioneerDJEvents.Status:
                        notify.OnStatusChanged((AcwEventDataCollection<PioneerDJStatusData>)data);
                        return true;
                }
            }

            return false; //ignore;
        }
    }
}
