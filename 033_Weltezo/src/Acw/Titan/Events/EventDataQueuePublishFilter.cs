/*
 * Publish filter that gathers pending values into one AcwEventDataCollection keyed by each value's
 * Key, so a later value with the same key replaces the earlier one until the next fire;
 * non-collection existing data yields null.
 */
namespace Weltezo.Acw.Titan.Events {
    public class EventDataQueuePublishFilter<TData>: IPublishFilter where TData : AcwEventData {
        public AcwEventData Publishing(AcwEventData newValue, AcwEventData existingEventData) {
            if (existingEventData == null) {
                existingEventData = new AcwEventDataCollection<TData>();
            }
            AcwEventDataCollection<TData> cacheCollection = existingEventData as AcwEventDataCollection<TData>;
            if (cacheCollection != null) {
                cacheCollection.Items[newValue.Key] = (TData) newValue;
                return cacheCollection;
            }
            return null;
        }
    }
}
