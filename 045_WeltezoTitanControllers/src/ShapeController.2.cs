/*
 * Keeps a local cache of shape state, keyed by shape id, in step with a remote shape library and
 * turns that library's callbacks into local .NET events. When the session connects, the controller
 * gets a library client and an events client and subscribes to shape-changed and
 * shape-fixture-changed notifications. Each callback is queued through BeginInvoke to a Process
 * method, which updates the cached ShapeStateInfo and FixtureStateInfo items and then raises the
 * matching events. Menu actions let the user edit shapes and fixture handle selection by calling
 * the library with session tokens. ShapeLibrary is null until a connection is made, so those
 * actions need a connected session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Gel;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Settings;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

using Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller for shapes
    /// </summary>
    [MenuProvider("Shapes")]
    public class ShapeController : InfoController<int>, ITitanController, IDistributedMenuProperties
    {
        /// <summary>
        /// Event raised when shape is created
        /// </summary>
        public event EventHandler<EventArgs<int>> ShapeCreated;

        /// <summary>
        /// event raises when shape is deleted
        /// </summary>
        public event EventHandler<EventArgs<int>> ShapeDeleted;
       
        /// <summary>
        /// event raises when shape property is changed
        /// </summary>
        public event EventHandler<EventArgs<ShapeChangedData>> ShapePropertyChanged;

        /// <summary>
        /// event raises when shape group is changed
        /// </summary>
        public event EventHandler<EventArgs<ShapeChangedData>> ShapeGroupPropertiesChanged;

        /// <summary>
        /// event raises when shape fixture is added
        /// </summary>
        public event EventHandler<EventArgs<ShapeFixtureInformation>> ShapeFixtureAdded;

        /// <summary>
        /// event raises when shape fixture is removed
        /// </summary>
        public event EventHandler<EventArgs<ShapeFixtureInformation>> ShapeFixtureRemoved;

        /// <summary>
        /// delegate definition for shape fixture updated event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="shapeFixturesInfo"></param>
        public delegate void ShapeFixtureUpdatedEventHandler(object sender, IEnumerable<ShapeFixtureInformation> shapeFixturesInfo);
        /// <summary>
        /// event raises when shape fixture updated
        /// </summary>
        public event ShapeFixtureUpdatedEventHandler ShapeFixtureUpdated;

        /// <summary>
        /// Add-fixtures mode. SetFixtureHandleSelected sets it and AddFixturesToShape clears it.
        /// While it is set, each programmer fixture change re-runs SetFixtureHandleSelected so that
        /// FixtureHandlesSelected follows the live handle selection.
        /// </summary>
        private bool addFixturesMenuActive = false;
        /// <summary>
        /// Used to clear or apply handle highlights when shape fixtures are selected or deselected.
        /// </summary>
        private readonly Handles.HandleController handleController;
        /// <summary>
        /// Taken from the selection controller in the constructor. It records a restore point
        /// before shape fixtures are deleted.
        /// </summary>
        private readonly HistoryController history;
        private readonly Editor.Selection.FixtureSelectionController selection;

        /// <summary>
        /// Menu-visible flag. Only SetFixtureHandleSelected computes it: it is true when at least
        /// one fixture handle is selected.
        /// </summary>
        [MenuProperty("FixtureHandlesSelected", false)]
        private readonly MenuProperty<bool> fixtureHandlesSelected = new MenuProperty<bool>(false);

        [MenuProperty("SelectedFixtures", false)]
        private readonly MenuProperty<string> selectedFixturesDesc = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Distributed menu property. Its value is pushed to ShapeLibrary when the show is
        /// initialised and again whenever a user changes it.
        /// </summary>
        [MenuProperty("LTPBehaviourEnabled", false)]
        private readonly DistributedProperty<bool> ltpBehaviourEnabled = new DistributedProperty<bool>(false);

        /// <summary>
        /// Shape that DeleteSelectedFixtures works on. -1 means no shape, and the field is reset to
        /// -1 after each delete.
        /// </summary>
        [MenuProperty("CurrentShapeId", false)]
        private readonly MenuProperty<int> currentShapeId = new MenuProperty<int>(-1);

        /// <summary>
        /// Fixture ids that DeleteSelectedFixtures removes and deselects. After the delete it is
        /// replaced with a new empty list rather than cleared in place.
        /// </summary>
        [MenuProperty("CurrentlySelectedShapeFixtures", false)]
        private readonly MenuProperty<List<int>> currentlySelectedShapeFixtures = new MenuProperty<List<int>>(new List<int>());

        /// <summary>
        /// These two filter instances are passed to Subscribe for the ShapeChanged and
        /// ShapeFixtureChanged events each time the session connects.
        /// </summary>
        private AcwAllowAllEventFilter shapeChangedFilter = new AcwAllowAllEventFilter();
        private AcwAllowAllEventFilter shapeFixtureChangedFilter = new AcwAllowAllEventFilter();

        /// <summary>
        /// Backing field for Fixtures. Assign it only through the property so the
        /// ProgrammerFixturesChanged handler is moved along with it.
        /// </summary>
        private FixtureController fixtures;

        /// <summary>
        /// Leaves every readonly collaborator null and registers nothing. Members that use the
        /// handle controller, history, selection or Fixtures cannot be used on an instance built
        /// this way.
        /// </summary>
        protected ShapeController()
            : base(true)
        {
        }

        /// <summary>
        /// Wires in the collaborators, registers menu interfaces and joins the distributed
        /// properties so that LTPBehaviourEnabled is shared.
        /// </summary>
        public ShapeController(Handles.HandleController handleController,
            Editor.Selection.FixtureSelectionController selection,
            FixtureController fixtureController,
            DistributedPropertiesController distributedProperties)
            : base(true)
        {
            this.handleController = handleController;
            this.history = selection.History;
            this.selection = selection;
            // Assigned through the property, not the field, so that this controller subscribes to
            // ProgrammerFixturesChanged on the given controller.
            this.Fixtures = fixtureController;
            // Read only in OnSessionConnected. A different value set later takes effect on the
            // next connection.
            this.EventFrequency = 3;

            this.RegisterInterfaces();

            // Registration comes last, after the fields the client may read have been set.
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Copies the local LTP setting into the library. ShapeLibrary must be non-null here,
            // so a session has to be connected before the show is initialised.
            this.ShapeLibrary.LTPBehaviourEnabled = this.LTPBehaviourEnabled;
        }

        #region Infomap Members

        protected override StateInfo CreateInfoItem()
        {
            // The base info map creates its items through this override, so every cached item is a
            // ShapeStateInfo.
            return new ShapeStateInfo();
        }

        /// <summary>
        /// Gets the shape info state.
        /// </summary>
        /// <param name="titanId">The titan id.</param>
        /// <returns></returns>
        public ShapeStateInfo GetShapeInfo(int titanId)
        {
            // Uses an as-cast, so it returns null when the id has no item or the item is not a
            // ShapeStateInfo.
            return this.GetInfoItem(titanId) as ShapeStateInfo;
        }


        /// <summary>
        /// Refreshes one cached shape from the library. Both the whole shape info and its
        /// ShapeInformation part are fetched, and OnUpdated is called only after both are stored.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var shapeInfo = (ShapeStateInfo) info;

                if (shapeInfo != null)
                {
                    shapeInfo.ShapeInfo = this.ShapeLibrary.GetShapeInfo(id);

                    // Gets ShapeInformation from a second GetShapeInfo call instead of reusing the
                    // result stored just above.
                    ShapeInfoBase shapeInformation = this.ShapeLibrary.GetShapeInfo(id).ShapeInformation;

                    // The first refresh stores the fetched object. Later refreshes Sync new values
                    // into that same instance, so anything holding EffectEditorShapeInformation
                    // keeps a live reference.
                    if (shapeInfo.EffectEditorShapeInformation == null)
                    {
                        shapeInfo.EffectEditorShapeInformation = shapeInformation;
                    }
                    else
                    {
                        shapeInfo.EffectEditorShapeInformation.Sync(shapeInformation);
                    }

                    shapeInfo.OnUpdated();
                }
            }
            catch (FaultException<TitanShapeNotFoundException> fault)
            {
                // Adds both ids to the fault data before logging, so the log shows which id was
                // requested and which id the library could not find.
                fault.Data["RequestedId"] = id;
                fault.Data["FaultedId"] = fault.Detail.ShapeId;

                ExceptionManager.LogException(fault, TraceEventType.Warning);

                // A shape the library no longer knows is handled as deleted and taken out of the
                // cache.
                this.InfoItemDeleted(id);
            }
            catch (CommunicationException commException)
            {
                // Other communication failures are only logged. The cached item keeps its previous
                // values.
                ExceptionManager.LogException(commException, TraceEventType.Error);
            }
        }

        #endregion


        #region IClient Members

        /// <summary>
        /// Callback from the events client. It does no work on the calling thread and queues
        /// processing through the base BeginInvoke.
        /// </summary>
        public void OnShapeChanged(object sender, ShapeChangedEventArgs e)
        {
            this.BeginInvoke(() => this.ProcessOnShapeChanged(e));
        }

        /// <summary>
        /// Applies a batch of shape changes to the cache in the order they come from Items.Values
        /// and raises the matching events.
        /// </summary>
        private void ProcessOnShapeChanged(ShapeChangedEventArgs e)
        {
            var shapesChangedData = e.ShapeStates;

            if (shapesChangedData == null)
            {
                return;
            }

            try
            {
                foreach (ShapeChangedData shapeChangedData in shapesChangedData.Items.Values)
                {
                    // An item is processed when its programmer ids equal the current programmer
                    // ids, or when its playback type is not Auto. An Auto-playback change from
                    // another programmer is skipped.
                    if (shapeChangedData.ProgrammerIds == this.Fixtures.Programmers.CurrentProgrammerIds ||
                        shapeChangedData.PlaybackType != AcwPlaybackType.Auto)
                    {
                        switch (shapeChangedData.ChangeType)
                        {
                            case AcwShapeChangeType.Deleted:
                                {
                                    // Before the shape leaves the cache, each fixture it held is
                                    // unlinked from the shape.
                                    StateInfo info = null;
                                    if (this.TryGetInfoItem(shapeChangedData.ShapeId, out info))
                                    {
                                        ShapeStateInfo shapeInfo = info as ShapeStateInfo;
                                        if (shapeInfo != null)
                                        {
                                            foreach (int fixtureId in shapeInfo.ShapeInfo.GetFixtureIds())
                                            {
                                                FixtureStateInfo fixtureStateInfo;
                                                if (this.Fixtures.TryGetFixtureInfo(fixtureId, out fixtureStateInfo))
                                                {
                                                    fixtureStateInfo.ShapeInfo = null;
                                                    // Clears only the ShapeInFace bit and leaves the
                                                    // other mask bits unchanged.
                                                    fixtureStateInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.ShapeInFace;
                                                }
                                            }
                                        }

                                        // Removal takes the infoMap lock, so readers that lock the
                                        // map never see a half-removed item.
                                        lock (this.infoMap)
                                        {
                                            this.RemoveInfoItem(shapeChangedData.ShapeId);

                                            this.InfoItemDeleted(shapeChangedData.ShapeId);
                                        }
                                    }

                                    // ShapeDeleted is raised even when the shape was never in the
                                    // cache.
                                    this.OnShapeDeleted(new EventArgs<int>(shapeChangedData.ShapeId));
                                    break;
                                }

                            case AcwShapeChangeType.GroupChange:
                                // A group change refreshes the cached shape and also raises the
                                // group event.
                                this.UpdateInfoItemAsync(shapeChangedData.ShapeId);

                                // raise shape group properties changes
                                this.RaiseShapeGroupPropertiesChanged(new EventArgs<ShapeChangedData>(shapeChangedData));
                                break;

                            case AcwShapeChangeType.PropertyChange:
                                // A Direction change refreshes the cached shape and raises no
                                // property event. Any other property raises ShapePropertyChanged
                                // without refreshing the cache.
                                if (shapeChangedData.PropertyId == "Direction")
                                {
                                    this.UpdateInfoItemAsync(shapeChangedData.ShapeId);
                                }
                                else
                                {
                                    // raise shape property changed event
                                    this.RaiseShapePropertyChanged(new EventArgs<ShapeChangedData>(shapeChangedData));
                                }
                                break;

                            case AcwShapeChangeType.Created:
                                // The update request is made before ShapeCreated is raised.
                                this.UpdateInfoItemAsync(shapeChangedData.ShapeId);
                                this.OnShapeCreated(new EventArgs<int>(shapeChangedData.ShapeId));
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch wraps the whole loop, so an exception on one item is logged and the
                // items after it in the batch are not processed.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void OnShapeCreated(EventArgs<int> args)
        {
            // Exceptions from subscribers are logged here and do not reach the processing loop. By
            // .NET multicast rules, handlers after a throwing handler are not called.
            try
            {
                if (this.ShapeCreated != null)
                {
                    this.ShapeCreated(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void OnShapeDeleted(EventArgs<int> args)
        {
            try
            {
                if (this.ShapeDeleted != null)
                {
                    this.ShapeDeleted(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #endregion

        #region ITitanShapeFixtureEvents client

        /// <summary>
        /// Called when shape fixture is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShapeFixtureChanged(object sender, ShapeFixtureChangedEventArgs e)
        {
            // Queued through BeginInvoke in the same way as OnShapeChanged.
            this.BeginInvoke(() => this.ProcessFixtureChanged(e));
        }

        /// <summary>
        ///     Processes the fixture changed.
        /// </summary>
        /// <param name="e">
        ///     The <see cref="ShapeFixtureChangedEventArgs" /> instance containing the event data.
        /// </param>
        public void ProcessFixtureChanged(ShapeFixtureChangedEventArgs e)
        {
            // Applies shape-fixture membership changes to the cache. Changes are gathered first
            // and reported after the loop: added, then removed, then OnUpdated once per changed
            // shape, then ShapeFixtureUpdated.
            AcwEventDataCollection<ShapeFixtureData> shapeParameters = e.ShapeParameters;

            if (shapeParameters == null)
            {
                return;
            }

            try
            {
                // A set, so a shape touched by several items in one batch gets OnUpdated only
                // once.
                var shapeInformationsChanged = new HashSet<ShapeStateInfo>();

                var shapeFixturesAdded = new List<ShapeFixtureInformation>();
                var shapeFixturesRemoved = new List<ShapeFixtureInformation>();
                var shapeFixturesUpdated = new List<ShapeFixtureInformation>();

                foreach (ShapeFixtureData item in shapeParameters.Items.Values)
                {
                    StateInfo shapeInformation = null;
                    // Check if shape exists
                    if (this.TryGetInfoItem(item.ShapeId, out shapeInformation) && item.ShapeId > 0 && item.Fixture.Id > 0)
                    {
                        //  Check if remove fixture
                        if (item.ChangeType == AcwShapeFixtureChangeType.DeleteFixture)
                        {
                            // Uses an as-cast with null checks, so a delete for an item with no
                            // ShapeInfo is ignored and reports nothing.
                            var shapeStateInfo = shapeInformation as ShapeStateInfo;
                            if (shapeStateInfo != null && shapeStateInfo.ShapeInfo != null)
                            {
                                (shapeStateInfo.ShapeInfo).RemoveFixture(item.Fixture.Id);
                                shapeInformationsChanged.Add(shapeStateInfo);

                                // Update fixtureInfo
                                FixtureStateInfo fixtureInfo;
                                if (this.Fixtures.TryGetFixtureInfo(item.Fixture.Id, out fixtureInfo))
                                {
                                    fixtureInfo.ShapeInfo = null;
                                    fixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.ShapeInFace;
                                }

                                // The removal is reported from the incoming item data, not from
                                // the cached shape.
                                shapeFixturesRemoved.Add(new ShapeFixtureInformation(item));
                            }
                        }

                            //  check if add fixture
                        else if (item.ChangeType == AcwShapeFixtureChangeType.AddFixture)
                        {
                            // The same copied object is both reported as added and linked to the
                            // fixture below.
                            var shapeFixture = new ShapeFixtureInformation();
                            shapeFixture.Copy(item);
                            shapeFixturesAdded.Add(shapeFixture);

                            // Hard cast. Every cached item is a ShapeStateInfo because
                            // CreateInfoItem makes them.
                            var info = (ShapeStateInfo) shapeInformation;

                            // A positive GroupId means the fixture came in through a group. Zero
                            // or less means it was added on its own.
                            if (item.Fixture.GroupId > 0)
                            {
                                info.ShapeInfo.AddGroupFixture(item.Fixture.Id);
                            }
                            else
                            {
                                info.ShapeInfo.AddNonGroupFixture(item.Fixture.Id);
                            }

                            shapeInformationsChanged.Add(info);

                            // Update fixtureInfo
                            FixtureStateInfo fixtureInfo;
                            if (this.Fixtures.TryGetFixtureInfo(item.Fixture.Id, out fixtureInfo))
                            {
                                // Links the fixture to its shape entry and sets the ShapeInFace
                                // bit, the reverse of the delete branch.
                                fixtureInfo.ShapeInfo = shapeFixture;
                                fixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.ShapeInFace;
                            }
                        }
                        else if (item.ChangeType == AcwShapeFixtureChangeType.SwitchFixtureType)
                        {
                            // Only NonGroupFixtureIds is edited here. For example, fixture 12 in
                            // the list with GroupId 4 is removed, and fixture 12 not in the list
                            // with GroupId 0 is added.
                            var info = (ShapeStateInfo) shapeInformation;
                            var shape = info.ShapeInfo.ShapeInformation as ShapeInfoWithFixtures;
                            if (shape != null)
                            {
                                var fixtureExists = shape.NonGroupFixtureIds.Any(x => x == item.Fixture.Id);

                                if (fixtureExists)
                                {
                                    if (item.Fixture.GroupId > 0)
                                    {
                                        shape.NonGroupFixtureIds.Remove(item.Fixture.Id);
                                    }
                                }
                                else
                                {
                                    if (item.Fixture.GroupId == 0)
                                    {
                                        shape.NonGroupFixtureIds.Add(item.Fixture.Id);
                                    }
                                }

                                // Reported even when the list was left unchanged. The shape is not
                                // added to shapeInformationsChanged, so OnUpdated is not called
                                // for switches.
                                shapeFixturesUpdated.Add(new ShapeFixtureInformation(item));
                            }
                        }
                    }
                }

                // Events are raised only after the whole batch has been applied, so handlers see
                // the final cached state.
                foreach (ShapeFixtureInformation shape in shapeFixturesAdded)
                {
                    this.RaiseShapeFixtureAdded(new EventArgs<ShapeFixtureInformation>(shape));
                }

                foreach (ShapeFixtureInformation shape in shapeFixturesRemoved)
                {
                    this.RaiseShapeFixtureRemoved(new EventArgs<ShapeFixtureInformation>(shape));
                }

                foreach (StateInfo stateInfo in shapeInformationsChanged)
                {
                    stateInfo.OnUpdated();
                }

                // Raised on every batch that gets this far, even when the list is empty.
                this.RaiseShapeFixtureUpdated(shapeFixturesUpdated);
            }
            catch (Exception ex)
            {
                // Once the loop has finished, a failure while raising events is logged here, and
                // the events after the failing one are not raised.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #endregion

        #region Event handler

        /// <summary>
        /// The shape property changed event raiser
        /// </summary>
        /// <param name="args">event args</param>
        private void RaiseShapePropertyChanged(EventArgs<ShapeChangedData> args)
        {
            // Like the other raisers, it catches subscriber exceptions and logs them.
            try
            {
                if (this.ShapePropertyChanged != null)
                {
                    this.ShapePropertyChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The shape group property changed event raiser
        /// </summary>
        /// <param name="args">event args</param>
        private void RaiseShapeGroupPropertiesChanged(EventArgs<ShapeChangedData> args)
        {
            try
            {
                if (this.ShapeGroupPropertiesChanged != null)
                {
                    this.ShapeGroupPropertiesChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The shape fixture added event raiser
        /// </summary>
        /// <param name="args">event args</param>
        private void RaiseShapeFixtureAdded(EventArgs<ShapeFixtureInformation> args)
        {
            try
            {
                if (this.ShapeFixtureAdded != null)
                {
                    this.ShapeFixtureAdded(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The shape fixture removes event raiser
        /// </summary>
        /// <param name="args">event args</param>
        private void RaiseShapeFixtureRemoved(EventArgs<ShapeFixtureInformation> args)
        {
            try
            {
                if (this.ShapeFixtureRemoved != null)
                {
                    this.ShapeFixtureRemoved(this, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// raises the shape fixture updated event
        /// </summary>
        /// <param name="shapeFixturesInfo"></param>
        private void RaiseShapeFixtureUpdated(IEnumerable<ShapeFixtureInformation> shapeFixturesInfo)
        {
            // No try/catch, unlike the other raisers. A handler exception goes up to the catch in
            // ProcessFixtureChanged.
            if (this.ShapeFixtureUpdated != null)
            {
                this.ShapeFixtureUpdated(this, shapeFixturesInfo);
            }
        }

        #endregion

        /// <summary>
        /// Registers the controller and its events with the action provider
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Exposes the controller as a property and as a menu provider. The two events
            // registered here are the ones FixtureClick fires.
            this.Provider.RegisterProperty("Shapes.Controller", this);
            this.Provider.RegisterProvider(this);
            this.Provider.TryRegisterEvent("Shapes.Controller.DoubleTapDelete");
            this.Provider.TryRegisterEvent("Shapes.Controller.FixturesSelected");
        }

        #region IClient Members

        /// <summary>
        /// Refreshes all Controller properties as a result of a Disconnection
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        #endregion

        /// <summary>
        /// The property associated with fixture selection for a new Effect.
        /// </summary>
        public bool FixtureHandlesSelected
        {
            get
            {
                return this.fixtureHandlesSelected.Value;
            }
            set
            {
                this.fixtureHandlesSelected.Value = value;
            }
        }

        /// <summary>
        /// Property representing fixtures that are selected.
        /// </summary>
        public string SelectedFixturesDesc
        {
            get
            {
                return this.selectedFixturesDesc.Value;
            }
            set
            {
                this.selectedFixturesDesc.Value = value;
            }
        }

        //---------------------	LTP Behaviour	---------------------------
        public bool LTPBehaviourEnabled
        {
            get
            {
                return this.ltpBehaviourEnabled.Value;
            }
            set
            {
                this.ltpBehaviourEnabled.Value = value;
            }
        }

        /// <summary>
        /// Bound by name to the LTPBehaviourEnabled menu property.
        /// </summary>
        [MenuPropertyChanged("LTPBehaviourEnabled")]
        protected void LTPBehaviourEnabled_Changed(object sender, EventArgs a)
        {
            // Hard cast. The menu framework must pass ActionParameterChangedEventArgs.
            ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs) a;

            // Only user-authored changes are forwarded to the library, so changes set by other
            // authors do not cause a library call.
            if (args.Author == MenuPropertyAuthorCredentials.User)
            {
                this.ShapeLibrary.LTPBehaviourEnabled = this.LTPBehaviourEnabled;
            }
        }

        //---------------------	LTP Behaviour End	---------------------------

        #region Handle Actions

        /// <summary>
        /// Action to wait for fixture selection.
        /// </summary>
        [MenuAction("SetFixtureHandleSelected", typeof (VoidHandler))]
        public void SetFixtureHandleSelected()
        {
            // Enters add-fixtures mode. The flag becomes true if any handle returned by
            // GetAllFixtureHandles(true) is selected.
            this.addFixturesMenuActive = true;
            this.FixtureHandlesSelected = this.Fixtures.GetAllFixtureHandles(true).Any(h => h.Selected);
        }

        [MenuAction("AddFixturesToShape", "Add Shape Fixtures")]
        public void AddFixturesToShape(ShapeStateInfo shapeInformation)
        {
            // Hard cast. The shape's ShapeInformation must be a ShapeInfoWithFixtures.
            List<int> existingFixtureIds = ((ShapeInfoWithFixtures) shapeInformation.ShapeInfo.ShapeInformation).FixtureIds;

            // Sends the library only the selected ids that are not already in the shape. Selected
            // {3, 5, 7} with existing {5} sends {3, 7}.
            List<int> fixturesSelected = this.Fixtures.GetAllFixtureHandles(true).Where(h => h.Selected).Select(h => h.FixtureId).ToList();
            var fixtureIds = new List<int>();
            foreach (int fixtureId in fixturesSelected)
            {
                if (!existingFixtureIds.Contains(fixtureId))
                {
                    fixtureIds.Add(fixtureId);
                }
            }

            int shapeId = shapeInformation.ShapeInfo.ShapeInformation.Id;

            // The change goes through a script token from the current session, so a session must
            // be connected.
            this.ShapeLibrary.AddShapeFixtures(this.Session.CreateScriptToken(), shapeId, fixtureIds);
            this.addFixturesMenuActive = false;

            // Deselects every selected fixture, including those already in the shape (5 in the
            // example above).
            this.DeSelectFixtures(fixturesSelected);
        }

        /// <summary>
        /// Attached and detached by the Fixtures setter.
        /// </summary>
        private void fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (this.addFixturesMenuActive)
            {
                this.SetFixtureHandleSelected();
            }
        }

        [MenuAction("AddShapeFixtures", "Add Shape Fixtures")]
        public void AddShapeFixtures(int shapeId, IEnumerable<int> fixtureIds)
        {
            // Passes the ids through without filtering. Duplicates and ids already in the shape
            // are left for the library to handle.
            this.ShapeLibrary.AddShapeFixtures(this.Session.CreateScriptToken(), shapeId, fixtureIds);
        }

        [MenuAction("RemoveShapeFixtures", "Remove Shape Fixtures")]
        public void RemoveShapeFixtures(int shapeId, List<int> fixtureIds)
        {
            this.ShapeLibrary.RemoveShapeFixtures(this.Session.CreateScriptToken(), shapeId, fixtureIds);
        }

        /// <summary>
        /// The caller supplies the token, so several calls can share one transaction.
        /// </summary>
        public void AddShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds)
        {
            this.ShapeLibrary.AddShapeGroups(token, shapeId, groupIds);
        }

        public void RemoveShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds)
        {
            this.ShapeLibrary.RemoveShapeGroups(token, shapeId, groupIds);
        }

        [MenuAction("DeleteSelectedFixtures", "Delete Fixture From Shape")]
        public void DeleteSelectedFixtures()
        {
            // Restore Point
            this.history.CreateRestorePoint(AcwRestoreType.ShapeFixtureDelete);

            // Uses CreateToken, not the script token used by the other fixture actions.
            // CurrentShapeId and CurrentlySelectedShapeFixtures must be set before this is called.
            this.ShapeLibrary.RemoveShapeFixtures(this.Session.CreateToken(), this.CurrentShapeId, this.CurrentlySelectedShapeFixtures);
            this.DeSelectFixtures(this.CurrentlySelectedShapeFixtures);
            // Resets the delete target so a repeated call does not reuse the old shape and
            // fixtures.
            this.CurrentlySelectedShapeFixtures = new List<int>();
            this.CurrentShapeId = -1;
        }

        [MenuAction("DeSelectFixtures", typeof (EnumerableIntHandler))]
        public void DeSelectFixtures(IEnumerable<int> fixtureIds)
        {
            // Each id must have a fixture handle. The result of GetFixtureHandle is used without a
            // null check.
            foreach (int fixture in fixtureIds)
            {
                Handle handle = this.Fixtures.GetFixtureHandle(fixture);
                handle.Selected = false;
                this.handleController.SetHandleHighlight(handle, false);
            }
        }

        /// <summary>
        /// Works as a toggle. A highlighted handle is deselected and unhighlighted, and any other
        /// handle is highlighted. Calling it twice with the same ids undoes the highlight.
        /// </summary>
        [MenuAction("SelectShapeFixtures", typeof (EnumerableIntHandler))]
        public void SelectShapeFixtures(IEnumerable<int> fixtureIds)
        {
            foreach (int fixture in fixtureIds)
            {
                Handle handle = this.Fixtures.GetFixtureHandle(fixture);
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

        #endregion

        /// <summary>
        /// Deal with the click...
        /// </summary>
        /// <param name="doubleTap"></param>
        [MenuAction("FixtureClick", typeof (BooleanHandler))]
        public void FixtureClick(bool doubleTap)
        {
            // Only fires a provider event. Listeners of those events decide what happens next.
            if (doubleTap)
            {
                this.Provider.FireEvent("Shapes.Controller.DoubleTapDelete");
            }
            else
            {
                this.Provider.FireEvent("Shapes.Controller.FixturesSelected");
            }
        }


        /// <summary>
        /// Raised only when DeleteFlag actually changes value.
        /// </summary>
        public event EventHandler DeleteFlagChanged;

        private bool deleteFlag;

        public bool DeleteFlag
        {
            get { return this.deleteFlag; }
            set
            {
                // The guard stops repeated assignments of the same value from raising
                // DeleteFlagChanged.
                if (this.deleteFlag != value)
                {
                    this.deleteFlag = value;
                    if (this.DeleteFlagChanged != null)
                    {
                        this.DeleteFlagChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        [MenuAction("SetDeleteFlag", typeof (BooleanHandler))]
        public void SetDeleteFlag(bool flag)
        {
            this.DeleteFlag = flag;
        }


        /// <summary>
        /// -1 means no shape is targeted for deletion.
        /// </summary>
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

        public override string XmlNodeName
        {
            get { return "shapeController"; }
        }


        /// <summary>
        /// Gets the fixture array controller
        /// </summary>
        public FixtureController Fixtures
        {
            // Moves the ProgrammerFixturesChanged subscription to the new controller. Assigning
            // the same instance does nothing, so the handler is never attached twice.
            get { return this.fixtures; }
            set
            {
                if (this.fixtures != value)
                {
                    if (this.fixtures != null)
                    {
                        this.fixtures.ProgrammerFixturesChanged -= this.fixtures_ProgrammerFixturesChanged;
                    }

                    this.fixtures = value;

                    if (this.fixtures != null)
                    {
                        this.fixtures.ProgrammerFixturesChanged += this.fixtures_ProgrammerFixturesChanged;
                    }
                }
            }
        }

        //*************************** TITAN INTERFACE ****************************************

        private ITitanSession session;

        /// <summary>
        /// Gets or sets the session
        /// </summary>
        public ITitanSession Session
        {
            // Unlike the other setters, there is no equality guard. Assigning the same session
            // detaches and reattaches the handlers, and the end state is the same.
            get { return this.session; }
            set
            {
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                // The clients are not created here. They are created when the Connected event
                // reaches OnSessionConnected.
                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                //Pass on Globals to child controllers that require them
                foreach (Controller childController in this.childControllers)
                {
                    // Gives the session to every child controller that implements
                    // ITitanController, including null when the session is cleared.
                    if (childController is ITitanController)
                    {
                        ((ITitanController) childController).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Null while disconnected, so ShapeLibrary returns null.
        /// </summary>
        private TitanClientAdaptor<IShapeLibrary, INullInterface> ShapeLibraryClient;

        private TitanClientAdaptor<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, INotifyShapeEventsEvents> titanShapeLibraryEventsClient;

        /// <summary>
        /// Its setter moves the ShapeChanged and ShapeFixtureChanged handlers to the new client.
        /// Setting it to null stops callbacks from reaching this controller.
        /// </summary>
        protected TitanClientAdaptor<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, INotifyShapeEventsEvents> ShapeLibraryEventsClient
        {
            get { return this.titanShapeLibraryEventsClient; }
            set
            {
                if (this.titanShapeLibraryEventsClient != value)
                {
                    if (this.titanShapeLibraryEventsClient != null)
                    {
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeChanged -= this.OnShapeChanged;
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeFixtureChanged -= this.OnShapeFixtureChanged;
                    }

                    this.titanShapeLibraryEventsClient = value;

                    if (this.titanShapeLibraryEventsClient != null)
                    {
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeChanged += this.OnShapeChanged;
                        this.titanShapeLibraryEventsClient.CallbackEvents.ShapeFixtureChanged += this.OnShapeFixtureChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null when disconnected. Callers in this class use the result without a null check.
        /// </summary>
        public virtual IShapeLibrary ShapeLibrary
        {
            get { return this.ShapeLibraryClient == null ? null : this.ShapeLibraryClient.Client; }
        }


        /// <summary>
        /// Creates both clients. The first lambda sets the event frequency and subscribes to both
        /// shape events under this session's client id. The second unsubscribes all events for that
        /// id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.ShapeLibraryClient = this.Session.GetClient<IShapeLibrary>();
            this.ShapeLibraryEventsClient = this.Session.GetClient<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, INotifyShapeEventsEvents>(
                c =>
                {
                    ((IAcwEvents<ShapeEvents, IAcwEventFilter>) c).EventFrequency = this.EventFrequency;
                    ((IAcwEvents<ShapeEvents, IAcwEventFilter>) c).Subscribe(ShapeEvents.ShapeChanged, this.shapeChangedFilter, this.Session.ClientId.ClientId);
                    ((IAcwEvents<ShapeEvents, IAcwEventFilter>) c).Subscribe(ShapeEvents.ShapeFixtureChanged, this.shapeFixtureChangedFilter, this.Session.ClientId.ClientId);
                },
                c => ((IAcwEvents<ShapeEvents, IAcwEventFilter>) c).UnSubscribeAll(this.Session.ClientId.ClientId));
        }

        /// <summary>
        /// Clearing the events client also detaches the callback handlers, so nothing is processed
        /// until the next connection.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.ShapeLibraryClient = null;
            this.ShapeLibraryEventsClient = null;
        }

        /// <summary>
        /// Set to 3 in the constructor and read only when the session connects.
        /// </summary>
        public int EventFrequency { get; set; }


        private bool disposed;

        /// <summary>
        /// On the first disposing call, it detaches the session, which also clears it on child
        /// controllers, and drops the info map.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.disposed)
                {
                    try
                    {
                        this.Session = null;

                        this.infoMap = null;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }
            finally
            {
                // Set in the finally block, so the controller counts as disposed and base.Dispose
                // runs even if cleanup throws.
                this.disposed = true;

                base.Dispose(disposing);
            }
        }

        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        /// <summary>
        /// Returns an empty sequence when the library call fails with a CommunicationException.
        /// Other exceptions are not caught, including the NullReferenceException raised when no
        /// session is connected.
        /// </summary>
        public IEnumerable<ShapeFixtureInformation> GetShapeFixturesInformation(int shapeId)
        {
            var shapeFixtures = new List<ShapeFixtureInformation>().AsEnumerable();

            try
            {
                shapeFixtures = this.ShapeLibrary.GetShapeFixturesInfo(shapeId);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

            return shapeFixtures;
        }
    }
}
