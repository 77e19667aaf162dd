/*
 * Mirrors the shapes held by a remote shape library into local ShapeStateInfo items keyed by shape
 * id, and exposes shape-related menu properties and actions. When the session connects, the
 * controller obtains a library client and an events client, and the events client subscribes to
 * shape-changed and shape-fixture-changed events. Their callbacks queue work with BeginInvoke, and
 * that work then patches the cached shape items, updates the fixture states held by the
 * FixtureController and raises this controller's events. Full refreshes go through
 * UpdateInfoItemAsync, and the UpdateInfoItemMarshalled override fills an item from the library.
 * Menu actions forward edits to the library and drive fixture handle selection through the
 * HandleController.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;


using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Property = Weltezo.Menus.Property;


namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Registered as the "Shapes" menu provider. Its info items are keyed by integer shape id, and
    /// CreateInfoItem builds each one as a ShapeStateInfo.
    /// </summary>
    [MenuProvider("Shapes")]
    public class ShapeController : InfoController<int>, ITitanController, IDisposable, IDistributedMenuProperties
    {
        #region Fields and Properties

        #region Private

        #region Menu Properties

        /// <summary>
        /// Holds whether any fixture handle is selected. SetFixtureHandleSelected recomputes it.
        /// </summary>
        [MenuProperty("FixtureHandlesSelected", false)]
        private readonly MenuProperty<bool> fixtureHandlesSelected = new MenuProperty<bool>(false);
        /// <summary>
        /// Backing store for SelectedFixturesDesc, empty until something assigns it.
        /// </summary>
        [MenuProperty("SelectedFixtures", false)] //Should not be distributed or user visible.
        private readonly MenuProperty<string> selectedFixturesDesc = new MenuProperty<string>(string.Empty);
        /// <summary>
        /// Loaded from the library in InitialiseShow. User edits are pushed to the show by
        /// LTPBehaviourEnabled_Changed.
        /// </summary>
        [MenuProperty("LTPBehaviourEnabled", false)] //Should not be distributed or user visible.
        private readonly MenuProperty<bool> ltpBehaviourEnabled = new MenuProperty<bool>(false);
        /// <summary>
        /// -1 means no current shape. DeleteSelectedFixtures resets it to -1 after use.
        /// </summary>
        [MenuProperty("CurrentShapeId", false)]
        private readonly MenuProperty<int> currentShapeId = new MenuProperty<int>(-1);
        /// <summary>
        /// The fixtures of the current shape that DeleteSelectedFixtures removes. That method
        /// replaces this list with a new empty one afterwards.
        /// </summary>
        [MenuProperty("CurrentlySelectedShapeFixtures", false)]
        private readonly MenuProperty<List<int>> currentlySelectedShapeFixtures = new MenuProperty<List<int>>(new List<int>());

        #endregion

        /// <summary>
        /// True from SetFixtureHandleSelected until AddFixturesToShape. While it is set, programmer
        /// fixture changes recompute FixtureHandlesSelected.
        /// </summary>
        private bool addFixturesMenuActive;

        /// <summary>
        /// Filter passed with the ShapeChanged subscription in OnSessionConnected.
        /// </summary>
        private AcwAllowAllEventFilter shapeChangedFilter = new AcwAllowAllEventFilter();
        private readonly HandleController handleController;
        /// <summary>
        /// Taken from the selection controller's History. DeleteSelectedFixtures uses it to create
        /// a restore point.
        /// </summary>
        private readonly HistoryController history;
        private readonly FixtureSelectionController selection;
        /// <summary>
        /// Not readonly, because the Fixtures setter replaces it and moves the
        /// ProgrammerFixturesChanged subscription with it.
        /// </summary>
        private FixtureController fixtures;
        private readonly ShowController show;
        /// <summary>
        /// The Session setter keeps the Connected and Disconnected handlers attached to whichever
        /// session is current.
        /// </summary>
        private ITitanSession session;
        /// <summary>
        /// Set by Dispose so the managed cleanup runs only once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Null whenever no session is connected, and ShapeLibrary then returns null too.
        /// </summary>
        private TitanClientAdaptor<IShapeLibrary, INullInterface> ShapeLibraryClient;
        /// <summary>
        /// Assign through ShapeLibraryEventsClient rather than directly, so the callback handlers
        /// move with the value.
        /// </summary>
        private TitanClientAdaptor<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, Weltezo.Acw.Titan.Clients.INotifyShapeEventsEvents> titanShapeLibraryEventsClient;
        /// <summary>
        /// Filter passed with the ShapeFixtureChanged subscription in OnSessionConnected.
        /// </summary>
        private AcwAllowAllEventFilter shapeFixtureChangedFilter = new AcwAllowAllEventFilter();

        #endregion

        #region Protected
        #endregion


        #region Events
        #endregion

        #endregion

        #region Construction and Disposal

        /// <summary>
        /// Sample for testing - should never be used normally...
        /// Serialization will call.
        /// </summary>
        protected ShapeController() : base(true)
        {
        }

        /// <summary>
        /// The order of steps matters here. Fixtures is set through its property so the
        /// programmer-fixture subscription is made. EventFrequency is set before any connection,
        /// because OnSessionConnected copies it into the events client. Registration with the
        /// distributed properties controller comes last, once the fields are filled.
        /// </summary>
        public ShapeController(HandleController handleController, FixtureSelectionController selection, FixtureController fixtureController, DistributedPropertiesController distributedProperties, ShowController show)
            : base(true)
        {
            this.handleController = handleController;
            history = selection.History;
            this.selection = selection;
            Fixtures = fixtureController;
            this.show = show;
            // OnSessionConnected passes this value to the events client as its EventFrequency.
            EventFrequency = 3;
            RegisterInterfaces();

            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        /// <summary>
        /// Needs a connected session, because ShapeLibrary is null otherwise and reading the flag
        /// from it would throw.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Goes through the property, and LTPBehaviourEnabled_Changed writes to the show only
            // when the change's author is User.
            LTPBehaviourEnabled = ShapeLibrary.LTPBehaviourEnabled;
        }

        #region Information Item Requests

        /// <summary>
        /// Factory the base class uses for new info items, so every item in this controller is a
        /// ShapeStateInfo.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new ShapeStateInfo();
        }

        #endregion

        #region InfoItemMapping

        /// <summary>
        /// The as-cast returns null when the stored item is not a ShapeStateInfo.
        /// </summary>
        public ShapeStateInfo GetShapeInfo(int titanId)
        {
            return GetInfoItem(titanId) as ShapeStateInfo;
        }

        /// <summary>
        /// Queues a full refresh of one shape from the library rather than patching fields.
        /// </summary>
        public void UpdateKeyframeInfoItem(int id)
        {
            UpdateInfoItemAsync(id);
        }

        /// <summary>
        /// Refreshes one cached item from the library: it stores the fetched shape info, updates
        /// the effect editor information and calls OnUpdated. A TitanShapeNotFoundException fault
        /// is logged as a warning and the item is reported deleted. Any other
        /// CommunicationException is logged as an error and the item keeps its previous contents.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                ShapeStateInfo shapeInfo = (ShapeStateInfo)info;
                if (shapeInfo != null)
                {
                    shapeInfo.ShapeInfo = ShapeLibrary.GetShapeInfo(id);

                    ShapeInfoBase shapeInformation = ShapeLibrary.GetShapeInfo(id).ShapeInformation;

                    // The first refresh adopts the fetched object. Later refreshes Sync into the
                    // existing instance, so the object that ProcessShapePropertyChanged edits in
                    // place keeps being the one listeners see.
                    if (shapeInfo.EffectEditorShapeInformation == null)
                    {
                        shapeInfo.EffectEditorShapeInformation = shapeInformation;
                    }
                    else
                    {
                        shapeInfo.EffectEditorShapeInformation.Sync(shapeInformation);
                    }

                    // Raised only after both ShapeInfo and the effect editor information are
                    // current.
                    shapeInfo.OnUpdated();
                }
            }
            catch (FaultException<TitanShapeNotFoundException> exception)
            {
                // Attaches the requested id and the id reported by the fault to the logged
                // exception.
                exception.Data["RequestedId"] = id;
                exception.Data["FaultedId"] = exception.Detail.ShapeId;
                ExceptionManager.LogException(exception, TraceEventType.Warning);
                // A shape the library no longer has is treated as deleted locally.
                InfoItemDeleted(id);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }
        #endregion

        #endregion

        #region Public

        #region Session Event Handlers


        /// <summary>
        /// Queues the processing with BeginInvoke so this callback returns at once. The event args
        /// are captured by the lambda.
        /// </summary>
        public void OnShapeChanged(object sender, ShapeChangedEventArgs e)
        {
            ///We should update the changes immediately.

            BeginInvoke(new Action(
                () =>
                    {
                        ProcessOnShapeChanged(e);
                    }));
        }


        /// <summary>
        /// Handles one batch of shape changes item by item, choosing the work from each item's
        /// ChangeType. Any exception ends the batch, so later items are not processed, and the
        /// exception is logged.
        /// </summary>
        private void ProcessOnShapeChanged(ShapeChangedEventArgs e)
        {
            AcwEventDataCollection<ShapeChangedData> keyframes = e.ShapeStates;

            // A batch with no state collection is ignored.
            if (keyframes == null)
            {
                return;
            }

            try
            {

                //Work out which of the Information items we have in this collection or what id ids we need to update - the function of the InfoController should look after this.
                foreach (ShapeChangedData data in keyframes.Items)
                {
                    // Only playback items are filtered. A playback item whose programmer ids match
                    // neither the current nor the blind programmer ids is skipped, and items of
                    // every other playback type pass. For example, a playback item from another
                    // programmer is dropped, while the same item from the current programmer is
                    // handled.
                    if (data.ProgrammerIds != Fixtures.Programmers.CurrentProgrammerIds &&
                        data.ProgrammerIds != Fixtures.Programmers.BlindProgrammerIds &&
                        data.PlaybackType == AcwPlaybackType.PlayBack)
                    {
                        continue;
                    }

                    switch (data.ChangeType)
                    {
                        // For a shape with no cached item, only ShapeDeleted is raised. For a
                        // cached one, its fixtures are detached first, then the item is removed
                        // and the event is raised.
                        case AcwShapeChangeType.Deleted:
                            {
                                StateInfo info;
                                if (!TryGetInfoItem(data.ShapeId, out info))
                                {
                                    OnShapeDeleted(new Weltezo.Titan.Controllers.Handles.EventArgs<int>(data.ShapeId));
                                    continue;
                                }
                                else if (info is ShapeStateInfo shapeInfo)
                                {
                                    // Each fixture of the deleted shape loses its shape reference
                                    // and its Shape bit.
                                    foreach (int fixtureid in shapeInfo.ShapeInfo.GetFixtureIds())
                                    {
                                        FixtureStateInfo fixtureInfo;

                                        if (Fixtures.TryGetFixtureInfo(fixtureid, out fixtureInfo))
                                        {
                                            fixtureInfo.ShapeInfo = null;
                                            // The &= ~ clears only the Shape flag and leaves the
                                            // fixture's other record mask bits as they were.
                                            fixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.Shape;
                                        }
                                    }
                                }

                                // Removing the item and reporting its deletion happen under the
                                // infoMap lock, so code locking the same map never sees one step
                                // without the other.
                                lock (infoMap)
                                {
                                    RemoveInfoItem(data.ShapeId);
                                    InfoItemDeleted(data.ShapeId);
                                }

                                // Raised after removal, so handlers no longer find the item.
                                OnShapeDeleted(new Weltezo.Titan.Controllers.Handles.EventArgs<int>(data.ShapeId));
                            }

                            break;
                        // The cached item is patched in place, and then the raw change data is
                        // forwarded to listeners.
                        case AcwShapeChangeType.PropertyChanged:
                            ProcessShapePropertyChanged(data);
                            RaiseShapePropertyChanged(new Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData>(data));
                            break;
                        // Group changes are not patched locally and always cause a full refresh.
                        case AcwShapeChangeType.GroupPropertiesChanged:
                            UpdateInfoItemAsync(data.ShapeId);
                            RaiseShapeGroupPropertiesChanged(new Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData>(data));
                            break;
                        // Fetches the new shape and raises ShapeCreated. Change types with no case
                        // here are ignored.
                        case AcwShapeChangeType.Created:
                            {
                                UpdateInfoItemAsync(data.ShapeId);
                                OnShapeCreated(new Weltezo.Titan.Controllers.Handles.EventArgs<int>(data.ShapeId));
                            }

                            break;
                    }

                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Exceptions from handlers are caught and logged. A throwing handler stops the handlers
        /// after it in the invocation list.
        /// </summary>
        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<int>> ShapeCreated;
        private void OnShapeCreated(Weltezo.Titan.Controllers.Handles.EventArgs<int> args)
        {
            try
            {
                if (ShapeCreated != null)
                {
                    ShapeCreated(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Raised for deleted shapes whether or not a cached item existed. Handler exceptions are
        /// logged.
        /// </summary>
        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<int>> ShapeDeleted;
        private void OnShapeDeleted(Weltezo.Titan.Controllers.Handles.EventArgs<int> args)
        {
            try
            {
                if (ShapeDeleted != null)
                {
                    ShapeDeleted(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }


        /// <summary>
        /// Applies one property change to a cached shape. Three properties need a full refresh. The
        /// others are written into EffectEditorShapeInformation when it is a ShapeInfo, followed by
        /// OnUpdated. Unknown property ids return without notifying.
        /// </summary>
        private void ProcessShapePropertyChanged(ShapeChangedData data)
        {
            switch ((string)data.PropertyId)
            {
                case "FixtureOverlap":
                case "Direction":
                case "IsOff":
                    UpdateInfoItemAsync(data.ShapeId);
                    return;
            }

            // A shape with no cached item, an item of another type or no ShapeInfo-typed editor
            // information is skipped without error.
            StateInfo info;

            if (!TryGetInfoItem(data.ShapeId, out info))
            {
                return;
            }

            if (!(info is ShapeStateInfo))
            {
                return;
            }

            ShapeStateInfo shapeInfo = (ShapeStateInfo)info;

            ShapeInfo shapeInformation = shapeInfo.EffectEditorShapeInformation as ShapeInfo;

            if (shapeInformation == null)
            {
                return;
            }

            switch ((string)data.PropertyId)
            {
                case "Size":
                    shapeInformation.Size = data.Size;
                    break;
                case "MasterSpeed":
                    shapeInformation.Speed = data.Speed;
                    break;
                case "Cycles":
                    shapeInformation.Cycles = data.Cycles;
                    break;
                case "BeatsPerCycle":
                    shapeInformation.BeatsPerCycle = data.BeatsPerCycle;
                    break;
                // Phase and Spread both set the same Phase field from data.Phase.
                case "Phase":
                case "Spread":
                    shapeInformation.Phase = data.Phase;
                    break;
                case "PhaseOffset":
                    shapeInformation.PhaseOffset = data.PhaseOffset;
                    break;
                case "TaggedProperties":
                    // Fixture states change only when the tag count crosses zero. The XOR compares
                    // "had any tags" with "has any tags". From 0 to 5, it is false ^ true, so
                    // every fixture of the shape gains the Shape bit. From 5 to 3, it is true ^
                    // true, so nothing changes. From 3 to 0, the bit is cleared.
                    bool hadTaggedProperties = shapeInformation.TaggedProperties != 0;

                    shapeInformation.TaggedProperties = data.PropertiesInProgrammer;

                    // if the tags has been updated, to include a change in whether we have any tags tell the fixture states to update the tags they reference
                    if (hadTaggedProperties ^ shapeInformation.TaggedProperties != 0)
                        foreach (var fixtureId in shapeInformation.FixtureIds)
                        if (Fixtures.TryGetFixtureInfo(fixtureId, out var logicalFixtureInfo) && logicalFixtureInfo != null)
                            if (hadTaggedProperties)
                                logicalFixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.Shape;
                            else
                                logicalFixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.Shape;

                    break;

                case "IsReversed":
                    shapeInformation.IsReversed = data.Reversed;
                    break;
                // Unlisted property ids return here, which skips the OnUpdated call below.
                default:
                    return;
            }

            // Listeners are notified once, after the single field has changed.
            shapeInfo.OnUpdated();
        }

        /// <summary>
        /// Queues the processing with BeginInvoke so the event callback returns at once.
        /// </summary>
        public void OnShapeFixtureChanged(object sender, ShapeFixtureChangedEventArgs e)
        {
            ///We should update the changes immediately.

            BeginInvoke(new Action(
                () =>
                {
                    this.ProcessFixtureChanged(e);
                }));
        }

        /// <summary>
        /// Applies a batch of shape-fixture changes to the cached shapes and fixture states. Events
        /// are raised only after the loop: first every added fixture, then every removed fixture,
        /// then one OnUpdated per changed shape, then one ShapeFixtureUpdated for the whole batch.
        /// ShapeFixtureUpdated is raised even when its list is empty. Any exception ends the batch
        /// and is logged.
        /// </summary>
        public void ProcessFixtureChanged(ShapeFixtureChangedEventArgs e)
        {
            AcwEventDataCollection<ShapeFixtureData> shapeParamData = e.ShapeParameters;

            if (shapeParamData == null)
            {
                return;
            }

            try
            {
                // A set, so a shape touched by several items in the batch gets a single OnUpdated
                // call.
                var updatedShapeStateInfos = new HashSet<ShapeStateInfo>();
                var fixturesAdded = new List<ShapeFixtureInformation>();
                var fixturesRemoved = new List<ShapeFixtureInformation>();
                var fixturesUpdated = new List<ShapeFixtureInformation>();

                //Work out which of the Information items we have in this collection or what id ids we need to update - the function of the InfoController should look after this.
                foreach (ShapeFixtureData item in shapeParamData.Items)
                {
                    StateInfo info = null;

                    if (TryGetInfoItem(item.ShapeId, out info))
                    {
                        // Items with a shape id or fixture id of zero or less are ignored, as are
                        // items for shapes not cached.
                        if (item.ShapeId > 0 && item.Fixture.Id > 0)
                        {
                            // The fixture is removed from the shape and loses its shape reference
                            // and Shape bit. This is skipped when the item has no ShapeInfo.
                            if (item.ChangeType == AcwShapeFixtureChangeType.Deleted)
                            {
                                ShapeStateInfo shapeInfo = info as ShapeStateInfo;

                                if (shapeInfo != null && shapeInfo.ShapeInfo != null)
                                {
                                    shapeInfo.ShapeInfo.RemoveFixture(item.Fixture.Id);
                                    updatedShapeStateInfos.Add(shapeInfo);

                                    FixtureStateInfo fixtureInfo;

                                    if (Fixtures.TryGetFixtureInfo(item.Fixture.Id, out fixtureInfo))
                                    {
                                        fixtureInfo.ShapeInfo = null;
                                        fixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.Shape;
                                    }

                                    fixturesRemoved.Add(new ShapeFixtureInformation(item));
                                }
                            }
                            else if (item.ChangeType == AcwShapeFixtureChangeType.Added)
                            {
                                // The copied information object goes both into the Added event and
                                // into the fixture state's ShapeInfo.
                                var fixtureInformation = new ShapeFixtureInformation();

                                fixtureInformation.Copy(item);
                                fixturesAdded.Add(fixtureInformation);

                                ShapeStateInfo shapeInfo = info as ShapeStateInfo;

                                // A fixture with a positive GroupId is recorded as a group member.
                                // Any other fixture goes to the non-group list.
                                if (item.Fixture.GroupId > 0)
                                {
                                    shapeInfo.ShapeInfo.AddGroupFixture(item.Fixture.Id);
                                }
                                else
                                {
                                    shapeInfo.ShapeInfo.AddNonGroupFixture(item.Fixture.Id);
                                }

                                updatedShapeStateInfos.Add(shapeInfo);

                                FixtureStateInfo fixtureInfo;

                                if (Fixtures.TryGetFixtureInfo(item.Fixture.Id, out fixtureInfo))
                                {
                                    fixtureInfo.ShapeInfo = fixtureInformation;
                                    // Marks the fixture as having shape data in the programmer.
                                    fixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.Shape;
                                }
                            }
                            else if (item.ChangeType == AcwShapeFixtureChangeType.PropertyChanged)
                            {

                                // Keeps NonGroupFixtureIds in step with GroupId. For example,
                                // fixture 12 in the list whose item now has GroupId 4 is removed.
                                // A fixture not in the list whose GroupId is 0 is added. This
                                // shape is not added to updatedShapeStateInfos, so it gets no
                                // OnUpdated here.
                                ShapeStateInfo shapeInfo = info as ShapeStateInfo;

                                if (shapeInfo.ShapeInfo.ShapeInformation is ShapeInfoWithFixtures)
                                {
                                    ShapeInfoWithFixtures sinfoWithFixtures = (ShapeInfoWithFixtures)shapeInfo.ShapeInfo.ShapeInformation;

                                    if (sinfoWithFixtures.NonGroupFixtureIds.Any(x => x == item.Fixture.Id))
                                    {
                                        if (item.Fixture.GroupId > 0)
                                        {
                                            sinfoWithFixtures.NonGroupFixtureIds.Remove(item.Fixture.Id);
                                        }
                                    }
                                    else
                                    {
                                        if (item.Fixture.GroupId == 0)
                                        {
                                            sinfoWithFixtures.NonGroupFixtureIds.Add(item.Fixture.Id);
                                        }
                                    }

                                    fixturesUpdated.Add(new ShapeFixtureInformation(item));
                                }


                            }
                        }
                    }
                }

                // Raised after every item is applied, so handlers see the whole batch in the
                // cache.
                fixturesAdded.ForEach(fixture =>
                                      RaiseShapeFixtureAdded(
                                          new Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation>(fixture)));
                fixturesRemoved.ForEach(fixture => RaiseShapeFixtureRemoved(
                                          new Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation>(fixture)));

                foreach (ShapeStateInfo shapeInfo in updatedShapeStateInfos)
                {
                    shapeInfo.OnUpdated();
                }

                // This raiser has no catch of its own, so a handler exception lands in the catch
                // below and is logged.
                RaiseShapeFixtureUpdated(fixturesUpdated);


            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }


        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData>> ShapePropertyChanged;
        /// <summary>
        /// Handler exceptions are caught and logged rather than passed to ProcessOnShapeChanged.
        /// </summary>
        private void RaiseShapePropertyChanged(Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData> args)
        {
            try
            {
                if (ShapePropertyChanged != null)
                {
                    this.ShapePropertyChanged(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData>> ShapeGroupPropertiesChanged;
        /// <summary>
        /// Handler exceptions are caught and logged, following the same pattern as the other
        /// raisers.
        /// </summary>
        private void RaiseShapeGroupPropertiesChanged(Weltezo.Titan.Controllers.Handles.EventArgs<ShapeChangedData> args)
        {
            try
            {
                if (ShapeGroupPropertiesChanged != null)
                {
                    this.ShapeGroupPropertiesChanged(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation>> ShapeFixtureAdded;
        /// <summary>
        /// Called once per added fixture. Handler exceptions are logged.
        /// </summary>
        private void RaiseShapeFixtureAdded(Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation> args)
        {
            try
            {
                if (ShapeFixtureAdded != null)
                {
                    ShapeFixtureAdded(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        public event EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation>> ShapeFixtureRemoved;
        /// <summary>
        /// Called once per removed fixture. Handler exceptions are logged.
        /// </summary>
        private void RaiseShapeFixtureRemoved(Weltezo.Titan.Controllers.Handles.EventArgs<ShapeFixtureInformation> args)
        {
            try
            {
                if (ShapeFixtureRemoved != null)
                {
                    ShapeFixtureRemoved(this, args);
                }

            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Carries the whole batch of property-changed fixtures in one call, rather than one call
        /// per fixture.
        /// </summary>
        public delegate void ShapeFixtureUpdatedEventHandler(object sender, IEnumerable<ShapeFixtureInformation> shapeFixturesInfo);

        public event ShapeFixtureUpdatedEventHandler ShapeFixtureUpdated;
        /// <summary>
        /// Unlike the other raisers, exceptions thrown by handlers propagate to the caller.
        /// </summary>
        private void RaiseShapeFixtureUpdated(IEnumerable<ShapeFixtureInformation> shapeFixturesInfo)
        {
            if (ShapeFixtureUpdated != null)
            {
                ShapeFixtureUpdated(this, shapeFixturesInfo);
            }
        }

        #endregion

        #region Implementation of ITitanController

        /// <summary>
        /// Called from the constructor. The two events registered here are the ones FixtureClick
        /// fires.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Shapes.Controller", this);
            Provider.RegisterProvider(this);

            Provider.TryRegisterEvent("Shapes.Controller.DoubleTapDelete");
            Provider.TryRegisterEvent("Shapes.Controller.FixturesSelected");
        }

        /// <summary>
        /// The empty override leaves the menu properties at their last assigned values.
        /// </summary>
        protected override void RefreshProperties()
        {
            ///Don't refresh these properties.
        }

        #endregion

        #region Properties

        public bool FixtureHandlesSelected
        {
            get { return this.fixtureHandlesSelected.Value; }
            set { this.fixtureHandlesSelected.Value = value; }
        }

        public string SelectedFixturesDesc
        {
            get { return this.selectedFixturesDesc.Value; }
            set { this.selectedFixturesDesc.Value = value; }
        }

        public bool LTPBehaviourEnabled
        {
            get { return this.ltpBehaviourEnabled.Value; }
            set { this.ltpBehaviourEnabled.Value = value; }
        }

        /// <summary>
        /// Only user-authored changes are written to the show's ShapeLTP property. Changes by other
        /// authors are not written back.
        /// </summary>
        [MenuPropertyChanged("LTPBehaviourEnabled", "Shape LTP On/Off")]
        protected void LTPBehaviourEnabled_Changed(object sender, EventArgs a)
        {
            if (((ActionParameterChangedEventArgs)a).Author == Property.MenuPropertyAuthorCredentials.User)
            {
                this.show.SetShowPropertyValue(new TitanProperty<Acw.Titan.Show.ShowProperties>(Weltezo.Acw.Titan.Show.ShowProperties.ShapeLTP, this.LTPBehaviourEnabled));
            }
        }

        /// <summary>
        /// Enters add-fixtures mode. While the mode lasts, programmer fixture changes re-run this
        /// method.
        /// </summary>
        [MenuAction("SetFixtureHandleSelected")]
        public void SetFixtureHandleSelected()
        {
            this.addFixturesMenuActive = true;

            this.FixtureHandlesSelected = Fixtures.GetAllFixtureHandles(true).Any(h => h.Selected == true);
        }

        /// <summary>
        /// Sends the library only the selected fixtures not already in the shape. It then leaves
        /// add mode and deselects every selected fixture. For example, a shape holding {1,2} with
        /// {2,3} selected sends {3} and deselects 2 and 3. It needs a connected session, and the
        /// shape's information must be a ShapeInfoWithFixtures.
        /// </summary>
        [MenuAction("AddFixturesToShape", "Add Shape Fixtures")]
        public void AddFixturesToShape(ShapeStateInfo shapeInformation)
        {
            List<int> currentShapeFixtures = ((ShapeInfoWithFixtures)shapeInformation.ShapeInfo.ShapeInformation).FixtureIds;

            List<int> selectedFixtures = Fixtures.GetAllFixtureHandles(true).Where(h => h.Selected == true).Select(h =>
            h.FixtureId).ToList();

            List<int> newShapeFixtures = new List<int>();

            foreach (int id in selectedFixtures)
            {
                if (!currentShapeFixtures.Contains(id))
                {
                    newShapeFixtures.Add(id);
                }
            }

            var shapeId = shapeInformation.ShapeInfo.ShapeInformation.Id;

            this.ShapeLibrary.AddShapeFixtures(this.Session.CreateScriptToken(), shapeId, newShapeFixtures);

            this.addFixturesMenuActive = false;

            this.DeSelectFixtures(selectedFixtures);

        }

        /// <summary>
        /// Outside add-fixtures mode, programmer fixture changes are ignored.
        /// </summary>
        void fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (this.addFixturesMenuActive)
            {
                this.SetFixtureHandleSelected();
            }
        }

        /// <summary>
        /// Sends the change with the null transaction token, whereas AddFixturesToShape uses a
        /// script token from the session.
        /// </summary>
        [MenuAction("AddShapeFixtures", "Add Shape Fixtures")]
        public void AddShapeFixtures(int shapeId, IEnumerable<int> fixtureIds)
        {
            ShapeLibrary.AddShapeFixtures(AcwTransactionToken.Null, shapeId, fixtureIds);
        }

        [MenuAction("RemoveShapeFixtures", "Remove Shape Fixtures")]
        public void RemoveShapeFixtures(int shapeId, List<int> fixtureIds)
        {
            ShapeLibrary.RemoveShapeFixtures(AcwTransactionToken.Null, shapeId, fixtureIds);
        }


        /// <summary>
        /// Unlike the fixture actions, the group actions pass along the caller's transaction token.
        /// </summary>
        public void AddShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds)
        {
            ShapeLibrary.AddShapeGroups(token, shapeId, groupIds);
        }

        public void RemoveShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds)
        {
            ShapeLibrary.RemoveShapeGroups(token, shapeId, groupIds);
        }

        [MenuAction("DeleteSelectedFixtures", "Delete Fixture From Shape")]
        public void DeleteSelectedFixtures()
        {
            // The restore point is created before the removal is sent to the library.
            this.history.CreateRestorePoint(AcwRestoreType.DeleteShapeFixture);

            this.ShapeLibrary.RemoveShapeFixtures(AcwTransactionToken.Null, this.CurrentShapeId, this.CurrentlySelectedShapeFixtures);

            // Deselection uses the list before it is replaced on the next line.
            this.DeSelectFixtures(this.CurrentlySelectedShapeFixtures);

            // Replaced with a new empty list rather than cleared in place.
            this.CurrentlySelectedShapeFixtures = new List<int>();

            this.CurrentShapeId = -1;
        }

        /// <summary>
        /// Both selection and highlight are cleared. GetFixtureHandle must return a handle for each
        /// id.
        /// </summary>
        [MenuAction("DeSelectFixtures", typeof(EnumerableIntHandler))]
        public void DeSelectFixtures(IEnumerable<int> fixtureIds)
        {
            foreach (int id in fixtureIds)
            {
                var handle = Fixtures.GetFixtureHandle(id);

                handle.Selected = false;

                handleController.SetHandleHighlight(handle, false);
            }
        }

        /// <summary>
        /// Toggles each handle. A highlighted handle is deselected and unhighlighted, and any other
        /// handle is highlighted.
        /// </summary>
        [MenuAction("SelectShapeFixtures", typeof(EnumerableIntHandler))]
        public void SelectShapeFixtures(IEnumerable<int> fixtureIds)
        {
            foreach (int id in fixtureIds)
            {
                var handle = Fixtures.GetFixtureHandle(id);

                if (handle.Highlighted)
                {
                    handle.Selected = false;

                    this.handleController.SetHandleHighlight(handle, false);
                }
                else
                {
                    this.handleController.HighlightHandle(handle);
                }
            }
        }

        /// <summary>
        /// Fires one of the two events registered in RegisterInterfaces: a double tap fires
        /// DoubleTapDelete, and anything else fires FixturesSelected.
        /// </summary>
        [MenuAction("FixtureClick", typeof(BooleanHandler))]
        public void FixtureClick(bool doubleTap)
        {
            if(doubleTap == true)
            {
                this.Provider.FireEvent("Shapes.Controller.DoubleTapDelete");
            }
            else
            {
                this.Provider.FireEvent("Shapes.Controller.FixturesSelected");
            }
        }

        public event EventHandler DeleteFlagChanged;

        private bool deleteFlag;
        /// <summary>
        /// DeleteFlagChanged is raised only when the value actually changes, so setting true twice
        /// raises it once.
        /// </summary>
        public bool DeleteFlag
        {
            get { return this.deleteFlag; }
            set
            {
                if (this.deleteFlag != value)
                {
                    this.deleteFlag = value;

                    if (this.DeleteFlagChanged != null)
                    {
                        this.DeleteFlagChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Menu entry point that sets DeleteFlag, so a change there also raises DeleteFlagChanged.
        /// </summary>
        [MenuAction("SetDeleteFlag", typeof(BooleanHandler))]
        public void SetDeleteFlag(bool flag)
        {
            this.DeleteFlag = flag;
        }


        public int CurrentShapeId
        {
            get { return this.currentShapeId.Value; }
            set { this.currentShapeId.Value = value; }
        }

        public List<int> CurrentlySelectedShapeFixtures
        {
            get { return this.currentlySelectedShapeFixtures.Value; }
            set { this.currentlySelectedShapeFixtures.Value = value; }
        }

        #endregion

        #region Implementation of ISkimmerController

        public override string XmlNodeName
        {
            get { return "shapeController"; }
        }

        /// <summary>
        /// Moves the ProgrammerFixturesChanged subscription from the old controller to the new one.
        /// Assigning the same instance does nothing, which keeps the handler from being attached
        /// twice. Assigning null only unsubscribes.
        /// </summary>
        public FixtureController Fixtures
        {
            get { return this.fixtures; }
            set
            {
                if (!ReferenceEquals(this.fixtures, value))
                {
                    if (this.fixtures != null)
                    {
                        this.fixtures.ProgrammerFixturesChanged -= new EventHandler<FixtureSelectionChangedEventArgs>(fixtures_ProgrammerFixturesChanged);
                    }
                    this.fixtures = value;
                    if (this.fixtures != null)
                    {
                        this.fixtures.ProgrammerFixturesChanged += new EventHandler<FixtureSelectionChangedEventArgs>(fixtures_ProgrammerFixturesChanged);
                    }
                }
            }
        }


        public enum ShapeCreationType
        {
            None,
            ClassicShape,
            PixelMap,
            KeyFrameShape,
            TrackingBlock,
            MaskFX
        }
        #endregion

        #region ITitanController Members

        /// <summary>
        /// Unhooks the old session's connect and disconnect handlers, hooks the new session's, and
        /// passes the value to every child controller that implements ITitanController. Dispose
        /// sets it to null, which detaches the handlers.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                if (this.session != null)
                {
                    this.session.Connected -= OnSessionConnected;
                    this.session.Disconnected -= OnSessionDisconnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += OnSessionConnected;
                    this.session.Disconnected += OnSessionDisconnected;
                }

                foreach (var controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same swap pattern as Fixtures: the shape callbacks leave the old client and
        /// attach to the new one. Assigning null detaches them.
        /// </summary>
        protected TitanClientAdaptor<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, Weltezo.Acw.Titan.Clients.INotifyShapeEventsEvents> ShapeLibraryEventsClient
        {
            get { return this.titanShapeLibraryEventsClient; }
            set
            {
                if (!ReferenceEquals(this.titanShapeLibraryEventsClient, value))
                {
                    if (this.titanShapeLibraryEventsClient != null)
                    {
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeChanged -= OnShapeChanged;
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeFixtureChanged -= this.OnShapeFixtureChanged;
                    }

                    this.titanShapeLibraryEventsClient = value;

                    if (this.titanShapeLibraryEventsClient != null)
                    {
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeChanged += OnShapeChanged;
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeFixtureChanged += this.OnShapeFixtureChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null while disconnected, so any caller that uses it then throws.
        /// </summary>
        public virtual IShapeLibrary ShapeLibrary
        {
            get { return this.ShapeLibraryClient == null ? null : this.ShapeLibraryClient.Client; }
        }

        /// <summary>
        /// Creates both clients for the new connection. The first lambda copies EventFrequency and
        /// subscribes both events with their filters under this session's client id. The second
        /// lambda unsubscribes everything for that id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.ShapeLibraryClient = this.Session.GetClient<IShapeLibrary>();
            this.ShapeLibraryEventsClient = this.Session.GetClient<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, Weltezo.Acw.Titan.Clients.INotifyShapeEventsEvents>(c =>
            {
                c.EventFrequency = this.EventFrequency;
                c.Subscribe(ShapeEvents.ShapeChanged, shapeChangedFilter, this.Session.ClientId.ClientId, false);
                c.Subscribe(ShapeEvents.ShapeFixtureChanged, shapeFixtureChangedFilter, this.Session.ClientId.ClientId, false);
            },
            c =>
            {
                c.UnSubscribeAll(this.Session.ClientId.ClientId);
            });

        }

        /// <summary>
        /// Clearing the events client through its property also detaches the shape callbacks.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.ShapeLibraryClient = null;
            this.ShapeLibraryEventsClient = null;
        }

        #endregion

        /// <summary>
        /// Copied into the events client when the session connects.
        /// </summary>
        public int EventFrequency { get; set; }

        #region IDisposable Members

        /// <summary>
        /// Managed cleanup runs once and only when disposing is true, with its exceptions logged.
        /// The finally block sets the disposed flag and calls the base Dispose in every case.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing == true && disposed == false)
                {
                    try
                    {
                        // release managed resources
                        this.Session = null;

                        // Drops the controller's reference to its info item map.
                        this.infoMap = null;
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Error);
                    }

                }
            }
            finally
            {
                disposed = true;

                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// Exposes the same Provider that RegisterInterfaces registered.
        /// </summary>
        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }
        #endregion

        /// <summary>
        /// Returns an empty sequence when the library call fails with a CommunicationException.
        /// Only that exception type is caught.
        /// </summary>
        public IEnumerable<ShapeFixtureInformation> GetShapeFixturesInformation(int shapeId)
        {
            var shapeFixtureInfo = Enumerable.Empty<ShapeFixtureInformation>();

            try
            {
                shapeFixtureInfo = ShapeLibrary.GetShapeFixturesInfo(shapeId);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }

            return shapeFixtureInfo;
        }
    }
}
