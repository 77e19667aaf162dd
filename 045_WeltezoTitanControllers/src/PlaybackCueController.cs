/*
 * Keeps a cache of cue state items keyed by cue id, fills and refreshes them from the cue library
 * client taken from the Titan session, and exposes cues to the handle system as PlaybackCueHandle
 * objects. When the session connects, a cue library client and a playback events client are
 * created. The events client subscribes to cue changed and cue property changed events, whose
 * handlers queue refreshes of the affected items. A refresh re-reads the cue, passes fixture
 * changes to a child PlaybackCueFixtureController, and drops the item when the server reports the
 * cue or playback missing. Handles must be set before GetHandle, Reset or GetHandleFromId are
 * used, because that setter creates the handle map.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Entities;

#endregion


namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Controller for playback cues
	/// </summary>
	public class PlaybackCueController : InfoController<int, PlaybackCueStateInfo>, ITitanController, IHandleFunctionProvider
	{
		#region Constructor / Destructor

        /// <summary>
		/// Empty constructor
		/// </summary>
		public PlaybackCueController()
			: base(true)
		{
			// The fixture controller is created here and added as a child, so the Session setter
			// passes the session on to it. The Fixtures, Palettes and Handles setters and cue
			// updates all forward to it.
			cueFixtureController = new PlaybackCueFixtureController();
		 
			AddChildController(cueFixtureController);
		}

		/// <summary>
		/// Constructor with test mode
		/// </summary>
		/// <param name="test">Test mode</param>
        public PlaybackCueController(bool test)
			: base(test)
		{
            
		}

        #endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose
		/// </summary>
		public override void Dispose(bool disposing)
		{
			// Setting HandleMap to null disposes the current map through its setter. The disposed
			// flag keeps a second Dispose(true) from repeating this. The finally block marks the
			// object disposed and calls the base Dispose even if disposing the map throws.
			try
			{
				if (disposing && !disposed)
				{
					this.HandleMap = null; // disposes the handleMap
				}
			}
			finally
			{
				this.disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Member fields

        /// <summary>
        /// Child controller that tracks the fixtures used by each cue. It is handed the same
        /// Fixtures, Palettes and Handles values this controller receives.
        /// </summary>
        private PlaybackCueFixtureController cueFixtureController;

		private bool disposed = false;

		private FixtureController fixtureController;
		private PaletteController paletteController;
	    private HandleController handleController;
	    private ITitanSession session;

		/// <summary>
		/// Should be replaced only through PlaybackEventsClient, so the cue event handlers move
		/// from the old client to the new one.
		/// </summary>
		TitanClientAdaptor<Weltezo.Acw.Titan.Playbacks.Events.IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;
		/// <summary>
		/// Null while no session is connected. CueLibrary then returns null, and the update methods
		/// skip their work.
		/// </summary>
		TitanClientAdaptor<ICueLibrary, Acw.INullInterface> titanCueLibraryClient;

		/// <summary>
		/// Maps cue id to its PlaybackCueHandle. It is created when Handles is set and disposed
		/// when replaced.
		/// </summary>
		TitanToHandleMap<PlaybackCueHandle> handleMap = null;

        #endregion


		#region Controller properties
        
		//The Fixture Controller
		public FixtureController Fixtures
		{
			get { return this.fixtureController; }
			set
			{
				// The handler is detached from the old fixture controller before the swap, so
				// contamination events from a replaced controller no longer reach this one. The
				// new value is also pushed to the child fixture controller.
				if (this.fixtureController != value)
				{
                    if (this.fixtureController != null)
					    Fixtures.FixtureContaminated -= Fixtures_FixturesContaminated;

					this.fixtureController = value;
					this.cueFixtureController.Fixtures = value;

                    if (this.fixtureController != null)
					    Fixtures.FixtureContaminated += Fixtures_FixturesContaminated;
				}
			}
		}

		/// <summary>
		/// Does no work inside the event. It queues ProcessFixtureContamination through
		/// BeginInvoke, passing the fixture id carried in the event data.
		/// </summary>
		private void Fixtures_FixturesContaminated(object sender, EventArgs<int> e)
		{
			BeginInvoke(new IntHandler(ProcessFixtureContamination), e.Data);
		}

		/// <summary>
		/// Asks the cue library which cues use the fixture and refreshes each of those items
		/// through UpdateInfoItem.
		/// </summary>
		private void ProcessFixtureContamination(int fixtureId)
		{
			foreach (int id in this.CueLibrary.GetCuesWhereFixtureUsed(fixtureId))
			{
				this.UpdateInfoItem(id);
			}
		}

		/// <summary>
		/// The Palette Controller
		/// </summary>
		public PaletteController Palettes
		{
			get { return this.paletteController; }
			set
			{
				if (this.paletteController != value)
				{
					this.paletteController = value;
					this.cueFixtureController.Palettes = value;
				}
			}
		}

		/// <summary>
		/// The Handle Controller
		/// </summary>
		public HandleController Handles
		{
			get { return this.handleController; }
			set
			{
				// A new handle map is built for the new handle controller, and the HandleMap
				// setter disposes the old map. This controller is then registered as the action
				// provider for every PlaybackCueHandle.
				if (this.handleController != value)
				{
					this.handleController = value;
					this.cueFixtureController.Handles = value;
					this.HandleMap = new TitanToHandleMap<PlaybackCueHandle>(this.handleController);
					this.handleController.RegisterHandleActionsController(typeof (PlaybackCueHandle), this);
				}
			}
		}

		#endregion
		#region Controller methods

		/// <summary>
		/// Register interfaces
		/// </summary>
		public override void RegisterInterfaces()
		{
		}

		/// <summary>
		/// Refresh the properties
		/// </summary>
		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Clears the base cache first, then the handle map. The map exists only after Handles has
		/// been set.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.HandleMap.Clear();
		}

		public virtual PlaybackCueFixtureController CueFixtureController
		{
			get { return cueFixtureController; }
		}

		#endregion

		#region Info Controller

		/// <summary>
		/// Create a new info item
		/// </summary>
		/// <returns></returns>
		protected override PlaybackCueStateInfo CreateInfoItem()
		{
			return new PlaybackCueStateInfo();
		}

		#endregion

		#region ControllerBase members

		/// <summary>
		/// Nothing happens when there is no cue library client or the id is 0. The fixture ids of
		/// the previous cue are captured before the cue is replaced, so the child controller can
		/// compare them with the new fixtures.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(int id, PlaybackCueStateInfo cueInfo)
		{
			if (this.CueLibrary != null  && id != 0)
			{
				try
				{
				    // The list is null when the item has never held a cue.
				    List<int> oldFixtureIds = cueInfo.Cue != null ? cueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList() : null;
					cueInfo.Cue = CueLibrary.GetPlaybackCue(0, id);
					// Ensure fixtures are looked up if we do changes
					cueFixtureController.UpdateFixtures(cueInfo, oldFixtureIds);
					
					// make sure the control Ids are requeried
					cueInfo.ControlIds = null;

					// if not it still needs to be told about the self update
					cueInfo.OnSelfUpdated();

                    // Collection-type cues also raise RaiseCueUpdated on top of the self-update
                    // notification.
                    if (cueInfo.Cue.CueType == AcwPlaybackType.Collection)
				        cueInfo.RaiseCueUpdated();

				}
				catch (FaultException<TitanPlaybackNotFoundException>)
				{
					// The cue or playback has been deleted.  Remove it and the cue playbacks
					RemoveMissingCueInfo(id, cueInfo);
				}
				catch (FaultException<TitanCueNotFoundException>)
				{
					// The cue has probably been deleted.  Remove it and the cue playbacks
					RemoveMissingCueInfo(id, cueInfo);
				}
				catch (CommunicationException ex)
				{
					// Communication failures are only logged as warnings, and the item keeps its
					// previous cue. Serialization failures are logged as errors.
					ExceptionManager.LogException(ex, TraceEventType.Warning);
				}
				catch (SerializationException ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Controller Node Name
		/// </summary>
		public override string XmlNodeName
		{
			get { return "playbackCueController"; }
		}

		#endregion

		#region ITitanController Members

		/// <summary>
		/// Gets or sets the Titan session for communication with the Titan server
		/// </summary>
		public ITitanSession Session
		{
			get { return this.session; }
			set
			{
				// Connected and Disconnected handlers move from the old session to the new one.
				// The same value, including null, is then passed to each child controller that
				// implements ITitanController.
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

				foreach (var child in this.childControllers)
				{
					var titanController = child as ITitanController;
					if (titanController != null)
					{
						titanController.Session = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the IPlaybackEvents client used to listen for events raised by the Titan server about playback cues.
		/// </summary>
		protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
		{
			get
			{
				return this.titanPlaybackEventsClient;
			}
			set
			{
				// Moves both cue event handlers from the previous client to the new one. Assigning
				// null just detaches them.
				if (this.titanPlaybackEventsClient != value)
				{
					if (this.titanPlaybackEventsClient != null)
					{
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueChanged -= this.OnPlaybackCueChanged;
						titanPlaybackEventsClient.CallbackEvents.PlaybackCuePropertyChanged -= this.OnPlaybackCuePropertyChanged;
					}

					this.titanPlaybackEventsClient = value;

					if (this.titanPlaybackEventsClient != null)
					{
						titanPlaybackEventsClient.CallbackEvents.PlaybackCueChanged += this.OnPlaybackCueChanged;
						titanPlaybackEventsClient.CallbackEvents.PlaybackCuePropertyChanged += this.OnPlaybackCuePropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// The TitanPlaybackEvents system interface
		/// </summary>
		public virtual IPlaybackEvents TitanPlaybackEvents
		{
			// Returns null while no events client exists, which is the case before connecting and
			// after disconnecting.
			get
			{
				if (this.PlaybackEventsClient != null)
				{
					return this.PlaybackEventsClient.Client;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The TitanCueLibrary system interface
		/// </summary>
		protected virtual ICueLibrary CueLibrary
		{
			get
			{
				if (this.titanCueLibraryClient != null)
				{
					return this.titanCueLibraryClient.Client;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Creates the Titan client when a connection to the Titan server has been completed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// The cue library client is created first. The events client is then created with two
			// callbacks: one subscribes to both cue events with an allow-all filter under the
			// session's client id, and the other unsubscribes them.
			this.titanCueLibraryClient = this.Session.GetClient<ICueLibrary>();
            PlaybackEventsClient = Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
                c =>
                {
					c.Subscribe(PlaybackEvents.PlaybackCueChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
					c.Subscribe(PlaybackEvents.PlaybackCuePropertyChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
				},
                c =>
                {
					c.UnSubscribe(PlaybackEvents.PlaybackCueChanged, Session.ClientId.ClientId);
					c.UnSubscribe(PlaybackEvents.PlaybackCuePropertyChanged, Session.ClientId.ClientId);
				}
            );
		}

		/// <summary>
		/// Handles when the Titan session has disconnected from the Titan server, performing clean up.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// The events client is cleared first, which detaches both handlers. Clearing the cue
			// library client makes CueLibrary return null, so later update calls do nothing.
			PlaybackEventsClient = null;
			this.titanCueLibraryClient = null;
		}

		/// <summary>
		/// Titan event handler for when a Titan playback is updated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPlaybackCueChanged(object sender, PlaybackCueChangedEventArgs e)
		{
			// Queues a full refresh for each cue id in the event. A null payload or item list is
			// ignored. Any exception is logged, and it skips the remaining items in that event.
			AcwEventDataCollection<PlaybackCueEventData> playbackInfo = e.PlaybackInfo;
		    if (playbackInfo != null && playbackInfo.Items != null)
				try
				{
                    foreach (PlaybackCueEventData item in playbackInfo.Items)
					{
                        this.UpdateInfoItemAsync(item.CueId);
						
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}

		}
        /// <summary>
        /// Titan event handler for when a Titan playback is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlaybackCuePropertyChanged(object sender, PlaybackCuePropertyChangedEventArgs e)
        {
			// Queues the lighter property refresh for each cue id in the event, with the same null
			// checks and logging as OnPlaybackCueChanged.
			AcwEventDataCollection<PlaybackCueEventData> playbackInfo = e.PlaybackInfo;
            if (playbackInfo != null && playbackInfo.Items != null)
				try
				{
                    foreach (PlaybackCueEventData item in playbackInfo.Items)
					{
						this.UpdateInfoItemPropertiesAsync(item.CueId);
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
        }

		/// <summary>
		/// Only cues already in the cache are refreshed; unknown ids are dropped. The refresh
		/// itself is marshalled through BeginInvoke.
		/// </summary>
		protected virtual void UpdateInfoItemPropertiesAsync(int cueId)
		{
			//Update the info if it exists;
			if (this.InfoItemExists(cueId))
			{
				this.BeginInvoke(new Action(() => UpdateInfoItemProperties(cueId)));//Marshal the update
			}
		}

        /// <summary>
        /// Retrieves and processes the current remote cue information for the cue id specified
        /// </summary>
        protected void UpdateInfoItemProperties(int id)
        {
		    // Replaces the cue and raises OnSelfUpdated. Unlike UpdateInfoItemMarshalled, it does
		    // not update fixture lists or clear ControlIds, and it logs communication failures as
		    // errors.
		    PlaybackCueStateInfo info;
		    if (this.CueLibrary != null && this.TryGetInfoItem(id, out info))
		    {
		        try
		        {
		            info.Cue = 
						CueLibrary.GetPlaybackCue(0, id);

		            // if not it still needs to be told about the self update
		            info.OnSelfUpdated();
		        }
		        catch (FaultException<TitanPlaybackNotFoundException>)
		        {
		            // The cue or playback has been deleted.  Remove it and the cue playbacks
		            RemoveMissingCueInfo(id, info);
		        }
		        catch (FaultException<TitanCueNotFoundException>)
		        {
		            // The cue has probably been deleted.  Remove it and the cue playbacks
		            RemoveMissingCueInfo(id, info);
		        }
		        catch (CommunicationException ex)
		        {
		            ExceptionManager.LogException(ex, TraceEventType.Error);
		        }
		        catch (SerializationException ex)
		        {
		            ExceptionManager.LogException(ex, TraceEventType.Error);
		        }
		    }
		}
		/// <summary>
		/// Removes the cue's fixture info and then always reports the id as deleted through
		/// InfoItemDeleted. The finally block runs this even when fixture removal throws
		/// NullReferenceException.
		/// </summary>
		private void RemoveMissingCueInfo(int id, PlaybackCueStateInfo cueInfo)
		{
			try
			{
                if(cueInfo != null)
                    cueFixtureController.RemoveCueFixtureInfo(cueInfo);
			}
			catch (NullReferenceException) { } // ignored, likely the cue has been deleted already

			finally
			{
			    this.InfoItemDeleted(id);
			}
		}

		/// <summary>
		/// Drops the cue from the playback's CuesInfo before removing it from this controller's
		/// cache.
		/// </summary>
		private void RemoveCueInfo(PlaybackStateInfo playbackStateInfo, int cueId)
		{
			playbackStateInfo.CuesInfo.Remove(cueId);
			RemoveCueInfo(cueId);
		}

	    /// <summary>
	    /// Does nothing for an id that is not cached. Otherwise it removes the fixture info and
	    /// then the cached item through RemoveInfoItem, not InfoItemDeleted.
	    /// </summary>
	    public void RemoveCueInfo(int cueId)
	    {
	        PlaybackCueStateInfo playbackCueStateInfo;
	        if (this.TryGetInfoItem(cueId, out playbackCueStateInfo))
	        {
	            if(playbackCueStateInfo != null)
	                cueFixtureController.RemoveCueFixtureInfo(playbackCueStateInfo);

	            this.RemoveInfoItem(cueId);
	        }
	    }

	    /// <summary>
	    /// Compares the old cue ids with the playback's current Cues using a SequenceEqual overload
	    /// that takes two callbacks. One stores this controller's item for an id into CuesInfo, and
	    /// the other removes the id from CuesInfo and from this cache. OnCueCollectionUpdated is
	    /// raised only when the comparison returns false.
	    /// </summary>
	    public void UpdateCues(PlaybackStateInfo playbackStateInfo, List<int> oldCueIds)
		{
            //Update the Cue Pb's
            if (!oldCueIds.SequenceEqual(playbackStateInfo.PlaybackInfo.Cues,
                        id => playbackStateInfo.CuesInfo[id] = this.GetInfoItem(id), 
                        id => RemoveCueInfo(playbackStateInfo, id)))
            {
				playbackStateInfo.OnCueCollectionUpdated();
            }
		}

		/// <summary>
		/// Disposes the previous map before storing the new one. Assigning null is how Dispose
		/// releases the map.
		/// </summary>
		private TitanToHandleMap<PlaybackCueHandle> HandleMap
		{
			get { return this.handleMap; }
			set
			{
				if (this.handleMap != null)
				{
					this.handleMap.Dispose();
				}
				this.handleMap = value;
			}
		}

		#endregion

		#region IHandleFunctionProvider Members

		/// <summary>
		/// returns a suitable handle for the cue
		/// </summary>
		/// <param name="playbackId">the playback the handle relates to</param>
		/// <param name="cueId">the cue Id</param>
		/// <returns>The new / existing handle</returns>
		public PlaybackCueHandle GetHandle(int playbackId, int cueId)
		{
			// A cached handle is reused only if its playback id matches, so one cue id is never
			// paired with the wrong playback. For example, if the map holds cue 7 under playback
			// 3, then GetHandle(5, 7) releases that handle and claims a new PlaybackCueHandle(5,
			// 7).
			PlaybackCueHandle handle;
			//if we don't have an existing handle OR the ID is different, create one. This deals with handle reuse messing up the pairing
			if (!HandleMap.TryGetValue(cueId, out handle) ||  handle.PlaybackId != playbackId)
			{
				//release the existing handle
				if ((handle != null)&&(handle.PlaybackId != playbackId))
				{
					Handles.ReleaseHandle(null,handle);
				}
				
				handle = new PlaybackCueHandle(playbackId, cueId);
				Handles.ClaimUnassignedHandle(handle);
			}
			return handle;
		}

		/// <summary>
		/// Casts the handle directly, so passing any other handle type throws InvalidCastException.
		/// </summary>
		public StateInfo GetInfo(Handle handle)
		{
			return this.GetInfoItem(((PlaybackCueHandle)handle).CueId);
		}

		/// <summary>
		/// Returns the cached item if there is one. Otherwise EnsureItemExists creates it with no
		/// options, and its new-item and state-changed flags are discarded.
		/// </summary>
		public PlaybackCueStateInfo GetCueInfo(int cueId)
		{
			PlaybackCueStateInfo playbackCueInfo = null;
			
			if (!TryGetInfoItem(cueId, out playbackCueInfo))
			{
				bool isNewItem, stateChanged;
				EnsureItemExists(cueId, GetInfoOptions.None, out isNewItem, out stateChanged, out playbackCueInfo);
			}

			return playbackCueInfo;
		}

		/// <summary>
		/// Passes the options straight to GetInfoItem.
		/// </summary>
		public PlaybackCueStateInfo GetCueInfo(int cueId, GetInfoOptions options)
		{
			return GetInfoItem(cueId, options);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
		}

		#region description helpers

		/// <summary>
		/// Gets a suitable description for the handle
		/// </summary>
		/// <param name="handle">the handle</param>
		/// <param name="shortDescription">shortDescription if true</param>
		/// <returns>suitable description</returns>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			// Falls back to the generic text "Cue" or "Playback Cue" when the item or its cue is
			// not loaded.
			PlaybackCueStateInfo info = this.GetInfo(handle) as PlaybackCueStateInfo;
			if ((info != null) && (info.Cue != null))
			{
				return BuildCueDescription(info.Cue.Name, info.Cue.CueNumber, shortDescription);
			}
			
			return shortDescription? "Cue": "Playback Cue";
		}

		/// <summary>
		/// Build the desription for a given cue
		/// </summary>
		/// <param name="legend">cue legend</param>
		/// <param name="cueNumber">cue number </param>
		/// <param name="shortDescription">if true only short description for longer if false</param>
		/// <returns>cue description</returns>
		public static string BuildCueDescription(string legend, float cueNumber, bool shortDescription)
		{
			// A non-empty legend always wins. With no legend and cue number 2.5, the result is
			// "Cue 2.5" for short and "Playback Cue 2.5" for long. The number is formatted with
			// the current culture.
			if (!string.IsNullOrEmpty(legend))
			{
				return legend;
			}
			if (shortDescription)
			{
				return string.Format("Cue {0}", cueNumber);
			}

			return string.Format("Playback Cue {0}", cueNumber);
		}

		#endregion

		/// <summary>
		/// Handles that are not cue handles are skipped. Each cue is deleted by its own library
		/// call under the same transaction token.
		/// </summary>
		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			foreach (Handle handle in handles)
			{
				PlaybackCueHandle pcHandle = handle as PlaybackCueHandle;
				if (pcHandle != null)
				{
					CueLibrary.DeletePlaybackCue(token, pcHandle.PlaybackId, pcHandle.CueId, Session.ClientId);
				}
			}
		}

		/// <summary>
		/// Generic copy is not supported here. CopyPlaybackCues and MovePlaybackCues below take cue
		/// handles directly.
		/// </summary>
		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			throw new NotSupportedException();
		}

		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			throw new NotSupportedException();
		}

		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			throw new NotSupportedException();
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
		/// Sends the new legend to the server as the Legend property of the cue on its playback.
		/// Handles that are not cue handles are ignored.
		/// </summary>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			PlaybackCueHandle cueHandle = handle as PlaybackCueHandle;
			if (cueHandle != null)
			{
				CueLibrary.SetPlaybackCuePropertyValue(token, cueHandle.PlaybackId,cueHandle.CueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, newLegend));
			}
		}

		/// <summary>
		/// The legend is read back from the cue's Name. An empty string is returned when the cue is
		/// not loaded.
		/// </summary>
		public string GetLegend(Handle handle)
		{
			PlaybackCueStateInfo info = this.GetInfo(handle) as PlaybackCueStateInfo;
			if ((info != null) && (info.Cue != null))
			{
				return info.Cue.Name;
			}
			
			return string.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
		}

		/// <summary>
		/// Returns 0 when the item or its cue is not loaded.
		/// </summary>
		public int GetIconId(Handle handle)
		{
			PlaybackCueStateInfo info = this.GetInfo(handle) as PlaybackCueStateInfo;
			if ((info != null) && (info.Cue != null))
			{
				return info.Cue.IconId;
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
		/// Cues have no user number here. This returns -1 cast to AcwUserNumber, and
		/// CanSetUserNumber reports false.
		/// </summary>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			
			return (AcwUserNumber)(-1);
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

		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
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

		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			throw new NotSupportedException();
		}

		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Looks the handle up by cue id and returns whatever TryGetValue leaves in the out value.
		/// </summary>
		public Handle GetHandleFromId(int id)
		{
			PlaybackCueHandle handle ;
			HandleMap.TryGetValue(id, out handle);
			return handle;
		}

		/// <summary>
		/// Returns an empty sequence whatever ids are passed.
		/// </summary>
		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
		{
			return Enumerable.Empty<Handle>();
		}

		#endregion

		/// <summary>
		/// Rejects a null or empty source, and a source whose first handle is null. Only the first
		/// handle's playback id is sent, along with every source cue id. A server fault with a user
		/// message is logged and rethrown as ObvolinMenuErrorReportException. Other faults and
		/// communication errors are only logged.
		/// </summary>
		public void CopyPlaybackCues(AcwTransactionToken token, IEnumerable<PlaybackCueHandle> sourceHandles, 
			PlaybackCueHandle destinationHandle, bool insertAfter, float cueNumberHint, bool copyLegends, bool copyTrackedValues)
		{

            if(sourceHandles == null || sourceHandles.FirstOrDefault() == null)
                throw new ArgumentException("At least one source cue must be specified.", "sourceHandles");

            if (destinationHandle == null)
                throw new ArgumentNullException("destinationHandle", "Destination cue handle cannot be null");

			int sourcePlaybackId = sourceHandles.First().PlaybackId;

            var sourceCueIds = sourceHandles.Select(handle => handle.CueId).ToList();

            try
            {
                CueLibrary.CopyPlaybackCues(token, sourcePlaybackId,
                    sourceCueIds, destinationHandle.PlaybackId, destinationHandle.CueId, insertAfter, cueNumberHint, copyLegends, copyTrackedValues, Session.ClientId);
            }
            catch (FaultException<TitanException> exception)
            {
                if (!String.IsNullOrEmpty(exception.Detail.UserMessage))
                {
                    ExceptionManager.LogException(exception, TraceEventType.Information);
                    throw new ObvolinMenuErrorReportException(exception.Detail.UserMessage);
                }

                ExceptionManager.LogException(exception, TraceEventType.Warning);
            }
            catch (CommunicationException exception)
            {
				ExceptionManager.LogException(exception, TraceEventType.Warning);
			}
		}

        /// <summary>
        /// Same flow as CopyPlaybackCues, without the legend and tracked-value flags.
        /// </summary>
        public void MovePlaybackCues(AcwTransactionToken token, IEnumerable<PlaybackCueHandle> sourceHandles,
                PlaybackCueHandle destinationHandle, bool insertAfter, float cueNumberHint)
        {
            if (sourceHandles.FirstOrDefault() == null)
                throw new ArgumentException("At least one source cue must be specified.", "sourceHandles");

            if (destinationHandle == null)
                throw new ArgumentNullException("destinationHandle", "Destination cue handle cannot be null");

			int sourcePlaybackId = sourceHandles.First().PlaybackId;

            var sourceCueIds = sourceHandles.Select(handle => handle.CueId).ToList();
            
            try
			{
				CueLibrary.MovePlaybackCues(token, sourcePlaybackId,
                    sourceCueIds, destinationHandle.PlaybackId, destinationHandle.CueId, insertAfter, cueNumberHint, Session.ClientId);
			}
			catch (FaultException<TitanException> exception)
			{
				if (!String.IsNullOrEmpty(exception.Detail.UserMessage))
				{
					ExceptionManager.LogException(exception, TraceEventType.Information);
					throw new ObvolinMenuErrorReportException(exception.Detail.UserMessage);
				}

				ExceptionManager.LogException(exception, TraceEventType.Warning);
			}
			catch (CommunicationException exception)
			{
				ExceptionManager.LogException(exception, TraceEventType.Warning);
			}
        }

		/// <summary>
		/// Returns null for a null handle. Otherwise it looks the item up by the handle's cue id.
		/// </summary>
		public PlaybackCueStateInfo GetCueInfo(PlaybackCueHandle cueHandle)
		{
			if (cueHandle != null)
			{
				return GetInfoItem(cueHandle.CueId);
			}

			return null;
		}

	    public void SynchroniseHandlesWithTitan(Type handleType)
	    {
	        
	    }

		/// <summary>
		/// Fetches or creates the cue's item and asks the child controller to cache fixture info
		/// for it.
		/// </summary>
		internal void CacheCueFixtureInfo(PlaybackCueHandle cue)
		{
			PlaybackCueStateInfo info = GetCueInfo(cue);
			CueFixtureController.CacheFixtureInfo(info);
		}

		/// <summary>
		/// Returns null when the cue is not cached.
		/// </summary>
		public HashSet<int> GetCueControlIds(int cueId)
		{
			HashSet<int> ids;
			PlaybackCueStateInfo cueInfo;
			if (this.TryGetInfoItem(cueId, out cueInfo) && cueInfo != null)
			{
				ids = this.GetCueControlIds(cueInfo);
			}
			else
			{
				ids = null;
			}
			return ids;
		}

		/// <summary>
		/// Control ids are fetched from the library only once and stored on the item.
		/// UpdateInfoItemMarshalled clears them, so the next call fetches them again. The query
		/// uses the cue's playback id and the item id, and null is returned when no cue is loaded.
		/// </summary>
		public HashSet<int> GetCueControlIds(PlaybackCueStateInfo cueInfo)
		{
            if (cueInfo.Cue != null)
            {
                if (cueInfo.ControlIds == null)
                {
                    cueInfo.ControlIds = CueLibrary.GetCueControlIdsForFixtures(new AcwPlaybackIdPair(cueInfo.Cue.PlaybackId, cueInfo.Id), null);
                }

                return cueInfo.ControlIds;
            }

			return null;
		}

		/// <summary>
		/// Changing a cue handle into another handle type is not supported and always throws.
		/// </summary>
		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
		    throw new NotSupportedException();
		}
	}
}
