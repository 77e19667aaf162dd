using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Ai.Events;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Media;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Media {
	#region TitanSurfaceController
	[MenuProvider("TitanSurfaces")]
	public class TitanSurfaceController
		: InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IDistributedMenuProperties {
		#region Constants
		/// <summary>
		/// The group in which surface layer handles are claimed.
		/// </summary>
		public const string SurfaceLayersGroupName = "SynergyFixtures";
		public const string TitanSurfaceHandleGroupName = "TitanSurfaces";
		#endregion

		#region Consructor

		public TitanSurfaceController( DistributedPropertiesController distributedProperties, FixtureController fixtureController, HandleController handleController )
			: base( true ) {
			// Registration runs first, so the controller property and the menu provider exist
			// before the other controllers are linked.
			RegisterInterfaces();

			distributedProperties.RegisterDistributedPropertiesClient( this );

			this.Fixtures = fixtureController;
			// The fixture controller keeps a back-reference to this controller.
			this.Fixtures.TitanSurfaces = this;

			this.Handles = handleController;
			// Handle actions such as delete, move and legend changes on TitanSurfaceHandle are
			// routed to this controller.
			this.Handles.RegisterHandleActionsController( typeof( TitanSurfaceHandle ), this );

			this.TitanIdToHandleMap = new TitanToHandleMap<TitanSurfaceHandle>( handleController );
		}
		#endregion Consructor

		#region Controller Methods

		public override void RegisterInterfaces( ) {
			Provider.RegisterProperty( "TitanSurfaces.Controller", this );
			Provider.RegisterProvider( this );
		}

		public ActionProvider GetActionProvider( ) => this.Provider;

		#endregion

		#region Private Variables

		private FixtureController Fixtures { get; set; }
		private HandleController Handles { get; set; }
		private MediaController Media { get; set; }
		#endregion

		#region Titan Session

		/// <summary>
		/// Titan Session
		/// </summary>
		private ITitanSession session;

		[MenuProperty( "SurfaceAssignmentInProgress", false )]
		readonly MenuProperty<bool> surfaceAssignmentInProgressProperty = new MenuProperty<bool>( false );

		public ITitanSession Session {
			get { return session; }
			// Handlers are detached from the old session before the field changes, so a session
			// that is set twice never raises Connected or Disconnected twice here. Child
			// controllers get the new value even when it is null.
			set {
				if (session != null) {
					// unhook events from old session
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}

				session = value;

				if (session != null) {
					// hook events for new session
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}

				// notify child controllers
				foreach (Controller controller in childControllers) {
					if (controller is ITitanController) {
						((ITitanController)controller).Session = value;
					}
				}
			}
		}

		/// <summary>
		/// Titan Media Server Interface
		/// </summary>
		public IMediaServer MediaServer {
			get {
				if (this.mediaServerClient != null) {
					return this.mediaServerClient.Client;
				}

				return null;
			}
		}

		private TitanClientAdaptor<IMediaServer, INullInterface> mediaServerClient;
		private TitanClientAdaptor<IMediaEvents, INotifyMediaEventsEvents> mediaEventsClient;
		/// <summary>
		/// Map of all surface handles, for lookup by Titan id.
		/// <remarks>Valid Titan Ids can start from 0</remarks>
		/// </summary>
		private TitanToHandleMap<TitanSurfaceHandle> titanIdToHandleMap;
		/// <summary>
		/// Listens for Media events in Titan
		/// </summary>
		protected TitanClientAdaptor<IMediaEvents, INotifyMediaEventsEvents> MediaEventsClient {
			get { return this.mediaEventsClient; }
			set {
				// The equality check stops reassigning the same client from unhooking and
				// re-hooking its callback.
				if (this.mediaEventsClient != value) {
					if (this.mediaEventsClient != null) {
						this.mediaEventsClient.CallbackEvents.TitanSurfaceChanged -= MediaCallback_TitanSurfaceChanged;
					}

					this.mediaEventsClient = value;

					if (this.mediaEventsClient != null) {
						this.mediaEventsClient.CallbackEvents.TitanSurfaceChanged += MediaCallback_TitanSurfaceChanged;
					}
				}
			}
		}

		/// <summary>
		/// Event handler for when the Titan session successfully connects to Titan.
		/// Gets the session clients for accessing Titan's Media Server and Media Events feed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void OnSessionConnected(object sender, EventArgs e) {
			this.mediaServerClient = this.Session.GetClient<IMediaServer>();

			// hook up the events client
			this.MediaEventsClient = this.Session.GetClient<IMediaEvents, INotifyMediaEventsEvents>(
				c => {
					c.EventFrequency = 4;
					c.Subscribe( MediaEvents.SurfaceChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false );
				},
				c => {
					c.UnSubscribeAll( this.Session.ClientId.ClientId );
				} );
		}

		/// <summary>
		/// Event handler for when the Titan session disconnects from Titan.
		/// Clears the session clients.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void OnSessionDisconnected(object sender, EventArgs e) {
			// After this, MediaServer returns null until the next connect. Members that call it
			// without checking will throw while disconnected.
			this.mediaServerClient = null;
			this.MediaEventsClient = null;
		}

		/// <summary>
		/// Called when a TitanSurface has changed.
		/// Ensures the item exists in the infoMap, and updates it.
		/// </summary>
		private void MediaCallback_TitanSurfaceChanged(object sender, TitanSurfaceChangedEventArgs e) {
			foreach (TitanSurfaceEventData eventData in e.Data) {
				switch (eventData.ChangeType) {
					// New surfaces are only ensured and refreshed here. The count-changed event
					// for them is raised from UpdateInfoItemMarshalled once the first fetch
					// succeeds.
					case AcwSurfaceChangeType.Created:
						// ensure infoItem exists and get data
						this.EnsureItemExists( eventData.SurfaceId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate );
						// update the data too
						this.UpdateInfoItemAsync( eventData.SurfaceId );
						break;
					case AcwSurfaceChangeType.Deleted:
						// The info item is removed before the events fire, so handlers no longer
						// find it through GetSurfaceInfo.
						this.InfoItemDeleted( eventData.SurfaceId );
						if (TitanSurfaceDeleted != null) {
							TitanSurfaceDeleted( this, eventData.SurfaceId );
						}
						if (TitanSurfaceCountChanged != null) {
							// Raised with null arguments. Handlers must not dereference the event
							// data.
							TitanSurfaceCountChanged( this, null );
						}
						break;
					case AcwSurfaceChangeType.PropertyChanged:
						// some other change, just need an update
						this.UpdateInfoItemAsync( eventData.SurfaceId );
						// Change types other than New, Deleted and Changed are ignored.
						break;
				}
			}
		}

		#endregion

		#region System Methods

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public override void Reset( ) {
			base.Reset();
		}

		/// <summary>
		/// Initialises the show.
		/// </summary>
		public override void InitialiseShow( ) {
			// Runs after the base initialisation so existing surfaces get handles as soon as the
			// show loads.
			base.InitialiseShow();

			// ensure all parked item handles exist
			this.SynchroniseHandlesWithTitan( null );
		}
		#endregion

		#region IOutputXML
		/// <summary>
		/// Gets the name of the XML node.
		/// </summary>
		/// <value>The name of the XML node.</value>
		public override string XmlNodeName {
			get { return "TitanSurfaceController"; }
		}
		#endregion

		#region Distributed Properties

		private bool SynergyPersonalitySearchComplete;
		private bool SynergyPersonalityIsValid;


		#endregion

		#region Title Surface Methods

		#region Info

		#region InfoControllerImpl

		/// <summary>
		/// Creates an InfoItem for use by this controller.
		/// <remarks>Not thread safe</remarks>
		/// </summary>
		/// <returns>The created InfoItem.</returns>
		protected override StateInfo CreateInfoItem() {
			return new TitanSurfaceStateInfo();
		}

		/// <summary>
		/// Updates a TransientInfo item with values from Titan.
		/// </summary>
		/// <param name="id">The Id corresponding to the InfoItem found in the map.</param>
		/// <param name="info">The InfoItem itself</param>
		/// <remarks>Called on the Titan data Thread</remarks>
		protected override void UpdateInfoItemMarshalled( int id, StateInfo info ) {
			try {
				TitanSurfaceStateInfo thisInfo = (TitanSurfaceStateInfo)info;
				TitanSurfaceInformation titanInfo = this.MediaServer.GetSurfaceInformation( id );
				// Read before TitanId is overwritten below. It decides whether
				// TitanSurfaceCountChanged fires once this update completes, so surface arrivals
				// are counted here and not in the New branch of the event callback.
				bool isNewInfoItem = thisInfo.TitanId == 0;
				bool haloChanged = false;

				thisInfo.TitanId = titanInfo.Id;
				thisInfo.Name = titanInfo.Legend;
				thisInfo.ItemType = titanInfo.SurfaceType.ToTitanSurfaceItemType();
				thisInfo.UserNumber = titanInfo.UserNumber;
				// Compared before the assignment so the change can be detected. The flag then
				// pushes OnUpdated to every layer's info, whichever branch below runs, so layer
				// displays follow the surface halo.
				if (thisInfo.Halo != titanInfo.Halo) {
					thisInfo.Halo = titanInfo.Halo;
					haloChanged = true;
				}
				thisInfo.CanvasResolution = titanInfo.CanvasResolution;
				thisInfo.LayerRenderOrder = titanInfo.LayerRenderOrder;

				// The layer list is rebuilt only when the layer count differs. With an equal
				// count, the existing layer handles are kept as they are.
				if (thisInfo.Layers.Count != titanInfo.Layers.Count) {
					// One system token covers every layer handle claimed in this rebuild. It is
					// created even when every layer already has a handle.
					AcwTransactionToken token = Session.CreateScriptToken( "Move Surface Layer Handles" );
					token.System = true;
					thisInfo.Layers.Clear();
					// The list was cleared above, so the rebuilt list follows the order Titan
					// reports the layers in.
					foreach (int layerId in titanInfo.Layers) {
						FixtureHandle layerHandle = null;
						if (!Fixtures.DoesHandleExistForFixture( layerId )) {
							// A layer with no handle yet gets the next free slot in the
							// SynergyFixtures group. An existing handle is reused wherever it
							// currently sits.
							layerHandle = Fixtures.ClaimHandle( layerId, Handles.Group( SurfaceLayersGroupName ).NextFreeHandle(), token );
						}
						else {
							layerHandle = Fixtures.GetFixtureHandle( layerId );
						}
						// A layer whose handle is null is left out. Layers then ends up shorter
						// than the server's list, so the counts differ again on the next update
						// and the list is rebuilt once more.
						if (layerHandle != null) {
							if (layerHandle.Info != null && haloChanged) // if the surface halo changed and this is a layer
								layerHandle.Info.OnUpdated(); // update the layer info too

							thisInfo.Layers.Add(layerHandle);
						}
					}
				}
				else if (haloChanged) {
					foreach (FixtureHandle layerHandle in thisInfo.Layers) {
						if (layerHandle.Info != null && haloChanged) {
							layerHandle.Info.OnUpdated();
						}
					}
				}

				// An empty or null device id means the surface is not assigned to any server
				// output. Assignment is null in that case, never a tuple with an empty id.
				if (!string.IsNullOrEmpty( titanInfo.AssignedServerDeviceId )) {
					thisInfo.Assignment = new Tuple<string, List<int>>( titanInfo.AssignedServerDeviceId, titanInfo.AssignedOutputs );
				}
				else {
					thisInfo.Assignment = null;
				}

				thisInfo.IsFixturePositionOverlayActive = titanInfo.IsFixturePositionOverlayActive;

				// Raised only after every field, the layers and the assignment are set, so
				// listeners never see a half-updated item.
				thisInfo.OnUpdated();

				if (isNewInfoItem && TitanSurfaceCountChanged != null) {
					TitanSurfaceCountChanged( this, null );
				}
			}
			catch (FaultException<TitanNotFoundException>) {
				// The surface vanished between the change event and this fetch, so it is treated
				// as a deletion. Other faults propagate to the caller.
				this.InfoItemDeleted( id );
			}
		}
		#endregion

		/// <summary>
		/// Map of all surface handles, for lookup by Titan id.
		/// <remarks>Valid Titan Ids can start from 0</remarks>
		/// </summary>
		protected TitanToHandleMap<TitanSurfaceHandle> TitanIdToHandleMap {
			get { return titanIdToHandleMap; }
			set {
				// The previous map is disposed when it is replaced. The constructor's first
				// assignment finds none.
				if (titanIdToHandleMap != null) {
					this.titanIdToHandleMap.Dispose();
				}
				this.titanIdToHandleMap = value;
			}
		}

		/// <summary>
		/// Gets the TitanSurfaceInfo for the handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="handle">The handle to get the TitanSurfaceInfo for</param>
		/// <returns>The TitanSurfaceInfo or null if the handle is not a TitanSurfaceHandle</returns>
		public StateInfo GetInfo(Handle handle) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			return titanSurface == null ? null : this.GetInfoItem(titanSurface.TitanId);
		}

		public TitanSurfaceStateInfo GetSurfaceInfo(int surfaceId) {
			return this.GetInfoItem( surfaceId ) as TitanSurfaceStateInfo;
		}

		/// <summary>
		/// Registers an info client for the handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="client">The client to register</param>
		/// <param name="handle">The handle to register with</param>
		public void RegisterInfoClient(object client, Handle handle) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null)
				this.RegisterInfoClient(client, titanSurface.TitanId);
		}

		/// <summary>
		/// Deregisters an info client for the handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="client">The client to deregister</param>
		/// <param name="handle">The handle to deregister with</param>
		public void DeRegisterInfoClient(object client, Handle handle) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null)
				this.DeRegisterInfoClient(client, titanSurface.TitanId);
		}

		/// <summary>
		/// Gets the description for the handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="handle">The handle to retrieve the description of</param>
		/// <param name="shortDescription">true if short description required; otherwise false.</param>
		/// <returns>The description or an empty string if the handle was not a TitanSurfaceHandle</returns>
		public string GetDescription(Handle handle, bool shortDescription) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null && titanSurface.Info != null) {
				// An empty name falls back to the item type and user number joined by a space, in
				// the form "{type} {number}".
				return !String.IsNullOrEmpty( titanSurface.Info.Name ) ? titanSurface.Info.Name : string.Format( "{0} {1}", titanSurface.Info.ItemType, titanSurface.Info.UserNumber );
			}
			else {
				return String.Empty;
			}
		}

		#endregion

		#region Handle Action Provider Methods

		/// <summary>
		/// Deletes the specified handles
		/// </summary>
		/// <param name="token"></param>
		/// <param name="handles">The handles to delete (will be recursively deleted)</param>
		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles) {
			// Every surface goes to the server in one call before any handle is released.
			// Non-surface handles in the sequence are ignored. The sequence is enumerated twice,
			// once here and once in the loop.
			this.MediaServer.DeleteSurfaces( token, handles.OfType<TitanSurfaceHandle>().Select( h => h.TitanId ) );
			foreach (var handle in handles.OfType<TitanSurfaceHandle>()) {
				try {
					// A failed release is logged, not rethrown, so the remaining handles are still
					// released.
					this.Handles.ReleaseHandle( token, handle );
				}
				catch ( Exception ex) {
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}

			}
		}

		/// <summary>
		/// Copies the specified handles to another location in the handle controller.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="srcHandles">The source handles and their new group positions to copy from</param>
		/// <param name="destGroup">The group to copy the handle to</param>
		/// <param name="destPage">The page to copy the handle to</param>
		/// <param name="copyLegend">true if legend should be copied; otherwise false.</param>
		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend) {
			// Surface copy not allowed
		}

		/// <summary>
		/// Moves the specified handle to a different location in the handle controller.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="srcHandle">The handle to move</param>
		/// <param name="destGroup">The group to move the handle to</param>
		/// <param name="destPage">The page to move the handle to</param>
		/// <param name="destIndex">The index on that page to move the handle to</param>
		/// <param name="swapIfRequired">true to allow swapping if there are handles at the destination location; otherwise false</param>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired) {
			this.Handles.MoveHandle( token, srcHandle, destGroup, destPage, destIndex, swapIfRequired );
		}

		/// <summary>
		/// Not permitted. Links are not supported on surfaces.
		/// This should never be called.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="srcHandle">The source handle to create the link from</param>
		/// <param name="destGroup">The destination group for the link</param>
		/// <param name="destPage">The destination page index for the link</param>
		/// <param name="destIndex">The destination index for the link</param>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex) {
		}

		/// <summary>
		/// Gets whether the supplied handle to be moved to the supplied group is allowed.
		/// </summary>
		/// <param name="handle">The handle to check</param>
		/// <param name="group">The destination group to check</param>
		/// <returns>True if move is permitted; otehrwise false</returns>
		/// <remarks>
		/// Surfaces may only be placed in the surfaces group.
		/// </remarks>
		public bool IsAllowedGroup(Handle handle, string group) {
			// Only the group name is checked. The handle argument does not affect the answer.
			return group == TitanSurfaceHandleGroupName;
		}

		/// <summary>
		/// Sets the notes for the supplied handle object
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handle">The fixture handle get the notes for</param>
		/// <param name="newNotes">The new notes</param>
		/// <remarks>This is a no-op. Surfaces do no have notes.</remarks>
		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes) {
		}

		/// <summary>
		/// Gets the notes for the supplied handle object
		/// </summary>
		/// <param name="handle">The fixture handle get the notes for</param>
		/// <returns>Empty string</returns>
		/// <remarks>This is a no-op. Surfaces do no have notes.</remarks>
		public string GetNotes(Handle handle) {
			return String.Empty;
		}

		/// <summary>
		/// Sets the legend for the supplied handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handle">The handle to set the legend for</param>
		/// <param name="newLegend">The new legend</param>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null) {
				this.MediaServer.SetSurfacePropertyValue( token, titanSurface.TitanId, new TitanProperty<TitanSurfaceProperties>( (TitanSurfaceProperties)"Legend", newLegend ) );
			}
		}

		/// <summary>
		/// Gets the legend for the supplied handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="handle">The handle to get the legend for</param>
		/// <returns>The legend or an empty string if the handle was not a TitanSurfaceHandle</returns>
		public string GetLegend(Handle handle) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null && titanSurface.Info != null) {
				return titanSurface.Info.Name;
			}
			else {
				return String.Empty;
			}
		}

		/// <summary>
		/// Sets the icon for the supplied handle object
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handle">The fixture handle get the icon for</param>
		/// <param name="iconId">The new icon id</param>
		/// <remarks>This is a no-op. Surfaces do no have icons.</remarks>
		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId) {
		}

		/// <summary>
		/// Gets the icon id for the supplied handle object
		/// </summary>
		/// <param name="handle">The fixture handle get the icon id for</param>
		/// <returns>Zero</returns>
		/// <remarks>This is a no-op. Surfaces do no have icons.</remarks>
		public int GetIconId(Handle handle) {
			return 0;
		}

		/// <summary>
		/// Sets the halo for the supplied handle object
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handle">The handle to set the halo for</param>
		/// <param name="newHalo">The new halo</param>
		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null) {
				this.MediaServer.SetSurfacePropertyValue( token, titanSurface.TitanId, new TitanProperty<TitanSurfaceProperties>( (TitanSurfaceProperties)"Halo", newHalo ) );
			}
		}

		/// <summary>
		/// Gets the halo for the supplied handle object, from the
		/// specified HandleHaloView
		/// </summary>
		/// <param name="handle">The handle to get the halo for</param>
		/// <param name="haloView"></param>
		/// <returns>The halo of the specified handle for a specified view, or an empty colour if the handle was not a TitanSurfaceHandle</returns>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null && titanSurface.Info != null) {
				AcwColour halo = AcwColour.Empty;

				// Only the Auto and System views get the id-derived colour. Other views pass an
				// empty colour to GetDisplayHalo.
				if (haloView == HandleHaloView.Auto || haloView == HandleHaloView.System) {
					halo = this.GetSurfaceSystemColour( titanSurface.TitanId );
				}

				return haloView.GetDisplayHalo( titanSurface.Info.Halo, halo );
			}
			else {
				return AcwColour.Empty;
			}
		}

		internal AcwColour GetSurfaceHaloColour( int surfaceId ) {
			TitanSurfaceStateInfo surfInfo = this.GetSurfaceInfo( surfaceId );
			if (surfInfo != null) {
				// Without an info item, only the id-derived system colour is returned.
				return HandleHaloView.Auto.GetDisplayHalo( surfInfo.Halo, this.GetSurfaceSystemColour( surfaceId ) );
			} else
				return this.GetSurfaceSystemColour( surfaceId );
		}

		private AcwColour GetSurfaceSystemColour(int surfaceId) {
			// The colour is derived from the surface id alone, so a given id always yields the
			// same colour.
			return new AcwColour( MediaHelper.IdToARGB( surfaceId ) );
		}

		/// <summary>
		/// Gets the user number for the supplied handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="handle">The handle to get the user number for</param>
		/// <returns>The user number or 0 if the handle was not a TitanSurfaceHandle</returns>
		public AcwUserNumber GetUserNumber(Handle handle) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null && titanSurface.Info != null) {

				return titanSurface.Info.UserNumber;
			}
			else {
				return AcwUserNumber.Empty;
			}
		}

		/// <summary>
		/// Determines whether a supplied user number, which may or may not be already in use by the supplied handle, is free
		/// </summary>
		/// <param name="handle">The handle to query</param>
		/// <param name="userNumber">The user number to verify</param>
		/// <returns>True if user number is not in use or is already used by the supplied handle; otherwise false</returns>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			// A surface's own current number counts as free, so re-entering the number it already
			// has is not rejected.
			if (titanSurface != null && titanSurface.Info != null && titanSurface.Info.UserNumber == userNumber) {
				return true; // User number is in use by this handle
			}

			return !this.MediaServer.DoesUserNumberExist( userNumber );
		}

		/// <summary>
		/// Gets the next free user number from a supplied starting string, using an increment of one for each space
		/// </summary>
		/// <param name="handle">The handle to get the user number for</param>
		/// <param name="start">The starting number string</param>
		/// <returns>The next valid user number</returns>
		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start) {
			// The handle is not used. The server picks the next free number after start across all
			// surfaces.
			return this.MediaServer.GetNextFreeUserNumber( start, true );
		}

		/// <summary>
		/// True if the number of the specified handle can be set.
		/// </summary>
		public bool CanSetUserNumber { get { return true; } }

		/// <summary>
		/// Sets the user number of the supplied handle object if the handle is a TitanSurfaceHandle
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handle">The handle to set the user number for</param>
		/// <param name="userNumber">The user number to set</param>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber) {
			TitanSurfaceHandle titanSurface = handle as TitanSurfaceHandle;
			if (titanSurface != null) {
				this.MediaServer.SetUserNumber( token, titanSurface.TitanId, userNumber );
			}
		}

		/// <summary>
		/// Sets the user number of all of the supplied handles, nuking any numbers that may exist there already
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="handles">The handles to set the user numbers for</param>
		/// <param name="idToUserNumber">A set of handles and their new user numbers</param>
		/// <remarks>
		/// The keys in idToUserNumber will be the Titan surface ids from GetUserNumberMapping.
		/// </remarks>
		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber) {
			// Only the dictionary is sent. Its keys are surface ids, and the handles argument is
			// ignored.
			this.MediaServer.SetUserNumbers( token, idToUserNumber );
		}

		/// <summary>
		/// Gets a collection of user numbers located at the supplied handles
		/// </summary>
		/// <param name="handles">The handles to get the user numbers for</param>
		/// <returns>A collection of KeyValue pairs, of the handle's fixture id and user number</returns>
		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles) {
			Dictionary<int, AcwUserNumber> dictionary = new Dictionary<int, AcwUserNumber>();
			// Non-surface handles and handles without info are skipped. Several handles for the
			// same surface collapse into one entry.
			foreach (TitanSurfaceStateInfo info in handles.Select( h => GetInfo( h ) as TitanSurfaceStateInfo )) {
				if (info != null) {
					dictionary[info.TitanId] = info.UserNumber;
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Gets a collection of sequential user numbers located at the supplied handles,
		/// which avoid any reserved
		/// </summary>
		/// <param name="handles">The handles to get the user numbers for</param>
		/// <param name="handlesToIgnore">The handles to ignore - those containing reserved user numbers</param>
		/// <param name="start">The user number to start at. Updated to contain the final number</param>
		/// <param name="first">True to start with the first number; false to start after the supplied start number</param>
		/// <returns>A collection of KeyValue pairs, of the handle's fixture id and user number</returns>
		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first) {
			// The start value is passed by ref to the server call, so the caller sees the final
			// number it reached.
			return this.MediaServer.GetSequentialUserNumberMapping( handles.OfType<TitanSurfaceHandle>().Select( h => h.TitanId ), new HashSet<int>( handlesToIgnore.OfType<TitanSurfaceHandle>().Select( h => h.TitanId ) ), ref start, first );
		}

		/// <summary>
		/// Gets all the handles that match the specified type. Not all handles may be assigned to a group, and
		/// in that case they should be returned if IncludeUnassignedHandles is true.
		/// </summary>
		/// <param name="handleType">Type of the handle to return, including their derivatives</param>
		/// <param name="includeUnassignedHandles">If true include unassigned handles also.</param>
		/// <returns>An IEnumerable of the handles</returns>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles) {
			// includeUnassignedHandles is not applied. Every mapped handle whose type derives from
			// handleType is returned.
			return this.TitanIdToHandleMap.AllHandles.Where( item => handleType.IsAssignableFrom( item.GetType() ) );
		}

		/// <summary>
		/// Gets the handle corresponding to the supplied user number
		/// </summary>
		/// <param name="userNumber">The user number</param>
		/// <returns>A surface handle with a matching user number, or null if none found or null if the user number was not formatted for a surface</returns>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber) {
			// Whatever id the server returns goes through GetSurfaceHandle, which yields null when
			// no such surface exists.
			int titanId = this.MediaServer.GetTitanIdFromUserNumber( userNumber );

			return GetSurfaceHandle( titanId );
		}

		/// <summary>
		/// Gets the handle corresponding to the supplied user number
		/// </summary>
		/// <param name="id">The Titan id</param>
		/// <returns>A surface handle with a matching id, or null if none found or null if the user number was not formatted for a surface</returns>
		public Handle GetHandleFromId(int id) {
			return GetSurfaceHandle( id );
		}

		/// <summary>
		/// Gets a handle for the specified surface id. Claims it into the Unassigned section
		/// if it is not already in the handle controller.
		/// </summary>
		/// <param name="id">The Titan Id</param>
		/// <returns>The handle or null if the surface does not exist in Titan</returns>
		public TitanSurfaceHandle GetSurfaceHandle(int id) {
			// The lookup and the claim happen under the handle controller's lock, so two callers
			// cannot both claim an Unassigned handle for the same id.
			lock( this.Handles.SyncRoot ) {
				TitanSurfaceHandle surfaceHandle;
				// The local map is checked first, so a server call is made only for ids without a
				// handle.
				if (this.TitanIdToHandleMap.TryGetValue(id, out surfaceHandle)) {
					return surfaceHandle;
				}
				else if (this.MediaServer.DoesSurfaceExist(id)) {
					// New handles go to the Unassigned group at page 0, index 0. Ids unknown to
					// the server yield null, not a handle.
					surfaceHandle = new TitanSurfaceHandle( "Unassigned", 0, 0, id );
					// Claim into the unassigned section
					this.Handles.ClaimUnassignedHandle( surfaceHandle );
					return surfaceHandle;
				}
				else {
					return null;
				}
			}
		}

		/// <summary>
		/// Synchronises this.Handles with Media objects in Titan. Create new handles if there
		/// are new objects. Do not remove handles that no longer have an alias, since the
		/// object may have been created in Titan's App.
		/// </summary>
		/// <param name="handleType">Type of the handle to synchronise or null for all media object-related handles</param>
		public void SynchroniseHandlesWithTitan(Type handleType) {
			// Does nothing while no media server client exists, for example when a show is
			// initialised before the session has connected.
			if (this.MediaServer != null) {
				if (handleType == null || handleType == typeof( TitanSurfaceHandle )) {
					// Get all TitanSurface ids and create handles for ones that don't already exist
					foreach (var surfaceInfo in this.MediaServer.GetAllSurfaceInformation()) {
						this.GetSurfaceHandle( surfaceInfo.Id );
					}

					if (TitanSurfaceCountChanged != null) {
						TitanSurfaceCountChanged( this, null );
					}
				}
			}
		}
		#endregion

		#region IHandleFunctionProvider

		/// <summary>
		/// Mutating surface handles is not supported.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="sourceHandle">The source handle to mutate</param>
		/// <param name="targetType">Type of the target.</param>
		/// <returns>Never returns</returns>
		/// <exception cref="System.NotSupportedException">Always thrown</exception>
		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType) {
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// All ids share one script token. The unassigned argument does not affect placement, so
		/// every handle lands in the TitanSurfaces group.
		/// </summary>
		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds( List<int> titanIds, bool unassigned )
		{
			AcwTransactionToken token = this.Session.CreateScriptToken( "Quick Assign Surface Handles" );
			List<TitanSurfaceHandle> surfaces = new List<TitanSurfaceHandle>();
			foreach (int titanId in titanIds)
			{
				surfaces.Add( ClaimTitanSurfaceHandle( token, titanId ) );
			}

			return surfaces;
		}

		/// <summary>
		/// Claims a new title surface handle for the given surface id in
		/// the HandleController's next free group and index.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="titanSurfaceId">The Id of the surface</param>
		/// <returns>The handle created as a result</returns>
		public TitanSurfaceHandle ClaimTitanSurfaceHandle(AcwTransactionToken token, int titanSurfaceId) {
			// Placement is always the next free slot of the TitanSurfaces group, the only group
			// IsAllowedGroup accepts for surfaces.
			HandleReference r = this.Handles.Group( TitanSurfaceHandleGroupName ).NextFreeHandle();
			return this.ClaimHandle( token, new TitanSurfaceHandle( r.Group, r.Page, r.Index, titanSurfaceId ) );
		}

		/// <summary>
		/// Claims the specified surface handle with a free handle
		/// </summary>
		/// <param name="referenceHandle">The surface handle to claim</param>
		/// <param name="token">The Titan transaction token</param>
		/// <returns>The primary or an already registered handle</returns>
		public TitanSurfaceHandle ClaimHandle(AcwTransactionToken token, TitanSurfaceHandle referenceHandle) {
			// Same lock as GetSurfaceHandle, so the lookup and the claim or move are atomic with
			// respect to other handle claims.
			lock (this.Handles.SyncRoot) {
				TitanSurfaceHandle existingSurfaceHandle;
				if (this.TitanIdToHandleMap.TryGetValue( referenceHandle.TitanId, out existingSurfaceHandle )) {
					// handle already exists, move it because the target handle is potentially on a different page
					this.Handles.MoveHandle( token, existingSurfaceHandle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true );
					return existingSurfaceHandle;
				}
				else {
					// this doesn't claim the handle info or add the handle to the map.
					this.Handles.ClaimHandle( token, referenceHandle );
					return referenceHandle;
				}
			}
		}

		private void CheckForValidSynergyPersonality() {
			// The personality lookup runs only on the first call. Later calls reuse the cached
			// result without querying the fixtures again.
			if (!this.SynergyPersonalitySearchComplete) {
				this.SynergyPersonalitySearchComplete = true;
				this.SynergyPersonalityIsValid = this.Fixtures.TitanFixtures.DoesSynergyPersonalityExist();
			}

			if (!this.SynergyPersonalityIsValid) {
				// Thrown on every call while the cached result is false. Each surface create, pull
				// or link action stops here before touching the server.
				throw new ObvolinMenuErrorReportException( "Operation Failed.\nThe Synergy personality is missing or invalid." );
			}
		}

		#endregion

		#region Title Surface Actions

		#region Create Delete Actions
		/// <summary>
		/// Creates the specified TitanSurfaceType with a default property values
		/// </summary>
		/// <param name="surfaceType">Type of the surface</param>
		[MenuAction("CreateSurface", "Create Surface")]
		public void CreateSurface(TitanSurfaceItemType surfaceType) {
			this.CheckForValidSynergyPersonality();

			// We don't create surface layers individually. This only refers to surface types.
			if (surfaceType.IsSurface()) {
				AcwTransactionToken token = this.Session.CreateScriptToken( null );
				Tuple<int, IEnumerable<int>> surfaceResult = this.MediaServer.CreateSurface( token, surfaceType.ToTitanSurfaceType() );
				// Claim a surface handle for the new surface and get any layer handles claimed or replaced
				// handles that weren't mapped.
				this.ClaimTitanSurfaceHandle( token, surfaceResult.Item1 );
				this.ClaimSurfaceLayerHandles( token, surfaceResult.Item2 );
			}
		}

		/// <summary>
		/// Creates a surface layer controllable by Synergy with default property values in the supplied surface TitanSurfaceType
		/// </summary>
		/// <param name="surfaceId">The Titan Id of the surface</param>
		[MenuAction("CreateSurfaceLayer", "Create Surface Layer")]
		public void CreateSurfaceLayer(int surfaceId) {
			this.CheckForValidSynergyPersonality();

			AcwTransactionToken token = this.Session.CreateScriptToken( null );
			int layerId = this.MediaServer.CreateSurfaceLayer( token, surfaceId );
			this.ClaimSurfaceLayerHandles( token, layerId.ToEnumerable() );
		}
		#endregion

		/// <summary>
		/// Delete a surface. Handles calls to delete either the surface or surface layer
		/// </summary>
		/// <param name="surfaceItemType">Surface or surface layer type</param>
		/// <param name="surfaceItemHandle">The surface or surface layer handle</param>
		[MenuAction("DeleteSurfaceItem")]
		public void DeleteSurfaceItem(TitanSurfaceItemType surfaceItemType, Handle surfaceItemHandle) {
			if (surfaceItemType.IsSurface()) {
				TitanSurfaceHandle surfaceHandle = surfaceItemHandle as TitanSurfaceHandle;
				if (surfaceHandle != null) {
					this.Delete( this.Session.CreateToken( "Delete Surface" ), surfaceHandle.ToEnumerable() );
				}
			}
			else {
				FixtureHandle fixtureHandle = surfaceItemHandle as FixtureHandle;
				if (fixtureHandle != null) {
					// The layer handle is looked up again through the fixture controller by id
					// rather than passing the supplied handle.
					this.Fixtures.Delete( this.Session.CreateToken( "Delete Surface Layer" ), this.Fixtures.GetHandleFromId( fixtureHandle.TitanId ).ToEnumerable() );
				}
			}
		}

		/// <summary>
		/// Claim handles in SynergyFixtures group for the supplied surface layer fixture ids.
		/// Claims the next free handle within the SynergyFixtures group. Handles for each layer
		/// have already been added into the surface in Titan.
		/// </summary>
		/// <param name="token">The Titan transaction token</param>
		/// <param name="layerIds">The layer fixture ids</param>
		private void ClaimSurfaceLayerHandles(AcwTransactionToken token, IEnumerable<int> layerIds) {
			foreach (var layerId in layerIds) {
				// The slot is taken fresh on each pass because the previous claim filled the one
				// before. It is unused when the layer keeps its current place.
				var handleRef = this.Handles.Group( SurfaceLayersGroupName ).NextFreeHandle();
				if (!this.Fixtures.DoesHandleExistForFixture( layerId )) {
					this.Fixtures.ClaimHandle( layerId, handleRef, token );	// Move or claim the handle on the destination page
				}
				else {
					// The handle was assigned to a group but not in the SynergyFixtures group.
					// This can occur if the layer existed previously and was assigned to
					// a group that is not SynergyFixtures. This should not re-assign the
					// handle within its assigned group, just move it into the surface section.
					var layerFixtureHandle = this.Fixtures.GetFixtureHandle(layerId);
					// Only handles in the Unassigned group are moved into the SynergyFixtures
					// group. A layer handle placed in any other group stays there.
					if (layerFixtureHandle.Group == "Unassigned") {
						this.Handles.MoveHandle( token, layerFixtureHandle, handleRef.Group, handleRef.Page, handleRef.Index, true );
					}
					// do nothing otherwise
				}
			}
		}
		#region Set Property Actions
		/// <summary>
		/// Sets the supplied property of a surface or surface layer with the supplied value where applicable
		/// </summary>
		/// <param name="surfaceItemType">A TitanSurfaceItemType</param>
		/// <param name="surfaceItemHandle">The value type must match the property type for the surface item</param>
		/// <param name="propertyId">The surface property to set</param>
		/// <param name="value">The value to set</param>
		[MenuAction("SetSurfaceItemProperty")]
		public void SetSurfaceItemProperty(TitanSurfaceItemType surfaceItemType, Handle surfaceItemHandle, String propertyId, Object value) {
			if (surfaceItemType.IsSurface()) {
				TitanSurfaceHandle surfaceHandle = surfaceItemHandle as TitanSurfaceHandle;
				if (surfaceHandle != null) {
					// There are currently no specific action handlers for surfaces
					this.SetTitanSurfaceProperty( surfaceHandle.TitanId, (TitanSurfaceProperties)propertyId, value );
				}
			}
			else {
				FixtureHandle surfaceLayerHandle = surfaceItemHandle as FixtureHandle;
				if (surfaceLayerHandle != null) {
					AcwTransactionToken token;
					// Layers support only Halo and SpeedSource. Any other property id is ignored.
					// A value of the wrong type throws InvalidCastException.
					switch (propertyId) {
						case "Halo":
							token = this.Session.CreatePropertyEditToken( surfaceLayerHandle.TitanId, "Halo", "Set Surface Layer Halo" );
							this.Fixtures.SetHalo( token, surfaceLayerHandle, (AcwColour)value );
							break;
						case "SpeedSource":
							token = this.Session.CreatePropertyEditToken( surfaceLayerHandle.TitanId, "SpeedSource", "Set Surface Layer Speed Source" );
							this.MediaServer.SetSurfaceLayerSpeedSource( token, surfaceLayerHandle.TitanId, (AcwMaster)value );
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sets the specified value for the specified property on the specified surface.
		/// </summary>
		/// <param name="titanSurfaceId">The surface Id.</param>
		/// <param name="propertyId">The property to set.</param>
		/// <param name="value">The value to set the property to.</param>
		internal void SetTitanSurfaceProperty(int titanSurfaceId, TitanSurfaceProperties propertyId, object value) {
			// The edit token is keyed by surface id and property name. The description uses the
			// property id, for example "Set Surface Legend" for Legend.
			AcwTransactionToken token = this.Session.CreatePropertyEditToken( titanSurfaceId, (string)propertyId, String.Format("Set Surface {0}", propertyId) );
			this.MediaServer.SetSurfacePropertyValue( token, titanSurfaceId, new TitanProperty<TitanSurfaceProperties>( propertyId, value ) );
		}

		/// <summary>
		/// Sets the specified value for the specified surface layer handle.
		/// </summary>
		/// <param name="layerHandle">The surface layer handle.</param>
		/// <param name="name">The new name.</param>
		internal void SetSurfaceLayerName(FixtureHandle layerHandle, string name) {
			if (layerHandle != null) {
				AcwTransactionToken token = Session.CreatePropertyEditToken( layerHandle.TitanId, "Legend", "Set Surface Layer Name" );
				Fixtures.SetLegend( token, layerHandle, name );
			}
		}

		/// <summary>
		/// Sets the surface layer speed source.
		/// </summary>
		/// <param name="layerId">The layer ids.</param>
		/// <param name="master">The value to set.</param>
		public void SetSurfaceLayerSpeedSource(int layerId, AcwMaster master) {
			AcwTransactionToken token = this.Session.CreatePropertyEditToken( layerId, "SpeedSource", "Set Surface Layer Speed Source" );
			this.MediaServer.SetSurfaceLayerSpeedSource( token, layerId, master );
		}
		#endregion
		#endregion

		#region Surface Actions

		#region UpdateSurface
		[MenuAction("SetSurfaceLayerControlState")]
		public void SetSurfaceLayerControlState(string serverDeviceId, SurfaceLayerControlStates layerControlState) {
			this.MediaServer.SetSurfaceLayerControlState( serverDeviceId, layerControlState );
		}
		#endregion UpdateSurface

		#region SurfaceOutputAssignment

		/// <summary>
		/// Always false, unless a surface assignment, pull or link is in progress
		/// </summary>
		public bool SurfaceAssignmentInProgress {
			get { return this.surfaceAssignmentInProgressProperty.Value; }
			set { this.surfaceAssignmentInProgressProperty.Value = value; }
		}

		/// <summary>
		/// Assigns a TitanSurface to the specified outputIndex on the specified serverDevice
		/// </summary>
		/// <param name="surfaceId">The id of the TitanSuface to assign.</param>
		/// <param name="serverDeviceId">The id of the ServerDevice on which the specfied output resides.</param>
		/// <param name="outputIndex">The index of the ServerDevice output to which the specified TitanSurface is to be assigned.</param>
		[MenuAction("AssignSurfaceToOutput", "Assign Surface")]
		public void AssignSurfaceToOutput(int surfaceId, string serverDeviceId, int outputIndex) {
			try {
				// Set before the call and cleared in finally, so the flag drops even when the
				// server call throws. It is a plain flag, not a count of operations in progress.
				this.SurfaceAssignmentInProgress = true;

				this.MediaServer.AssignSurface( this.Session.CreateToken( null ), surfaceId, serverDeviceId, outputIndex );
			}
			finally {
				this.SurfaceAssignmentInProgress = false;
			}
		}

		/// <summary>
		/// Unassign TitanSurface from its server
		/// </summary>
		/// <param name="surfaceId">The id of the TitanSuface to unassign.</param>
		[MenuAction("UnassignSurfaceFromOutputs")]
		public void UnassignSurfaceFromOutputs(int surfaceId) {
			try {
				this.SurfaceAssignmentInProgress = true;
				this.MediaServer.UnassignSurface( this.Session.CreateToken( "Unassign Surface" ), surfaceId );
			}
			finally {
				this.SurfaceAssignmentInProgress = false;
			}
		}

		/// <summary>
		/// Retrieves the TitanSurfaces on the specified ServerDevice that haven't been attached in Titan.
		/// </summary>
		/// <param name="serverDeviceId">The id of the ServerDevice to query.</param>
		/// <returns>A list of unmatched TitanSurfaceInformation for the specified ServerDevice.</returns>
		public IEnumerable<AiSurfaceInformation> GetUnmatchedSurfacesOnServer(string serverDeviceId) {
			return this.MediaServer.GetUnmatchedSurfacesOnServer( serverDeviceId );
		}

		/// <summary>
		/// Pulls the TitanSurfaces currently on the ServerDevice into Titan.
		/// </summary>
		/// <param name="serverDeviceId">The id of the ServerDevice on which the TitanSurfaces are to be pulled.</param>
		[MenuAction("PullSurfacesFromServer", "Pull Surfaces")]
		public void PullSurfacesFromServer(string serverDeviceId) {
			try {
				// Set before the personality check, so a failed check still runs the finally block
				// and clears the flag.
				this.SurfaceAssignmentInProgress = true;
				CheckForValidSynergyPersonality();

				// Default handling on the client is to not transactionalise
				AcwTransactionToken token = this.Session.CreateScriptToken( null );
				// Pull the new surface
				Tuple<IEnumerable<int>, IEnumerable<int>> surfacePullResult = this.MediaServer.PullSurfacesFromServer( token, serverDeviceId );
				if (surfacePullResult.Item1.Any()) {
					foreach (int surfaceId in surfacePullResult.Item1) {
						// Claim a surface handle for the new surface and get any
						// layer handles claimed or replaced and resync the rest
						this.ClaimTitanSurfaceHandle( token, surfaceId );
					}
				}
				ClaimSurfaceLayerHandles( token, surfacePullResult.Item2 );
			}
			finally {
				this.SurfaceAssignmentInProgress = false;
			}
		}

		/// <summary>
		/// Links the specified (presumably unmatched) TitanSurface on the specified server device into Titan. Can only be used for surfaces that are unregistered.
		/// </summary>
		/// <param name="serverDeviceId">The id of the ServerDevice on which the TitanSurfaces are to be linked.</param>
		/// <param name="titanSurfaceId">The id of the Titan surface to link to. Zero to create a new surface.</param>
		/// <param name="aiSurface">The surface information to link into Titan</param>
		[MenuAction("LinkSurfaceFromServer", "Link Surface")]
		public void LinkSurfaceFromServer(string serverDeviceId, int titanSurfaceId, AiSurfaceInformation aiSurface) {
			try {
				this.SurfaceAssignmentInProgress = true;
				CheckForValidSynergyPersonality();
				
				// Default handling on the client is to not transactionalise
				AcwTransactionToken token = this.Session.CreateScriptToken( null );
				// Pull the new surface
				Tuple<int, IEnumerable<int>> surfacePullResult = this.MediaServer.LinkSurfaceFromServer( token, serverDeviceId, titanSurfaceId, aiSurface );
				// A surface handle is claimed only when a new surface was asked for (id 0) and the
				// server returned a non-zero id. Linking to an existing surface keeps its handle
				// where it is.
				if (titanSurfaceId == 0 && surfacePullResult.Item1 != 0) {
					// Claim a surface handle for the new surface and get any
					// layer handles claimed or replaced and resync the rest
					this.ClaimTitanSurfaceHandle( token, surfacePullResult.Item1 );
				}
				// The returned layers are claimed whether or not a new surface was created.
				ClaimSurfaceLayerHandles( token, surfacePullResult.Item2 );
			}
			finally {
				this.SurfaceAssignmentInProgress = false;
			}
		}

		#endregion SurfaceOutputAssignment
		#endregion

		#region Handles
		/// <summary>
		/// Gets all the surface handles.
		/// </summary>
		public IEnumerable<TitanSurfaceHandle> GetAllSurfaceHandles() {
			// Returns a copy, so callers can iterate while handles are added or removed.
			return this.TitanIdToHandleMap.AllHandles.ToList();
		}
		#endregion
		#region Menu Properties and Actions

		/// <summary>
		/// Occurs when the number of surfaces known to Titan changes.
		/// </summary>
		/// <remarks>
		/// This tells UI to check for status messages.
		/// </remarks>
		public event EventHandler TitanSurfaceCountChanged;

		public event EventHandler<int> TitanSurfaceDeleted;

		/// <summary>
		/// Gets the surface  menu items.
		/// </summary>
		/// <param name="highlightedId">The highlighted id menu item id to highlight in the list</param>
		[MenuAction("GetSurfaceMenuItems")]
		public List<MenuItem> GetSurfaceMenuItems(int highlightedId) {
			// The item map lock is held while the handles are walked, so info items are not
			// removed mid-listing. Handles without info are skipped, so the list can be shorter
			// than its initial capacity.
			lock (this.itemMapLock) {
				List<MenuItem> menuItems = new List<MenuItem>(this.infoMap.Count);
				foreach (TitanSurfaceHandle handle in this.TitanIdToHandleMap.AllHandles) {
					if (handle.Info != null) {
						// The item id is the Titan surface id as text, and the Tag carries the
						// same id as an int.
						MenuItem menuItem = new MenuItem( handle.TitanId.ToString(), handle.Description, handle.Description );
						menuItem.Tag = handle.TitanId;
						menuItem.Highlight = highlightedId == handle.TitanId;
						menuItems.Add( menuItem );
					}
				}
				return menuItems;
			}
		}

		/// <summary>
		/// Gets all the surface menu items in terms of resolution.
		/// </summary>
		[MenuAction("GetAllSurfaceResolutionMenuItems")]
		public List<MenuItem> GetAllSurfaceResolutionMenuItems() {
			lock (this.itemMapLock) {
				List<MenuItem> menuItems = new List<MenuItem>();
				foreach (TitanSurfaceHandle handle in this.TitanIdToHandleMap.AllHandles) {
					if (handle.Info != null) {
						MenuItem menuItem = new MenuItem( handle.TitanId.ToString(), handle.Description, handle.Description );
						// The Tag carries the canvas resolution instead of the id. The id is only
						// recoverable from the item id string.
						menuItem.Tag = handle.Info.CanvasResolution;
						menuItems.Add( menuItem );
					}
				}
				return menuItems;
			}
		}

		/// <summary>
		/// Gets the surface FPO menu items.
		/// </summary>
		[MenuAction("GetSurfaceFixturePositionOverlayMenuItems")]
		public List<MenuItem> GetSurfaceFixturePositionOverlayMenuItems() {
			lock (this.itemMapLock) {
				List<MenuItem> menuItems = new List<MenuItem>();
				foreach (TitanSurfaceHandle handle in this.TitanIdToHandleMap.AllHandles) {
					if (handle.Info != null) {
						MenuItem menuItem = new MenuItem( handle.TitanId.ToString(), handle.Description, handle.Description );
						menuItem.Tag = handle.TitanId;
						// The highlight marks surfaces whose overlay is active, not a selected
						// item.
						menuItem.Highlight = handle.Info.IsFixturePositionOverlayActive;
						menuItems.Add( menuItem );
					}
				}
				return menuItems;
			}
		}

		/// <summary>
		/// Toggles the fixture position overlay (FPO).
		/// </summary>
		/// <param name="surfaceId">The surface id to toggle the FPO for</param>
		[MenuAction("ToggleFixturePositionOverlay")]
		public void ToggleFixturePositionOverlay( int surfaceId ) {
			this.MediaServer.ToggleFixturePositionOverlay( surfaceId );
		}

		/// <summary>
		/// Clears all fixture position overlay (FPO).
		/// </summary>
		[MenuAction("ClearAllFixturePositionOverlays")]
		public void ClearAllFixturePositionOverlays() {
			this.MediaServer.ClearAllFixturePositionOverlays();
		}

		/// <summary>
		/// Updates the fixture position overlay for a surface and fixture selection
		/// </summary>
		/// <param name="group">The group of the surface</param>
		/// <param name="selectedFixtureIds">The fixture selection</param>
		[MenuAction("UpdateFixturePositionOverlay")]
		public void UpdateFixturePositionOverlay(GroupHandle group, IEnumerable<int> selectedFixtureIds) {
			// The group's Titan id is sent as the surface id.
			this.MediaServer.UpdateFixturePositionOverlay( group.TitanId, selectedFixtureIds );
		}

		/// <summary>
		/// Toggles Sample Region Mapping overlay
		/// </summary>
		/// <param name="streamName"></param>
		/// <param name="activate"></param>
		[MenuAction("ToggleSampleRegionNDIOverlay")]
		public void ToggleSampleRegionNDIOverlay(String streamName, bool activate) {
			this.MediaServer.ToggleSampleRegionNDIOverlay(streamName, activate);
		}
		#endregion
	}
	#endregion

}
