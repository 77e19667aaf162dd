/*
 * Keeps one state item per cue and fixture pair for playback cues, keyed by PlaybackCueFixtureKey,
 * and hands out PlaybackCueFixtureHandle objects for those pairs. When the session connects, it
 * gets a cue library client and a playback events client that subscribes to fixture order and
 * fixture change events. It drops both clients when the session disconnects. An order event
 * updates cached items in place, while a change event queues an async refresh; that refresh fills
 * in the ids and passes control loading to the child PlaybackCueControlController. Cue owners call
 * CacheFixtureInfo, UpdateFixtures and RemoveCueFixtureInfo to keep each cue's Fixtures handle
 * dictionary and these items in step. Handle queries such as description, legend, icon and user
 * number are answered from the underlying fixture's handle.
 */
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{
	public class PlaybackCueFixtureController : InfoController<PlaybackCueFixtureKey>, ITitanController, IDisposable, IHandleFunctionProvider
	{
		/// <summary>
		/// Child controller that loads per-control state for each cue fixture item. Both
		/// constructors create it and add it as a child, so the Session setter's loop over
		/// childControllers also reaches it.
		/// </summary>
		private PlaybackCueControlController cueControlController;
		private FixtureController fixtureController;
		private PaletteController paletteController;
		private HandleController handleController;
		private ITitanSession session;
		private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;
		private TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient;
		private IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle> handleMap;
		/// <summary>
		/// Set in Dispose so that the handle map is released at most once.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Passes true to the base constructor, the same as calling the other constructor with
		/// startInfoThread set to true.
		/// </summary>
		public PlaybackCueFixtureController()
			: base(true)
		{
			cueControlController = new PlaybackCueControlController();
			AddChildController(cueControlController);
		}

		public PlaybackCueFixtureController(bool startInfoThread)
			: base(startInfoThread)
		{
			cueControlController = new PlaybackCueControlController();
			AddChildController(cueControlController);
		}

		public FixtureController Fixtures
		{
			get { return fixtureController; }
			set 
			{
				// The child controller only gets the new reference when it differs, so both
				// controllers always share the same FixtureController.
				if (fixtureController != value)
				{
					fixtureController = value;
					cueControlController.Fixtures = value;
				}
			}
		}

		public PaletteController Palettes
		{
			get { return paletteController; }
			set
			{
				// Mirrors Fixtures: the child cue control controller is kept on the same
				// PaletteController.
				if (paletteController != value)
				{
					paletteController = value;
					cueControlController.Palettes = value;
				}
			}
		}

		public HandleController Handles
		{
			get { return handleController; }
			set
			{
				if (handleController != value)
				{
					// Only the first non-null assignment is accepted. Any later change, including
					// setting it back to null, throws, so the handle map and registration are tied
					// to one controller for this object's life.
					if (handleController != null) throw new NotImplementedException("Changing handle controller not supported");

					handleController = value;

					// Registers this object for the PlaybackCueFixtureHandle type, so handle
					// functions such as GetDescription and GetLegend are routed here for those
					// handles.
					handleController.RegisterHandleActionsController(typeof(PlaybackCueFixtureHandle), this);

					// The handle map exists only from this point on, so Handles must be set before
					// GetPlaybackCueFixtureHandle, Reset or the cue fixture update methods are
					// used.
					HandleMap = new IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle>(handleController);

					cueControlController.Handles = value;
				}
			}
		}

		public override void RegisterInterfaces()
		{
		}

		protected override void RefreshProperties()
		{
		}

		public PlaybackCueControlController CueControlController { get { return cueControlController; } }

		protected override StateInfo CreateInfoItem()
		{
			return new PlaybackCueFixtureStateInfo();
		}

		/// <summary>
		/// Reads the fixture's order from the cue library, passing 0 as the first argument. This
		/// call needs a connected session, because CueLibrary is null until OnSessionConnected has
		/// run.
		/// </summary>
		protected override void InitialiseInfoItem(PlaybackCueFixtureKey id, StateInfo info)
		{
			base.InitialiseInfoItem(id, info);

			PlaybackCueFixtureStateInfo infoPlaybackCueFixture = (PlaybackCueFixtureStateInfo)info;

			infoPlaybackCueFixture.Order = CueLibrary.GetPlaybackCueFixtureOrder(0, id.CueId, id.FixtureId);
		}

		/// <summary>
		/// Fills the key ids into the item and asks the cue control controller to reload its
		/// controls. FaultException&lt;TitanNotFoundException&gt; derives from
		/// CommunicationException, so it must be caught first: a missing fixture deletes the item,
		/// while other communication failures are only logged and the item keeps its old state.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(PlaybackCueFixtureKey id, StateInfo info)
		{
			PlaybackCueFixtureStateInfo infoPlaybackCueFixture = (PlaybackCueFixtureStateInfo)info;

			try
			{
				infoPlaybackCueFixture.CueId = id.CueId;
				infoPlaybackCueFixture.FixtureId = id.FixtureId;

				cueControlController.UpdateCueControls(infoPlaybackCueFixture);
			}
			catch (FaultException<TitanNotFoundException> ex)
			{
				// This fixture no longer exists
				ExceptionManager.LogException(ex, TraceEventType.Information);

				InfoItemDeleted(id);
			}
			catch (CommunicationException ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Warning);
			}
		}

		public override string XmlNodeName
		{
			get { return "playbackCueFixtureController"; }
		}

		public ITitanSession Session
		{
			get { return session; }
			set
			{
				// Unhooks the old session before storing the new one, so a replaced session no
				// longer calls OnSessionConnected or OnSessionDisconnected here.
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
				// Passes the same session, or null, to every child that implements
				// ITitanController, including the cue control controller.
				foreach (Controller child in childControllers)
				{
					if (child is ITitanController) ((ITitanController)child).Session = value;
				}
			}
		}

		protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
		{
			get { return titanPlaybackEventsClient; }
			set
			{
				// Moves both event handlers from the old client to the new one. Assigning null
				// only detaches them, which is how OnSessionDisconnected stops event delivery.
				if (titanPlaybackEventsClient != value)
				{
					if (titanPlaybackEventsClient != null)
					{
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureOrderChanged -= OnPlaybackCueFixtureOrderChanged;
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureChanged -= OnPlaybackCueFixtureChanged;
					}
					titanPlaybackEventsClient = value;
					if (titanPlaybackEventsClient != null)
					{
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureOrderChanged += OnPlaybackCueFixtureOrderChanged;
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureChanged += OnPlaybackCueFixtureChanged;
					}
				}
			}
		}

		public virtual IPlaybackEvents TitanPlaybackEvents
		{
			get
			{
				// Returns null while there is no connected events client.
				if (PlaybackEventsClient != null) return PlaybackEventsClient.Client;
				return null;
			}
		}

		protected virtual ICueLibrary CueLibrary
		{
			get
			{
				if (titanCueLibraryClient != null) return titanCueLibraryClient.Client;
				return null;
			}
		}

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// The cue library client is stored first, so CueLibrary can be used as soon as this
			// handler runs.
			titanCueLibraryClient = Session.GetClient<ICueLibrary>();
			// Passes two delegates. The first subscribes to order-changed and changed events with
			// an allow-all filter under this session's client id; the second unsubscribes the same
			// two events with the same id.
			PlaybackEventsClient = Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
				delegate(IPlaybackEvents c)
				{
					c.Subscribe(PlaybackEvents.PlaybackCueFixtureOrderChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
					c.Subscribe(PlaybackEvents.PlaybackCueFixtureChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
				},
				delegate(IPlaybackEvents c)
				{
					c.UnSubscribe(PlaybackEvents.PlaybackCueFixtureOrderChanged, Session.ClientId.ClientId);
					c.UnSubscribe(PlaybackEvents.PlaybackCueFixtureChanged, Session.ClientId.ClientId);
				});
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Goes through the property setter, so the event handlers are detached from the client
			// before it is dropped.
			PlaybackEventsClient = null;
			titanCueLibraryClient = null;
		}

		public void OnPlaybackCueFixtureOrderChanged(object sender, PlaybackCueFixtureOrderChangedEventArgs e)
		{
			// Both the info object and its item list may be null, and then the event is ignored.
			if (e.PlaybackFixtureInfo != null && e.PlaybackFixtureInfo.Items != null)
			{
				foreach (PlaybackCueFixtureEventData data in e.PlaybackFixtureInfo.Items)
				{
					// If the order has changed then update the info and raise the order changed event
					PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(data.CueId, data.FixtureId);

					PlaybackCueFixtureStateInfo info;
					// Only an item that is already cached gets its Order updated, with no server
					// call. OnSelfUpdated then notifies whatever listens on that item.
					if (TryGetCueFixtureInfo(key, out info))
					{
						info.Order = data.Order;
						info.OnSelfUpdated();
					}

					// Raised for every event item, even when no state item is cached for that cue
					// and fixture.
					RaisePlaybackCueFixtureOrderChanged(data);
				}
			}
		}

		public void OnPlaybackCueFixtureChanged(object sender, PlaybackCueFixtureChangedEventArgs e)
		{
			if (e.PlaybackFixtureInfo != null && e.PlaybackFixtureInfo.Items != null)
			{
				foreach (PlaybackCueFixtureEventData data in e.PlaybackFixtureInfo.Items)
				{
					PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(data.CueId, data.FixtureId);

					// Only queues a refresh per key; the actual reload happens later in
					// UpdateInfoItemMarshalled.
					UpdateInfoItemAsync(key);
				}
			}
		}

		public event EventHandler<EventArgs<PlaybackCueFixtureEventData>> PlaybackCueFixtureOrderChanged;

		private void RaisePlaybackCueFixtureOrderChanged(PlaybackCueFixtureEventData data)
		{
			// Skipped when there are no subscribers.
			if (PlaybackCueFixtureOrderChanged != null) PlaybackCueFixtureOrderChanged(this, new EventArgs<PlaybackCueFixtureEventData>(data));
		}

		public PlaybackCueFixtureStateInfo GetCueFixtureInfo(int cueId, int fixtureId)
		{
			// Casts the base item to the cue fixture type; what happens for an unknown pair
			// depends on GetInfoItem.
			return (PlaybackCueFixtureStateInfo)GetInfoItem(new PlaybackCueFixtureKey(cueId, fixtureId));
		}

		private bool TryGetCueFixtureInfo(PlaybackCueFixtureKey cueFixtureKey, out PlaybackCueFixtureStateInfo cueFixtureInfo)
		{
			StateInfo info = null;
			cueFixtureInfo = null;
			// The out value stays null when the key is not found.
			if (!TryGetInfoItem(cueFixtureKey, out info))
			{
				return false;
			}
			cueFixtureInfo = (PlaybackCueFixtureStateInfo)info;
			return true;
		}

		private void RemoveCueFixtureInfo(AcwTransactionToken token, PlaybackCueStateInfo cueStateInfo, int fixtureId)
		{
			PlaybackCueFixtureStateInfo info = null;
			PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueStateInfo.Cue.Id, fixtureId);
			// Removes the handle and the item only when an item exists for this cue and fixture
			// pair.
			if (TryGetCueFixtureInfo(key, out info))
			{
				RemoveCueFixture(token, cueStateInfo, key);
			}
		}

		private void RemoveCueFixture(AcwTransactionToken token, PlaybackCueStateInfo cueStateInfo, PlaybackCueFixtureKey key)
		{
			PlaybackCueFixtureHandle handle = null;
			// The handle is released only if the cue's Fixtures dictionary holds one. The item
			// itself is removed in either case.
			if (cueStateInfo.Fixtures.TryGetValue(key.FixtureId, out handle))
			{
				handleController.ReleaseHandle(token, handle);
				cueStateInfo.Fixtures.Remove(key.FixtureId);
			}
			RemoveInfoItem(key);
		}

		/// <summary>
		/// Remove the infodata for all the cue fixtures in the specified cue
		/// </summary>
		public void RemoveCueFixtureInfo(PlaybackCueStateInfo cueStateInfo)
		{
			// Does nothing when the cue object is null.
			if (cueStateInfo.Cue != null)
			{
				int cueId = cueStateInfo.Cue.Id;

				// The keys are copied to a list because RemoveCueFixture deletes entries from
				// Fixtures inside the loop.
				List<int> keysToRemove = cueStateInfo.Fixtures.Keys.ToList();
				// All handle releases in this call share one script token.
				AcwTransactionToken token = Session.CreateScriptToken("Remove fixtures", false);
				foreach (int fixtureId in keysToRemove)
				{
					RemoveCueFixture(token, cueStateInfo, new PlaybackCueFixtureKey(cueId, fixtureId));
				}
				// Catches items for this cue whose fixture id has no entry in Fixtures. ToList
				// takes a snapshot first, because RemoveInfoItem changes infoMap during the loop.
				foreach (PlaybackCueFixtureKey key in infoMap.Keys.Where(k => k.CueId == cueId).ToList())
				{
					RemoveCueFixture(token, cueStateInfo, key);
				}
			}
		}

		/// <summary>
		/// Update the list of fixtures in the specified cue
		/// </summary>
		public virtual void UpdateFixtures(PlaybackCueStateInfo cueStateInfo, List<int> oldFixtureIds)
		{
			int cueId = cueStateInfo.Cue.Id;
			List<int> ids = new List<int>(cueStateInfo.Cue.FixturesInThisCue.Select(loc => loc.Id));

			// Only ids that were in the old list and are missing from the cue now are removed. For
			// example, old ids {1,2,3} and current ids {2,3,4} remove fixture 1 only.
			if (oldFixtureIds != null)
			{
				// We need to remove old fixtures
				AcwTransactionToken token = Session.CreateScriptToken("Update: Remove fixtureIds", false);
				foreach (int id in oldFixtureIds.Except(ids))
				{
					RemoveCueFixtureInfo(token, cueStateInfo, id);
					Handles.ReleaseHandle(token, GetPlaybackCueFixtureHandle(cueStateInfo.Id, id));
					cueStateInfo.Fixtures.Remove(id);
				}
			}

			Dictionary<int, PlaybackCueFixtureStateInfo> fixtureInfoToUpate = new Dictionary<int, PlaybackCueFixtureStateInfo>();

			foreach (AcwFixtureLocation loc in cueStateInfo.Cue.FixturesInThisCue)
			{
				// The indexer overwrites any existing entry, so fixtures already present, such as
				// 2 and 3 in the example, do not throw on a repeated call.
				cueStateInfo.Fixtures[loc.Id] = GetPlaybackCueFixtureHandle(cueStateInfo.Id, loc.Id);

				PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueStateInfo.Id, loc.Id);

				PlaybackCueFixtureStateInfo playbackCueFixtureStateInfo;
				// Only fixtures that already have a cached item get their Order refreshed and are
				// sent for a control reload. A newly added fixture, such as 4, gets a handle but
				// no item here.
				if (TryGetCueFixtureInfo(key, out playbackCueFixtureStateInfo))
				{
					playbackCueFixtureStateInfo.Order = loc;
					fixtureInfoToUpate.Add(loc.Id, playbackCueFixtureStateInfo);
				}
			}
			// Reloads controls asynchronously, unlike CacheFixtureInfo, which reloads them
			// synchronously.
			cueControlController.UpdateCueControlsAsync(fixtureInfoToUpate);
		}

		/// <summary>
		/// Cache fixture info for the fixtures in the specified cue.
		/// </summary>
		internal void CacheFixtureInfo(PlaybackCueStateInfo cueStateInfo)
		{
			int cueId = cueStateInfo.Cue.Id;
			List<int> fixtureIds = new List<int>(cueStateInfo.Cue.FixturesInThisCue.Select(loc => loc.Id));

			Dictionary<int, PlaybackCueFixtureStateInfo> fixtureinfoToUpdate = new Dictionary<int, PlaybackCueFixtureStateInfo>();

			foreach (AcwFixtureLocation loc in cueStateInfo.Cue.FixturesInThisCue)
			{
				cueStateInfo.Fixtures[loc.Id] = GetPlaybackCueFixtureHandle(cueStateInfo.Id, loc.Id);
				PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueStateInfo.Id, loc.Id);

				PlaybackCueFixtureStateInfo playbackCueFixtureStateInfo;
				// Creates an item only for fixtures that have none yet, with its Order taken from
				// the fixture location. Items that already exist are left as they are.
				if (!TryGetCueFixtureInfo(key, out playbackCueFixtureStateInfo))
				{
					playbackCueFixtureStateInfo = new PlaybackCueFixtureStateInfo { CueId = cueStateInfo.Id, FixtureId = loc.Id, Order = loc };
					AddInfoItem(key, playbackCueFixtureStateInfo);
					fixtureinfoToUpdate.Add(loc.Id, playbackCueFixtureStateInfo);
				}
			}
			// Loads controls synchronously, and only for the items created in this call.
			cueControlController.UpdateCueControls(fixtureinfoToUpdate);
		}

		public StateInfo GetInfo(Handle handle)
		{
			// The cast throws if any other handle type is passed in.
			PlaybackCueFixtureHandle cueFixtureHandle = (PlaybackCueFixtureHandle)handle;
			return GetCueFixtureInfo(cueFixtureHandle.CueId, cueFixtureHandle.FixtureId);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		/// <summary>
		/// Get a description of the handle
		/// </summary>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			// The description is the same as the fixture's
			PlaybackCueFixtureHandle cueFixtureHandle = (PlaybackCueFixtureHandle)handle;
			FixtureHandle fixtureHandle = Fixtures.GetFixtureHandle(cueFixtureHandle.FixtureId);
			// Returns an empty string when the fixture has no handle.
			return fixtureHandle == null ? string.Empty : fixtureHandle.GetDescription(shortDescription);
		}

		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			throw new NotImplementedException();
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
			// Nothing to do
		}

		public bool IsAllowedGroup(Handle handle, string group)
		{
			// Only the "Unassigned" group is allowed for these handles.
			return group == "Unassigned";
		}

		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
			// Do nothing
		}

		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			// Legend, icon and user number changes are refused here, because they belong on the
			// fixture's own handle.
			throw new ObvolinExpertPanelException("Attempt to set legend on a Playback Cue Fixture Handle. Should set legend on the Fixture handle");
		}

		public string GetLegend(Handle handle)
		{
			PlaybackCueFixtureHandle cueFixtureHandle = (PlaybackCueFixtureHandle)handle;
			FixtureHandle fixtureHandle = Fixtures.GetFixtureHandle(cueFixtureHandle.FixtureId);
			return fixtureHandle == null ? string.Empty : fixtureHandle.Legend;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			throw new ObvolinExpertPanelException("Attempt to set icon on a Playback Cue Fixture Handle. Should set legend on the Fixture handle");
		}

		public int GetIconId(Handle handle)
		{
			PlaybackCueFixtureHandle cueFixtureHandle = (PlaybackCueFixtureHandle)handle;
			FixtureHandle fixtureHandle = Fixtures.GetFixtureHandle(cueFixtureHandle.FixtureId);
			// Returns 0 when the fixture has no handle, no state info or no fixture info.
			if (fixtureHandle != null)
			{
				FixtureStateInfo info = fixtureHandle.Info;
				if (info?.FixtureInfo != null)
				{
					return info.FixtureInfo.IconId;
				}
			}
			return 0;
		}

		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			// Do nothing
		}

		public Acw.AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			return AcwColour.Empty;
		}

		public AcwUserNumber GetUserNumber(Handle handle)
		{
			PlaybackCueFixtureHandle cueFixtureHandle = (PlaybackCueFixtureHandle)handle;
			// Each cue fixture handle reports the user number of its underlying fixture.
			return Fixtures.GetUserNumberFromFixtureId(cueFixtureHandle.FixtureId);
		}

		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			throw new ObvolinExpertPanelException("Attempt to check free user number with Playback Cue Fixture Handle, should use the Fixture handle");
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			throw new ObvolinExpertPanelException("Attempt to get free user number with Playback Cue Fixture Handle, should use the Fixture handle");
		}

		public bool CanSetUserNumber { get { return false; } }

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			throw new ObvolinExpertPanelException("Attempt to set free user number with Playback Cue Fixture Handle, should use the Fixture handle");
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
			throw new NotImplementedException();
		}

		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			throw new NotImplementedException();
		}
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			// The same fixture can appear in many cues, so one user number can match several cue
			// fixture handles.
			throw new ObvolinExpertPanelException("Attempt to get a Playback Cue Fixture Handle by user number. User number does not uniquely identify a playback cue fixture handle");
		}

		public Handle GetHandleFromId(int id)
		{
			return null;
		}

		private IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle> HandleMap
		{
			get { return handleMap; }
			set
			{
				// Disposes the previous map before replacing it. Assigning null, as Dispose does,
				// only releases the map.
				if (handleMap != null) handleMap.Dispose();
				handleMap = value;
			}
		}

		public PlaybackCueFixtureHandle GetPlaybackCueFixtureHandle(int cueId, int fixtureId)
		{
			PlaybackCueFixtureKey id = new PlaybackCueFixtureKey(cueId, fixtureId);
			PlaybackCueFixtureHandle handle = null;

			bool isNewHandle = false;
			// On a lookup miss, a new handle is built for the pair and claimed as unassigned with
			// the handle controller. This needs Handles to be set, since HandleMap is null before
			// that.
			if (!HandleMap.TryGetValue(id, out handle, null))
			{
				handle = new PlaybackCueFixtureHandle(cueId, fixtureId);
				isNewHandle = true;
			}

			if (isNewHandle)
			{
				handleController.ClaimUnassignedHandle(handle);
			}

			return handle;
		}

		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
		{
			return Enumerable.Empty<Handle>();
		}

		public override void Reset()
		{
			base.Reset();
			// Clears the handle map after the base reset.
			HandleMap.Clear();
		}

		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		/// <summary>
		/// Process any control updates. Make sure we update the correct Info Item based on the cue/fixtureId
		/// </summary>
		public void ProcessControlChanged(ControlChangedEventArgs e)
		{
			if (e.FixtureControls != null && e.FixtureControls.Items != null)
			{
				foreach (Acw.Titan.Fixtures.Events.FixtureControlData control in e.FixtureControls.Items)
				{
					StateInfo info = null;
					// Control data is matched to an item by the playback's cue id plus the fixture
					// id. Data for pairs with no cached item is ignored.
					if (TryGetInfoItem(new PlaybackCueFixtureKey(control.Playback.CueId, control.FixtureId), out info))
					{
						bool added = false;
						PlaybackCueControlStateInfo infoControl;
						// A control that is already known gets its values copied in place.
						if (((PlaybackCueFixtureStateInfo)info).ControlMap.TryGetValue(control.ControlId, out infoControl))
						{
							added = true;
							UpdateCueFixtureControlData(infoControl, control);
						}
						// For an unknown control, the whole fixture's controls are reloaded
						// synchronously, which picks up controls added since the item was cached.
						if (!added)
						{
							Dictionary<int, PlaybackCueFixtureStateInfo> fixtureInfoToUpdate = new Dictionary<int, PlaybackCueFixtureStateInfo>();
							PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(control.Playback.CueId, control.FixtureId);

							PlaybackCueFixtureStateInfo cueFixtureInfo;
							if (TryGetCueFixtureInfo(key, out cueFixtureInfo))
							{
								fixtureInfoToUpdate.Add(control.FixtureId, cueFixtureInfo);
							}
							cueControlController.UpdateCueControls(fixtureInfoToUpdate);
						}
					}
				}
			}
		}

		internal void UpdateCueFixtureControlData(PlaybackCueControlStateInfo infoControl, Acw.Titan.Fixtures.Events.FixtureControlData control)
		{
			if (infoControl != null)
			{
				// Copies level entries 0 to 2, so both Levels arrays must hold at least three
				// entries.
				for (int typeIndex = 0; typeIndex < 3; typeIndex++)
				{
					infoControl.ControlInfo.Levels[typeIndex] = control.Levels[typeIndex];
				}

				infoControl.ControlInfo.ActivePlayback = control.Playback.PlaybackId;
				infoControl.ControlInfo.ActiveCue = control.Playback.CueId;

				// Notifies the control item's listeners once its levels and the active playback
				// and cue have been set. A null control item is ignored.
				infoControl.OnUpdated();
			}
		}

		public override void Dispose(bool disposing)
		{
			try
			{
				// Releases the handle map only on an explicit dispose, and only the first time.
				if (disposing && !disposed)
				{
					// Free Resources
					HandleMap = null;
				}
			}
			finally
			{
				// The finally block still marks this object as disposed and calls the base
				// dispose, even if releasing the map throws.
				disposed = true;
				base.Dispose(disposing);
			}
		}

		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}
	}
}
