/*
 * Runs cue-list playbacks against the live playback service and publishes menu properties for the
 * connection state, the live cue and the next cue. It builds on SteppedPlaybackController: it
 * creates CueListStateInfo items, refreshes the cue properties when the base reports live or next
 * cue changes, and uses the base's ConnectedPlaybackHandle, LivePlayback and Session for commands.
 * Play, Resume and next-step menu actions send requests keyed by playback id, output stream and
 * client id. Move-in-dark progress comes in through a callback event and a server subscription.
 * That subscription uses one filter shared by every playback, and the filter is resubmitted when a
 * session connects.
 */
namespace Weltezo.Titan.Controllers
{
	using System;
	using System.ServiceModel;
	
	
	using Weltezo.Menus;
	using Weltezo.Menus.Property;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Handles.Custom;
	using Weltezo.Titan.Controllers.Info;
	
	using Weltezo.Acw;
	using Weltezo.Acw.Events;
	using Weltezo.Acw.Titan;
	using Weltezo.Acw.Titan.Playbacks.Events;
	using Weltezo.Acw.Titan.Clients;
	using Weltezo.Acw.Titan.Clients.WCF;
	using Weltezo.Acw.Titan.Management;
	using Weltezo.Acw.Titan.Management.Commands;
	
	using Weltezo.General.ExceptionHandling;
	
	/// <summary>
	/// Besides registering as a menu provider, the constructor exposes the instance itself as the
	/// "CueLists.Controller" property.
	/// </summary>
	[MenuProvider("CueLists", DefaultHandle = "playbackHandle")]
	public class CueListController : SteppedPlaybackController {
		
		[MenuProperty("CueListConnected", false)]
		readonly MenuProperty<bool> cueListConnected =
			new MenuProperty<bool>(false);
		
		[MenuProperty("Paused", false)]
		readonly MenuProperty<bool> chasePaused =
			new MenuProperty<bool>(false);
		
		[MenuProperty("ConnectedHandle", false)]
		readonly MenuProperty<Handle> connectedHandle =
			new MenuProperty<Handle>(null);
		
		[MenuProperty("LiveCueHandle", false)]
		readonly MenuProperty<Handle> liveCueHandle =
			new MenuProperty<Handle>(null);
		
		[MenuProperty("LiveCueNumber", false)]
		readonly MenuProperty<float> liveCueNumber =
			new MenuProperty<float>(-1f);
		
		[MenuProperty("NextCueHandle", false)]
		readonly MenuProperty<Handle> nextCueHandle =
			new MenuProperty<Handle>(null);
		
		[MenuProperty("NextCueNumber", false)]
		readonly MenuProperty<float> nextCueNumber =
			new MenuProperty<float>(-1f);
		
		public CueListController(PlaybackController playbackController,
		                         HandleController handleController,
		                         PlaybackCueController cueController)
			: base(playbackController, handleController, cueController) {
			this.RegisterInterfaces();
			this.RefreshProperties();
		}
		
		public override void RegisterInterfaces() {
			this.Provider.RegisterProperty("CueLists.Controller", this);
			this.Provider.RegisterProvider(this);
		}
		
		protected override void RefreshProperties() {
			base.RefreshProperties();
		}
		
		protected override bool PlaybackConnected {
			get {
				return this.cueListConnected.Value;
			}
			set {
				this.cueListConnected.Value = value;
				// Each change of the connected flag also copies the base's current connected
				// handle into the published ConnectedHandle property.
				this.ConnectedHandle = this.ConnectedPlaybackHandle;
			}
		}
		
		protected override bool PlaybackPaused {
			get {
				return this.chasePaused.Value;
			}
			set {
				// The setter does not assign chasePaused; it sends the value through the provider
				// with owner credentials, while the getter reads the local field.
				this.Provider.BeginSetProperty(
					"CueLists.Paused", value,
					MenuPropertyAuthorCredentials.Owner);
			}
		}
		
		public Handle ConnectedHandle {
			get {
				return this.connectedHandle.Value;
			}
			set {
				this.connectedHandle.Value = value;
			}
		}
		
