/*
 * Decides which cue list or chase is "connected", meaning the one that the cue list and chase
 * sub-controllers drive and that the wheel view shows. Menu actions (Connect, Disconnect, Lock,
 * Unlock, PlaybackActivated) update a user choice, a lock and a most-recent-last stack of
 * activated playbacks, and then call OnActivePlaybackChanged. That method picks a handle by
 * priority and assigns ConnectedHandle. A change of that handle connects one sub-controller,
 * disconnects the other, updates PlaybackType and raises ConnectedHandleChanged. Access to the
 * stack is guarded by playbackStackLock.
 */
namespace Weltezo.Titan.Controllers {
	using System;
	using System.Collections.Generic;
	
	using Weltezo.Menus;
	using Weltezo.Menus.Argument;
	using Weltezo.Menus.Property;
	using Weltezo.Titan.Controllers;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Handles.Custom;
	using Weltezo.Titan.Controllers.Settings;
	using Weltezo.Titan.Controllers.Info;
	
	[MenuProvider("ConnectedPlayback")]
	public class ConnectedPlaybackController : Controller {
		private ChaseController chaseController = null;
		private CueListController cuelistController = null;
		
		protected ChaseController Chases {
			get {
				return this.chaseController;
			}
			set {
				this.chaseController = value;
			}
		}
		
		protected CueListController Cuelists {
			get {
				return this.cuelistController;
			}
			set {
				this.cuelistController = value;
			}
		}
		
		[MenuPropertyConverter("IsConnected")]
		private readonly IsConnectedConverter IsConnectedMenuConverter =
			new IsConnectedConverter();
		
		public ConnectedPlaybackController(ChaseController chaseController,
		                                   CueListController cuelistController) {
			// Both sub-controllers are stored before Reset, and the stack and its lock come from
			// field initializers, so Reset can lock and clear safely here.
			this.cuelistController = cuelistController;
			this.chaseController = chaseController;
			RegisterInterfaces();
			Reset();
		}
		
		#region Settings
		public override void RegisterInterfaces() {
			this.Provider.RegisterProvider(this);
			this.Provider.RegisterEvent("ConnectedPlayback.PlaybackConnected");
		}
		
		protected override void RefreshProperties() {
			this.ConnectedPlaybackType = WheelController.WheelViews.None;
		}
		
		/// <summary>
		/// Clears only the view type and the stack; the user choice and the lock are left as they
		/// are.
		/// </summary>
		public override void Reset() {
			this.RefreshProperties();
			lock(this.playbackStackLock) {
				this.ActivePlaybackStack.Clear();
			}
		}
		
		public override string XmlNodeName {
			get {
				return "connectedPlaybackController";
			}
		}
		#endregion
		
		#region Operations
		private List<Handle> activePlaybacks  = new List<Handle>();
		private object playbackStackLock = new object();
		public List<Handle> ActivePlaybackStack {
			get {
				return this.activePlaybacks;
			}
			set {
				this.activePlaybacks = value;
			}
		}
		
		private Handle userHandle = null;
		public Handle UserConnectedPlayback {
			get {
				return this.userHandle;
			}
			set {
				this.userHandle = value;
			}
		}
		
		private Handle lockedHandle = null;
		public Handle LockedPlayback {
			get {
				return this.lockedHandle;
			}
			set {
				this.lockedHandle = value;
				// IsLocked follows the handle's type, so assigning null or a handle that is not a
				// SteppedPlaybackHandle also unlocks.
				this.IsLocked = this.lockedHandle is SteppedPlaybackHandle;
			}
		}
		
		[MenuProperty("IsLocked", false)]
		private readonly MenuProperty<bool> connectedPlaybackLocked =
			new MenuProperty<bool>(false);
		
		public bool IsLocked {
			get {
				return this.connectedPlaybackLocked.Value;
			}
			set {
				this.connectedPlaybackLocked.Value = value;
			}
		}
		
		private Handle connectedHandle;
		public Handle ConnectedHandle {
			get {
				return this.connectedHandle;
			}
			set {
				// Reassigning the same handle does nothing, so the sub-controllers are not
				// reconnected and no event is raised.
				if(this.connectedHandle != value) {
					this.connectedHandle = value;
					this.OnConnectedHandleChanged();
				}
			}
		}
		
		public event EventHandler ConnectedHandleChanged;
		
		public AutoConnectPlaybacks AutoConnect {
			get {
				return (AutoConnectPlaybacks) this.Provider.
					GetPropertyValue("UserSettings.AutoConnect");
			}
		}
		
		/// <summary>
		/// AutoConnect is read from the provider on every call, so a change to the user setting
		/// takes effect on the next selection.
		/// </summary>
		public bool AutoConnectLists {
			get {
				return (this.AutoConnect & AutoConnectPlaybacks.CueLists) != 0;
			}
		}
		
		public bool AutoConnectChases {
			get {
				return (this.AutoConnect & AutoConnectPlaybacks.Chases) != 0;
			}
		}
		
		public AutoConnectPlaybacks AutoViewOnConnect {
			get {
				return (AutoConnectPlaybacks) this.Provider.
					GetPropertyValue("UserSettings.AutoViewOnConnect");
			}
		}
		
		[MenuProperty("PlaybackType", false)]
		private readonly MenuProperty<WheelController.WheelViews> connectedPlaybackType =
			new MenuProperty<WheelController.WheelViews>(WheelController.WheelViews.None);
		
		public WheelController.WheelViews ConnectedPlaybackType {
			get {
				return this.connectedPlaybackType.Value;
			}
			set {
				this.connectedPlaybackType.Value = value;
			}
		}
		
