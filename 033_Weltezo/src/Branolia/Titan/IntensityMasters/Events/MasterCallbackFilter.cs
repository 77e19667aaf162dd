/*
 * Routes a master event to the matching handler of a client that implements INotifyMasterEvents.
 * It returns whether a handler was called, so callers can tell a delivered event from an ignored
 * one.
 */
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.IntensityMasters.Events
{
    public class MasterCallbackFilter : ICallbackFilter<MasterEvents>
    {
        public bool NotifyClient(IBranoliaEventNotify<MasterEvents> client, MasterEvents eventId, BranoliaEventData data)
        {
            // Clients without that interface are skipped and get false.
            var notifiableClient = client as INotifyMasterEvents;
            if (notifiableClient != null)
            {
                // Each case casts data to the collection type its handler takes; data of another
                // type throws InvalidCastException rather than returning false.
                switch (eventId)
                {
                    case MasterEvents.MasterLevelChanged:
                        notifiableClient.OnMasterLevelChanged((BranoliaEventDataCollection<MasterChangedData>)data);
                        return true;
                    case MasterEvents.MasterLegendChanged:
                        notifiableClient.OnMasterLegendChanged((BranoliaEventDataCollection<MasterChangedData>)data);
                        return true;
                    case MasterEvents.SpeedMasterPropertyChanged:
                        notifiableClient.OnSpeedMasterPropertyChanged((BranoliaEventDataCollection<MasterChangedData>)data);
                        return true;
                    case MasterEvents.MasterReleased:
                        notifiableClient.OnMasterReleased((BranoliaEventDataCollection<MasterChangedData>)data);
                        return true;
                    case MasterEvents.MasterPropertyChanged:
                        notifiableClient.OnMasterPropertyChanged((BranoliaEventDataCollection<MasterChangedData>)data);
                        return true;
                    // This is the only case expecting ABMasterChangedData items rather than
                    // MasterChangedData.
                    case MasterEvents.MasterABModeChange:
                        notifiableClient.OnMasterABModeChange((BranoliaEventDataCollection<ABMasterChangedData>)data);
                        return true;
                }
            }

            // Reached for non-notifiable clients and for any event id without a case.
            return false;
        }
    }
}
