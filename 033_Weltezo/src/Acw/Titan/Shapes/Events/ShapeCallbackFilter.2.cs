/*
 * Routes shape events to clients. A client that implements INotifyShapeEvents gets the handler
 * that matches the event id, with the data cast to its typed collection, and the filter returns
 * true. Any other client or event id returns false.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using Weltezo.Acw.Events;

    public class ShapeCallbackFilter : ICallbackFilter<ShapeEvents>
    {
        #region ICallbackFilter Members

        public bool NotifyClient(IAcwEventNotify<ShapeEvents> client, ShapeEvents eventId, AcwEventData data)
        {
            var shapeClient = client as INotifyShapeEvents;
            if (shapeClient != null)
            {
                switch (eventId)
                {
                    case ShapeEvents.ShapeChanged:
                        // The cast throws InvalidCastException if data holds an object of another
                        // type than the one this event id expects.
                        shapeClient.OnShapeChanged((AcwEventDataCollection<ShapeChangedData>)data);
                        return true;
                    case ShapeEvents.ShapeFixtureChanged:
                        shapeClient.OnShapeFixtureChanged((AcwEventDataCollection<ShapeFixtureData>)data);
                        return true;
                }
            }
            return false;
        }

        #endregion
    }

}
