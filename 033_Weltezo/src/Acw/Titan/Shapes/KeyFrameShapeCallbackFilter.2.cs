/*
 * Passes a key-frame shape event to a client only when that client implements
 * INotifyKeyFrameShapesEvents, and the return value reports whether it was delivered.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes
{
    public class KeyFrameShapeCallbackFilter : ICallbackFilter<KeyFrameShapeEvents>
    {
        #region ICallbackFilter<KeyFrameShapeEvents> Members

        public bool NotifyClient(IAcwEventNotify<KeyFrameShapeEvents> client, KeyFrameShapeEvents eventId, AcwEventData data)
        {
            INotifyKeyFrameShapesEvents clientId = client as INotifyKeyFrameShapesEvents;
            if (clientId != null)
            {
                // This is an explicit cast, so data of any other type throws InvalidCastException.
                clientId.OnKeyFrameShapeStateChanged((AcwEventDataCollection<KeyFrameShapeChangedData>)data);
                return true;
            }
            return false;
        }

        #endregion
    }

}