		[MenuAction("Refresh", typeof(VoidHandler))]
		public void OnActivePlaybackChanged() {
			// If the playback is locked don't change the selected playback
			if(this.LockedPlayback is SteppedPlaybackHandle) {
				this.ConnectedHandle = this.LockedPlayback;
				return;
			}
			
			// Otherwise if there is a playback specified by the user then
			// connect that. User Choice overrides master action always.
			if(this.UserConnectedPlayback is SteppedPlaybackHandle) {
				this.ConnectedHandle = this.UserConnectedPlayback;
				return;
			}
			
			// Stays null when a master is connected or no stacked playback is eligible, which
			// disconnects both sub-controllers.
			Handle tempHandle = null;
			
			if(!this.Provider.GetPropertyBoolean("Masters.IsMasterConnected")) {
				
				lock(this.playbackStackLock) {
					// Scans from the end, where the newest activation sits. For example, with
					// stack [ChaseA, ListB] and only the Chases flag set, ListB is skipped and
					// ChaseA is chosen.
					for(int index = this.ActivePlaybackStack.Count - 1;
					    index >= 0; index--) {
						Handle handle = this.ActivePlaybackStack[index];
						
						if((handle is CueListHandle) && this.AutoConnectLists) {
							tempHandle = handle;
							break;
						} else if((handle is ChaseHandle) &&
						          this.AutoConnectChases) {
							tempHandle = handle;
							break;
						}
					}
				}
			}
			
			this.ConnectedHandle = tempHandle;
		}
		
		private void OnConnectedHandleChanged() {
			if(this.ConnectedHandle is CueListHandle) {
				this.Cuelists.ConnectPlayback(this.ConnectedHandle);
				this.Chases.DisconnectPlayback();
				this.ConnectedPlaybackType =
					WheelController.WheelViews.CueList;
				// The view-on-connect event is requested only when the AutoViewOnConnect flags
				// include this playback's type.
				if((this.AutoViewOnConnect & AutoConnectPlaybacks.CueLists) != 0) {
					this.Provider.BeginFireEvent(
						"ConnectedPlayback.PlaybackConnected",
						new ActionParameter("playbackHandle",
						                    this.ConnectedHandle));
				}
			} else if(this.ConnectedHandle is ChaseHandle) {
				this.Cuelists.DisconnectPlayback();
				this.Chases.ConnectPlayback(this.ConnectedHandle);
				this.ConnectedPlaybackType =
					WheelController.WheelViews.Chase;
				if((this.AutoViewOnConnect & AutoConnectPlaybacks.Chases) != 0) {
					this.Provider.BeginFireEvent(
						"ConnectedPlayback.PlaybackConnected",
						new ActionParameter("playbackHandle",
						                    this.ConnectedHandle));
				}
			} else {
				this.Cuelists.DisconnectPlayback();
				this.Chases.DisconnectPlayback();
				this.ConnectedPlaybackType =
					WheelController.WheelViews.None;
			}
			
			// Raised on every change, including a change to null, after the sub-controllers and
			// view type are updated.
			if(this.ConnectedHandleChanged != null) {
				this.ConnectedHandleChanged(this, EventArgs.Empty);
			}
		}
		
		[MenuAction("PlaybackActivated", typeof(ItemHandleHandler))]
		public void PlaybackActivated(Handle handle) {
			// Dropping the user choice for an auto-connectable type lets the newly activated
			// playback win in OnActivePlaybackChanged.
			if( this.AutoConnectChases && (handle is ChaseHandle) ) {
				this.UserConnectedPlayback = null;
			}
			if( this.AutoConnectLists && (handle is CueListHandle) ) {
				this.UserConnectedPlayback = null;
			}
			AddPlaybackAtHeadOfStack(handle);
		}
		
		private void AddPlaybackAtHeadOfStack(Handle handle) {
			if(handle is PlaybackHandle) {
				lock(this.playbackStackLock) {
					// Remove then Add moves an existing entry to the end, so each handle appears
					// at most once and the newest is last.
					this.ActivePlaybackStack.Remove(handle);
					this.ActivePlaybackStack.Add(handle);
				}
				this.OnActivePlaybackChanged();
			}
		}
		
		[MenuAction("PlaybackDeactivated", typeof(ItemHandleHandler))]
		public void PlaybackDeactivated(Handle handle) {
		}
		
		[MenuAction("Connect", typeof(ItemHandleHandler))]
		public void Connect(Handle handle) {
			this.UserConnectedPlayback = handle;
			// While locked, connecting moves the lock to the new handle. A handle that is not
			// stepped therefore ends the lock.
			if(this.IsLocked) {
				this.LockedPlayback = handle;
			}
			
			AddPlaybackAtHeadOfStack(handle);
		}
		
		[MenuAction("Disconnect", typeof(VoidHandler))]
		public void Disconnect() {
			this.UserConnectedPlayback = null;
			this.LockedPlayback = null;
			lock(this.playbackStackLock) {
				this.ActivePlaybackStack.Clear();
			}
			
			this.OnActivePlaybackChanged();
		}
		
		[MenuAction("Lock", typeof(VoidHandler))]
		public void LockConnectedPlayback() {
			// If nothing is connected, or the connected handle is not stepped, this leaves
			// IsLocked false.
			this.LockedPlayback = this.ConnectedHandle;
			this.OnActivePlaybackChanged();
		}
		
		[MenuAction("Unlock", typeof(VoidHandler))]
		public void UnlockConnectedPlayback() {
			this.LockedPlayback = null;
			this.OnActivePlaybackChanged();
		}
		
		#endregion
	}
}