		public Handle LiveCueHandle {
			get {
				return this.liveCueHandle.Value;
			}
			set {
				this.liveCueHandle.Value = value;
			}
		}
		
		public float LiveCueNumber {
			get {
				return this.liveCueNumber.Value;
			}
			set {
				this.liveCueNumber.Value = value;
			}
		}
		
		public Handle NextCueHandle {
			get {
				return this.nextCueHandle.Value;
			}
			set {
				this.nextCueHandle.Value = value;
			}
		}
		
		public float NextCueNumber {
			get {
				return this.nextCueNumber.Value;
			}
			set {
				this.nextCueNumber.Value = value;
			}
		}
		
		protected override void InitaliseCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
		{
			// DisposeCallbackInterface removes this same handler, so the two calls should be
			// paired on each callback interface.
			callbackInterface.MoveInDarkFired += new EventHandler<MoveInDarkFiredEventArgs>(OnMoveInDarkFired);
		}

		protected override void DisposeCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
		{
			callbackInterface.MoveInDarkFired -= new EventHandler<MoveInDarkFiredEventArgs>(OnMoveInDarkFired);
		}
		
		#region Info
		
		public CueListStateInfo ConnectedCueListInfo {
			get {
				return this.ConnectedPlaybackInfo as CueListStateInfo;
			}
		}
		
		public CueListStateInfo GetCueListInfo(CueListHandle listHandle) {
			if(listHandle != null) {
				// A null handle yields null instead of a lookup, so callers such as
				// DecrementNextStep need no separate null check.
				return this.GetInfoItem(listHandle.PlaybackId) as CueListStateInfo;
			} else {
				return null;
			}
		}
		
		public CueListStateInfo GetInfo(int playbackId) {
			return this.GetInfoItem(playbackId) as CueListStateInfo;
		}
		
		/// <summary>
		/// All info items are built as CueListStateInfo, which is what lets the casts in
		/// FillInSpecificInfo and GetInfo succeed.
		/// </summary>
		protected override StateInfo CreateInfoItem() {
			return new CueListStateInfo();
		}
		
		protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id) {
			CueListStateInfo listInfo = (CueListStateInfo)playbackInfo;
			
			// CueListInfo becomes null when PlaybackInfo is not a PlaybackCueListInformation.
			listInfo.CueListInfo = listInfo.PlaybackInfo as PlaybackCueListInformation;
		}
		
		public override string XmlNodeName {
			get {
				return "cueListController";
			}
		}
		
		#endregion
		
		#region Live Cues
		
		protected override void OnLiveCueChanged() {
			// The base update runs first, so LiveCue already holds the new value when the number
			// property and handle are refreshed.
			base.OnLiveCueChanged();
			this.SetCueNumberProperty("CueLists.LiveCueNumber", this.LiveCue);
			
			if(this.ConnectedPlaybackHandle != null) {
				// The cue handle is looked up by connected playback id and cue number; with
				// nothing connected it is cleared.
				this.LiveCueHandle =
					this.playbackController.CueController.GetHandle(
						this.ConnectedPlaybackHandle.PlaybackId,
						this.LiveCue);
			} else {
				this.LiveCueHandle = null;
			}
		}
		
		protected override void OnNextCueChanged() {
			base.OnNextCueChanged();
			this.SetCueNumberProperty("CueLists.NextCueNumber", this.NextCue);
			
			if(this.ConnectedPlaybackHandle != null) {
				this.NextCueHandle =
					this.playbackController.CueController.GetHandle(
						this.ConnectedPlaybackHandle.PlaybackId,
						this.NextCue);
			} else {
				this.NextCueHandle = null;
			}
		}
		
		#endregion
		
		#region Operations
		
		[MenuAction("Play", typeof(ItemHandleHandler), null, true)]
		public override void PlayPlayback(Handle handle) {
			// Play is PlayWithTime with a time argument of -1.
			this.PlayPlaybackWithTime(handle, -1);
		}
		
