/*
 * Relays the system connectivity-change broadcast to a static event, so views can refresh their
 * network details without registering a receiver of their own. Android calls OnReceive for the
 * filtered action, and OnReceive raises ConnectivityChange with the receiver as sender. Because
 * the backing delegate is static, every instance raises to the same subscribers.
 */
using Android.App;
using Android.Content;
using System;

namespace AndroidRemote.Controls.ServerBrowser
{
    [Android.Content.BroadcastReceiverAttribute(Label = "Connectivity Change Event", Enabled = true)]
    [IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" })]
    public class ConnectivityChangeReciver : BroadcastReceiver
    {
        public static readonly string INTENT_ACTION = "android.net.conn.CONNECTIVITY_CHANGE";

        private static EventHandler connectivityChange;

        public override void OnReceive(Context context, Intent intent)
        {
            // Checks the action again and skips raising the event when nobody is subscribed,
            // because calling a null delegate would throw.
            if (intent.Action == INTENT_ACTION && connectivityChange != null)
            {
                connectivityChange(this, EventArgs.Empty);
            }
        }

        public static event EventHandler ConnectivityChange
        {
            add
            {
                // Lock-free add: combines the handler into a snapshot of the field, then retries
                // if another thread changed the field between the read and the CompareExchange.
                while (true)
                {
                    EventHandler eventHandler = ConnectivityChangeReciver.connectivityChange;
                    EventHandler eventHandler2 = (EventHandler)System.Delegate.Combine(eventHandler, value);
                    if (System.Threading.Interlocked.CompareExchange<EventHandler>(ref ConnectivityChangeReciver.connectivityChange, eventHandler2, eventHandler) == eventHandler)
                    {
                        return;
                    }
                }
            }
            remove
            {
                while (true)
                {
                    // Same retry loop as add. Removing a handler that was never added leaves the
                    // delegate unchanged.
                    EventHandler eventHandler = ConnectivityChangeReciver.connectivityChange;
                    EventHandler eventHandler2 = (EventHandler)System.Delegate.Remove(eventHandler, value);
                    if (System.Threading.Interlocked.CompareExchange<EventHandler>(ref ConnectivityChangeReciver.connectivityChange, eventHandler2, eventHandler) == eventHandler)
                    {
                        return;
                    }
                }
            }
        }
    }
}
