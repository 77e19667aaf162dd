/*
 * Merges an incoming fixture cue event into the data already queued for publishing. When nothing
 * is queued, a new keyed collection is started; when the queued data is of any other type, the
 * method returns null.
 */
namespace Weltezo.Branolia.Titan.FadeProcessing.Events
{
	public class EventDataQueueAttributeGroupPublishFilter : Weltezo.Branolia.Events.IPublishFilter
	{
		public Weltezo.Branolia.Events.BranoliaEventData Publishing(Weltezo.Branolia.Events.BranoliaEventData newValue, Weltezo.Branolia.Events.BranoliaEventData existingEventData)
		{
			if (existingEventData == null)
			{
				existingEventData = new Weltezo.Branolia.Events.BranoliaEventDataCollection<FadeEngineFixtureCueEventData>();
			}

			if (existingEventData is Weltezo.Branolia.Events.BranoliaEventDataCollection<FadeEngineFixtureCueEventData> collection)
			{
				FadeEngineFixtureCueEventData foundData;
				if (collection.TryGetValue(newValue.Key, out foundData))
				{
					if (!foundData.GroupRemoved)
					{
						// The OR keeps every group bit already queued and adds the new ones;
						// newValue must be a FadeEngineFixtureCueEventData, or the cast throws
						// InvalidCastException.
						foundData.CueAttributeGroup = foundData.CueAttributeGroup | ((FadeEngineFixtureCueEventData)newValue).CueAttributeGroup;
					}
				}
				else
				{
					collection.Add(newValue.Key, (FadeEngineFixtureCueEventData)newValue);
				}

				return collection;
			}
			return null;
		}
	}
}
