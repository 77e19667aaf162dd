/*
 * Builds temporary "unfolds" that spread the parts of a source handle over the handle groups named
 * in a group list. A chase or cue list is unfolded into its steps, a fixture into its cells, and a
 * group into its fixtures. For a playback, the cue library service returns the unfolded cue item
 * ids and the server keeps a temporary playback. Each path builds the unfold handles and passes
 * them to the handle controller with a script token, then resets the paging menu properties.
 * Paging actions and item events keep those properties in step, and exiting a playback unfold
 * deletes its server playback. The controller also answers handle-function queries for unfolded
 * step handles, using per-id info fetched from the cue library.
 */
namespace Weltezo.Titan.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.ServiceModel;

	using Weltezo.Acw;
	using Weltezo.Acw.Titan;
	using Weltezo.General.Utilities;
	using Weltezo.Menus;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Handles.Custom;
	using Weltezo.Titan.Controllers.Info;
	using Weltezo.Titan.Controllers.Session;
	using System.ComponentModel;
	using Weltezo.General.ExceptionHandling;

	[MenuProvider("Unfold")]
	public class UnfoldController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
	{
		/// <summary>
		/// Shared controllers passed in by the constructor. Handles are placed through
		/// handleController, and fixtureController supplies the session and the per-cell fixture
		/// handles.
		/// </summary>
		private HandleController handleController;
		private PlaybackController playbackController;
		private FixtureController fixtureController;

		/// <summary>
		/// Backing field for Session. The setter moves the Connected and Disconnected subscriptions
		/// whenever it is replaced.
		/// </summary>
		private ITitanSession session;

		/// <summary>
		/// Set when the session raises Connected and cleared on Disconnected. CueLibrary reads
		/// through it, so every server call depends on a connected session.
		/// </summary>
		private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;

		/// <summary>
		/// Menu-visible state for the current unfold. RefreshProperties sets these back to empty, 1
		/// and 1.
		/// </summary>
		[MenuProperty("ItemName", false)]
		private readonly MenuProperty<string> itemName = new MenuProperty<string>(string.Empty);

		[MenuProperty("Page", false)]
		private readonly MenuProperty<int> unfoldPage = new MenuProperty<int>(1);

		[MenuProperty("FirstStepOnPage", false)]
		private readonly MenuProperty<int> firstStepOnPage = new MenuProperty<int>(1);

		/// <summary>
		/// The session is taken from fixtureController, so this controller runs on the same
		/// session. Registering the two unfold handle types with the handle controller ties those
		/// handles to this controller. The cue library client stays null until the session raises
		/// Connected after this assignment.
		/// </summary>
		public UnfoldController(HandleController handleController, PlaybackController playbackController, FixtureController fixtureController) 
			: base(true)
		{
			this.handleController = handleController;
			this.playbackController = playbackController;
			this.fixtureController = fixtureController;

			this.Session = this.fixtureController.Session;

			handleController.RegisterHandleActionsController(typeof(ChaseUnfoldHandle), this);
			handleController.RegisterHandleActionsController(typeof(CueListUnfoldHandle), this);

			RegisterInterfaces();
			RefreshProperties();
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		/// <summary>
		/// Called from the constructor and from Reset, so both leave no item name and point at page
		/// 1, step 1.
		/// </summary>
		protected override void RefreshProperties()
		{
			this.ItemName = string.Empty;
			this.UnfoldPage = 1;
			this.FirstStepOnPage = 1;
		}

		public string ItemName
		{
			get { return this.itemName.Value; }
			set { this.itemName.Value = value; }
		}

		public int UnfoldPage
		{
			get { return this.unfoldPage.Value; }
			set { this.unfoldPage.Value = value; }
		}

		public int FirstStepOnPage
		{
			get { return this.firstStepOnPage.Value; }
			set { this.firstStepOnPage.Value = value; }
		}

		/// <summary>
		/// Splits the group list and collects each group's current unfold item. Groups with no
		/// unfold are skipped, and duplicates are dropped. If groups A and B both show the same
		/// unfold, the list holds it once, so NextPage advances it by one page, not two.
		/// </summary>
		private List<HandleGroupUnfoldItem> UniqueUnfoldItems(string groupList)
		{
			List<string> groupNames = ActionParameter.SplitStringList(groupList, true);
			List<HandleGroupUnfoldItem> result = new List<HandleGroupUnfoldItem>();
			foreach (var name in groupNames)
			{
				var unfoldItem = this.handleController.Group(name).UnfoldItem;
				if (!result.Contains(unfoldItem) && unfoldItem != null)
					result.Add(unfoldItem);
			}

			return result;
		}


		/// <summary>
		/// The page index is changed with no bounds check here. Any limit on the value belongs to
		/// the unfold item itself.
		/// </summary>
		[MenuAction("NextPage", typeof(StringHandler))]
		public void NextPage(string groups)
		{
			foreach (var unfoldItem in UniqueUnfoldItems(groups))
			{
				unfoldItem.UnfoldPageIndex += 1;
			}
		}

		[MenuAction("PreviousPage", typeof(StringHandler))]
		public void PreviousPage(string groups)
		{
			foreach (var unfoldItem in UniqueUnfoldItems(groups))
			{
				unfoldItem.UnfoldPageIndex -= 1;
			}
		}

		[MenuAction("SetPage", typeof(GroupItemSelectHandler))]
		public void SetPage(string groups, int index)
		{
			foreach (var unfoldItem in UniqueUnfoldItems(groups))
			{
				unfoldItem.UnfoldPageIndex = index;
			}
		}

		/// <summary>
		/// One script token is created and shared by every unfold refreshed in this call.
		/// </summary>
		[MenuAction("RefreshUnfold", "Refresh Unfold")]
		public void RefreshUnfold(string groups)
		{
			var token = this.Session.CreateScriptToken(null);
			var unfolds = UniqueUnfoldItems(groups);

			foreach (var unfoldItem in unfolds)
				RefreshUnfold(unfoldItem, token);
		}

		/// <summary>
		/// Only stepped playback unfolds are rebuilt, and fixture unfolds pass through unchanged.
		/// The step ids are fetched again, and a handle is reused when the handle at the same
		/// position already has that id; otherwise a new handle of the item's kind is made. For
		/// example, old ids [10, 11, 12] and new ids [10, 13] keep the first handle, create a
		/// handle for 13 and drop the one for 12.
		/// </summary>
		public void RefreshUnfold(HandleGroupUnfoldItem unfoldItem, AcwTransactionToken token)
		{
			var steppedUnfoldItem = unfoldItem as SteppedPlaybackUnfoldItem;
			if (steppedUnfoldItem != null)
			{
				{
					steppedUnfoldItem.UnfoldedCueItemIds = CueLibrary.UnfoldPlayback(steppedUnfoldItem.Id, this.Session.ClientId);

					var existingHandles = new List<Handle>(steppedUnfoldItem.UnfoldItems);
					steppedUnfoldItem.UnfoldItems.Clear();

					int index = 0;

					foreach (int id in steppedUnfoldItem.UnfoldedCueItemIds)
					{
						UnfoldedPlaybackStepHandle unfoldHandle = null;

						// If we can reuse an existing handle, do so.
						if (existingHandles.Count > index)
							unfoldHandle = existingHandles[index] as UnfoldedPlaybackStepHandle;

						if (unfoldHandle != null && unfoldHandle.PlaybackId == id)
						{
							// Reuse handle.
						}
						else if (unfoldItem is ChaseUnfoldItem)
						{
							unfoldHandle = new ChaseUnfoldHandle(string.Empty, 0, 0, id);
						}
						else 
						{
							unfoldHandle = new CueListUnfoldHandle(string.Empty, 0, 0, id);
						}

						// Every handle in the rebuilt list, reused or new, gets the item's current
						// source handle.
						unfoldHandle.SourceHandle = steppedUnfoldItem.SourceHandle;

						steppedUnfoldItem.UnfoldItems.Add(unfoldHandle);
						index++;
					}

					this.handleController.RefreshUnfold(steppedUnfoldItem, token);
				}
			}
		}
		

		/// <summary>
		/// Each supported branch first exits any unfold already shown on the target groups, so the
		/// new unfold replaces it. Handles of any other type do nothing.
		/// </summary>
		[MenuAction("UnfoldHandle", "Unfold Handle")]
		public void UnfoldHandle(Handle item, string groups)
		{
			string[] split = groups.Replace(" ", "").Split(new char[] { ';' });

			var token = this.Session.CreateScriptToken(null);

			if (item is ChaseHandle || item is CueListHandle)
			{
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

		/// <summary>
		/// Only the first handle decides the path, and only fixture selections are supported. Other
		/// handle types in the list are skipped later by UnfoldFixtures.
		/// </summary>
		[MenuAction("UnfoldHandles", "Unfold Handles")]
		public void UnfoldHandles(IEnumerable<Handle> items, string groups)
		{
			var handle = items.FirstOrDefault();

			var token = this.Session.CreateScriptToken(null);

			if (handle is FixtureHandle)
			{
				this.handleController.ExitUnfold(groups);

				this.UnfoldFixtures(token, items, groups);
			}
		}

		/// <summary>
		/// The item and every step handle follow the source's kind: chase handles get chase items,
		/// and all other playbacks are treated as cue lists. Calling CueLibrary.UnfoldPlayback
		/// creates the server-side temporary playback that ClearUnfold deletes on exit.
		/// </summary>
		private void UnfoldPlayback(AcwTransactionToken token, PlaybackHandle playback, string groups)
		{
			SteppedPlaybackUnfoldItem unfoldItem;
			if ((playback as ChaseHandle) != null)
				unfoldItem = new ChaseUnfoldItem(playback.PlaybackId);
			else
				unfoldItem = new CueListUnfoldItem(playback.PlaybackId);

			// Playback unfolds subscribe to three events. The fixture and group paths below do not
			// hook SourceHandleInfoUpdated.
			unfoldItem.Exitting += this.chaseUnfold_Exitting;
			unfoldItem.PageChanged += this.chaseUnfold_PageChanged;
			unfoldItem.SourceHandleInfoUpdated += this.chaseUnfold_SourceHandleInfoUpdated;
			unfoldItem.SourceHandle = playback;

			this.ItemName = playback.Description;

			// Set up UnfoldedCueIds and create handles.
			unfoldItem.UnfoldedCueItemIds = CueLibrary.UnfoldPlayback(playback.PlaybackId, this.Session.ClientId);
			foreach (int id in unfoldItem.UnfoldedCueItemIds)
			{
				UnfoldedPlaybackStepHandle unfoldHandle;

				if ((playback as ChaseHandle) != null)
					unfoldHandle = new ChaseUnfoldHandle(string.Empty, 0, 0, id);
				else
					unfoldHandle = new CueListUnfoldHandle(string.Empty, 0, 0, id);

				unfoldHandle.SourceHandle = playback;
				unfoldItem.UnfoldItems.Add(unfoldHandle);
			}
			
			this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), unfoldItem, token);
			this.UnfoldPage = 1;
			this.FirstStepOnPage = 1;
		}

		/// <summary>
		/// The whole fixture comes first, followed by one handle per cell in the order given by
		/// FixtureLocation.YXComparer. So a fixture with 4 cells yields 5 handles.
		/// </summary>
		private void UnfoldFixture(AcwTransactionToken token, FixtureHandle fixture, string groups)
		{
			// The check happens before any item is built, so the error leaves the current unfold
			// untouched.
			if (fixture.Info.FixtureInfo.Cells.Count == 0)
			{
				throw new ObvolinMenuErrorReportException("Selection has no cells to unfold.");
			}

			FixtureUnfoldItem unfoldItem = new FixtureUnfoldItem(fixture.FixtureId);

			unfoldItem.Exitting += this.chaseUnfold_Exitting;
			unfoldItem.PageChanged += this.chaseUnfold_PageChanged;
			unfoldItem.SourceHandle = fixture;

			this.ItemName = fixture.Description;

			foreach (var location in fixture.Info.FixtureInfo.Cells.Values.OrderBy(cell => cell, FixtureLocation.YXComparer.Instance))
			{
				unfoldItem.UnfoldedFixtureIds.Add(location.Id);
			}

			{
				var unfoldHandle = new FixtureUnfoldHandle(string.Empty, 0, 0, fixture.FixtureId);

				unfoldHandle.SourceHandle = fixtureController.GetFixtureHandle(fixture.FixtureId);

				unfoldItem.UnfoldItems.Add(unfoldHandle);

				foreach (int id in unfoldItem.UnfoldedFixtureIds)
				{
					FixtureUnfoldHandle unfoldHandle2 = new FixtureUnfoldHandle(string.Empty, 0, 0, id);

					unfoldHandle2.SourceHandle = fixtureController.GetFixtureHandle(id);

					unfoldItem.UnfoldItems.Add(unfoldHandle2);
				}

				this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), unfoldItem, token);
				this.UnfoldPage = 1;
				this.FirstStepOnPage = 1;
			}
		}

		/// <summary>
		/// Cells from all fixture handles in the list are gathered in input order, each fixture's
		/// cells sorted with YXComparer. The item is keyed by the first fixture's id and has no
		/// source handle. Unlike UnfoldFixture, no whole-fixture handle leads the list.
		/// </summary>
		public void UnfoldFixtures(AcwTransactionToken token, IEnumerable<Handle> fixtures, string groups)
		{
			var firstChild = fixtures.FirstOrDefault() as FixtureHandle;
			if (firstChild != null)
			{
				FixtureUnfoldItem unfoldItem = new FixtureUnfoldItem(firstChild.FixtureId);
				unfoldItem.Exitting += this.chaseUnfold_Exitting;
				unfoldItem.PageChanged += this.chaseUnfold_PageChanged;
				unfoldItem.SourceHandle = null;

				foreach (var child in fixtures.OfType<FixtureHandle>())
				{
					foreach (var location in child.Info.FixtureInfo.Cells.Values.OrderBy(cell => cell, FixtureLocation.YXComparer.Instance))
					{
						unfoldItem.UnfoldedFixtureIds.Add(location.Id);
					}
				}

				// This is checked after gathering, so an error is raised only when every fixture
				// in the selection has no cells.
				if (unfoldItem.UnfoldedFixtureIds.Count == 0)
				{
					throw new ObvolinMenuErrorReportException("Selection has no cells to unfold.");
				}

				this.ItemName = firstChild.Description;

				foreach (var location in unfoldItem.UnfoldedFixtureIds)
				{
					FixtureUnfoldHandle unfoldHandle = new FixtureUnfoldHandle(string.Empty, 0, 0, location);
					unfoldHandle.SourceHandle = fixtureController.GetFixtureHandle(location);
					unfoldItem.UnfoldItems.Add(unfoldHandle);
				}

				this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), unfoldItem, token);
				this.UnfoldPage = 1;
				this.FirstStepOnPage = 1;
			}
		}

		/// <summary>
		/// The item is keyed by the group id, and its handles are one per fixture location, sorted
		/// with YXComparer. There is no leading whole-group handle.
		/// </summary>
		private void UnfoldGroup(AcwTransactionToken token, GroupHandle group, string groups)
		{
			// The empty check uses GroupInfo.FixtureIds, while the loop below reads
			// GroupInfo.FixtureLocations.
			if (group.Info.GroupInfo.FixtureIds.Count() == 0)
			{
				throw new ObvolinMenuErrorReportException("Selection has no fixtures to unfold.");
			}

			FixtureUnfoldItem unfoldItem = new FixtureUnfoldItem(group.GroupId);
			unfoldItem.Exitting += this.chaseUnfold_Exitting;
			unfoldItem.PageChanged += this.chaseUnfold_PageChanged;
			unfoldItem.SourceHandle = group;

			this.ItemName = group.Description;

			foreach (var location in group.Info.GroupInfo.FixtureLocations.Values.OrderBy(cell => cell, FixtureLocation.YXComparer.Instance))
			{
				unfoldItem.UnfoldedFixtureIds.Add(location.Id);

				FixtureUnfoldHandle unfoldHandle = new FixtureUnfoldHandle(string.Empty, 0, 0, location.Id);
				unfoldHandle.SourceHandle = fixtureController.GetFixtureHandle(location.Id);
				unfoldItem.UnfoldItems.Add(unfoldHandle);
			}

			this.handleController.Unfold(ActionParameter.SplitStringList(groups, true), unfoldItem, token);
			this.UnfoldPage = 1;
			this.FirstStepOnPage = 1;
		}

		/// <summary>
		/// Only stepped playback items update the menu properties. The first step shown is stride ×
		/// (page − 1) + 1, so with a PageStride of 8, page 3 begins at step 17.
		/// </summary>
		void chaseUnfold_PageChanged(object sender, EventArgs e)
		{
			SteppedPlaybackUnfoldItem item = sender as SteppedPlaybackUnfoldItem;
			if (item != null)
			{
				this.UnfoldPage = item.UnfoldPageIndex;
				this.FirstStepOnPage = (item.PageStride * (item.UnfoldPageIndex - 1)) + 1;
			}
		}

		/// <summary>
		/// When the source playback's info changes, the info of each claimed step handle is
		/// refreshed through the base class by its playback id.
		/// </summary>
		void chaseUnfold_SourceHandleInfoUpdated(object sender, EventArgs e)
		{
			SteppedPlaybackUnfoldItem steppedUnfold = sender as SteppedPlaybackUnfoldItem;
			if (steppedUnfold != null && steppedUnfold.ClaimedHandles != null)
			{
				foreach (var handle in steppedUnfold.ClaimedHandles)
				{
					this.UpdateInfoItemAsync(handle.PlaybackId);
				}
			}
		}

		/// <summary>
		/// Fixture unfold items also subscribe here, but the cast admits only stepped playback
		/// items. Only those have server playbacks to delete.
		/// </summary>
		void chaseUnfold_Exitting(object sender, EventArgs e)
		{
			var item = sender as SteppedPlaybackUnfoldItem;
			if (item != null)
			{
				this.ClearUnfold(item);
			}
		}

		/// <summary>
		/// All three handlers are removed first, so the item raises nothing more into this
		/// controller. A CommunicationException while deleting the server playback is logged rather
		/// than thrown, so exiting always completes.
		/// </summary>
		private void ClearUnfold(SteppedPlaybackUnfoldItem unfoldItem)
		{
			if (unfoldItem != null)
			{
				unfoldItem.PageChanged -= this.chaseUnfold_PageChanged;
				unfoldItem.Exitting -= this.chaseUnfold_Exitting;
				unfoldItem.SourceHandleInfoUpdated -= this.chaseUnfold_SourceHandleInfoUpdated;

				try
				{
					// Delete the temporary unfolded cue and playback
					this.CueLibrary.DeleteUnfoldPlayback(unfoldItem.Id, this.Session.ClientId);
				}
				catch (CommunicationException ex)
				{
					// What else can we do? (ie it's gone anway!)
					Weltezo.General.ExceptionHandling.ExceptionManager.LogException(
						new ObvolinExpertPanelException("Failed to delete unfolded playback: " + ex.Message, ex),
						System.Diagnostics.TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Element name this controller reports for its XML node.
		/// </summary>
		public override string XmlNodeName
		{
			get { return "unfoldController"; }
		}

		/// <summary>
		/// Base state is reset first, then the menu properties go back to their defaults.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			RefreshProperties();
		}

		/// <summary>
		/// Setting the session moves the connect and disconnect handlers from the old session to
		/// the new one, and passes the value to each child controller that implements
		/// ITitanController. Null is allowed and leaves no handlers attached.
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
					this.session.Connected -= this.OnSessionConnected;
					this.session.Disconnected -= this.OnSessionDisconnected;
				}

				this.session = value;

				if (this.session != null)
				{
					this.session.Connected += this.OnSessionConnected;
					this.session.Disconnected += this.OnSessionDisconnected;
				}
                
				foreach (Controller curController in this.childControllers)
				{
					if (curController is ITitanController)
					{
						((ITitanController)curController).Session = value;
					}
				}
			}
		}

        /// <summary>
        /// Returns null before the first Connected event and after Disconnected.
        /// </summary>
        public virtual ICueLibrary CueLibrary
        {
            get
            {
                return this.cueLibraryClient != null ? this.cueLibraryClient.Client : null;
            }
        }

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
            this.cueLibraryClient = this.Session.GetClient<ICueLibrary>();
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			this.cueLibraryClient = null;
		}

		public void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Info is kept per unfolded step, keyed by the handle's PlaybackId. Any other handle type
		/// gets null.
		/// </summary>
		public StateInfo GetInfo(Handle handle)
		{
			var zooHandle = handle as UnfoldedPlaybackStepHandle;
			if (zooHandle != null)
			{
				return this.GetInfoItem(zooHandle.PlaybackId) as UnfoldedPlaybackStepInfo;
			}

			return null;
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
			// No-op. Unfolds just read the info from their source handle.
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
			// No-op. Unfolds just read the info from their source handle.
		}

		/// <summary>
		/// Falls back to "Unfolded Cue" when there is no info or no playback has been loaded yet.
		/// </summary>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				if (playback != null)
					return PlaybackCueController.BuildCueDescription(playback.CueName, playback.CueNumber, true);
			}

			return "Unfolded Cue";
		}

		/// <summary>
		/// The cue is deleted from the source playback and source cue that the step came from, not
		/// from the temporary unfolded playback.
		/// </summary>
		public void Delete(AcwTransactionToken token, Handle handle)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				this.CueLibrary.DeletePlaybackCue(token, playback.SourcePlaybackId, playback.SourceCueId, this.Session.ClientId);
				this.RemoveInfoItem(playback.SourcePlaybackId);
			}
		}

		/// <summary>
		/// Copying, moving and linking are empty for unfold handles, and IsAllowedGroup rejects
		/// every group.
		/// </summary>
		public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
		{
		}

		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
		}

		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
		}

		public bool IsAllowedGroup(Handle handle, string group)
		{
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
		/// The new legend is written to the source cue, then mirrored into the local playback name.
		/// OnUpdated is raised so displays show it without waiting for the next info refresh.
		/// </summary>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				this.CueLibrary.SetPlaybackCuePropertyValue(token, playback.SourcePlaybackId, playback.SourceCueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, newLegend));
				playback.Name = newLegend;
				zooInfo.OnUpdated();
			}
		}

		public string GetLegend(Handle handle)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				if (playback != null && playback.Name != null)
					return playback.Name;
			}

			return string.Empty;
		}

		/// <summary>
		/// Only the server value is written here. GetIconId returns whatever the last info fetch
		/// loaded.
		/// </summary>
		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				this.CueLibrary.SetPlaybackCuePropertyValue(token, playback.SourcePlaybackId, playback.SourceCueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.IconId, iconId));
			}
		}

		public int GetIconId(Handle handle)
		{
			var zooInfo = this.GetInfo(handle) as UnfoldedPlaybackStepInfo;
			if (zooInfo != null)
			{
				var playback = zooInfo.UnfoldInfoPair.Playback;
				if (playback != null)
					return playback.IconId;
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

		/// <summary>
		/// Unfold handles carry no user numbers. These members return zero, Empty or null, report
		/// no free numbers, and ignore setters.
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

		public bool CanSetUserNumber
		{
			get { return false; }
		}

		public void SetUserNumber(Weltezo.Acw.Titan.AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
		}

		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
		}

		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
 			return null;
		}

		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			return null;
		}

		/// <summary>
		/// Unlike the other lookups, which return null, this one throws.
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

		/// <summary>
		/// The base class calls this to make a new info item for an id before filling it through
		/// UpdateInfoItemMarshalled.
		/// </summary>
		protected override StateInfo CreateInfoItem()
		{
			return new UnfoldedPlaybackStepInfo();
		}

		/// <summary>
		/// The unfolded playback pair is fetched by id and OnUpdated is raised. A not-found fault
		/// is logged at Information level and the item is reported deleted. Other communication
		/// failures are logged as warnings, and the old info is kept.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
			try
			{
				UnfoldedPlaybackStepInfo zooInfo = info as UnfoldedPlaybackStepInfo;
				zooInfo.UnfoldInfoPair = this.CueLibrary.GetPlaybackUnfolded(id);
				zooInfo.OnUpdated();
			}
			catch (FaultException<TitanNotFoundException> ex)
			{
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Information);
				InfoItemDeleted(id);
			}
			catch (CommunicationException ex)
			{
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Warning);
			}
		}

		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			// Unfold controller handles arn't synchronised.
		}

		/// <summary>
		/// Unfold handles can't be converted to another handle type, so any call throws.
		/// </summary>
		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}
	}
}
