/*
 * Binds one on-screen slot to the Handle at a group, page and index, and keeps its renderer
 * current. SetHandle picks the handle and builds a normal renderer. When the slot follows the
 * current page and is held over, it builds a held renderer spanning two handles instead, then
 * subscribes to their content, selection and info events. Those events, along with claim and
 * release notices, go onto one static InvokeQueue shared by all views, keyed by Id for updates and
 * by -Id for rebinds. Subclasses supply the renderers and redraw in Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.HandleObserver
{
    public abstract class HandleView : IDisposable
    {
        private HandleGroup handleGroup;
        private int handlePage;
        private int handleIndex;
        private bool followCurrentPage;
        /// <summary>
        /// Set while SetHandle swaps renderers and cleared in a finally block, so it is reset even
        /// if building a renderer throws.
        /// </summary>
        protected bool suspendDrawing = false;
        /// <summary>
        /// These four delegates are created once in Initialise and reused for every subscribe and
        /// unsubscribe.
        /// </summary>
        protected EventHandler<Handles.EventArgs<AcwClientId>> handleChangedHandler;
        protected EventHandler handleUpdatedHandler;
        protected EventHandler handleSelectedChangedHandler;
        protected EventHandler<Handles.EventArgs<Int32>> heldHandleReleasedHandler;

        // Static queue, so we only have a few updates progressing in parallel.
        protected static InvokeQueue queue = new InvokeQueue();
        /// <summary>
        /// Next id to hand out. It starts at 1, so every Id is positive and its negation, used as
        /// the rebind key, never equals any view's update key: ids 1 and 2 give keys 1, -1, 2 and
        /// -2.
        /// </summary>
        protected static int idCounter = 1;

        private int id;
        /// <summary>
        /// SetHandle leaves at most one of the two renderers set, because each rebuild disposes
        /// both first.
        /// </summary>
        private IHandleRenderer mainRenderClient;
        private IHandleRenderer heldOverHandleRenderClient;

        /// <summary>
        /// Builds the renderer for a single handle, which may be null when the group has no handle
        /// at this slot.
        /// </summary>
        protected abstract IHandleRenderer GetHandleRenderer(Handle handle);
        protected abstract IHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle);

        protected HandleGroup Group
        {
            get
            {
                return handleGroup;
            }
            // Moves the HeldOrLockedHandleChanged subscription when the group changes. Before the
            // handler exists, += adds nothing, which is why Initialise creates the delegates
            // before assigning Group.
            set
            {
                if (handleGroup != value)
                {
                    // Detach from old handleGroup
                    if (handleGroup != null)
                    {
                        handleGroup.HeldOrLockedHandleChanged -= heldHandleReleasedHandler;
                    }

                    // Save new handleGroup
                    handleGroup = value;


                    // Attach to new handleGroup
                    if (handleGroup != null)
                    {
                        handleGroup.HeldOrLockedHandleChanged += heldHandleReleasedHandler;
                    }
                }
            }
        }
        protected int HandlePage
        {
            get
            {
                return handlePage;
            }
            // HandlePage and HandleIndex only rebuild Location; the public Page and Index setters
            // also rebind the handle.
            set
            {
                if (handlePage != value)
                {
                    handlePage = value;

                    if (Group != null)
                    {
                        Location = new AcwHandleLocation(Group.Name, HandlePage, HandleIndex);
                    }
                }
            }
        }

        protected int HandleIndex
        {
            get
            {
                return handleIndex;
            }
            set
            {
                if (handleIndex != value)
                {
                    handleIndex = value;

                    if (Group != null)
                    {
                        Location = new AcwHandleLocation(Group.Name, HandlePage, HandleIndex);
                    }
                }
            }
        }

        public int Page
        {
            get
            {
                return HandlePage;
            }
            set
            {
                // An unchanged value skips the rebind, so HandleGroupView can push its page to
                // every view on each assignment without extra work.
                if (HandlePage != value)
                {
                    HandlePage = value;
                    SetHandle();
                }
            }
        }

        public int Index
        {
            get
            {
                return HandleIndex;
            }
            set
            {
                if (HandleIndex != value)
                {
                    HandleIndex = value;
                    SetHandle();
                }
            }
        }

        public AcwHandleLocation Location { get; protected set; }

        /// <summary>
        /// Holds whatever SetHandle was given, including null. In the held-over case it is the
        /// page's handle, not the one from Group.Item(Index).
        /// </summary>
        protected Handle CurrentHandle { get; set; }

        // Lock for the attached handle.
        protected object handleViewLock = new object();

        // Info objects per handle.
        protected Dictionary<Handle, StateInfo> attachedInfoObjects = new Dictionary<Handle, StateInfo>(new HandleObjectComparer());

        /// <summary>
        /// Leaves the view unbound and without handlers; Initialise does the setup.
        /// </summary>
        protected HandleView()
        { }

        public HandleView(HandleGroup group, int page, int index, bool followCurrentPage)
        {
            Initialise(group, page, index, followCurrentPage);
        }

        /// <summary>
        /// One queue for all views, with at most four worker threads; exceptions thrown by queued
        /// work are logged as critical.
        /// </summary>
        static HandleView()
        {
            queue.MaxWorkThreads = 4;
            queue.UnhandledException += queue_UnhandledException;
        }

        static void queue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception) e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }
        #region Object Creation

        protected void Initialise(HandleGroup group, int page, int index, bool followCurrentPage)
        {
            // Lets create our code delegates once, rather than each time we need them
            handleChangedHandler = handle_Changed;
            handleUpdatedHandler = handle_Updated;
            handleSelectedChangedHandler = handle_SelectedChanged;
            heldHandleReleasedHandler = handleGroup_HeldHandleReleased;

            // Unique ID for tracking
            id = idCounter++;

            Group = group;
            HandlePage = page;
            HandleIndex = index;
            // Location is set explicitly because the setters only rebuild it on a change. For page
            // 0 and index 0 both values match the field defaults, so neither setter would create
            // it.
            Location = new AcwHandleLocation(group.Name, page, index);
            this.followCurrentPage = followCurrentPage;
            // The first bind also triggers the initial UpdateInfo.
            SetHandle();
        }
        #endregion

        #region Handle Attachment

        /// <summary>
        /// Looks up the handle for this page and index and rebinds; with no group the view binds to
        /// null.
        /// </summary>
        private void SetHandle()
        {
            if (Group != null)
            {
                Handle handle = Group.Item(Page, Index, false);
                SetHandle(handle);
            }
            else
            {
                SetHandle(null);
            }
        }

        private void SetHandle(Handle handle)
        {
            bool handleChanged = false;

            lock (handleViewLock)
            {
                // A handle whose footprint does not include this Index is ignored entirely: the
                // binding and renderers stay as they are and no update follows. A null handle
                // passes this check and gets a renderer built for null.
                if ((handle != null) && !handle.HandleFootprintIndices.Contains(Index))
                {
                    return;
                }

                try
                {
                    suspendDrawing = true;

                    CurrentHandle = handle;
                    // A held-over slot is always rebuilt. The slot's own handle and
                    // Group.Item(Index) both go to GetHeldHandleRenderer, and events are attached
                    // to both through AllHandles; handleChanged stays false on this path.
                    if (followCurrentPage && Group != null && Group.IsHeldOver(Page, Index))
                    {
                        DisposeHandleRenderers();

                        var realHandle = Group.Item(Index);

                        // Show a preview of the contents of the clicked on handle
                        HeldOverHandleRenderClient = GetHeldHandleRenderer(handle, realHandle);

                        AttachHandleEvents(HeldOverHandleRenderClient.AllHandles);
                    }
                    else
                    {
                        // A normal renderer is rebuilt only when none exists or it is bound to a
                        // different handle instance, and only then does handleChanged force the
                        // fader update in UpdateInfo.
                        if ((NormalHandleRenderClient == null) ||
                            (ReferenceEquals(NormalHandleRenderClient.BoundHandle, handle) == false))
                        {
                            handleChanged = true;

                            DisposeHandleRenderers();

                            // Simple clean copy look at the handles
                            NormalHandleRenderClient = GetHandleRenderer(handle);

                            AttachHandleEvents(handle);
                        }
                    }
                }
                finally
                {
                    suspendDrawing = false;
                }
            }

            // Runs after the lock is released and takes it again itself; it runs even when nothing
            // was rebuilt.
            UpdateInfo(AcwClientId.Empty, handleChanged);
        }

        protected void AttachHandleEvents(IEnumerable<Handle> handleSet)
        {
            foreach (Handle handle in handleSet)
            {
                AttachHandleEvents(handle);
            }
        }

        protected virtual void AttachHandleEvents(Handle handle)
        {
            lock (handleViewLock)
            {
                if (handle != null)
                {
                    // Records handle.Info so that DetachHandleEvents unsubscribes from this same
                    // StateInfo even if the handle's Info changes later.
                    handle.ContentChanged += handleChangedHandler;
                    handle.SelectedChanged += handleSelectedChangedHandler;
                    handle.RegisterInfoClient(this);

                    StateInfo oldInfo = null;

                    // A second attach to the same handle is logged as a warning. The exception is
                    // thrown and caught here, so the caller continues. The old info subscriptions
                    // are removed before the current Info is hooked.
                    if (attachedInfoObjects.TryGetValue(handle, out oldInfo))
                    {
                        try
                        {
                            throw new ObvolinExpertPanelException("Attach to a handle that is already attached, this should never happen " + handle)
                            {
                                Data =
                                {
                                    {"handle", handle.ToString()},
                                    {"HandleViewType", GetType().ToString()},
                                    {"Group", Group.Name},
                                }
                            };
                        }
                        catch (ObvolinExpertPanelException exception)
                        {
                            ExceptionManager.LogException(exception,System.Diagnostics.TraceEventType.Warning);
                        }

                        if (oldInfo != null)
                        {
                            oldInfo.Updated -= handleUpdatedHandler;
                            if (handle is TimelineHandle)
                            {
                                var cTimelineInfo = oldInfo as TimelineStateInfo;
                                cTimelineInfo.TimerUpdated -= HandleView_TimerUpdated;
                            }
                        }
                    }

                    oldInfo = handle.Info;
                    attachedInfoObjects[handle] = oldInfo;

                    if (oldInfo != null)
                    {
                        oldInfo.Updated += handleUpdatedHandler;
                        // Timeline handles carry a TimelineStateInfo whose TimerUpdated is routed
                        // to handle_Changed.
                        if (handle is TimelineHandle)
                        {
                            var cTimelineInfo = oldInfo as TimelineStateInfo;
                            cTimelineInfo.TimerUpdated += HandleView_TimerUpdated;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats a timer tick as a content change with an empty origin client id.
        /// </summary>
        private void HandleView_TimerUpdated(object sender, Handles.EventArgs<bool> e)
        {
            handle_Changed(sender, new Handles.EventArgs<AcwClientId>(AcwClientId.Empty));
        }

        private void DisposeHandleRenderers()
        {
            lock (handleViewLock)
            {
                // The normal renderer detaches from its one BoundHandle and the held renderer from
                // both handles in AllHandles. Each is disposed and cleared, so RenderClient then
                // returns null.
                if (NormalHandleRenderClient != null)
                {
                    DetachHandleEvents(NormalHandleRenderClient.BoundHandle);
                    NormalHandleRenderClient.Dispose();
                    NormalHandleRenderClient = null;
                }

                if (HeldOverHandleRenderClient != null)
                {
                    DetachHandleEvents(HeldOverHandleRenderClient.AllHandles);

                    HeldOverHandleRenderClient.Dispose();
                    HeldOverHandleRenderClient = null;
                }
            }
        }

        protected void DetachHandleEvents(IEnumerable<Handle> handleSet)
        {
            foreach (Handle handle in handleSet)
            {
                DetachHandleEvents(handle);
            }
        }

        protected virtual void DetachHandleEvents(Handle handle)
        {
            lock (handleViewLock)
            {
                if (handle != null)
                {
                    handle.ContentChanged -= handleChangedHandler;
                    handle.SelectedChanged -= handleSelectedChangedHandler;

                    StateInfo stateInfo = null;

                    // Unsubscribes from the StateInfo recorded at attach time, not from the
                    // handle's current Info. A handle that was never recorded is logged as a
                    // warning. The info client registration is removed in both cases.
                    if (attachedInfoObjects.TryGetValue(handle, out stateInfo))
                    {
                        if (stateInfo != null)
                        {
                            stateInfo.Updated -= handleUpdatedHandler;
                            var cTimelineInfo = stateInfo as TimelineStateInfo;
                            if (handle is TimelineHandle && cTimelineInfo != null)
                            {
                                cTimelineInfo.TimerUpdated -= HandleView_TimerUpdated;
                            }
                        }

                        attachedInfoObjects.Remove(handle);
                    }
                    else
                    {
                        try
                        {
                            throw new ObvolinExpertPanelException("Detach from a handle that wasn't attached, this shouldn't happen");
                        }
                        catch (ObvolinExpertPanelException exception)
                        {
                            ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Warning);
                        }
                    }

                    handle.DeRegisterInfoClient(this);
                }
            }
        }
        #endregion

        protected int Id
        {
            get
            {
                return id;
            }
        }

        #region EventHandlers

        // Lets do it asynchronously as the handle may have to update another handle
        // or multiple handles that have been configured on the same handle
        // this could lead to a deadlock
        protected void handle_Changed(object sender, Handles.EventArgs<AcwClientId> e)
        {
            AsyncUpdate(e.Data);
        }

        /// <summary>
        /// Info updates carry no origin client, so the empty id is passed.
        /// </summary>
        protected void handle_Updated(object sender, EventArgs e)
        {
            AsyncUpdate(AcwClientId.Empty);
        }

        /// <summary>
        /// Updates are queued under this view's Id, separate from the -Id key that HandleClaimed
        /// and HandleReleased use. forceChange is false here, unlike the update that directly
        /// follows a rebuilt renderer.
        /// </summary>
        public void AsyncUpdate(AcwClientId clientIdOfOrigin)
        {
            // Only perform the update once.
            queue.UniqueInvoke(Id, new Action(() => UpdateInfo(clientIdOfOrigin, false)));
        }

        protected virtual void UpdateInfo(AcwClientId clientIdOfOrigin, bool forceChange)
        {
            lock (handleViewLock)
            {
                // The held renderer takes precedence over the normal one; with neither set,
                // nothing is updated or redrawn.
                var renderClient = HeldOverHandleRenderClient ?? NormalHandleRenderClient;

                if (renderClient != null)
                {
                    renderClient.UpdateStateInfo();

                    if (renderClient is HeldHandleRenderer == false)
                    {
                        // No fader level for held handles.
                        renderClient.UpdateFaderLevels(clientIdOfOrigin, forceChange);
                    }

                    Invalidate();
                }
            }
        }

        protected virtual void handle_SelectedChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void handleGroup_HeldHandleReleased(object sender, Handles.EventArgs<Int32> e)
        {
            // e.Data is compared with this slot's Index only, not with its page.
            if (Index == e.Data)
            {
                // This might be the handle that is waiting for a released held handle.
                HandleClaimed();
            }
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to repaint.
        /// </summary>
        protected virtual void Invalidate()
        { }

        #endregion

        protected IHandleRenderer NormalHandleRenderClient
        {
            get
            {
                return mainRenderClient;
            }
            set
            {
                mainRenderClient = value;
            }
        }

        protected IHandleRenderer HeldOverHandleRenderClient
        {
            get
            {
                return heldOverHandleRenderClient;
            }
            set
            {
                heldOverHandleRenderClient = value;
            }
        }

        protected IHandleRenderer RenderClient
        {
            get
            {
                // Uses the same precedence as UpdateInfo, held renderer first.
                return HeldOverHandleRenderClient ?? NormalHandleRenderClient;
            }
        }

        internal void HandleClaimed()
        {
            // Claim and release queue the same rebind under -Id, because SetHandle re-reads the
            // group in either case.
            queue.UniqueInvoke(Id * -1, new Action(() => SetHandle()));
        }

        internal void HandleReleased()
        {
            queue.UniqueInvoke(Id * -1, new Action(() => SetHandle()));
        }

        public virtual void Dispose()
        {
            // Clearing Group removes the held-handle subscription, and disposing the renderers
            // detaches every handle and info subscription.
            Group = null;

            DisposeHandleRenderers();
        }

        public virtual void HighlightVacantChanged()
        {
            Invalidate();
        }
    }
}
