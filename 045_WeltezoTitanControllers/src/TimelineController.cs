/*
 * Connects the menu system and the handle grid to the timelines held by the Titan server. A cache
 * of TimelineStateInfo items, keyed by Titan timeline id, is refreshed from server callbacks.
 * Handle operations and menu actions send edits and transport commands back to the server. The
 * constructor wires the handle controller, creates the trigger-group and track child controllers
 * and registers menu interfaces. When the session connects, service clients are created and four
 * change feeds are subscribed; their handlers route each change to a timeline, track or
 * trigger-group refresh on the shared async work queue. Handles are found or created under
 * Handles.SyncRoot through TitanIdToHandleMap, and connected-handle events feed the
 * ConnectedTimeline menu property.
 */
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Acw.Titan.Timeline.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Timelines")]
    public class TimelineController : InfoController<int>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        /// StorePlaybackForTrigger records cues into this handle group, at its next free handle,
        /// when a trigger needs a new playback.
        /// </summary>
        public const string TimelineHandleGroupName = "Timeline";

        /// <summary>
        /// Backing value for IsTimelineConnected; ConnectedTimeline_ValueChanged sets it when a
        /// non-owner writes ConnectedTimeline.
        /// </summary>
        [MenuProperty("IsTimelineConnected", false)]
        private readonly MenuProperty<bool> isTimelineConnectedProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Holds the timeline selected through ConnectedHandleController; it becomes null on
        /// disconnect, because that event calls ConnectHandle(null).
        /// </summary>
        [MenuProperty("ConnectedTimeline", false)]
        private readonly MenuProperty<TimelineHandle> connectedTimelineProperty = new MenuProperty<TimelineHandle>(null);

        /// <summary>
        /// When true, CreateTrigger for the Playback type only fires
        /// "Timelines.CreatePlaybackTrigger" instead of recording a cue at once.
        /// </summary>
        [MenuProperty("InTriggerCreationMenu", false)]
        private readonly MenuProperty<bool> inTriggerCreationMenuProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Chooses which kind of trigger CreateTrigger and CreateTriggerAtLiveTime make. It starts
        /// at None, which neither switch handles, so CreateTrigger does nothing;
        /// CreateTriggerAtLiveTime still fires TriggerCreated.
        /// </summary>
        [MenuProperty("TriggerRecordType", false)]
        private readonly MenuProperty<TimelineTriggerTypes> triggerRecordTypeProperty = new MenuProperty<TimelineTriggerTypes>(TimelineTriggerTypes.None);

        /// <summary>
        /// Order matters here: Handles is set first because Session, the handle map and action
        /// registration all read it. The trigger-group controller must exist before the track
        /// controller, which takes it as an argument. Registration and RefreshProperties run last,
        /// once both children are attached.
        /// </summary>
        public TimelineController(HandleController handles, PlaybackController playbacks, TimecodeController timecodes,
            ConnectedHandleController connected) :
            base(true)
        {
            Handles = handles;
            Playbacks = playbacks;
            Timecodes = timecodes;
            ConnectedHandleCtrl = connected;

            // Assigning Session attaches OnSessionConnected and OnSessionDisconnected, so the
            // Titan clients are only created once the session reports a connection.
            Session = handles.Session;
            // Routes actions on TimelineHandle instances to this controller's
            // IHandleFunctionProvider methods below, such as Delete, Copy and SetLegend.
            Handles.RegisterHandleActionsController(typeof(TimelineHandle), this);
            
            titanIdToHandleMap = new TitanToHandleMap<TimelineHandle>(Handles);
            // Created before TimelineTracks because the track controller's constructor takes it.
            TimelineTriggerGroups = new TimelineTriggerGroupController(this, playbacks, handles);
            AddChildController(TimelineTriggerGroups);
            TimelineTracks = new TimelineTrackController(this, TimelineTriggerGroups);
            AddChildController(TimelineTracks);
            RegisterInterfaces();
            RefreshProperties();
        }

        /// <summary>
        /// Publishes this controller as the "Timelines.Controller" property and declares three
        /// events. CreateTrigger fires CreatePlaybackTrigger, FireTriggerCreatedEvent fires
        /// TriggerCreated, and DeleteTracks fires OperationComplete.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Timelines.Controller", this);
            Provider.RegisterProvider(this);
            Provider.RegisterEvent("Timelines.CreatePlaybackTrigger");
            Provider.RegisterEvent("Timelines.TriggerCreated");
            Provider.RegisterEvent("Timelines.OperationComplete");
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // A null type syncs timelines. If no timeline client exists yet, because the session
            // has not connected, the call does nothing.
            SynchroniseHandlesWithTitan(null);
        }

        private HandleController Handles { get; set; }
        private PlaybackController Playbacks { get; set; }
        /// <summary>
        /// Null when Playbacks is null. Checks and changes of user numbers for timelines below all
        /// go through this cue library.
        /// </summary>
        private ICueLibrary CueLibrary { get { return Playbacks != null ? Playbacks.TitanCueLibrary : null; } }
        private TimecodeController Timecodes { get; set; }
        public TimelineTrackController TimelineTracks { get; set; }
        public TimelineTriggerGroupController TimelineTriggerGroups { get; set; }

        protected override StateInfo CreateInfoItem()
        {
            // Placeholder for a new cache entry, with id 0, an empty legend and user number, and a
            // zero and a 30-second time span; UpdateInfoItemMarshalled overwrites it from Titan.
            return new TimelineStateInfo(0, string.Empty, AcwUserNumber.Empty, TimeSpan.Zero, TimeSpan.FromSeconds(30.0));
        }

        /// <summary>
        /// Fetches one timeline from Titan and copies its fields into the cached TimelineStateInfo,
        /// then rebuilds its track list and raises OnUpdated once at the end. If Titan reports the
        /// timeline missing, the cache entry is removed instead.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                TimelineInfo timelineInfo = TitanTimeline.GetTimelineInformation(id);

                TimelineStateInfo stateInfo = (TimelineStateInfo)info;
                stateInfo.TitanId = timelineInfo.Id;
                // The timer handle is looked up from the timecode controller only when Titan's
                // timecode id differs from the cached one, so a plain refresh does no extra
                // lookup.
                if (stateInfo.TimecodeId != timelineInfo.TimecodeId)
                    stateInfo.Timer = Timecodes.GetHandleFromId(timelineInfo.TimecodeId);
                stateInfo.Legend = timelineInfo.Legend;
                stateInfo.IconId = timelineInfo.IconId;
                stateInfo.Halo = timelineInfo.Halo;
                stateInfo.StartTime = timelineInfo.StartTime;
                stateInfo.EndTime = timelineInfo.EndTime;
                stateInfo.Loop = timelineInfo.Loop;
                stateInfo.Preload = timelineInfo.Preload;
                stateInfo.PreloadFade = timelineInfo.PreloadFade;
                stateInfo.PreloadDelayOut = timelineInfo.PreloadDelayOut;
                stateInfo.UserNumber = timelineInfo.UserNumber;
                // Compared first so that OnFaderUpdated runs only on a real change, carrying the
                // client that set the level.
                if (stateInfo.FaderLevel != timelineInfo.FaderLevel)
                {
                    stateInfo.FaderLevel = timelineInfo.FaderLevel;
                    stateInfo.OnFaderUpdated(timelineInfo.FaderLevelSetBy);
                }

                // Clearing and refilling drops tracks Titan no longer lists.
                // GetOrCreateTrackInfoItem reuses an existing track object for an id when there is
                // one, rather than building a new one on each refresh.
                stateInfo.TracksInfo.Clear();
                foreach (TimelineTrackInfo sourceTrackInfo in timelineInfo.Tracks)
                {
                    TimelineTrackStateInfo trackInfo = TimelineTracks.GetOrCreateTrackInfoItem(id, sourceTrackInfo.Id);
                    TimelineTracks.UpdateTrack(id, sourceTrackInfo.Id, trackInfo, sourceTrackInfo, false);
                    stateInfo.TracksInfo.Add(sourceTrackInfo.Id, trackInfo);
                }

                // Raised after every field and track is in place, so listeners never see a
                // half-updated item.
                stateInfo.OnUpdated();
            }
            catch (FaultException<TitanTimelineNotFoundException>)
            {
                // A timeline Titan no longer knows is dropped from the cache rather than left
                // stale.
                InfoItemDeleted(id);
            }
        }

        private void UpdateTimelineFaderLevelAsync(int timelineId, float newLevel, AcwClientId clientId)
        {
            // Queued on the shared async work queue with the timeline id as key; the full refresh
            // is skipped because only the level changed.
            asyncWorkQueue.UniqueInvoke(timelineId, (Action)(() => UpdateTimelineFaderLevel(timelineId, newLevel, clientId)));
        }

        /// <summary>
        /// Applies a fader level that came from a callback without fetching the timeline again.
        /// Timelines with no cache entry are ignored. The new value is stored before OnLevelChanged
        /// and OnFaderUpdated run, so their listeners read it.
        /// </summary>
        private void UpdateTimelineFaderLevel(int timelineId, float newLevel, AcwClientId clientId)
        {
            TimelineStateInfo info = GetTimelineInfo(timelineId);
            if (info != null)
            {
                info.FaderLevel = newLevel;
                info.OnLevelChanged();
                info.OnFaderUpdated(clientId);
            }
        }

        /// <summary>
        /// Element name under which this controller is written to XML.
        /// </summary>
        public override string XmlNodeName { get { return "timelineController"; } }

        private ITitanSession session;
        /// <summary>
        /// Swaps the Connected and Disconnected handlers from the old session to the new one and
        /// hands the same session to each child that is an ITitanController. Because the old
        /// handlers are removed first, assigning the same session again does not attach them twice.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }
                session = value;
                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }
                foreach (Controller controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Adaptor for the timeline service. It is null before the session connects and after it
        /// disconnects; TitanTimeline then returns null, and SynchroniseHandlesWithTitan checks for
        /// that.
        /// </summary>
        TitanClientAdaptor<ITimeline, INullInterface> titanTimelineClient;
        public virtual ITimeline TitanTimeline
        {
            get
            {
                return titanTimelineClient != null ? titanTimelineClient.Client : null;
            }
        }

        TitanClientAdaptor<ITimelineEvents, INotifyTimelineEventsEvents> titanTimelineEventsClient;
        /// <summary>
        /// The setter moves the four callback handlers from the old adaptor to the new one, so
        /// callbacks come from one adaptor at a time. Assigning the current adaptor again changes
        /// nothing.
        /// </summary>
        protected virtual TitanClientAdaptor<ITimelineEvents, INotifyTimelineEventsEvents> TitanTimelineEventsClient
        {
            get { return titanTimelineEventsClient; }
            set
            {
                if (titanTimelineEventsClient != value)
                {
                    if (titanTimelineEventsClient != null)
                    {
                        titanTimelineEventsClient.CallbackEvents.TimelineChanged -= TimelineCallbackEvent_TimelineChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackChanged -= TimelineCallbackEvent_TimelineTrackChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackTriggerGroupChanged -= TimelineCallbackEvent_TimelineTrackTriggerGroupChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackTriggerChanged -= TimelineCallbackEvent_TimelineTrackTriggerChanged;
                    }
                    titanTimelineEventsClient = value;
                    if (titanTimelineEventsClient != null)
                    {
                        titanTimelineEventsClient.CallbackEvents.TimelineChanged += TimelineCallbackEvent_TimelineChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackChanged += TimelineCallbackEvent_TimelineTrackChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackTriggerGroupChanged += TimelineCallbackEvent_TimelineTrackTriggerGroupChanged;
                        titanTimelineEventsClient.CallbackEvents.TimelineTrackTriggerChanged += TimelineCallbackEvent_TimelineTrackTriggerChanged;
                    }
                }
            }
        }

        public virtual ITimelineEvents TitanTimelineEvents
        {
            get { return TitanTimelineEventsClient != null ? TitanTimelineEventsClient.Client : null; }
        }

        /// <summary>
        /// Creates the timeline, timeline-events and timecode clients. The events adaptor takes a
        /// setup action and a teardown action. Setup subscribes this client id to all four change
        /// kinds with allow-all filters. Teardown drops every subscription for the client id. It is
        /// assigned through the property so that its callbacks reach the handlers in the region
        /// below.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            titanTimelineClient = Session.GetClient<ITimeline>();
            TitanTimelineEventsClient = session.GetClient<ITimelineEvents, INotifyTimelineEventsEvents>(timelineEvents =>
            {
                timelineEvents.EventFrequency = 3;
                timelineEvents.Subscribe(TimelineEvents.TimelineChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                timelineEvents.Subscribe(TimelineEvents.TimelineTrackChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                timelineEvents.Subscribe(TimelineEvents.TimelineTrackTriggerGroupChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                timelineEvents.Subscribe(TimelineEvents.TimelineTrackTriggerChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
            },
            timelineEvents => timelineEvents.UnSubscribeAll(Session.ClientId.ClientId));

            // Transport actions such as PlayTimeline and SkipTimeline use this client, not the
            // timeline client.
            titanTimecodeClient = Session.GetClient<ITimecode>();
        }

        TitanClientAdaptor<ITimecode, INullInterface> titanTimecodeClient;
        public virtual ITimecode TitanTimecode
        {
            get { return titanTimecodeClient != null ? titanTimecodeClient.Client : null; }
        }

        /// <summary>
        /// After this the TitanTimeline, TitanTimelineEvents and TitanTimecode properties return
        /// null until the next connection.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            titanTimelineClient = null;
            titanTimelineEventsClient = null;
            titanTimecodeClient = null;
        }

        TitanToHandleMap<TimelineHandle> titanIdToHandleMap;
        /// <summary>
        /// Maps Titan timeline ids to their handles. GetAllHandles, GetTimelineHandle and
        /// ClaimHandle read it under Handles.SyncRoot. Replacing it disposes the previous map
        /// first.
        /// </summary>
        public TitanToHandleMap<TimelineHandle> TitanIdToHandleMap
        {
            get { return titanIdToHandleMap; }
            set
            {
                if (titanIdToHandleMap != null)
                    titanIdToHandleMap.Dispose();
                titanIdToHandleMap = value;
            }
        }

        private ConnectedHandleController connectedHandleCtrl;
        /// <summary>
        /// Same swap pattern as the other setters. The early return on an unchanged value keeps the
        /// three handlers from being attached twice.
        /// </summary>
        protected ConnectedHandleController ConnectedHandleCtrl
        {
            get { return connectedHandleCtrl; }
            set
            {
                if (connectedHandleCtrl == value)
                {
                    return;
                }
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
        /// If the connected item is not a timeline, the cast yields null and ConnectedTimeline is
        /// cleared.
        /// </summary>
        private void ConnectedHandleCtrl_OnConnectedHandle(object sender, (ITitanItemHandle Item1, bool) e)
        {
            ConnectHandle(e.Item1.AsHandle() as TimelineHandle);
        }

        private void ConnectedHandleCtrl_OnDisconnectHandle(object sender, ITitanItemHandle e)
        {
            // Any disconnect clears ConnectedTimeline, whatever handle was involved.
            ConnectHandle(null);
        }

        private void ConnectedHandleCtrl_OnFoundHandle(object sender, ITitanItemHandle handle)
        {
            // A found handle is treated like a connection: a timeline is connected, and anything
            // else clears it.
            ConnectHandle(handle.AsHandle() as TimelineHandle);
        }

        /// <summary>
        /// Names a deleted item by its ids, where 0 means "not set", so the level of the item
        /// follows from which ids are non-zero. Exactly one of the four flags is true for any set
        /// of ids. For example (5,0,0,0) is a timeline event, (5,2,0,0) a track, (5,2,7,0) a
        /// trigger group and (5,2,7,9) a trigger.
        /// </summary>
        public class TimelineEventArgs : EventArgs
        {

            public TimelineEventArgs(int timelineId, int trackId = 0, int triggerGroupId = 0, int triggerId = 0)
            {
                TimelineId = timelineId;
                TrackId = trackId;
                TriggerGroupId = triggerGroupId;
                TriggerId = triggerId;
            }

            public int TimelineId { get; private set; }
            public int TrackId { get; private set; }
            public int TriggerGroupId { get; private set; }
            public int TriggerId { get; private set; }

            public bool IsTimelineEvent
            {
                get
                {
                    return TrackId == 0 && TriggerGroupId == 0 && TriggerId == 0;
                }
            }

            public bool IsTrackEvent
            {
                get
                {
                    return TrackId != 0 && TriggerGroupId == 0 && TriggerId == 0;
                }
            }

            public bool IsTriggerGroupEvent
            {
                get
                {
                    // TrackId is not checked, so a group id with no track id still counts as a
                    // trigger-group event.
                    return TriggerGroupId != 0 && TriggerId == 0;
                }
            }

            public bool IsTriggerEvent
            {
                get
                {
                    return TriggerId != 0;
                }
            }
        }

        /// <summary>
        /// Raised for timeline, track and trigger deletions reported by Titan, and for timelines
        /// removed through Delete.
        /// </summary>
        public event EventHandler<TimelineEventArgs> TimelineItemDeleted;

        protected void OnTimelineItemDeleted(int timelineId, int trackId = 0, int triggerGroupId = 0, int triggerId = 0)
        {
            // Arguments are only built when there is at least one subscriber.
            if (TimelineItemDeleted != null)
            {
                TimelineEventArgs args = new TimelineEventArgs(timelineId, trackId, triggerGroupId, triggerId);
                TimelineItemDeleted(this, args);
            }
        }

        #region Callback Event Handlers

        /// <summary>
        /// Handles timeline-level changes item by item. A FaderLevel metadata change takes the
        /// cheap fader-only path, and any other metadata change queues a full refresh. New branch
        /// list or selection, creation and unknown change types first make sure a cache entry
        /// exists, then queue a refresh. Deletions are queued so subscribers are told before the
        /// entry is removed.
        /// </summary>
        private void TimelineCallbackEvent_TimelineChanged(object sender, TimelineChangedEventArgs e)
        {
            foreach (TimelineChangedData data in e.TimelineStates.Items)
            {
                switch (data.ChangeType)
                {
                    case AcwTimelineChangeType.kAcwTimelineChange_MetaData:
                        // PropertyId arrives as a name; nameof gives "FaderLevel", so "FaderLevel"
                        // takes the fader path while, say, "Legend" falls to UpdateInfoItemAsync.
                        if (data.PropertyId == nameof(TimelineProperties.FaderLevel))
                        {
                            UpdateTimelineFaderLevelAsync(data.TimelineId, data.TimelineLevel, data.ClientId);
                        }
                        else
                        {
                            UpdateInfoItemAsync(data.TimelineId);
                        }
                        break;
                    case AcwTimelineChangeType.kAcwTimelineChange_NewBranchList:
                    case AcwTimelineChangeType.kAcwTimelineChange_NewBranchSelection:
                        // Ensures a cache entry exists for a timeline first seen here before the
                        // refresh is queued.
                        EnsureItemExists(data.TimelineId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                    case AcwTimelineChangeType.Created:
                        EnsureItemExists(data.TimelineId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                    case AcwTimelineChangeType.Deleted:
                        // OnTimelineItemDeleted runs before InfoItemDeleted, so
                        // TimelineItemDeleted subscribers run while the cache entry still exists.
                        asyncWorkQueue.UniqueInvoke(data.TimelineId, (Action)(() => 
                            {
                                OnTimelineItemDeleted(data.TimelineId);
                                InfoItemDeleted(data.TimelineId);
                            }));
                        break;
                    default:
                        EnsureItemExists(data.TimelineId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                }
            }
        }

        /// <summary>
        /// Track-level changes. TrackId 0 means the change concerns the whole timeline, so the
        /// timeline is refreshed. Metadata refreshes only that track. A deletion removes the track
        /// info, raises TimelineItemDeleted with the timeline and track ids, and then refreshes the
        /// timeline so its TracksInfo drops the track. Anything else refreshes the timeline.
        /// </summary>
        private void TimelineCallbackEvent_TimelineTrackChanged(object sender, TimelineTrackChangedEventArgs e)
        {
            foreach (TimelineTrackChangedData data in e.TrackStates.Items)
            {
                if (data.TrackId == 0)
                {
                    UpdateInfoItemAsync(data.TimelineId);
                    continue;
                }
                switch (data.ChangeType)
                {
                    case AcwTimelineChangeType.kAcwTimelineChange_MetaData:
                        TimelineTracks.UpdateTrackAsync(data.TrackId);
                        break;
                    case AcwTimelineChangeType.Deleted:
                        asyncWorkQueue.UniqueInvoke(data.TrackId, (Action)(() =>
                            {
                                TimelineTracks.TimelineTrackInfoDeleted(data.TrackId);
                                OnTimelineItemDeleted(data.TimelineId, data.TrackId);
                                UpdateInfoItemAsync(data.TimelineId);
                            }));
                        break;
                    default:
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                }
            }
        }

        /// <summary>
        /// Trigger-group changes. TrackId 0 refreshes the timeline, and metadata refreshes the
        /// owning track. Activate and Deactivate only flip the group's active flag, with no fetch.
        /// Created refreshes the timeline. Any other change type causes no update here.
        /// </summary>
        private void TimelineCallbackEvent_TimelineTrackTriggerGroupChanged(object sender, TimelineTrackTriggerGroupChangedEventArgs e)
        {
            foreach (TimelineTriggerGroupChangedData data in e.TriggerGroupStates.Items)
            {
                if (data.TrackId == 0)
                {
                    UpdateInfoItemAsync(data.TimelineId);
                    continue;
                }
                switch (data.ChangeType)
                {
                    case AcwTimelineChangeType.kAcwTimelineChange_MetaData:
                        TimelineTracks.UpdateTrackAsync(data.TrackId);
                        break;
                    case AcwTimelineChangeType.kAcwTimelineChange_Activate:
                        TimelineTriggerGroups.UpdateTriggerGroupActiveFlag(data.TriggerGroupId, true);
                        break;
                    case AcwTimelineChangeType.kAcwTimelineChange_Deactivate:
                        TimelineTriggerGroups.UpdateTriggerGroupActiveFlag(data.TriggerGroupId, false);
                        break;
                    case AcwTimelineChangeType.Created:
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                }
            }
        }

        /// <summary>
        /// Trigger changes, routed by which ids are set. Both the track id and the trigger id at 0
        /// refresh the timeline, and only the trigger id at 0 refreshes the track. Otherwise the
        /// change type decides. Where a trigger has no group id, its trigger id is used as the
        /// group key: group 0 with trigger 42 refreshes group 42, while group 17 with trigger 42
        /// refreshes group 17.
        /// </summary>
        private void TimelineCallbackEvent_TimelineTrackTriggerChanged(object sender, TimelineTrackTriggerChangedEventArgs e)
        {
            foreach (TimelineTrackTriggerChangedData data in e.TriggerStates.Items)
            {
                if (data.TrackId == 0 && data.TriggerId == 0)
                {
                    UpdateInfoItemAsync(data.TimelineId);
                    continue;
                }
                if (data.TriggerId == 0)
                {
                    TimelineTracks.UpdateTrackAsync(data.TrackId);
                    continue;
                }
                switch (data.ChangeType)
                {
                    case AcwTimelineChangeType.kAcwTimelineChange_MetaData:
                        // A Time change is refreshed at track level. Here continue goes on to the
                        // next item, which has the same effect as break because nothing follows
                        // the switch.
                        if (data.PropertyId == nameof(TimelineTriggerProperties.Time))
                        {
                            TimelineTracks.UpdateTrackAsync(data.TrackId);
                            continue;
                        }
                        TimelineTriggerGroups.UpdateTriggerGroupAsync((data.TriggerGroupId == 0) ? data.TriggerId : data.TriggerGroupId);
                        break;
                    case AcwTimelineChangeType.Deleted:
                        // Queued with the trigger id as key. It removes the group info by the same
                        // id rule, raises TimelineItemDeleted with all four ids, and then
                        // refreshes the track.
                        asyncWorkQueue.UniqueInvoke(data.TriggerId, (Action)(() =>
                            {
                                TimelineTriggerGroups.TimelineTriggerGroupInfoDeleted((data.TriggerGroupId == 0) ? data.TriggerId : data.TriggerGroupId);
                                OnTimelineItemDeleted(data.TimelineId, data.TrackId, data.TriggerGroupId, data.TriggerId);
                                TimelineTracks.UpdateTrackAsync(data.TrackId);
                            }));
                        break;
                    default:
                        UpdateInfoItemAsync(data.TimelineId);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns null for handles that are not timelines.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                return GetInfoItem(cueHandle.TitanId);
            }
            return null;
        }

        public TimelineStateInfo GetTimelineInfo(int id)
        {
            // Cache entries come from CreateInfoItem, which always builds a TimelineStateInfo, so
            // this cast matches them.
            return (TimelineStateInfo)GetInfoItem(id);
        }

        /// <summary>
        /// Registers the client for updates of the handle's timeline; other handle types are
        /// ignored.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                RegisterInfoClient(client, cueHandle.TitanId);
            }
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                DeRegisterInfoClient(client, cueHandle.TitanId);
            }
        }

        /// <summary>
        /// Uses the legend when it is set, otherwise "Timeline " plus the user number, for example
        /// "Timeline 12". Returns an empty string for non-timeline handles or uncached timelines.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TimelineStateInfo info = GetTimelineInfo(cueHandle.TitanId);
                if (info != null)
                {
                    if (!string.IsNullOrEmpty(info.Legend))
                    {
                        return info.Legend;
                    }
                    return string.Format("Timeline {0}", info.UserNumber);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// For each handle with a non-zero Titan id, the handle slot is released first and then
        /// Titan is asked to delete the timeline. A fault is logged and the loop goes on, and
        /// TimelineItemDeleted is raised for that id whether or not the delete succeeded.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (Handle handle in handles)
            {
                TimelineHandle currentHandle = handle as TimelineHandle;
                if (currentHandle.TitanId != 0)
                {
                    Handles.ReleaseHandle(token, currentHandle);
                    GetInfo(currentHandle);
                    try
                    {
                        TitanTimeline.DeleteTimeline(token, currentHandle.TitanId, Session.ClientId);
                    }
                    catch (FaultException fe)
                    {
                        ExceptionManager.LogException(fe, System.Diagnostics.TraceEventType.Error);
                    }
                    OnTimelineItemDeleted(currentHandle.TitanId);
                }
            }
        }

        /// <summary>
        /// For each timeline source, Titan copies the timeline. When copyLegend is set, the
        /// source's cached legend is written to the copy. The destination handle is then claimed
        /// under the handle lock and takes the source handle's properties. Non-timeline sources are
        /// skipped. A TitanException fault becomes a menu error and stops the remaining copies.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            foreach (HandleAndDestinationIndex source in srcHandles)
            {
                TimelineHandle sourceHandle = source.Handle as TimelineHandle;
                if (sourceHandle == null)
                {
                    continue;
                }
                try
                {
                    int id = TitanTimeline.CopyTimeline(token, sourceHandle.TitanId);
                    if (copyLegend)
                    {
                        TitanTimeline.SetTimelinePropertyValue(token, id, new TitanProperty<TimelineProperties>(TimelineProperties.Legend, GetLegend(sourceHandle)));
                    }
                    lock (Handles.SyncRoot)
                    {
                        TimelineHandle destHandle = new TimelineHandle(destGroup, destPage, source.DestinationIndex, id);
                        ClaimHandle(token, destHandle);
                        destHandle.CopyProperties(sourceHandle);
                    }
                }
                catch (FaultException<TitanException> fe)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy Timeline.", fe);
                }

            }
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Moving only changes the handle's position; the timeline on the server is untouched.
            Handles.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            // A link is made as a copy with its legend, so it produces a separate timeline through
            // CopyTimeline.
            Copy(token, new HandleAndDestinationIndex(srcHandle, destIndex).ToEnumerable(), destGroup, destPage, true);
        }

        public bool IsAllowedGroup(Handle handle, string group)
        {
            // Answers false for every handle and group.
            return false;
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Only sends the new legend to Titan. The cached Legend changes later, when the resulting
        /// change callback leads to a refresh.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TitanTimeline.SetTimelinePropertyValue(token, cueHandle.TitanId, new TitanProperty<TimelineProperties>(TimelineProperties.Legend, newLegend));
            }
        }

        /// <summary>
        /// Returns an empty string, never null, when there is no handle, info or legend.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TimelineStateInfo info = GetTimelineInfo(cueHandle.TitanId);
                if (info != null && info.Legend != null)
                {
                    return info.Legend;
                }
            }
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        /// <summary>
        /// Reads Icon from the cached info and returns 0 when the handle is not a cached timeline.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TimelineStateInfo info = GetTimelineInfo(cueHandle.TitanId);
                if (info != null)
                {
                    return info.Icon;
                }
            }
            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Timeline handles cannot be turned into another handle type.
            throw new NotSupportedException();
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TimelineStateInfo info = GetTimelineInfo(cueHandle.TitanId);
                if (info != null)
                {
                    return info.UserNumber;
                }
            }
            return AcwUserNumber.Empty;
        }

        /// <summary>
        /// A timeline's own current number counts as free, so keeping the number unchanged is
        /// accepted. For example, a timeline numbered 5 asked about 5 gets true. Asked about 6 when
        /// a cue already has 6, it gets false. Without a timeline client the answer is false.
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null)
            {
                TimelineStateInfo info = cueHandle.Info;
                if (info != null)
                {
                    if (info.UserNumber == userNumber)
                    {
                        return true;
                    }
                }
            }
            if (TitanTimeline == null)
            {
                return false;
            }
            return !CueLibrary.DoesUserNumberExist(userNumber);
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // The search runs in the cue library from start, without regard to the handle.
            return CueLibrary.GetNextFreeUserNumber(start, true);
        }

        public bool CanSetUserNumber { get { return true; } }

        /// <summary>
        /// Only sent when no item already has the number; otherwise the call does nothing.
        /// </summary>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            TimelineHandle cueHandle = handle as TimelineHandle;
            if (cueHandle != null && !CueLibrary.DoesUserNumberExist(userNumber))
            {
                CueLibrary.SetUserNumber(token, cueHandle.TitanId, userNumber);
            }
        }

        /// <summary>
        /// The mapping alone decides which ids change.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            CueLibrary.SetUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// Handles whose info is not cached, or that are not timelines, are skipped. Several
        /// handles for one timeline write the same key, so each id appears once.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            Dictionary<int, AcwUserNumber> userNumberMapping = new Dictionary<int, AcwUserNumber>();

            foreach (TimelineStateInfo info in handles.Select(h => (TimelineStateInfo)GetInfo(h)))
            {
                if (info != null)
                {
                    userNumberMapping[info.TitanId] = info.UserNumber;
                }
            }

            return userNumberMapping;
        }

        /// <summary>
        /// Each handle is cast straight to TimelineHandle. The ignore list becomes a set of Titan
        /// ids, and start is passed by reference so the cue library can move it forward for the
        /// caller.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            IEnumerable<int> titanIds = handles.Select(h => ((TimelineHandle)h).TitanId);
            HashSet<int> titanIdsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((TimelineHandle)h).TitanId));

            return CueLibrary.GetSequentialUserNumberMapping(titanIds, titanIdsToIgnore, ref start, first);
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // Keeps handles whose type is handleType itself or derives from it.
            return TitanIdToHandleMap.AllHandles.Where(item => handleType.IsAssignableFrom(item.GetType()));
        }

        /// <summary>
        /// A Titan id of 0 from the cue library means no item has that number.
        /// </summary>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            int titanId = CueLibrary.GetTitanIdFromUserNumber(userNumber);
            if (titanId != 0)
            {
                return GetTimelineHandle(titanId);
            }
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return GetTimelineHandle(id);
        }

        /// <summary>
        /// Under Handles.SyncRoot, returns the mapped handle when there is one. Otherwise, if Titan
        /// reports the timeline exists, it creates a handle in group "Unassigned" at page 0, index
        /// 0 and claims it as unassigned. Holding the lock across the check and the creation keeps
        /// two callers from making two handles for one id. Returns null when Titan does not know
        /// the id.
        /// </summary>
        public TimelineHandle GetTimelineHandle(int id)
        {
            lock (Handles.SyncRoot)
            {
                if (TitanIdToHandleMap.TryGetValue(id, out var handle))
                {
                    return handle;
                }
                else if (TitanTimeline.TimelineExists(id))
                {
                    handle = new TimelineHandle("Unassigned", 0, 0, id);
                    Handles.ClaimUnassignedHandle(handle);
                    return handle;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs only with a timeline client and when the type is null or TimelineHandle. Calling
        /// GetTimelineHandle for every server timeline creates unassigned handles for any not yet
        /// mapped; trigger groups are then synced the same way.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (TitanTimeline != null)
            {
                if (handleType == null || handleType == typeof(TimelineHandle))
                {
                    foreach (TimelineInfo info in TitanTimeline.GetAllTimelineInformation())
                    {
                        GetTimelineHandle(info.Id);
                    }
                    TimelineTriggerGroups.SynchroniseHandlesWithTitan(null);
                }
            }
        }

        /// <summary>
        /// Ids Titan does not know are dropped. QuickAssign is skipped when none are found, and the
        /// handles found are returned either way.
        /// </summary>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            List<Handle> foundHandles = new List<Handle>();
            foreach (int titanId in titanIds)
            {
                TimelineHandle handle = GetTimelineHandle(titanId);
                if (handle != null)
                {
                    foundHandles.Add(handle);
                }
            }

            if (foundHandles.Any())
            {
                Handles.QuickAssign(foundHandles, unassigned);
            }

            return foundHandles;
        }

        #region Context menu handling code

        /// <summary>
        /// If the id already has a handle, that handle is moved to the reference position, with
        /// swapping allowed, and returned. Otherwise the reference handle itself is claimed.
        /// Callers get back whichever handle ends up owning the id.
        /// </summary>
        private TimelineHandle ClaimHandle(AcwTransactionToken token, TimelineHandle referenceHandle)
        {
            lock (Handles.SyncRoot)
            {
                if (TitanIdToHandleMap.TryGetValue(referenceHandle.TitanId, out var handle))
                {
                    Handles.MoveHandle(token, handle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                    return handle;
                }
                Handles.ClaimHandle(token, referenceHandle);
                return referenceHandle;
            }
        }

        /// <summary>
        /// Read from user settings on each access, so a changed setting applies on the next use.
        /// </summary>
        public AcwTimeSpan DefaultTriggerLength { get { return (AcwTimeSpan)Provider.GetPropertyValue("UserSettings.Timelines.DefaultTriggerLength"); } }

        public AcwTimeSpan SkipLength { get { return (AcwTimeSpan)Provider.GetPropertyValue("UserSettings.Timelines.SkipLength"); } }

        public bool IsTimelineConnected
        {
            get
            {
                return isTimelineConnectedProperty.Value;
            }
            set
            {
                isTimelineConnectedProperty.Value = value;
            }
        }

        public TimelineHandle ConnectedTimeline
        {
            get
            {
                return connectedTimelineProperty.Value;
            }
            set
            {
                connectedTimelineProperty.Value = value;
            }
        }

        /// <summary>
        /// Only changes authored by someone other than the owner update IsTimelineConnected. For
        /// example, an outside write of null sets it false, and a timeline sets it true.
        /// </summary>
        [MenuPropertyChanged("ConnectedTimeline")]
        protected void ConnectedTimeline_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs valueChangedArgs = args as ActionParameterChangedEventArgs;
            if (valueChangedArgs != null && valueChangedArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                IsTimelineConnected = valueChangedArgs.NewValue != null;
            }
        }

        /// <summary>
        /// Creates the timeline, sets the legend only when it is non-empty, then adds one track
        /// with legend "Track 1", all under the caller's token. A new timeline therefore always has
        /// a track for CreateTriggerAtTime to pick.
        /// </summary>
        private int CreateTimeline(AcwTransactionToken token, string legend)
        {
            int id = TitanTimeline.CreateTimeline(token);
            if (!String.IsNullOrEmpty(legend))
            {
                TitanTimeline.SetTimelinePropertyValue(token, id, new TitanProperty<TimelineProperties>(TimelineProperties.Legend, legend));
            }
            int trackId = TitanTimeline.CreateTrack(token, id);
            TitanTimeline.SetTimelineTrackPropertyValue(token, id, trackId, new TitanProperty<TimelineTrackProperties>(TimelineTrackProperties.Legend, "Track 1"));
            return id;
        }

        /// <summary>
        /// Records a new timeline into an empty, allowed slot. The pending legend from the playback
        /// controller is used and then cleared, so the next recording does not reuse it. A
        /// disallowed group raises a menu error, and an occupied slot raises one naming the handle
        /// already there.
        /// </summary>
        [MenuAction("StoreTimeline", "Record Timeline")]
        public void StoreTimeline(string group, int index)
        {
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            Handle hndl = new HandleReference(Handles.Group(group), index);
            if (Handles.Vacant(hndl))
            {
                if (Handles.IsAllowedGroup<TimelineHandle>(hndl.Group))
                {
                    int id = CreateTimeline(token, Playbacks.PendingLegend);
                    Playbacks.PendingLegend = string.Empty;
                    ClaimHandle(token, new TimelineHandle(Handles.Group(hndl.Group), hndl.Index, id));
                }
                else
                {
                    throw new ObvolinMenuErrorReportException("You can't record a timeline there");
                }
            }
            else
            {
                Handle handle = Handles.GetHandle(hndl.Group, hndl.Index);
                if (handle != null)
                {
                    throw new ObvolinMenuErrorReportException("Handle is in use for " + handle.Description);
                }
            }
        }

        internal void SetTimelinePropertyValue(int timelineId, TimelineProperties propertyId, object propertyValue)
        {
            // The edit token is keyed by timeline id and property.
            AcwTransactionToken token = Session.CreatePropertyEditToken(timelineId, propertyId);
            TitanTimeline.SetTimelinePropertyValue(token, timelineId, new TitanProperty<TimelineProperties>(propertyId, propertyValue));
        }

        [MenuAction("CreateTimelineTrack", "Create Timeline Track")]
        public void CreateTimelineTrack(int timelineId, string legend)
        {
            // A plain session token; the new track's legend is set under the same token as its
            // creation.
            AcwTransactionToken token = Session.CreateToken();
            int trackId = TitanTimeline.CreateTrack(token, timelineId);
            TitanTimeline.SetTimelineTrackPropertyValue(token, timelineId, trackId, new TitanProperty<TimelineTrackProperties>(TimelineTrackProperties.Legend, legend));
        }

        /// <summary>
        /// An empty id list does nothing and fires no event. For each track, the handles of its
        /// trigger groups are released before the track is deleted. The timeline and every listed
        /// track must already be in the cache. OperationComplete fires once after all deletions.
        /// </summary>
        [MenuAction("DeleteTracks", "Delete Timeline Tracks")]
        public void DeleteTracks(int timelineId, IEnumerable<int> trackIds)
        {
            if (trackIds.Any())
            {
                AcwTransactionToken token = Session.CreateScriptToken(null, false);
                TimelineStateInfo info = GetTimelineInfo(timelineId);
                foreach (int trackId in trackIds)
                {
                    foreach (TimelineTriggerGroupHandle handle in info.TracksInfo[trackId].TriggerGroups)
                    {
                        Handles.ReleaseHandle(token, handle);
                    }
                    TitanTimeline.DeleteTimelineTrack(token, timelineId, trackId, Session.ClientId);
                }
                Provider.BeginFireEvent("Timelines.OperationComplete");
            }
        }

        [MenuAction("ToggleTrackMute", "Toggle Track Mute")]
        public void ToggleTrackMute(int timelineId, int trackId)
        {
            // The token is keyed by the track id and the property name; the value sent is a
            // PropertyDelta, not a plain bool.
            AcwTransactionToken token = Session.CreatePropertyEditToken(trackId, nameof(TimelineTrackProperties.Enabled));
            TitanTimeline.SetTimelineTrackPropertyValue(token, timelineId, trackId, new TitanProperty<TimelineTrackProperties>(TimelineTrackProperties.Enabled, new PropertyDelta(true)));
        }

        [MenuAction("ToggleTrackLock", "Toggle Track Lock")]
        public void ToggleTrackLock(int timelineId, int trackId)
        {
            // Same pattern as ToggleTrackMute, applied to the Locked property.
            AcwTransactionToken token = Session.CreatePropertyEditToken(trackId, nameof(TimelineTrackProperties.Locked));
            TitanTimeline.SetTimelineTrackPropertyValue(token, timelineId, trackId, new TitanProperty<TimelineTrackProperties>(TimelineTrackProperties.Locked, new PropertyDelta(true)));
        }

        [MenuAction("ToggleTrackSolo", "Toggle Track Solo")]
        public void ToggleTrackSolo(int timelineId, int trackId)
        {

        }

        [MenuAction("ToggleTrackRelease", "Toggle Track Release")]
        public void ToggleTrackRelease(int timelineId, int trackId)
        {

        }

        [MenuAction("ToggleTrackViewMode", "Toggle Track ViewMode")]
        public void ToggleTrackViewMode(int timelineId, int trackId)
        {

        }

        public bool InTriggerCreationMenu
        {
            get
            {
                return inTriggerCreationMenuProperty.Value;
            }
            set
            {
                inTriggerCreationMenuProperty.Value = value;
            }
        }

        public TimelineTriggerTypes TriggerRecordType
        {
            get
            {
                return triggerRecordTypeProperty.Value;
            }
            set
            {
                triggerRecordTypeProperty.Value = value;
            }
        }

        /// <summary>
        /// Names that are not members of TimelineTriggerTypes are ignored. Enum.IsDefined matches
        /// string names case-sensitively, so "Playback" is accepted and "playback" is ignored.
        /// </summary>
        [MenuAction("SetTriggerRecordType")]
        public void SetTriggerRecordType(string recordType)
        {
            if (Enum.IsDefined(typeof(TimelineTriggerTypes), recordType))
            {
                TriggerRecordType = (TimelineTriggerTypes)Enum.Parse(typeof(TimelineTriggerTypes), recordType);
            }
        }

        /// <summary>
        /// Only the first handle is checked. A PlaybackHandle selects Playback; anything else
        /// leaves the type unchanged.
        /// </summary>
        [MenuAction("SetTriggerRecordTypeFromHandles")]
        public void SetTriggerRecordTypeFromHandles(IEnumerable<Handle> sourceHandles)
        {
            if (sourceHandles.Any() && sourceHandles.First() is PlaybackHandle)
            {
                TriggerRecordType = TimelineTriggerTypes.Playback;
            }
        }

        /// <summary>
        /// Uses the first unlocked track in TracksInfo order and passes the timecode's time on to
        /// CreateTrigger. Nothing happens when the timeline is uncached or every track is locked.
        /// </summary>
        [MenuAction("CreateTriggerAtTime", "Create Trigger")]
        public void CreateTriggerAtTime(Handle handle, TimecodeTime time)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                if (timelineHandle.Info.TracksInfo.Values.Any(t => !t.Locked))
                {
                    int trackId = timelineHandle.Info.TracksInfo.Values.First(t => !t.Locked).TitanId;
                    CreateTrigger(timelineHandle.TitanId, trackId, time.Time);
                }
            }
        }

        /// <summary>
        /// Dispatches on TriggerRecordType. Playback either hands off to the creation menu through
        /// an event or records a cue at once. WaitForGo stores a trigger group with no playbacks
        /// under its own token. Other types do nothing.
        /// </summary>
        [MenuAction("CreateTrigger", "Create Trigger")]
        public void CreateTrigger(int timelineId, int trackId, TimeSpan time)
        {
            switch (TriggerRecordType)
            {
                case TimelineTriggerTypes.Playback:
                    if (InTriggerCreationMenu)
                    {
                        Provider.BeginFireEvent("Timelines.CreatePlaybackTrigger", new ActionParameter("timelineId", timelineId), new ActionParameter("trackId", trackId), new ActionParameter("time", time));
                    }
                    else
                    {
                        // Forcing PlaybackCue keeps StorePlaybackForTrigger from raising its
                        // error.
                        Playbacks.PlaybackRecordType = RecordType.PlaybackCue;
                        RecordPlaybackTrigger(timelineId, trackId, time);
                    }
                    break;
                case TimelineTriggerTypes.WaitForGo:
                    TimelineTriggerGroups.StoreTriggerGroup(Session.CreateToken("Add Wait for Go"), timelineId, trackId, null, TimelineTriggerTypes.WaitForGo, time);
                    FireTriggerCreatedEvent(timelineId);
                    break;
            }
        }

        /// <summary>
        /// Picks the first unlocked track and lets the trigger-group controller place the trigger
        /// at the live time. With recordNew, one new cue is stored first. Otherwise the context
        /// selection's playback ids are used, and the trigger is skipped when there are none.
        /// TriggerCreated fires whenever an unlocked track exists, even if nothing was stored.
        /// </summary>
        [MenuAction("CreateTriggerAtLiveTime", "Create Trigger")]
        public void CreateTriggerAtLiveTime(Handle handle, bool recordNew)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                if (timelineHandle.Info.TracksInfo.Values.Any(t => !t.Locked))
                {
                    int trackId = timelineHandle.Info.TracksInfo.Values.First(t => !t.Locked).TitanId;
                    switch (TriggerRecordType)
                    {
                        case TimelineTriggerTypes.Playback:
                            AcwTransactionToken token = Session.CreateScriptToken("Record Playback Trigger", false);
                            IEnumerable<int> playbacks;
                            if (recordNew)
                            {
                                playbacks = Enumerable.Repeat(StorePlaybackForTrigger(token), 1);
                            }
                            else
                            {
                                // A deferred query, so the context handles are read by Any and
                                // again when the trigger group is stored.
                                playbacks = Handles.ContextHandles.Where(h => h is PlaybackHandle).Select(h => ((PlaybackHandle)h).PlaybackId);
                            }
                            if (playbacks.Any())
                            {
                                TimelineTriggerGroups.StoreTriggerGroupAtLiveTime(token, timelineHandle.TitanId, trackId, playbacks, TimelineTriggerTypes.Playback);
                            }
                            break;
                        case TimelineTriggerTypes.WaitForGo:
                            TimelineTriggerGroups.StoreTriggerGroupAtLiveTime(Session.CreateToken("Add Wait for Go"), timelineHandle.TitanId, trackId, null, TimelineTriggerTypes.WaitForGo);
                            break;
                    }
                    FireTriggerCreatedEvent(timelineHandle.TitanId);
                }
            }
        }

        private void FireTriggerCreatedEvent(int timelineId)
        {
            Provider.BeginFireEvent("Timelines.TriggerCreated");
        }

        /// <summary>
        /// Records a cue and stores the trigger group that fires it under one script token.
        /// </summary>
        [MenuAction("RecordPlaybackTrigger", "Record Playback Trigger")]
        public void RecordPlaybackTrigger(int timelineId, int trackId, TimeSpan time)
        {
            AcwTransactionToken token = Session.CreateScriptToken("Record Playback Trigger", false);
            int playbackId = StorePlaybackForTrigger(token);
            TimelineTriggerGroups.StoreTriggerGroup(token, timelineId, trackId, Enumerable.Repeat(playbackId, 1), TimelineTriggerTypes.Playback, time);
            FireTriggerCreatedEvent(timelineId);
        }

        /// <summary>
        /// Returns zero time at the timer's frame rate when the timeline has a timer with loaded
        /// info, and at 30 fps otherwise.
        /// </summary>
        [MenuAction("GetZeroTimecodeTime")]
        public ObservableTimecodeTime GetZeroTimecodeTime(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.TimerHandle != null && timelineHandle.TimerHandle.Info != null && timelineHandle.TimerHandle.Info.Info != null)
            {
                return new ObservableTimecodeTime(TimecodeTime.ZeroWithRate(timelineHandle.TimerHandle.Info.Info.FrameRate));
            }
            return new ObservableTimecodeTime(TimecodeTime.ZeroWithRate(AcwFrameRate.Fps30));
        }

        /// <summary>
        /// Only the PlaybackCue record type is allowed; the cue goes to the next free handle of the
        /// Timeline group, and any other record type raises a menu error.
        /// </summary>
        private int StorePlaybackForTrigger(AcwTransactionToken token)
        {
            if (Playbacks.PlaybackRecordType == RecordType.PlaybackCue)
            {
                return Playbacks.StorePlaybackCue(token, Handles.Group(TimelineHandleGroupName).NextFreeHandle(), false);
            }
            else
            {
                throw new ObvolinMenuErrorReportException("Only cues may be recorded directly into Timelines.");
            }
        }

        /// <summary>
        /// Only PlaybackHandles count. If there are none, no group is stored, but TriggerCreated
        /// still fires.
        /// </summary>
        [MenuAction("CreatePlaybackTriggerReference", "Create Playback Trigger Reference")]
        public void CreatePlaybackTriggerReference(int timelineId, int trackId, TimeSpan time, IEnumerable<Handle> sourceHandles)
        {
            AcwTransactionToken token = Session.CreateToken("Create Playback Trigger Reference");
            IEnumerable<int> playbackIds = sourceHandles.Where(h => h is PlaybackHandle).Select(h => ((PlaybackHandle)h).PlaybackId);
            if (playbackIds.Any())
            {
                TimelineTriggerGroups.StoreTriggerGroup(token, timelineId, trackId, playbackIds, TimelineTriggerTypes.Playback, time);
            }
            FireTriggerCreatedEvent(timelineId);
        }

        internal void SetTimelineTrackTriggerPropertyValue(int timelineId, int trackId, int triggerId, TimelineTriggerProperties propertyId, object value)
        {
            AcwTransactionToken token = Session.CreatePropertyEditToken(triggerId, propertyId);
            TitanTimeline.SetTimelineTrackTriggerPropertyValue(token, timelineId, trackId, triggerId, new TitanProperty<TimelineTriggerProperties>(propertyId, value));
        }

        internal void SetTimelineTrackTriggerPropertyValues(int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TimelineTriggerProperties propertyId, object value)
        {
            // The token is keyed by the first trigger's id, or by 0 when the list is empty.
            AcwTransactionToken token = Session.CreatePropertyEditToken(triggers.Select(t => t.TriggerId).FirstOrDefault(), propertyId);
            TitanTimeline.SetTimelineTrackTriggerPropertyValues(token, timelineId, triggers, new TitanProperty<TimelineTriggerProperties>(propertyId, value));
        }

        internal void SetTimelineTrackTriggerActionPropertyValues(int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TimelineActionProperties propertyId, object value)
        {
            // The property name string, not the enum, keys the token here.
            AcwTransactionToken token = Session.CreatePropertyEditToken(triggers.Select(t => t.TriggerId).FirstOrDefault(), propertyId.ToString());
            TitanTimeline.SetTimelineTrackTriggerActionPropertyValues(token, timelineId, triggers, new TitanProperty<TimelineActionProperties>(propertyId, value));
        }

        internal void SetTimelineTrackTriggerGroupPropertyValues(int timelineId, IEnumerable<AcwTimelineTrackTriggerGroupPair> triggerGroups, TimelineTriggerGroupProperties propertyId, object value)
        {
            // Keyed by the first group id, or by 0 for an empty list.
            AcwTransactionToken token = Session.CreatePropertyEditToken(triggerGroups.Select(g => g.TriggerGroupId).FirstOrDefault(), propertyId);
            TitanTimeline.SetTimelineTrackTriggerGroupPropertyValues(token, timelineId, triggerGroups, new TitanProperty<TimelineTriggerGroupProperties>(propertyId, value));
        }

        [MenuAction("PlayTimelineById")]
        public void PlayTimelineById(int timelineId)
        {
            // Looking up by id may create an unassigned handle. An unknown id gives null, and
            // PlayTimeline then does nothing.
            PlayTimeline(GetTimelineHandle(timelineId));
        }

        /// <summary>
        /// Transport acts on the timeline's timecode, so the timeline must be cached for its
        /// TimecodeId to be known.
        /// </summary>
        [MenuAction("PlayTimeline")]
        public void PlayTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.Play(timelineHandle.Info.TimecodeId);
            }
        }

        [MenuAction("PauseTimelineById")]
        public void PauseTimelineById(int timelineId)
        {
            PauseTimeline(GetTimelineHandle(timelineId));
        }

        [MenuAction("PauseTimeline")]
        public void PauseTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.Pause(timelineHandle.Info.TimecodeId);
            }
        }

        [MenuAction("PlayPauseTimeline")]
        public void PlayPauseTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.TogglePause(timelineHandle.Info.TimecodeId);
            }
        }

        /// <summary>
        /// Restart comes before Play so playback begins from the start.
        /// </summary>
        [MenuAction("PlayResetTimeline")]
        public void PlayResetTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.Restart(timelineHandle.Info.TimecodeId);
                TitanTimecode.Play(timelineHandle.Info.TimecodeId);
            }
        }

        [MenuAction("ResetTimelineById")]
        public void ResetTimelineById(int timelineId)
        {
            ResetTimeline(GetTimelineHandle(timelineId));
        }

        /// <summary>
        /// Resets the local cursor and restarts the timecode without playing.
        /// </summary>
        [MenuAction("ResetTimeline")]
        public void ResetTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                timelineHandle.Info.ResetCursorPosition();
                TitanTimecode.Restart(timelineHandle.Info.TimecodeId);
            }
        }

        [MenuAction("PlayTimelineFromTimeById")]
        public void PlayTimelineFromTimeById(int timelineId, TimecodeTime time)
        {
            PlayTimelineFromTime(GetTimelineHandle(timelineId), time);
        }

        /// <summary>
        /// With no time given, playback starts from the cached cursor position, read at 30 fps.
        /// </summary>
        [MenuAction("PlayTimelineFromTime")]
        public void PlayTimelineFromTime(Handle handle, TimecodeTime time = null)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.SetCurrentTime(timelineHandle.Info.TimecodeId, time ?? new TimecodeTime(timelineHandle.Info.CursorPosition, AcwFrameRate.Fps30));
                TitanTimecode.Play(timelineHandle.Info.TimecodeId);
            }
        }

        [MenuAction("PlayTimelineFromCursorById")]
        public void PlayTimelineFromCursorById(int timelineId)
        {
            PlayTimelineFromCursor(GetTimelineHandle(timelineId));
        }

        [MenuAction("PlayTimelineFromCursor")]
        public void PlayTimelineFromCursor(Handle handle)
        {
            PlayTimelineFromTime(handle, null);
        }

        [MenuAction("StopTimelineById")]
        public void StopTimelineById(int timelineId)
        {
            StopTimeline(GetTimelineHandle(timelineId));
        }

        [MenuAction("StopTimeline")]
        public void StopTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TitanTimecode.Stop(timelineHandle.Info.TimecodeId);
            }
        }

        /// <summary>
        /// The skip length is negated for backwards moves. A 5 s setting with forwards false sends
        /// -5 s, at 30 fps.
        /// </summary>
        [MenuAction("SkipTimeline")]
        public void SkipTimeline(Handle handle, bool forwards)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                TimeSpan time = SkipLength.TimeOrDefault;
                if (!forwards)
                {
                    time = TimeSpan.Zero - time;
                }
                TitanTimecode.Skip(timelineHandle.Info.TimecodeId, new TimecodeTime(time, AcwFrameRate.Fps30));
            }
        }

        [MenuAction("ReleaseTimeline", "Release Timeline")]
        public void ReleaseTimeline(Handle handle)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle != null && timelineHandle.Info != null)
            {
                // Release goes to the timeline service with this session's client id.
                TitanTimeline.ReleaseTimeline(timelineHandle.TitanId, Session.ClientId);
            }
        }

        /// <summary>
        /// Resolves the handle at the group and index and uses the newer overload; accuracy is not
        /// passed on, and a non-timeline slot makes the overload return early.
        /// </summary>
        [MenuAction("SetTimelineFaderLevel")]
        [Obsolete("Use SetTimelineHandleFaderLevel instead")]
        public void SetTimelineFaderLevel(string group, int index, LevelAdjust value, float accuracy)
        {
            TimelineHandle handle = Handles.GetHandle(group, index) as TimelineHandle;
            SetTimelineFaderLevel(handle, value);
        }

        /// <summary>
        /// Sends the level with this client id. Titan's FaderLevel metadata callback then updates
        /// the cache through UpdateTimelineFaderLevelAsync.
        /// </summary>
        [MenuAction("SetTimelineHandleFaderLevel")]
        public void SetTimelineFaderLevel(Handle handle, LevelAdjust value)
        {
            TimelineHandle timelineHandle = handle as TimelineHandle;
            if (timelineHandle == null)
                return;
            TitanTimeline.SetTimelineLevel(timelineHandle.TitanId, value, Session.ClientId);
        }

        /// <summary>
        /// Delegates to the connected-handle controller, whose connect event then calls
        /// ConnectHandle.
        /// </summary>
        [MenuAction("ConnectToTimeline")]
        [Obsolete("Use ConnectedHandle.Connect instead")]
        public void ConnectToTimeline(TimelineHandle timeline)
        {
            ConnectedHandleCtrl.ConnectHandle(timeline);
        }

        [MenuAction("DisconnectTimeline")]
        [Obsolete("Use ConnectedHandle.Disconnect instead")]
        public void DisconnectTimeline()
        {
            // The controller's disconnect event then clears ConnectedTimeline.
            ConnectedHandleCtrl.DisconnectCurrentHandle();
        }

        /// <summary>
        /// Only writes the menu property; owner-authored writes do not change IsTimelineConnected
        /// in ConnectedTimeline_ValueChanged.
        /// </summary>
        protected void ConnectHandle(TimelineHandle handle)
        {
            ConnectedTimeline = handle;
        }

        #endregion
    }
}
