/*
 * Keeps a local cache of key frame shape state in step with a remote shape library and exposes
 * record, edit and playback operations on those shapes to menus and handles. When a session
 * connects, the controller gets a library client and a notification client. Shape-change callbacks
 * are queued through BeginInvoke, sorted so root ids come first, and turned into cache removals or
 * refreshes of the shape, its root and the ShapeController. Refreshes run through
 * UpdateInfoItemMarshalled, which pulls shape data from the library, syncs it into a
 * ShapeStateInfo and feeds its key frames to a child KeyFrameInfoController. Recording toggles the
 * programmer between the user's programmer and a key frame programmer, and currentProgrammer holds
 * the one to return to, so FinishKeyFrameShapeRecord acts only after StartFrameProgrammingMode or
 * CreateKeyFrameShapeLayer has switched over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

using INotificationKeyFrameShapeEvents = Weltezo.Acw.Titan.Clients.INotifyKeyFrameShapesEventsEvents;
using OutputStreamEnum = Weltezo.Acw.Titan.AcwOutputStream;

namespace Weltezo.Titan.Controllers.Shapes
{
    [MenuProvider("KeyFrameShapes")]
    public class KeyFrameShapeController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IDistributedMenuProperties
    {
        #region Fields

        /// <summary>
        /// Distributed through the DistributedPropertiesController the constructor registers with;
        /// it defaults to programmer record mode and backs the RecordMode property.
        /// </summary>
        [MenuProperty("RecordMode", false, MenuAPIVisibility.None)]
        private readonly DistributedProperty<RecordCueMode> recordModeProperty = new DistributedProperty<RecordCueMode>(RecordCueMode.RecordCueModeProgrammer);
        /// <summary>
        /// Backs the AutoLocate property and defaults to true.
        /// </summary>
        [MenuProperty("AutoLocate", false, MenuAPIVisibility.None)]
        private readonly DistributedProperty<bool> autoLocateProperty = new DistributedProperty<bool>(true);
        protected GroupController Groups { get; set; }
        private readonly KeyFrameInfoController KeyFrameInfoController;
        private readonly ShapeController ShapeController;
        private readonly PlaybackController Playbacks;

        private TitanClientAdaptor<IKeyFrameShapesEvents, INotificationKeyFrameShapeEvents> notificationClient;
        private TitanToHandleMap<KeyFrameShapeHandle> titanIdMap;
        private ITitanSession session;
        // Used to determine if we should create a new framed programmer, or if we are already in a shape.
        private AcwProgrammerIdPair currentProgrammer = AcwProgrammerIdPair.Empty;
        private bool disposed;
        /// <summary>
        /// Passed to Subscribe when the notification client is set up, so ShapeChanged events
        /// arrive unfiltered.
        /// </summary>
        private AcwAllowAllEventFilter keyFrameChangedFilter = new AcwAllowAllEventFilter();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Only programmer, handles and distributedProperties are null-checked; the controller also
        /// registers itself as the handle actions provider for KeyFrameShapeHandle, so
        /// HandleController routes those handles' operations here.
        /// </summary>
        public KeyFrameShapeController(IProgrammerProvider programmer, HandleController handles, DistributedPropertiesController distributedProperties, PlaybackController playbacks, GroupController groups, ShapeController shapeController)
            : base(true)
        {
            if (programmer == null)
            {
                throw new ArgumentNullException("programmer", "Programmer Controller passed into KeyFrameShapeController was null.");
            }
            if (handles == null)
            {
                throw new ArgumentNullException("handles", "Handle Controller passed into KeyFrameShapeController was null.");
            }
            if(distributedProperties == null)
            {
                throw new ArgumentNullException("distributedProperties", "Distributed Properties Controller passed into KeyFrameShapeController was null.");
            }

            // Read only in OnSessionConnected, where it is copied onto the notification client, so
            // it has to be set before any session connects.
            this.EventFrequency = 3; // Packet Frequency (Milliseconds)

            this.Programmer = programmer;
            this.Handles = handles;
            this.Playbacks = playbacks;
            this.Groups = groups;
            this.Handles.RegisterHandleActionsController(typeof(KeyFrameShapeHandle), this);
            this.ShapeController = shapeController;
            
            // Added as a child controller so the Session setter's loop over childControllers can
            // hand it the same session.
            this.KeyFrameInfoController = new KeyFrameInfoController(this);
            this.KeyFrameInfoController.Handles = handles;
            this.AddChildController(KeyFrameInfoController);
            // Goes through the TitanIdMap setter, which disposes any earlier map; none exists at
            // this point.
            this.TitanIdMap = new TitanToHandleMap<KeyFrameShapeHandle>(handles);

            // RegisterInterfaces and the distributed property registration both pass this, so
            // menus and distributed properties can reach the fully built controller.
            RegisterInterfaces();
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        #endregion

        #region Connection to Library

        public ITitanSession Session
        {
            get { return this.session; }
            // Moves the Connected and Disconnected handlers from the old session to the new one,
            // so only one session drives the library clients. Assigning the same session again
            // does nothing, which avoids double subscription.
            set
            {
                if (this.session != value)
                {
                    if (this.session != null)
                    {
                        this.session.Connected -= new EventHandler(OnSessionConnected);
                        this.session.Disconnected -= new EventHandler(OnSessionDisconnected);
                    }

                    this.session = value;

                    if (this.session != null)
                    {
                        this.session.Connected += new EventHandler(OnSessionConnected);
                        this.session.Disconnected += new EventHandler(OnSessionDisconnected);
                    }

                    // Child controllers that implement ITitanController get the same session, so
                    // they connect and disconnect with this controller.
                    foreach (Controller controller in this.childControllers)
                    {
                        if (controller is ITitanController)
                        {
                            ((ITitanController)controller).Session = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing KeyFrameNotificationsClient through its setter also detaches
        /// OnKeyFrameShapeStateChanged from the old callback events; KeyFrames then returns null
        /// until the next connect.
        /// </summary>
        private void OnSessionDisconnected(object sender, EventArgs e)
        {
            KeyFrameClient = null;
            KeyFrameNotificationsClient = null;
        }

        private void OnSessionConnected(object sender, EventArgs e)
        {
            KeyFrameClient = this.Session.GetClient<IShapeLibrary>();
            // The first lambda runs when the client is set up: it applies EventFrequency and
            // subscribes to ShapeChanged for this client id. The second lambda unsubscribes
            // everything for the client id on teardown. Assigning through the
            // KeyFrameNotificationsClient setter attaches the state-changed handler.
            KeyFrameNotificationsClient = this.Session.GetClient<IKeyFrameShapesEvents, INotificationKeyFrameShapeEvents>(
                (c) =>
                {
                    c.EventFrequency = EventFrequency;
                    c.Subscribe(KeyFrameShapeEvents.ShapeChanged, keyFrameChangedFilter, Session.ClientId.ClientId, false);
                },
                (c) => { c.UnSubscribeAll(Session.ClientId.ClientId); });
        }

        /// <summary>
        /// Queues the processing through BeginInvoke instead of running it on the thread that
        /// raised the callback.
        /// </summary>
        private void OnKeyFrameShapeStateChanged(object sender, KeyFrameShapeStateChangedEventArgs e)
        {
            BeginInvoke(new Action(() => ProcessOnKeyFrameShapeStateChanged(e)));
        }

        /// <summary>
        /// Turns one batch of library change records into cache updates and raises
        /// EffectNotification once at the end if any record changed something. Any exception is
        /// logged and swallowed, so one bad record stops the rest of the batch but not later
        /// batches.
        /// </summary>
        private void ProcessOnKeyFrameShapeStateChanged(KeyFrameShapeStateChangedEventArgs e)
        {
            var collection = e.KeyFrameInfo;
            if (collection == null)
            {
                return;
            }
            else
            {
                try
                {
                    bool notify = false;
                    // Sorting by KeyFrameId puts records with KeyFrameId 0 first, so a whole-shape
                    // deletion removes the shape and its layers before records for its key frames
                    // are handled.
                    foreach (KeyFrameShapeChangedData item in collection.Items.OrderBy(x => x.KeyFrameId)) // Root Ids before the layer ids
                    {
                        switch (item.ChangeType)
                        {
                            // A deletion of a shape that is not cached still sets notify. For a
                            // cached shape, KeyFrameId 0 means the shape itself was deleted; any
                            // other key frame id only refreshes it through FireRootNotificaiton.
                            case AcwShapeChangeType.Deleted:
                                StateInfo info = null;
                                if (!TryGetInfoItem(item.ShapeId, out info))
                                {
                                    notify = true;
                                }
                                else
                                {
                                    if (item.KeyFrameId == 0)
                                    {
                                        var shapeInfo = info as ShapeStateInfo;
                                        if (shapeInfo != null)
                                        {
                                            var shape = shapeInfo.EffectEditorShapeInformation as SuperShapeInfo;

                                            // For a super shape, each layer id is removed and
                                            // reported deleted before the shape's own id, all
                                            // under the infoMap lock, so readers see the whole
                                            // removal at once.
                                            if (shape != null)
                                            {
                                                lock (infoMap)
                                                {
                                                    foreach (var layer in shape.Layers)
                                                    {
                                                        RemoveInfoItem(layer.Id);
                                                        InfoItemDeleted(layer.Id);
                                                    }

                                                    RemoveInfoItem(shape.Id);
                                                    InfoItemDeleted(shape.Id);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        FireRootNotificaiton(item);
                                    }

                                    notify = true;
                                }
                                break;
                            case AcwShapeChangeType.Modified:
                                // A ShapeId of 0 is skipped and does not count toward notify.
                                if (item.ShapeId != 0)
                                {
                                    FireRootNotificaiton(item);
                                    notify = true;
                                }
                                break;
                            case AcwShapeChangeType.NewKeyFrame:
                                if (item.ShapeId != 0)
                                {
                                    FireRootNotificaiton(item);
                                    notify = true;
                                }
                                break;
                            case AcwShapeChangeType.Renamed:
                                if (item.ShapeId != 0)
                                {
                                    FireRootNotificaiton(item);
                                    notify = true;
                                }
                                break;
                            // Creation records are ignored and do not set notify; new shapes are
                            // picked up later through GetHandle or SynchroniseHandlesWithTitan.
                            case AcwShapeChangeType.Created:
                                break;
                            default:
                                // Any enum value not listed lands here; the exception is caught
                                // and logged below, and processing of the batch stops.
                                throw new NotImplementedException("Unknown AcwShapeChangeType enumeration value in KF Shape Controller.");
                        }
                    }

                    if (notify)
                    {
                        this.OnKeyFrameShapeNotification(collection);
                    }
                }
                catch (Exception exception)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Refreshes the cached root shape of a changed item, then the item itself if it is not its
        /// own root, then the ShapeController copy. Example: a layer 12 under root 10 refreshes 10,
        /// then 12. A root 10 refreshes only 10 once. An item that is not cached keeps rootShapeId
        /// at -1, so only its own id is refreshed.
        /// </summary>
        private void FireRootNotificaiton(KeyFrameShapeChangedData item)
        {
            int rootShapeId = -1;
            StateInfo shapeInfo;
            if (this.TryGetInfoItem(item.ShapeId, out shapeInfo))
            {
                ShapeStateInfo info = shapeInfo as ShapeStateInfo;
                if (info != null && info.EffectEditorShapeInformation != null)
                {
                    rootShapeId = info.EffectEditorShapeInformation.Path.RootId;
                    this.UpdateInfoItemAsync(rootShapeId);
                }
            }
            
            if(rootShapeId != item.ShapeId)
            {
                this.UpdateInfoItemAsync(item.ShapeId);
            }
            UpdateShapeController(item.ShapeId);
        }

        private void UpdateShapeController(int shapeId)
        {
            ShapeController.UpdateKeyframeInfoItem(shapeId);
        }

        public event EventHandler<EventArgs<AcwEventDataCollection<KeyFrameShapeChangedData>>> EffectNotification;
        /// <summary>
        /// Called once per processed batch that set notify, passing the whole collection including
        /// records that changed nothing.
        /// </summary>
        private void OnKeyFrameShapeNotification(AcwEventDataCollection<KeyFrameShapeChangedData> info)
        {
            // Fire the local event that something changed
            if (this.EffectNotification != null)
            {
                this.EffectNotification(this, new EventArgs<AcwEventDataCollection<KeyFrameShapeChangedData>>(info));
            }
        }
        
        #endregion

        #region ITitanController

        /// <summary>
        /// Element name under which this controller's state is written to XML.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "keyFrameShapeController"; }
        }

        #endregion

        #region Interface ShapeStateInfo

        /// <summary>
        /// Returns null when the cached item is not a ShapeStateInfo.
        /// </summary>
        public ShapeStateInfo GetShapeInfo(int titanId)
        {
            return this.GetInfoItem(titanId) as ShapeStateInfo;
        }

        public StateInfo GetStateInfo(int titanId)
        {
            return GetShapeInfo(titanId);
        }

        /// <summary>
        /// Unwraps the cached shape's editor information as a KeyFrameShapeInfo;
        /// GetKeyFrameIdFromIndex reads its key frames from here.
        /// </summary>
        internal KeyFrameShapeInfo GetKeyFrameShapeInfo(int titanId)
        {
            return GetShapeInfo(titanId).EffectEditorShapeInformation as KeyFrameShapeInfo;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Tears down in dependency order: the library clients are cleared first, which detaches
        /// the callback handler, then the session, which detaches its events and clears the
        /// children's sessions, then the programmer and the id map, whose setter disposes the map.
        /// The finally block sets disposed and calls base.Dispose even if a step throws, so a
        /// second call does nothing.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if ((disposing) && (!this.disposed))
            {
                try
                {
                    // Disconnect the session
                    OnSessionDisconnected(this, EventArgs.Empty);
                    Session = null;
                    this.Programmer = null;
                    TitanIdMap = null;
                }
                finally
                {
                    this.disposed = true;
                    base.Dispose(disposing);
                }
            }
        }

        #endregion IDisposable

        #region IMenuProvider

        /// <summary>
        /// Registers under "KeyFrameShapes", the same name the MenuProvider attribute on the class
        /// uses.
        /// </summary>
        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterProperty("KeyFrameShapes", this);
        }

        protected override void RefreshProperties()
        {
        }

        public RecordCueMode RecordMode
        {
            get { return recordModeProperty.Value; }
            set { recordModeProperty.Value = value; }
        }

        public bool AutoLocate
        {
            get { return autoLocateProperty.Value; }
            set { autoLocateProperty.Value = value; }
        }

        #endregion IMenuProvider

        #region InfoController Implementation

        protected override StateInfo CreateInfoItem()
        {
            return new ShapeStateInfo();
        }

        /// <summary>
        /// Refreshes one cached shape from the library. A null ShapeInformation is treated as a
        /// deletion under itemMapLock. Otherwise the data is copied into the existing object
        /// through Sync, so holders of that object see the change. Afterwards the spread maximum is
        /// recomputed, each layer gets a cache entry with a forced asynchronous update, the key
        /// frames are passed to the child controller and OnUpdated is raised.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                ShapeStateInfo newInfo = info as ShapeStateInfo;
                if (newInfo != null)
                {
                    ShapeInfoBase shapeInfo = this.KeyFrames.GetShapeInfo(id).ShapeInformation;
                    if (shapeInfo == null)
                    {
                        lock (this.itemMapLock)
                        {
                            newInfo.EffectEditorShapeInformation = null;
                            this.InfoItemDeleted(id);
                        }
                    }

                    if (newInfo.EffectEditorShapeInformation == null)
                    {
                        newInfo.EffectEditorShapeInformation = shapeInfo;
                    }
                    else
                    {
                        // Sync keeps the same EffectEditorShapeInformation instance rather than
                        // replacing it, so references to it stay valid.
                        newInfo.EffectEditorShapeInformation.Sync(shapeInfo);
                    }

                    if(newInfo.EffectEditorShapeInformation != null)
                    {
                        UpdateSpreadMax(newInfo.EffectEditorShapeInformation as ShapeInfo);
                    }

                    var superShapeInfo = shapeInfo as SuperShapeInfo;
                    if (superShapeInfo != null)
                    {
                        foreach (var layer in superShapeInfo.Layers)
                        {
                            // ForceAsyncUpdate makes each layer refresh later as its own item
                            // instead of recursing into this method for every layer.
                            this.EnsureItemExists(layer.Id, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }

                    // Update the key frames
                    this.KeyFrameInfoController.UpdateInfoItems(shapeInfo);

                    // Raise the event on the state info object
                    newInfo.OnUpdated();
                }
            }
            catch (FaultException<TitanShapeNotFoundException> faultEx)
            {
                // The shape has apparently been Deleted
                faultEx.Data["RequestedId"] = id;
                // Records both the id that was asked for and the id the fault names, since a layer
                // request can fail on a different shape id.
                faultEx.Data["FaultedId"] = faultEx.Detail.ShapeId;
                ExceptionManager.LogException(faultEx, System.Diagnostics.TraceEventType.Warning);

                // A not-found fault marks the item deleted. Other communication errors are only
                // logged and the cached state is left as it was.
                this.InfoItemDeleted(id);
            }
            catch (CommunicationException communicationEx)
            {
                ExceptionManager.LogException(communicationEx, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Recursively sets each shape's spread maximum to the largest fixture count anywhere in
        /// its subtree and returns that value to the parent. Example: a root with 2 fixtures and
        /// layers of 5 and 3 fixtures sets the layers to 5 and 3 and the root to max(2, 5, 3) = 5.
        /// </summary>
        private static int UpdateSpreadMax(ShapeInfo superShapeInfo)
        {
            int maxValue = superShapeInfo.FixtureIds.Count;
            foreach (var layer in superShapeInfo.Layers)
            {
                maxValue = Math.Max(maxValue, UpdateSpreadMax(layer));
            }

            superShapeInfo.SetSpreadMaxValue(maxValue);
            return maxValue;
        }

        #endregion

        #region Editing

        public AcwProgrammerIdPair CurrentProgrammer 
        { 
            get
            {
                return this.currentProgrammer;
            }
            set
            {
                this.currentProgrammer = value;
            }
        }

        /// <summary>
        /// Creates a keyframe shape with a layer
        /// </summary>
        internal int CreateKeyFrameShape(AcwTransactionToken token)
        {
            // Creates the super shape and its first layer in the same transaction; the id returned
            // is the layer's id, not the super shape's.
            int superShapeId = this.KeyFrames.CreateSuperShape(token, Programmer.CurrentProgrammerIds);
            return CreateKeyFrameShapeLayer(token, superShapeId);
        }

        /// <summary>
        /// Creates a keyframe shape layer.
        /// </summary>
        internal int CreateKeyFrameShapeLayer(AcwTransactionToken token, int superShapeId)
        {
            int layerId = this.KeyFrames.AddLayer(token, Programmer.CurrentProgrammerIds, superShapeId);

            // Recording goes to the blind output stream when blind is active, otherwise to the
            // programmer's A/B stream.
            this.KeyFrames.StartKeyFrameShapeRecord(
                Programmer.CurrentProgrammerIds,
                Programmer.KeyFrameProgrammerIds,
                Session.ClientId,
                Programmer.BlindActive ? OutputStreamEnum.Blind : Programmer.ABOutputStream);

            // SetProgrammerToKeyFrame toggles: when currentProgrammer is Empty it switches to the
            // key frame programmer, otherwise it switches back to the saved one.
            this.SetProgrammerToKeyFrame(CopySelectionType.CopyAndShiftSelection);
            
            return layerId;
        }

        private void SetProgrammerToKeyFrame(CopySelectionType copyselectionType)
        {
            if(this.currentProgrammer == AcwProgrammerIdPair.Empty)
            {
                this.EnableKeyFrameShapeProgrammer(copyselectionType);
            }
            else
            {
                this.DisableKeyFrameShapeProgrammer(copyselectionType);
            }
        }

        /// <summary>
        /// Switches back to the programmer saved in currentProgrammer and resets it to Empty. The
        /// Updated handler is detached from the current cue handle before the switch and attached
        /// to whatever GetProgrammerCueHandle returns after it, so exactly one subscription follows
        /// the active programmer. ProgrammerUpdated is then raised once by hand.
        /// </summary>
        public void DisableKeyFrameShapeProgrammer(CopySelectionType copyselectionType)
        {
            this.Programmer.GetProgrammerCueHandle().Info.Updated -= new EventHandler(ProgrammerInfo_Updated);
            this.Programmer.SetCurrentProgrammer(ProgrammerChangeEventTypes.KeyFrameSelect, this.currentProgrammer, copyselectionType);
            this.Programmer.GetProgrammerCueHandle().Info.Updated += new EventHandler(ProgrammerInfo_Updated);
            this.currentProgrammer = AcwProgrammerIdPair.Empty;
            ProgrammerInfo_Updated(this, EventArgs.Empty);
        }

        private void EnableKeyFrameShapeProgrammer(CopySelectionType copyselectionType)
        {
            // Saved before the switch, because CurrentProgrammerIds reports the key frame
            // programmer afterwards.
            this.currentProgrammer = this.Programmer.CurrentProgrammerIds;
            this.Programmer.GetProgrammerCueHandle().Info.Updated -= new EventHandler(ProgrammerInfo_Updated);
            this.Programmer.SetCurrentProgrammer(ProgrammerChangeEventTypes.KeyFrameSelect, this.Programmer.KeyFrameProgrammerIds, copyselectionType);
            this.Programmer.GetProgrammerCueHandle().Info.Updated += new EventHandler(ProgrammerInfo_Updated);

            ProgrammerInfo_Updated(this, EventArgs.Empty);
        }

        public event EventHandler ProgrammerUpdated;
        private void ProgrammerInfo_Updated(object sender, EventArgs e)
        {
            // Fire the local event that something changed
            if (this.ProgrammerUpdated != null)
            {
                this.ProgrammerUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has no effect while a key frame programmer is already active, so repeated calls do not
        /// start a second record or toggle back out.
        /// </summary>
        internal void StartFrameProgrammingMode()
        {
            if(this.currentProgrammer == AcwProgrammerIdPair.Empty)
            {
                this.KeyFrames.StartKeyFrameShapeRecord(Programmer.CurrentProgrammerIds, Programmer.KeyFrameProgrammerIds, Session.ClientId, Programmer.BlindActive ? OutputStreamEnum.Blind : Programmer.ABOutputStream);
                this.SetProgrammerToKeyFrame(CopySelectionType.CopyAndShiftSelection);
            }
        }

        /// <summary>
        /// Does nothing unless a key frame programmer is active. On failure it logs the error and
        /// switches back while wiping the selection. On success it switches back while merging both
        /// selections, and only then adds the shape's fixtures, so CurrentProgrammerIds refers to
        /// the restored programmer.
        /// </summary>
        internal void FinishKeyFrameShapeRecord(int keyFrameShapeId, AcwProgrammerIdPair keyFrameShapeProgrammer)
        {
            if (currentProgrammer != AcwProgrammerIdPair.Empty)
            {
                try
                {
                    this.KeyFrames.FinishKeyFrameShapeRecord(keyFrameShapeId, keyFrameShapeProgrammer, currentProgrammer, Session.ClientId);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
                    SetProgrammerToKeyFrame(CopySelectionType.WipeSelection);
                    return;
                }
                this.SetProgrammerToKeyFrame(CopySelectionType.MergeBothSelections);
                this.KeyFrames.AddShapeFixturesToProgrammer(keyFrameShapeId, Programmer.CurrentProgrammerIds, Session.ClientId);
            }
        }

        internal bool DoesShapeExist(int keyFrameShapeId)
        {
            return this.KeyFrames.DoesShapeExist(keyFrameShapeId);
        }

        #endregion

        #region IHandleFunctionProvider
        /// <summary>
        /// Only handles implementing ITitanItemHandle have an id to look up; any other handle gives
        /// null.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            ITitanItemHandle titanItemHandle = handle as ITitanItemHandle;
            if (titanItemHandle != null)
            {
                return this.GetStateInfo(titanItemHandle.TitanId);
            }
            return null;
        }
        /// <summary>
        /// Non key frame shape handles are ignored without error, and DeRegisterInfoClient below
        /// does the same.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle) 
        {
            if (handle is KeyFrameShapeHandle itemHandle)
            {
                this.RegisterInfoClient(client, itemHandle.TitanId);
            }
        }
        public void DeRegisterInfoClient(object client, Handle handle) 
        {
            if (handle is KeyFrameShapeHandle itemHandle)
            {
                this.DeRegisterInfoClient(client, itemHandle.TitanId);
            }
        }
        /// <summary>
        /// Casts directly, so a handle of any other type throws InvalidCastException.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription) { return ((KeyFrameShapeHandle)handle).Info.GetLegendOrDefault(AcwShapeType.KeyFrameShape); }
        /// <summary>
        /// Deletes each shape in the library and then releases its handle. A handle of the wrong
        /// type, null included, throws at that point, after earlier handles in the list were
        /// already deleted.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (var handle in handles)
            {
                KeyFrameShapeHandle castedHandle = handle as KeyFrameShapeHandle;
                if (castedHandle != null)
                {
                    KeyFrames.DeleteShape(token, castedHandle.TitanId, Session.ClientId);

                    this.Handles.ReleaseHandle(token, castedHandle);
                }
                else
                {
                    throw new ArgumentException("Tried to delete a key frame shape with an invalid handle reference.");
                }
            }
        }
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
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
        /// Only the "Unassigned" group is accepted for these handles.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group) { return group == "Unassigned"; }
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle) { return string.Empty; }
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            throw new NotImplementedException();
        }
        public string GetLegend(Handle handle) { return GetDescription(handle, true); }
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
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView) { return AcwColour.Empty; }
        public AcwUserNumber GetUserNumber(Handle handle) { return AcwUserNumber.Empty; }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            throw new NotImplementedException();
        }
        public bool CanSetUserNumber { get { return false; } }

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
        /// Ignores handleType and returns non-null handles from the id map, leaving out those in
        /// "Unassigned" unless includeUnassignedHandles is true.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return TitanIdMap.AllHandles.Where(handle => (handle != null) && (handle.Group != "Unassigned" | includeUnassignedHandles));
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
        /// Walks every key frame shape id the library reports, creating and claiming handles
        /// through GetHandle and making sure each has a cache entry before refreshing it
        /// synchronously. Does nothing while disconnected, since KeyFrames is then null.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (KeyFrames != null)
            {
                foreach (var id in KeyFrames.GetShapeIds(AcwShapeType.KeyFrameShape))
                {
                    GetHandle(id);
                    bool newMapping;
                    bool resychItemAndSetMapping;
                    StateInfo info;
                    EnsureItemExists(id, GetInfoOptions.None, out newMapping, out resychItemAndSetMapping, out info);
                    try
                    {
                        UpdateInfoItem(id);
                    }
                    finally
                    {
                        // Runs in finally so each entry is marked stale and signalled initialised
                        // even when its update throws.
                        if (info != null)
                        {
                            info.Stale = true;
                            info.SignalInitialised();
                        }
                    }
                }
            }
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }
        #endregion

        #region Interface to KeyFrameShapeModule - KeyFrameShapeHandle

        /// <summary>
        /// Gets a handle to a KeyFrameShape - auto-creates if the shape Id doesn't exist already
        /// </summary>
        /// <param name="effectId"></param>
        [MenuAction("GetHandle", typeof(Func<int, KeyFrameShapeHandle>))]
        public KeyFrameShapeHandle GetHandle(int effectId)
        {
            // An id already in the map returns its handle. Otherwise a handle is created and
            // claimed only when the library lists the id among key frame or super shapes; any
            // other id returns null.
            KeyFrameShapeHandle handle = null;
            if (!this.TitanIdMap.TryGetValue(effectId, out handle) && this.KeyFrames.GetShapeIds(AcwShapeType.KeyFrameShape | AcwShapeType.SuperShape).Contains(effectId))
            {
                handle = new KeyFrameShapeHandle(effectId);
                this.Handles.ClaimUnassignedHandle(handle);
            }
            return handle;
        }

        internal IEnumerable<KeyFrameShapeHandle> GetProgrammerKeyFrameShapes()
        {
            try
            {
                PlaybackCueInformation cueInfo = this.Playbacks.GetProgrammerInfo();
                // A null cue info makes the whole chain return null rather than an empty sequence;
                // the same holds for the overload below, which reads a given programmer instead of
                // the current one.
                return cueInfo?.GetShapeIds(AcwShapeType.SuperShape).SelectNotNull((id) => this.GetHandle(id));
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                return Enumerable.Empty<KeyFrameShapeHandle>();
            }
        }

        internal IEnumerable<KeyFrameShapeHandle> GetProgrammerKeyFrameShapes(AcwProgrammerIdPair programmerIdPair)
        {
            try
            {
                PlaybackCueInformation cueInfo = this.Playbacks.GetProgrammerInfo(programmerIdPair);
                return cueInfo?.GetShapeIds(AcwShapeType.SuperShape).SelectNotNull((id) => this.GetHandle(id));
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                return Enumerable.Empty<KeyFrameShapeHandle>();
            }
        }
        #endregion

        #region Index to Id Helper
        /// <summary>
        /// Sets the legend and icon of a key frame from the programmer's automatic palette legend.
        /// </summary>
        /// <param name="keyFrameShapeId"></param>
        /// <param name="keyFrameId"></param>
        private void SetKeyFrameLegendFromProgrammer(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId)
        {
            // Does nothing when there are no playbacks or palettes, or when no automatic palette
            // legend is available; a null legend is stored as an empty string.
            if (this.Playbacks != null && this.Playbacks.Palettes != null)
            {
                string legend = null;
                int iconId = 0;
                if (this.Playbacks.Palettes.GetAutoPaletteLegend(AcwRecordMask.All, AcwPaletteMode.PreferEffects, true, ref legend, ref iconId))
                {
                    var path = KeyFrameInfo.CreatePath(keyFrameShapeId, keyFrameId);
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties.Add("Legend", legend ?? String.Empty);
                    properties.Add("IconId", iconId);
                    this.KeyFrames.SetProperty(token, path, properties);
                }
            }
        }

        /// <summary>
        /// Quick build mode records nothing here; those key frames go through
        /// RecordQuickBuildKeyFrames. The record mode is cast to AcwRecordMode by numeric value,
        /// and key frame id 0 is passed where OverwriteKeyFrame passes an existing id.
        /// </summary>
        internal void AppendOrInsertKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int currentStep, RecordCueMode recordMode)
        {
            if (recordMode != RecordCueMode.RecordCueModeQuickBuild)
            {
                // Ids of the selected groups are passed to the library along with the record.
                var selectedGroups = this.Groups.GetSelectedGroupHandles(true).Select(h => h.TitanId).ToList();

                var keyFrameId = this.KeyFrames.RecordKeyFrame(token, Programmer.CurrentProgrammerIds, keyFrameShapeId, (AcwRecordMode)recordMode, AcwOverwriteMode.OverwriteModeMerge, 0, selectedGroups);
                this.SetKeyFrameLegendFromProgrammer(token, keyFrameShapeId, keyFrameId);
            }
        }

        /// <summary>
        /// Each key frame is updated with AcwTransactionToken.Null, outside any caller transaction.
        /// </summary>
        internal void SetKeyFrameTransition(int keyFrameShapeId, IEnumerable<int> keyFrameId, EffectTransitionTypeIdentifier transitionType)
        {
            foreach(int kfid in keyFrameId)
            {
                this.KeyFrames.SetKeyFrameTransitionType(AcwTransactionToken.Null, keyFrameShapeId, kfid, transitionType);
            }
        }

        /// <summary>
        /// currentStep is the 1-based position by start time, turned into a key frame id by
        /// GetKeyFrameIdFromIndex; a step past the end yields id 0.
        /// </summary>
        internal void OverwriteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int currentStep, RecordCueMode recordMode, AcwOverwriteMode overwriteMode)
        {
            if (recordMode != RecordCueMode.RecordCueModeQuickBuild)
            {
                var id = this.GetKeyFrameIdFromIndex(keyFrameShapeId, currentStep);
                var selectedGroups = this.Groups.GetSelectedGroupHandles(true).Select(h => h.TitanId).ToList();

                this.KeyFrames.RecordKeyFrame(token, Programmer.CurrentProgrammerIds, keyFrameShapeId, (AcwRecordMode)recordMode, overwriteMode, id, selectedGroups);
                this.SetKeyFrameLegendFromProgrammer(token, keyFrameShapeId, id);
            }
        }

        /// <summary>
        /// A step with no key frame gives id 0, which is rejected here instead of being passed to
        /// the library.
        /// </summary>
        internal void DeleteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int currentStep)
        {
            var keyFrameId = this.GetKeyFrameIdFromIndex(keyFrameShapeId, currentStep);
            if (keyFrameId == 0)
            {
                throw new ArgumentOutOfRangeException("currentStep", "The step " + currentStep + " cannot be found in shape " + keyFrameShapeId + ".");
            }
            this.KeyFrames.DeleteKeyFrame(token, keyFrameShapeId, keyFrameId);
        }

        internal void DeleteKeyFrameById(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId)
        {
            this.KeyFrames.DeleteKeyFrame(token, keyFrameShapeId, keyFrameId); // keyframeId is a Titan Id
        }

        /// <summary>
        /// Looks up the handle by its type name; a missing handle reaches Delete as null and throws
        /// ArgumentException there.
        /// </summary>
        internal void DeleteKeyFrameShape(int keyFrameShapeId, AcwTransactionToken token)
        {
            Handle selectedHandle = this.Handles.GetHandleFromId("KeyFrameShapeHandle", keyFrameShapeId);
            this.Delete(token, selectedHandle.ToEnumerable());
        }

        /// <summary>
        /// Records one key frame per playback and cue pair (Item1 and Item2) and labels it from the
        /// best handle found. A palette handle is tried first, then the playback handle, and a cue
        /// list handle is narrowed to the cue's own handle.
        /// </summary>
        internal void RecordQuickBuildKeyFrames(AcwTransactionToken token, int keyFrameShapeId, int currentStep, IEnumerable<Tuple<int, int>> playbackAndCueIds, List<AcwFixtureLocation> fixtures)
        {
            foreach(var playbackCue in playbackAndCueIds)
            {
                int keyFrameId = this.KeyFrames.RecordQuickBuildKeyFrame(token, Programmer.CurrentProgrammerIds, keyFrameShapeId, playbackCue.Item1, playbackCue.Item2, fixtures);

                // Set the legend of the new keyframe
                if (this.Playbacks != null && this.Playbacks.Palettes != null)
                {
                    // Get the handle and cue handle used in this quick build keyframe path
                    Handle handle = this.Playbacks.Palettes.GetPaletteHandle(playbackCue.Item1);
                    if (handle == null)
                    {
                        handle = this.Playbacks.GetPlaybackHandle(playbackCue.Item1, true, true);
                    }
                    if (handle is CueListHandle && this.Playbacks.CueController != null)
                    {
                        handle = this.Playbacks.CueController.GetHandle(playbackCue.Item1, playbackCue.Item2);
                    }

                    // Only set the legend if a handle was found
                    if (handle != null)
                    {
                        var path = KeyFrameInfo.CreatePath(keyFrameShapeId, keyFrameId);
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        // Only a non-empty legend and a non-zero icon are stored, so SetProperty
                        // can be called with an empty dictionary.
                        if (!String.IsNullOrEmpty(handle.Legend))
                        {
                            properties.Add("Legend", handle.Legend);
                        }
                        if (handle.Info != null && handle.Info.Icon != 0)
                        {
                            properties.Add("IconId", handle.Info.Icon);
                        }
                        this.KeyFrames.SetProperty(token, path, properties);
                    }
                }
            }
        }

        /// <summary>
        /// Issues stop command to all effect shapes on the effect editor grid.
        /// </summary>
        internal void StopKeyFrameShape(IEnumerable<int> shapeIds)
        {
            // Forwards straight to the library; KeyFrames is null while disconnected, and the same
            // applies to pause and continue below.
            this.KeyFrames.StopShapes(shapeIds);
        }
        /// <summary>
        /// Issues pause command to all effect shapes on the effect editor grid.
        /// </summary>
        internal void PauseKeyFrameShape(IEnumerable<int> shapeIds)
        {
            this.KeyFrames.PauseShapes(shapeIds);
        }
        /// <summary>
        /// Issues play command to all paused effect shapes on the effect editor grid.
        /// </summary>
        internal void PlayKeyFrameShape(IEnumerable<int> shapeIds)
        {
            this.KeyFrames.ContinueShapes(shapeIds);
        }

        /// <summary>
        /// Converts a 1-based step into a key frame id by ordering the key frames by start time.
        /// Example: ids 7, 3, 9 with start times 2.0, 0.5, 1.0 order as 3, 9, 7, so index 2 gives
        /// 9. Index 0 or 4 gives the default 0, because ElementAtOrDefault returns the default
        /// outside the range.
        /// </summary>
        internal int GetKeyFrameIdFromIndex(int keyFrameShapeId, int index)
        {
            return GetKeyFrameShapeInfo(keyFrameShapeId).KeyFrames.OrderBy(k=>k.StartTime).Select(kf => kf.Id).ElementAtOrDefault(index - 1);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Packet frequency copied onto the notification client on each connect.
        /// </summary>
        private int EventFrequency { get; set; }

        #region Shape and Transition Client access
        /// <summary>
        /// Null while no session is connected, because OnSessionDisconnected clears KeyFrameClient.
        /// </summary>
        public IShapeLibrary KeyFrames 
        { 
            get 
            {
                if(this.KeyFrameClient != null)
                {
                    return this.KeyFrameClient.Client;
                }
                return null;
            }
        }

        private TitanClientAdaptor<IShapeLibrary, INullInterface> KeyFrameClient { get; set; }

        private INotificationKeyFrameShapeEvents KeyFrameNotifications
        {
            get
            {
                if (this.KeyFrameNotificationsClient != null)
                {
                    return this.KeyFrameNotificationsClient.CallbackEvents;
                }
                return null;
            }
        }

        protected TitanClientAdaptor<IKeyFrameShapesEvents, INotificationKeyFrameShapeEvents> KeyFrameNotificationsClient
        {
            get
            {
                return this.notificationClient;
            }
            // Moves the KeyFrameShapeStateChanged handler from the old client to the new one, so
            // only the current connection feeds ProcessOnKeyFrameShapeStateChanged; assigning the
            // same client does nothing.
            set
            {
                if (this.notificationClient != value)
                {
                    if (this.notificationClient != null)
                    {
                        this.notificationClient.CallbackEvents.KeyFrameShapeStateChanged -= OnKeyFrameShapeStateChanged;
                    }

                    this.notificationClient = value;

                    if (this.notificationClient != null)
                    {
                        this.notificationClient.CallbackEvents.KeyFrameShapeStateChanged += OnKeyFrameShapeStateChanged;
                    }

                }
            }
        }
        #endregion

        public IProgrammerProvider Programmer { get; set; }

        /// <summary>
        /// Assigning disposes the previous map first, and Dispose relies on this to release it by
        /// setting null.
        /// </summary>
        private TitanToHandleMap<KeyFrameShapeHandle> TitanIdMap
        {
            get { return this.titanIdMap; }
            set
            {
                if (this.titanIdMap != null)
                {
                    this.titanIdMap.Dispose();
                }
                this.titanIdMap = value;
            }
        }

        private HandleController Handles { get; set; }

        #endregion

        #region IActionsProvider

        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        /// <summary>
        /// Helper function for quick build to allow access to Key Frame handles.
        /// </summary>
        /// <param name="keyFrameId">The index of the keyframe (1st = 1)</param>
        /// <returns>The key frame handle or null.</returns>
        public KeyFrameHandle GetKeyFrameHandle(int keyFrameId)
        {
            // Passes the value straight to the child KeyFrameInfoController and returns whatever
            // handle it gives.
            return this.KeyFrameInfoController.GetHandle(keyFrameId);
        }

        #endregion

        #region Conversion
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
