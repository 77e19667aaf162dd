/*
 * Decides which stepped playback (a cue list or a chase) is connected to the controls, and routes
 * it to the cue list or chase controller. Activations and user connects move handles to the end of
 * a recency list. OnActivePlaybackChanged picks a handle in priority order (locked, then
 * user-chosen, then the newest allowed by the auto-connect settings) and passes it to the
 * ConnectedHandleController. That controller's events call back into ConnectHandle, which updates
 * the menu properties and raises ConnectedHandleChanged. The recency list is shared state, guarded
 * by playbackStackLock.
 */
using System.Collections.Generic;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("ConnectedPlayback", DefaultHandle = "playbackHandle")]
    public class ConnectedPlaybackController : Controller
    {
        private ChaseController chaseController;

        private CueListController cuelistController;

        private Handle userHandle;

        private Handle lockedHandle;

        private Handle connectedHandle;

        protected ChaseController Chases
        {
            get => chaseController;
            set => chaseController = value;
        }

        protected CueListController Cuelists
        {
            get => cuelistController;
            set => cuelistController = value;
        }

        private ConnectedHandleController connectedHandleCtrl = null;

        /// <summary>
        /// Setting the same instance again returns early, so handlers are never added twice. A
        /// replaced controller is unsubscribed before the new one is subscribed.
        /// </summary>
        protected ConnectedHandleController ConnectedHandleCtrl
        {
            get => connectedHandleCtrl;
            set
            {
                if (connectedHandleCtrl == value)
                    return;

                if (connectedHandleCtrl != null)
                {
                    connectedHandleCtrl.OnFoundHandle -= ConnectedHandleCtrl_OnFoundHandle;
                    connectedHandleCtrl.OnConnectedHandle -= ConnectedHandleCtrl_OnConnectedHandle;
                    connectedHandleCtrl.OnDisconnectHandle -= ConnectedHandleCtrl_OnDisconnectHandle;
                }

                connectedHandleCtrl = value;

                if (connectedHandleCtrl != null)
                {
                    connectedHandleCtrl.OnFoundHandle += ConnectedHandleCtrl_OnFoundHandle;
                    connectedHandleCtrl.OnConnectedHandle += ConnectedHandleCtrl_OnConnectedHandle;
                    connectedHandleCtrl.OnDisconnectHandle += ConnectedHandleCtrl_OnDisconnectHandle;
                }
            }
        }

        /// <summary>
        /// Handles that are not SteppedPlaybackHandle become null through the cast, and
        /// ConnectHandle treats null as a full disconnect. The auto-connect flag is passed through,
        /// so automatic connections do not overwrite the user's choice.
        /// </summary>
        private void ConnectedHandleCtrl_OnConnectedHandle(object sender, (ITitanItemHandle handle, bool isAutoConnect) e)
        {
            ConnectHandle(e.handle.AsHandle() as SteppedPlaybackHandle, e.isAutoConnect);
        }

        /// <summary>
        /// Disconnecting clears the user choice, the lock and the recency list, through
        /// ConnectHandle's null branch.
        /// </summary>
        private void ConnectedHandleCtrl_OnDisconnectHandle(object sender, ITitanItemHandle e)
        {
            ConnectHandle(null);
        }

        /// <summary>
        /// A found handle is treated as a user (non-automatic) connection, so it becomes
        /// UserConnectedPlayback and moves to the end of the list.
        /// </summary>
        private void ConnectedHandleCtrl_OnFoundHandle(object sender, ITitanItemHandle handle)
        {
            ConnectHandle(handle.AsHandle() as SteppedPlaybackHandle);
        }

        protected HandleController Handles
        {
            get;
            set;
        } = null;

        [MenuPropertyConverter("IsConnected")]
        [System.Obsolete("Use ConnectedHandle.IsConnected instead")]
        private readonly IsConnectedConverter IsConnectedMenuConverter = new IsConnectedConverter();

        /// <summary>
        /// Ordered oldest first, with the most recently activated handle at the end.
        /// AddPlaybackAtHeadOfStack keeps at most one entry per handle.
        /// </summary>
        private List<Handle> activePlaybacks = new List<Handle>();

        /// <summary>
        /// Guards every access to the recency list made by this class's methods.
        /// </summary>
        private object playbackStackLock = new object();

        [MenuProperty("IsLocked", false, MenuAPIVisibility.Both)]
        private readonly MenuProperty<bool> connectedPlaybackLocked = new MenuProperty<bool>(false);

        [MenuProperty("PlaybackType", false, MenuAPIVisibility.Both)]
        [System.Obsolete("Use ConnectedHandle.ConnectedType instead")]
        private readonly MenuProperty<WheelController.WheelViews> connectedPlaybackType = new MenuProperty<WheelController.WheelViews>(WheelController.WheelViews.None);

        [MenuProperty("SnapMode", false, MenuAPIVisibility.Both)]
        private readonly MenuProperty<bool> snapMode = new MenuProperty<bool>(false);

        /// <summary>
        /// The handle controller is assigned through the property so its events are subscribed
        /// before Reset clears state.
        /// </summary>
        public ConnectedPlaybackController(ChaseController chaseController, CueListController cuelistController, ConnectedHandleController connectedHandleController) : base()
        {
            this.cuelistController = cuelistController;
            this.chaseController = chaseController;
            ConnectedHandleCtrl = connectedHandleController;
            RegisterInterfaces();
            Reset();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterEvent("ConnectedPlayback.PlaybackConnected");
        }

        protected override void RefreshProperties()
        {
            // Only the playback type is reset here. Lock, snap mode and the connected handle keep
            // their values.
            ConnectedPlaybackType = WheelController.WheelViews.None;
        }

        public override void Reset()
        {
            RefreshProperties();

            lock (playbackStackLock)
            {
                ActivePlaybackStack.Clear();
            }
        }

        public override string XmlNodeName
        {
            get
            {
                return "connectedPlaybackController";
            }
        }

        public List<Handle> ActivePlaybackStack
        {
            get
            {
                return activePlaybacks;
            }
            set
            {
                activePlaybacks = value;
            }
        }

        public Handle UserConnectedPlayback
        {
            get
            {
                return userHandle;
            }
            set
            {
                userHandle = value;
            }
        }

        public Handle LockedPlayback
        {
            get
            {
                return lockedHandle;
            }
            set
            {
                lockedHandle = value;
                // The lock flag follows the handle's type, so assigning null or a non-stepped
                // handle also unlocks.
                IsLocked = lockedHandle is SteppedPlaybackHandle;
            }
        }

        public bool IsLocked
        {
            get
            {
                return connectedPlaybackLocked.Value;
            }
            set
            {
                connectedPlaybackLocked.Value = value;
            }
        }

        public Handle ConnectedHandle => connectedHandle;

        /// <summary>
        /// isAutoConnect distinguishes automatic selection, which only changes the connected
        /// handle, from a user request, which also records the user choice and updates the list.
        /// </summary>
        protected void ConnectHandle(Handle handle, bool isAutoConnect = false)
        {
            // For a user request, the lock target follows the new handle when locked.
            // AddPlaybackAtHeadOfStack then reruns selection through OnActivePlaybackChanged
            // before the rest of this method runs.
            if (!isAutoConnect && handle != null)
            {
                UserConnectedPlayback = handle;
                if (IsLocked)
                {
                    LockedPlayback = handle;
                }

                AddPlaybackAtHeadOfStack(handle);
            }

            // With the list empty, OnActivePlaybackChanged ends up requesting an automatic
            // connection of null.
            if (handle == null)
            {
                UserConnectedPlayback = null;
                LockedPlayback = null;

                lock (playbackStackLock)
                {
                    ActivePlaybackStack.Clear();
                }

                OnActivePlaybackChanged();
            }

            // Repeat connects of the current handle stop here, so neither sub-controller nor
            // ConnectedHandleChanged sees a duplicate.
            if (ConnectedHandle == handle)
                return;

            connectedHandle = handle;

            // Only one sub-controller holds the playback at a time: connecting one side
            // disconnects the other. Any other handle, including null, disconnects both and sets
            // the type to None.
            switch (ConnectedHandle)
            {
                case CueListHandle _:
                    Cuelists.ConnectPlayback(ConnectedHandle);
                    Chases.DisconnectPlayback();
                    ConnectedPlaybackType = WheelController.WheelViews.CueList;
                    // The event fires only when AutoViewOnConnect contains the CueLists flag. For
                    // example, with CueLists | Chases it fires, and with only Chases it does not.
                    if ((AutoViewOnConnect & AutoConnectPlaybacks.CueLists) == AutoConnectPlaybacks.CueLists)
                        Provider.BeginFireEvent("ConnectedPlayback.PlaybackConnected", new ActionParameter("playbackHandle", ConnectedHandle));
                    break;
                case ChaseHandle _:
                    Cuelists.DisconnectPlayback();
                    Chases.ConnectPlayback(ConnectedHandle);
                    ConnectedPlaybackType = WheelController.WheelViews.Chase;
                    if ((AutoViewOnConnect & AutoConnectPlaybacks.Chases) == AutoConnectPlaybacks.Chases)
                        Provider.BeginFireEvent("ConnectedPlayback.PlaybackConnected", new ActionParameter("playbackHandle", ConnectedHandle));
                    break;
                default:
                    Cuelists.DisconnectPlayback();
                    Chases.DisconnectPlayback();
                    ConnectedPlaybackType = WheelController.WheelViews.None;
                    break;
            }

            // Raised only when the connected handle actually changed, after the sub-controllers
            // and type are updated.
            ConnectedHandleChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public event System.EventHandler ConnectedHandleChanged;

        public AutoConnectPlaybacks AutoConnect
        {
            get
            {
                // Read from the user settings on every access, so setting changes apply on the
                // next selection without notification.
                return (AutoConnectPlaybacks)Provider.GetPropertyValue("UserSettings.AutoConnect");
            }
        }

        public bool AutoConnectLists
        {
            get
            {
                return (AutoConnect & AutoConnectPlaybacks.CueLists) != 0;
            }
        }

        public bool AutoConnectChases
        {
            get
            {
                return (AutoConnect & AutoConnectPlaybacks.Chases) != 0;
            }
        }

        public AutoConnectPlaybacks AutoViewOnConnect
        {
            get
            {
                return (AutoConnectPlaybacks)Provider.GetPropertyValue("UserSettings.AutoViewOnConnect");
            }
        }

        public WheelController.WheelViews ConnectedPlaybackType
        {
            get
            {
                return connectedPlaybackType.Value;
            }
            set
            {
                connectedPlaybackType.Value = value;
            }
        }

        public bool SnapMode
        {
            get
            {
                return snapMode.Value;
            }
            set
            {
                snapMode.Value = value;
            }
        }

        /// <summary>
        /// Priority order: the locked stepped handle, then the user-chosen stepped handle, then a
        /// scan of the list from newest to oldest. Example: the list is [ChaseA, CueB, ChaseC],
        /// lists auto-connect and chases do not. ChaseC is skipped and CueB is connected.
        /// </summary>
        [MenuAction("Refresh", typeof(VoidHandler))]
        public void OnActivePlaybackChanged()
        {
            if (LockedPlayback is SteppedPlaybackHandle lockedSteppedHandle)
            {
                ConnectedHandleCtrl.ConnectHandle(lockedSteppedHandle);
                return;
            }

            if (UserConnectedPlayback is SteppedPlaybackHandle userSteppedHandle)
            {
                ConnectedHandleCtrl.ConnectHandle(userSteppedHandle);
                return;
            }

            ITitanItemHandle connectHandle = null;

            // When a speed master is connected, the scan is skipped and null is requested as an
            // automatic connection.
            if (connectedHandleCtrl.ConnectedType != ConnectedHandleController.ConnectedHandleType.SpeedMaster)
            {
                lock (playbackStackLock)
                {
                    for (int i = ActivePlaybackStack.Count - 1; i >= 0; i--)
                    {
                        Handle handle = ActivePlaybackStack[i];

                        if (handle is CueListHandle cuelistHandle && AutoConnectLists)
                        {
                            connectHandle = cuelistHandle;
                            break;
                        }
                        if (handle is ChaseHandle chaseHandle && AutoConnectChases)
                        {
                            connectHandle = chaseHandle;
                            break;
                        }
                    }
                }
            }
            // Passing true marks this as automatic, so the resulting ConnectHandle call does not
            // change the user choice or the list.
            ConnectedHandleCtrl.ConnectHandle(connectHandle, true);
        }

        /// <summary>
        /// Clearing the user choice lets a newly activated playback of an auto-connected type take
        /// over. A locked playback still wins.
        /// </summary>
        [MenuAction("PlaybackActivated", typeof(ItemHandleHandler))]
        public void PlaybackActivated(Handle handle)
        {
            if (AutoConnectChases && handle is ChaseHandle)
            {
                UserConnectedPlayback = null;
            }

            if (AutoConnectLists && handle is CueListHandle)
            {
                UserConnectedPlayback = null;
            }

            AddPlaybackAtHeadOfStack(handle);
        }

        /// <summary>
        /// Non-playback handles are ignored. Remove then Add moves an existing entry to the end
        /// rather than duplicating it. Selection is rerun outside the lock.
        /// </summary>
        private void AddPlaybackAtHeadOfStack(Handle handle)
        {
            if (handle is PlaybackHandle)
            {
                lock (playbackStackLock)
                {
                    ActivePlaybackStack.Remove(handle);
                    ActivePlaybackStack.Add(handle);
                }
                OnActivePlaybackChanged();
            }
        }

        [MenuAction("PlaybackDeactivated", typeof(ItemHandleHandler))]
        public void PlaybackDeactivated(Handle handle)
        {
        }

        [MenuAction("Connect", typeof(ItemHandleHandler))]
        [System.Obsolete("Use ConnectedHandle.Connect instead")]
        public void Connect(Handle handle)
        {
            // Non-stepped handles are ignored here.
            if (handle is SteppedPlaybackHandle steppedHandle)
            {
                ConnectedHandleCtrl.ConnectHandle(steppedHandle);
            }
        }

        [MenuAction("Disconnect", typeof(VoidHandler))]
        [System.Obsolete("Use ConnectedHandle.Disconnect instead")]
        public void Disconnect()
        {
            ConnectedHandleCtrl.DisconnectCurrentHandle();
        }

        /// <summary>
        /// Locks whatever is connected now. If that is null or not stepped, IsLocked ends up false
        /// and nothing is locked.
        /// </summary>
        [MenuAction("Lock", typeof(VoidHandler))]
        public void LockConnectedPlayback()
        {
            LockedPlayback = ConnectedHandle;
            OnActivePlaybackChanged();
        }

        /// <summary>
        /// After unlocking, selection falls back to the user choice or the recency list.
        /// </summary>
        [MenuAction("Unlock", typeof(VoidHandler))]
        public void UnlockConnectedPlayback()
        {
            LockedPlayback = null;
            OnActivePlaybackChanged();
        }
    }
}
