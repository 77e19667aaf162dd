/*
 * Routes a shape event to a client that implements the shape notification interface, casting the
 * event data to the collection type that matches the event id.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes.Events
{
	public class ShapeCallbackFilter : ICallbackFilter<ShapeEvents>
	{
		/// <summary>
		/// Activates the notify client ICallbackFilter`1.
		/// </summary>
		/// <param title="client"></param>
		/// <param title="eventId"></param>
		/// <param title="data"></param>
		/// <returns></returns>
		public bool NotifyClient(IAcwEventNotify<ShapeEvents> client, ShapeEvents eventId, AcwEventData data)
		{
			var clientShapesNotify = client as INotifyShapeEvents;

			if (clientShapesNotify != null)
			{
				// Returns true only when the client implements the interface and the id is
				// ShapeChanged or ShapeFixtureChanged. Any other id gives false. A non-null data
				// object of another type makes the cast throw InvalidCastException.
				switch (eventId)
				{
					case ShapeEvents.ShapeChanged:
						clientShapesNotify.OnShapeChanged((AcwEventDataCollection<ShapeChangedData>)data);
						return true;
					case ShapeEvents.ShapeFixtureChanged:
						clientShapesNotify.OnShapeFixtureChanged((AcwEventDataCollection<ShapeFixtureData>)data);
						return true;
				}
			}

			return false;
		}
	}
}
