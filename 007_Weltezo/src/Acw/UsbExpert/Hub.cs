/*
 * Client for the panel hub service over a fixed local named pipe, or over a configured endpoint if
 * one exists. Each request forwards to ConnectedChannel only while the channel is open. Otherwise
 * it does nothing or returns a default: null, an empty list, HubStatus.Unknown or an empty string.
 * Calls from the service arrive through the explicit IHubEvents members and are raised again as
 * the On* events. The callback behaviour allows several callbacks at once on pool threads, not on
 * the caller's synchronization context. Handlers must therefore do their own locking and marshal
 * to a UI thread themselves.
 */
using Weltezo.Acw.UsbExpert.Dmx;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;

namespace Weltezo.Acw.UsbExpert
{
	[CallbackBehavior(
		ConcurrencyMode = ConcurrencyMode.Multiple,
		UseSynchronizationContext = false
		)]
	public class Hub : AcwSubscriberBase<IHubPublisher>, IHub, IHubEvents
	{

		/// <summary>
		/// The base constructor ignores this address when the config holds an endpoint for
		/// IHubPublisher.
		/// </summary>
		public Hub()
			: base(new EndpointAddress("net.pipe://localhost/UsbExpert/Hub"))
		{
		}


		public HubStatus Status
		{
			get
			{
				if (ConnectedChannel != null)
				{
					return ConnectedChannel.Status;
				}
				else
				{
					// Unknown is returned both before Connect and while the service cannot be
					// reached.
					return HubStatus.Unknown;
				}

			}
		}

		/// <summary>
		/// Returns null when not connected, unlike GetPanels, which returns an empty list, so
		/// callers of this method and of GetPanelsByRole must check for null.
		/// </summary>
		public PanelInformation GetPanel(int panelId)
		{
			if (ConnectedChannel != null)
			{
				return ConnectedChannel.GetPanel(panelId);
			}
			return null;
		}

		public List<PanelInformation> GetPanelsByRole(PanelRoles role)
		{
			if (ConnectedChannel != null)
			{
				return ConnectedChannel.GetPanelsByRole(role);
			}
			return null;
		}

		public List<PanelInformation> GetPanels()
		{
			if (ConnectedChannel != null)
			{
				return ConnectedChannel.GetPanels();
			}
			return new List<PanelInformation>();
		}

		public void RefreshPanel(UsbPanelItem panel)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.RefreshPanel(panel);
			}
		}

		public void ResetPanel(int panelId)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.ResetPanel(panelId);
			}
		}

		/// <summary>
		/// This takes a DeviceId, as do EnterBootMode, ExitBootMode and RemoveVirtualPanel. The
		/// methods named panelId take the PanelId handle instead, and the two values are separate
		/// fields of UsbPanelItem.
		/// </summary>
		public void SuspendPanel(int deviceId)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.SuspendPanel(deviceId);
			}
		}

		[Obsolete]
		public void BootMode(int panelId, bool enableBoot)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.BootMode(panelId, enableBoot);
			}
		}

		public void EnterBootMode(int deviceId)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.EnterBootMode(deviceId);
			}
		}

		public void ExitBootMode(int deviceId)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.ExitBootMode(deviceId);
			}
		}

		public void SendEcho(int panelId, int command, byte[] data)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.SendEcho(panelId, command, data);
			}
		}

		/// <summary>
		/// Returns null when not connected, so null does not distinguish "no link" from whatever
		/// the service returns.
		/// </summary>
		public byte[] SendRaw(int panelId, byte[] data, int recieveTimeout)
		{
			if (ConnectedChannel != null)
			{
				return ConnectedChannel.SendRaw(panelId, data, recieveTimeout);
			}
			return null;
		}

		public void SetSerialNumber(int panelId, int serialNumber)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.SetSerialNumber(panelId, serialNumber);
			}
		}

		/// <summary>
		/// Addresses travel as raw byte arrays, not IPAddress, and are passed through unchanged.
		/// </summary>
		public void SetIPAddress(int panelId, int itemId, byte[] ipAddress, byte[] subnetMask, byte[] gatewayAddress, bool dhcpEnabled)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.SetIPAddress(panelId, itemId, ipAddress, subnetMask, gatewayAddress, dhcpEnabled);
			}
		}

		public void ControlCommand(int panelId, ControlCommands command, byte data)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.ControlCommand(panelId, command, data);
			}
		}

		public void AddVirtualPanel(PanelInformation panel)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.AddVirtualPanel(panel);
			}
		}

		public void RemoveVirtualPanel(int deviceId)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.RemoveVirtualPanel(deviceId);
			}
		}

		public void SetVirtualPanelStatus(PanelStatus status)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.SetVirtualPanelStatus(status);
			}
		}

		public void VirtualPanelInformationChanged(PanelInformation panel)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.VirtualPanelInformationChanged(panel);
			}
		}

		public void VirtualPanelRefresh(UsbPanelItem panel)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.VirtualPanelRefresh(panel);
			}
		}

		#region events

		/// <summary>
		/// Each callback below raises its event only when a handler is attached; with none, the
		/// notification is dropped.
		/// </summary>
		public event PanelItemEventHandler<PanelInformation> OnPanelConnected;
		void IHubEvents.PanelConnected(PanelInformation panel)
		{
			if (OnPanelConnected != null)
			{
				OnPanelConnected(panel);
			}
		}

		public event PanelItemEventHandler<PanelInformation> OnPanelDisconnected;
		void IHubEvents.PanelDisconnected(PanelInformation panel)
		{
			if (OnPanelDisconnected != null)
			{
				OnPanelDisconnected(panel);
			}
		}

		public event PanelItemEventHandler<UsbPanelItem> OnPanelRefresh;
		void IHubEvents.PanelRefresh(UsbPanelItem panel)
		{
			if (OnPanelRefresh != null)
			{
				OnPanelRefresh(panel);
			}
		}

		public event PanelItemEventHandler<PanelStatus> OnPanelStatus;
		void IHubEvents.PanelStatus(PanelStatus status)
		{
			if (OnPanelStatus != null)
			{
				OnPanelStatus(status);
			}
		}

		public event PanelItemEventHandler<PanelInformation> OnInformationChanged;
		void IHubEvents.InformationChanged(PanelInformation panel)
		{
			if (OnInformationChanged != null)
			{
				OnInformationChanged(panel);
			}
		}

		public event PanelItemEventHandler<PanelItemValue> OnControlResponse;
		void IHubEvents.ControlResponse(PanelItemValue status)
		{
			if (OnControlResponse != null)
			{
				OnControlResponse(status);
			}
		}
		#endregion

		string windriverStatus = string.Empty;

		public string WindriverStatus
		{
			get
			{
				if (ConnectedChannel != null)
				{
					return ConnectedChannel.WindriverStatus;
				}
				else
				{
					return string.Empty;
				}
			}
		}


		/// <summary>
		/// The address string is passed to the service as given, with no parsing here.
		/// </summary>
		public void ConnectRemoteProxy(string remoteHostAddress)
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.ConnectRemoteProxy(remoteHostAddress);
			}
		}

		public void DisconnectRemoteProxy()
		{
			if (ConnectedChannel != null)
			{
				ConnectedChannel.DisconnectRemoteProxy();
			}
		}
	}
}
