namespace Weltezo.Titan.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;

	using Acw;
	using Acw.Events;
	using Acw.Titan;
	using Acw.Titan.Clients;
	using Acw.Titan.RDM;
	using General.ExceptionHandling;
	using General.Utilities;

	using Menus;

	using System.Collections;
	using Weltezo.Titan.Controllers.CustomHandles;
	using Weltezo.Titan.Controllers.Rdm;
	using Weltezo.Titan.Controllers.Session;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Info;

	/// <summary>
	/// This controller manages the RDM devices found on the network.
	/// </summary>
	[MenuProvider("Rdm")]
	public class RdmController : InfoController<AcwUId>, ITitanController, IHandleFunctionProvider
	{
		/// <summary>
		/// Dependant controller for a dummy fixture model.
		/// </summary>
		private FixtureController fixtureController;

		/// <summary>
		/// Dependant controller for handle types.
		/// </summary>
		private HandleController handleController;

		/// <summary>
		/// Maps titan ids to handles.
		/// </summary>
		private IdToHandleMap<AcwUId, RdmDeviceHandle> titanIdMap;

		/// <summary>
		/// For detecting redundant calls.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// If the selection changes.
		/// </summary>
		private const string SelectionChangedEvent = "Rdm.SelectionChanged";

		/// <summary>
		/// Backing store for the menu property.
		/// </summary>
		[MenuProperty("PatchTotal", false)]
		private readonly MenuProperty<int> patchTotal = new MenuProperty<int>(0);

		/// <summary>
		/// Backing store for patch count.
		/// </summary>
		[MenuProperty("PatchCount", false)]
		private readonly MenuProperty<int> patchCount = new MenuProperty<int>(0);

		/// <summary>
		/// Backing store for the menu property.
		/// </summary>
		private TitanHandleSelection<RdmDeviceHandle, AcwUId> selection = new TitanHandleSelection<RdmDeviceHandle, AcwUId>();

		/// <summary>
		/// Backing store for the menu property.
		/// </summary>
		[MenuProperty("CurrentDmxSpacing", false)]
		private readonly MenuProperty<int> currentDmxSpacing = new MenuProperty<int>(0);

		/// <summary>
		/// Backing store for the menu property.
		/// </summary>
		[MenuProperty("CurrentDmxSpacingValid", false)]
		private readonly MenuProperty<bool> currentDmxSpacingValid = new MenuProperty<bool>(true);

		/// <summary>
		/// The backing store for CurrentDmxAssignment.
		/// </summary>
		[MenuProperty("CurrentDmxAssignment", false)]
		private readonly MenuProperty<ObservableDmxAssignment> currentDmxAssignment = new MenuProperty<ObservableDmxAssignment>(new ObservableDmxAssignment(0));

		/// <summary>
		/// Backing store for the menu property.
		/// </summary>
		[MenuProperty("CurrentDmxAssignmentValid", false)]
		private readonly MenuProperty<bool> currentDmxAssignmentValid = new MenuProperty<bool>(true);

		/// <summary>
		/// The connection to the titan session.
		/// </summary>
		private ITitanSession session;

		/// <summary>
		/// The client for sending commands to the rdm object.
		/// </summary>
		private TitanClientAdaptor<IRdm, INullInterface> RdmClient;

		/// <summary>
		/// The client for receiving events from the rdm object.
		/// </summary>
		private TitanClientAdaptor<IRdmEvents, INotifyRdmEventsEvents> titanRdmEventsClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="RdmController"/> class.
		/// </summary>
		/// <param name="session">The Titan session.</param>
		/// <param name="handleController">The titan device handle controller.</param>
		/// <param name="fixtureController">The dummy fixture model controller.</param>
		public RdmController(ITitanSession session, HandleController handleController, FixtureController fixtureController)
			: base(true)
		{
			this.fixtureController = fixtureController;
			this.handleController = handleController;
			this.TitanIdMap = new IdToHandleMap<AcwUId, RdmDeviceHandle>(handleController);
			handleController.RegisterHandleActionsController(typeof(RdmDeviceHandle), this);
			// Assigning through the property attaches the connect and disconnect handlers. The RDM
			// clients only exist after Connected fires.
			this.Session = session;
			this.RegisterInterfaces();
			this.Reset();

			// Polling starts only after the interfaces are registered and the state is reset.
			this.StartPollTimer();

			this.Selection.Changed += this.Selection_Changed;
		}

		/// <summary>
		/// Register interfaces
		/// </summary>
		public override void RegisterInterfaces()
		{
			this.Provider.RegisterProperty("Rdm.Controller", this);
			this.Provider.RegisterProvider(this);
			this.Provider.TryRegisterEvent(SelectionChangedEvent);
		}

		/// <summary>
		/// Refreshes the views of the properties in the DataBinding provider on the list of properties in the Menu provider.
		/// </summary>
		protected override void RefreshProperties()
		{
			this.TitanIdMap.Refresh();
		}

		/// <summary>
		/// When overriden, handles the Dispose logic
		/// of releasing both managed and unmanaged resources used by this instance.
		/// </summary>
		/// <param name="disposing">Indicates whether the method was invoked from the IDisposable implementation.</param>
		public override void Dispose(bool disposing)
		{
			try
			{
				// The map's setter disposes the old map, so assigning null releases it. The flag
				// keeps a second call from doing this again.
				if (disposing && !this.disposed)
				{
					// Free managed resources here
					this.TitanIdMap = null;
				}
			}
			finally
			{
				// Runs even if releasing the map throws, so the base class is always disposed.
				this.disposed = true;
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Gets all known Fixture models.
		/// </summary>
		/// <value>The fixture mode list.</value>
		public IEnumerable<AcwFixtureModelInformation> FixtureModels
		{
			get
			{
				var models = new Dictionary<int, AcwFixtureModelInformation>();
				// Only devices with fetched info count. A model is listed only if a device has at
				// least one DMX personality, and one entry is kept per model id, taken from the
				// first device seen.
				foreach (RdmDeviceInformation device in this.TitanIdMap.AllHandles.Where(h => { return this.InfoItemExists(h.TitanId) && (h.Info.RdmInfo != null); }).Select(h => { return h.Info.RdmInfo; }))
				{
					if (device.DmxPersonalityCount > 0 && !models.ContainsKey((int)device.DeviceModelId))
					{
						var model = new AcwFixtureModelInformation();
						model.ModelId = (int)device.DeviceModelId;
						model.Model = device.Model;
						model.Manufacturer = device.Manufacturer;
						models.Add(model.ModelId, model);
					}
				}

				return models.Values;
			}
		}

		/// <summary>
		/// Refreshes the handle list and sets handles for all known fixtures.
		/// </summary>
		[MenuAction("RefreshDevices", typeof(VoidHandler))]
		public void RefreshDevices()
		{
			if (this.TitanRdm != null)
			{
				foreach (var device in this.TitanRdm.Devices)
				{
					// Devices with no DMX personality, either on themselves or on any sub device,
					// cannot be patched and get no handle.
					if (device.DmxPersonalityCount <= 0 && !device.SubDevices.Any(item => { return item.DmxPersonalityCount > 0; }))
					{
						continue;
					}

					// Ensure that there is a handle for this device
					RdmDeviceHandle handle;
					if (!this.TitanIdMap.TryGetValue(device.Id, out handle))
					{
						// Add the new device
						handle = new RdmDeviceHandle("Unassigned", 0, 0, device.Id);
						// New devices get a handle with group "Unassigned" and zeros, and the
						// handle controller takes ownership of it.
						this.handleController.ClaimUnassignedHandle(handle);
					}
				}
			}
		}

		/// <summary>
		/// A delegate for the does device exist menu action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>True if the device exists.</returns>
		private delegate bool DoesDeviceExistHandler(AcwUId id);

		/// <summary>
		/// Return true if a device exists with the specified id
		/// </summary>
		/// <param name="id">Deivice Id</param>
		/// <returns>True if the device exists.</returns>
		[MenuAction("DoesDeviceExist", typeof(DoesDeviceExistHandler))]
		public bool DoesDeviceExist(AcwUId id)
		{
			return this.TitanRdm.GetDevice(id) != null;
		}

		/// <summary>
		/// A delegate for the IdentifyFixture menu action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="enable">If set to <c>true</c> [enable].</param>
		private delegate void IdentifyFixtureHandler(AcwUId id, bool enable);

		/// <summary>
		/// Identify the given RDM device
		/// </summary>
		/// <param name="id">Device Id</param>
		/// <param name="enable">True to start identification, false to stop</param>
		[MenuAction("IdentifyFixture", typeof(IdentifyFixtureHandler))]
		public void IdentifyFixture(AcwUId id, bool enable)
		{
			this.TitanRdm.IdentifyDevice(id, enable);
		}

		/// <summary>
		/// Find the number of fixtures to Patch
		/// </summary>
		/// <returns>The number of fixtures to patch</returns>
		[MenuAction("GetFixturesToPatch")]
		public int GetFixturesToPatch()
		{
			// Uses the same condition as QuickPatch, so it gives the number of devices QuickPatch
			// would patch.
			return this.infoMap.Values.OfType<RdmStateInfo>().Count(device => { return !device.IsPatched && device.IncludeInPatch; });
		}

		/// <summary>
		/// Patches all not patched fixture from RDM and pass the handle selection to the fixture controller patch function
		/// </summary>
		/// <param name="group">Group containing all fixture</param>
		/// <param name="patchedHandles">Handle selction (e.g. 5.1.1 ... Thru)</param>
		[MenuAction("QuickPatch", "Patch RDM Fixtures")]
		public void QuickPatch(string group, string patchedHandles)
		{
			// The total counts every info item, not only the unpatched ones, and the count starts
			// at 1 and rises for skipped devices too. With 3 devices the count reads 1, 2, 3 and
			// ends at 4.
			this.PatchTotal = this.infoMap.Count;
			this.PatchCount = 1;
			foreach (var device in this.infoMap.Values.OfType<RdmStateInfo>())
			{
				#region Patch not patched fixtures
				if (!device.IsPatched && device.IncludeInPatch)
				{
					var ids = new List<AcwUId>();

					// Patch the device parent
					var personality = this.TitanRdm.GetPersonality(device.RdmInfo.Id);
					// Each parent and each sub device is patched as a single fixture, at its own
					// RDM start address and footprint, so the console patch lines up with the
					// device. Devices without a personality are not patched.
					if (personality != null)
					{
						this.fixtureController.Patch.CurrentDmxAssignment = new ObservableDmxAssignment(device.RdmInfo.DmxAddress.AbsoluteAddress());
						this.fixtureController.PatchFixturesToVacantHandles(group, personality.Manufacturer, personality.Model, personality.Mode, 1, device.RdmInfo.DmxFootprint, patchedHandles);
					}

					// The id is collected even without a personality, so every device visited is
					// still refreshed afterwards.
					ids.Add(device.RdmInfo.Id);

					// Patch the sub devices
					foreach (var subDevice in device.RdmInfo.SubDevices)
					{
						personality = this.TitanRdm.GetPersonality(subDevice.Id);
						if (personality != null)
						{
							this.fixtureController.Patch.CurrentDmxAssignment = new ObservableDmxAssignment(subDevice.DmxAddress.AbsoluteAddress());
							this.fixtureController.PatchFixturesToVacantHandles(group, personality.Manufacturer, personality.Model, personality.Mode, 1, subDevice.DmxFootprint, patchedHandles);
						}

						ids.Add(subDevice.Id);
					}

					#endregion Patch not patched fixtures
					// Refresh device
					this.RequestUpdateFromTitan(ids);
				}

				// Advances for every device, patched or skipped, so the count tracks the position
				// in the list.
				this.PatchCount++;
			}
		}

		/// <summary>
		/// Validates the RDM addresses.
		/// </summary>
		private void ValidateRdmAddresses()
		{
			// Validate each device
			foreach (RdmDeviceHandle handle in this.TitanIdMap.AllHandles.Where(h => { return this.InfoItemExists(h.TitanId); }))
			{
				if (this.ValidateRdmAddress(handle.Info))
				{
					handle.Info.OnUpdated();
				}
			}
		}

		/// <summary>
		/// Validates the RDM addresses.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <returns>True if the DMX address conflict for the device changed.</returns>
		private bool ValidateRdmAddress(RdmStateInfo info)
		{
			bool conflict = false;
			// A device is in conflict if its range overlaps another RDM device or is rejected by
			// the console patch. Devices without info or address are never in conflict.
			if (info.RdmInfo != null && info.RdmInfo.DmxAddress != null)
			{
				// Validate the address
				conflict = this.ValidateRdmAddress(info.RdmInfo.DmxAddress, info.RdmInfo.DmxFootprint, new HashSet<AcwUId>() { info.RdmInfo.Id }) == false || this.fixtureController.Patch.ValidatePatchAddress(info.RdmInfo.DmxAddress, info.RdmInfo.DmxFootprint, out string description) == false;
			}

			// The result is true only when the flag flips, so callers raise OnUpdated just for
			// devices whose state changed.
			if (conflict != info.DmxAddressConflict)
			{
				info.DmxAddressConflict = conflict;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Validates the given DMX address to ensure that it doesn't conflict with any known RDM devices
		/// </summary>
		/// <param name="address">The new DMX address.</param>
		/// <param name="channelCount">The number of DMX channels that the new address would require.</param>
		/// <param name="ignoreDevices">A list of Ids of devices that should be ignored.</param>
		/// <returns>True if the given address is valid.</returns>
		private bool ValidateRdmAddress(DmxAssignment address, int channelCount, HashSet<AcwUId> ignoreDevices)
		{
			// Both ranges are inclusive. A start of 1 with 12 channels gives 1..12.
			int rdmStart = address.AbsoluteAddress();
			int rdmEnd = rdmStart + channelCount - 1;

			foreach (RdmDeviceInformation device in this.TitanIdMap.AllHandles.Where(h => { return this.InfoItemExists(h.TitanId) && (h.Info.RdmInfo != null); }).Select(h => { return h.Info.RdmInfo; }))
			{
				// Ignored ids keep a device, or the whole selection, from clashing with its own
				// present range. Devices without an address take up no channels.
				if (ignoreDevices.Contains(device.Id) || device.DmxAddress == null)
				{
					continue;
				}

				int deviceStart = device.DmxAddress.AbsoluteAddress();
				int deviceEnd = deviceStart + device.DmxFootprint - 1;

				// Two inclusive ranges clash when each starts no later than the other ends. 1..12
				// against 12..19 clashes on channel 12, while 1..12 against 13..19 does not.
				if (deviceStart <= rdmEnd && deviceEnd >= rdmStart)
				{
					return false;
				}
				else if (deviceStart > rdmStart && deviceStart <= rdmEnd)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets or sets the total number of fixtures that need to be patched
		/// </summary>
		public int PatchTotal
		{
			get
			{
				return this.patchTotal.Value;
			}

			set
			{
				this.patchTotal.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the current number of patched fixtures
		/// </summary>
		public int PatchCount
		{
			get
			{
				return this.patchCount.Value;
			}

			set
			{
				this.patchCount.Value = value;
			}
		}

		/// <summary>
		/// Start device discovery.
		/// </summary>
		[MenuAction("StartDiscovery", typeof(VoidHandler))]
		public void StartDiscovery()
		{
			if (this.TitanRdm != null)
			{
				this.TitanRdm.StartDiscovery();
			}
		}

		/// <summary>
		/// Wait for device discovery to finish.
		/// </summary>
		[MenuAction("WaitForDiscovery", typeof(VoidHandler))]
		public void WaitForDiscovery()
		{
			// This always blocks the calling thread for a fixed 4 seconds, whether or not
			// discovery has finished.
			Thread.Sleep(4000);
		}

		/// <summary>
		/// Gets the Titan ID selection.
		/// </summary>
		/// <value>The selection.</value>
		public TitanHandleSelection<RdmDeviceHandle, AcwUId> Selection
		{
			get { return this.selection; }
		}

		/// <summary>
		/// Selections the changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Weltezo.Titan.Controllers.Handles.HandleSelectionChangedEventArgs{Titan.Controllers.CustomHandles.RdmDeviceHandle}"/> event argument.</param>
		private void Selection_Changed(object sender, HandleSelectionChangedEventArgs<RdmDeviceHandle> e)
		{
			this.Provider.BeginFireEvent(SelectionChangedEvent);
		}

		/// <summary>
		/// Sets the DMX addresses from selected fixture.
		/// </summary>
		[MenuAction("SetDmxAddressesFromSelectedFixture", typeof(VoidHandler))]
		public void SetDmxAddressesFromSelectedFixture()
		{
			RdmDeviceHandle firstHandle = this.Selection.FirstSelected;

			if (firstHandle != null && firstHandle.Info != null && firstHandle.Info.RdmInfo != null && firstHandle.Info.RdmInfo.DmxAddress != null)
			{
				this.CurrentDmxAssignment = new ObservableDmxAssignment(firstHandle.Info.RdmInfo.DmxAddress.AbsoluteAddress());
			}
		}

		/// <summary>
		/// Validates the current DMX address.
		/// </summary>
		[MenuAction("ValidateCurrentDmxAddress", typeof(VoidHandler))]
		public void ValidateCurrentDmxAddress()
		{
			// The spacing is the sum of the selected footprints, because RepatchSelectedFixtures
			// lays the devices out back to back. Footprints 12 and 16 from address 1 check
			// channels 1..28. An empty selection checks a spacing of 0.
			int totalSpacing = 0;
			foreach (RdmDeviceHandle handle in this.Selection)
			{
				if (handle.Info != null && handle.Info.RdmInfo != null)
				{
					totalSpacing += handle.Info.RdmInfo.DmxFootprint;
				}
			}

			// The selected devices are ignored here, since they are the ones being moved.
			this.CurrentDmxAssignmentValid = this.ValidateRdmAddress(CurrentDmxAssignment, totalSpacing, new HashSet<AcwUId>(this.Selection.SelectedItemsTitanIds())) && this.fixtureController.Patch.ValidatePatchAddress(CurrentDmxAssignment, totalSpacing, out string description);
		}

		/// <summary>
		/// Change the dmx address of the selected rdm device
		/// </summary>
		[MenuAction("RepatchSelectedFixtures", typeof(VoidHandler))]
		public void RepatchSelectedFixtures()
		{
			foreach (RdmDeviceHandle handle in this.Selection)
			{
				// Each device takes the current address, which then moves on by that device's
				// footprint. From 1 with footprints 12 and 16, the devices get 1 and 13 and the
				// current address ends at 29. Addresses follow the selection's order.
				this.TitanRdm.SetDmxAddress(handle.TitanId, new DmxAssignment(CurrentDmxAssignment.AbsoluteAddress()));
				if (handle.Info != null && handle.Info.RdmInfo != null)
				{
					this.CurrentDmxAssignment = new ObservableDmxAssignment(CurrentDmxAssignment.AbsoluteAddress() + handle.Info.RdmInfo.DmxFootprint);
				}
			}

			// One refresh for the whole selection, after all addresses have been sent.
			this.RequestUpdateFromTitan(this.Selection.Select(handle => { return handle.TitanId; }));
		}

		/// <summary>
		/// Change the dmx mode of the selected rdm device
		/// </summary>
		/// <param name="mode">dmx mode</param>
		[MenuAction("ChangeDmxMode", typeof(StringHandler))]
		public void ChangeDmxMode(string mode)
		{
			int ipMode;
			// Mode strings that are not numeric are ignored without error. CurrentModes supplies
			// 1-based numbers as item keys.
			if (int.TryParse(mode, out ipMode))
			{
				this.TitanRdm.SetDmxMode(new List<AcwUId>(this.Selection.Select(item => { return item.TitanId; })), ipMode);
				this.RequestUpdateFromTitan(this.Selection.Select(handle => { return handle.TitanId; }));
			}
		}
		
		/// <summary>
		/// Gets or sets the current dmx spacing.
		/// </summary>
		/// <value>The current dmx spacing.</value>
		public int CurrentDmxSpacing
		{
			get
			{
				return this.currentDmxSpacing.Value;
			}
			
			set
			{
				this.currentDmxSpacing.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the current dmx spacing valid.
		/// </summary>
		/// <value><c>true</c> if the current dmx spacing value is valid; otherwise, <c>false</c>.</value>
		public bool CurrentDmxSpacingValid
		{
			get
			{
				return this.currentDmxSpacingValid.Value;
			}
			
			set
			{
				this.currentDmxSpacingValid.Value = value;
			}
		}

		/// <summary>
		/// Users the changed dmx spacing.
		/// </summary>
		[MenuAction("UserChangedDmxSpacing", typeof(VoidHandler))]
		public void UserChangedDmxSpacing()
		{
		}

		/// <summary>
		/// Gets or sets the current DMX assignment.
		/// </summary>
		/// <value>The current DMX assignment.</value>
		public ObservableDmxAssignment CurrentDmxAssignment
		{
			get
			{
				return this.currentDmxAssignment.Value;
			}

			set
			{
				this.currentDmxAssignment.Value = value;
			}
		}

		/// <summary>
		/// The current DMX assignment value changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="EventArgs"/> event argument.</param>
		[MenuPropertyChanged("CurrentDmxAssignment")]
		private void CurrentDmxAssignment_ValueChanged(object sender, EventArgs args)
		{
			this.ValidateCurrentDmxAddress();
		}

		/// <summary>
		/// Gets or sets a value indicating whether the current dmx assignment valid.
		/// </summary>
		/// <value><c>true</c> if the current dmx assignment value is valid; otherwise, <c>false</c>.</value>
		public bool CurrentDmxAssignmentValid
		{
			get
			{
				return this.currentDmxAssignmentValid.Value;
			}

			set
			{
				this.currentDmxAssignmentValid.Value = value;
			}
		}

		/// <summary>
		/// Gets all modes of the selected device.
		/// </summary>
		/// <returns>all eligible modes for the selected device.</returns>
		[MenuAction("CurrentModes", typeof(MenuItemsHandler))]
		public List<MenuItem> CurrentModes()
		{
			List<MenuItem> items = new List<MenuItem>();
			RdmDeviceHandle currentHandle = this.Selection.ContextHandle;
			if (currentHandle != null && currentHandle.Info != null && currentHandle.Info.RdmInfo != null)
			{
				// Modes are numbered from 1 to the personality count, keyed "1", "2", and so on. A
				// count of 0 or no context handle gives an empty list.
				for (int i = 1; i <= currentHandle.Info.RdmInfo.DmxPersonalityCount; i++)
				{
					string entry = string.Format("Mode {0}", i);
					MenuItem item = new MenuItem(i.ToString(), entry, entry);
					items.Add(item);
				}
			}

			return items;
		}

		/// <summary>
		/// Sets/Clears the source handle selection
		/// </summary>
		[MenuAction("SetSourceHandleSelection")]
		public void SetSourceHandleSelection()
		{
			// A non-empty selection becomes the console's source handle range, and an empty one
			// clears the console selection.
			if (this.Selection.Count > 0)
			{
				this.handleController.SetSourceHandleRangeFromHandles(this.Selection.Cast<Handle>(), false);
			}
			else
			{
				this.handleController.ClearSelection();
			}
		}

		/// <summary>
		/// Gets the node name for the xml
		/// </summary>
		/// <value>The name of the XML node.</value>
		public override string XmlNodeName
		{
			get
			{
				return "rdmController";
			}
		}

		/// <summary>
		/// Gets or sets the Titan session reference.
		/// </summary>
		/// <value>The session.</value>
		public ITitanSession Session
		{
			get
			{
				return this.session;
			}

			set
			{
				// Handlers are moved from the old session to the new one. Child controllers always
				// get the same session, including null.
				if (this.session != null)
				{    
					this.session.Connected -= this.OnSessionConnected;
					this.session.Disconnected -= this.OnSessionDisconnected;
				}

				this.session = value;

				if (session != null)
				{
					this.session.Connected += this.OnSessionConnected;
					this.session.Disconnected += this.OnSessionDisconnected;
				}

				foreach (var controller in this.childControllers)
				{
					if (controller is ITitanController)
					{
						(controller as ITitanController).Session = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the RDM events client. <see cref="AcwUId"/>s.
		/// </summary>
		/// <value>The RDM events client.</value>
		protected TitanClientAdaptor<IRdmEvents, INotifyRdmEventsEvents> RdmEventsClient
		{
			get
			{
				return this.titanRdmEventsClient;
			}

			set
			{
				// The old client's handler is removed before swapping, so a reconnect never leaves
				// two handlers attached. Setting the same client again changes nothing.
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

		/// <summary>
		/// Gets the client for the RDM service
		/// </summary>
		public virtual IRdm TitanRdm
		{
			get
			{
				if (this.RdmClient != null)
				{
					return this.RdmClient.Client;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the Titan Id to handle map.
		/// </summary>
		/// <value>The titan identifier to handle map.</value>
		private IdToHandleMap<AcwUId, RdmDeviceHandle> TitanIdMap
		{
			get
			{
				return this.titanIdMap;
			}

			set
			{
				// The previous map is disposed whenever it is replaced, including by null.
				if (this.titanIdMap != null)
				{
					this.titanIdMap.Dispose();
				}

				this.titanIdMap = value;
			}
		}

		/// <summary>
		/// Called when the session is connected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> event argument.</param>
		protected virtual void OnSessionConnected(object sender, System.EventArgs e)
		{
			this.RdmClient = this.Session.GetClient<IRdm>();
			this.RdmEventsClient = this.Session.GetClient<IRdmEvents, INotifyRdmEventsEvents>(
				c =>
				{
					// Every device-info update for this client id is received. The second callback
					// removes all subscriptions under the same id.
					c.Subscribe(RdmEvents.DeviceInfoUpdated, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);

					// Set so that this are no big bursts when setting DMX ranges
					c.EventFrequency = AcwEventFrequency.Max100Per10Seconds;
				},
				c =>
				{
					c.UnSubscribeAll(this.Session.ClientId.ClientId);
				});
		}

		/// <summary>
		/// Called when the session is disconnected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> event argument.</param>
		protected virtual void OnSessionDisconnected(object sender, System.EventArgs e)
		{
			// Clearing the clients makes TitanRdm null, so the actions that test it do nothing
			// until the next connect. The events setter also detaches the update handler.
			this.RdmClient = null;
			this.RdmEventsClient = null;
		}

		/// <summary>
		/// Gets the state info of a device given its <see cref="AcwUId"/>.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <returns>The device state info.</returns>
		public RdmStateInfo GetRdmDeviceInfo(AcwUId id)
		{
			return (RdmStateInfo)this.GetInfoItem(id);
		}

		/// <summary>
		/// Creates the info item.
		/// </summary>
		/// <returns>
		/// The new info item.
		/// </returns>
		protected override StateInfo CreateInfoItem()
		{
			return new RdmStateInfo();
		}

		/// <summary>
		/// Updates the state of the info item.  Use this to handle exceptions
		/// associated with calls to marshalled objects.
		/// </summary>
		/// <param name="id">The Id of the item.</param>
		/// <param name="info">The state info.</param>
		protected override void UpdateInfoItemMarshalled(AcwUId id, StateInfo info)
		{
			if (this.TitanRdm != null)
			{
				try
				{
					var rdmInfo = (RdmStateInfo)info;

					// Get the old address for comparison, if this was not null, this needs to be updated
					DmxAssignment oldAddress = null;
					short oldFootprint = 0;
					if (rdmInfo.RdmInfo != null)
					{
						oldAddress = rdmInfo.RdmInfo.DmxAddress;
						oldFootprint = rdmInfo.RdmInfo.DmxFootprint;
					}

					// The old address and footprint had to be read above, before this overwrite,
					// because afterwards the previous values are gone. On a device's first fetch
					// RdmInfo is null, so they stay null and 0.
					rdmInfo.RdmInfo = this.TitanRdm.GetDevice(id);
					if (rdmInfo.RdmInfo == null)
					{
						this.InfoItemDeleted(id);
						return;
					}

					// Check whether to re-validate the addresses
					if (rdmInfo.RdmInfo.DmxAddress != oldAddress || rdmInfo.RdmInfo.DmxFootprint != oldFootprint)
					{
						// With no earlier address, this device's own conflict flag is checked
						// first. A device that is new, moved or changed footprint may have freed
						// or taken channels that other devices overlap, so every device is
						// checked again.
						if (oldAddress == null)
						{
							this.ValidateRdmAddress(rdmInfo);
						}
						this.ValidateRdmAddresses();
					}

					// A device counts as having a personality if the parent or any one of its sub
					// devices has one; the loop stops at the first match.
					rdmInfo.HasPersonality = (this.TitanRdm.GetPersonality(id) != null);

					foreach (RdmDeviceInformation subDevice in rdmInfo.RdmInfo.SubDevices)
					{
						if (this.TitanRdm.GetPersonality(subDevice.Id) != null)
						{
							rdmInfo.HasPersonality = true;
							break;
						}
					}

					// Listeners are notified once, after the address check and the personality
					// flag are both up to date.
					rdmInfo.OnUpdated();
				}
				catch (FaultException<TitanNotFoundException> e)
				{
					// A not-found fault removes the item. A communication failure is only logged
					// and the last known info is kept, so a dropped connection does not delete
					// devices.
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
		/// Requests the information of all devices to be updated from Titan.
		/// </summary>
		private void RequestUpdateFromTitan()
		{
			if (this.TitanRdm == null)
			{
				return;
			}

			this.RequestUpdateFromTitan(GetAllHandles(typeof(RdmDeviceHandle), true).Select(handle => ((RdmDeviceHandle)handle).TitanId));
		}

		/// <summary>
		/// Requests information of an item to be updated from Titan.
		/// </summary>
		/// <param name="id">The ID.</param>
		private void RequestUpdateFromTitan(AcwUId id)
		{
			this.RequestUpdateFromTitan(IEnumerableExtensions.ToEnumerable(id));
		}

		/// <summary>
		/// Requests information of an item to be updated from Titan.
		/// </summary>
		/// <param name="ids">The IDs.</param>
		private void RequestUpdateFromTitan(IEnumerable<AcwUId> ids)
		{
			try
			{
				if (this.TitanRdm != null)
				{
					// The ids are materialised once here, so a lazy selection query is evaluated
					// at the moment of sending. Communication failures are logged and swallowed.
					this.TitanRdm.UpdateDeviceInfo(ids.ToList());
				}
			}
			catch (CommunicationException e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Gets the device handle given its <see cref="AcwUId"/>
		/// </summary>
		/// <param name="deviceId">The device ID.</param>
		/// <returns>The device handle.</returns>
		private RdmDeviceHandle GetDeviceHandle(AcwUId deviceId)
		{
			RdmDeviceHandle handle = null;

			if (this.TitanIdMap.TryGetValue(deviceId, out handle))
			{
				return handle;
			}

			// Invisible to user if the device exists, but hasn't been added as a handle
			if (this.DoesDeviceExist(deviceId))
			{
				handle = new RdmDeviceHandle("Unassigned", 0, 0, deviceId);
				this.handleController.ClaimUnassignedHandle(handle);
			}

			// Null when Titan does not know the device.
			return handle;
		}

		/// <summary>
		/// Gets info for the specified info handle.
		/// The info class is typically a class that implements the INotifyPropertyChanged
		/// interface.  This is so that the information can be bound thru data binding
		/// to ensure that changes are fed back to the user interface.
		/// Controllers that implement this function should cache the information
		/// so that it can be returned as sone as possible, but refreshed every so often by
		/// polling or by subscribing to events.
		/// </summary>
		/// <param name="handle">The handle for the requested info.</param>
		/// <returns>The info requested.</returns>
		public StateInfo GetInfo(Handle handle)
		{
			RdmDeviceHandle deviceHandle = handle as RdmDeviceHandle;
			if (deviceHandle != null)
			{
				return this.GetInfoItem(deviceHandle.TitanId) as RdmStateInfo;
			}

			return null;
		}

		/// <summary>
		/// Registers the client for notification when the 
		/// Info property of the handle changes.
		/// </summary>
		/// <param name="client">The client that wants to register.</param>
		/// <param name="handle">The handle to register for.</param>
		public void RegisterInfoClient(object client, Handle handle)
		{
			RdmDeviceHandle deviceHandle = handle as RdmDeviceHandle;
			if (deviceHandle != null)
			{
				this.RegisterInfoClient(client, deviceHandle.TitanId);
			}
		}
		
		/// <summary>
		/// Deregster as a client for info on the specified handle.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="handle">The handle to register for.</param>
		public void DeRegisterInfoClient(object client, Handle handle)
		{
			RdmDeviceHandle deviceHandle = handle as RdmDeviceHandle;
			if (deviceHandle != null)
			{
				this.DeRegisterInfoClient(client, deviceHandle.TitanId);
			}
		}
		
		/// <summary>
		/// Gets the description of the handle
		/// </summary>
		/// <param name="handle">The handle to get the description of</param>
		/// <param name="shortDescription">A boolean value indicating whether the description should be the short description (true) or not (false)</param>
		/// <returns>The description of the handle</returns> 
		public string GetDescription(Handle handle, bool shortDescription)
		{
			RdmDeviceHandle deviceHandle = handle as RdmDeviceHandle;
			if (deviceHandle != null && deviceHandle.Info != null && deviceHandle.Info.RdmInfo != null)
			{
				var label = deviceHandle.Info.RdmInfo.Label;
				if (shortDescription)
				{
					// The short form is the label, or the model when the label is empty.
					return string.IsNullOrEmpty(label) ? deviceHandle.Info.RdmInfo.Model : label;
				}
				else
				{
					// Gives "Manufacturer Model: label", and leaves out ": label" when the label
					// is empty.
					return string.Format("{0} {1}{2}", deviceHandle.Info.RdmInfo.Manufacturer, deviceHandle.Info.RdmInfo.Model, string.IsNullOrEmpty(label) ? string.Empty : ": " + label);
				}
			}

			// Shown until the device's info has been fetched.
			return "RDM Device";
		}

		/// <summary>
		/// Deletes the specified handles.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handles">The handles to delete.</param>
		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Copies the specified source handles to the specified destination.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="srcHandles">The source handles, and their destination indices (for ranges).</param>
		/// <param name="destGroup">The destination group.</param>
		/// <param name="destPage">The destination page.</param>
		/// <param name="copyLegend">True to copy the Legends as well</param>
		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Moves the specified source handle to its new destination.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="srcHandle">The source handle.</param>
		/// <param name="destGroup">The new destination group.</param>
		/// <param name="destPage">The new destination page.</param>
		/// <param name="destIndex">The new destination index.</param>
		/// <param name="swapIfRequired">If true, if handle is not free, the handles will be swapped.</param>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Links the specified source handle to its new destination.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="srcHandle">The source handle.</param>
		/// <param name="destGroup">The new destination group.</param>
		/// <param name="destPage">The new destination page.</param>
		/// <param name="destIndex">The new destination index.</param>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Determines whether the specfied handle is allowed to be in a particular group or not.
		/// For example, groups that are dor level intensity, changes to which must be recorded,
		/// can only accept handles that are wholesale, such as submasters and groups.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <param name="group">The destination group.</param>
		/// <returns>True if handle is allowed in the destination group, false otherwise.</returns>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			// RDM device handles are never accepted into any group.
			return false;
		}

		/// <summary>
		/// Sets the user notes on the handle.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handle">The handle to set the notes on.</param>
		/// <param name="newNotes">The new notes.</param>
		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
		}

		/// <summary>
		/// Gets the user notes of the handle.
		/// </summary>
		/// <param name="handle">The handle to get notes from.</param>
		/// <returns>The notes.</returns>
		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		/// <summary>
		/// Sets the legend on the handle.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handle">The handle to set the legend on.</param>
		/// <param name="newLegend">The new lgend.</param>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			RdmDeviceHandle deviceHandle = (RdmDeviceHandle)handle;
			// The label is written to the device through Titan. GetLegend reads the cached info,
			// so it shows the new label only after the next info update.
			this.TitanRdm.SetDeviceLabel(deviceHandle.TitanId, newLegend);
		}

		/// <summary>
		/// Gets the legend of a handle.
		/// </summary>
		/// <param name="handle">The handle to get the legend from.</param>
		/// <returns>The legend.</returns>
		public string GetLegend(Handle handle)
		{
			RdmDeviceHandle deviceHandle = handle as RdmDeviceHandle;
			if (deviceHandle != null && deviceHandle.Info != null && deviceHandle.Info.RdmInfo != null)
			{
				return deviceHandle.Info.RdmInfo.Label;
			}

			return string.Empty;
		}

		/// <summary>
		/// Sets the icon id for the handle.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handle">The handle to set the icon id on.</param>
		/// <param name="iconId">The new icon id.</param>
		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
		}

		/// <summary>
		/// Gets the icon id for a handle.
		/// </summary>
		/// <param name="handle">The handle to get the icon id from.</param>
		/// <returns>The icon id.</returns>
		public int GetIconId(Handle handle)
		{
			return 0;
		}

		/// <summary>
		/// Sets the colour halo for the handle.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handle">The handle to set the halo on.</param>
		/// <param name="newHalo">The new halo colour.</param>
		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
		}

		/// <summary>
		/// Gets the colour halo of the handle.
		/// </summary>
		/// <param name="handle">The handle to get the halo colour from.</param>
		/// <param name="haloView">The functional context in which the halo is to be displayed.</param>
		/// <returns>The halo colour.</returns>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			return AcwColour.Empty;
		}

		/// <summary>
		/// Gets the user number of a handle.
		/// </summary>
		/// <param name="handle">The handle to get the user number from.</param>
		/// <returns>The user number.</returns>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			return AcwUserNumber.Empty;
		}

		/// <summary>
		/// Checks whether a user number is free for the given handle, to allow user to
		/// repatch.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <param name="userNumber">The user number to check.</param>
		/// <returns>True if the user number is available, or is already the user number on the
		/// handle specified.</returns>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			return false;
		}

		/// <summary>
		/// Gets the next free user number.
		/// </summary>
		/// <param name="handle">The handle to get the next free user number for.</param>
		/// <param name="start">The user number to start the user number search from.</param>
		/// <returns>The next user number that is free for the given handle, or
		/// AcwUserNumber.Empty if no more free user numbers are available.</returns>
		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets a value indicating whether this instance can set user number.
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
		/// Sets the user number of a handle.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handle">The handle to set the user number on.</param>
		/// <param name="userNumber">The new user number.</param>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Sets the user number of the handles.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="handles">The handles to set the user numbers on.</param>
		/// <param name="idToUserNumber">The new user numbers mapped to their handle Ids.</param>
		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets a mapping from handle Ids to user numbers.
		/// </summary>
		/// <param name="handles">Handles to get user numbers for.</param>
		/// <returns>Mapping from handle Ids to user numbers.</returns>
		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets a sequential mapping from handle Ids to user numbers in start order.  The start provides
		/// both the starting point for the search and is where the result is left.
		/// </summary>
		/// <param name="handles">Handles to use in order to find space for sequential numbering.</param>
		/// <param name="handlesToIgnore">Handles to ignore when searching for space for sequential numbering,
		/// but whose user numbers can be used (assumed order is the same as 'handles').</param>
		/// <param name="start">The starting point for the numbering.</param>
		/// <param name="first">True for the first call of the session, to use the number of mouse clicks to help position the start.</param>
		/// <returns>Mapping from handle Ids to user numbers.</returns>
		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets all handles.
		/// </summary>
		/// <param name="handleType">Type of the handle.</param>
		/// <param name="includeUnassignedHandles">if set to <c>true</c> [include unassigned handles].</param>
		/// <returns>All handles.</returns>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			// Every request for the full handle list first creates handles for newly found
			// devices. Any other handle type gives null, not an empty list.
			if (this.TitanIdMap != null && handleType == typeof(RdmDeviceHandle))
			{
				// Refresh the list to include any new devices
				this.RefreshDevices();

				return this.TitanIdMap.AllHandles;
			}

			return null;
		}

		/// <summary>
		/// Gets the handle from user number.
		/// </summary>
		/// <param name="userNumber">The user number.</param>
		/// <returns>The handle.</returns>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets the handle from the given Unique Id.
		/// </summary>
		/// <param name="id">The Id.</param>
		/// <returns>The handle.</returns>
		public Handle GetHandleFromId(int id)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Quickly assigns handles from Titan Ids, or allocates free handles to the Titan Ids.
		/// </summary>
		/// <param name="titanIds">The titan ids.</param>
		/// <param name="unassigned">True if the handles should NOT be assigned to fixtures.</param>
		/// <returns>The handles.</returns>
		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
		{
			return Enumerable.Empty<Handle>();
		}

		/// <summary>
		/// Gets a value indicating whether this controller needs polling.
		/// </summary>
		/// <value><c>true</c> if [poll required]; otherwise, <c>false</c>.</value>
		protected override bool PollRequired
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the approximate time between polls of the provider.
		/// </summary>
		/// <value>The poll time.</value>
		protected override TimeSpan PollTime
		{
			get
			{
				return TimeSpan.FromMilliseconds(5000);
			}
		}

		/// <summary>
		/// The total refresh poll count
		/// </summary>
		private const int totalRefreshPollCount = 12;

		/// <summary>
		/// Counts the number for request update for RDM infos
		/// </summary>
		private int totalRefreshCounter = totalRefreshPollCount;

		/// <summary>
		/// Updates the info items using polling.
		/// </summary>
		/// <param name="state">Unused state.</param>
		protected override void InfoPoll(object state)
		{
			try
			{
				// A full poll of every item runs once in 13 ticks. The counter starts at 12 and is
				// decremented on 12 ticks, and the full poll fires on the 13th, so with the 5000
				// ms poll time that is about every 65 seconds. The counter is reset only after the
				// base poll returns, so a poll that throws is tried again on the next tick.
				// Exceptions are logged as critical and never leave this method.
				if (this.totalRefreshCounter <= 0)
				{
					base.InfoPoll(state);
					this.totalRefreshCounter = totalRefreshPollCount;
				}
				else
				{
					this.totalRefreshCounter--;
				}
			}
			catch (System.Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Critical);
			}
		}

		/// <summary>
		/// Polls to request an update of the information for the specified item.
		/// </summary>
		/// <param name="id">The id of the item to update.</param>
		protected override void PollUpdateInfoItem(AcwUId id)
		{
			this.RequestUpdateFromTitan(id);
		}

		/// <summary>
		/// Handles the DeviceInfoUpdated event of the RdmEvents control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DeviceInfoUpdatedEventArgs"/> instance containing the event data.</param>
		private void RdmEvents_DeviceInfoUpdated(object sender, DeviceInfoUpdatedEventArgs e)
		{
			if (e != null && e.RdmInfo != null && e.RdmInfo.Items != null)
			{
				foreach (var data in e.RdmInfo.Items)
				{
					// Looking up the handle also creates one for a device seen for the first time.
					// Only handles whose info exists are refreshed, and the refresh runs
					// asynchronously.
					RdmDeviceHandle handle = this.GetDeviceHandle(data.Id);
					if (handle != null && handle.Info != null)
					{
						this.UpdateInfoItemAsync(data.Id);
					}
				}
			}
		}

		/// <summary>
		/// Re-synchronises the hnadles for the given handle type with the values in Titan, in the event that an event is
		/// lost or the handle list has bever been opened and therefore might not be up to date.
		/// </summary>
		/// <param name="handleType">The type of handle to re-synchronise.</param>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		/// <summary>
		/// Mutates the specified source handle to a new type of handle so that values can be moved to and from generic handles.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="sourceHandle">The source handle.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <returns>The mutated source handle.</returns>
		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotImplementedException();
		}
	}
}
