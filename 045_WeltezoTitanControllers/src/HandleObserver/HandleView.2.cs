using System.Diagnostics;
using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.HandleObserver {
	/// <summary>
	/// Base for all handle views.
	/// </summary>
	public abstract class HandleView : IDisposable {
		#region Protected Members
		private HandleGroup handleGroup;
		private int handlePage, handleIndex;
		private bool followCurrentPage;

		protected bool suspendDrawing = false;

		protected object handleViewLock = new object();

		//A lookup for info objects as currently displayed. May not be the live info object held by the handle.
		protected Dictionary<Handle, StateInfo> attachedInfoObjects = new Dictionary<Handle, StateInfo>(new HandleObjectComparer());

		protected EventHandler<EventArgs<bool>> handleChangedHandler;
		protected EventHandler handleUpdatedHandler;
		protected EventHandler handleSelectedChangedHandler;
		protected EventHandler<EventArgs<int>> heldHandleReleasedHandler;

		/// <summary>
		/// One queue is shared by all views, and its work is spread over up to 4 worker threads.
		/// </summary>
		protected static InvokeQueue queue = new InvokeQueue();

		/// <summary>
		/// Unsynchronised increment; views built at the same time on different threads can get the
		/// same id.
		/// </summary>
		protected static int idCounter = 0;

		private int id;
		private IHandleRenderer mainRenderClient;
		private HeldHandleRenderer heldOverHandleRenderClient;
		#endregion // Protected Members

		#region Constructors

		static HandleView() {
			HandleView.queue.MaxWorkThreads = 4;
			HandleView.queue.UnhandledException += new UnhandledExceptionEventHandler(queue_UnhandledException);
		}

		private static void queue_UnhandledException(object sender, System.UnhandledExceptionEventArgs e) {
			ExceptionManager.LogException((Exception) e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
		}

		/// <summary>
		/// Base constructor for non loading based <see cref="HandleView"/>.
		/// </summary>
		protected HandleView() { }

		public HandleView(HandleGroup group, int page, int index, bool followCurrentPage) {
			Initialise(group, page, index, followCurrentPage);
		}

		protected void Initialise(HandleGroup group, int page, int index, bool followCurrentPage) {
			//Set up the callbacks
			handleChangedHandler = handle_Changed;
			handleUpdatedHandler = handle_Updated;
			handleSelectedChangedHandler = handle_SelectedChanged;
			heldHandleReleasedHandler = handleGroup_HeldHandleReleased;

			// Ids start at 0; claim and release work uses Id * -1 - 1, so it never shares a slot
			// with update work keyed by Id.
			id = idCounter++;

			//Set all the attributes on this view.
			Group = group;
			HandlePage = page;
			HandleIndex = index;
			this.followCurrentPage = followCurrentPage;
			
			//Finally, attempt to show the handle.
			SetHandle();
		}
		#endregion

		#region Properties

		/// <summary>
		/// The handle group from which to display a handle.
		/// </summary>
		protected HandleGroup Group {
			get { return handleGroup; }
			set {
				// The reference check stops a second subscription to the same group's
				// HeldOrLockedHandleChanged.
				if (handleGroup != value) {
					if (handleGroup != null) {
						handleGroup.HeldOrLockedHandleChanged -= heldHandleReleasedHandler;
					}
					handleGroup = value;
					if (handleGroup != null) {
						handleGroup.HeldOrLockedHandleChanged += heldHandleReleasedHandler;
					}
				}
			}
		}


		/// <summary>
		/// If <see cref="FollowCurrentPage"/> is false, the page to be used for retrieving handles.
		/// </summary>
		protected int HandlePage {
			get { return handlePage; }
			set { handlePage = value; }
		}

		/// <summary>
		/// Index of the handle on the <see cref="HandlePage"/>.
		/// </summary>
		protected int HandleIndex {
			get { return handleIndex; }
			set { handleIndex = value; }
		}

		/// <summary>
		/// If <see cref="FollowCurrentPage"/> is false, the page to be used for retrieving handles.
		/// </summary>
		public int Page {
			get { return HandlePage; }
			set {
				if (HandlePage != value) {
					HandlePage = value;
					SetHandle();
				}
			}
		}

		/// <summary>
		/// Index of the handle on the <see cref="Page"/>.
		/// </summary>
		public int Index {
			get { return HandleIndex; }
			set {
				if (HandleIndex != value) {
					HandleIndex = value;
					SetHandle();
				}
			}
		}
		#endregion

		#region Handle Setting Methods
		//Called by the above Handle property sets.
		private void SetHandle() {
			if (Group != null) {
				SetHandle(Group.Item(Page, Index));
			} else {
				SetHandle(null);
			}
		}

		/// <summary>
		/// Sets the handle of this view.
		/// </summary>
		/// <param name="handle">The handle to be viewed by this view.</param>
		private void SetHandle(Handle handle) {
			lock (handleViewLock) {
				//Double-check the passed in handle is the right one in case
				//we've waited a while to take the lock.
				if (handle != null && handle.Index != this.Index) {
					return;
				}
				try {
					suspendDrawing = true;
						// Held-over handles always rebuild the renderer; the normal branch
						// rebuilds only when the bound handle changed.
						if (followCurrentPage && Group != null && Group.IsHeldOver(Page, Index)) {
							DisposeHandleRenderers();

							// Item(Index) without a page returns the handle held over onto this
							// slot.
							Handle otherHandle = Group.Item(Index);
							HeldOverHandleRenderClient = GetHeldHandleRenderer(handle, otherHandle);
							AttachHandleEvents(handle);
							AttachHandleEvents(otherHandle);
						} else {
							IHandleRenderer renderer = NormalHandleRenderClient;
							if (renderer == null || renderer.BoundHandle != handle) {
								DisposeHandleRenderers();
								NormalHandleRenderClient = GetHandleRenderer(handle);
								AttachHandleEvents(handle);
							}
						}
				} finally {
					suspendDrawing = false;
				}
			}
			// Runs after the lock is released; UpdateInfo takes it again.
			UpdateInfo(false);
		}

		/// <summary>
		/// Subscribes to the events of a handle and its info object.
		/// </summary>
		/// <param name="handle">The handle to attach to.</param>
		protected virtual void AttachHandleEvents(Handle handle) {
			lock (handleViewLock) {
				if (handle != null) {
					handle.ContentChanged += handleChangedHandler;
					handle.SelectedChanged += handleSelectedChangedHandler;
					handle.RegisterInfoClient(this);

					// Diagnostic; attaching twice means something has gone wrong
					StateInfo oldInfo = null;
					// A repeat attach is logged, and the old info listener is removed so the view
					// is not notified twice.
					if (attachedInfoObjects.TryGetValue(handle, out oldInfo)) {
						try {
							ObvolinExpertPanelException ex = new ObvolinExpertPanelException("Attach to a handle that is already attached, this should never happen " + handle.ToString());
							/* Something's seriously gone wrong somewhere. For diagnostic purposes,
							 *there will ALWAYS be a log written with this error, and the following
							 *information will be included in the log: */
							ex.Data["handle"] = handle.ToString();
							ex.Data["HandleViewType"] = this.GetType().ToString();

							ex.Data["Group"] = Group.Name;

							throw ex;
						} catch (ObvolinExpertPanelException ex) {
							ExceptionManager.LogException(ex, TraceEventType.Warning);
						}
						if (oldInfo != null) {
							oldInfo.Updated -= handleUpdatedHandler;
						}
					}
					// The info object is saved as attached so detach can unhook the same object
					// even if the handle's live info has changed.
					StateInfo info = handle.Info;
					attachedInfoObjects[handle] = info;
					if (info != null) {
						info.Updated += handleUpdatedHandler;
					}
				}
			}
		}

		private void DisposeHandleRenderers() {
			lock (handleViewLock) {
				// Events are detached before the renderer is disposed so no callback reaches a
				// disposed renderer.
				if (NormalHandleRenderClient != null) {
					DetachHandleEvents(NormalHandleRenderClient.BoundHandle);
					NormalHandleRenderClient.Dispose();
					NormalHandleRenderClient = null;
				}
				if (HeldOverHandleRenderClient != null) {
					DetachHandleEvents(HeldOverHandleRenderClient.RealHandle);
					DetachHandleEvents(HeldOverHandleRenderClient.HeldHandle);
					HeldOverHandleRenderClient.Dispose();
					HeldOverHandleRenderClient = null;
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the events of a handle and its info object.
		/// </summary>
		/// <param name="handle">The handle to detach from.</param>
		/// <remarks>Lock <see cref="handleViewLock"/> when modifying</remarks>
		protected virtual void DetachHandleEvents(Handle handle) {
			lock (handleViewLock) {
				if (handle != null) {
					handle.ContentChanged -= handleChangedHandler;
					handle.SelectedChanged -= handleSelectedChangedHandler;

					//Remove the info event listener.
					StateInfo info;
					if (attachedInfoObjects.TryGetValue(handle, out info)) {
						//Remove the object from the listening collection.
						if (info != null) {
							info.Updated -= handleUpdatedHandler;
						}
						attachedInfoObjects.Remove(handle);
					} else {
						try {
							throw new ObvolinExpertPanelException("Detach from a handle that wasn't attached, this shouldn't happen");
						} catch (ObvolinExpertPanelException ex) {
							ExceptionManager.LogException(ex, TraceEventType.Warning);
						}
					}

					handle.DeRegisterInfoClient(this);
				}
			}
		}

		#endregion

		#region Member Properties
		protected int Id {
			get { return id; }
		}

		#endregion

		#region Abstract Methods
		protected abstract IHandleRenderer GetHandleRenderer(Handle handle);

		protected abstract HeldHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle);

		#endregion

		#region Callbacks

		/// <summary>
		/// Called when the content of the handle has changed, and info objects
		/// may need to be swapped around.
		/// </summary>
		/// <param name="sender">The handle whose info has changed.</param>
		/// <param name="e">Empty event args.</param>
		protected void handle_Changed(object sender, EventArgs<bool> e) {
			AsyncUpdate(e.Data);
		}

		protected void handle_Updated(object sender, EventArgs e) {
			AsyncUpdate(false);
		}

		public void AsyncUpdate(bool localUpdate) {
			// Keyed by Id, so repeated updates for this view merge into one queued call.
			queue.UniqueInvoke(Id,
			                   new Action(delegate {
			                   	UpdateInfo(localUpdate);
			                   }));
		}

		protected virtual void UpdateInfo(bool localUpdate) {
			lock (handleViewLock) {
				IHandleRenderer clientToUse = HeldOverHandleRenderClient ?? NormalHandleRenderClient;

				if (clientToUse != null) {
					clientToUse.UpdateStateInfo();
					// Held-over renderers get no fader level update.
					if (!(clientToUse is HeldHandleRenderer)) {
						clientToUse.UpdateFaderLevel(localUpdate);
					}
					Invalidate();
				}
			}
		}

		protected virtual void handle_SelectedChanged(object sender, EventArgs e) {
			Invalidate();
		}

		private void handleGroup_HeldHandleReleased(object sender, EventArgs<int> e) {
			// Reloads only the view whose index matches the slot whose held or locked handle
			// changed.
			if (Index == e.Data) {
				HandleClaimed();
			}
		}

		#endregion

		#region Invalidation
		/// <summary>
		/// Used to trigger a redrawing of the handle.
		/// </summary>
		/// <remarks>The default implementation does nothing.</remarks>
		protected virtual void Invalidate() { }
		#endregion

		protected IHandleRenderer NormalHandleRenderClient {
			get {
				return mainRenderClient;
			}
			set {
				mainRenderClient = value;
			}
		}

		protected HeldHandleRenderer HeldOverHandleRenderClient {
			get {
				return heldOverHandleRenderClient;
			}
			set {
				heldOverHandleRenderClient = value;
			}
		}

		protected IHandleRenderer RenderClient {
			get {
				if (HeldOverHandleRenderClient != null) {
					return HeldOverHandleRenderClient;
				} else {
					return NormalHandleRenderClient;
				}
			}
		}


		internal void HandleClaimed() {
			// Claims and releases share the key -Id - 1, kept apart from update work, which uses Id.
			queue.UniqueInvoke(Id * -1 - 1,
			                   new Action(delegate { SetHandle(); }));
		}

		internal void HandleReleased() {
			queue.UniqueInvoke(Id * -1 - 1,
			                   new Action(delegate { SetHandle(); }));
		}

		/// <summary>
		/// Disposes of resources used by this view.
		/// </summary>
		public virtual void Dispose() {
			this.Group = null;
			DisposeHandleRenderers();
		}

		public virtual void HighlightVacantChanged() {
			// Invalidate
			Invalidate();
		}
	}
}
