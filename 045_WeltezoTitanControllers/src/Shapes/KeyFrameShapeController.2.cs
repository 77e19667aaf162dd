/*
 * Mirrors key-frame shapes held by a Titan shape library into a local cache of ShapeStateInfo
 * items keyed by shape id, hands them out as KeyFrameShapeHandle objects, and drives key-frame
 * recording by switching the active programmer. Assigning Session hooks its Connected and
 * Disconnected events. On connect, the controller creates a shape-library client and a
 * notifications client subscribed to KeyFrameShapeChanged. Each change batch is marshalled to the
 * GUI thread, where it refreshes or removes cached items and then raises EffectNotification.
 * Refreshing an item pulls the shape from the library, recomputes spread maxima, ensures layer
 * items exist and feeds the child KeyFrameInfoController. Recording starts with
 * StartKeyFrameShapeRecord plus a programmer toggle and ends with FinishKeyFrameShapeRecord, which
 * toggles back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Common;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using IGroupHandleProvider = Weltezo.Titan.Controllers.Handles.ITitanHandleProvider<Weltezo.Titan.Controllers.Handles.Custom.GroupHandle>;

namespace Weltezo.Titan.Controllers.Shapes
{
    /// <summary>
    /// The int type argument means info items are keyed by Titan shape id. The class is the
    /// handle-action provider for KeyFrameShapeHandle and a distributed-properties client for the
    /// two MenuProperty fields below.
    /// </summary>
    [MenuProvider("KeyFrameShapes")]
    public class KeyFrameShapeController
        : InfoController<int>
        , ITitanController
        , IHandleFunctionProvider
        , IDistributedMenuProperties
    {
        /// <summary>
        /// Child controller created in the constructor with this controller as its owner. It
        /// receives the key-frame information on every shape refresh and serves key-frame handles.
        /// </summary>
        private readonly KeyFrameInfoController KeyFrameInfoController;
        /// <summary>
        /// Not null-checked in the constructor. The legend and quick-build paths test it for null
        /// before reaching palettes and cues.
        /// </summary>
        private readonly PlaybackController Playbacks;
        /// <summary>
        /// Raised once per incoming change batch that marked at least one shape stale, and it
        /// carries the whole batch, not only the stale entries.
        /// </summary>
        public event EventHandler<EventArgs<AcwEventDataCollection<KeyFrameShapeChangedData>>> EffectNotification;

        protected GroupController Groups { get; set; }

        /// <summary>
        /// Shared through the distributed properties controller and exposed through RecordMode. It
        /// starts out recording into the programmer.
        /// </summary>
        [MenuProperty("RecordMode", false)]
        private readonly DistributedProperty<RecordCueMode> recordModeProperty = new DistributedProperty<RecordCueMode>(RecordCueMode.RecordCueModeProgrammer);

        /// <summary>
        /// Shared through the distributed properties controller and exposed through AutoLocate. It
        /// starts out true.
        /// </summary>
        [MenuProperty("AutoLocate", false)]
        private readonly DistributedProperty<bool> autoLocateProperty = new DistributedProperty<bool>(true);

        /// <summary>
        /// Empty while the key-frame programmer is inactive. Otherwise it holds the programmer pair
        /// that was current before switching, so DisableKeyFrameShapeProgrammer can restore it.
        /// </summary>
        private AcwProgrammerIdPair currentProgrammer = AcwProgrammerIdPair.Empty;

        /// <summary>
        /// The programmer, handles and distributedProperties arguments are required. The order
        /// matters: Handles must be set before the id map is built. The child controller must be
        /// added before a session arrives so the session reaches it. Registering as a
        /// distributed-properties client comes last, once all fields are set.
        /// </summary>
        public KeyFrameShapeController(IProgrammerProvider programmer, HandleController handles, DistributedPropertiesController distributedProperties, PlaybackController playbacks, GroupController groups)
            : base(true)
        {
            if(programmer == null) throw new ArgumentNullException("programmer", "Programmer Controller passed into KeyFrameShapeController was null.");
            if(handles == null) throw new ArgumentNullException("handles", "Handle Controller passed into KeyFrameShapeController was null.");
            if(distributedProperties == null) throw new ArgumentNullException("distributedProperties", "Distributed Properties Controller passed into KeyFrameShapeController was null.");

            // Copied onto the notification client every time a session connects.
            EventFrequency = 3;

            this.Programmer = programmer;
            this.Handles = handles;
            this.Playbacks = playbacks;
            this.Groups = groups;
            // Routes handle actions for KeyFrameShapeHandle, such as delete, description and info
            // lookup, to this controller's IHandleFunctionProvider members.
            this.Handles.RegisterHandleActionsController(typeof(KeyFrameShapeHandle), this);

            this.KeyFrameInfoController = new KeyFrameInfoController(this);
            this.KeyFrameInfoController.Handles = handles;
            // Adding the child puts it in childControllers, which the Session setter walks to pass
            // the session on to any child implementing ITitanController.
            this.AddChildController(KeyFrameInfoController);
            // Maps Titan ids to handles for GetHandle and GetAllHandles. Assigning through the
            // property disposes any map already held.
            this.TitanIdMap = new TitanToHandleMap<KeyFrameShapeHandle>(handles);
            this.RegisterInterfaces();
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        /// <summary>
        /// Allow-all filter, so the subscription made on connect receives every
        /// KeyFrameShapeChanged event for this client id.
        /// </summary>
        private AcwAllowAllEventFilter KeyFrameChangedFilter = new AcwAllowAllEventFilter();

        /// <summary>
        /// Swapping the session moves the Connected and Disconnected handlers to the new one and
        /// hands it, or null, to every ITitan child controller.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                // The reference check stops a repeated assignment of the same session from
                // unhooking and rehooking the handlers or touching the children.
                if(!ReferenceEquals(session, value))
                {
                    if(session != null)
                    {
                        session.Connected -= OnSessionConnected;
                        session.Disconnected -= OnSessionDisconnected;
                    }

                    session = value;

                    if(session != null)
                    {
                        session.Connected += OnSessionConnected;
                        session.Disconnected += OnSessionDisconnected;
                    }

                    foreach(var controller in childControllers)
                    {
                        var titanController = controller as ITitanController;
                        if(titanController != null)
                            titanController.Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Dropping both clients makes KeyFrames return null. Because the notification client is
        /// cleared through its property, this also unhooks KeyFrameShapeStateChanged.
        /// </summary>
        void OnSessionDisconnected(object sender, System.EventArgs e)
        {
            this.KeyFrameClient = null;
            this.KeyFrameNotificationsClient = null;
        }

        void OnSessionConnected(object sender, System.EventArgs e)
        {
            // A new client pair is built on every connect. Assigning through the properties hooks
            // the state-changed handler onto the new notification client.
            this.KeyFrameClient = Session.GetClient<IShapeLibrary>();
            // The first lambda sets the event frequency and subscribes with this session's client
            // id. The second unsubscribes everything for that same id when the client is torn
            // down.
            this.KeyFrameNotificationsClient = Session.GetClient<IKeyFrameShapesEvents, INotifyKeyFrameShapesEventsEvents>(client =>
            {
                client.EventFrequency = EventFrequency;
                client.Subscribe(KeyFrameShapeEvents.KeyFrameShapeChanged, KeyFrameChangedFilter, Session.ClientId.ClientId);
            }, client => client.UnSubscribeAll(Session.ClientId.ClientId));
        }

        void OnKeyFrameShapeStateChanged(object sender, KeyFrameShapeStateChangedEventArgs e)
        {
            // It is IMPORTANT that we marshal back to the GUI thread here so that handles do not get left
            // in an unmapped state
            BeginInvoke(new Action(() => this.ProcessOnKeyFrameShapeStateChanged(e)));
        }

        /// <summary>
        /// Walks one change batch and decides, for each entry, whether to refresh, remove or ignore
        /// the cached shape. If any entry marks the batch stale, EffectNotification fires once at
        /// the end. For example, a batch of one Create and one Modify for shape 7 refreshes shape 7
        /// and its root, then raises one notification.
        /// </summary>
        private void ProcessOnKeyFrameShapeStateChanged(KeyFrameShapeStateChangedEventArgs e)
        {
            var info = e.KeyFrameInfo;
            if(info == null)
                return;

            Dictionary<int, StateInfo> boxMap;
            bool stale = false;

            try
            {
                stale = false;

                foreach(var keyFrameShapeChangedData in info.Items.Values)
                {
                    switch(keyFrameShapeChangedData.ChangeType)
                    {
                        // For a delete of a shape that is not cached, the batch is only marked
                        // stale. A non-zero KeyFrameId means a single key frame inside the shape
                        // was removed, so the shape and its root are refreshed, not dropped. Only
                        // a delete with KeyFrameId 0 removes the cached shape.
                        case AcwShapeChangeType.Delete:
                            StateInfo item;
                            if(!this.TryGetInfoItem(keyFrameShapeChangedData.ShapeId, out item))
                            {
                                stale = true;
                                // This break leaves the switch, not the foreach, so the remaining
                                // entries in the batch are still processed.
                                break;
                            }
                            if(keyFrameShapeChangedData.KeyFrameId != 0)
                            {
                                FireRootNotificaiton(keyFrameShapeChangedData);
                                stale = true;
                                break;
                            }
                            // Removal and the deleted signal happen together while holding the
                            // lock on infoMap.
                            lock(boxMap = this.infoMap)
                            {
                                this.RemoveInfoItem(keyFrameShapeChangedData.ShapeId);
                                this.InfoItemDeleted(keyFrameShapeChangedData.ShapeId);
                            }
                            stale = true;
                            break;
                        // Rename, Modify and AddFixture are handled the same way: an entry with
                        // shape id 0 is ignored, and any other id refreshes that shape and its
                        // root.
                        case AcwShapeChangeType.Rename:
                            if((keyFrameShapeChangedData.ShapeId != 0))
                            {
                                FireRootNotificaiton(keyFrameShapeChangedData);
                                stale = true;
                            }
                            break;
                        case AcwShapeChangeType.Modify:
                            if((keyFrameShapeChangedData.ShapeId != 0))
                            {
                                FireRootNotificaiton(keyFrameShapeChangedData);
                                stale = true;
                            }
                            break;
                        case AcwShapeChangeType.AddFixture:
                            if((keyFrameShapeChangedData.ShapeId != 0))
                            {
                                FireRootNotificaiton(keyFrameShapeChangedData);
                                stale = true;
                            }
                            break;
                        // Creation neither refreshes anything nor marks the batch stale, so a
                        // batch of creations alone raises no EffectNotification. New shapes get
                        // handles when GetHandle finds their id in the library.
                        case AcwShapeChangeType.Create:
                            break;

                        default:
                            // The throw is caught below and logged as an error. The rest of the
                            // batch is skipped and no EffectNotification is raised.
                            throw new NotImplementedException("Unknown AcwShapeChangeType enumeration value in KF Shape Controller.");
                    }
                }

                if(stale)
                    OnKeyFrameShapeNotification(info);
            }
            catch(Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Schedules asynchronous refreshes for the root of the shape's effect path and for the
        /// shape itself. For example, layer 12 under super shape 7 refreshes 7, then 12. For shape
        /// 7 itself, the root equals the id, so it refreshes once. An uncached shape leaves rootId
        /// at -1, so only its own id is refreshed.
        /// </summary>
        private void FireRootNotificaiton(KeyFrameShapeChangedData item)
        {
            int rootId = -1;
            StateInfo eventControllerItem;
            if (this.TryGetInfoItem(item.ShapeId, out eventControllerItem))
            {
                var shapeInfo = eventControllerItem as ShapeStateInfo;
                if (shapeInfo != null && shapeInfo.EffectEditorShapeInformation != null)
                {
                    rootId = shapeInfo.EffectEditorShapeInformation.Path.RootId;
                    this.UpdateInfoItemAsync(rootId);
                }
            }

            if (rootId != item.ShapeId)
                this.UpdateInfoItemAsync(item.ShapeId);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void OnKeyFrameShapeNotification(AcwEventDataCollection<KeyFrameShapeChangedData> info)
        {
            if(EffectNotification != null)
                EffectNotification(this, new EventArgs<AcwEventDataCollection<KeyFrameShapeChangedData>>(info));
        }

        #region ITitanController Members

        /// <summary>
        /// Element name used when this controller is written to or read from XML.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "keyFrameShapeController"; }
        }

        #endregion

        /// <summary>
        /// The as-cast yields null when the cached item is not a ShapeStateInfo.
        /// </summary>
        public ShapeStateInfo GetShapeInfo(int titanId)
        {
            StateInfo item = GetInfoItem(titanId);
            ShapeStateInfo shapeInfo = item as ShapeStateInfo;
            return shapeInfo;
        }
        
        public StateInfo GetStateInfo(int titanId)
        {
            return GetShapeInfo(titanId);
        }

        /// <summary>
        /// Expects the shape to be cached as a ShapeStateInfo. It returns null when the shape's
        /// EffectEditorShapeInformation is not a KeyFrameShapeInfo.
        /// </summary>
        internal KeyFrameShapeInfo GetKeyFrameShapeInfo(int titanId)
        {
            return GetShapeInfo(titanId).EffectEditorShapeInformation as KeyFrameShapeInfo;
        }

        #region IDisposable Members

        /// <summary>
        /// Makes Dispose run its teardown at most once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Clears the clients first, which unhooks the callback. Setting Session to null then
        /// unhooks the session events and clears the children's sessions, and setting TitanIdMap to
        /// null disposes the map through its setter. The flag and base disposal sit in finally, so
        /// they run even if teardown throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(!disposed)
                {
                    try
                    {
                        this.OnSessionDisconnected(this, EventArgs.Empty);
                        this.Session = null;
                        this.Programmer = null;
                        this.TitanIdMap = null;
                    }
                    finally
                    {
                        disposed = true;
                        base.Dispose(disposing);
                    }

                }
            }
        }

        #endregion

        /// <summary>
        /// Backing field for Session. Change it only through the property, so the event hookups
        /// stay paired.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// Makes this controller the action provider and exposes it under the property name
        /// "KeyFrameShapes".
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterProperty("KeyFrameShapes", this);
        }

        protected override void RefreshProperties() { }

        public RecordCueMode RecordMode
        {
            get { return this.recordModeProperty.Value; }
            set { this.recordModeProperty.Value = value; }
        }

        public bool AutoLocate
        {
            get { return autoLocateProperty.Value; }
            set { autoLocateProperty.Value = value; }
        }

        /// <summary>
        /// Factory the base cache uses for new ids. Every item is a ShapeStateInfo, which is what
        /// GetShapeInfo and UpdateInfoItemMarshalled cast to.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new ShapeStateInfo();
        }
       
        /// <summary>
        /// Refreshes one cached shape from the library. If the library has no information, the
        /// cached copy is cleared and the id is signalled as deleted. Otherwise the cached object
        /// is set, or synced in place. Spread maxima are recomputed over the shape tree, layer
        /// items are ensured for super shapes, the key-frame child is fed, and OnUpdated notifies
        /// listeners.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var shapeInfo = info as ShapeStateInfo;
                if (shapeInfo != null)
                {
                    // Remote call. If the shape is gone server-side, it throws the shape-not-found
                    // fault handled below.
                    var keyFrameShapeInformation = this.KeyFrames.GetShapeInfo(id).ShapeInformation;
                    if (keyFrameShapeInformation == null)
                    {
                        // Clearing the information and signalling deletion happen together under
                        // itemMapLock.
                        lock (this.itemMapLock)
                        {
                            shapeInfo.EffectEditorShapeInformation = null;
                            this.InfoItemDeleted(id);
                        }
                    }

                    // The first refresh adopts the library object as it is. Later refreshes call
                    // Sync on the object already held instead of replacing it.
                    if (shapeInfo.EffectEditorShapeInformation == null)
                    {
                        shapeInfo.EffectEditorShapeInformation = keyFrameShapeInformation;
                    }
                    else
                    {
                        shapeInfo.EffectEditorShapeInformation.Sync(keyFrameShapeInformation);
                    }

                    // Still null here only when the library returned no information above.
                    if (shapeInfo.EffectEditorShapeInformation != null)
                    {
                        UpdateSpreadMax(shapeInfo.EffectEditorShapeInformation as ShapeInfo);
                    }
                    
                    // For a super shape, each layer id gets its own cache item with a forced
                    // asynchronous update, so layers are refreshed along with their parent.
                    var superShapeInfo = keyFrameShapeInformation as SuperShapeInfo;
                    if (superShapeInfo != null)
                    {
                        foreach (var layerInfo in ((ShapeInfo) superShapeInfo).Layers)
                        {
                            this.EnsureItemExists(layerInfo.Id, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }

                    // Called even when the library returned null, so the key-frame child always
                    // sees the latest result.
                    this.KeyFrameInfoController.UpdateInfoItems(keyFrameShapeInformation);
                    
                    shapeInfo.OnUpdated();
                }
            }
            catch (System.ServiceModel.FaultException<TitanShapeNotFoundException> faultException)
            {
                faultException.Data["RequestedId"] = id;
                faultException.Data["FaultedId"] = faultException.Detail.ShapeId;
                ExceptionManager.LogException(faultException, TraceEventType.Warning);
                this.InfoItemDeleted(id);
            }
            catch (System.ServiceModel.CommunicationException comEx)
            {
                ExceptionManager.LogException(comEx, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Depth-first: each node's spread maximum is the larger of its own fixture count and every
        /// descendant's maximum. For example, a super shape with 2 fixtures and layers of 5 and 3
        /// fixtures, where the 3-fixture layer has a child of 8, sets 8 on that child, 8 on that
        /// layer, 5 on the other layer and 8 on the super shape.
        /// </summary>
        private static int UpdateSpreadMax(ShapeInfo superShapeInfo)
        {
            int max = superShapeInfo.FixtureIds.Count;
            foreach(var layer in superShapeInfo.Layers)
            {
                max = Math.Max(max, UpdateSpreadMax(layer));
            }

            superShapeInfo.SetSpreadMaxValue(max);

            return max;
        }

        public AcwProgrammerIdPair CurrentProgrammer
        {
            get { return currentProgrammer; }
            set { currentProgrammer = value; }
        }

        /// <summary>
        /// Creates the super shape, then its first layer, which also starts recording. The returned
        /// id is the layer's, not the super shape's.
        /// </summary>
        internal int CreateKeyFrameShape(AcwTransactionToken token)
        {
            int shapeId = KeyFrames.CreateSuperShape(token, this.Programmer.CurrentProgrammerIds);

            return this.CreateKeyFrameShapeLayer(token, shapeId);
        }

        /// <summary>
        /// Adds a layer and starts recording from the current programmer into the key-frame
        /// programmer. Output goes to Blind when blind is active, otherwise to the A/B stream. The
        /// programmer is then toggled, so this call switches to the key-frame programmer only when
        /// it is not already active.
        /// </summary>
        internal int CreateKeyFrameShapeLayer(AcwTransactionToken token, int superShapeId)
        {
            int layerId = KeyFrames.AddLayer(token, this.Programmer.CurrentProgrammerIds, superShapeId);

            KeyFrames.StartKeyFrameShapeRecord(this.Programmer.CurrentProgrammerIds, this.Programmer.KeyFrameProgrammerIds, Session.ClientId,
                                               this.Programmer.BlindActive ? AcwOutputStream.Blind : this.Programmer.ABOutputStream);

            this.SetProgrammerToKeyFrame(CopySelectionType.CopyAndShiftSelection);

            return layerId;
        }
        
        /// <summary>
        /// Toggle: an empty currentProgrammer switches into the key-frame programmer, and any other
        /// value switches back to the saved one.
        /// </summary>
        private void SetProgrammerToKeyFrame(CopySelectionType copyselectionType)
        {
            if(currentProgrammer == AcwProgrammerIdPair.Empty)
            {
                EnableKeyFrameShapeProgrammer(copyselectionType);
            }
            else
            {
                DisableKeyFrameShapeProgrammer(copyselectionType);
            }
        }

        /// <summary>
        /// Switches back to the saved programmer and empties currentProgrammer.
        /// GetProgrammerCueHandle is called before and after the switch, so the Updated handler
        /// leaves the old handle's info and attaches to the new one's. ProgrammerUpdated is then
        /// raised at once.
        /// </summary>
        public void DisableKeyFrameShapeProgrammer(CopySelectionType copyselectionType)
        {
            Programmer.GetProgrammerCueHandle().Info.Updated -= ProgrammerInfo_Updated;

            this.Programmer.SetCurrentProgrammer(ProgrammerChangeEventTypes.KeyFrameSelect,
                                                 currentProgrammer, copyselectionType);
            currentProgrammer = AcwProgrammerIdPair.Empty;

            Programmer.GetProgrammerCueHandle().Info.Updated += ProgrammerInfo_Updated;

            this.ProgrammerInfo_Updated(this, EventArgs.Empty);
        }

        private void EnableKeyFrameShapeProgrammer(CopySelectionType copyselectionType)
        {
            // Saved before switching so Disable can restore it later, and so the state reads as
            // active.
            currentProgrammer = this.Programmer.CurrentProgrammerIds;

            Programmer.GetProgrammerCueHandle().Info.Updated -= ProgrammerInfo_Updated;

            this.Programmer.SetCurrentProgrammer(ProgrammerChangeEventTypes.KeyFrameSelect,
                                                 this.Programmer.KeyFrameProgrammerIds, copyselectionType);

            Programmer.GetProgrammerCueHandle().Info.Updated += ProgrammerInfo_Updated;

            ProgrammerInfo_Updated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised on every programmer switch made here and whenever the current programmer cue's
        /// info updates.
        /// </summary>
        public event EventHandler ProgrammerUpdated;

        void ProgrammerInfo_Updated(object sender, EventArgs e)
        {
            if (ProgrammerUpdated != null)
                ProgrammerUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing while the key-frame programmer is already active, so a repeated call starts
        /// no second recording.
        /// </summary>
        internal void StartFrameProgrammingMode()
        {
            if(currentProgrammer == AcwProgrammerIdPair.Empty)
            {
                KeyFrames.StartKeyFrameShapeRecord(this.Programmer.CurrentProgrammerIds, this.Programmer.KeyFrameProgrammerIds,
                                    Session.ClientId, this.Programmer.BlindActive ? AcwOutputStream.Blind : this.Programmer.ABOutputStream);
                this.SetProgrammerToKeyFrame(CopySelectionType.CopyAndShiftSelection);
            }
        }

        /// <summary>
        /// Acts only while the key-frame programmer is active. If the server-side finish fails, the
        /// warning is logged and the programmer switches back with its selection wiped. On success,
        /// the selections are merged and the shape's fixtures are added to the restored programmer.
        /// </summary>
        internal void FinishKeyFrameShapeRecord(int keyFrameShapeId, AcwProgrammerIdPair keyFrameShapeProgrammer)
        {
            if(currentProgrammer != AcwProgrammerIdPair.Empty)
            {
                try
                {
                    KeyFrames.FinishKeyFrameShapeRecord(keyFrameShapeId, keyFrameShapeProgrammer, currentProgrammer, Session.ClientId);
                }
                catch(Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                    SetProgrammerToKeyFrame(CopySelectionType.WipeSelection);
                    return;
                }

                SetProgrammerToKeyFrame(CopySelectionType.MergeBothSelections);
                // Runs after the switch back, so CurrentProgrammerIds now names the restored
                // programmer.
                KeyFrames.AddShapeFixturesToProgrammer(keyFrameShapeId, Programmer.CurrentProgrammerIds, Session.ClientId);
            }
        }

        internal bool DoesShapeExist(int keyFrameShapeId)
        {
            return KeyFrames.DoesShapeExist(keyFrameShapeId);
        }

        #region IHandleFunctionProvider Members

        /// <summary>
        /// Returns null for any handle that is not an ITitanItemHandle.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            ITitanItemHandle titanHandle = handle as ITitanItemHandle;
            if (titanHandle != null)
            {
                return GetStateInfo(titanHandle.TitanId);
            }
            return null;
        }

        /// <summary>
        /// Handles of other types are ignored, and the same applies when deregistering.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
            KeyFrameShapeHandle shapeHandle = handle as KeyFrameShapeHandle;
            if (shapeHandle != null)
                RegisterInfoClient(client, shapeHandle.TitanId);
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            KeyFrameShapeHandle shapeHandle = handle as KeyFrameShapeHandle;
            if (shapeHandle != null)
                DeRegisterInfoClient(client, shapeHandle.TitanId);
        }

        /// <summary>
        /// The result is the legend, or DisplayName when the legend is empty, or the fixed text
        /// when no shape information is cached. shortDescription does not change the result.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            KeyFrameShapeHandle shape = handle as KeyFrameShapeHandle;

            ShapeStateInfo shapeInfo = shape.Info;

            if (shapeInfo != null && shapeInfo.EffectEditorShapeInformation != null)
            {
                string legend = shapeInfo.EffectEditorShapeInformation.Legend;
                if (!string.IsNullOrEmpty(legend))
                    return legend;

                return shapeInfo.EffectEditorShapeInformation.DisplayName;
            }
            else
            {
                return "Key Frame Shape";
            }
        }

        /// <summary>
        /// The shape is deleted remotely first, and its handle is released under the same
        /// transaction token. Any other handle type raises ArgumentException.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            KeyFrameShapeHandle itemHandle = handle as KeyFrameShapeHandle;
            if (itemHandle != null)
            {
                KeyFrames.DeleteShape(token, itemHandle.TitanId, Session.ClientId);
                this.Handles.ReleaseHandle(token, itemHandle);
            }
            else
            {
                throw new ArgumentException("Tried to delete a key frame shape with an invalid handle reference.");
            }
        }

        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            throw new NotImplementedException();
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotImplementedException();
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Key-frame shapes may sit only in the "Unassigned" group, which is where GetHandle claims
        /// them.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return (group == "Unassigned");
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            throw new NotImplementedException();
        }

        public string GetLegend(Handle handle)
        {
            return GetDescription(handle, true);
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            throw new NotImplementedException();
        }

        public int GetIconId(Handle handle)
        {
            throw new NotImplementedException();
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return AcwUserNumber.Empty;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            throw new NotImplementedException();
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        /// <summary>
        /// handleType is not consulted. Null entries are dropped, and "Unassigned" handles are
        /// returned only when includeUnassignedHandles is true.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return TitanIdMap.AllHandles.Where(handle => (handle != null) && (handle.Group != "Unassigned" || includeUnassignedHandles));
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public Handle GetHandleFromId(int id)
        {
            return GetHandle(id);
        }

        /// <summary>
        /// Does nothing while disconnected. Each super shape id in the library gets a handle and a
        /// cache item, then a synchronous refresh. The finally block marks the item stale and
        /// signals it initialised even when the refresh throws.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // we need to update all the handles and their info items
            if (KeyFrames != null)
            {
                foreach (int id in KeyFrames.GetShapeIds(AcwShapeType.SuperShape))
                {
                    GetHandle(id);
                    StateInfo item;
                    bool exists, needsAction;
                    EnsureItemExists(id, GetInfoOptions.None, out exists, out needsAction, out item);
                    try
                    {
                        UpdateInfoItem(id);
                    }
                    finally
                    {
                        if (item != null)
                        {
                            item.Stale = true;
                            item.SignalInitialised();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the mapped handle if one exists. Otherwise, if the library lists the id as a
        /// super shape or key-frame shape, it creates and claims a new unassigned handle. Any other
        /// id yields null. Each miss costs one library call.
        /// </summary>
        [MenuAction("GetHandle", typeof(Func<int, KeyFrameShapeHandle>))]
        public KeyFrameShapeHandle GetHandle(int effectId)
        {
            KeyFrameShapeHandle handle = null;
            if (!TitanIdMap.TryGetValue(effectId, out handle)
                && KeyFrames.GetShapeIds(AcwShapeType.SuperShape | AcwShapeType.KeyFrame).Contains(effectId))
            {
                handle = new KeyFrameShapeHandle(effectId);
                Handles.ClaimUnassignedHandle(handle);
            }
            return handle;
        }

        /// <summary>
        /// Event frequency, set to 3 in the constructor.
        /// </summary>
        private int EventFrequency { get; set; }

        /// <summary>
        /// Null before the first connect and after a disconnect or dispose.
        /// </summary>
        public IShapeLibrary KeyFrames
        {
            get { return (KeyFrameClient != null) ? KeyFrameClient.Client : null; }
        }

        private TitanClientAdaptor<IShapeLibrary, INullInterface> KeyFrameClient { get; set; }

        private INotifyKeyFrameShapesEventsEvents KeyFrameNotifications
        {
            get { return (KeyFrameNotificationsClient != null) ? KeyFrameNotificationsClient.CallbackEvents : null; }
        }

        /// <summary>
        /// Replacing the client moves the KeyFrameShapeStateChanged handler from the old client's
        /// callback events to the new one's. Setting the same instance again changes nothing.
        /// </summary>
        protected TitanClientAdaptor<IKeyFrameShapesEvents, INotifyKeyFrameShapesEventsEvents> KeyFrameNotificationsClient
        {
            get
            {
                return notificationClient;
            }
            set
            {
                if(!(ReferenceEquals(notificationClient, value)))
                {
                    if(notificationClient != null)
                    {
                        notificationClient.CallbackEvents.KeyFrameShapeStateChanged -= OnKeyFrameShapeStateChanged;
                    }
                    notificationClient = value;
                    if(notificationClient != null)
                    {
                        notificationClient.CallbackEvents.KeyFrameShapeStateChanged += OnKeyFrameShapeStateChanged;
                    }
                }
            }
        }

        public IProgrammerProvider Programmer { get; set; }

        private TitanClientAdaptor<IKeyFrameShapesEvents, INotifyKeyFrameShapesEventsEvents> notificationClient;
        private TitanToHandleMap<KeyFrameShapeHandle> titanIdMap;
        private HandleController Handles { get; set; }

        /// <summary>
        /// Assigning disposes the map held before.
        /// </summary>
        private TitanToHandleMap<KeyFrameShapeHandle> TitanIdMap
        {
            get
            {
                return titanIdMap;
            }
            set
            {
                if(titanIdMap != null)
                    titanIdMap.Dispose();

                titanIdMap = value;
            }
        }

        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        #region IKeyFrameHandleProvider Members

        /// <summary>
        /// Key-frame handles are served by the child controller, which owns them.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.Custom.KeyFrameHandle GetKeyFrameHandle(int keyFrameId)
        {
            return this.KeyFrameInfoController.GetHandle(keyFrameId);
        }

        public Weltezo.Titan.Controllers.Handles.Handle MutateHandle(Weltezo.Acw.Titan.AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Gets the key frame shape handles held in the current programmer.
        /// </summary>
        /// <returns>An enumerable collection of the KeyFrameShapeHandles.</returns>
        internal IEnumerable<KeyFrameShapeHandle> GetProgrammerKeyFrameShapes()
        {
            // Takes the key-frame shape ids held in the current programmer and maps each through
            // GetHandle, dropping ids that yield no handle. The result is null when there is no
            // programmer info, and empty after a logged communication failure.
            try
            {
                var progInfo = Playbacks.GetProgrammerInfo();
                return (progInfo == null) ? null : progInfo.GetShapeIds(AcwShapeType.KeyFrame).SelectNotNull(GetHandle);
            }
            catch (System.ServiceModel.CommunicationException comEx)
            {
                ExceptionManager.LogException(comEx, TraceEventType.Error);
                return Enumerable.Empty<KeyFrameShapeHandle>();
            }
        }

        /// <summary>
        /// Gets the key frame shape handles held in the given programmer.
        /// </summary>
        /// <param name="programmerIdPair"></param>
        /// <returns>An enumerable collection of the KeyFrameShapeHandles.</returns>
        internal IEnumerable<KeyFrameShapeHandle> GetProgrammerKeyFrameShapes(AcwProgrammerIdPair programmerIdPair)
        {
            // Same as the overload above, but reads the programmer named by programmerIdPair.
            try
            {
                var progInfo = Playbacks.GetProgrammerInfo(programmerIdPair);
                return (progInfo == null) ? null : progInfo.GetShapeIds(AcwShapeType.KeyFrame).SelectNotNull(id => GetHandle(id));
            }
            catch (System.ServiceModel.CommunicationException comEx)
            {
                ExceptionManager.LogException(comEx, TraceEventType.Error);
                return Enumerable.Empty<KeyFrameShapeHandle>();
            }
        }

        /// <summary>
        /// Does nothing without playbacks or palettes, or when no auto legend is produced.
        /// Otherwise it writes the legend and icon id onto the key frame at its effect path. A null
        /// legend is stored as an empty string.
        /// </summary>
        private void SetKeyFrameLegendFromProgrammer(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId)
        {
            if (Playbacks != null)
            {
                if (Playbacks.Palettes != null)
                {
                    string legend = null;
                    int iconId = 0;

                    if (Playbacks.Palettes.GetAutoPaletteLegend(AcwRecordMask.RecordAll, true, true, ref legend, ref iconId))
                    {
                        EffectPath path = KeyFrameInfo.CreatePath(keyFrameShapeId, keyFrameId);
                        Dictionary<string, object> settings = new Dictionary<string, object>();

                        settings.Add("Legend", legend ?? "");
                        settings.Add("IconId", iconId);

                        KeyFrames.SetProperty(token, path, settings);
                    }
                }
            }
        }

        /// <summary>
        /// All transition changes share one script token from the session, one call per key-frame
        /// id.
        /// </summary>
        internal void SetKeyFrameTransition(int keyFrameShapeId, IEnumerable<int> keyFrameId, EffectTransitionTypeIdentifier transitionType)
        {
            AcwTransactionToken requestToken = this.Session.CreateScriptToken(null);

            foreach (var keyFrameId1 in keyFrameId)
            {
                KeyFrames.SetKeyFrameTransitionType(requestToken, keyFrameShapeId, keyFrameId1, transitionType);
            }
        }

        /// <summary>
        /// currentStep is a 1-based position among the shape's key frames in start-time order. A
        /// result of 0 means that position does not exist, and the method throws before any remote
        /// call.
        /// </summary>
        internal void DeleteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int currentStep)
        {
            int keyFrameId = GetKeyFrameIdFromIndex(keyFrameShapeId, currentStep);
            if (keyFrameId == 0)
                throw new ArgumentOutOfRangeException("currentStep", string.Format("The step {0} cannot be found in shape {1}.", currentStep, keyFrameShapeId));

            this.KeyFrames.DeleteKeyFrame(token, keyFrameShapeId, keyFrameId);
        }

        internal void DeleteKeyFrameById(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId)
        {
            this.KeyFrames.DeleteKeyFrame(token, keyFrameShapeId, keyFrameId);
        }

        internal void DeleteKeyFrameShape(int keyFrameShapeId, AcwTransactionToken token)
        {
            
            // Looks the handle up by type name. Delete then requires it to be a
            // KeyFrameShapeHandle.
            Handle handle = Handles.GetHandleFromId("KeyFrameShapeHandle", keyFrameShapeId);

            this.Delete(token, handle);
        }

        /// <summary>
        /// Records one key frame per pair of playback id (Item1) and cue id (Item2), then copies
        /// attributes from a source handle. The palette with that id is tried first, then the
        /// playback. A cue-list playback is narrowed to the cue's own handle.
        /// </summary>
        internal void RecordQuickBuildKeyFrames(AcwTransactionToken token, int keyFrameShapeId, int currentStep, IEnumerable<Tuple<int, int>> playbackAndCueIds, List<FixtureLocation> fixtures)
        {
            foreach (var playbackAndCueId in playbackAndCueIds)
            {
                int keyFrameId = KeyFrames.RecordQuickBuildKeyFrame(token, Programmer.CurrentProgrammerIds, keyFrameShapeId, playbackAndCueId.Item1, playbackAndCueId.Item2, fixtures);

                #region inherit cue attributes
                if (Playbacks != null)
                {
                    if (Playbacks.Palettes != null)
                    {
                        Handle sourceHandle = Playbacks.Palettes.GetPaletteHandle(playbackAndCueId.Item1);

                        if (sourceHandle == null)
                            sourceHandle = Playbacks.GetPlaybackHandle(playbackAndCueId.Item1);

                        if (sourceHandle is CueListHandle && Playbacks.CueController != null)
                            sourceHandle = Playbacks.CueController.GetHandle(playbackAndCueId.Item1, playbackAndCueId.Item2);

                        if (sourceHandle != null)
                        {
                            EffectPath path = KeyFrameInfo.CreatePath(keyFrameShapeId, keyFrameId);
                            Dictionary<string, object> settings = new Dictionary<string, object>();

                            // An empty legend and an icon of 0 are left out. SetProperty is still
                            // called, possibly with no settings.
                            if(!string.IsNullOrEmpty(sourceHandle.Legend))
                                settings.Add("Legend", sourceHandle.Legend);

                            if (sourceHandle.Info != null && sourceHandle.Info.Icon != 0)
                                settings.Add("IconId", sourceHandle.Info.Icon);

                            KeyFrames.SetProperty(token, path, settings);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Stop, pause and play are passed straight to the library. Play maps to ContinueShapes.
        /// </summary>
        internal void StopKeyFrameShape(IEnumerable<int> shapeIds)
        {
            KeyFrames.StopShapes(shapeIds);
        }

        internal void PauseKeyFrameShape(IEnumerable<int> shapeIds)
        {
            KeyFrames.PauseShapes(shapeIds);
        }

        internal void PlayKeyFrameShape(IEnumerable<int> shapeIds)
        {
            KeyFrames.ContinueShapes(shapeIds);
        }

        /// <summary>
        /// For example, key frames 40, 31 and 55 starting at 2.0, 0.5 and 1.0 sort as 31, 55, 40.
        /// Index 1 gives 31 and index 3 gives 40. Index 0 or 4 falls outside the range, so
        /// ElementAtOrDefault returns 0.
        /// </summary>
        internal int GetKeyFrameIdFromIndex(int keyFrameShapeId, int index)
        {
            KeyFrameShapeInfo info = this.GetKeyFrameShapeInfo(keyFrameShapeId);

            return info.KeyFrames.OrderBy(k => k.StartTime).Select(kf => kf.Id).ElementAtOrDefault(index - 1);
        }
    }
}