		[MenuAction("PlayWithTime", typeof(ItemHandleFloatHandler))]
		public void PlayPlaybackWithTime(Handle handle, float time) {
			CueListHandle listHandle = handle as CueListHandle;
			
			if(listHandle != null) {
				// For an inactive list the PlaybackActivated event is raised before Play is sent,
				// so listeners see the activation first.
				if(!listHandle.Active) {
					this.OnActivatePlayback(handle);
				}
				Weltezo.Titan.Controllers.Info.CueListStateInfo info = GetCueListInfo(listHandle);
				// Nothing is sent and CueListGo is not raised when no state info exists for the
				// list.
				if(info != null) {
					this.LivePlayback.Play(listHandle.PlaybackId, time, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
					this.OnCueListGo(handle);
				}
			}
		}
		
		[MenuAction("Resume", typeof(ItemHandleFloatHandler))]
		public void Resume(Handle handle, float time) {
			CueListHandle listHandle = handle as CueListHandle;
			if(listHandle != null) {
				// Unlike PlayPlaybackWithTime, this raises no activation or CueListGo event and
				// does not check for state info.
				this.LivePlayback.Play(listHandle.PlaybackId, time, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
			}
		}

		public event EventHandler<HandleEventArgs> CueListGo;
		
		private void OnCueListGo(Handle handle) {
			if(this.CueListGo != null) {
				this.CueListGo(this, new HandleEventArgs(handle));
			}
		}
		
		public event EventHandler<HandleEventArgs> PlaybackActivated;
		
		private void OnActivatePlayback(Handle handle) {
			if(this.PlaybackActivated != null) {
				this.PlaybackActivated(this, new HandleEventArgs(handle));
			}
		}
		
		
		[MenuAction("AdvanceNextStep", typeof(ItemHandleHandler))]
		public void AdvanceNextStep(Handle handle)
		{
			CueListHandle dataHandle = handle as CueListHandle;
			if(dataHandle != null) {
				CueListStateInfo dataInfo = this.GetCueListInfo(dataHandle);
				
				if(dataInfo != null) {
					// The next cue number is located in the list's cue order and moved one place
					// forward. With Cues [1, 2, 5] and next cue 2, the index is 1 and cue 5
					// becomes next. With next cue 5, or a number not in the list, nothing is sent.
					int currentCueNumber = dataInfo.LivePlaybackInfo.NextCue;
					int currentCueIndex = dataInfo.PlaybackInfo.Cues.IndexOf(currentCueNumber);
					if(currentCueIndex >= 0) {
						int nextCueIndex = currentCueIndex + 1;
						if(nextCueIndex < dataInfo.PlaybackInfo.Cues.Count) {
							this.LivePlayback.SetNextCue( dataHandle.PlaybackId,
							                             dataInfo.PlaybackInfo.Cues[nextCueIndex],
							                             playbackController.Programmers.ABOutputStream,
							                             this.Session.ClientId);
						}
					}
				}
			}
		}
		
		[MenuAction("DecrementNextStep", typeof(ItemHandleHandler))]
		public void DecrementNextStep(Handle handle)
		{
			CueListHandle dataHandle = handle as CueListHandle;
			CueListStateInfo dataInfo = this.GetCueListInfo(dataHandle);
			
			if(dataInfo != null) {
				int currentCueNumber = dataInfo.LivePlaybackInfo.NextCue;
				int currentCueIndex = dataInfo.PlaybackInfo.Cues.IndexOf(currentCueNumber);
				if(currentCueIndex >= 0) {
					// Moves one place back. With Cues [1, 2, 5] and next cue 2, cue 1 becomes
					// next; at the first cue nothing is sent.
					int nextCueIndex = currentCueIndex - 1;
					if((nextCueIndex >= 0) &&
					   (nextCueIndex < dataInfo.PlaybackInfo.Cues.Count)) {
						this.LivePlayback.SetNextCue(dataHandle.PlaybackId,
						                             dataInfo.PlaybackInfo.Cues[nextCueIndex],
						                             playbackController.Programmers.ABOutputStream,
						                             this.Session.ClientId);
					}
				}
			}
		}
		
		[MenuAction("IncrementWheelParameter", typeof(IntHandler))]
		public void IncrementWheelParameter(int wheelIndex)
		{
			// Only wheel 0 is mapped; other indices are ignored. Turning it steps the next cue of
			// the connected playback.
			switch(wheelIndex){
				case 0: {
						this.AdvanceNextStep(this.ConnectedPlaybackHandle);
						break;
					}
				
			}
		}
		
		[MenuAction("DecrementWheelParameter", typeof(IntHandler))]
		public void DecrementWheelParameter(int wheelIndex)
		{
			switch(wheelIndex)
			{
				case 0: {
						this.DecrementNextStep(this.ConnectedPlaybackHandle);
						break;
					}
			}
		}
        #endregion

		#region Clients Events

		public void OnMoveInDarkFired(object sender, MoveInDarkFiredEventArgs e)
		{
			AcwEventDataCollection<LivePlayBackCueInformation> eventDataCollection =  e.MoveInDarkInfo;

			if (eventDataCollection == null || eventDataCollection.Items == null) {
				// nothing to do
				return;
			}
			
			try {
				
				foreach(var info in eventDataCollection.Items)
				{
					// Each item's key, cast to string, is passed to LiveUpdate together with
					// ProcessMoveInDarkProgress and the item's value as its argument.
					LiveUpdate((string)info.Key, new Action<LivePlayBackCueInformation>(ProcessMoveInDarkProgress), new object[]{info.Value} );
				}
			
			} catch (Exception exception) {
				ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
			}
		}

		private void ProcessMoveInDarkProgress(LivePlayBackCueInformation info)
		{
			try
			{
                StateInfo item;
                // Updates are applied only to playbacks that already have a stepped state info;
                // unknown ids are ignored.
                if (this.TryGetInfoItem(info.PlaybackId, out item) && item is SteppedPlaybackStateInfo)
                {
					SteppedPlaybackStateInfo listinfo = item as SteppedPlaybackStateInfo;
				
					listinfo.OnLiveCueUpdated(info);
			    }
			}
			catch (Exception exception) {
				ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
			}
		}
		
		#endregion
		
		#region Callbacks & Events

		/// <summary>
		/// One filter holds the ids of all registered playbacks and is passed whole to each
		/// Subscribe call.
		/// </summary>
		private PlaybackCueMoveInDarkEventFilter cueEventFilter = new PlaybackCueMoveInDarkEventFilter();

		public void RegisterMoveInDarkNotification(PlaybackHandle handle)
		{
			
			try{
				// A null handle throws a NullReferenceException here, which is caught and logged
				// below.
				cueEventFilter.Subscribe(handle.TitanId);
				TitanPlaybackEvents.Subscribe(PlaybackEvents.PlaybackCueMoveInDark, cueEventFilter, this.Session.ClientId.ClientId);
				}	
					catch (CommunicationException exception)	{
						// Exception logged, handle exception 
						ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
					}	
						catch (NullReferenceException exception)	{
							// Exception logged, handle exception 
							ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
							}
		 	 
		}

        public void DeRegisterMoveInDarkNotification(PlaybackHandle handle)
        {

            try
            {
                // After the id is removed, the updated filter is passed to Subscribe again.
                cueEventFilter.Unsubscribe(handle.TitanId);
				TitanPlaybackEvents.Subscribe(PlaybackEvents.PlaybackCueMoveInDark, cueEventFilter, this.Session.ClientId.ClientId);
            }
            catch (CommunicationException exception)
            {
                // Exception logged, handle exception 
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
            catch (NullReferenceException exception)
            {
                // Exception logged, handle exception 
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }

        }

		protected override void onSessionConnected(IPlaybackEvents playbackevents)
		{
			try {
				// If the base throws a CommunicationException, the subscription below is skipped
				// and the exception is only logged.
				base.onSessionConnected(playbackevents);

				// Subscribing the shared filter on each new session carries over the ids
				// registered earlier.
				playbackevents.Subscribe(PlaybackEvents.PlaybackCueMoveInDark, cueEventFilter, Session.ClientId.ClientId);
			} catch(CommunicationException exception) {
				// Exception logged, handle exception 
				ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
			}
		}

		#endregion
	}
}
