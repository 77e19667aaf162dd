using System;
using System.Threading;

using Weltezo.AcwBase;
using System.Collections.Generic;

namespace Weltezo.Acw.UsbExpert
{
    // ---------------------------------------------------------------------
    // The Panel Hub provides the central interface for information about the panels
    // and for requesting actions by the panels, such as refresh.
    // ---------------------------------------------------------------------
    public class PanelHub : AcwService
    {
        /// <summary>
        /// Keyed by DeviceId; every access takes a lock on this dictionary, and events are raised
        /// outside that lock so handlers can call back into the hub.
        /// </summary>
        private Dictionary<int, PanelInfo> _Panels = new Dictionary<int, PanelInfo>();
        // ---------------------------------------------------------------------
        public event AcwEventHandler<PanelHub, PanelInfo> OnPanelConnected;
        public event AcwEventHandler<PanelHub, PanelInfo> OnPanelDisconnected;
        public event AcwEventHandler<PanelHub, PanelStatusArgs> OnPanelStatus;
        public event AcwEventHandler<PanelHub, PanelControlArgs> OnRefreshPanel;
        public event AcwEventHandler<PanelHub, PanelControlArgs> OnResetPanel;
        public event AcwEventHandler<PanelHub, PanelControlArgs> OnBootMode;
        public event AcwEventHandler<PanelHub, PanelControlArgs> OnInfoChanged;

        // ---------------------------------------------------------------------
        private Queue<PanelStatusArgs> statusEventQueue = new Queue<PanelStatusArgs>();
        private object statusLock = new Object();

        // ---------------------------------------------------------------------
        // Constructor
        // ---------------------------------------------------------------------
        public PanelHub()
        {}
        // ---------------------------------------------------------------------
        // Adds In a new panel information during a panel Info connect.
        // ---------------------------------------------------------------------
        public void Add(int DeviceId, PanelInfo value)
        {
            lock (_Panels)
            {
                // The indexer overwrites a panel already stored under the same DeviceId, and
                // OnPanelConnected still fires, with no disconnect event for the old entry.
                _Panels[DeviceId] = value;
            }

            AcwEventsProvider< PanelHub, PanelInfo>.RaiseEvent(ref OnPanelConnected, this, value);
        }

        // ---------------------------------------------------------------------
        // Removes panel information when an old panel is removed or disconnected.
        // ---------------------------------------------------------------------
        public void Remove(int DeviceId)
        {
            PanelInfo ExistingPanel = null;

            lock (_Panels)
            {
                // An unknown DeviceId does nothing and raises no event.
                if (_Panels.TryGetValue(DeviceId, out ExistingPanel) == true)
                {
                    _Panels.Remove(DeviceId);
                }
            }
            if (ExistingPanel != null)
            {
                AcwEventsProvider<PanelHub, PanelInfo>.RaiseEvent(ref OnPanelDisconnected, this, ExistingPanel);

            }

        }
        // ---------------------------------------------------------------------
        // Cleanup function used to remove any panels that remain on exit.
        // ---------------------------------------------------------------------
        public void Clear()
        {
            Dictionary<int, PanelInfo> temporaryDictionary;

            lock (_Panels)
            {
                // The copy is taken under the lock so the disconnect events can be raised
                // afterwards without holding it.
                temporaryDictionary = new Dictionary<int, PanelInfo>(_Panels);
                _Panels.Clear();
            }

            foreach (KeyValuePair<int, PanelInfo> ExistingPanel in temporaryDictionary)
            {
                AcwEventsProvider<PanelHub, PanelInfo>.RaiseEvent(ref OnPanelDisconnected, this, ExistingPanel.Value);
            }
        }
        // ---------------------------------------------------------------------
        // Provides access to the panel information about all connected panels.
        // ---------------------------------------------------------------------
        public bool GetPanels(out List<PanelInfo> Panels)
        {
            lock (_Panels)
            {
                Panels = new List<PanelInfo>();
                // ---------------------------------------
                foreach (KeyValuePair<int, PanelInfo> entry in _Panels)
                {
                    // Copies rather than live entries are returned, so callers cannot change hub
                    // state through the list.
                    Panels.Add(new PanelInfo(entry.Value));
                }

                // Always true; an empty hub yields an empty list, never null.
                return true; 
            }
        }

