/*
 * Opens and manages "unfold" views, which spread the steps of a chase or cue list, or the cells of
 * a fixture or the members of a group, across one or more handle groups. Menu actions resolve the
 * targeted groups to their unfold items, then build the per-step or per-cell handles and hand them
 * to the HandleController through Unfold or RefreshUnfold. The class subscribes to each unfold
 * item's events to mirror its page into menu properties and to tear down the server-side unfold
 * when it exits. It also acts as the handle function provider for unfolded playback step handles,
 * caching their state through the InfoController base keyed by playback id. The cue library client
 * is only available after the attached session raises Connected, so any call that reaches
 * CueLibrary needs a connected session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.Diagnostics;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A handle controller to provide unfolding operations.
    /// </summary>
    [MenuProvider("Unfold")]
    public class UnfoldController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
    {
        #region Fields

        /// <summary>
        /// Used to resolve group names to unfold items and to install, refresh or exit unfolds on
        /// those groups.
        /// </summary>
        private HandleController handleController;
        private PlaybackController playbackController;
        /// <summary>
        /// Supplies the session at construction and the fixture handles that become SourceHandle on
        /// fixture unfold handles.
        /// </summary>
        private FixtureController fixtureController;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initialise a new instance of the <see cref="UnfoldController"/> class.
        /// </summary>
        /// <param name="handleController">The handle controller to link to.</param>
        /// <param name="playbackController">The playback controller to link to.</param>
        /// <param name="fixtureController">The fixture controller to link to.</param>
        public UnfoldController(HandleController handleController, PlaybackController playbackController, FixtureController fixtureController)
            : base(true)
        {
            this.handleController = handleController;
            this.playbackController = playbackController;
            this.fixtureController = fixtureController;

            // Goes through the Session setter, which hooks Connected/Disconnected; CueLibrary
            // stays null until Connected fires, because only that handler assigns the client.
            this.Session = fixtureController.Session;
            // Chase Unfold Handle
            handleController.RegisterHandleActionsController(typeof(ChaseUnfoldHandle), this);
            // Cue List Unfold Handle
            handleController.RegisterHandleActionsController(typeof(CueListUnfoldHandle), this);
            // Done after the handle types are registered, so the provider is announced only once
            // this controller can serve both unfold handle types.
            this.RegisterInterfaces();
            this.RefreshProperties();
        }

        /// <summary>
        /// Register the controller to any interfaces that it supports.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }
        /// <summary>
        /// Refresh the view of the properties provided by the controller.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Puts the menu properties back to their start state: no item name, page 1, first step
            // 1; Reset uses this too.
            this.ItemName = String.Empty;
            this.UnfoldPage = 1;
            this.FirstStepOnPage = 1;
        }

        #endregion Constructor

        #region Menu Properties

        /// <summary>
        /// The attribute exposes this field to the menu under the given name, so the menu reads and
        /// writes it through the public property below.
        /// </summary>
        [MenuProperty("ItemName")]
        private readonly MenuProperty<string> itemName = new MenuProperty<string>(String.Empty);

        /// <summary>
        /// Gets or sets the name of the currently unfolded item.
        /// </summary>
        /// <value>The name of the currently unfolded item.</value>
        public string ItemName
        {
            get { return this.itemName.Value; }
            set
            {
                this.itemName.Value = value;
            }
        }

        /// <summary>
        /// Tracks the unfold item's UnfoldPageIndex via chaseUnfold_PageChanged and is set back to
        /// 1 whenever a new unfold opens.
        /// </summary>
        [MenuProperty("Page")]
        private readonly MenuProperty<int> unfoldPage = new MenuProperty<int>(1);

        /// <summary>
        /// Gets or sets the current page of the unfold.
        /// </summary>
        /// <value>The current page of the unfold.</value>
        public int UnfoldPage
        {
            get { return this.unfoldPage.Value; }
            set
            {
                this.unfoldPage.Value = value;
            }
        }

        /// <summary>
        /// Kept in step with the page by chaseUnfold_PageChanged as PageStride * (page - 1) + 1.
        /// </summary>
        [MenuProperty("FirstStepOnPage")]
        private readonly MenuProperty<int> firstStepOnPage = new MenuProperty<int>(1);

        /// <summary>
        /// Gets or sets the number of the first step shown on the current page.
        /// </summary>
        /// <value>The number of the first step shown on the current page.</value>
        public int FirstStepOnPage
        {
            get { return this.firstStepOnPage.Value; }
            set
            {
                this.firstStepOnPage.Value = value;
            }
        }
        #endregion Menu Properties

        #region Menu Actions

        /// <summary>
        /// Maps a group list string to the distinct, non-null unfold items shown in those groups,
        /// in first-seen order. Removing duplicates matters when one unfold spans several groups:
        /// without it, NextPage on "A;B" would advance the same item twice.
        /// </summary>
        private List<HandleGroupUnfoldItem> UniqueUnfoldItems(string groupList)
        {
            var groups = ActionParameter.SplitStringList(groupList, true);
            var result = new List<HandleGroupUnfoldItem>();

            foreach (var group in groups)
            {
                var item = this.handleController.Group(group).UnfoldItem;

                // Contains uses the item's equality, so a second group showing the same unfold is
                // skipped; groups with no unfold give null and are dropped.
                if (!result.Contains(item) && item != null)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Moves the unfold to the next page.
        /// </summary>
        /// <param name="groups">The list of groups that are unfolded</param>
        [MenuAction("NextPage", typeof(StringHandler))]
        public void NextPage(string groups)
        {
            // Each distinct item changes page once; the item itself raises PageChanged, which
            // updates the menu properties.
            foreach (var unfoldItem in this.UniqueUnfoldItems(groups))
            {
                unfoldItem.UnfoldPageIndex++;
            }
        }

        /// <summary>
        /// Moves the unfold to the previous page.
        /// </summary>
        /// <param name="groups">The list of groups that are unfolded</param>
        [MenuAction("PreviousPage", typeof(StringHandler))]
        public void PreviousPage(string groups)
        {
            foreach (var unfoldItem in this.UniqueUnfoldItems(groups))
            {
                unfoldItem.UnfoldPageIndex--;
            }
        }

        /// <summary>
        /// Moves the unfold to specified page number.
        /// </summary>
        /// <remarks>
        /// The pages start from 1.  0, -ve and +ve out of range pages are clamped to the available page range.
        /// </remarks>
        /// <param name="groups">The list of groups to set the page on</param>
        /// <param name="index">The page number to move to.</param>
        [MenuAction("SetPage", typeof(GroupItemSelectHandler))]
        public void SetPage(string groups, int index)
        {
            // The same page number is applied to every distinct unfold item in the listed groups;
            // any clamping is up to UnfoldPageIndex.
            foreach (var unfoldItem in this.UniqueUnfoldItems(groups))
            {
                unfoldItem.UnfoldPageIndex = index;
            }
        }

        [MenuAction("RefreshUnfold", "Refresh Unfold")]
        public void RefreshUnfold(string groups)
        {
            // One script token is shared across all items refreshed by this action.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            foreach (var unfoldItem in this.UniqueUnfoldItems(groups))
            {
                this.RefreshUnfold(unfoldItem, token);
            }
        }

        /// <summary>
        /// Re-reads the unfolded cue ids for a stepped playback unfold and rebuilds its handle
        /// list, reusing an existing handle only where the same position still carries the same
        /// playback id. Example: old ids [5,6,7], new ids [5,8,7] keeps the handles at positions 0
        /// and 2 and creates a new one at 1. Unfold items that are not SteppedPlaybackUnfoldItem
        /// are left untouched.
        /// </summary>
        public void RefreshUnfold(HandleGroupUnfoldItem unfoldItem, AcwTransactionToken token)
        {
            var item = unfoldItem as SteppedPlaybackUnfoldItem;

            if (item != null)
            {
                item.UnfoldedCueItemIds = this.CueLibrary.UnfoldPlayback(token, item.Id, this.Session.ClientId);

                // Snapshot of the current handles, taken before clearing, so they can be matched
                // by position against the new id list.
                var unfoldedHandles = new List<Handle>(item.UnfoldItems);
                item.UnfoldItems.Clear();

                int unfoldIndex = 0;
                foreach (var cueItemId in item.UnfoldedCueItemIds)
                {
                    UnfoldedPlaybackStepHandle unfold;
                    UnfoldedPlaybackStepHandle existingUnfold = null;

                    if (unfoldedHandles.Count > unfoldIndex)
                    {
                        existingUnfold = unfoldedHandles[unfoldIndex] as UnfoldedPlaybackStepHandle;
                    }

                    // Reuse keeps the handle object that groups already hold; otherwise a new
                    // handle of the kind matching the unfold item is created.
                    if (existingUnfold != null && existingUnfold.PlaybackId == cueItemId)
                    {
                        unfold = existingUnfold;
                    }
                    else if (unfoldItem is ChaseUnfoldItem)
                    {
                        unfold = new ChaseUnfoldHandle(String.Empty, 0, 0, cueItemId);
                    }
                    else
                    {
                        unfold = new CueListUnfoldHandle(String.Empty, 0, 0, cueItemId);
                    }

                    // Set on reused handles as well, so each one points at the item's current
                    // source handle.
                    unfold.SourceHandle = item.SourceHandle;
                    item.UnfoldItems.Add(unfold);
                    unfoldIndex++;
                }
                // Pushes the rebuilt list to the groups only after every handle has been added.
                this.handleController.RefreshUnfold(item, token);
            }
        }

        // Set unfold to a handle.
        [MenuAction("UnfoldHandle", "Unfold Handle")]
        public void UnfoldHandle(Handle item, string groups)
        {
            // The same unfold is applied to every listed group; handles of any other type fall
            // through all three checks and nothing happens.
            var groupSplit = groups.Replace(" ", "").Split(new[] { ';' });
            AcwTransactionToken token = this.Session.CreateScriptToken();
            if (item is ChaseHandle || item is CueListHandle)
            {
                // The groups leave their current unfold before the new one is built, so if the
                // build then throws (an empty fixture or group), the groups are left without an
                // unfold.
                this.handleController.ExitUnfold(groups);
                this.UnfoldPlayback(token, (PlaybackHandle)item, groups);
            }
            if (item is FixtureHandle)
            {
                this.handleController.ExitUnfold(groups);
                this.UnfoldFixture(token, (FixtureHandle)item, groups);
            }
            if (item is GroupHandle)
            {
                this.handleController.ExitUnfold(groups);
                this.UnfoldGroup(token, (GroupHandle)item, groups);
            }
        }
        // Set unfold to a set of handles.
        [MenuAction("UnfoldHandles", "Unfold Handles")]
        public void UnfoldHandles(IEnumerable<Handle> items, string groups)
        {
            // The first handle alone decides whether the set is handled; a set that does not start
            // with a FixtureHandle, or is empty, does nothing.
            var handle = items.FirstOrDefault();
            AcwTransactionToken token = this.Session.CreateScriptToken();
            if (handle is FixtureHandle)
            {
                this.handleController.ExitUnfold(groups);
                this.UnfoldFixtures(token, items, groups);
            }
        }

        // Set unfold to a playback.
        private void UnfoldPlayback(AcwTransactionToken token, PlaybackHandle playback, string groups)
        {
            // Builds a ChaseUnfoldItem for chases and a CueListUnfoldItem otherwise, then one step
            // handle per cue id the server returns for this unfold.
            SteppedPlaybackUnfoldItem chaseUnfoldItem;

            if (playback is ChaseHandle)
            {
                chaseUnfoldItem = new ChaseUnfoldItem(playback.PlaybackId);
            }
            else
            {
                chaseUnfoldItem = new CueListUnfoldItem(playback.PlaybackId);
            }

            // Events are hooked before the unfold is installed, so page changes and exit notices
            // raised while it is installed reach this controller.
            chaseUnfoldItem.Exitting += this.chaseUnfold_Exitting;
            chaseUnfoldItem.PageChanged += this.chaseUnfold_PageChanged;
            chaseUnfoldItem.SourceHandleInfoUpdated += this.chaseUnfold_SourceHandleInfoUpdated;
            chaseUnfoldItem.SourceHandle = playback;

            this.ItemName = playback.Description;

            // Asks the server to create the unfold for this client; ClearUnfold deletes it again
            // on exit using the item's id.
            chaseUnfoldItem.UnfoldedCueItemIds = this.CueLibrary.UnfoldPlayback(token, playback.PlaybackId, this.Session.ClientId);

            foreach (var cueItemId in chaseUnfoldItem.UnfoldedCueItemIds)
            {
                UnfoldedPlaybackStepHandle unfold;

                if (playback is ChaseHandle)
                {
                    unfold = new ChaseUnfoldHandle(String.Empty, 0, 0, cueItemId);
                }
                else
                {
                    unfold = new CueListUnfoldHandle(String.Empty, 0, 0, cueItemId);
                }

                unfold.SourceHandle = playback;
                chaseUnfoldItem.UnfoldItems.Add(unfold);
            }

            // Installs the item on every group named in the list; the menu page properties are
            // reset only afterwards.
            this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), chaseUnfoldItem, token);

            this.UnfoldPage = 1;
            this.FirstStepOnPage = 1;
        }

        // Set unfold to a fixture.
        private void UnfoldFixture(AcwTransactionToken token, FixtureHandle fixture, string groups)
        {
            // A fixture with no cells is refused with a menu error before any unfold item is
            // created.
            if (fixture.Info.FixtureInfo.Cells.Count == 0)
            {
                throw new ObvolinMenuErrorReportException("Selection has no cells to unfold.");
            }
            var fixtureUnfoldItem = new FixtureUnfoldItem(fixture.FixtureId);
            fixtureUnfoldItem.Exitting += this.chaseUnfold_Exitting;
            fixtureUnfoldItem.PageChanged += this.chaseUnfold_PageChanged;
            fixtureUnfoldItem.SourceHandle = fixture;
            this.ItemName = fixture.Description;

            // Cells are added in the order given by FixtureLocation.YXComparer, which fixes the
            // order of the unfolded handles.
            foreach (FixtureLocation cell in fixture.Info.FixtureInfo.Cells.Values.OrderBy(cell => cell, FixtureLocation.YXComparer.Instance))
            {
                fixtureUnfoldItem.UnfoldedFixtureIds.Add(cell.Id);
            }
            // The first handle is the fixture itself, followed by one handle per cell, so position
            // 0 of the unfold always shows the parent fixture.
            FixtureUnfoldHandle unfold = new FixtureUnfoldHandle(String.Empty, 0, 0, fixture.FixtureId);
            unfold.SourceHandle = this.fixtureController.GetFixtureHandle(fixture.FixtureId);
            fixtureUnfoldItem.UnfoldItems.Add(unfold);
            foreach (var fixtureid in fixtureUnfoldItem.UnfoldedFixtureIds)
            {
                unfold = new FixtureUnfoldHandle(String.Empty, 0, 0, fixtureid);
                unfold.SourceHandle = this.fixtureController.GetFixtureHandle(fixtureid);
                fixtureUnfoldItem.UnfoldItems.Add(unfold);
            }
            this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), fixtureUnfoldItem, token);
            this.UnfoldPage = 1;
            this.FirstStepOnPage = 1;
        }
        /// <summary>
        /// Unfolds the cells of several fixtures into one item whose id and item name come from the
        /// first fixture. Cells are gathered fixture by fixture, each fixture's cells in YX order;
        /// unlike UnfoldFixture there is no leading handle for the parent, and SourceHandle stays
        /// null.
        /// </summary>
        public void UnfoldFixtures(AcwTransactionToken token, IEnumerable<Handle> fixtures, string groups)
        {
            var tfirthandle = fixtures.FirstOrDefault();

            if (tfirthandle is FixtureHandle)
            {
                FixtureHandle fixture = tfirthandle as FixtureHandle;
                var fixtureUnfoldItem = new FixtureUnfoldItem(fixture.FixtureId);
                fixtureUnfoldItem.Exitting += this.chaseUnfold_Exitting;
                fixtureUnfoldItem.PageChanged += this.chaseUnfold_PageChanged;
                fixtureUnfoldItem.SourceHandle = null;

                foreach (FixtureHandle handle in fixtures.OfType<FixtureHandle>())
                {
                    // Only the fixture handles in the list give cells; other handles are skipped.
                    foreach (FixtureLocation cell in handle.Info.FixtureInfo.Cells.Values.OrderBy(cell => cell, FixtureLocation.YXComparer.Instance))
                    {
                        fixtureUnfoldItem.UnfoldedFixtureIds.Add(cell.Id);
                    }
                }
                // Throws only when none of the given fixtures have any cells; fixtures without
                // cells are simply passed over.
                if (fixtureUnfoldItem.UnfoldedFixtureIds.Count == 0)
                {
                    throw new ObvolinMenuErrorReportException("Selection has no cells to unfold.");
                }
                this.ItemName = fixture.Description;

                foreach (var fixtureid in fixtureUnfoldItem.UnfoldedFixtureIds)
                {
                    FixtureUnfoldHandle unfold = new FixtureUnfoldHandle(String.Empty, 0, 0, fixtureid);
                    unfold.SourceHandle = this.fixtureController.GetFixtureHandle(fixtureid);
                    fixtureUnfoldItem.UnfoldItems.Add(unfold);
                }
                this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), fixtureUnfoldItem, token);
                this.UnfoldPage = 1;
                this.FirstStepOnPage = 1;
            }
        }

        // Set unfold to a group.
        private void UnfoldGroup(AcwTransactionToken token, GroupHandle group, string groups)
        {
            // The emptiness check uses FixtureIds, while the handles below are built from
            // FixtureLocations.
            if (group.Info.GroupInfo.FixtureIds.Count() == 0)
            {
                throw new ObvolinMenuErrorReportException("Selection has no fixtures to unfold.");
            }
            // The unfold item is keyed by the group id, not by a fixture id, and no handle for the
            // group itself is added.
            var fixtureUnfoldItem = new FixtureUnfoldItem(group.GroupId);
            fixtureUnfoldItem.Exitting += this.chaseUnfold_Exitting;
            fixtureUnfoldItem.PageChanged += this.chaseUnfold_PageChanged;
            fixtureUnfoldItem.SourceHandle = group;
            this.ItemName = group.Description;

            foreach (AcwFixtureLocation cell in group.Info.GroupInfo.FixtureLocations.Values.OrderBy(cell => cell, AcwFixtureLocation.YXComparer.Instance))
            {
                fixtureUnfoldItem.UnfoldedFixtureIds.Add(cell.Id);
                FixtureUnfoldHandle unfold = new FixtureUnfoldHandle(String.Empty, 0, 0, cell.Id);
                unfold.SourceHandle = this.fixtureController.GetFixtureHandle(cell.Id);
                fixtureUnfoldItem.UnfoldItems.Add(unfold);
            }

            this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), fixtureUnfoldItem, token);
            this.UnfoldPage = 1;
            this.FirstStepOnPage = 1;
        }

        /// <summary>
        /// Example: PageStride 8 on page 3 gives FirstStepOnPage 8 * 2 + 1 = 17. Senders that are
        /// not SteppedPlaybackUnfoldItem are ignored, so fixture unfold items leave these
        /// properties unchanged.
        /// </summary>
        private void chaseUnfold_PageChanged(object sender, EventArgs e)
        {
            SteppedPlaybackUnfoldItem item = sender as SteppedPlaybackUnfoldItem;

            if (item != null)
            {
                this.UnfoldPage = item.UnfoldPageIndex;
                this.FirstStepOnPage = (item.PageStride * (item.UnfoldPageIndex - 1)) + 1;
            }
        }

        /// <summary>
        /// Refreshes the cached info of every step handle the item has claimed, asynchronously
        /// through the InfoController base, so legends and descriptions follow changes to the
        /// source playback.
        /// </summary>
        private void chaseUnfold_SourceHandleInfoUpdated(object sender, EventArgs e)
        {
            SteppedPlaybackUnfoldItem item = sender as SteppedPlaybackUnfoldItem;

            if (item != null && item.ClaimedHandles != null)
            {
                foreach (UnfoldedPlaybackStepHandle unfoldHandle in item.ClaimedHandles)
                {
                    this.UpdateInfoItemAsync(unfoldHandle.PlaybackId);
                }
            }
        }

        /// <summary>
        /// Senders that are not SteppedPlaybackUnfoldItem are not cleared here, so fixture unfold
        /// items keep their handlers.
        /// </summary>
        private void chaseUnfold_Exitting(object sender, EventArgs e)
        {
            SteppedPlaybackUnfoldItem item = sender as SteppedPlaybackUnfoldItem;

            if (item != null)
            {
                this.ClearUnfold(item);
            }
        }

        /// <summary>
        /// Detaches all three handlers first so the exiting item no longer calls back into this
        /// controller, then deletes the server-side unfold created by UnfoldPlayback.
        /// </summary>
        private void ClearUnfold(SteppedPlaybackUnfoldItem unfoldItem)
        {
            if (unfoldItem != null)
            {
                // Unsubscribe from the PageChanged event.
                unfoldItem.PageChanged -= this.chaseUnfold_PageChanged;

                // Unsubscribe from the Exitting event.
                unfoldItem.Exitting -= this.chaseUnfold_Exitting;

                // Unsubscribe from the SourceHandleInfoUpdated event.
                unfoldItem.SourceHandleInfoUpdated -= this.chaseUnfold_SourceHandleInfoUpdated;

                // A communication failure while deleting is logged and swallowed so the exit still
                // completes; other exceptions propagate.
                try
                {
                    AcwTransactionToken token = this.Session.CreateScriptToken();
                    this.CueLibrary.DeleteUnfoldPlayback(token, unfoldItem.Id, this.Session.ClientId);
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(new ObvolinExpertPanelException("Failed to delete unfolded playback: " + ex.Message, ex), TraceEventType.Error);
                }
            }
        }



        #endregion Menu Actions

        #region ITitanController Members

        /// <summary>
        /// Node name under which this controller appears in XML.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "unfoldController"; }
        }

        /// <summary>
        /// Clears base state first, then returns the menu properties to their start values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.RefreshProperties();
        }

        private ITitanSession session;

        /// <summary>
        /// Swapping sessions moves the Connected/Disconnected handlers from the old session to the
        /// new one and passes the new session to every child controller that implements
        /// ITitanController; null is allowed and just detaches.
        /// </summary>
        public ITitanSession Session
        {
            get { return this.session; }
            set
            {
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }

                foreach (Controller controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;

        /// <summary>
        /// Gets the cue library.
        /// </summary>
        public virtual ICueLibrary CueLibrary
        {
            get
            {
                // Null before the first Connected and after Disconnected, so calls to CueLibrary
                // in that window fail with a NullReferenceException.
                return this.cueLibraryClient != null ? this.cueLibraryClient.Client : null;
            }
        }

        /// <summary>
        /// Called when the session is connected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // Asks the session for a fresh cue library client on every connection.
            this.cueLibraryClient = this.Session.GetClient<ICueLibrary>();
        }

        /// <summary>
        /// Called when the session is disconnected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.cueLibraryClient = null;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            base.Dispose();
        }

        #endregion

        #region IHandleFunctionProvider Members

        /// <summary>
        /// Only unfolded playback step handles have state here; it is read from the InfoController
        /// cache keyed by the handle's PlaybackId, and other handles get null.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            UnfoldedPlaybackStepHandle unfoldHandle = handle as UnfoldedPlaybackStepHandle;

            if (unfoldHandle != null)
            {
                return this.GetInfoItem(unfoldHandle.PlaybackId) as UnfoldedPlaybackStepInfo;
            }

            return null;
        }

        /// <summary>
        /// Registering or deregistering info clients has no effect for unfold handles.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {

        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {

        }

        /// <summary>
        /// Builds the cue description from the cached cue name and number, falling back to
        /// "Unfolded Cue" when no state or playback info is cached yet.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

            if (state != null)
            {
                var unfoldInfo = state.UnfoldInfoPair.Playback;
                if (unfoldInfo != null)
                {
                    return PlaybackCueController.BuildCueDescription(unfoldInfo.CueName, unfoldInfo.CueNumber, true);
                }
            }

            return "Unfolded Cue";
        }

        /// <summary>
        /// Deleting an unfolded step deletes the underlying cue from its source playback, then
        /// drops the cached info under the source playback id.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (Handle handle in handles)
            {
                var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

                if (state != null)
                {
                    var unfoldInfo = state.UnfoldInfoPair.Playback;
                    this.CueLibrary.DeletePlaybackCue(token, unfoldInfo.SourcePlaybackId, unfoldInfo.SourceCueId, this.Session.ClientId);

                    // Destroy Local variables.
                    this.RemoveInfoItem(unfoldInfo.SourcePlaybackId);
                }
            }
        }

        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            // Not used for unfolded chases yet.
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Not used for unfolded chases yet.
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            // Not used for unfolded chases yet.
        }

        /// <summary>
        /// Returning false keeps unfolded handles from being placed into any group through this
        /// provider.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            // Not used for unfolded chases yet.
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Writes the new legend to the source cue's "Legend" property, so the change lands on the
        /// original cue rather than on the unfold.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

            if (state != null)
            {
                var unfoldInfo = state.UnfoldInfoPair.Playback;
                var sourcePlaybackLegend = new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)"Legend", newLegend);
                this.CueLibrary.SetPlaybackCuePropertyValue(token, unfoldInfo.SourcePlaybackId, unfoldInfo.SourceCueId, sourcePlaybackLegend);
            }
        }

        /// <summary>
        /// Returns the cached playback Name, or an empty string when no state or name is cached.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

            if (state != null)
            {
                var playbackInfo = state.UnfoldInfoPair.Playback;

                if (playbackInfo != null && playbackInfo.Name != null)
                {
                    return playbackInfo.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Like SetLegend, writes the icon id to the source cue through the "IconId" property.
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

            if (state != null)
            {
                var unfoldInfo = state.UnfoldInfoPair.Playback;
                var iconProperty = new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)"IconId", iconId);
                this.CueLibrary.SetPlaybackCuePropertyValue(token, unfoldInfo.SourcePlaybackId, unfoldInfo.SourceCueId, iconProperty);
            }
        }

        /// <summary>
        /// Returns 0 when nothing is cached for the handle.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            var state = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;

            if (state != null)
            {
                var playbackInfo = state.UnfoldInfoPair.Playback;

                if (playbackInfo != null)
                {
                    return playbackInfo.IconId;
                }
            }

            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            // Not used for unfolded chases yet.
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        /// <summary>
        /// Unfolded handles report user number 0 and accept no user numbers, as CanSetUserNumber
        /// below also states.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)0;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber { get { return false; } }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            // Not used for unfolded chases yet.
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {

        }

        /// <summary>
        /// Null rather than an empty map; callers receive no mapping for unfolded handles.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        /// <summary>
        /// Unfold handles cannot be listed, so any caller of this method gets an exception.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            throw new NotImplementedException("The unfold controller does not support GetAllHandles()!");
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        /// <summary>
        /// Factory used by the InfoController base whenever it needs a new cache entry for an id.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new UnfoldedPlaybackStepInfo();
        }

        /// <summary>
        /// Fetches the unfold state for the id and raises OnUpdated so listeners redraw. The
        /// not-found fault has to be caught before CommunicationException, which FaultException
        /// derives from; in that case the handle is gone on the server and the client copy is
        /// deleted. Other communication errors are logged as warnings and leave the cached info
        /// unchanged.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                (info as UnfoldedPlaybackStepInfo).UnfoldInfoPair = this.CueLibrary.GetPlaybackUnfolded(id);
                (info as UnfoldedPlaybackStepInfo).OnUpdated();
            }
            catch (FaultException<TitanNotFoundException> ex)
            {
                // this means that the handle no longer exists on titan, so delete anything we are holding for it on the client
                ExceptionManager.LogException(ex, TraceEventType.Information);

                this.InfoItemDeleted(id);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Nothing to synchronise; unfold handles are built from the server on each unfold or
        /// refresh.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        /// <summary>
        /// Unfold handles cannot be changed to another handle type; callers get
        /// NotImplementedException.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
