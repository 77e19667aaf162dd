/*
 * Part of the playback controller that links chase, cue list and memory handles to the Titan
 * clients obtained from a session. When the session connects, the controller takes cue library,
 * live playback and curve library clients and builds event clients whose callbacks feed playback
 * changes, palette updates, cue macros and A/B master mode changes back into handle state and the
 * Chases, CueLists and Memories info stores. User number queries and assignments go through the
 * cue library client. Selection changes are relayed as named provider events, and curve lookups
 * are cached under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
	{
		#region Properties

		#region Private

		/// <summary>
		/// Filled lazily: a null backing field makes the getter call GetAvailableUpdates through
		/// the setter, so the list is fetched again on each read for as long as it stays null.
		/// </summary>
		private List<AvailableUpdateInformation> AvailableUpdates
		{
			get
			{
				if (this.availableUpdates == null)
				{
					this.AvailableUpdates = this.GetAvailableUpdates();
				}

				return this.availableUpdates;
			}
			set
			{
				// Assigning a different list clears the old one in place before swapping, so
				// anyone still holding the old reference sees it empty; assigning the same
				// instance does nothing.
				if (value != this.availableUpdates)
				{
					if (this.availableUpdates != null)
					{
						this.availableUpdates.Clear();
					}

					this.availableUpdates = value;
				}
			}
		}

		#endregion Private

		#endregion

		#region IUserNumberFunctions Members

		/// <summary>
		/// A number counts as free for the playback handle that already owns it, so re-saving a
		/// playback with its current number passes; otherwise it is free only when the cue library
		/// reports no playback using it. With no cue library client every number is reported as
		/// taken.
		/// </summary>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                var info = playbackHandle.Info;
                if (info != null && info.PlaybackInfo != null && info.PlaybackInfo.UserNumber == userNumber)
                {
                    return true;
                }
            }

            return this.TitanCueLibrary == null ? false : !this.TitanCueLibrary.DoesUserNumberExist(userNumber);
		}

		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			// The handle is not consulted, and unlike IsUserNumberFree there is no null check on
			// the cue library, so a connected session is required.
			return this.TitanCueLibrary.GetNextFreeUserNumber(start, true);
		}

		public bool CanSetUserNumber
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Sets the user number for a playback.
		/// </summary>
		/// <param name="token">Defines a transaction to group the actions.</param>
		/// <param name="handle">Handle of playback.</param>
		/// <param name="userNumber">Number to set to.</param>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			var playbackHandle = handle as PlaybackHandle;
			// Only playback handles are renumbered, and the call is skipped without notice when
			// the number is already in use, including by the target playback itself.
			if (playbackHandle != null && !this.TitanCueLibrary.DoesUserNumberExist(userNumber))
			{
				this.TitanCueLibrary.SetUserNumber(token, playbackHandle.PlaybackId, userNumber);
			}
		}

		/// <summary>
		/// Sets the user numbers for playback.
		/// </summary>
		/// <param name="token">Defines a transaction to group the actions.</param>
		/// <param name="handles">Handles to set for.</param>
		/// <param name="idToUserNumber">Id to number mapping to set.</param>
		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			this.TitanCueLibrary.SetUserNumbers(token, idToUserNumber);
		}

		/// <summary>
		/// Gets the user number for a collection of handles.
		/// </summary>
		/// <param name="handles">Handles to get for. If thereis a playback without a user number
		/// only the playbacks with a user number will be returned.</param>
		/// <returns>Playback Id to user number mapping.</returns>
		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			var retVal = new Dictionary<int, AcwUserNumber>();
            // Every handle must yield a PlaybackStateInfo or null from GetInfo, or the cast
            // throws; null infos and infos without PlaybackInfo are skipped, so the result can
            // hold fewer entries than there are handles, and a repeated id keeps the last value.
            foreach (var info in handles.Select(h => (PlaybackStateInfo)this.GetInfo(h)))
            {
                if (info != null && info.PlaybackInfo != null)
                {
                    retVal[info.PlaybackInfo.Id] = info.PlaybackInfo.UserNumber;
                }
            }

			return retVal;
		}

		/// <summary>
		/// Gets the mapping of playbacks to user numbers. If a playback does not have a user number
		/// then a new number will be calculated.
		/// </summary>
		/// <param name="handles">Handles to get numbers for.</param>
		/// <param name="handlesToIgnore">Handles to ignore.</param>
		/// <param name="start">Number to start from.</param>
		/// <param name="first">True if is the first call of a sequence.</param>
		/// <returns>Playback id to user number mapping.</returns>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            // Every handle in both sequences must be a PlaybackHandle or the cast throws; the ids
            // are enumerated lazily, so that cast happens when the cue library walks them. The
            // ignore set is built eagerly for constant-time lookups, and start is passed by ref so
            // the library can advance it across chained calls, with first marking the opening
            // call.
            var playbackIds = handles.Select(h => ((PlaybackHandle)h).PlaybackId);
            var playbackIdsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((PlaybackHandle)h).PlaybackId));

            return this.TitanCueLibrary.GetSequentialUserNumberMapping(playbackIds, playbackIdsToIgnore, ref start, first);
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            var retVal = new List<Handle>();
            // Returns a new list, so callers can change it without touching titanIdToHandleMap.
            foreach (var handle in this.titanIdToHandleMap.AllHandles)
            {
                // The test runs from the requested type towards the stored handle's type, so a
                // handle matches when its own type is handleType or a subclass of it.
                if (handleType.IsAssignableFrom(handle.GetType()))
                {
                    // Handles in the group named Unassigned are left out unless
                    // includeUnassignedHandles is set.
                    if (handle.Group != "Unassigned" || includeUnassignedHandles)
                    {
                        retVal.Add(handle);
                    }
                }
            }

            return retVal;
        }

        // <summary>
        /// Gets the handle with a given user number.
        /// </summary>
        /// <param name="userNumber">User number to look for.</param>
        /// <returns>handle with the given user number or null if none found.</returns>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            int titanId = this.TitanCueLibrary.GetTitanIdFromUserNumber(userNumber);
            // Zero from the cue library is treated as no match, so a Titan id of zero never
            // produces a handle.
            if (titanId != 0)
            {
                return this.GetPlaybackHandle(titanId);
            }

            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return this.GetPlaybackHandle(id);
        }

		#endregion // IUserNumberFunctions Members

		#region ITitanController Members

		public ITitanSession Session
		{
			get
			{
				return this.session;
			}
			set
			{
				// Handlers move from the old session to the new one, so a replaced session no
				// longer triggers OnSessionConnected or OnSessionDisconnected here.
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

				// The new value, null included, is pushed to every child controller that
				// implements ITitanController.
				foreach (var child in this.childControllers)
				{
					if (child is ITitanController)
					{
						((ITitanController)child).Session = value;
					}
				}
			}
		}

		protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
		{
			get
			{
				return this.titanPlaybackEventsClient;
			}
			set
			{
				// The three callback handlers are detached from the old client before being
				// attached to the new one, so callbacks from a dropped client stop reaching this
				// controller; setting null only detaches.
				if (this.titanPlaybackEventsClient != value)
				{
					if (this.titanPlaybackEventsClient != null)
					{
						this.titanPlaybackEventsClient.CallbackEvents.FirePlaybackCueMacros -= this.OnFirePlaybackCueMacros;
						this.titanPlaybackEventsClient.CallbackEvents.PlaybackChanged -= this.OnPlaybackChanged;
						this.titanPlaybackEventsClient.CallbackEvents.PlaybackPaletteUpdated -= this.OnPlaybackPaletteUpdated;
					}

					this.titanPlaybackEventsClient = value;

					if (this.titanPlaybackEventsClient != null)
					{
						this.titanPlaybackEventsClient.CallbackEvents.FirePlaybackCueMacros += this.OnFirePlaybackCueMacros;
						this.titanPlaybackEventsClient.CallbackEvents.PlaybackChanged += this.OnPlaybackChanged;
						this.titanPlaybackEventsClient.CallbackEvents.PlaybackPaletteUpdated += this.OnPlaybackPaletteUpdated;
					}
				}
			}
		}

		public virtual IPlaybackEvents TitanPlaybackEvents
		{
			get
			{
				if (this.PlaybackEventsClient != null)
				{
					return this.PlaybackEventsClient.Client;
				}

				return null;
			}
		}

		protected TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> MasterEventsClient
		{
			get
			{
				return this.titanMasterEventsClient;
			}
			set
			{
				// Same swap as PlaybackEventsClient, for the single A/B mode change handler.
				if (this.titanMasterEventsClient != value)
				{
					if (this.titanMasterEventsClient != null)
					{
						this.titanMasterEventsClient.CallbackEvents.MasterABModeChange -= this.MasterCallbackEvent_MasterABModeChange;
					}

					this.titanMasterEventsClient = value;

					if (this.titanMasterEventsClient != null)
					{
						this.titanMasterEventsClient.CallbackEvents.MasterABModeChange += this.MasterCallbackEvent_MasterABModeChange;
					}
				}
			}
		}

		public virtual IMasterEvents TitanMasterEvents
		{
			get
			{
				if (this.MasterEventsClient != null)
				{
					return this.MasterEventsClient.Client;
				}

				return null;
			}
		}

		/// <summary>
		/// Null until a session connects and again after it disconnects; IsUserNumberFree and
		/// CueLibraryConnected use that null to detect the missing connection.
		/// </summary>
		public virtual ICueLibrary TitanCueLibrary
		{
			get
			{
				if (this.titanCueLibraryClient != null)
				{
					return this.titanCueLibraryClient.Client;
				}

				return null;
			}
		}

		protected virtual ILivePlayback LivePlayback
		{
			get
			{
				if (this.titanLivePlaybackClient != null)
				{
					return this.titanLivePlaybackClient.Client;
				}

				return null;
			}
		}

		protected virtual ICurveLibrary CurveLibrary
		{
			get
			{
				if (this.titanCurveLibraryClient != null)
				{
					return this.titanCurveLibraryClient.Client;
				}

				return null;
			}
		}

		#region Event Handlers

		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// The lambdas below read this.Session when they run, so they act on whichever session
			// is current at that moment.
			this.titanCueLibraryClient = this.Session.GetClient<ICueLibrary>();
			this.titanLivePlaybackClient = this.Session.GetClient<ILivePlayback>();
			this.titanCurveLibraryClient = this.Session.GetClient<ICurveLibrary>();

            // The first delegate subscribes and the second unsubscribes all events for this
            // session's client id; playback responses, activations and palette updates are
            // requested only when TrackLivePlaybacks is set, though the client is created either
            // way.
            this.PlaybackEventsClient = Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
               c =>
               {
                   if (this.TrackLivePlaybacks)
                   {
                       c.Subscribe(PlaybackEvents.PlaybackResponses, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                       c.Subscribe(PlaybackEvents.PlaybackActivations, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                       c.Subscribe(PlaybackEvents.PlaybackPalettesUpdated, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                   }
               },
               c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
	
            // Master A/B mode events are subscribed at the short event frequency whatever
            // TrackLivePlaybacks is.
            this.MasterEventsClient = this.Session.GetClient<IMasterEvents, INotifyMasterEventsEvents>(
                c =>
                {
                    c.EventFrequency = AcwEventFrequency.FrequencyShort;
                    c.Subscribe(MasterEvents.InABModel, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                }, 
                c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
        }

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Going through the property detaches the playback callbacks before the client is
			// dropped.
			this.PlaybackEventsClient = null;
			this.titanCueLibraryClient = null;
			this.titanLivePlaybackClient = null;
			this.titanCurveLibraryClient = null;
		}

		public bool CueLibraryConnected
		{
			get
			{
				return (this.TitanCueLibrary != null);
			}
		}

		#endregion // Event Handlers

		#endregion // ITitanController Members

		#region Titan Interaction

		#region Event Handlers

        private void MasterCallbackEvent_MasterABModeChange(object sender, MasterABModeChangeEventArgs e)
		{
            // Each master item is applied to every playback handle. On entering A/B mode, Playing
            // is saved into ABPlaying, and a handle flagged with ABStateChange that is not
            // playing, swapped, flashed or timed-flashed is reported as deactivated, with the
            // second argument true when the change came from this session's client. On leaving,
            // Playing is restored from ABPlaying only when the change was not committed, and
            // ABStateChange is reset either way. Example: Playing true on entry, false meanwhile,
            // uncommitted exit sets it back to true.
            foreach (var data in e.Masters.Items.Values)
			{
                if(data != null)
                {
                    foreach (PlaybackHandle handle in this.GetAllPlaybackHandles())
                    {
                        if (data.EnterABMode)
                        {
                            handle.ABPlaying = handle.Playing;
                            if (handle.ABStateChange && !handle.Playing && !handle.Swopped && !handle.Flashed && !handle.TimedFlashed)
                            {
                                this.OnPlaybackDeactivated(handle, data.ClientId == this.Session.ClientId.ClientId, true);
                            }
                        }
                        else
                        {
                            if (!data.ABCommitted)
                            {
                                handle.Playing = handle.ABPlaying;
                            }

                            handle.ABStateChange = false;
                        }
                    }
                }
			}
		}

		#endregion

		#endregion // Titan Interaction

		#region Destructor

		/// <summary>
		/// The class lists IDisposable itself, so this method also serves IDisposable.Dispose; the
		/// handle map is dropped before the base cleanup runs.
		/// </summary>
		public new void Dispose()
		{
			this.TitanIdToHandleMap = null;

			base.Dispose();
		}

		#endregion

		#region Private Methods

		private PlaybackStateInfo GetPlaybackInfo(PlaybackHandle playbackHandle)
		{
			// Dispatches on the handle's class in the order Chase, CueList, Memory; any other
			// handle type yields null.
			if (playbackHandle is ChaseHandle)
			{
				return this.Chases.GetInfo(playbackHandle.PlaybackId);
			}
			else if (playbackHandle is CueListHandle)
			{
				return this.CueLists.GetInfo(playbackHandle.PlaybackId);
			}
			else if (playbackHandle is MemoryHandle)
			{
				return this.Memories.GetInfo(playbackHandle.PlaybackId);
			}

			return null;
		}

		protected void UpdatePlaybackInfo(PlaybackHandle handle)
		{
			// Same dispatch as GetPlaybackInfo; other handle types are ignored.
			if (handle is ChaseHandle)
			{
				this.Chases.UpdatePlaybackInfo(handle.PlaybackId);
			}
			else if (handle is CueListHandle)
			{
				this.CueLists.UpdatePlaybackInfo(handle.PlaybackId);
			}
			else if (handle is MemoryHandle)
			{
				this.Memories.UpdatePlaybackInfo(handle.PlaybackId);
			}
		}

		#endregion // Private Methods

		#region Selection

		public PanelHandleSelection<PlaybackHandle> PlaybackSelection
		{
			get
			{
				return this.selection;
			}
			protected set
			{
				this.selection = value;
			}
		}

		[MenuAction("PlaybackActivated", typeof(ItemHandleHandler))]
		public void UpdateLastFiredPlaybackId(Handle handle)
		{
			// Stores the Titan id, not the playback id; a non-playback handle makes the cast
			// throw.
			PlaybackHandle ph = (PlaybackHandle)handle;
			this.lastFiredPlaybackId = ph.TitanId;
		}

		public int GetLastFiredPlaybackId()
		{
			return this.lastFiredPlaybackId;
		}

		[MenuAction("Selection.SelectPlaybacks", typeof(MenuMultiSelectHandler))]
		public void SelectPlaybacks(string group, List<int> handleIndexList)
		{
			// Toggle flips each listed index within the group, so selecting an already selected
			// playback removes it.
			this.PlaybackSelection.Toggle(group, handleIndexList);
		}

		[MenuAction("Selection.Clear", typeof(VoidHandler))]
		public void ClearSelection()
		{
			this.PlaybackSelection.Clear();
		}

		[MenuAction("SetEnabledHandlesToPlaybacks", typeof(VoidHandler))]
		public void SetEnabledHandlesToPlaybacks()
		{
			this.handleController.SetEnabledHandles(this.GetAllPlaybackHandlesAsHandles());
		}

		#region Selection Event Handlers

		/// <summary>
		/// The three handlers relay selection changes as provider events; added and removed items
		/// pass the handle under the parameter name handle.
		/// </summary>
		private void PlaybackSelection_Changed(object sender, HandleSelectionChangedEventArgs<PlaybackHandle> e)
		{
			this.Provider.FireEvent("Playbacks.Selection.Changed");
		}

		private void PlaybackSelection_ItemRemoved(object sender, HandleEventArgs e)
		{
			this.Provider.FireEvent("Playbacks.Selection.ItemRemoved", new ActionParameter("handle", e.Handle));
		}

		private void PlaybackSelection_ItemAdded(object sender, HandleEventArgs e)
		{
			this.Provider.FireEvent("Playbacks.Selection.ItemAdded", new ActionParameter("handle", e.Handle));
		}

		#endregion // Selection Event Handlers

		#endregion // Selection

		#region Curve Members

		/// <summary>
		/// Gets the curve info for a given curve id from the curve cache. If the cache does not
		/// have the curve then query the server to get the info.
		/// </summary>
		/// <param name="curveId">Id of the curve.</param>
		/// <returns>CurveInfo for the Id.</returns>
		public CurveInformation GetCurveInfo(int curveId)
		{
			CurveInformation curveInfo = new CurveInformation();

			// Lookup and fill share curveCacheLock, so concurrent callers neither query the server
			// twice for one id nor write the dictionary at once. With no curve library an empty
			// CurveInformation is returned but not cached, so a later call after connecting still
			// queries the server; whatever GetCurve returns, null included, is cached.
			lock (this.curveCacheLock)
			{
				if (!this.CurveCache.TryGetValue(curveId, out curveInfo))
				{
					if (this.CurveLibrary != null)
					{
						curveInfo = this.CurveLibrary.GetCurve(curveId);
						this.CurveCache[curveId] = curveInfo;
					}
					else
					{
						curveInfo = new CurveInformation();
					}
				}
			}

			return curveInfo;
		}
		#endregion

		#region Playback Changed

		public void OnPlaybackChanged(object sender, PlaybackChangedEventArgs e)
		{
			var playbackInfo = e.PlaybackInfo;
			// Events arriving before a handle map exists, or without items, are ignored.
			if (this.TitanIdToHandleMap != null
				&& playbackInfo != null
				&& playbackInfo.Items != null)
			{
				foreach (var playback in playbackInfo.Items.Values)
				{
					this.CreateOrUpdateInfoAsync(playback.PlaybackId, playback.PlaybackType);
				}
			}
		}

		private void CreateOrUpdateInfoAsync(int playbackId, AcwPlaybackType type)
		{
			// Chase, cue list and memory ids look up their handle; the store is then chosen by the
			// handle's class, not by the event's type, and an id with no handle is treated as
			// deleted. Other playback types skip the lookup and are raised as PlaybackChanged
			// through BeginInvoke rather than inline.
			if (type == AcwPlaybackType.Chase
				|| type == AcwPlaybackType.CueList
				|| type == AcwPlaybackType.Memory)
			{
				PlaybackHandle handle = this.GetPlaybackHandle(playbackId);
				if (handle != null)
				{
					if (handle is ChaseHandle)
					{
						this.Chases.CreateOrUpdateInfoItemAsync(handle.PlaybackId);
					}
					else if (handle is CueListHandle)
					{
						this.CueLists.CreateOrUpdateInfoItemAsync(handle.PlaybackId);
					}
					else if (handle is MemoryHandle)
					{
						this.Memories.CreateOrUpdateInfoItemAsync(handle.PlaybackId);
					}
				}
				else
				{
					this.OnPlaybackDeleted(playbackId);
				}
			}
			else
			{
				this.BeginInvoke(new Action(() => this.RaisePlaybackChangedEvent(playbackId, type)));
			}
		}

		public event EventHandler<PlaybackEventArgs> PlaybackChanged
		{
			add
			{
				// Subscribers are kept in the ata delegate field, which RaisePlaybackChangedEvent
				// reads.
				this.ata += value;
			}
			remove
			{
				this.ata -= value;
			}
		}

		private void RaisePlaybackChangedEvent(int playbackId, AcwPlaybackType type)
		{
			try
			{
				// Copying to a local before the null check keeps a concurrent unsubscribe from
				// nulling the field between check and call; a subscriber exception is logged, not
				// rethrown, and skips the subscribers after it.
				var handler = this.ata;
				if (handler != null)
				{
					handler(this, new PlaybackEventArgs { PlaybackId = playbackId, Type = type });
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		#endregion

		#region Palette Updated

		public void OnPlaybackPaletteUpdated(object sender, PlaybackPaletteUpdatedEventArgs e)
		{
			try
			{
				// The try wraps the whole loop, so a failure on one playback is logged and the
				// later playbacks in the same event are not updated.
				foreach (var playback in e.PlaybackCueInfo.Items.Values)
				{
					this.Palettes.OnPaletteUpdated(playback.PlaybackId);
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		#endregion

		#region Fire Playback Cue Macro

		public void OnFirePlaybackCueMacros(object sender, FirePlaybackCueMacrosEventArgs e)
		{
			var macroLinks = e.MacroLinks;

			try
			{
				// Without a macro controller the links are dropped. Each macro receives the handle
				// as this plus the playback and cue ids; the handle is null when the id has no
				// handle, and one failing recall ends the loop.
				if (this.macroController != null)
				{
					foreach (var macroLink in macroLinks.Items.Values)
					{
						var playback = this.GetPlaybackHandle(macroLink.PlaybackId);
						macroController.RecallMacro(macroLink.MacroId, new ActionParameter("this", playback), new ActionParameter("playbackId", macroLink.PlaybackId), new ActionParameter("cueId", macroLink.CueId));
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		#endregion

		#region INotifyPlaybackEventsEvents Members

		public void OnEvent(PlaybackEvents id, AcwEventData eventData)
		{
		}

		#endregion
	}
}