        // ---------------------------------------------------------------------
        // Provides access to the panel information about a connected panel.
        // ---------------------------------------------------------------------
        public PanelInfo GetPanel(int DeviceId)
        {
            lock (_Panels)
            {
                if (_Panels.ContainsKey(DeviceId) == true)
                {
                    // Unlike GetPanels, this returns the live entry, so changes a caller makes to
                    // it are seen by the hub.
                    return _Panels[DeviceId];
                }
                else
                {
                    return null;
                }
            }
        }
        
        // ---------------------------------------------------------------------
        // Informs those interested of a new status event
        // ---------------------------------------------------------------------
        public void NewStatus(int DeviceId, PanelInfo.PanelState Status, string Message)
        {
            PanelStatusArgs CallBackArgs = new PanelStatusArgs();

            lock (_Panels)
            {
                PanelInfo ExistingPanel;

                if (_Panels.TryGetValue(DeviceId, out ExistingPanel))
                {

                    CallBackArgs.PanelInformation = ExistingPanel;
                    // An Error status is reported but not stored, so the panel keeps its last
                    // non-error state.
                    if (Status != PanelInfo.PanelState.Error)
                    {
                        ExistingPanel.Status = Status;
                    }

                }
                else
                {
                    // Status for an unknown DeviceId is still queued and raised, with null panel
                    // information.
                    CallBackArgs.PanelInformation = null;
                }


                CallBackArgs.Message = Message;

                // The queue is filled while the panel lock is held, so statuses reach the queue in
                // the same order as their panel updates.
                lock (statusEventQueue)
                {
                    statusEventQueue.Enqueue(CallBackArgs);
                }
            }

            // This locking provides for this routine to continuously pump for status events _across_ threads.
            if (Monitor.TryEnter(statusLock) == true)
            {

                // Only the thread that wins statusLock drains the queue; others just enqueue and
                // return, relying on the winner to pick up their entries. The Count and Dequeue
                // calls here are made under the queue lock.
                while (true)
                {
                    PanelStatusArgs NextStatus;
                    lock (statusEventQueue)
                    {
                        if (statusEventQueue.Count == 0)
                        {
                            break;
                        }
                        NextStatus = statusEventQueue.Dequeue();
                    }
                    // Raised asynchronously, so handlers do not block the thread reporting the
                    // status.
                    AcwEventsProvider<PanelHub, PanelStatusArgs>.RaiseEventAsync(ref OnPanelStatus, this, NextStatus);
                }

                Monitor.Exit(statusLock);

            }
        }


        // ---------------------------------------------------------------------
        // refresh the panel. This method is publically available to be called 
        // by the consumer of the API.
        // ---------------------------------------------------------------------
        public void RefreshPanel(int PanelId)
        {
            PanelControlArgs PanelArgs = new PanelControlArgs();
            PanelArgs.PanelId = PanelId;

            AcwEventsProvider<PanelHub, PanelControlArgs>.RaiseEvent(ref OnRefreshPanel, this, PanelArgs);
        }

        // ---------------------------------------------------------------------
        // Resets the panel.  This method is publically available to be called 
        // by the consumer of the API.
        // ---------------------------------------------------------------------
        public void ResetPanel(int PanelId)
        {
            PanelControlArgs PanelArgs = new PanelControlArgs();
            PanelArgs.PanelId = PanelId;

            AcwEventsProvider<PanelHub, PanelControlArgs>.RaiseEvent(ref OnResetPanel, this, PanelArgs);
        }

        public void BootMode(int PanelId, bool BootState)
        {
            PanelControlArgs PanelArgs = new PanelControlArgs();
            PanelArgs.PanelId = PanelId;

            if (BootState)
            {
                // Boot state is encoded as Value 1 for on and 0 for off.
                PanelArgs.Value = 1;
            }
            else
            {
                PanelArgs.Value = 0;
            }

            AcwEventsProvider<PanelHub, PanelControlArgs>.RaiseEvent(ref OnBootMode, this, PanelArgs);
        }
        public void InfoChanged(int PanelId)
        {
            PanelControlArgs PanelArgs = new PanelControlArgs();
            PanelArgs.PanelId = PanelId;

            AcwEventsProvider<PanelHub, PanelControlArgs>.RaiseEvent(ref OnInfoChanged, this, PanelArgs);
        }
    }
}
