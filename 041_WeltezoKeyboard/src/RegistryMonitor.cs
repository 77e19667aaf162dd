/*
 * Watches one registry key and its subkeys on a background thread and raises RegChanged after each
 * change. The constructor splits the full key name into a hive and a subkey path. Start launches
 * Monitor, which opens the key and loops: it asks Windows to signal an event on the next change,
 * then waits for either that event or the stop event. Handlers run on that monitor thread, not the
 * caller's. Dispose signals the stop event and waits for the thread to end; any failure inside
 * Monitor is logged as a warning and ends monitoring.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Keyboard
{
    /// <summary>
    /// What a RegistryMonitor reports (REG_NOTIFY_CHANGE_* flags).
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Value = 4,
    }

    /// <summary>
    /// Raises RegChanged, on its own thread, each time a registry key (a full name with its hive, e.g.
    /// HKEY_CURRENT_USER\Software\...) or a key below it changes as RegChangeNotifyFilter says.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private readonly RegistryHive hive;
        private readonly string subKey;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread thread;

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);

        public RegistryMonitor(string name)
        {
            int split = name.IndexOf('\\');
            // HKEY_CURRENT_USER -> CurrentUser
            hive = (RegistryHive)Enum.Parse(typeof(RegistryHive), name.Substring(5, split - 5).Replace("_", ""), true);
            subKey = name.Substring(split + 1);
        }

        /// <summary>
        /// Read on every re-registration, so a new filter applies from the next change on.
        /// </summary>
        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } = RegChangeNotifyFilter.Value;

        public event EventHandler RegChanged;

        public void Start()
        {
            thread = new Thread(Monitor) { IsBackground = true, Name = "RegistryMonitor " + subKey };
            thread.Start();
        }

        private void Monitor()
        {
            try
            {
                // OpenSubKey returns null for a missing key; key.Handle then throws, and the catch
                // logs it.
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (var key = baseKey.OpenSubKey(subKey))
                using (var changed = new AutoResetEvent(false))
                {
                    // The order matters: index 1 is stopEvent, which the check below treats as the
                    // signal to stop.
                    var events = new WaitHandle[] { changed, stopEvent };
                    while (true)
                    {
                        // The notification is one-shot, so it is asked for again after each change.
                        int result = RegNotifyChangeKeyValue(key.Handle, true, RegChangeNotifyFilter, changed.SafeWaitHandle, true);
                        if (result != 0)
                        {
                            throw new System.ComponentModel.Win32Exception(result);
                        }
                        // If both events are set, WaitAny returns 0, so the pending change is
                        // still reported; the next wait then returns 1.
                        if (WaitHandle.WaitAny(events) == 1)
                        {
                            return;
                        }
                        // Until the handlers return, no new notification is registered.
                        RegChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        public void Dispose()
        {
            // Calling this from a RegChanged handler would make the thread join itself.
            stopEvent.Set();
            thread?.Join();
        }
    }
}
