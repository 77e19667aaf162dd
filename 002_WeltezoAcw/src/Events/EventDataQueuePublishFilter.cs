namespace Weltezo.Acw.Events
{
    /// <summary>
    /// Collects every value of a batch into one collection keyed by each value's key, so repeated
    /// keys keep only the latest value.
    /// </summary>
    public class EventDataQueuePublishFilter<TData> : IPublishFilter where TData : AcwEventData
    {
        /// <summary>
        /// Will return an event data collection that contains all of the items added since last time
        /// all of the items were dispatched
        /// </summary>
        public AcwEventData Publishing( AcwEventData newValue, AcwEventData existingEventData )
        {
            if ( existingEventData == null )
            {
                existingEventData = new AcwEventDataCollection<TData>();
            }

            // If existing data is not a collection of TData the value is discarded and the event
            // is sent with null data.
            var collection = existingEventData as AcwEventDataCollection<TData>;

            if ( collection != null )
            {
                // The cast throws InvalidCastException when the published value is not a TData.
                collection.Add( newValue.Key, (TData) newValue );
                return collection;
            }

            return null;
        }
    }
}
