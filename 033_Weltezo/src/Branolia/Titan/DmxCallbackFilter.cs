/*
 * Routes DMX events to clients that implement INotifyDmxEvents and reports whether a client was
 * notified.
 */
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan
{
  public class DmxCallbackFilter : ICallbackFilter<DmxEvents>
  {
    #region ICallbackFilter Members

    public bool NotifyClient(IBranoliaEventNotify<DmxEvents> client, DmxEvents eventId, BranoliaEventData data)
    {
      INotifyDmxEvents clientObject = client as INotifyDmxEvents;
      if (clientObject != null)
      {
        // Only LineChanged is dispatched and other ids return false; payloads of another type
        // reach the client as null because of the as cast.
        switch (eventId)
        {
          case DmxEvents.LineChanged:
            clientObject.OnLineChanged(data as BranoliaEventDataCollection<BranoliaDmxLineData>);
            return true;
        }
      }
      return false;
    }

    #endregion
  }
}
