/*
 * Keeps a map of handles in step with the stage objects of the current capture project, answers
 * handle queries for them, and passes physical information storage through to the physical
 * information controller. Changes arrive in two ways. Physical information events create, delete
 * or update stage objects in the project. The project's StageObjectsUpdated event triggers a
 * resync that claims handles for new object ids and releases handles for ids that have gone. The
 * capture controller's ProjectChanged event swaps the watched project, which also resyncs, and
 * each add to or removal from the map raises this controller's own StageObjectsUpdated event.
 */
namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
	using Weltezo.Acw;
	using Weltezo.Acw.Titan;
	using Weltezo.Acw.Titan.PhysicalInformation.Events;
	using Weltezo.Menus;
	using Weltezo.Menus.Keyboard;
	using Weltezo.Menus.Property;
	using Weltezo.Menus.Triggers;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Info;
	using Weltezo.Titan.PixelMapper.Info;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// RegisterInterfaces registers the controller with the menu provider twice: as a provider and
	/// as the "CaptureStageObjects.Controller" property. The HandleController setter registers it
	/// with the handle controller as the actions controller for both capture handle types.
	/// </summary>
	[MenuProvider("CaptureStageObjects")]
	public class CaptureStageObjectsController : Controller, IHandleFunctionProvider
	{
		private HandleController handleController = null;
		/// <summary>
		/// Keyed by stage object id and created afresh whenever a different handle controller is
		/// assigned, so it exists only after HandleController is set. Every handle in it has been
		/// claimed from the handle controller and is released when it leaves the map.
		/// </summary>
		private Dictionary<int, CaptureStageObjectHandle> HandleMap = null;
		private PhysicalInformationController physicalInformation = null;
		private CaptureVisualiserController captureController = null;
		private CaptureProject project = null;

		public CaptureStageObjectsController(Handles.HandleController handles, PhysicalInformationController physicalInformation, CaptureVisualiserController captureController)
		{
			// Assigned first because its setter creates HandleMap, which the event handlers wired
			// up by the next two assignments reach through SyncStageObjects and the map helpers.
			this.HandleController = handles;
			this.PhysicalInformation = physicalInformation;
			this.CaptureController = captureController;
			this.RegisterInterfaces();
		}

		public override void RegisterInterfaces()
		{
			base.Provider.RegisterProvider(this);
			base.Provider.RegisterProperty("CaptureStageObjects.Controller", this);
		}

		public override void Reset()
		{
			base.Reset();
			this.HandleMap.Clear();
		}

		#region XML

		public override string XmlNodeName
		{
			get { return "captureStageObjectsController"; }
		}

		#endregion
		public HandleController HandleController
		{
			get
			{
				return this.handleController;
			}

			set
			{
				// The reference check avoids registering twice with the same controller. A new
				// controller gets a fresh, empty map and this object as actions controller for
				// both the stage object and box handle types.
				if (this.handleController != value)
				{
					this.handleController = value;
					this.HandleMap = new Dictionary<int, CaptureStageObjectHandle>();
					this.handleController.RegisterHandleActionsController(typeof(CaptureStageObjectHandle), this);
					this.handleController.RegisterHandleActionsController(typeof(CaptureBoxObjectHandle), this);
				}
			}
		}

		public event EventHandler StageObjectsUpdated;

		private void RaiseStageObjectsUpdated()
		{
			if (this.StageObjectsUpdated != null)
			{
				this.StageObjectsUpdated(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Releases every claimed handle before emptying the map but raises no event. Callers that
		/// need listeners told raise StageObjectsUpdated themselves, as SyncStageObjects does.
		/// </summary>
		private void ClearHandleMap()
		{
			foreach (CaptureStageObjectHandle handle in HandleMap.Values)
			{
				this.HandleController.ReleaseHandle(null, handle);
			}
			this.HandleMap.Clear();
		}

		/// <summary>
		/// The id must not already be in the map, because Dictionary.Add throws on a duplicate key;
		/// GetHandle ensures this by checking TryGetValue first. The handle is claimed and
		/// subscribed for info before it is stored, and listeners are told once per added handle.
		/// </summary>
		private void AddToHandleMap(int stageObjectId, CaptureStageObjectHandle handle)
		{
			this.HandleController.ClaimHandle(null, handle);
			handle.RegisterInfoClient(this);
			this.HandleMap.Add(stageObjectId, handle);
			this.RaiseStageObjectsUpdated();
		}

		/// <summary>
		/// An id that is not in the map does nothing and raises no event, so DeleteInformation can
		/// call this for any id.
		/// </summary>
		private void RemoveFromHandleMap(int stageObjectId)
		{
			CaptureStageObjectHandle handle;
			if (this.HandleMap.TryGetValue(stageObjectId, out handle))
			{
				this.HandleController.ReleaseHandle(null, handle);
				HandleMap.Remove(stageObjectId);
				this.RaiseStageObjectsUpdated();
			}
		}

		/// <summary>
		/// Returns the mapped handle if there is one; otherwise only the "PhysicalBox" type yields
		/// a new box handle, which is claimed and mapped. Any other type returns null and stays
		/// unmapped, so every later sync tries again for that id. For example, id 7 with type
		/// "PhysicalFixture" returns null and leaves the map unchanged.
		/// </summary>
		public CaptureStageObjectHandle GetHandle(int stageObjectId, string captureObjectType)
		{
			CaptureStageObjectHandle handle;
			if (!this.HandleMap.TryGetValue(stageObjectId, out handle))
			{
				if (captureObjectType == "PhysicalBox")
				{
					handle = new CaptureBoxObjectHandle(stageObjectId, 0);
				}

				if (handle != null)
				{
					AddToHandleMap(stageObjectId, handle);
				}
			}
			return handle;
		}

		/// <summary>
		/// Only the box handle type triggers a resync; requests for any other type are ignored.
		/// </summary>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			if (handleType == typeof(CaptureBoxObjectHandle))
			{
				this.SyncStageObjects();
			}
		}

		/// <summary>
		/// The handle must be a CaptureStageObjectHandle or the cast throws InvalidCastException;
		/// its StageObjectId is used as the physical information id.
		/// </summary>
		public Weltezo.Titan.Controllers.Info.StateInfo GetInfo(Handles.Handle handle)
		{
			CaptureStageObjectHandle captureStageObjectHandle = (CaptureStageObjectHandle)handle;
			return this.PhysicalInformation.GetPhysicalInfo(captureStageObjectHandle.StageObjectId);
		}

		/// <summary>
		/// Uses the same cast rule as GetInfo, and the registration is keyed by the stage object
		/// id.
		/// </summary>
		public void RegisterInfoClient(object client, Handles.Handle handle)
		{
			CaptureStageObjectHandle captureStageObject = (CaptureStageObjectHandle)handle;
			this.PhysicalInformation.RegisterInfoClient(client, captureStageObject.StageObjectId);
		}

		public void DeRegisterInfoClient(object client, Handles.Handle handle)
		{
			CaptureStageObjectHandle captureStageObject = (CaptureStageObjectHandle)handle;
			this.PhysicalInformation.DeRegisterInfoClient(client, captureStageObject.StageObjectId);
		}

		public string GetDescription(Handles.Handle handle, bool shortLegend)
		{
			return String.Empty;
		}

		public void Delete(AcwTransactionToken token, IEnumerable<Handles.Handle> handles)
		{
			// You can't really delete any capture objects
		}

		public void Copy(AcwTransactionToken token, IEnumerable<Handles.HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			// Cannot Copy capture objects.
		}

		public void Move(AcwTransactionToken token, Handles.Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			// Cannot Move capture objects.
		}

		public void Link(AcwTransactionToken token, Handles.Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			// Cannot Link capture objects.
		}

		public bool IsAllowedGroup(Handles.Handle handle, string group)
		{
			// Cannot change groups of a capture object.
			return false;
		}

		public void SetNotes(AcwTransactionToken token, Handles.Handle handle, string newNotes)
		{

		}

		public string GetNotes(Handles.Handle handle)
		{
			return String.Empty;
		}

		public void SetLegend(AcwTransactionToken token, Handles.Handle handle, string newLegend)
		{

		}

		public string GetLegend(Handles.Handle handle)
		{
			return String.Empty;
		}

		public void SetIconId(AcwTransactionToken token, Handles.Handle handle, int iconId)
		{

		}

		public int GetIconId(Handles.Handle handle)
		{
			return 0;
		}

		public void SetHalo(AcwTransactionToken token, Handles.Handle handle, AcwColour newHalo)
		{
		}

		public AcwColour GetHaloColour(Handles.Handle handle, Handles.HandleHaloView haloView)
		{
			return AcwColour.Empty;
		}

		public Acw.Titan.AcwUserNumber GetUserNumber(Handles.Handle handle)
		{
			return AcwUserNumber.Empty;
		}

		public bool IsUserNumberFree(Handles.Handle handle, Acw.Titan.AcwUserNumber userNumber)
		{
			return false;
		}

		public Acw.Titan.AcwUserNumber GetNextFreeUserNumber(Handles.Handle handle, Acw.Titan.AcwUserNumber start)
		{
			return (Acw.Titan.AcwUserNumber)0;
		}

		public bool CanSetUserNumber
		{
			get
			{
				return false;
			}
		}


		public void SetUserNumber(AcwTransactionToken token, Handles.Handle handle, Acw.Titan.AcwUserNumber userNumber)
		{
		}

		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handles.Handle> handles, Dictionary<int, Acw.Titan.AcwUserNumber> idToUserNumber)
		{

		}

		public Dictionary<int, Acw.Titan.AcwUserNumber> GetUserNumberMapping(IEnumerable<Handles.Handle> handles)
		{
			return null;
		}

		public Dictionary<int, Acw.Titan.AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handles.Handle> handles, IEnumerable<Handles.Handle> handlesToIgnore, ref Acw.Titan.AcwUserNumber start, bool first)
		{
			return null;
		}

		/// <summary>
		/// handleType is ignored and every mapped handle is returned, except those in the
		/// "Unassigned" group when includeUnassignedHandles is false.
		/// </summary>
		public IEnumerable<Handles.Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			return HandleMap.Values.Where(h => includeUnassignedHandles || h.GroupName != "Unassigned").Cast<Handles.Handle>();
		}

		public Handles.Handle GetHandleFromUserNumber(Acw.Titan.AcwUserNumber userNumber)
		{
			return null;
		}

		public Handles.Handle GetHandleFromId(int id)
		{
			return null;
		}

		public Handles.Handle MutateHandle(AcwTransactionToken token, Handles.Handle sourceHandle, Type targetType)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<Handles.Handle> QuickAssignHandlesFromTitanIds(System.Collections.Generic.List<int> titanIds, bool unassigned)
		{
			return Enumerable.Empty<Handles.Handle>();
		}

		private PhysicalInformationController PhysicalInformation
		{
			get
			{
				return this.physicalInformation;
			}

			// Unsubscribes from the old controller before subscribing to the new one, so a
			// replaced controller no longer drives this object; assigning null, as Dispose does,
			// only detaches.
			set
			{
				if (this.physicalInformation != null)
				{
					this.physicalInformation.PhysicalInformationObjectChanged -= new EventHandler<EventArgs<Tuple<int, PhysicalInformationEvents>>>(physicalController_PhysicalInformationObjectChanged);
				}

				this.physicalInformation = value;

				if (this.physicalInformation != null)
				{
					this.physicalInformation.PhysicalInformationObjectChanged += new EventHandler<EventArgs<Tuple<int, PhysicalInformationEvents>>>(physicalController_PhysicalInformationObjectChanged);
				}
			}
		}

		private void physicalController_PhysicalInformationObjectChanged(object sender, EventArgs<Tuple<int, PhysicalInformationEvents>> e)
		{
			// Item1 is the physical id and Item2 the kind of change; any kind other than these
			// three is ignored.
			switch (e.Data.Item2)
			{
				case PhysicalInformationEvents.Created:
					this.PhysicalInfoCreated(e.Data.Item1);
					break;

				case PhysicalInformationEvents.Deleted:
					this.PhysicalInfoDeleted(e.Data.Item1);
					break;

				case PhysicalInformationEvents.Updated:
					this.PhysicalInfoUpdated(e.Data.Item1);
					break;
			}
		}


		/// <summary>
		/// Does nothing without a project or without stored info. Fixtures are created only when
		/// the capture controller's AutoUpdate is on, followed by a live DMX refresh; boxes are
		/// always created. Either way the change is then announced through the project, and other
		/// type ids are ignored.
		/// </summary>
		void PhysicalInfoCreated(int physicalId)
		{
			CaptureProject captureProject = Project;
			if (captureProject != null)
			{
				PhysicalInformationStateInfo pinfo = this.PhysicalInformation.GetPhysicalInfo(physicalId);
				if (pinfo != null)
				{
					Weltezo.Acw.Titan.PhysicalInfo info = pinfo.Info;
					if (info != null)
					{
						switch (info.TypeId)
						{
							case "PhysicalFixture":
								if (!this.captureController.AutoUpdate)
									break;
								this.captureController.CreateFixtureFromTitan(pinfo, info as PhysicalFixtureInformation);
								this.captureController.LiveDmx.RefreshDmx();
								captureProject.RaiseStageObjectsUpdated();
								return;
				
							case "PhysicalBox":
								this.captureController.CreateBoxFromTitan(pinfo, info as PhysicalBoxInformation);
								captureProject.RaiseStageObjectsUpdated();
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the project holds a non-null stage object with this id.
		/// </summary>
		void PhysicalInfoDeleted(int physicalId)
		{
			CaptureProject captureProject = Project;
			CaptureStageObject camera;

			if (captureProject != null && captureProject.TryFindStageObject(physicalId, out camera) && camera != null)
			{
				captureProject.DeleteStageObject(physicalId, false);
			}
		}

		/// <summary>
		/// Fixtures are tested first and boxes second, and a stage object of any other kind is left
		/// untouched. In each case the local info is synced from the stored info cast to the
		/// matching type, the values are pushed into the capture, and a move is raised.
		/// </summary>
		void PhysicalInfoUpdated(int physicalId)
		{
			CaptureProject captureProject = Project;
			CaptureStageObject camera;

			if (captureProject != null && captureProject.TryFindStageObject(physicalId, out camera) && camera != null)
			{
				CaptureFixture captureCamera = camera as CaptureFixture;
				if (captureCamera != null)
				{
					captureCamera.Info.Sync(this.PhysicalInformation.GetPhysicalInfo(physicalId).Info as PhysicalFixtureInformation);
					captureCamera.SetValuesInCapture();
					captureCamera.RaiseMoveInCapture();
				}
				else
				{
					CaptureBox captureBox = camera as CaptureBox;
					if (captureBox != null)
					{
						captureBox.Info.Sync(this.PhysicalInformation.GetPhysicalInfo(physicalId).Info as PhysicalBoxInformation);
						captureBox.SetValuesInCapture();
						captureBox.RaiseMoveInCapture();
					}
				}
			}
		}


		public CaptureVisualiserController CaptureController
		{
			get
			{
				return this.captureController;
			}

			set
			{
				// Same detach-then-attach order as the PhysicalInformation setter, applied to the
				// ProjectChanged subscription.
				if (this.captureController != null)
				{
					this.captureController.ProjectChanged -= new EventHandler(captureController_ProjectChanged);
				}

				this.captureController = value;

				if (this.captureController != null)
				{
					this.captureController.ProjectChanged += new EventHandler(captureController_ProjectChanged);
				}
			}
		}

		void captureController_ProjectChanged(object sender, EventArgs e)
		{
			// Goes through the Project setter, which resyncs only when the project reference
			// actually differs.
			this.Project = this.CaptureController.Project;
		}

		public CaptureProject Project
		{
			get
			{
				return this.project;
			}

			set
			{
				// Assigning the same project does nothing. Otherwise the StageObjectsUpdated
				// subscription moves to the new project and the map resyncs; assigning null
				// releases every handle through SyncStageObjects.
				if (this.project != value)
				{
					if (this.project != null)
					{
						this.project.StageObjectsUpdated -= new EventHandler(captureProject_StageObjectsUpdated);
					}

					this.project = value;

					if (this.project != null)
					{
						this.project.StageObjectsUpdated += new EventHandler(captureProject_StageObjectsUpdated);
					}

					this.SyncStageObjects();
				}
			}
		}

		private void captureProject_StageObjectsUpdated(object sender, EventArgs e)
		{
			SyncStageObjects();
		}

		/// <summary>
		/// Starts from the set of mapped ids and removes each id the project still has, mapping ids
		/// it lacks, so whatever remains belongs to objects the project no longer holds and is
		/// released. Example: the map holds {3, 5} and the project has objects 0, 3 and box 9.
		/// Object 0 is skipped, 3 is removed from the set, 9 gets a new handle, and 5 is left over
		/// and released.
		/// </summary>
		private void SyncStageObjects()
		{
			if (this.Project != null)
			{
				// A separate copy of the keys, so adding and removing map entries inside the loops
				// does not disturb enumeration of this set.
				Wintellect.PowerCollections.Set<int> ids = new Wintellect.PowerCollections.Set<int>(this.HandleMap.Keys.ToList());

				foreach (CaptureStageObject so in this.Project.GetStageObjects(false))
				{
					int id = so.Id;
					if (id != 0) // Zero is the "NONE" object created automatically
					{
						if (ids.Contains(id) == false)
						{
							this.GetHandle(id, so.TypeId);
						}
						else
						{
							ids.Remove(so.Id);
						}
					}
				}

				foreach (int id in ids)
				{
					this.RemoveFromHandleMap(id);
				}
			}
			else
			{
				// With no project every handle is released, and listeners are told even if the map
				// was already empty.
				this.ClearHandleMap();
				this.RaiseStageObjectsUpdated();
			}
		}

		public void StorePhysicalFixtureInfo(AcwTransactionToken token, int fixtureId, CaptureFixture newFixture)
		{
			PhysicalFixtureInformation captureFixtureInfo = newFixture.Info;
			// The fixture's info is tagged with the given fixture id, using system credentials,
			// before it is stored.
			captureFixtureInfo.LinkedTitanIdProperty.SetValue(fixtureId, MenuPropertyAuthorCredentials.System);

			this.PhysicalInformation.StoreInformation(token, captureFixtureInfo);
		}

		public void DeleteInformation(AcwTransactionToken token, int physicalId)
		{
			// Releases the handle before the stored information is deleted.
			this.RemoveFromHandleMap(physicalId);
			this.PhysicalInformation.DeleteInformation(token, physicalId);
		}

		public void DeleteAllInformation(AcwTransactionToken token)
		{
			// Releases all handles without raising StageObjectsUpdated, then deletes all stored
			// information.
			this.ClearHandleMap();
			this.PhysicalInformation.DeleteAllInformation(token);
		}

		public void UpdatePhysicalProperties(AcwTransactionToken token, List<UpdateStoreInfoProperty> newValues)
		{
			this.PhysicalInformation.UpdatePhysicalProperties(token, newValues);
		}

		public void StoreOrUpdatePhysicalPropertiesInTitan(AcwTransactionToken token, CaptureStageObject stageObject)
		{
			PhysicalInformationStateInfo captureFixturePhysicalInfo;
			// Looks up stored info by the object's info id and capture reference. When none is
			// found, the object's info is stored and then read back by the stage object's id. When
			// one is found, a zero info id is filled in from the stored one, and the legend, icon,
			// halo and user number are copied from the store. The object's info is then written
			// back under the stored physical id.
			if (this.PhysicalInformation.TryGetPhysicalInfo(stageObject.Info.Id, stageObject.Info.CaptureReference, out captureFixturePhysicalInfo) == false)
			{
				// Create new Info
				this.PhysicalInformation.StoreInformation(token, stageObject.Info as PhysicalInfo);
				captureFixturePhysicalInfo = this.GetPhysicalInfo(stageObject.Id);
			}
			else
			{
				// Update Physical Properties
				if (stageObject.Info.Id == 0)
				{
					stageObject.Info.Id = captureFixturePhysicalInfo.Info.Id;
				}
				stageObject.Info.Legend = captureFixturePhysicalInfo.Info.Legend;
				stageObject.Info.IconId = captureFixturePhysicalInfo.Info.IconId;
				stageObject.Info.Halo = captureFixturePhysicalInfo.Info.Halo;
				stageObject.Info.UserNumber = captureFixturePhysicalInfo.Info.UserNumber;
				this.PhysicalInformation.StoreOrUpdatePhysicalPropertiesInTitan(token, captureFixturePhysicalInfo.PhysicalId, stageObject.Info as PhysicalInfo);
			}
			// In both branches the stage object ends up holding the stored info object rather than
			// its own.
			stageObject.Info = captureFixturePhysicalInfo.Info as PhysicalInfo;
		}

		public PhysicalInformationStateInfo GetFixturePhysicalInfo(AcwTransactionToken token, int fixtureId, CaptureFixture captureFixture)
		{
			PhysicalInformationStateInfo fixtureinfo;

			// When no info exists for the fixture id, the fixture's info is tagged and stored,
			// then read back by its info id. When info exists, the fixture's local info is synced
			// from it instead, so both paths return the stored entry.
			if (!this.TryGetFixturePhysicalInfo(fixtureId, out fixtureinfo))
			{
				this.StorePhysicalFixtureInfo(token, fixtureId, captureFixture);
				fixtureinfo = this.PhysicalInformation.GetPhysicalInfo(captureFixture.Info.Id);
			}
			else
			{
				captureFixture.Info.Sync(fixtureinfo.Info);
			}

			return fixtureinfo;
		}

		public bool TryGetFixturePhysicalInfo(int fixtureId, out PhysicalInformationStateInfo info)
		{
			if (this.PhysicalInformation.TryGetPhysicalInfoByFixtureId(fixtureId, out info))
			{
				return true;
			}
			return false;
		}

		public PhysicalInformationStateInfo GetPhysicalInfo(int physicalId)
		{
			return this.PhysicalInformation.GetPhysicalInfo(physicalId);
		}

		public List<PhysicalInformationStateInfo> GetAllInfoItems()
		{
			return this.PhysicalInformation.GetAllInfoItems();
		}

		public AcwClientId GetLastClientUpdated()
		{
			return this.PhysicalInformation.GetLastClientUpdated();
		}

		public override void Dispose(bool disposing)
		{
			try
			{
				// Detaching the physical information and capture controllers stops their events
				// first. Clearing Project then resyncs with no project, which releases every
				// handle while HandleController is still set, and the finally block runs the base
				// dispose even if one of these steps throws.
				this.PhysicalInformation = null;
				this.CaptureController = null;
				this.Project = null;
			}

			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
