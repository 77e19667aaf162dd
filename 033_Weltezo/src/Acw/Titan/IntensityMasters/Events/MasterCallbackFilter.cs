using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
	/// <summary>
	/// Routes master events to clients that implement INotifyMasterEvents.
	/// </summary>
	public class MasterCallbackFilter : ICallbackFilter<MasterEvents>
	{
        /// <summary>
        /// Returns true only when the client takes master notifications and the event id has a
        /// handler; otherwise the client is not notified and false is returned. Every handled case
        /// casts data to a collection of MasterChangedData (ABMasterChangedData for
        /// MasterABModeChange), so any other payload throws InvalidCastException.
        /// </summary>
        public bool NotifyClient(IAcwEventNotify<MasterEvents> client,
            MasterEvents eventId, AcwEventData data)
        {
            INotifyMasterEvents notifyMaster = client as INotifyMasterEvents;
            if (notifyMaster != null)
            {
                // A new MasterEvents value needs a case here, or its clients are silently skipped.
                switch (eventId)
                {
                    case MasterEvents.MasterLevelChanged:
                        notifyMaster.OnMasterLevelChanged((AcwEventDataCollection<MasterChangedData>)data);
                        return true;

                    case MasterEvents.MasterLegendChanged:
                        notifyMaster.OnMasterLegendChanged((AcwEventDataCollection<MasterChangedData>)data);
                        return true;

                    case MasterEvents.SpeedMasterPropertyChanged:
                        notifyMaster.OnSpeedMasterPropertyChanged((AcwEventDataCollection<MasterChangedData>)data);
                        return true;

                    case MasterEvents.MasterReleased:
                        notifyMaster.OnMasterReleased((AcwEventDataCollection<MasterChangedData>)data);
                        return true;

                    case MasterEvents.MasterPropertyChanged:
                        notifyMaster.OnMasterPropertyChanged((AcwEventDataCollection<MasterChangedData>)data);
                        return true;

                    case MasterEvents.MasterABModeChange:
                        notifyMaster.OnMasterABModeChange((AcwEventDataCollection<ABMasterChangedData>)data);
                        return true;
                }
            }
            return false;
        }
    }
}
