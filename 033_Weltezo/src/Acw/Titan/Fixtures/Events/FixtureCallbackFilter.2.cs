/*
 * Routes a fixture event to one client callback: if the client implements INotifyFixtureEvents,
 * the event id selects which of seven notifier methods receives the data, cast to the matching
 * event data collection type. The boolean result tells whether a callback was made, so unknown ids
 * and other client types return false without any cast.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// FixtureCallbackFilter - passes the fixture event data into the corresponding WCF FixtureService callback
    /// </summary>
    public class FixtureCallbackFilter : ICallbackFilter<FixtureEvents>
    {
        /// <summary>
        /// Pushes the event data into the callbacks for the client
        /// </summary>
        /// <param name="client">WCF client</param>
        /// <param name="eventId">Fixture event enumeration</param>
        /// <param name="data">Event data</param>
        public bool NotifyClient(IAcwEventNotify<FixtureEvents> client, FixtureEvents eventId, AcwEventData data)
        {
            // The as-cast yields null rather than throwing when the client lacks the fixture
            // notification interface, and the null check then treats the event as not handled.
            var notifier = client as INotifyFixtureEvents;
            if (notifier != null)
            {
                switch (eventId)
                {
                    // Each case uses a direct cast, so data whose runtime type is not the
                    // collection matching the event id throws InvalidCastException instead of
                    // being skipped.
                    case FixtureEvents.FixtureControlChanged:
                        notifier.OnControlChanged((AcwEventDataCollection<FixtureControlData>)data);
                        return true;
                    case FixtureEvents.FixtureControlTimesChanged:
                        notifier.OnControlTimesChanged((AcwEventDataCollection<FixtureControlTimes>)data);
                        return true;
                    case FixtureEvents.FixtureControlFunctionsChanged:
                        notifier.OnControlFunctionsChanged((AcwEventDataCollection<FixtureControlFunctionChangedData>)data);
                        return true;
                    case FixtureEvents.EditorStateChanged:
                        notifier.OnEditorStateChanged((AcwEventDataCollection<FixtureEditorStateData>)data);
                        return true;
                    case FixtureEvents.FixtureChanged:
                        notifier.OnFixtureChanged((AcwEventDataCollection<FixtureChangedData>)data);
                        return true;
                    case FixtureEvents.GroupChanged:
                        notifier.OnGroupChanged((AcwEventDataCollection<GroupChangedData>)data);
                        return true;
                    case FixtureEvents.SwatchChanged:
                        notifier.OnSwatchChanged((AcwEventDataCollection<SwatchChangedData>)data);
                        return true;
                }
            }

            // Reached for clients without the fixture interface and for any event id that has no
            // case above.
            return false;
        }
    } // public class FixtureCallbackFilter : ICallbackFilter<FixtureEvents>
} // namespace Weltezo.Acw.Titan.Fixtures.Events
