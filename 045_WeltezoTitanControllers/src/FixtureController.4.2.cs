/*
 * Connects a fixture controller to a Titan session and forwards fixture operations to the Titan
 * fixtures client. When the session connects, the controller obtains client adaptors for fixtures,
 * fixture event notifications and programmers, and each adaptor property setter moves the callback
 * handlers from the old adaptor to the new one. On disconnect it clears video streams and drops
 * the adaptors. Fixture personality and model lists are cached lazily and invalidated by Reset,
 * rescans, contamination and deletion. Contamination callbacks are passed through BeginInvoke to
 * ProcessFixtureContamination, which either removes a fixture's handle and info or invalidates its
 * controls. Delete, Copy and Move keep handles and Titan in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities.Threading;

namespace Weltezo.Titan.Controllers
{
	public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
	{
		#region Miscelaneous Actions

		/// <summary>
		/// Handles that are not FixtureHandle are ignored. Passing false cancels the swop for this
		/// one fixture on the AB output stream, and the held handle is released afterwards.
		/// </summary>
		[MenuAction("ClearSwopFixture", typeof(ItemHandleHandler))]
		public void ClearSwopFixture(Handle handle)
		{
			FixtureHandle fixtureHandle = handle as FixtureHandle;

			if( fixtureHandle != null )
			{
				// Cancel the swopped state
				TitanFixtures.SwopFixture(new List<int>() { fixtureHandle.FixtureId }, false, Session.ClientId, Programmers.ABOutputStream);

				// Clean up handle if required
				handleController.ReleaseHeldHandle(handle);
			}
		}

		/// <summary>
		/// Toggles a latched level from the fixture's current intensity. The level starts at 1.0
		/// and drops to 0.0 when intensity is above zero, so intensity 0.4 sends 0.0 and intensity
		/// 0 sends 1.0. It is sent as a preset level to every current programmer id.
		/// </summary>
		[MenuAction("LatchLevel", typeof(ItemHandleHandler))]
		public void LatchLevel(Handle handle)
		{
			FixtureHandle fixtureHandle = handle as FixtureHandle;

			if( fixtureHandle != null )
			{
				FixtureLevel fixtureLevel = new FixtureLevel(fixtureHandle.FixtureId, 1.0f ) ;
				if( fixtureHandle.Info.FixtureInfo.Intensity > 0.0f) 
					fixtureLevel.Level = 0.0f ;
				fixtureLevel.Programmer = false ;

				TitanFixtures.SetPresetLevel(Programmers.CurrentProgrammerIds, new List<FixtureLevel>() { fixtureLevel }, Session.ClientId);
			}
		}

		/// <summary>
		/// Makes no Titan call; it only raises LimitChanged, and the null check avoids an exception
		/// when nothing is subscribed.
		/// </summary>
		[MenuAction( "SetLimit", typeof( FloatHandler ) )]
		public void SetLimit(float limit)
		{
			if( LimitChanged != null )
				LimitChanged(this, new Titan.Controllers.Handles.EventArgs<float>(limit));
		}

		public event EventHandler<EventArgs<float>> LimitChanged;

		/// <summary>
		/// Wraps the single fixture id in a list for the list-based helper; controlId and
		/// upperLimit pass through unchanged.
		/// </summary>
		[MenuAction( "SetLimitToCurrent", "Set Attribute Limit to Current Value")]
		public void SetLimitToCurrent( int fixtureId, int controlId, bool upperLimit )
		{
			SetFixtureControlLimitToCurrent( new List<int>() { fixtureId }, controlId, upperLimit ) ;
		}

		[MenuAction( "RemoveLimit", "Remove Attribute Limit")]
		public void RemoveLimit( int fixtureId, int controlId, bool upperLimit )
		{
			RemoveFixtureControlLimit( new List<int>() { fixtureId }, controlId, upperLimit ) ;
		}

		#endregion

		#region Titan integration

		public ITitanSession Session
		{
			get { return session; }
			// The handlers are detached from the old session before the swap so a replaced session
			// can no longer call back. There is no equality check, so assigning the same session
			// detaches and reattaches once. The value, including null, is then pushed to every
			// child controller that implements ITitanController.
			set
			{
				if( session != null )
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}

				session = value;

				if( session != null )
				{
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}

				foreach( Controller controller in childControllers )
				{
					if( controller is ITitanController )
					{
						((ITitanController)controller).Session = value;
					}
				}
			}
		}

		public TitanClientAdaptor<IFixtures, IFixturesStatusEvents> TitanFixturesClient
		{
			get { return titanFixturesClient; }
			set
			{
				// Reassigning the same adaptor does nothing; otherwise both callback handlers move
				// from the old adaptor to the new one, and a null value just detaches them.
				if( titanFixturesClient != value )
				{
					if( titanFixturesClient != null )
					{
						titanFixturesClient.CallbackEvents.MacroFinished -= MacroFinished;
						titanFixturesClient.CallbackEvents.FixtureContamination -= OnFixtureContamination;
					}

					titanFixturesClient = value;

					if( titanFixturesClient != null )
					{
						titanFixturesClient.CallbackEvents.MacroFinished += MacroFinished;
						titanFixturesClient.CallbackEvents.FixtureContamination += OnFixtureContamination;
					}
				}
			}
		}

		/// <summary>
		/// Null before the session connects and after it disconnects, because the adaptor is
		/// cleared then.
		/// </summary>
		public virtual IFixtures TitanFixtures
		{
			get
			{
				if( TitanFixturesClient != null )
				{
					return TitanFixturesClient.Client;
				}
				return null;
			}
		}

		protected TitanClientAdaptor<IFixtureEvents,INotifyFixtureEventsEvents> FixturesEventsClient
		{
			get { return titanFixturesEventsClient; }
			set
			{
				// Same pattern as the fixtures client, but for seven notification callbacks, each
				// detached from the old adaptor and attached to the new one.
				if( titanFixturesEventsClient != value )
				{
					if( titanFixturesEventsClient != null )
					{
						titanFixturesEventsClient.CallbackEvents.ControlChanged -= OnControlChanged;
						titanFixturesEventsClient.CallbackEvents.ControlTimesChanged -= OnControlTimesChanged;
						titanFixturesEventsClient.CallbackEvents.ControlFunctionsChanged -= OnControlFunctionsChanged;
						titanFixturesEventsClient.CallbackEvents.EditorStateChanged -= OnEditorStateChanged;
						titanFixturesEventsClient.CallbackEvents.FixtureChanged -= OnFixtureChanged;
						titanFixturesEventsClient.CallbackEvents.GroupChanged -= OnGroupChanged;
						titanFixturesEventsClient.CallbackEvents.SwatchChanged -= OnSwatchChanged;
					}

					titanFixturesEventsClient = value;

					if( titanFixturesEventsClient != null )
					{
						titanFixturesEventsClient.CallbackEvents.ControlChanged += OnControlChanged;
						titanFixturesEventsClient.CallbackEvents.ControlTimesChanged += OnControlTimesChanged;
						titanFixturesEventsClient.CallbackEvents.ControlFunctionsChanged += OnControlFunctionsChanged;
						titanFixturesEventsClient.CallbackEvents.EditorStateChanged += OnEditorStateChanged;
						titanFixturesEventsClient.CallbackEvents.FixtureChanged += OnFixtureChanged;
						titanFixturesEventsClient.CallbackEvents.GroupChanged += OnGroupChanged;
						titanFixturesEventsClient.CallbackEvents.SwatchChanged += OnSwatchChanged;
					}
				}
			}
		}

		public IFixtureEvents FixtureNotifications
		{
			get
			{
				if( FixturesEventsClient != null )
				{
					return FixturesEventsClient.Client;
				}
				return null;
			}
		}

		protected TitanClientAdaptor<IActiveFixtureVideo, IActiveFixtureVideoSinkEvents> ActiveFixtureVideoClient
		{
			get { return titanActiveFixtureVideoClient; }
			set
			{
				if( titanActiveFixtureVideoClient != value )
				{
					if( titanActiveFixtureVideoClient != null )
					{
						titanActiveFixtureVideoClient.CallbackEvents.NewFrame -= ActiveFixtureVideoEvents_OnNewFrame;
					}

					titanActiveFixtureVideoClient = value;

					if( titanActiveFixtureVideoClient != null )
					{
						titanActiveFixtureVideoClient.CallbackEvents.NewFrame += ActiveFixtureVideoEvents_OnNewFrame;
					}
				}
			}
		}

		public virtual IActiveFixtureVideo ActiveFixtureVideo
		{
			get
			{
				if( ActiveFixtureVideoClient != null )
				{
					return ActiveFixtureVideoClient.Client;
				}
				return null;
			}
		}

		protected virtual IProgrammer TitanProgrammers
		{
			get
			{
				if( titanProgrammersClient != null )
				{
					return titanProgrammersClient.Client;
				}
				return null;

			}
		}

		/// <summary>
		/// In each GetClient call, the first delegate runs when the client connects and the second
		/// when it disconnects, as the inline comments mark. Registration and subscriptions use
		/// Session.ClientId.ClientId.
		/// </summary>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			TitanFixturesClient = Session.GetClient<IFixtures, IFixturesStatusEvents>(
				c => c.RegisterFixtureNotification(Session.ClientId.ClientId),	//Connect
				c => c.UnRegisterFixtureNotification(Session.ClientId.ClientId) //Disconnect
			);

			FixturesEventsClient = Session.GetClient<IFixtureEvents, INotifyFixtureEventsEvents>( 
				c =>
				{
					//Setup Event Filters
					c.EventFrequency = this.EventFrequency;

					// The editor-state filter takes the programmer ids current at subscription
					// time, so a reconnect picks up whichever programmers are then current.
					editorStateChangedFilter.Programmer = Programmers.CurrentProgrammerIds;
					c.Subscribe((FixtureEvents.EditorState), editorStateChangedFilter, Session.ClientId.ClientId);
					c.Subscribe((FixtureEvents.Fixture), fixtureChangedFilter, Session.ClientId.ClientId);

					// One filter serves three event kinds. Holding controlsChangedFilterLock keeps
					// any other holder of that lock from changing it partway through the three
					// subscriptions.
					lock (controlsChangedFilterLock)
					{
						c.Subscribe((FixtureEvents.Control), controlsChangedFilter, Session.ClientId.ClientId);
						c.Subscribe((FixtureEvents.ControlTimes), controlsChangedFilter, Session.ClientId.ClientId);
						c.Subscribe((FixtureEvents.ControlFunctions), controlsChangedFilter, Session.ClientId.ClientId);
					}

					c.Subscribe((FixtureEvents.Group), groupChangedFilter, Session.ClientId.ClientId);
					c.Subscribe((FixtureEvents.Swatch), swatchChangedFilter, Session.ClientId.ClientId);

				},

				c =>
				{
					// Pending deferred background fixture subscriptions are abandoned before every
					// subscription for this client id is removed.
					BackgroundSubscribeFixtures.AbandonDefered();
	
					c.UnSubscribeAll(Session.ClientId.ClientId);
				}
			);


			// The programmers client is requested without connect or disconnect delegates.
			titanProgrammersClient = Session.GetClient<IProgrammer>();
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Video streams are cleared first. Setting each adaptor property to null then detaches
			// its callback handlers, while the programmers field is nulled directly because it has
			// no handlers.
			ClearAllVideoStreams();

			TitanFixturesClient = null;
			FixturesEventsClient = null;
			ActiveFixtureVideoClient = null;
			titanProgrammersClient = null;
		}

		/// <summary>
		/// Copied into the events client only during the connect delegate, so a change takes effect
		/// on the next connect.
		/// </summary>
		public int EventFrequency { get; set; }

		#endregion

		#region Titan Connections

		[MenuAction( "RescanFixtureLibrary", "Rescan Personality Library")]
		public void RescanFixtureLibrary()
		{
			try
			{
				// Drops the cached personality list first, so the next AllFixturePersonalities
				// read fetches it again. Communication failures are logged, not rethrown.
				RefreshFixturePersonalityList();
				TitanFixtures.RescanFixtureLibrary();

			}
			catch( CommunicationException exception )
			{
				ExceptionManager.LogException(exception);
			}
		}

		[MenuAction( "VerifyShow")]
		public bool VerifyShow()
		{
			// Returns false both when verification fails and when the call fails with a
			// CommunicationException, which is only logged.
			try
			{
				return TitanFixtures.Verify();

			}
			catch( CommunicationException exception )
			{
				ExceptionManager.LogException(exception);
			}

			return false;
		}

		private void ActiveFixtureVideoEvents_OnNewFrame( object sender, NewFrameEventArgs e )
		{

		}

		#endregion

		/// <summary>
		/// Lock object used only by Dispose.
		/// </summary>
		object disposeLock = new object();

		/// <summary>
		/// Explicitly dispose.
		/// </summary>
		public void Dispose()
		{
			Monitor.TryEnter( disposeLock, 1000 );
			try
			{
				// Drops references to playbacks, programmers, handle maps and the global handle,
				// and disposes the patch controller when one exists; base disposal runs after the
				// lock section.
				Playbacks = null;
				Programmers = null;

				TitanIdToHandleMap = null;
				TitanIdToDummyHandleMap = null;
				GlobalFixtureHandle = null;

				if( patchController != null )
					patchController.Dispose();
			}
			finally
			{
				Monitor.Exit( disposeLock );
			}
			base.Dispose();
		}

		public override void Reset()
		{
			// Base reset runs first, then caches are cleared, both handle maps are emptied and a
			// fresh conflict list is created. Personality and model caches are invalidated so they
			// reload lazily, and deferred subscriptions are abandoned.
			base.Reset();

			ClearControlInfoCache();
			TitanIdToHandleMap.Clear();
			TitanIdToDummyHandleMap.Clear();
			GlobalFixtureHandle = null;
			ConflictingHandles = new HandleReferenceList();
			RefreshProperties();

			ClearFixtureModelsCache();
			patchController.Reset();

			RefreshFixturePersonalityList();
			BackgroundSubscribeFixtures.AbandonDefered();
		}

		public override void InitialiseShow()
		{
			// The handle maps are refreshed and the global handle dropped before base
			// initialisation, then handles are synchronised with Titan, passing null.
			TitanIdToHandleMap.Refresh();
			TitanIdToDummyHandleMap.Refresh();
			GlobalFixtureHandle = null;

			base.InitialiseShow();
			SynchroniseHandlesWithTitan(null);
		}

		#region Macros

		public void MacroError()
		{
			ExceptionManager.Manager.RecordException( new ObvolinMenuErrorReportException( "There was an error executing the macro"), TraceEventType.Warning);
		}

		public void MacroFinished(object sender, EventArgs e )
		{
			// Moves the work to the thread pool so the Titan callback returns at once.
			ThreadPool.QueueUserWorkItem( OnMacroFinished );
		}

		public void OnMacroFinished( object state )
		{
			// Every exception is caught and logged, since an unhandled exception on a thread-pool
			// thread would end the process.
			try
			{
				Provider.FireEvent( "Fixtures.Macros.MacroFinished", new ActionParameter[] { } );
			}
			catch( Exception exception )
			{
				ExceptionManager.LogException( exception );
			}
		}

		#endregion

		public event EventHandler<FixtureContaminatedEventArgs> FixtureContaminated;

		public void OnFixtureContamination( object sender, FixtureContaminationEventArgs e )
		{
			// The id is copied to a local so the closure captures an int, not the event args. The
			// model cache is cleared at once on the callback thread, and the rest is deferred
			// through BeginInvoke.
			int fixtureId = e.NFixtureId;

			ClearFixtureModelsCache();

			BeginInvoke( new Action(() => ProcessFixtureContamination( fixtureId ) ) );
		}

		/// <summary>
		/// Known fixture that Titan reports as No: its handle is released and its info removed
		/// under the handle-map lock. Known fixture with any other answer: controls are marked
		/// invalidated, an async update is started and FixtureContaminated is raised. Unknown
		/// fixture reported as Yes: info is fetched and a handle is created for it.
		/// </summary>
		private void ProcessFixtureContamination( int fixtureId )
		{
			ClearControlInfoCache();

			StateInfo stateInfo = null ;
			if( TryGetInfoItem(fixtureId, out stateInfo) && stateInfo is FixtureStateInfo )
			{
				if( TitanFixtures.DoesFixtureExist(fixtureId) == FixtureExists.No )
				{
					lock( TitanIdToHandleMap )
					{
						FixtureHandle fixtureHandle = null;
						// The out value stays null when no handle is mapped for this id.
						TitanIdToHandleMap.TryGetValue(fixtureId, out fixtureHandle);

						ReleaseFixtureHandle(fixtureHandle);
						
						RemoveInfoItem(fixtureId);
					}
				}
				else
				{
					((FixtureStateInfo)stateInfo).ControlsInvalidated = true;
					UpdateInfoItemAsync(fixtureId);

					if( FixtureContaminated != null )
					{
						var eventArgs = new FixtureContaminatedEventArgs();
						eventArgs.FixtureId = fixtureId;
						FixtureContaminated( this, eventArgs );
					}
				}
			}
			else if( TitanFixtures.DoesFixtureExist(fixtureId) == FixtureExists.Yes )
			{
				// GetFixtureHandle is called only when both the state info and its FixtureInfo are
				// non-null.
				FixtureStateInfo fixtureInfo = GetInfoItem( fixtureId ,GetInfoOptions.IgnoreForceAsyncUpdate) as FixtureStateInfo;

				if( fixtureInfo != null && fixtureInfo.FixtureInfo != null )
				{
					GetFixtureHandle(fixtureId);
				}
			}
		}

		
		/// <summary>
		/// Null means the cached personality list must be refetched.
		/// </summary>
		List<AcwFixturePersonalityInformation> allFixturePersonalities = null;
		public ICollection<FixtureInformation> GetAllFixtures()
		{
			return TitanFixtures.Fixtures;
		}

		public void RefreshFixturePersonalityList()
		{
			allFixturePersonalities = null;
		}

		public List<AcwFixturePersonalityInformation> AllFixturePersonalities
		{
			get
			{
				// An empty list counts as stale too, so an empty result from Titan is fetched
				// again on every read. A fetched list is sorted with personalitycomparer.
				if( allFixturePersonalities == null || allFixturePersonalities.Count == 0 )
				{
					allFixturePersonalities = TitanFixtures.GetAllFixtureTypes();
					allFixturePersonalities.Sort(personalitycomparer);
				}

				return allFixturePersonalities;
			}
		}

		public void ClearFixtureModelsCache()
		{
			fixtureModels = null;
		}

		public Dictionary<int, AcwFixtureModelInformation> FixtureModels
		{
			get
			{
				if( fixtureModels == null )
				{
					try
					{
						// Models named "Pixel Mapper Layer" are excluded, and the rest are keyed
						// by ModelId. Only CommunicationException is caught, so a duplicate
						// ModelId, which makes ToDictionary throw ArgumentException, propagates to
						// the caller.
						fixtureModels = (from type in TitanFixtures.FixtureModels
						                 where type.Model != "Pixel Mapper Layer"
						                 select type).ToDictionary(typeInfo => typeInfo.ModelId);
					}
					catch( CommunicationException exception )
					{
						ExceptionManager.LogException(exception);
						// The cache stays null after a communication failure, so the property
						// returns null and the next read tries again.
						fixtureModels = null;
					}
				}
				return fixtureModels;
			}
		}

		/// <summary>
		/// Gets information about a fixture type by type ID.
		/// </summary>
		/// <remarks>This call is NOT cached.</remarks>
		/// <param name="fixtureModelId">The ID of the fixture type to get information on.</param>
		/// <returns>The fixture type information.</returns>
		public AcwFixtureModelInformation GetFixtureModel( int fixtureModelId )
		{
			try
			{
				return TitanFixtures.GetFixtureModelInfo( fixtureModelId );
			}
			catch( CommunicationException exception )
			{
				ExceptionManager.LogException(exception);
			}
			return null;
		}


		/// <summary>
		/// Returns an empty string both when there is no fixtures client and when the call fails.
		/// </summary>
		public string GetFixtureControlName( int controlId )
		{
			try
			{
				if( TitanFixtures != null )
				{
					return TitanFixtures.GetFixtureControlName( controlId );
				}
			}
			catch( CommunicationException exception )
			{
				ExceptionManager.LogException(exception);
			}
			return string.Empty;
		}

		public string GetDescription( Handle handle, bool shortDescription )
		{
			// The direct cast throws InvalidCastException for a handle that is not a
			// FixtureHandle. When no state info is found, the description falls back to "Fixture".
			FixtureHandle fixture = (FixtureHandle)handle;

			FixtureStateInfo fixtureInfo = GetFixtureInfo( fixture.FixtureId );

			return fixtureInfo != null ? fixtureInfo.GetDisplayLegend(shortDescription) : "Fixture";
		}

		public void Delete( AcwTransactionToken token, Handle handle )
		{
			// Deletion order is: cell handles, then the fixture's own handle, then the
			// FixtureDeleted event, then the Titan fixture. Each stage has its own try, so a
			// failure in one stage still lets the later stages run.
			ClearFixtureModelsCache();

			FixtureHandle fixture = (FixtureHandle)handle;
			FixtureStateInfo fixtureInfo = fixture.Info;

			if( fixtureInfo != null && fixtureInfo.FixtureInfo.Cells.Count > 0 )
			{
				try
				{
					// For each cell, FixtureDeleted is raised before its handle is released. An
					// exception here stops the remaining cells but not the stages below.
					foreach( FixtureHandle cellHandle in GetFixtureHandles( fixtureInfo.FixtureInfo.Cells.Keys ) )
					{
						if( FixtureDeleted != null )
						{
							FixtureDeleted(this, new FixtureHandleEventArgs(cellHandle));
						}
						handleController.ReleaseHandle(token, cellHandle);
					}
				}
				catch( Exception exception )
				{
					ExceptionManager.LogException(exception);
				}
			}

			// Remove the model
			try
			{
				handleController.ReleaseHandle( token, fixture );

			}
			catch( Exception exception )
			{
				ExceptionManager.LogException(exception);
			}

			try
			{
				if( FixtureDeleted != null )
				{
					FixtureDeleted(this, new FixtureHandleEventArgs(fixture));
				}
			}
			catch( Exception exception )
			{
				ExceptionManager.LogException(exception);
			}

			try
			{
				// The Titan delete is attempted only when the fixture still exists there, and only
				// FaultException is caught.
				if( TitanFixtures.DoesFixtureExist( fixture.FixtureId ) == FixtureExists.Yes )
				{
					TitanFixtures.DeleteFixture( token, fixture.FixtureId );
				}
			}
			catch( FaultException exception )
			{
				ExceptionManager.LogException(exception);
			}
		}

		public void Copy( AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend )
		{
			// A source handle that is not a FixtureHandle makes Copy do nothing.
			FixtureHandle src = srcHandle as FixtureHandle;				
			if( src != null )	//if source model handle is present
			{
				try
				{
					// Titan creates the copy and returns the new fixture id. The destination
					// handle is built and claimed under the handle-map lock, then takes the
					// source's properties.
					int fixtureId = TitanFixtures.CopyFixture( token, src.FixtureId, copyLegend );
					lock( TitanIdToHandleMap )
					{
						FixtureHandle dest = new FixtureHandle(destGroup, destPage, destIndex, fixtureId);
						handleController.ClaimHandle(token, dest );

						dest.CopyProperties(src as FixtureHandle);
					}
				}
				catch( FaultException<TitanException> e )
				{
					// Titan faults are rethrown as menu error reports with the original fault as
					// inner exception.
					throw new ObvolinMenuErrorReportException("Unable to copy Fixture.", e);
				}
			}
		}
		
		//Default behaviour is to move the handle
		public void Move( AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired )
		{
			// The handle is moved first, and FixtureMoved is raised afterwards with the same
			// handle. The cast runs only when there are subscribers, and then throws for a handle
			// that is not a FixtureHandle.
			handleController.MoveHandle( token, srcHandle, destGroup, destPage, destIndex, swapIfRequired );

			if( FixtureMoved != null )
			{
				FixtureMoved(this, new FixtureHandleEventArgs((FixtureHandle)srcHandle));
			}
		}
	}
}
