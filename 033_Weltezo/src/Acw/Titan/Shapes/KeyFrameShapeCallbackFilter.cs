/*
 * Passes every key frame shape event to a client that implements the key frame shape notification
 * interface, casting the data to a collection of key frame shape changed data.
 */
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan.Shapes
{
	public class KeyFrameShapeCallbackFilter : ICallbackFilter<KeyFrameShapeEvents>
	{
		/// <summary>
		/// Activates the notify client ICallbackFilter`1.
		/// </summary>
		/// <param title="client"></param>
		/// <param title="eventId"></param>
		/// <param title="data"></param>
		/// <returns></returns>
		public bool NotifyClient(IAcwEventNotify<KeyFrameShapeEvents> client,
			KeyFrameShapeEvents eventId, AcwEventData data)
		{
			var clientKeyFrameShapesNotify = client as INotifyKeyFrameShapesEvents;

			if (clientKeyFrameShapesNotify != null)
			{
				// The event id is never checked. The method returns false only when the client
				// lacks the interface.
				clientKeyFrameShapesNotify.OnKeyFrameShapeStateChanged((AcwEventDataCollection<KeyFrameShapeChangedData>)data);
				return true;
			}

			return false;
		}
	}
}
