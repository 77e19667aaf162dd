/*
 * Lets processes notify each other that icons changed, using one named global event per IconEvents
 * category. A watcher opens or creates that event, and Start runs a background thread that waits
 * on it together with a private terminate event. Each signal is reset and turned into an
 * IconsChanged callback on that thread. Signal sets the event from any process, and Stop or
 * Dispose ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Weltezo.General.IconLibrary
{
    public class IconWatcher : IDisposable
    {
        public event EventHandler IconsChanged;

        /// <summary>
        /// Invoked on the watch thread, so handlers run there, not on the caller of Start.
        /// </summary>
        protected void RaiseIconsChanged()
        {
            if (IconsChanged != null)
            {
                IconsChanged(this, EventArgs.Empty);
            }
        }

        private Thread watchThread = null;
        private ManualResetEvent terminateEvent = new ManualResetEvent(false);
        private List<EventWaitHandle> watchList = new List<EventWaitHandle>();

        public IconWatcher(IconEvents category)
        {
            // The terminate event must stay at index 0, because Watch treats a wait result of 0 as
            // the stop request.
            watchList.Add(terminateEvent);
            // The world SID is translated to its account name so the access rule below lets every
            // user, and so other processes, open and set the event.
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
            var eventSecurity = new EventWaitHandleSecurity();
            bool createdNew = false;

            eventSecurity.AddAccessRule(new EventWaitHandleAccessRule(everyone, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));

            // ManualReset means each Set wakes every waiting watcher in a category, and each
            // watcher resets the event after it wakes.
            var wait = new EventWaitHandle(false, EventResetMode.ManualReset, BuildEventName(category), out createdNew, eventSecurity);
            watchList.Add(wait);
        }

        public void Start()
        {
            watchThread = new Thread(Watch);
            watchThread.Start();
        }

        public void Stop()
        {
            terminateEvent.Set();
            if (watchThread == null)
            {
                return;
            }
            // Waits up to 100 ms for the thread to see the terminate event before aborting it.
            if (!watchThread.Join(100))
            {
                watchThread.Abort();
            }
            watchThread = null;
        }

        private static string BuildEventName(IconEvents category)
        {
            const string globalEventPrefix = @"Global\Weltezo.IconsLibrary.";
            return globalEventPrefix + category.ToString();
        }

        private void Watch()
        {
            while (true)
            {
                var waitHandles = watchList.ToArray();
                // WaitAny reports the lowest signalled index, so a pending terminate wins over a
                // pending icon signal.
                var signalIndex = WaitHandle.WaitAny(waitHandles);
                if (signalIndex == 0)
                {
                    return;
                }
                // The event is manual-reset, so it is cleared here; without this the loop would
                // fire repeatedly.
                waitHandles[signalIndex].Reset();
                RaiseIconsChanged();
            }
        }

        public static void Signal(IconEvents category)
        {
            /*
             * If for example just the icon library is installed, we don't get an exception
             * so protect against this non-exception in the implementation
             */

            EventWaitHandle wait;
            // TryOpenExisting returns false when no watcher has created the event, so signalling
            // with no listeners does nothing.
            if (EventWaitHandle.TryOpenExisting(BuildEventName(category), out wait))
            {
                wait.Set();
            }
        }

        public void Dispose()
        {
            this.Stop();
            // This also disposes the terminate event, since it is held in the same list.
            foreach (var item in watchList)
            {
                item.Dispose();
            }
            watchList.Clear();
        }
    }
}
