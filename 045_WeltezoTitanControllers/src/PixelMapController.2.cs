/*
 * Keeps client-side handles and cached state for pixel-mapper effects on a remote Titan server,
 * and tracks which effects are live. A session connection creates a service client and an event
 * client. Server callbacks refresh the live-effect list and queue info refreshes, and a poll timer
 * pulls preview output for effects whose info is already cached. Effect handles sit in TitanIdMap,
 * while layer, element and animation handles share HandleIdMap. Delete and copy/move requests from
 * the handle system are sent to the server with the programmer's current ids, after the matching
 * local handles are released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Branolia;
using Weltezo.Branolia.Events;
using Weltezo.Branolia.Titan;
using Weltezo.Branolia.Titan.PixelMapper;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.Fixtures;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Menus;
using Weltezo.Titan.Controllers.Session;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Handles.Custom;
using Handle = Weltezo.Titan.Controllers.Handles.Handle;
using IPixelMapEvents = Weltezo.Branolia.Titan.PixelMapper.IPixelMapperEvents;
using PixelMapEvents = Weltezo.Branolia.Titan.PixelMapper.PixelMapperEvents;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Handle actions for the four pixel-map handle types are routed here. StateInfo items are
	/// keyed by effect id.
	/// </summary>
	public class PixelMapController : InfoController<int>, ITitanController
	{
		protected HandleController Handles { get; set; }
		protected FixtureController Fixtures { get; set; }
		/// <summary>
		/// Not set by the constructor, but Delete and DeleteAllElementsInLayer read
		/// CurrentProgrammerIds from it, so it must be assigned before those run.
		/// </summary>
		public ProgrammerController Programmer { get; set; }

		/// <summary>
		/// Registers this controller for all four pixel-map handle types, then publishes itself to
		/// the Provider and starts polling, so a session can be attached later.
		/// </summary>
		public PixelMapController(HandleController handles, FixtureController fixtures) : base(true)
		{
			Handles = handles;
			Fixtures = fixtures;
			TitanIdMap = new TitanToHandleMap<PixelMapEffectHandle>(Handles);
			LiveEffects = new List<PixelMapEffectHandle>();
			Handles.RegisterHandleActionsController(typeof (PixelMapEffectHandle), this);
			Handles.RegisterHandleActionsController(typeof(PixelMapHandleBase), this);
			Handles.RegisterHandleActionsController(typeof(PixelMapElementHandle), this);
			Handles.RegisterHandleActionsController(typeof(PixelMapAnimationHandle), this);
			RegisterInterfaces();
			StartPollTimer();
		}

		/// <summary>
		/// Passes false to the base and does none of the setup above. Handles, Fixtures, TitanIdMap
		/// and LiveEffects stay null.
		/// </summary>
		public PixelMapController() : base(false)
		{ }

		private bool disposed;

		public override void Dispose(bool disposing)
		{
			try
			{
				// Setting TitanIdMap to null goes through its setter, which disposes the old map.
				// Any cleanup in the base runs in the finally block even if this throws.
				if (disposing && !this.disposed)
				{
					TitanIdMap = null;
					HandleIdMap = null;
				}
			}
			finally
			{
				this.disposed = true;
				base.Dispose(disposing);
			}
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterConverters(this, "PixelMapper");
			Provider.RegisterProperty("PixelMapper.Controller", this);
		}


		protected override void RefreshProperties()
		{

		}

		public override string XmlNodeName
		{
			get { return "pixelMapController"; }
		}

		private ITitanSession session;
		/// <summary>
		/// Swapping the session moves the Connected/Disconnected subscriptions from the old session
		/// to the new one, so a replaced session no longer drives this controller. The value is
		/// also pushed to every child controller that is an ITitanController.
		/// </summary>
		public ITitanSession Session
		{
			get { return session; }
			set
			{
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
				foreach(var child in childControllers)
				{
					if (child is ITitanController)
						(child as ITitanController).Session = value;
				}
			}
		}

		private TitanClientAdaptor<IPixelMapper, INullInterface> PixelMapperClient;


		/// <summary>
		/// The setter below moves the live-state and structure callbacks between clients. Assigning
		/// null, as on disconnect, unhooks them.
		/// </summary>
		private TitanClientAdaptor<IPixelMapEvents, Branolia.Titan.Clients.INotifyPixelMapperEventsEvents> titanPixelMapperEventsClient;
		protected TitanClientAdaptor<IPixelMapEvents, Branolia.Titan.Clients.INotifyPixelMapperEventsEvents> PixelMapperEventsClient
		{
			get { return titanPixelMapperEventsClient; }
			set
			{
				if (titanPixelMapperEventsClient != value)
				{
					if (titanPixelMapperEventsClient != null)
					{
						titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged -= OnLiveStateChanged;
						titanPixelMapperEventsClient.CallbackEvents.PixelMapperStructureChanged -= OnStructureChanged;
					}
					titanPixelMapperEventsClient = value;
					if (titanPixelMapperEventsClient != null)
					{
						titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged += OnLiveStateChanged;
						titanPixelMapperEventsClient.CallbackEvents.PixelMapperStructureChanged += OnStructureChanged;
					}
				}
			}
		}

		/// <summary>
		/// Null while no session is connected. Most methods below call it without a check and would
		/// throw in that state.
		/// </summary>
		public virtual IPixelMapper TitanPixelMapper
		{
			get
			{
				if (PixelMapperClient != null)
					return PixelMapperClient.Client;
				else
					return null;
			}
		}

		/// <summary>
		/// The first lambda runs on the events client to subscribe to both pixel-mapper events for
		/// this client id with an allow-all filter. The second lambda unsubscribes everything for
		/// the same id. Assigning through the PixelMapperEventsClient property hooks the callback
		/// handlers.
		/// </summary>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			PixelMapperClient = Session.GetClient<IPixelMapper>();

			PixelMapperEventsClient = Session.GetClient<IPixelMapEvents,
				Branolia.Titan.Clients.INotifyPixelMapperEventsEvents>(c =>
				{
					c.Subscribe(PixelMapEvents.LiveStateChanged, new BranoliaAllowAllEventFilter(), Session.ClientId.ClientId);
					c.Subscribe(PixelMapEvents.StructureChanged, new BranoliaAllowAllEventFilter(), Session.ClientId.ClientId);
					c.EventFrequency = 8;

				}, c =>
				{
					c.UnSubscribeAll(Session.ClientId.ClientId);
				});
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			PixelMapperClient = null;

			PixelMapperEventsClient = null;
		}

		public List<PixelMapEffectHandle> LiveEffects { get; protected set; }

		/// <summary>
		/// Maps each live effect id to a handle through GetHandle, which can create and claim a
		/// handle for an id not yet cached.
		/// </summary>
		protected List<PixelMapEffectHandle> GetLiveEffects()
		{
			return TitanPixelMapper.GetLiveEffects().Select(x => GetHandle(x)).ToList();
		}

		public List<int> GetLiveEffectIds()
		{
			return (TitanPixelMapper.GetLiveEffects());
		}

		/// <summary>
		/// Replaces LiveEffects only when the new list differs in content or order, since
		/// PowerCollections' EqualCollections compares item by item. Fixture ids are gathered from
		/// both the old and the new live effects, so fixtures of effects that stopped are told as
		/// well as those that started. For example, old effects on fixtures {1,2} and new ones on
		/// {2,3} give the set {1,2,3}. LiveEffectsChanged is raised before Fixtures is notified.
		/// </summary>
		public void UpdateLiveEffects()
		{
			var newLive = GetLiveEffects();

			if (!Algorithms.EqualCollections(LiveEffects, newLive))
			{	
				var fixtureControls = new HashSet<int>();
				for (int i = 0; i < LiveEffects.Count; i++ )
				{
					if (LiveEffects[i].Info != null && 
						LiveEffects[i].Info.EffectInfo != null)
					{
						foreach (var fixtureId in LiveEffects[i].Info.EffectInfo.EffectFixtureControls.Keys)
						{
							fixtureControls.Add( fixtureId);
						}
					}
				}


				LiveEffects = newLive;
				// update live state
				for (int i = 0; i < newLive.Count; i++)
				{
					if (newLive[i].Info != null && 
						newLive[i].Info.EffectInfo != null)
					{
						foreach (var fixtureId in newLive[i].Info.EffectInfo.EffectFixtureControls.Keys)
						{
							fixtureControls.Add( fixtureId);
						}
					}
				}
				OnLiveEffectsChanged();
				Fixtures.LiveEffectChanged(fixtureControls);
			}
		}

		private EventHandler liveEffectsChanged;
		/// <summary>
		/// Lock-free subscribe and unsubscribe. If another thread changed the field between the
		/// read and the CompareExchange, the loop rebuilds the delegate from the new value and
		/// tries again, so no handler is lost.
		/// </summary>
		public event EventHandler LiveEffectsChanged
		{
			add
			{
				EventHandler original, newEvent;
				do
				{
					original = liveEffectsChanged;
					newEvent = (EventHandler)Delegate.Combine(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange(ref liveEffectsChanged, newEvent, original));
			}
			remove
			{
				EventHandler original, newEvent;
				do
				{
					original = liveEffectsChanged;
					newEvent = (EventHandler)Delegate.Remove(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange(ref liveEffectsChanged, newEvent, original));
			}
		}

		protected void OnLiveEffectsChanged()
		{
			if (liveEffectsChanged != null)
				liveEffectsChanged(this, EventArgs.Empty);
		}

		public List<int> GetControlsOnEffectFixture(int effectId, int fixtureId)
		{
			return TitanPixelMapper.GetControlsOnEffectFixture(effectId, fixtureId);
		}

		protected override StateInfo CreateInfoItem()
		{
			return new PixelMapEffectStateInfo();
		}

		/// <summary>
		/// On first fetch the server's effect object is stored. Later fetches sync into the
		/// existing Effect, so any reference already held to it stays current. OnUpdated fires in
		/// both cases.
		/// </summary>
		protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
		{
			try
			{
				var statInfo = (PixelMapEffectStateInfo)info;
				var effect = TitanPixelMapper.GetEffect(id);

				if (statInfo.EffectInfo == null)
					statInfo.EffectInfo = effect;
				else
					statInfo.EffectInfo.Effect.Sync(effect.Effect);
				statInfo.OnUpdated();
			}
			catch (FaultException<Branolia.Titan.TitanPixelMapEffectNotFoundException> e)
			{
				ExceptionManager.LogException(e, TraceEventType.Information);
				this.InfoItemDeleted(id);
				RemoveLiveEffect(id);
			}
			catch (CommunicationException e)
			{
				ExceptionManager.LogException(e, TraceEventType.Warning);
			}
		}

		/// <summary>
		/// Removes only the first handle with that id. LiveEffectsChanged is not raised and
		/// Fixtures is not told.
		/// </summary>
		private void RemoveLiveEffect(int id)
		{
			var handle = LiveEffects.FirstOrDefault(x => x.TitanId == id);
			if (handle != null)
				LiveEffects.Remove(handle);
		}

		/// <summary>
		/// These three methods cast to PixelMapEffectHandle, so any other handle type throws
		/// InvalidCastException.
		/// </summary>
		public StateInfo GetInfo(Handle handle)
		{
			return GetInfoItem(((PixelMapEffectHandle)handle).TitanId);
		}

		public void RegisterInfoClient(object client, Handle handle)
		{
			RegisterInfoClient(client, ((PixelMapEffectHandle)handle).TitanId);
		}

		public void DeRegisterInfoClient(object client, Handle handle)
		{
			DeRegisterInfoClient(client, ((PixelMapEffectHandle)handle).TitanId);
		}

		public string GetDescription(Handle handle, bool shortDescription)
		{
			return "Effect";
		}

		/// <summary>
		/// Checks go from animation to element to the base type. PixelMapElementHandle and
		/// PixelMapAnimationHandle are both assignable to PixelMapHandleBase, so a broader check
		/// placed first would catch them. In each branch local handles are released before the
		/// server delete. A plain PixelMapHandleBase is treated as a layer: its elements are
		/// deleted but the layer is not. Other handle types are ignored.
		/// </summary>
		public void Delete(BranoliaTransactionToken token, Handle handle)
		{
			if (handle is PixelMapAnimationHandle)
			{
				var h = handle as PixelMapAnimationHandle;
				DeleteAnimationHandle(token, h.AnimationId);
				TitanPixelMapper.DeleteAnimation(Programmer.CurrentProgrammerIds, h.EffectId, h.LayerId, h.ElementId,
					h.AnimationId);
			}
			else if (handle is PixelMapElementHandle)
			{
				var h = handle as PixelMapElementHandle;
				DeleteElementHandle(token, h.EffectId, h.LayerId, h.ElementId);
				TitanPixelMapper.DeleteElement(Programmer.CurrentProgrammerIds, h.EffectId, h.LayerId, h.ElementId);
			}
			else if (handle is PixelMapHandleBase)
			{
				var h = handle as PixelMapHandleBase;
				DeleteAllElementsInLayer(token, h.EffectId, h.LayerId);
			}

		}

		/// <summary>
		/// Handles from this controller may only be placed in the "Unassigned" group.
		/// </summary>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			return group == "Unassigned";
		}

		/// <summary>
		/// Notes, legend, icon, halo and user number are not kept for pixel-map handles. The
		/// getters from here on return empty values and the setters do nothing.
		/// </summary>
		public void SetNotes(BranoliaTransactionToken token, Handle handle, string newNotes)
		{

		}

		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		public string GetLegend(Handle handle)
		{
			return string.Empty;
		}

		public int GetIconId(Handle handle)
		{
			return 0;
		}

		public void SetHalo(BranoliaTransactionToken token, Handle handle, Branolia.Titan.BranoliaColour newHalo)
		{

		}

		public Branolia.Titan.BranoliaColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			return Branolia.Titan.BranoliaColour.Empty;
		}

		public Branolia.Titan.BranoliaUserNumber GetUserNumber(Handle handle)
		{
			return Branolia.Titan.BranoliaUserNumber.Empty;
		}

		public bool CanSetUserNumber { get { return false; } }

		/// <summary>
		/// handleType is not used. Only effect handles from TitanIdMap are returned, and handles in
		/// "Unassigned" are dropped unless includeUnassignedHandles is set.
		/// </summary>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			return TitanIdMap.AllHandles.Where(h => includeUnassignedHandles || h.Group != "Unassigned").Cast<Handle>()
				;
		}

		/// <summary>
		/// Cache lookup only. Unlike GetHandle(int), this never asks the server and never creates a
		/// handle.
		/// </summary>
		public Handle GetHandleFromId(int id)
		{
			PixelMapEffectHandle ret = null;
			TitanIdMap.TryGetValue(id, out ret);
			return ret;
		}

		/// <summary>
		/// Holds layer, element and animation handles in one dictionary, each keyed by its own id.
		/// </summary>
		private Dictionary<int, PixelMapHandleBase> handleIdMap = new Dictionary<int, PixelMapHandleBase>();

		private TitanToHandleMap<PixelMapEffectHandle> titanIdMap;

		private TitanToHandleMap<PixelMapEffectHandle> TitanIdMap
		{
			get
			{
				return titanIdMap;
			}
			// Disposes the map being replaced, so assigning null (as Dispose does) also frees the
			// old one.
			set
			{
				if (titanIdMap != null)
					titanIdMap.Dispose();
				titanIdMap = value;
			}
		}

		private Dictionary<int, PixelMapHandleBase> HandleIdMap
		{
			get
			{
				return handleIdMap;
			}
			set 
			{
				handleIdMap = value;
			}
		}

		/// <summary>
		/// On a cache miss a handle is created only if the server still reports the effect.
		/// Otherwise null is returned. This method does not add the new handle to TitanIdMap; it
		/// only claims it through Handles.
		/// </summary>
		public PixelMapEffectHandle GetHandle(int effectId)
		{
			PixelMapEffectHandle ret = null;
			if (!TitanIdMap.TryGetValue(effectId, out ret))
			{
				if (TitanPixelMapper.EffectExists(effectId))
				{
					ret = new PixelMapEffectHandle(effectId);

					Handles.ClaimUnassignedHandle(ret);
				}
			}
			return ret;
		}

		internal void UpdateEffectInfoAsync(int effectId)
		{
			UpdateInfoItemAsync(effectId);
		}

		/// <summary>
		/// Always true, so the base poll timer calls PollUpdateInfoItem.
		/// </summary>
		protected override bool PollRequired
		{
			get { return true; }
		}

		/// <summary>
		/// Refreshes only the preview output, and only for effects that already have a cached info
		/// item. With no connected client it does nothing.
		/// </summary>
		protected override void PollUpdateInfoItem(int id)
		{
			StateInfo info;
			if (this.TryGetInfoItem(id, out info))
			{
				try
				{
					var pixInfo = ((PixelMapEffectStateInfo)info);
					var pixelMapper = TitanPixelMapper;
					if (pixelMapper != null)
					{
						pixInfo.Preview = pixelMapper.GetEffectOutput(id);
						pixInfo.OnPreviewUpdated();
					}
				}
				catch (FaultException<Branolia.Titan.TitanPixelMapEffectNotFoundException> e)
				{
					ExceptionManager.LogException(e, TraceEventType.Information);
					this.InfoItemDeleted(id);
				}
				catch (CommunicationException e)
				{
					ExceptionManager.LogException(e, TraceEventType.Warning);
				}
			}

		}


		/// <summary>
		/// Forwards to the server. No handle or cache state changes here.
		/// </summary>
		public void ReorderEffectLayer(Branolia.Titan.BranoliaProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder)
		{
			TitanPixelMapper.ReorderEffectLayer(programmerIds, effectId, layerId, moveUpOrder);
		}

		/// <summary>
		/// Looks up by layerId alone, then checks the effect on the server before creating,
		/// claiming and caching a layer handle.
		/// </summary>
		public PixelMapHandleBase GetHandle(int effectId,int layerId)
		{
			PixelMapHandleBase ret = null;
			if (!HandleIdMap.TryGetValue(layerId, out ret))
			{
				if (TitanPixelMapper.EffectExists(effectId))
				{
					ret = new PixelMapHandleBase(effectId,layerId);
					Handles.ClaimUnassignedHandle(ret);
					HandleIdMap.Add(layerId,ret);
				}
			}
			return ret;
		}

		/// <summary>
		/// Same pattern as the layer overload, keyed by elementId.
		/// </summary>
		public PixelMapHandleBase GetHandle(int effectId, int layerId, int elementId)
		{
			PixelMapHandleBase ret = null;
			if (!HandleIdMap.TryGetValue(elementId, out ret))
			{
				if (TitanPixelMapper.EffectExists(effectId))
				{
					ret = new PixelMapElementHandle(effectId, layerId, elementId);
					Handles.ClaimUnassignedHandle(ret);
					HandleIdMap.Add(elementId, ret);
				}
			}
			return ret;
		}

		/// <summary>
		/// Same pattern again, keyed by animationId.
		/// </summary>
		public PixelMapHandleBase GetHandle(int effectId, int layerId, int elementId, int animationId)
		{
			PixelMapHandleBase ret = null;
			if (!HandleIdMap.TryGetValue(animationId, out ret))
			{
				if (TitanPixelMapper.EffectExists(effectId))
				{
					ret = new PixelMapAnimationHandle(effectId, layerId, elementId, animationId);
					Handles.ClaimUnassignedHandle(ret);
					HandleIdMap.Add(animationId, ret);
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads the layers from the effect's cached info, so that info must already be fetched.
		/// Layer handles are released, then each element's handles and their animation handles. The
		/// effect handle is left in place and nothing is deleted on the server.
		/// </summary>
		public void DeleteEffectHandles(BranoliaTransactionToken token, int effectId)
		{
			var handle = GetHandle(effectId);

			var layers = handle.Info.EffectInfo.Effect.Layers;

			foreach (var layerInfo in layers)
			{
				PixelMapHandleBase hd = null;
				if (HandleIdMap.TryGetValue(layerInfo.Id, out hd))
				{
					
					this.Handles.ReleaseHandle(token, hd);
					HandleIdMap.Remove(layerInfo.Id);
				}

				foreach (var element in layerInfo.Elements)
				{
					DeleteElementHandle(token, element);
				}
			}

		}

		/// <summary>
		/// For each element in the cached layer, its local handles are released and then the
		/// element is deleted on the server. A layer id not found in the cache does nothing.
		/// </summary>
		private void DeleteAllElementsInLayer(BranoliaTransactionToken token, int effectId, int layerId)
		{
			var handle = GetHandle(effectId);

			var layer = handle.Info.EffectInfo.Effect.Layers.FirstOrDefault(l => l.Id == layerId);

			if (layer != null)
			{
				foreach (var element in layer.Elements)
				{
					DeleteElementHandle(token, element);
					TitanPixelMapper.DeleteElement(Programmer.CurrentProgrammerIds, effectId, layerId, element.Id);
				}
			}
		}

		/// <summary>
		/// Expects the layer and the element to be present in the effect's cached info.
		/// </summary>
		public void DeleteElementHandle(BranoliaTransactionToken token, int effectId, int layerId, int elementId)
		{
			var handle = GetHandle(effectId);
			var layer = handle.Info.EffectInfo.Effect.Layers.FirstOrDefault(c => c.Id == layerId);
			var element = layer.Elements.FirstOrDefault(c => c.Id == elementId);
			DeleteElementHandle(token, element);
		}

		/// <summary>
		/// Releases the element's handle if one is cached, and then the handles of every animation
		/// listed on the element, whether or not the element had a handle.
		/// </summary>
		public void DeleteElementHandle(BranoliaTransactionToken token, Weltezo.Titan.PixelMapper.Info.ElementInfo element)
		{
			PixelMapHandleBase hd = null;
			if (HandleIdMap.TryGetValue(element.Id, out hd))
			{

				this.Handles.ReleaseHandle(token, hd);
				HandleIdMap.Remove(element.Id);
			}

			foreach (var anim in element.Animations)
			{
				DeleteAnimationHandle(token, anim.Id);
			}

		}

		/// <summary>
		/// Releases and removes the handle only if one was created for this animation id. Otherwise
		/// nothing happens.
		/// </summary>
		public void DeleteAnimationHandle(BranoliaTransactionToken token, int animationId)
		{
			PixelMapHandleBase hd = null;
			if (HandleIdMap.TryGetValue(animationId, out hd))
			{
				this.Handles.ReleaseHandle(token, hd);
				HandleIdMap.Remove(animationId);
			}
		}

		/// <summary>
		/// For every server call here, the destination ids come before the source ids. An animation
		/// dropped on an element or animation takes that element's ids. Dropped on any other
		/// PixelMapHandleBase, it passes 0 as the element id. Element and layer sources take the
		/// effect and layer ids of any pixel-map destination. Other handle combinations are
		/// ignored.
		/// </summary>
		public void CopyMoveLayerElementAnimation(BranoliaProgrammerIdPair programmerIds, Handle sourceHandle, Handle destinationHandle, bool move)
		{
			if (sourceHandle is PixelMapAnimationHandle)
			{
				var anim = sourceHandle as PixelMapAnimationHandle;
				if (destinationHandle is PixelMapElementHandle ||
					destinationHandle is PixelMapAnimationHandle)
				{
					var element = destinationHandle as PixelMapElementHandle;
					TitanPixelMapper.CopyMoveAnimation(programmerIds, 
						element.EffectId, element.LayerId, element.ElementId,
						anim.EffectId, anim.LayerId, anim.ElementId, anim.AnimationId , move);
				}
				else if (destinationHandle is PixelMapHandleBase)
				{
					var element = destinationHandle as PixelMapHandleBase;
					TitanPixelMapper.CopyMoveAnimation(programmerIds,
						element.EffectId, element.LayerId, 0,
						anim.EffectId, anim.LayerId, anim.ElementId, anim.AnimationId, move);
				}
			}
			else if (sourceHandle is PixelMapElementHandle)
			{
				var element = sourceHandle as PixelMapElementHandle;
				if (destinationHandle is PixelMapHandleBase ||
					destinationHandle is PixelMapElementHandle ||
					destinationHandle is PixelMapAnimationHandle)
				{
					var layer = destinationHandle as PixelMapHandleBase;
					TitanPixelMapper.CopyMoveElement(programmerIds,
						layer.EffectId, layer.LayerId,
						element.EffectId, element.LayerId, element.ElementId, move);
				}
			}
			else if (sourceHandle is PixelMapHandleBase)
			{
				var layer = sourceHandle as PixelMapHandleBase;
				if (destinationHandle is PixelMapHandleBase ||
					destinationHandle is PixelMapElementHandle ||
					destinationHandle is PixelMapAnimationHandle)
				{
					var dest = destinationHandle as PixelMapHandleBase;
					TitanPixelMapper.CopyMoveLayer(programmerIds, dest.EffectId, dest.LayerId, 
						layer.EffectId, layer.LayerId, move);
				}
			}
		}


		public void OnEvent(PixelMapEvents id, BranoliaEventData eventData)
		{
			
		}

		/// <summary>
		/// The live list is refreshed only for lifecycle types that can change it. This happens
		/// before subscribers are notified, so they see the updated LiveEffects. Every exception is
		/// logged as Critical and none escapes the callback.
		/// </summary>
		public void OnLiveStateChanged(object sender, Weltezo.Branolia.Titan.Clients.PixelMapperLiveStateChangedEventArgs e)
		{
			try
			{
				var info = e.EffectInfo;

				if (info.Items.Any(
					i =>
					i.Value.Type == PixelMapperLifecycleEvents.SequenceCreated ||
					i.Value.Type == PixelMapperLifecycleEvents.StartedLive ||
					i.Value.Type == PixelMapperLifecycleEvents.StoppedLive ||
					i.Value.Type == PixelMapperLifecycleEvents.SequenceDeleted))
				{
					UpdateLiveEffects();
				}

				OnEffectNotification(info);
			}
			catch (Exception exception)
			{
				ExceptionManager.LogException(exception, TraceEventType.Critical);
			}
		}

		/// <summary>
		/// Queues an asynchronous info refresh for each effect id in the event. The refresh later
		/// runs UpdateInfoItemMarshalled, which syncs the cached Effect.
		/// </summary>
		public void OnStructureChanged(object sender, Weltezo.Branolia.Titan.Clients.PixelMapperStructureChangedEventArgs e)
		{
			try
			{
				foreach (var layerEffect in e.EffectInfo.Items.Values)
				{
					UpdateEffectInfoAsync(layerEffect.Id);
				}
			}
			catch (Exception exception)
			{
				ExceptionManager.LogException(exception, TraceEventType.Critical);
			}
		}

		private EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>> effectNotification;
		/// <summary>
		/// Same lock-free add and remove loop as LiveEffectsChanged.
		/// </summary>
		public event EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>> EffectNotification
		{
			add
			{
				EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>> original, newEvent;
				do
				{
					original = effectNotification;
					newEvent = (EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>>)Delegate.Combine(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange(ref effectNotification, newEvent, original));
			}
			remove
			{
				EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>> original, newEvent;
				do
				{
					original = effectNotification;
					newEvent = (EventHandler<Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>>)Delegate.Remove(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange(ref effectNotification, newEvent, original));
			}
		}

		/// <summary>
		/// Wraps the raw event collection unchanged for subscribers.
		/// </summary>
		private void OnEffectNotification(BranoliaEventDataCollection<PixelMapLifecycleEventData> effectInfo)
		{
			if (effectNotification != null)
				effectNotification(this, new Handles.EventArgs<BranoliaEventDataCollection<PixelMapLifecycleEventData>>(effectInfo));
		}


		/// <summary>
		/// Does nothing for pixel-map handles.
		/// </summary>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		public Dictionary<int, List<int>> GetEffectFixtureControls(int effectId)
		{
			return TitanPixelMapper.GetEffectFixtureControls(effectId);
		}


		/// <summary>
		/// Returns true at the first live effect whose fixture controls list the control for that
		/// fixture. For example, with fixture 5 mapped to [1,3], (5,3) is true and (5,2) is false.
		/// </summary>
		public bool IsFixtureControlRunningLiveEffect(int fixtureId, int controlId)
		{
			List<int> controls = null;
			foreach (var effect in LiveEffects)
			{
				// A live effect whose info has not yet been fetched is skipped.
				if (effect.Info != null && effect.Info.EffectInfo != null &&
					effect.Info.EffectInfo.EffectFixtureControls.TryGetValue(fixtureId, out controls) &&
					controls.Contains(controlId))
				{
					return true;
				}
			}
			return false;
		}
	}
}
