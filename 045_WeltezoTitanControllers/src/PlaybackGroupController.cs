/*
 * Keeps a local cache of playback group state mirrored from the remote Titan playback group
 * service, ties each group's Titan id to a handle, and exposes menu properties and actions for
 * building and editing groups. Connecting a session creates the service client and an event
 * subscription. Change events from the service refresh cached info, give newly seen groups an
 * unassigned handle, or drop deleted ones. Claims and releases of playback handles go through a
 * work queue that marks every group holding that playback stale and asks for a refresh. The
 * "current group" menu properties are rebuilt by FillCurrentPlaybackGroup after each change of the
 * current group, and edits in the playback selection editor are written straight back to that
 * group on the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.PlaybackGroups;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers {
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.PlaybackGroups.Events;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Titan.Controllers.Session;

    /// <summary>
    /// Serves the handle operations for PlaybackGroupHandle, because the constructor registers it
    /// with the handle controller for that type. Cached state is keyed by the group's integer Titan
    /// id.
    /// </summary>
    [MenuProvider("PlaybackGroups")]
    public class PlaybackGroupController :
        InfoController<int, PlaybackGroupStateInfo>,
        ITitanController,
        IDisposable,
        IHandleFunctionProvider {

        /// <summary>
        /// The only group that IsAllowedGroup accepts, and the group in which
        /// ClaimPlaybackGroupHandle takes the next free slot.
        /// </summary>
        public const string PlaybackGroupHandleGroupName = "PlaybackGroups";

        /// <summary>
        /// Changed only through Session, whose setter moves the Connected and Disconnected
        /// subscriptions from the old session to the new one.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// Null while no session is connected, so PlaybackGroups returns null then.
        /// SynchroniseHandlesWithTitan and the selection handler check for this before calling the
        /// service.
        /// </summary>
        private TitanClientAdaptor<IPlaybackGroups, INullInterface> playbackGroupsClient;
        /// <summary>
        /// Assign through PlaybackGroupEventsClient rather than this field, so that the
        /// PlaybackGroupChanged handler is detached from the old adaptor and attached to the new
        /// one.
        /// </summary>
        private TitanClientAdaptor<IPlaybackGroupEvents, INotifyPlaybackGroupEventsEvents> playbackGroupEventsClient;

        /// <summary>
        /// Raised with null event args when a group's info is filled for the first time, or when
        /// the service reports a group deleted.
        /// </summary>
        public EventHandler PlaybackGroupCountChanged;

        /// <summary>
        /// Holds the handle for each Titan id. Replacing it through TitanIdToHandleMap disposes the
        /// previous map.
        /// </summary>
        private TitanToHandleMap<PlaybackGroupHandle> titanIdToHandleMap;

        private HandleController Handles { get; set; }
        private PlaybackController Playbacks { get; set; }

        /// <summary>
        /// Runs the stale-marking jobs queued by handle claim and release events one at a time.
        /// WaitForAsync flushes it, and anything a job throws goes to workQueue_UnhandledException.
        /// </summary>
        private readonly InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// Handles must be assigned before the TitanToHandleMap is built, because the map is
        /// created from this.Handles.
        /// </summary>
        public PlaybackGroupController(HandleController handleController, PlaybackController playbackController, FixtureController fixtureController, FixtureSelectionController selectionController) : base(true) {
            this.RegisterInterfaces();
            this.Handles = handleController;
            this.Playbacks = playbackController;
            this.TitanIdToHandleMap = new TitanToHandleMap<PlaybackGroupHandle>(this.Handles);
            //Selection must be made first
            this.CurrentPlaybackGroupPlaybackSelection = new PlaybackGroupSelectionEditor("PlaybackGroups.Selection", fixtureController, this, this.Playbacks, selectionController.History);
            // Lets edits in the selection editor be pushed to the service for the current group as
            // soon as they happen.
            this.CurrentPlaybackGroupPlaybackSelection.SelectedPlaybacksChanged += this.CurrentPlaybackGroupPlaybackSelection_SelectedPlaybacksChanged;
            // Registers this controller with the handle controller against the PlaybackGroupHandle
            // type.
            handleController.RegisterHandleActionsController(typeof(PlaybackGroupHandle), this);
            // Every handle claim and release is forwarded. Handles that are not PlaybackHandle
            // become null through the cast and are then ignored by the queued job.
            this.Handles.HandleClaimed += this.Handles_HandleClaimed;
            this.Handles.HandleReleased += this.Handles_HandleReleased;

            this.workQueue.UnhandledException += this.workQueue_UnhandledException;
        }

        /// <summary>
        /// A queued job has no caller to rethrow to, so its exception is only logged, at Critical
        /// level.
        /// </summary>
        private void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }

        private void Handles_HandleClaimed(object sender, HandleEventArgs e) {
            this.UpdatePlaybackGroupsContainingPlayback(e.Handle as PlaybackHandle);
        }

        private void Handles_HandleReleased(object sender, Handles.HandleReleasedEventArgs e) {
            this.UpdatePlaybackGroupsContainingPlayback(e.Handle as PlaybackHandle);
        }

        /// <summary>
        /// Does its work on the work queue rather than on the thread that raised the handle event.
        /// A group that contains the playback is flagged Stale so that UpdateInfoItemMarshalled
        /// rebuilds its playback list even when the ids still match. For example, a playback held
        /// by groups 3 and 7 flags both and asks for a refresh of ids 3 and 7.
        /// </summary>
        private void UpdatePlaybackGroupsContainingPlayback(PlaybackHandle playbackHandle) {
            //We just invalidate all playback groups that contain this playback
            this.workQueue.Invoke(()=>{
                // A null handle, or a playback without cached info, leaves every group untouched.
                if (playbackHandle?.Info != null) {
                    // The lock is held for the whole parallel loop, which returns only after every
                    // iteration has finished.
                    lock (this.itemMapLock) {
                        System.Threading.Tasks.Parallel.ForEach(
                            this.infoMap.Values,
                            (PlaybackGroupStateInfo stateInfo) => {
                                PlaybackGroupStateInfo si = stateInfo;
                                if (si.Playbacks.Contains(playbackHandle)) {
                                    si.Stale = true;

                                    this.UpdateInfoItemAsync(si.TitanId);
                                }
                            }
                        );
                    }
                }
            });
        }

        #region INativeTitanInterfaceHandler implementation

        /// <summary>
        /// Publishes this controller as the "PlaybackGroups.Controller" property and registers it
        /// as a provider.
        /// </summary>
        public override void RegisterInterfaces() {
            this.Provider.RegisterProperty("PlaybackGroups.Controller", this);
            this.Provider.RegisterProvider(this);
        }

        #endregion

        #region ITitanController implementation

        /// <summary>
        /// Setting the same session again detaches and then reattaches the handlers, so they are
        /// never attached twice. Setting null only detaches. The new value is then passed to every
        /// child controller that implements ITitanController.
        /// </summary>
        public ITitanSession Session {
            get {
                return this.session;
            }
            set {
                if (this.session != null) {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }
                this.session = value;
                if (this.session != null) {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                foreach (var controller in this.childControllers) {
                    if (controller is ITitanController) {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Null until a session connects and again after it disconnects.
        /// </summary>
        public IPlaybackGroups PlaybackGroups {
            get {
                return this.playbackGroupsClient != null ? this.playbackGroupsClient.Client : null;
            }
        }

        /// <summary>
        /// Assigning the adaptor that is already held does nothing. Otherwise the
        /// PlaybackGroupChanged handler moves from the old adaptor to the new one.
        /// </summary>
        protected TitanClientAdaptor<IPlaybackGroupEvents, INotifyPlaybackGroupEventsEvents> PlaybackGroupEventsClient {
            get {
                return this.playbackGroupEventsClient;
            }
            set {
                if (this.playbackGroupEventsClient != value) {
                    if (this.playbackGroupEventsClient != null) {
                        this.playbackGroupEventsClient.CallbackEvents.PlaybackGroupChanged -= this.PlaybackGroupCallback_PlaybackGroupChanged;
                    }

                    this.playbackGroupEventsClient = value;

                    if (this.playbackGroupEventsClient != null) {
                        this.playbackGroupEventsClient.CallbackEvents.PlaybackGroupChanged += this.PlaybackGroupCallback_PlaybackGroupChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the command client and the events client from the newly connected session. The
        /// events client gets two delegates: the first subscribes to ContentsChanged under the
        /// session's client id, and the second unsubscribes everything for that same id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e) {
            //Get the clients that connected managers must use
            this.playbackGroupsClient = this.Session.GetClient<IPlaybackGroups>();
            //Set up the playback event framework
            this.PlaybackGroupEventsClient = this.Session.GetClient<IPlaybackGroupEvents, INotifyPlaybackGroupEventsEvents>(
                c => {
                c.EventFrequency = 4;
                // Uses an allow-all filter, so changes to every group are delivered. The events
                // arrive through PlaybackGroupCallback_PlaybackGroupChanged.
                c.Subscribe(PlaybackGroupEvents.ContentsChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                },
                c => c.UnSubscribeAll(this.Session.ClientId.ClientId)
            );
        }

        /// <summary>
        /// Dropping the events client through its property also detaches the change handler.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e) {
            //Relinquish our clients
            this.playbackGroupsClient = null;
            //Wind down event framework
            this.PlaybackGroupEventsClient = null;
        }

        /// <summary>
        /// A single callback can carry changes for several groups, and each is handled in turn.
        /// Change types other than the three cases below are ignored.
        /// </summary>
        private void PlaybackGroupCallback_PlaybackGroupChanged(object sender, PlaybackGroupChangedEventArgs e) {
            foreach (var p in e.PlaybackGroupStates) {
                switch (p.ChangeType) {
                    case AcwPlaybackGroupChangeType.ContentChanged:
                        // Makes sure a cache entry exists and asks for a refresh.
                        // GetPlaybackGroupHandle then gives the group an unassigned handle if the
                        // map has none, for example when another client created it.
                        this.EnsureItemExists(p.PlaybackGroupId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
                        this.UpdateInfoItemAsync(p.PlaybackGroupId);
                        this.GetPlaybackGroupHandle(p.PlaybackGroupId);
                        break;
                    case AcwPlaybackGroupChangeType.Deleted:
                        this.InfoItemDeleted(p.PlaybackGroupId);
                        PlaybackGroupHandle handle;
                        // Only a handle still sitting in an unassigned group is released. A handle
                        // the user placed in a group stays where it is.
                        if (this.TitanIdToHandleMap.TryGetValue(p.PlaybackGroupId, out handle) && UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group)) {
                            this.Handles.ReleaseHandle(null, handle);
                        }
                        if (this.PlaybackGroupCountChanged != null) {
                            this.PlaybackGroupCountChanged(this, null);
                        }

                        // Because of else-if, a deleted group that is the selected group clears
                        // only the selection here, even if its id also equals
                        // CurrentPlaybackGroupId.
                        if (this.SelectedPlaybackGroup != null && p.PlaybackGroupId == this.SelectedPlaybackGroup.TitanId) {
                            this.ClearSelectedPlaybackGroup();
                        } else if (p.PlaybackGroupId == this.CurrentPlaybackGroupId) {
                            this.ClearCurrentPlaybackGroup();
                        }
                        break;
                    // A renumbering only needs the cached info refreshed, since the contents are
                    // unchanged.
                    case AcwPlaybackGroupChangeType.UserNumberChanged:
                        this.UpdateInfoItemAsync(p.PlaybackGroupId);
                        break;
                }
            }
        }

        #region IController implementation
        public override string XmlNodeName {
            get {
                return "PlaybackGroupController";
            }
        }
        #endregion

        /// <summary>
        /// After the map is cleared, each group that the service lists and the map cannot find gets
        /// an unassigned handle through GetPlaybackGroupHandle.
        /// </summary>
        public override void InitialiseShow() {
            base.InitialiseShow();

            this.TitanIdToHandleMap.Clear();
            this.SynchroniseHandlesWithTitan(null);
        }

        /// <summary>
        /// Wait for all asynchronous processes to end
        /// </summary>
        /// <param name="timeout">Timeout interval</param>
        public override bool WaitForAsync(TimeSpan timeout) {
            // The queue flush and the base wait each get the full timeout, so a call can last up
            // to twice the timeout. Both waits run even when the first one fails, and the result
            // is true only if both finished.
            bool retqueue = this.workQueue.Flush((int)timeout.TotalMilliseconds);
            bool retbase = base.WaitForAsync(timeout);
            return retqueue && retbase;
        }

        /// <summary>
        /// A fresh item has TitanId 0, and UpdateInfoItemMarshalled treats that as an item being
        /// filled for the first time.
        /// </summary>
        protected override PlaybackGroupStateInfo CreateInfoItem() {
            return new PlaybackGroupStateInfo();
        }

        /// <summary>
        /// Fetches the group from the service and copies its scalar fields. The playback list is
        /// rebuilt only when the item is Stale, the counts differ or the id order differs. For
        /// example, cached [5, 9] against service [9, 5] has equal counts, but SequenceEqual fails,
        /// so the list is rebuilt. A group the service no longer knows is removed from the cache.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, PlaybackGroupStateInfo playbackGroupStateInfo) {
            try {
                PlaybackGroupInformation playbackGroupInfo = this.PlaybackGroups.GetPlaybackGroupInformation(id);
                // Must be read before TitanId is overwritten, because it decides whether
                // PlaybackGroupCountChanged is raised below.
                bool wasCreate = playbackGroupStateInfo.TitanId == 0;
                playbackGroupStateInfo.TitanId = playbackGroupInfo.Id;
                playbackGroupStateInfo.Legend = playbackGroupInfo.Legend;
                playbackGroupStateInfo.IconId = playbackGroupInfo.IconId;
                playbackGroupStateInfo.UserNumber = playbackGroupInfo.UserNumber;
                playbackGroupStateInfo.Halo = playbackGroupInfo.Halo;
                playbackGroupStateInfo.IsMutuallyExclusive = playbackGroupInfo.MutuallyExclusive;
                playbackGroupStateInfo.KillPoint = playbackGroupInfo.KillPoint;
                playbackGroupStateInfo.KillAction = playbackGroupInfo.KillAction;
                playbackGroupStateInfo.ReleaseMaskLocal = playbackGroupInfo.ReleaseMaskLocal;
                playbackGroupStateInfo.ReleaseMask = playbackGroupInfo.ReleaseMask;
                playbackGroupStateInfo.ReleaseTime = playbackGroupInfo.ReleaseTime;

                if (playbackGroupStateInfo.Stale ||
                    playbackGroupStateInfo.Playbacks.Count != playbackGroupInfo.Playbacks.Count ||
                    (!playbackGroupStateInfo.Playbacks.Select(p => p.TitanId).SequenceEqual(playbackGroupInfo.Playbacks))) {
                    //Update Contents
                    playbackGroupStateInfo.Playbacks.Clear();
                    // Ids with no playback handle are skipped, so the cached list can be shorter
                    // than the service list. The count check then forces another rebuild on the
                    // next refresh.
                    foreach (int playbackId in playbackGroupInfo.Playbacks) {
                        PlaybackHandle playbackHandle = this.Playbacks.GetPlaybackHandle(playbackId, true, true);
                        if (playbackHandle != null) {
                            playbackGroupStateInfo.Playbacks.Add(playbackHandle);

                            if (playbackHandle.Info != null) {
                                // Prompts the playback's own info to report an update, because its
                                // membership may have changed.
                                playbackHandle.Info.OnUpdated();
                            }
                        }
                    }
                }
                playbackGroupStateInfo.OnUpdated();

                if (wasCreate && this.PlaybackGroupCountChanged != null) {
                    this.PlaybackGroupCountChanged(this, null);
                }
            } catch (FaultException<TitanNotFoundException>) {
                this.InfoItemDeleted(id);
            }
        }

        /// <summary>
        /// The setter disposes the old map before the new one takes its place.
        /// </summary>
        protected TitanToHandleMap<PlaybackGroupHandle> TitanIdToHandleMap {
            get {
                return this.titanIdToHandleMap;
            }

            set {
                if (this.titanIdToHandleMap != null) {
                    this.titanIdToHandleMap.Dispose();
                }

                this.titanIdToHandleMap = value;
            }
        }
        #region IHandleFunctionProvider implementation

        /// <summary>
        /// Returns null for any handle that is not a PlaybackGroupHandle.
        /// </summary>
        public StateInfo GetInfo(Handle handle) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                return this.GetInfoItem(playbackGroupHandle.TitanId);
            }
            return null;
        }

        public PlaybackGroupStateInfo GetPlaybackGroupInfo(int playbackGroupId) {
            return this.GetInfoItem(playbackGroupId);
        }

        public void RegisterInfoClient(object client, Handle handle) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.RegisterInfoClient(client, playbackGroupHandle.TitanId);
            }
        }

        public void DeRegisterInfoClient(object client, Handle handle) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.DeRegisterInfoClient(client, playbackGroupHandle.TitanId);
            }
        }

        /// <summary>
        /// Uses the legend when it is set, and otherwise "Playback Group " followed by the user
        /// number. Returns an empty string when the handle is not a group handle or has no info.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle?.Info != null) {
                return string.IsNullOrEmpty(playbackGroupHandle.Info.Legend) ? "Playback Group " + playbackGroupHandle.Info.UserNumber : playbackGroupHandle.Info.Legend;
            }
            return string.Empty;
        }

        /// <summary>
        /// Each group is deleted and released on its own. If the service call throws, the handle is
        /// not released, the error is logged and the loop goes on with the next handle. Handles of
        /// other types are skipped.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles) {
            foreach (PlaybackGroupHandle playbackGroupHandle in handles.OfType<PlaybackGroupHandle>()) {
                try {
                    this.PlaybackGroups.DeletePlaybackGroup(token, playbackGroupHandle.TitanId);
                    this.Handles.ReleaseHandle(token, playbackGroupHandle);
                } catch (Exception ex) {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Copying playback groups is not supported.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delegates straight to the handle controller. No group check is made here.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired) {
            this.Handles.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        /// <summary>
        /// Linking playback groups is not supported.
        /// </summary>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores the handle and accepts only PlaybackGroupHandleGroupName.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group) {
            return group == PlaybackGroupHandleGroupName;
        }

        /// <summary>
        /// Playback groups keep no notes, so the setter does nothing and GetNotes returns an empty
        /// string.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes) {
        }

        public string GetNotes(Handle handle) {
            return string.Empty;
        }

        /// <summary>
        /// Sends the legend to the service only. The cached info is not changed here.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.PlaybackGroups.SetPlaybackGroupPropertyValue(token, playbackGroupHandle.TitanId, new TitanProperty<PlaybackGroupProperties>(PlaybackGroupProperties.Legend, newLegend));
            }
        }

        public string GetLegend(Handle handle) {
            return (handle as PlaybackGroupHandle)?.Info?.Legend ?? string.Empty;
        }

        /// <summary>
        /// Sends the icon id to the service only. The cached info is not changed here.
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.PlaybackGroups.SetPlaybackGroupPropertyValue(token, playbackGroupHandle.TitanId, new TitanProperty<PlaybackGroupProperties>(PlaybackGroupProperties.IconId, iconId));
            }
        }

        /// <summary>
        /// Returns 0 when the handle is not a group handle or has no info.
        /// </summary>
        public int GetIconId(Handle handle) {
            return (handle as PlaybackGroupHandle)?.Info?.Icon ?? 0;
        }

        /// <summary>
        /// Sends the halo to the service only. The cached info is not changed here.
        /// </summary>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.PlaybackGroups.SetPlaybackGroupPropertyValue(token, playbackGroupHandle.TitanId, new TitanProperty<PlaybackGroupProperties>(PlaybackGroupProperties.Halo, newHalo));
            }
        }

        /// <summary>
        /// Lets the halo view choose the colour to show from the stored halo, with Empty as the
        /// second argument. Returns Empty when there is no info.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null && playbackGroupHandle.Info != null) {
                return haloView.GetDisplayHalo(playbackGroupHandle.Info.Halo, AcwColour.Empty);
            }
            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle?.Info != null) {
                return playbackGroupHandle.Info.UserNumber;
            }
            return AcwUserNumber.Empty;
        }

        /// <summary>
        /// A group asking for its own current number gets true without a service call. For example,
        /// a group numbered 5 checking 5 is free to keep it. Any other number is free only if the
        /// service reports it unused.
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if ((playbackGroupHandle?.Info) != null && playbackGroupHandle.Info.UserNumber == userNumber) {
                return true;
            }
            return !this.PlaybackGroups.DoesUserNumberExist(userNumber);
        }

        /// <summary>
        /// The handle is not used. The search starts at start, and true is passed to the service.
        /// </summary>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start) {
            return this.PlaybackGroups.GetNextFreeUserNumber(start, true);
        }

        public bool CanSetUserNumber {
            get {
                return true;
            }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber) {
            PlaybackGroupHandle playbackGroupHandle = handle as PlaybackGroupHandle;
            if (playbackGroupHandle != null) {
                this.PlaybackGroups.SetUserNumber(token, playbackGroupHandle.TitanId, userNumber);
            }
        }

        /// <summary>
        /// The handles are not used, so only the entries in idToUserNumber are sent.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber) {

            this.PlaybackGroups.SetUserNumbers(token, idToUserNumber);
        }

        //Note in this instance we are not worried about the handle type
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles) {
            // Handles that resolve to no info are skipped. Two handles for the same group write
            // the same key, so the later one wins.
            Dictionary<int, AcwUserNumber> titanIdToUserNUmber = new Dictionary<int, AcwUserNumber>();
            //We just create a user number for each handles
            foreach (PlaybackGroupStateInfo info in handles.Select(h => this.GetInfo(h))) {
                if (info != null) {
                    titanIdToUserNUmber[info.TitanId] = info.UserNumber;
                }
            }
            return titanIdToUserNUmber;
        }

        /// <summary>
        /// Passes Titan ids instead of handles, drops handles of other types from both lists, and
        /// passes start by reference so the service can advance it.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first) {
            return this.PlaybackGroups.GetSequentialUserNumberMapping(handles.OfType<PlaybackGroupHandle>().Select(h => h.TitanId), new HashSet<int>(handlesToIgnore.OfType<PlaybackGroupHandle>().Select(h => h.TitanId)), ref start, first);
        }

        #endregion

        #region IHandleProvider
        /// <summary>
        /// Filters by assignability, so asking for the base Handle type returns every handle in the
        /// map.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles) {
            //NOTE: the includeUnassignedHandles flag is redundant in this context because withou a handle they are no longer in the index.
            return this.TitanIdToHandleMap.AllHandles.Where(item => handleType.IsAssignableFrom(item.GetType()));
        }

        public IEnumerable<PlaybackGroupHandle> GetAllPlaybackGroupHandles() {
            return this.TitanIdToHandleMap.AllHandles;
        }

        /// <summary>
        /// The result is null when the service has no group with that Titan id.
        /// </summary>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber) {
            int titanId = this.PlaybackGroups.GetTitanIdFromUserNumber(userNumber);
            return this.GetPlaybackGroupHandle(titanId);
        }

        public Handle GetHandleFromId(int id) {
            return this.GetPlaybackGroupHandle(id);
        }

        /// <summary>
        /// Holds the handle controller's SyncRoot so that two callers cannot both claim a handle
        /// for the same id. The lock stays held during the existence check on the service. The
        /// result is the mapped handle, a newly claimed unassigned handle at page 0 index 0, or
        /// null.
        /// </summary>
        public PlaybackGroupHandle GetPlaybackGroupHandle(int id) {
            lock (this.Handles.SyncRoot) {
                PlaybackGroupHandle playbackGroupHandle;

                if (this.TitanIdToHandleMap.TryGetValue(id, out playbackGroupHandle)) {
                    return playbackGroupHandle;
                }
                
                if (this.PlaybackGroups.DoesPlaybackGroupExist(id)) {
                    //Info about this does not exist so claim an unassigned handle for it
                    //Any children remaining in the unassigned group will have been invalidated
                    playbackGroupHandle = new PlaybackGroupHandle("Unassigned", 0, 0, id);
                    this.Handles.ClaimUnassignedHandle(playbackGroupHandle);
                    return playbackGroupHandle;
                }
                
                // This will happen if a playback group is added by one node and deleted by another 
                return null;
            }
        }
        #endregion

        #region IHandleStore

        /// <summary>
        /// A null handleType means all types. The call does nothing while disconnected, because
        /// PlaybackGroups is null then.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType) {
            //Synchronise Playback Groups
            if (this.PlaybackGroups != null && (handleType == null || handleType == typeof(PlaybackGroupHandle))) {
                foreach (PlaybackGroupInformation playbackGroupInformation in this.PlaybackGroups.GetAllPlaybackGroups()) {
                    this.GetPlaybackGroupHandle(playbackGroupInformation.Id);
                }
            }
        }

        /// <summary>
        /// Converting a playback group handle to another type is not supported.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType) {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Every claim shares one script token. The result follows the order of titanIds, and each
        /// id takes the next free slot in the PlaybackGroups group.
        /// </summary>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned) {
            //Create token
            AcwTransactionToken token = this.Session.CreateScriptToken("Quick Assign Playback Group Handles", false);
            //Claim handles and set the ones which aren't found
            List<PlaybackGroupHandle> ret = new List<PlaybackGroupHandle>();
            foreach (int titanId in titanIds) {
                ret.Add(this.ClaimPlaybackGroupHandle(token, titanId));
            }

            return ret;
        }

        #region Specific API


        /// <summary>
        /// Picks the next free slot in the PlaybackGroups group and claims a handle there for the
        /// given group id.
        /// </summary>
        public PlaybackGroupHandle ClaimPlaybackGroupHandle(AcwTransactionToken token, int playbackGroupId) {
            //Calculate what we need from the handle controller side
            HandleReference claimHandleReference = this.Handles.Group(PlaybackGroupHandleGroupName).NextFreeHandle();
            //We use the broken out overload to avoid infinite recursion
            return this.ClaimHandle(token, new PlaybackGroupHandle(claimHandleReference.Group, claimHandleReference.Page, claimHandleReference.Index, playbackGroupId));
        }

        /// <summary>
        /// If the group already has a handle, that handle is moved to the reference location,
        /// swapping with any occupant, and the existing handle is returned rather than
        /// referenceHandle. Callers must use the returned value.
        /// </summary>
        public PlaybackGroupHandle ClaimHandle(AcwTransactionToken token, PlaybackGroupHandle referenceHandle) {
            lock (this.Handles.SyncRoot) {
                PlaybackGroupHandle playbackGroupHandle;
                //First we check to see if the show controller contains the handle in the secondary index
                //This may occur when the undo/redo functionality is used but the handle is currently elsewhere
                //Any children remaining in the unassigned group will have been invalidated
                if (this.TitanIdToHandleMap.TryGetValue(referenceHandle.TitanId, out playbackGroupHandle)) {
                    //The handle is in the index somewhere, so we move it because the reference handle holds the reference location
                    this.Handles.MoveHandle(token, playbackGroupHandle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                    return playbackGroupHandle;
                }


                //Otherwise we claim a handle
                this.Handles.ClaimHandle(token, referenceHandle);
                return referenceHandle;
            }
        }


        #region SelectedPlaybackGroup

        /// <summary>
        /// Backs SelectedPlaybackGroup as a menu property. Changes from outside this class reach
        /// SelectedPlaybackGroup_ValueChanged.
        /// </summary>
        [MenuProperty("SelectedPlaybackGroup", false)]
        private readonly MenuProperty<PlaybackGroupHandle> selectedPlaybackGroupProperty = new MenuProperty<PlaybackGroupHandle>(null);

        public PlaybackGroupHandle SelectedPlaybackGroup {
            get {
                return this.selectedPlaybackGroupProperty.Value;
            }

            set {
                this.selectedPlaybackGroupProperty.Value = value;
            }
        }

        [MenuPropertyChanged("SelectedPlaybackGroup", null)]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "sender")]
        protected void SelectedPlaybackGroup_ValueChanged(object sender, ActionParameterChangedEventArgs args) {
            // Changes whose author is Owner are ignored. Any other change also makes the new value
            // the current group and refills the current-group properties.
            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner) {
                this.SetCurrentPlaybackGroup((PlaybackGroupHandle)args.NewValue);
            }
        }

        #endregion

        #region CurrentPlaybackGroup
        [MenuProperty("CurrentPlaybackGroup", false)]
        private readonly MenuProperty<PlaybackGroupHandle> currentPlaybackGroupProperty = new MenuProperty<PlaybackGroupHandle>(null);

        public PlaybackGroupHandle CurrentPlaybackGroup {
            get {
                return this.currentPlaybackGroupProperty.Value;
            }

            set {
                this.currentPlaybackGroupProperty.Value = value;
            }
        }

        /// <summary>
        /// Replaces the group's whole playback list with the current selection, using
        /// CurrentPlaybackGroupId, which FillCurrentPlaybackGroup keeps equal to the current
        /// handle's TitanId. Event args of any other type are ignored.
        /// </summary>
        private void CurrentPlaybackGroupPlaybackSelection_SelectedPlaybacksChanged(object sender, EventArgs args) {
            if (args is HandleSelectionChangedEventArgs<PlaybackHandle>) {
                //We are currently modifying an existing playback group, we update the group with the playback changes immediately
                if (this.PlaybackGroups != null && this.CurrentPlaybackGroup != null) {
                    AcwTransactionToken token = this.Session.CreateToken("Set Playback Group Playbacks");
                    this.PlaybackGroups.SetPlaybacksInPlaybackGroup(token, this.CurrentPlaybackGroupId, this.CurrentPlaybackGroupPlaybackSelection.GetSelectedPlaybacks().Select(h => h.TitanId));
                }
            }
        }

        /// <summary>
        /// Copies the current handle's info into the menu properties, or resets them when there is
        /// no handle or no info. Passing false keeps a user number the user has already entered.
        /// CurrentPlaybackGroupName is never changed here.
        /// </summary>
        private void FillCurrentPlaybackGroup(bool updateUserNumber) {
            if (this.CurrentPlaybackGroup?.Info != null) {
                this.CurrentPlaybackGroupExists = true;
                this.PreviewPlaybackGroupName = this.CurrentPlaybackGroup.Info.Legend;
                if (updateUserNumber) {
                    this.CurrentPlaybackGroupUserNumber = this.CurrentPlaybackGroup.Info.UserNumber;
                }
                this.CurrentPlaybackGroupId = this.CurrentPlaybackGroup.TitanId;
            } else {
                this.CurrentPlaybackGroupExists = false;
                this.PreviewPlaybackGroupName = string.Empty;
                if (updateUserNumber) {
                    this.CurrentPlaybackGroupUserNumber = AcwUserNumber.Empty;
                }
                this.CurrentPlaybackGroupId = 0;
            }
        }
        #endregion

        #region CurrentPlaybackGroupId

        /// <summary>
        /// Holds 0 when there is no current group, as FillCurrentPlaybackGroup sets it.
        /// </summary>
        [MenuProperty("CurrentPlaybackGroupId", false)]
        private readonly MenuProperty<int> currentPlaybackGroupIdProperty = new MenuProperty<int>(0);

        public int CurrentPlaybackGroupId {
            get {
                return this.currentPlaybackGroupIdProperty.Value;
            }

            set {
                this.currentPlaybackGroupIdProperty.Value = value;
            }
        }
        #endregion

        #region CurrentPlaybackGroupExists

        /// <summary>
        /// False when there is no current group or its info has not been loaded.
        /// </summary>
        [MenuProperty("CurrentPlaybackGroupExists", false)]
        private readonly MenuProperty<bool> currentPlaybackGroupExistsProperty = new MenuProperty<bool>(false);

        public bool CurrentPlaybackGroupExists {
            get {
                return this.currentPlaybackGroupExistsProperty.Value;
            }

            set {
                this.currentPlaybackGroupExistsProperty.Value = value;
            }
        }
        #endregion

        #region CurrentPlaybackGroupUserNumber

        /// <summary>
        /// Starts at 1. CreatePlaybackGroupWithPlaybacks uses this number for a new group, and
        /// FindFreeUserNumber and SetCurrentPlaybackGroupFromUserNumber set it.
        /// </summary>
        [MenuProperty("CurrentPlaybackGroupUserNumber", false)]
        private readonly MenuProperty<AcwUserNumber> currentPlaybackGroupUserNumberProperty = new MenuProperty<AcwUserNumber>((AcwUserNumber)1);

        public AcwUserNumber CurrentPlaybackGroupUserNumber {
            get {
                return this.currentPlaybackGroupUserNumberProperty.Value;
            }

            set {
                this.currentPlaybackGroupUserNumberProperty.Value = value;
            }
        }
        #endregion

        #region CurrentPlaybackGroupName

        /// <summary>
        /// Holds the pending name that MergeOrReplacePlaybackGroup sends.
        /// ClearPendingPlaybackGroupName empties it.
        /// </summary>
        [MenuProperty("CurrentPlaybackGroupName", false)]
        private readonly MenuProperty<string> currentPlaybackGroupNameProperty = new MenuProperty<string>(string.Empty);

        public string CurrentPlaybackGroupName {
            get {
                return this.currentPlaybackGroupNameProperty.Value;
            }

            set {
                this.currentPlaybackGroupNameProperty.Value = value;
            }
        }
        #endregion

        #region PreviewPlaybackGroupName
        /// <summary>
        /// Shows the current group's legend. RenamePlaybackGroup also sets it to the new legend.
        /// </summary>
        [MenuProperty("PreviewPlaybackGroupName", false)]
        private readonly MenuProperty<string> previewPlaybackGroupNameProperty = new MenuProperty<string>(string.Empty);

        public string PreviewPlaybackGroupName {
            get {
                return this.previewPlaybackGroupNameProperty.Value;
            }

            set {
                this.previewPlaybackGroupNameProperty.Value = value;
            }
        }
        #endregion

        #region PlaybackGroupSelectionProperties and Actions
        /// <summary>
        /// Assigned once in the constructor. Its selection feeds group creation and merging, and
        /// its changes are pushed to the current group.
        /// </summary>
        public PlaybackGroupSelectionEditor CurrentPlaybackGroupPlaybackSelection;

        #endregion

        #region Actions

        /// <summary>
        /// Builds the new group from whatever is currently selected in the selection editor.
        /// </summary>
        [MenuAction("CreatePlaybackGroup", "Create Playback Group")]
        public void CreatePlaybackGroup(string playbackGroupName) {
            this.CreatePlaybackGroupWithPlaybacks(playbackGroupName, this.CurrentPlaybackGroupPlaybackSelection.GetSelectedPlaybacks());
        }

        [MenuAction("CreatePlaybackGroupWithPlaybacks", "Create Playback Group")]
        public void CreatePlaybackGroupWithPlaybacks(string playbackGroupName, IEnumerable<PlaybackHandle> playbackHandles) {
            AcwTransactionToken token = this.Session.CreateScriptToken();
            int titanId = this.PlaybackGroups.CreatePlaybackGroup(token, this.CurrentPlaybackGroupUserNumber, playbackGroupName, playbackHandles.Select(p => p.PlaybackId));

            this.ClaimPlaybackGroupHandle(token, titanId);
        }

        [MenuAction("MergeOrReplacePlaybackGroup", "Update Playback Group")]
        public void MergeOrReplacePlaybackGroup(bool merge) {
            AcwTransactionToken token = this.Session.CreateScriptToken();
            this.PlaybackGroups.MergeOrReplacePlaybackGroup(token, this.CurrentPlaybackGroupId, this.CurrentPlaybackGroupName, this.CurrentPlaybackGroupPlaybackSelection.GetSelectedPlaybacks().Select(p => p.PlaybackId), merge);
        }

        [MenuAction("DeletePlaybackGroup", "Delete Playback Group")]
        public void DeletePlaybackGroup(PlaybackGroupHandle playbackGroupHandle) {
            if (playbackGroupHandle != null) {
                this.Delete(this.Session.CreateScriptToken(), playbackGroupHandle.ToEnumerable());
            }
        }

        [MenuAction("RenamePlaybackGroup", "Set Playback Group Legend")]
        public void RenamePlaybackGroup(PlaybackGroupHandle playbackGroupHandle, string newLegend) {
            AcwTransactionToken token = this.Session.CreatePropertyEditToken(playbackGroupHandle.TitanId, "Legend");
            this.SetLegend(token, playbackGroupHandle, newLegend);

            this.PreviewPlaybackGroupName = newLegend;
        }

        [MenuAction("RenumberPlaybackGroup", "Renumber Playback Group")]
        public void RenumberPlaybackGroup(PlaybackGroupHandle playbackGroupHandle, AcwUserNumber userNumber) {
            AcwTransactionToken token = this.Session.CreateToken();
            this.SetUserNumber(token, playbackGroupHandle, userNumber);
        }

        [MenuAction("SwapPlaybackGroupUserNumbers", "Swap Playback Group User Numbers")]
        public void SwapPlaybackGroupUserNumbers(PlaybackGroupHandle playbackGroupHandle1, PlaybackGroupHandle playbackGroupHandle2) {
            AcwTransactionToken token = this.Session.CreateToken();
            this.SetUserNumbers(token, new List<PlaybackGroupHandle>() { playbackGroupHandle1, playbackGroupHandle2 }, new Dictionary<int, AcwUserNumber>() { { playbackGroupHandle1.TitanId, playbackGroupHandle2.UserNumber }, { playbackGroupHandle2.TitanId, playbackGroupHandle1.UserNumber } });
        }

        [MenuAction("AddPlaybacksToGroup", "Add Playbacks To Group")]
        public void AddPlaybacksToGroup(PlaybackGroupHandle playbackGroupHandle, IEnumerable<Handle> handles) {
            this.PlaybackGroups.AddPlaybacksToGroup(this.Session.CreateToken(), playbackGroupHandle.TitanId, handles.Where(h => h is PlaybackHandle).Select(p => ((PlaybackHandle)p).PlaybackId));
        }

        [MenuAction("AddNewPlaybackToGroup", "Add New Playback To Group")]
        public void AddNewPlaybackToGroup(PlaybackGroupHandle playbackGroupHandle, string groupName) {
            AcwTransactionToken token = this.Session.CreateScriptToken();

            int playbackId = 0;
            HandleReference handle = this.Handles.Group(groupName).NextFreeHandle();
            switch (this.Playbacks.PlaybackRecordType) {
                case RecordType.PlaybackCue:
                    playbackId = this.Playbacks.StorePlaybackCue(token, handle, false);
                    break;
                case RecordType.PlaybackChase:
                    // Chases and cue lists are stored from the group name and index only, while
                    // cues take the whole handle reference.
                    playbackId = this.Playbacks.StoreChase(token, handle.GroupName, handle.Index);
                    break;
                case RecordType.PlaybackCueList:
                    playbackId = this.Playbacks.StoreCueList(token, handle.GroupName, handle.Index);
                    break;
                case RecordType.None:
                    break;
                case RecordType.Timeline:
                    break;
            }

            if (playbackId > 0) {
                this.PlaybackGroups.AddPlaybacksToGroup(token, playbackGroupHandle.TitanId, playbackId.ToEnumerable());
            }
        }

        [MenuAction("RemovePlaybacksFromGroup", "Remove Playbacks From Group")]
        public void RemovePlaybacksFromGroup(PlaybackGroupHandle playbackGroupHandle, IEnumerable<Handle> handles) {
            this.PlaybackGroups.RemovePlaybacksFromGroup(this.Session.CreateToken(), playbackGroupHandle.TitanId, handles.Where(h => h is PlaybackHandle).Select(p => ((PlaybackHandle)p).PlaybackId));
        }

        [MenuAction("MovePlaybacksBetweenGroups", "Move Playbacks Between Groups")]
        public void MovePlaybacksBetweenGroups(PlaybackGroupHandle source, PlaybackGroupHandle destination, IEnumerable<Handle> handles) {
            if (source != destination) {
                IEnumerable<int> playbackIds = handles.Where(h => h is PlaybackHandle).Select(p => ((PlaybackHandle)p).PlaybackId);

                AcwTransactionToken token = this.Session.CreateScriptToken();
                this.PlaybackGroups.AddPlaybacksToGroup(token, destination.TitanId, playbackIds);
                if (source != null) {
                    this.PlaybackGroups.RemovePlaybacksFromGroup(token, source.TitanId, playbackIds);
                }
            }
        }

        [MenuAction("FindFreeUserNumber")]
        public void FindFreeUserNumber() {
            this.CurrentPlaybackGroupUserNumber = this.PlaybackGroups.GetNextFreeUserNumber((AcwUserNumber)1, true);
        }

        [MenuAction("ClearPendingPlaybackGroupName")]
        public void ClearPendingPlaybackGroupName() {
            this.CurrentPlaybackGroupName = string.Empty;
        }

        [MenuAction("SetSelectedPlaybackGroup")]
        public void SetSelectedPlaybackGroup(PlaybackGroupHandle playbackGroupHandle) {
            this.SelectedPlaybackGroup = playbackGroupHandle;
        }

        [MenuAction("SetCurrentPlaybackGroupFromUserNumber")]
        public void SetCurrentPlaybackGroupFromUserNumber(AcwUserNumber userNumber) {
            this.CurrentPlaybackGroupUserNumber = userNumber;
            if (!this.PlaybackGroups.DoesUserNumberExist(userNumber)) {
                this.CurrentPlaybackGroup = null;
            } else {
                this.CurrentPlaybackGroup = this.GetPlaybackGroupHandle(this.PlaybackGroups.GetTitanIdFromUserNumber(userNumber));
            }
            this.FillCurrentPlaybackGroup(false);
        }

        [MenuAction("SetCurrentPlaybackGroup")]
        public void SetCurrentPlaybackGroup(Handle handle) {
            this.CurrentPlaybackGroup = handle as PlaybackGroupHandle;
            this.FillCurrentPlaybackGroup(true);
        }

        [MenuAction("ClearSelectedPlaybackGroup")]
        public void ClearSelectedPlaybackGroup() {
            this.SelectedPlaybackGroup = null;
        }

        [MenuAction("ClearCurrentPlaybackGroup")]
        public void ClearCurrentPlaybackGroup() {
            this.CurrentPlaybackGroup = null;
            this.FillCurrentPlaybackGroup(true);
        }

        [MenuAction("UpdateUserReleaseSettings")]
        public void UpdateUserReleaseSettings() {
            bool releaseToHome = Provider.GetPropertyBoolean("Playbacks.ReleaseToHome");
            AcwRecordMask releaseMask = (AcwRecordMask)Provider.GetPropertyValue("Attribute.Mask.GlobalRelease.Value");
            AcwTimeSpan releaseTime = (AcwTimeSpan)Provider.GetPropertyValue("Playbacks.MasterReleaseTime");
            this.PlaybackGroups.UpdateUserReleaseSettings(releaseToHome, releaseMask, releaseTime, this.Session.ClientId);
        }

        #endregion
        #endregion
    }
}
