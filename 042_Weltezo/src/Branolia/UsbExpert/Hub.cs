/*
 * Client proxy for the hub service. Each IHub call is forwarded to ConnectedChannel, and each
 * IHubEvents callback from the service is raised again as a public event for local subscribers.
 * When ConnectedChannel is null, queries return a fallback: Unknown status, null, an empty list or
 * an empty string. Commands in that state are dropped without error, so a caller cannot tell a
 * skipped command from a sent one.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;

using Weltezo.Branolia.UsbExpert.Contracts;

namespace Weltezo.Branolia.UsbExpert
{
	/// <summary>
	/// Lets callbacks run in parallel on pool threads instead of the caller's synchronization
	/// context. Event handlers can therefore fire concurrently and off the UI thread, and must
	/// marshal or lock on their own.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	class Hub : BranoliaSubscriberBase<IHubPublisher>, IHub, IHubEvents
	{
		/// <summary>
		/// The pipe address is fixed and local, so the hub service has to run on the same machine.
		/// </summary>
		public Hub()
			: base(new EndpointAddress("net.pipe://localhost/UsbExpert/Hub"))
		{
		}

		#region IHub

		/// <summary>
		/// Reports Unknown instead of throwing when no channel is connected.
		/// </summary>
		public HubStatus Status
		{
			get { return ConnectedChannel == null ? HubStatus.Unknown : ConnectedChannel.Status; }
		}

		public PanelInformation GetPanel(int panelId)
		{
			return ConnectedChannel == null ? null : ConnectedChannel.GetPanel(panelId);
		}
		/// <summary>
		/// Unlike GetPanels, this returns null rather than an empty list when disconnected, so
		/// callers must check for null.
		/// </summary>
		public List<PanelInformation> GetPanelsByRole(PanelRoles role)
		{
			return ConnectedChannel == null ? null : ConnectedChannel.GetPanelsByRole(role);
		}
		public List<PanelInformation> GetPanels()
		{
			return ConnectedChannel == null ? new List<PanelInformation>() : ConnectedChannel.GetPanels();
		}
		public void RefreshPanel(UsbPanelItem panel)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.RefreshPanel(panel);
		}
		public void ResetPanel(int panelId)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.ResetPanel(panelId);
		}
		public void SuspendPanel(int deviceId)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.SuspendPanel(deviceId);
		}
		[Obsolete]
		public void BootMode(int panelId, bool enableBoot)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.BootMode(panelId, enableBoot);
		}
		public void EnterBootMode(int deviceId)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.EnterBootMode(deviceId);
		}
		public void ExitBootMode(int deviceId)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.ExitBootMode(deviceId);
		}
		public void SendEcho(int panelId, int command, byte[] data)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.SendEcho(panelId, command, data);
		}
		/// <summary>
		/// Returns null when disconnected. The timeout is passed to the channel unchanged, and the
		/// channel decides its unit.
		/// </summary>
		public byte[] SendRaw(int panelId, byte[] data, int recieveTimeout)
		{
			return ConnectedChannel == null ? null : ConnectedChannel.SendRaw(panelId, data, recieveTimeout);
		}
		public void SetSerialNumber(int panelId, int serialNumber)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.SetSerialNumber(panelId, serialNumber);
		}
		public void SetIPAddress(int panelId, int itemId, byte[] ipAddress, byte[] subnetMask, byte[] gatewayAddress, bool dhcpEnabled)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.SetIPAddress(panelId, itemId, ipAddress, subnetMask, gatewayAddress, dhcpEnabled);
		}
		public void ControlCommand(int panelId, ControlCommands command, byte data)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.ControlCommand(panelId, command, data);
		}
		public void AddVirtualPanel(PanelInformation panel)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.AddVirtualPanel(panel);
		}
		public void RemoveVirtualPanel(int deviceId)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.RemoveVirtualPanel(deviceId);
		}
		public void SetVirtualPanelStatus(PanelStatus status)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.SetVirtualPanelStatus(status);
		}
		public void VirtualPanelInformationChanged(PanelInformation panel)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.VirtualPanelInformationChanged(panel);
		}
		public void VirtualPanelRefresh(UsbPanelItem panel)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.VirtualPanelRefresh(panel);
		}
		public string WindriverStatus
		{
			get { return ConnectedChannel == null ? string.Empty : ConnectedChannel.WindriverStatus; }
		}
		/// <summary>
		/// Forwarded only when a channel exists; with none, the connect request is dropped.
		/// </summary>
		public void ConnectRemoteProxy(string remoteHostAddress)
		{
			if (ConnectedChannel != null)
				ConnectedChannel.ConnectRemoteProxy(remoteHostAddress);
		}
		public void DisconnectRemoteProxy()
		{
			if (ConnectedChannel != null)
				ConnectedChannel.DisconnectRemoteProxy();
		}

		#endregion

		#region IHubEvents

		private string windriverStatus = string.Empty;

		public event PanelItemEventHandler<PanelInformation> OnPanelConnected;
		/// <summary>
		/// The explicit implementation keeps the callback off the public surface. The service calls
		/// it, and it raises OnPanelConnected, dropping the notice when nobody has subscribed. The
		/// other callbacks below follow the same pattern.
		/// </summary>
		void IHubEvents.PanelConnected(PanelInformation panel)
		{
			if (OnPanelConnected != null)
				OnPanelConnected(panel);
		}
		public event PanelItemEventHandler<PanelInformation> OnPanelDisconnected;
		void IHubEvents.PanelDisconnected(PanelInformation panel)
		{
			if (OnPanelDisconnected != null)
				OnPanelDisconnected(panel);
		}
		public event PanelItemEventHandler<UsbPanelItem> OnPanelRefresh;
		void IHubEvents.PanelRefresh(UsbPanelItem panel)
		{
			if (OnPanelRefresh != null)
				OnPanelRefresh(panel);
		}

		public event PanelItemEventHandler<PanelStatus> OnPanelStatus;
		void IHubEvents.PanelStatus(PanelStatus status)
		{
			if (OnPanelStatus != null)
				OnPanelStatus(status);
		}
		public event PanelItemEventHandler<PanelInformation> OnInformationChanged;
		void IHubEvents.InformationChanged(PanelInformation panel)
		{
			if (OnInformationChanged != null)
				OnInformationChanged(panel);
		}
		public event PanelItemEventHandler<PanelItemValue> OnControlResponse;
		/// <summary>
		/// Control responses arrive as PanelItemValue, so the item's result is an integer Value.
		/// </summary>
		void IHubEvents.ControlResponse(PanelItemValue status)
		{
			if (OnControlResponse != null)
				OnControlResponse(status);
		}

		#endregion
	}
}
