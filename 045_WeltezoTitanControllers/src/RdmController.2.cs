using System;
using System.Collections.Generic;
using System.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.RDM;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.CustomHandles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Rdm;
using Weltezo.Titan.Controllers.Session;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities;
using Weltezo.Acw.Events;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Notifications;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Controls the RDM system, allows the discovery, setting up of addressses and identification of RDM capable devices in the system.
	/// </summary>
	[MenuProvider("Rdm")]
	public class RdmController : InfoController<AcwUId>, ITitanController, IHandleFunctionProvider
	{
		#region Construction and Initialisation

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Weltezo.Titan.Controllers.RdmController"/> class.
		/// </summary>
		/// <param name="session">Session.</param>
		/// <param name="handleController">Handle controller.</param>
		/// <param name="fixtureController">Fixture controller.</param>
		public RdmController(ITitanSession session, HandleController handleController, FixtureController fixtureController) : base(true)
		{
			this.fixtureController = fixtureController;

			// Both controllers are stored before RegisterInterfaces, Reset and the poll timer run,
			// because those steps can reach members that use them.
			this.handleController = handleController;
			//Create ID Map that maps idx to Handle.
			this.TitanIdMap = new IdToHandleMap<AcwUId, RdmDeviceHandle>(handleController);
			// Handle actions for RdmDeviceHandle are sent to this controller.
			handleController.RegisterHandleActionsController(typeof(RdmDeviceHandle), this);

			// Setting the session wires up the connect and disconnect handlers before polling
			// begins.
			this.Session = session;

			this.RegisterInterfaces();
			this.Reset();

			this.StartPollTimer();

		}

		public override void RegisterInterfaces()
		{
			// Published under this name so menus can find the controller.
			base.Provider.RegisterProperty("Rdm.Controller", this);
			base.Provider.RegisterProvider(this);
		}

		protected override void RefreshProperties()
		{
			TitanIdMap.Refresh();
		}



		#region Disposal

		public override void Dispose(bool disposing)
		{
			try
			{
				// Clearing the map only on the first explicit dispose keeps a second call from
				// disposing it again.
				if (disposing && !this.disposed)
				{
					this.TitanIdMap = null;
				}
			}
			finally
			{
				// In finally, so the flag is set and the base dispose runs even if releasing the
				// map throws.
				this.disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion Disposal

		//The amount of poll cycles which will pass before a full refresh is performed.
		private int totalRefreshCounter = totalRefreshPollCount;
		private const int totalRefreshPollCount = 12;

		/// <summary>
		/// Gets all fixture models found over the RDM system.
		/// </summary>
		/// <value>The fixture models.</value>
		public IEnumerable<AcwFixtureModelInformation> FixtureModels
		{
			get
			{
				Dictionary<int, AcwFixtureModelInformation> fixtureModelMap = new Dictionary<int, AcwFixtureModelInformation>();
				
				foreach (var device in this.TitanRdm.Devices)
				{
					// One entry per model id. When several devices share a model, the first device
					// found supplies the details. Devices with no personality are left out.
					if(device.DmxPersonalityCount>0 && !fixtureModelMap.ContainsKey(device.DeviceModelId))
					{
						AcwFixtureModelInformation fixtureInfo = new AcwFixtureModelInformation();
						fixtureInfo.ModelId = device.DeviceModelId;
						fixtureInfo.Model = device.Model;
						fixtureInfo.Manufacturer = device.Manufacturer;
						fixtureModelMap.Add(fixtureInfo.ModelId,fixtureInfo);
							
					}
					
				}
				return fixtureModelMap.Values;
			}
		}

		/// <summary>
		/// Refreshes the rdm device list.
		/// </summary>
		[MenuAction("RefreshDevices", typeof(VoidHandler), null)]
		public void RefreshDevices()
		{
			if (TitanRdm != null)
			{

				foreach (RdmDeviceInformation deviceInfo in this.TitanRdm.Devices)
				{
					// Devices without their own personality are skipped unless a sub-device has
					// one.
					if(deviceInfo.DmxPersonalityCount<=0)
					{
						//We need a device, OR A SUBDEVICE with a personality
						//Find one, otherwise we do not add it
						if(deviceInfo.SubDevices.Any(item=>item.DmxPersonalityCount>0)==false)
						{
							continue;
						}
					}
					RdmDeviceHandle deviceHandle;
					// A handle is created only for ids not yet in the map, so repeated refreshes
					// do not claim duplicate handles.
					if (!TitanIdMap.TryGetValue(deviceInfo.Id, out deviceHandle))
					{
						deviceHandle = new RdmDeviceHandle("Unassigned", 0,0,deviceInfo.Id);
						handleController.ClaimUnassignedHandle(deviceHandle);
					}
				}

			}
		}


		/// <summary>
		/// The delegate signatures describe the menu action parameters.
		/// </summary>
		private delegate bool DoesDeviceExistHandler(AcwUId id);
		/// <summary>
		/// Does device exist.
		/// </summary>
		/// <returns><c>true</c>, if device exist was does, <c>false</c> otherwise.</returns>
		/// <param name="id">Identifier.</param>
		[MenuAction("DoesDeviceExist", typeof(DoesDeviceExistHandler))]
		public bool DoesDeviceExist (AcwUId id)
		{
			return TitanRdm.GetDevice (id) != null;
		}
		

		private delegate void IdentifyFixtureHandler(AcwUId id, bool enable);
		/// <summary>
		/// Identifies the fixture.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		[MenuAction("IdentifyFixture", typeof(IdentifyFixtureHandler))]
		public void IdentifyFixture(AcwUId id, bool enable)
		{
			TitanRdm.IdentifyDevice(id, enable);
		}


		/// <summary>
		/// Patches all RDM fixtures to available channels on desks that are not yet patched.
		/// </summary>
		/// <param name="group">Group.</param>
		/// <param name="patchedHandles">Patched handles.</param>
		[MenuAction ("QuickPatch", typeof(StringStringHandler))]
		public void QuickPatch (string group, string patchedHandles)
		{
			// The total counts every entry, including ones already patched or excluded. The count
			// starts at 1 and is advanced for every entry, so it ends at total + 1.
			PatchTotal = infoMap.Count;
			PatchCount = 1;
			foreach (var key in infoMap.Values) 
			{
				// Only entries that are unpatched and marked for inclusion are patched.
				if (key.IsPatched==false && key.IncludeInPatch==true) 
				{
					var changedDevices = new List<AcwUId>();
					var info = TitanRdm.GetPersonality(key.RdmInfo.Id);
					if (info != null) {
						// The assignment is set again before each patch call, so the device and
						// each of its sub-devices is patched using its own RDM address.
						fixtureController.Patch.CurrentDmxAssignment = new ObservableDmxAssignment (key.RdmInfo.DmxAddress.AbsoluteAddress ());
						fixtureController.PatchFixturesToVacantHandles (group, info.Manufacturer, info.Model, info.Mode, 1, key.RdmInfo.DmxFootprint,patchedHandles);
					}
					// The id is recorded even when no personality was found, so Titan is still
					// asked to refresh the device.
					changedDevices.Add(key.RdmInfo.Id);
					foreach (RdmDeviceInformation subDevice in key.RdmInfo.SubDevices) {

						info = TitanRdm.GetPersonality (subDevice.Id);
						if (info != null) {
							fixtureController.Patch.CurrentDmxAssignment = new ObservableDmxAssignment (subDevice.DmxAddress.AbsoluteAddress ());
							fixtureController.PatchFixturesToVacantHandles (group, info.Manufacturer, info.Model, info.Mode, 1, subDevice.DmxFootprint,patchedHandles);
						}
						changedDevices.Add(subDevice.Id);
					}
					// One update request is sent per patched device, covering the device and its
					// sub-devices.
					RequestUpdateFromTitan(changedDevices);
				}
				this.PatchCount++;

			}

		}


		/// <summary>
		/// Validates that the RDM device group corresponds to the mode and footprint currently on the control surface.
		/// (i.e. doesn't overlap or get in the way of the current patch)
		/// </summary>
		/// <param name="address">Start of the address range to check</param>
		/// <param name="channelCount">Number of channels to check</param>
		/// <param name="ignoreDevices">The devices to ignore when checking the block</param>
		/// <returns></returns>
		private bool ValidateRdmAddress(DmxAssignment address, int channelCount, HashSet<AcwUId> ignoreDevices)
		{
			int absoluteAddress = address.AbsoluteAddress();
			// The range is inclusive. Address 10 with 4 channels covers 10 to 13.
			int maxAbsoluteAddress = absoluteAddress + channelCount - 1;

			// Devices with no DMX address, and devices in ignoreDevices, take no part in the
			// check.
			foreach (RdmDeviceInformation deviceInfo in TitanRdm.Devices)
			{
				if (!ignoreDevices.Contains(deviceInfo.Id) && deviceInfo.DmxAddress != null)
				{
					// check addresses against every other device that is not fixture
					int deviceAddress = deviceInfo.DmxAddress.AbsoluteAddress();
					// This device's inclusive range, built the same way as the requested range.
					int deviceMaxAddress = deviceAddress + deviceInfo.DmxFootprint - 1;

					// check if they overlap
					if (deviceAddress <= maxAbsoluteAddress && deviceMaxAddress >= absoluteAddress)
						return false;

					// check if we overlap a single channel from start of fixtures channel range
					if (deviceAddress > absoluteAddress && deviceAddress <= maxAbsoluteAddress)
						return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Gets or sets the total number of items that will be patched.
		/// </summary>
		[MenuProperty("PatchTotal", LinkedUI = false)]
		private readonly MenuProperty<int> patchTotal = new MenuProperty<int>(0);
		/// <value>The patch total.</value>
		public int PatchTotal
		{
			get { return this.patchTotal.Value; }
			set { this.patchTotal.Value=value;}
		}


		/// <summary>
		/// Gets or sets the number of items patched so far.
		/// </summary>
		[MenuProperty("PatchCount", LinkedUI = false)]
		private readonly MenuProperty<int> patchCount = new MenuProperty<int>(0);
		/// <value>The patch count.</value>
		public int PatchCount
		{
			get { return this.patchCount.Value; }
			set { this.patchCount.Value=value;}
		}


		/// <summary>
		/// Starts the discovery.
		/// </summary>
		[MenuAction("StartDiscovery", typeof(VoidHandler))]
		public void StartDiscovery()
		{

			if (TitanRdm != null)
			{
				TitanRdm.StartDiscovery();
			}
		}

		/// <summary>
		/// Waits for discovery.
		/// </summary>

		[MenuAction("WaitForDiscovery", typeof(VoidHandler))]
		public void WaitForDiscovery()
		{

					//Sleep for 4s
					Thread.Sleep(4000);
				
		}
		private TitanHandleSelection<RdmDeviceHandle, AcwUId> selection = new TitanHandleSelection<RdmDeviceHandle, AcwUId>();
		/// <value>The selection.</value>
		public TitanHandleSelection<RdmDeviceHandle, AcwUId> Selection
		{
			get
			{
				return this.selection;
			}
		}

		
		/// <summary>
		/// Sets the DMX addresses from selected fixture.
		/// </summary>
		[MenuAction("SetDmxAddressesFromSelectedFixture", typeof(VoidHandler))]
		public void SetDmxAddressesFromSelectedFixture()
		{
			//Assuming we are dealing with a single selection
			DmxAssignment address = this.Selection.ContextHandle.Info.RdmInfo.DmxAddress;
			if (address != null)
			{
				CurrentDmxAssignment = new ObservableDmxAssignment(address.AbsoluteAddress());
			}
		}

		/// <summary>
		/// Validates the currently selected DMX address.
		/// </summary>
		[MenuAction("ValidateCurrentDmxAddress", typeof(VoidHandler))]
		public void ValidateCurrentDmxAddress()
		{
			// Starts at zero, so an empty selection checks a block of zero channels.
			int selectionDmxFootprint = 0;
			foreach (RdmDeviceHandle item in this.Selection)
			{
				if (item.Info != null && item.Info.RdmInfo != null)
				{
					selectionDmxFootprint += item.Info.RdmInfo.DmxFootprint;
				}
			}
			string message;
			// The selection is checked as one block as wide as the sum of its footprints. The
			// selected devices are ignored so they do not clash with their own current addresses.
			// The block must pass both the RDM device check and the desk patch check to count as
			// valid.
			this.CurrentDmxAssignmentValid =
				this.ValidateRdmAddress(this.CurrentDmxAssignment, selectionDmxFootprint, new HashSet<AcwUId>(Selection.SelectedItemsTitanIds()))
			    && fixtureController.Patch.ValidatePatchAddress(this.CurrentDmxAssignment, selectionDmxFootprint, out message);

		}

		

		/// <summary>
		/// Repatches the fixtures following the current DMX assignment.
		/// </summary>
		[MenuAction("RepatchSelectedFixtures", typeof(VoidHandler))]
		public void RepatchSelectedFixtures()
		{
			foreach (RdmDeviceHandle device in this.Selection)
			{
				this.TitanRdm.SetDmxAddress(device.TitanId, new DmxAssignment(this.CurrentDmxAssignment.AbsoluteAddress()));
				// Each device gets the current start address, then the start moves past that
				// device's footprint. Starting at 1 with footprints 16 and 8 gives addresses 1 and
				// 17, and leaves the start at 25. The address is sent before it is advanced, so
				// the order of these two lines matters.
				if (device.Info != null && device.Info.RdmInfo != null)
				{
					this.CurrentDmxAssignment = new ObservableDmxAssignment(this.CurrentDmxAssignment.AbsoluteAddress() + device.Info.RdmInfo.DmxFootprint);
				}
				
			}
			// Titan is asked to refresh the repatched devices once, after all of them are
			// readdressed, so their info items show the new addresses.
			RequestUpdateFromTitan(Selection.Select(handle=>handle.TitanId));
		}


		/// <summary>
		/// Selects the current DMX mode index on a fixture and reflects the change into the UI
		/// </summary>
		[Menus.MenuAction("ChangeDmxMode", typeof(StringHandler))]
		public void ChangeDmxMode(string mode)
		{
			int modeIndex;
			// Text that does not parse as an integer is ignored, and no request is sent.
			if(int.TryParse(mode,out modeIndex))
			{
				this.TitanRdm.SetDmxMode(new List<AcwUId>(this.Selection.Select(item=>item.TitanId)), modeIndex);
				this.RequestUpdateFromTitan (Selection.Select(handle=>handle.TitanId));
			}

		}

		/// <summary>
		/// Gets or sets the current DMX spacing.
		/// </summary>
		[MenuProperty("CurrentDmxSpacing", LinkedUI = false)]
		private readonly MenuProperty<int> currentDmxSpacing = new MenuProperty<int>(0);
		public int CurrentDmxSpacing
		{
			get { return this.currentDmxSpacing.Value; }
			set { this.currentDmxSpacing.Value = value; }
		}

		/// <summary>
		/// Gets or sets the current DMX spacing validity.
		/// </summary>
		[MenuProperty("CurrentDmxSpacingValid", LinkedUI = false)]
		private readonly MenuProperty<bool> currentDmxSpacingValid = new MenuProperty<bool>(true);
		public bool CurrentDmxSpacingValid
		{
			get { return this.currentDmxSpacingValid.Value; }
			set { this.currentDmxSpacingValid.Value = value; }
		}

		/// <summary>
		/// Handles changes made to the manual DMX spacing value via the UI text edit box.
		/// </summary>
		[MenuAction("UserChangedDmxSpacing", typeof(VoidHandler))]
		public void UserChangedDmxSpacing()
		{
		}


		[MenuProperty("CurrentDmxAssignment", LinkedUI = false)]
		private readonly MenuProperty<ObservableDmxAssignment> currentDmxAssignment
			= new MenuProperty<ObservableDmxAssignment>(new ObservableDmxAssignment(0));
		/// <value>The current dmx assignment.</value>
		public ObservableDmxAssignment CurrentDmxAssignment
		{
			get { return this.currentDmxAssignment.Value; }
			set { this.currentDmxAssignment.Value = value; }
		}

		/// <summary>
		/// Every new assignment object, including the one set at each step of
		/// RepatchSelectedFixtures, triggers revalidation.
		/// </summary>
		[MenuPropertyChanged("CurrentDmxAssignment")]
		private void CurrentDmxAssignment_ValueChanged (object sender, EventArgs args)
		{
			this.ValidateCurrentDmxAddress ();
		}

		[MenuProperty("CurrentDmxAssignmentValid", LinkedUI = false)]
		private readonly MenuProperty<bool> currentDmxAssignmentValid = new MenuProperty<bool>(true);
		/// <value>The current dmx assignment valid.</value>
		public bool CurrentDmxAssignmentValid
		{
			get { return this.currentDmxAssignmentValid.Value; }
			set { this.currentDmxAssignmentValid.Value = value; }
		}
		
		/// <summary>
		/// Gets the current supported modes.
		/// </summary>
		/// <returns>The modes.</returns>
		[MenuAction("CurrentModes", typeof(MenuItemsHandler))]
		public List<MenuItem> CurrentModes()
		{
			List<MenuItem> modeMenus = new List<MenuItem>();

			RdmDeviceHandle currentDeviceHandle = this.Selection.ContextHandle;
			// Without a context handle the list is empty.
			if (currentDeviceHandle != null && currentDeviceHandle.Info != null && currentDeviceHandle.Info.RdmInfo != null)
			{
				// Modes are numbered from 1. The item's value is the number as text, which
				// ChangeDmxMode parses back.
				for (int i = 1; i <= currentDeviceHandle.Info.RdmInfo.DmxPersonalityCount; i++)
				{
					string menuText = string.Format("Mode {0}", i);
					MenuItem item = new MenuItem( i.ToString(), menuText, menuText);
					modeMenus.Add(item);
				}
			}	
			return modeMenus;
			
		}
		

		#endregion Construction and Initialisation
		
		#region Session Management
		//Note:  This Identifier MUST remain static as controllers may be
		//recreated.
		/// <summary>
		/// Gets the name of the XML node.
		/// </summary>
		/// <value>The name of the XML node.</value>
		public override string XmlNodeName
		{
			get { return "rdmController"; }
		}

		/// <summary>
		/// Gets or sets the session.
		/// </summary>
		/// <value>The session.</value>
		public ITitanSession Session
		{
			get
			{
				return this.session;
			}

			// The old session's handlers are removed before the new session is wired up, so
			// handlers are never attached twice. Child controllers receive the value even when it
			// is null.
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
					if(controller is ITitanController)
					{
						ITitanController titanController = (ITitanController)controller;
						titanController.Session = value;
					}
				}
			}
		}

		protected TitanClientAdaptor<IRdmEvents, INotifyRdmEventsEvents> RdmEventsClient
		{
			get
			{
				return this.titanRdmEventsClient;
			}

			set
			{
				// The same client is not re-wired, which would remove its handler and add it back.
				if (this.titanRdmEventsClient != value)
				{
					if (this.titanRdmEventsClient != null)
					{
						this.titanRdmEventsClient.CallbackEvents.DeviceInfoUpdated -= this.RdmEvents_DeviceInfoUpdated;
					}

					this.titanRdmEventsClient = value;
					
					if (this.titanRdmEventsClient != null)
					{
						this.titanRdmEventsClient.CallbackEvents.DeviceInfoUpdated += this.RdmEvents_DeviceInfoUpdated;
					}
				}
			}
		}

		private ITitanSession session;
		
		private TitanClientAdaptor<IRdm, INullInterface> RdmClient;
		private TitanClientAdaptor<IRdmEvents, INotifyRdmEventsEvents> titanRdmEventsClient;

		//When the session is connected
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			this.RdmClient = Session.GetClient<IRdm>();
			//Whenever this is connected,register for events
			RdmEventsClient = this.Session.GetClient<IRdmEvents, INotifyRdmEventsEvents>(
				delegate(IRdmEvents c)
				{
					c.Subscribe(RdmEvents.DeviceInfoChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
					c.EventFrequency = 8;
				},
				delegate(IRdmEvents c)
				{
					c.UnSubscribeAll(this.Session.ClientId.ClientId);
				});
			
		}

		/// <summary>
		/// Called when Session is Disconnected
		/// </summary>
		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
	
			// After this, TitanRdm returns null. Members that check TitanRdm for null become
			// no-ops; the others would fail.
			this.RdmClient = null;
			RdmEventsClient = null;
		}

		/// <summary>
		/// Gets the titan RDM device.
		/// </summary>
		/// <value>The titan RDM device.</value>
		public virtual IRdm TitanRdm
		{
			get
			{
				
				// Null whenever there is no connected session.
				return this.RdmClient != null ? this.RdmClient.Client:null;
			}
		}
		#endregion Session Management
		
		#region Rdm Specific Interfaces

		/// <summary>
		/// Gets the RDM device info.
		/// </summary>
		/// <returns>The RDM device info.</returns>
		/// <param name="id">Identifier.</param>
		public RdmStateInfo GetRdmDeviceInfo(AcwUId id)
		{
			return (RdmStateInfo) this.GetInfoItem(id);
		}
		
		
		/// <summary>
		/// Creates the info item.
		/// </summary>
		/// <returns>The info item.</returns>
		protected override StateInfo CreateInfoItem()
		{
			return new RdmStateInfo();
		}

		/// <summary>
		/// Updates the info item, in the correct sync context.
		/// </summary>
		/// <param name="id">The idx.</param>
		/// <param name="info">The item to update.</param>
		protected override void UpdateInfoItemMarshalled(AcwUId id, StateInfo info)
		{
			// Without a connection nothing is updated and the info item keeps its last values.
			if (this.TitanRdm != null)
			{
				try
				{
					RdmStateInfo rdmInfo = (RdmStateInfo)info;
					//TITAN's information, without local "Additional Information"
					rdmInfo.RdmInfo = this.TitanRdm.GetDevice(id);
					if (rdmInfo.RdmInfo == null)
					{
						this.InfoItemDeleted(id);
						return;
					}
					
					// Devices without a DMX address are not checked, so DmxAddressConflict keeps
					// its earlier value.
					if (rdmInfo.RdmInfo.DmxAddress != null)
					{
						// A device is flagged as conflicting if it clashes with another RDM
						// device, ignoring itself, or with the console's patch. The patch check is
						// skipped when the first check already fails.
						rdmInfo.DmxAddressConflict = !this.ValidateRdmAddress(rdmInfo.RdmInfo.DmxAddress, rdmInfo.RdmInfo.DmxFootprint, new HashSet<AcwUId>(){rdmInfo.RdmInfo.Id})
											|| !fixtureController.Patch.ValidatePatchAddress(rdmInfo.RdmInfo.DmxAddress, rdmInfo.RdmInfo.DmxFootprint, out string message);
					}
                

                    // A device counts as having a personality if it or any of its sub-devices has
                    // one. The loop stops at the first sub-device that has one.
                    rdmInfo.HasPersonality = this.TitanRdm.GetPersonality(id) != null;
                    foreach (RdmDeviceInformation subDevice in rdmInfo.RdmInfo.SubDevices)
                    {
                        if(this.TitanRdm.GetPersonality(subDevice.Id) != null)
                        {
                            rdmInfo.HasPersonality = true;
                            break;
                        }
                    }

                    // Raised only after every field above is filled in, so listeners never see a
                    // half-updated item.
                    rdmInfo.OnUpdated();

					
				}
				catch(FaultException<TitanNotFoundException> ex)
				{
					ExceptionManager.LogException(ex,System.Diagnostics.TraceEventType.Information);
					this.InfoItemDeleted(id);
				}
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);

                }
			}
		}

#endregion
		
		#region RDM Specific Methods
        
		private void RequestUpdateFromTitan()
		{
			// Does nothing when not connected. Otherwise asks for all RDM handles, including
			// unassigned ones.
			if (TitanRdm != null)
				RequestUpdateFromTitan(this.GetAllHandles(typeof(RdmDeviceHandle), true).Select(handle=>((RdmDeviceHandle)handle).TitanId));
		}
		private void RequestUpdateFromTitan(AcwUId id)
		{
			RequestUpdateFromTitan(id.ToEnumerable());
		}
		private void RequestUpdateFromTitan(IEnumerable<AcwUId> ids)
		{
		// Communication failures are logged instead of thrown, so callers such as polling and
		// patching carry on.
		try
		{
			if (TitanRdm != null)
				TitanRdm.UpdateDeviceInfo(ids.ToList());
		}
		catch(CommunicationException ex)
		{
			ExceptionManager.LogException(ex,System.Diagnostics.TraceEventType.Error);
		}
		}
			

        /// <summary>
        /// Attempts to find a device handle for the device with the given id, or creates one if it exists already, and doesn't currently have one.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <returns>A device handle, or null if the device does not exist</returns>
        private RdmDeviceHandle GetDeviceHandle(AcwUId deviceId)
		{
			RdmDeviceHandle result = null;
			// Returns the mapped handle if there is one. Otherwise a handle is claimed only if
			// Titan still reports the device, and null is returned if it does not.
			if (TitanIdMap.TryGetValue(deviceId, out result))
				return result;
			else if(this.DoesDeviceExist(deviceId))
			{
				result = new RdmDeviceHandle("Unassigned",0,0,deviceId);
				handleController.ClaimUnassignedHandle(result);
			}

			return result;
		}
		
		/// <summary>
		/// Gets the info.
		/// </summary>
		/// <returns>The info.</returns>
		/// <param name="handle">Handle.</param>
		public StateInfo GetInfo(Handle handle)
		{
			RdmDeviceHandle rdmHandle = handle as RdmDeviceHandle;
			if (rdmHandle != null)
			{
				return GetInfoItem(rdmHandle.TitanId) as RdmStateInfo;
			}

			return null;
		}

		/// <summary>
		/// Registers the info client.
		/// </summary>
		/// <param name="client">Client.</param>
		/// <param name="handle">Handle.</param>
		public void RegisterInfoClient(object client, Handle handle)
		{
			RdmDeviceHandle rdmHandle = handle as RdmDeviceHandle;
			
			if (rdmHandle != null)
			{
				base.RegisterInfoClient(client, rdmHandle.TitanId);
			}
			
		}
		/// <summary>
		/// Des the register info client.
		/// </summary>
		/// <param name="client">Client.</param>
		/// <param name="handle">Handle.</param>
		public void DeRegisterInfoClient(object client, Handle handle)
		{
			RdmDeviceHandle rdmHandle = handle as RdmDeviceHandle;
			
			if (rdmHandle != null)
			{
				base.DeRegisterInfoClient(client, rdmHandle.TitanId);
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <returns>The description.</returns>
		/// <param name="handle">Handle.</param>
		/// <param name="shortDescription">If set to <c>true</c> short description.</param>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			// Short form is the model only. Long form is manufacturer, model and legend.
			RdmDeviceHandle rdmHandle = handle as RdmDeviceHandle;
			if (rdmHandle != null)
			{
				return shortDescription ? rdmHandle.Info.RdmInfo.Model : string.Format("{0} {1}:{2}", rdmHandle.Info.RdmInfo.Manufacturer, rdmHandle.Info.RdmInfo.Model, rdmHandle.Legend);
			}

			return string.Empty;
		}

		/// <summary>
		/// Delete the specified handle using the specified transaction token.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		public void Delete(AcwTransactionToken token, Handle handle)
		{
			// Can not delete RDM devices.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copy the specified srcHandle using the specified token and destGroup, destPage, destIndex and copyLegend.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="srcHandle">Source handle.</param>
		/// <param name="destGroup">Destination group.</param>
		/// <param name="destPage">Destination page.</param>
		/// <param name="destIndex">Destination index.</param>
		/// <param name="copyLegend">If set to <c>true</c> copy legend.</param>
		public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
		{
			// Can not copy RDM devices.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Move the specified srcHandle using the specified token and destGroup, destPage, destIndex and swapIfRequired.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="srcHandle">Source handle.</param>
		/// <param name="destGroup">Destination group.</param>
		/// <param name="destPage">Destination page.</param>
		/// <param name="destIndex">Destination index.</param>
		/// <param name="swapIfRequired">If set to <c>true</c> swap if required.</param>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			// Can not move RDM devices.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Link the specified fixture token, srcHandle, destGroup, destPage and destIndex.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="srcHandle">Source handle.</param>
		/// <param name="destGroup">Destination group.</param>
		/// <param name="destPage">Destination page.</param>
		/// <param name="destIndex">Destination index.</param>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			// Linking not supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines whether this instance is allowed group the specified handle and group.
		/// </summary>
		/// <returns><c>true</c> if this instance is allowed group the specified handle and group; otherwise, <c>false</c>.</returns>
		/// <param name="handle">Handle.</param>
		/// <param name="group">Group.</param>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			// RDM handles are never allowed into any group.
			return false;
		}

		/// <summary>
		/// Sets the notes.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		/// <param name="newNotes">New notes.</param>
		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
		}

		/// <summary>
		/// Gets the notes.
		/// </summary>
		/// <returns>The notes.</returns>
		/// <param name="handle">Handle.</param>
		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		/// <summary>
		/// Sets the legend.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		/// <param name="newLegend">New legend.</param>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{

			// A direct cast, so a handle of any other type throws InvalidCastException.
			RdmDeviceHandle rdmHandle = (RdmDeviceHandle)handle;
			this.TitanRdm.SetDeviceLabel(rdmHandle.TitanId, newLegend);
			
		}

		/// <summary>
		/// Gets the legend.
		/// </summary>
		/// <returns>The legend.</returns>
		/// <param name="handle">Handle.</param>
		public string GetLegend(Handle handle)
		{
			RdmDeviceHandle rdmHandle = handle as RdmDeviceHandle;
			if (rdmHandle != null)
			{
				return rdmHandle.Info.RdmInfo.Label;
			}

			return string.Empty;
		}

		/// <summary>
		/// Sets the icon identifier.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		/// <param name="iconId">Icon identifier.</param>
		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			// Icons not supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the icon identifier.
		/// </summary>
		/// <returns>The icon identifier.</returns>
		/// <param name="handle">Handle.</param>
		public int GetIconId(Handle handle)
		{
			// Icons not supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sets the halo.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		/// <param name="newHalo">New halo.</param>
		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			// Halo Colour not supported
		}

		/// <summary>
		/// Gets the halo colour.
		/// </summary>
		/// <returns>The halo colour.</returns>
		/// <param name="handle">Handle.</param>
		/// <param name="haloView">Halo view.</param>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			// Halo colours are not supported for RDMS.

			return AcwColour.Empty;
		}

		/// <summary>
		/// Gets the user number.
		/// </summary>
		/// <returns>The user number.</returns>
		/// <param name="handle">Handle.</param>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			// User numbers not supported.

			return AcwUserNumber.Empty;
		}

		/// <summary>
		/// Determines whether this instance is user number free the specified handle and userNumber.
		/// </summary>
		/// <returns><c>true</c> if this instance is user number free the specified handle and userNumber; otherwise, <c>false</c>.</returns>
		/// <param name="handle">Handle.</param>
		/// <param name="userNumber">User number.</param>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			// User numbers always return false.
			return false;
		}

		/// <summary>
		/// Gets the first free user number.
		/// </summary>
		/// <returns>The next free user number.</returns>
		/// <param name="handle">Handle.</param>
		/// <param name="start">Start.</param>
		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			// User Numbers not supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets a value indicating whether user numbers can be set on this instance.
		/// </summary>
		/// <value><c>true</c> if this instance can set user number; otherwise, <c>false</c>.</value>
		public bool CanSetUserNumber
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the user number.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handle">Handle.</param>
		/// <param name="userNumber">User number.</param>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			// User Numbers can not be set on RDMS.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sets the user numbers.
		/// </summary>
		/// <param name="token">Token.</param>
		/// <param name="handles">Handles.</param>
		/// <param name="idToUserNumber">Identifier to user number.</param>
		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			// Can not set user numbers on RDMS.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the user number mapping.
		/// </summary>
		/// <returns>The user number mapping.</returns>
		/// <param name="handles">Handles.</param>
		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			// User numbers not supported.

			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the sequential user number mapping.
		/// </summary>
		/// <returns>The sequential user number mapping.</returns>
		/// <param name="handles">Handles.</param>
		/// <param name="handlesToIgnore">Handles to ignore.</param>
		/// <param name="start">Start.</param>
		/// <param name="first">If set to <c>true</c> first.</param>
		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			// Sequential user numbers not supported.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets all handles.
		/// </summary>
		/// <returns>The all handles.</returns>
		/// <param name="handleType">Handle type.</param>
		/// <param name="includeUnassignedHandles">If set to <c>true</c> include unassigned handles.</param>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			// Device handles are refreshed before the map is read, so newly discovered devices are
			// included. Returns null for any other handle type or once the map has been cleared.
			if (TitanIdMap != null && handleType == typeof(RdmDeviceHandle))
			{
				this.RefreshDevices();
				return TitanIdMap.AllHandles;
			}

			return null;
		}

		/// <summary>
		/// Gets the handle from user number.
		/// </summary>
		/// <returns>The handle from user number.</returns>
		/// <param name="userNumber">User number.</param>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			// User Number not supported.

			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the handle from identifier.
		/// </summary>
		/// <returns>The handle from identifier.</returns>
		/// <param name="id">Identifier.</param>
		public Handle GetHandleFromId(int id)
		{
			// Lookup by integer identifier not supported.
			throw new NotSupportedException();
		}
		#endregion RDM Specific Methods

		#region State Management

		/// <summary>
		/// Gets the titan identifier map.
		/// </summary>
		/// <value>The titan identifier map.</value>
		private IdToHandleMap<AcwUId, RdmDeviceHandle> TitanIdMap
		{

			get
			{
				return this.titanIdMap;
			}

			set
			{
				// Replacing the map disposes the previous one, so setting it to null in Dispose
				// also releases it.
				if (this.titanIdMap != null)
				{
					this.titanIdMap.Dispose();
				}

				this.titanIdMap = value;
			}
		}

		private bool disposed;
		private IdToHandleMap<AcwUId, RdmDeviceHandle> titanIdMap;
		private FixtureController fixtureController;
		private HandleController handleController;

		#endregion State Management
		
        #region Clock and Poll Implementation
		/// <summary>
		/// Gets a value indicating whether this instance poll required.
		/// </summary>
		/// <value><c>true</c> if this instance poll required; otherwise, <c>false</c>.</value>
		protected override bool PollRequired
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the poll time.
		/// </summary>
		/// <value>The poll time.</value>
		protected override TimeSpan PollTime
		{
			// Base poll interval. Full refreshes are further divided by the counter in InfoPoll.
			get { return TimeSpan.FromMilliseconds(5000); }
		}


		/// <summary>
		/// Infoes the poll.
		/// </summary>
		/// <param name="state">State.</param>
		protected override void InfoPoll(object state)
		{
			// Exceptions are logged here rather than thrown, so one failed poll does not stop
			// later polls.
			try
			{
				// A full refresh runs only once the counter has counted down from
				// totalRefreshPollCount to zero. With 12 and a 5000 ms poll, that is every 13th
				// poll, about 65 seconds. The polls in between only decrement the counter.
				if (this.totalRefreshCounter <= 0)
				{
					//Do a complete refresh of RDM devices
					base.InfoPoll(state);
					// Reset after the refresh, so a failed refresh goes to the catch below and is
					// retried on the next poll instead of waiting a full cycle.
					this.totalRefreshCounter = totalRefreshPollCount;
				}
				else
				{
					//Count down to the next complete refresh
                    totalRefreshCounter--;
				}
			}
			catch (Exception ex)
			{
				// Log exceptions.
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
			}
		}

		/// <summary>
		/// Polls the update info item.
		/// </summary>
		/// <param name="id">Idx.</param>
		protected override void PollUpdateInfoItem(AcwUId id)
		{
			// A per-item poll only asks Titan for fresh data. Results arrive later through the
			// device-info event.
			this.RequestUpdateFromTitan(id);
		}
		
		#endregion

		void RdmEvents_DeviceInfoUpdated (object sender, DeviceInfoUpdatedEventArgs e)
		{
			// Events with missing data are ignored.
			if(e!=null && e.RdmInfo!=null && e.RdmInfo.Items!=null)
			{
				foreach(RdmEventData item in e.RdmInfo.Items.Values)
				{
					// Events can name devices that have no handle yet, so this may claim a new
					// one.
					RdmDeviceHandle handle = this.GetDeviceHandle(item.Id);
					if(handle!=null && handle.Info!=null)
					{
						//Performing an update asynchronously of one device at time,
						//as we want a finer update than the "whole caboodle"
						UpdateInfoItemAsync(item.Id);
					}
				}
			}
		}
		#region ITitanController implementation


		/// <summary>
		/// Synchroniseh the handles with titan.
		/// </summary>
		/// <param name="handleType">Handle type.</param>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
			// Handle Type should be RDM.
		}

		/// <summary>
		/// Mutates the handle.
		/// </summary>
		/// <returns>The handle.</returns>
		/// <param name="token">Token.</param>
		/// <param name="sourceHandle">Source handle.</param>
		/// <param name="targetType">Target type.</param>
		public Weltezo.Titan.Controllers.Handles.Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			// Mutating RDM handles not supported.
			throw new NotSupportedException();
		}

		#endregion
		
	}
}
