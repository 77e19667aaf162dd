using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Weltezo.General.IconLibrary
{
    /// <summary>
    ///     Watches for external updates to icon data.
    /// </summary>
    public class IconWatcher : IDisposable
    {
        /// <summary>
        ///     Occurs when a change to icons in the Icon Library is detected.
        /// </summary>
        public event EventHandler IconsChanged;

        /// <summary>
        ///     Raises the Icon Library changed event.
        /// </summary>
        protected void RaiseIconsChanged()
        {
            if (this.IconsChanged != null)
            {
                this.IconsChanged(this, EventArgs.Empty);
            }
        }

        private Thread watchThread;

        private ManualResetEvent terminateEvent = new ManualResetEvent(false);
        private List<EventWaitHandle> watchList = new List<EventWaitHandle>();

        /// <summary>
        /// Constructs a new instance to watch for Icon Library events.
        /// </summary>
        /// <param name="category">Event to watch for</param>
        public IconWatcher(IconEvents category)
        {
            // Must be index 0: Watch treats a WaitAny result of 0 as stop, and WaitAny returns the
            // lowest signalled index, so stop wins over a pending change.
            this.watchList.Add(this.terminateEvent);
            String everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            Boolean createWasCreator = false;

            // Everyone gets Modify and Synchronize so processes under other accounts can set and
            // wait on the shared event.
            security.AddAccessRule(
                new EventWaitHandleAccessRule(everyoneSid, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, 
                    AccessControlType.Allow));
            // Opens the named event if another process created it first. With ManualReset, one
            // Signal releases every waiting watcher on the category; each resets it once woken.
            EventWaitHandle updateEvent = new EventWaitHandle(false, 
                EventResetMode.ManualReset, 
                BuildEventName(category),
                out createWasCreator,
                security);

            this.watchList.Add(updateEvent);
        }

        /// <summary>
        /// Start watching for changes to the icon library.
        /// </summary>
        public void Start()
        {
            // IconsChanged is raised on this thread, not the caller's.
            this.watchThread = new Thread(Watch);
            this.watchThread.Start();
        }

        /// <summary>
        /// Stop watching for changes to the icon library.
        /// </summary>
        public void Stop()
        {
            // The terminate event stays set, so a later Start would exit at once.
            this.terminateEvent.Set();
            if (this.watchThread == null)
            {
                return;
            }

            // Gives the thread 100 ms, then aborts it, which can cut off a running IconsChanged
            // handler.
            if (!this.watchThread.Join(100))
            {
                this.watchThread.Abort();
            }

            this.watchThread = null;
        }

        private static string BuildEventName(IconEvents category)
        {
            // The Global prefix shares the event across sessions, one per IconEvents value.
            return "Global\\Weltezo.IconsLibrary." + category.ToString();
        }

        private void Watch()
        {
            while (true)
            {
                var handles = this.watchList.ToArray();
                int reason = WaitHandle.WaitAny(handles);
                if (reason == 0)
                {
                    // Stop signal recieved - get out
                    return;
                }

                // We came here for change signal 
                handles[reason].Reset();
                this.RaiseIconsChanged();
            }
        }

        /// <summary>
        /// Cause icon library watchers to assume state changed.
        /// </summary>
        /// <param name="category">Event to fire.</param>
        public static void Signal(IconEvents category)
        {
            EventWaitHandle existing;
            // If no watcher has created the event yet, the signal is dropped.
            if (EventWaitHandle.TryOpenExisting(BuildEventName(category), out existing))
            {
                existing.Set();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            foreach (var item in this.watchList)
            {
                item.Dispose();
            }

            this.watchList.Clear();
        }

        #endregion
    }
}
