/*
 * Dispatches fixture events to client callbacks. A client that implements INotifyFixtureEvents
 * gets the method matching the event id, with the data cast to the collection type that event
 * carries. The return value tells the caller whether a callback ran.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    public class FixtureCallbackFilter : ICallbackFilter<FixtureEvents>
    {
        public bool NotifyClient(IAcwEventNotify<FixtureEvents> client, FixtureEvents eventId, AcwEventData data)
        {
            // A failed as-cast leaves callback null, so clients that do not implement the fixture
            // callback interface are skipped rather than throwing.
            var callback = client as INotifyFixtureEvents;
            if ( callback != null ) {
                // Each case assumes the publisher sent the matching AcwEventDataCollection
                // subtype; a packet of another type makes the explicit cast throw
                // InvalidCastException instead of returning false.
                switch ( eventId ) {
                    case FixtureEvents.MacroStatusChanged:
                        callback.MacroStatusChanged( (AcwEventDataCollection<FixtureMacroStatus>)data );
                        return true;
                    case FixtureEvents.FixtureControlChanged:
                        callback.OnControlChanged( (AcwEventDataCollection<FixtureControlData>)data );
                        return true;
                    case FixtureEvents.FixtureControlTimesChanged:
                        callback.OnControlTimesChanged( (AcwEventDataCollection<FixtureControlTimes>)data );
                        return true;

                    case FixtureEvents.FixtureControlFunctionsChanged:
                        callback.OnControlFunctionsChanged( (AcwEventDataCollection<FixtureControlFunctionChangedData>)data );
                        return true;
                   
                    case FixtureEvents.EditorStateChanged:
                        callback.OnEditorStateChanged( (AcwEventDataCollection<FixtureEditorStateData>)data );
                        return true;

                    case FixtureEvents.FixtureChanged:
                        callback.OnFixtureChanged( (AcwEventDataCollection<FixtureChangedData>)data );
                        return true;

                    case FixtureEvents.GroupChanged:
                        callback.OnGroupChanged( (AcwEventDataCollection<GroupChangedData>)data );
                        return true;
                    case FixtureEvents.SwatchChanged:
                        callback.OnSwatchChanged( (AcwEventDataCollection<SwatchChangedData>)data );
                        return true;
                }
            }
            // Reached for clients without the fixture interface and for any FixtureEvents value
            // not listed in the switch.
            return false;
        }
    }
}
