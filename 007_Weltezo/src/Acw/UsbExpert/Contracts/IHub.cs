using System;
using System.Collections.Generic;
using Weltezo.Acw.UsbExpert;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region IHub Interface

    /// <summary>
    /// Mix of one-way and request-reply calls; one-way calls never report failure.
    /// </summary>
    [ServiceContract]
    public interface IHub
    {
        HubStatus Status { [OperationContract] get; }

        // Return a panel based on its ID
        [OperationContract]
        PanelInformation GetPanel(int panelId);

        // Return a list of panels connected
        [OperationContract]
        List<PanelInformation> GetPanels();

        // Returns a list of panels filtered on a various roles
        [OperationContract]
        List<PanelInformation> GetPanelsByRole(PanelRoles role);

        // Refresh the panel by item, only returns one item from a panel 
        // with multiple screen, dmx etc ports. 
        // use Screen.Port = 2 if you need 2 not 1.
        // Screen must be do each 1 sec for fader panels
        [OperationContract(IsOneWay = true)]
        void RefreshPanel(UsbPanelItem panel);

        // Reset the Panel by its ID
        [OperationContract(IsOneWay = true)]
        void ResetPanel(int panelId);

        // Suspend the panel so it does not try to send and 
        // keys, faders, wheels, or dmx back.
        [OperationContract(IsOneWay = true)]
        void SuspendPanel(int panelId);

        // Put the specified panel in boot mode (does not work on Colorsource!)
        // @param panelId: Unique Usb panel Id
        // @param enableBoot: True for boot mode, False for normal dmx mode
        [OperationContract(IsOneWay = true)]
        [Obsolete("Please use EnterBootMode() and ExitBootMode() instead.")]
        void BootMode(int panelId, bool enableBoot);
        /// <summary>
        /// Replaces BootMode; pairs with ExitBootMode, addressed by device id.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void EnterBootMode(int deviceId);
        [OperationContract(IsOneWay = true)]
        void ExitBootMode(int deviceId);

        // Send an echo to a panel for testing
        [OperationContract]
        void SendEcho(int panelId, int command, byte[] data);

        // Send raw data to the device through the control endpoint
        // @param recieveTimeout: Timeout in milliseconds, 0 = immediate return, 1 - 2000?? = wait 
        [OperationContract]
        byte[] SendRaw(int panelId, byte[] data, int recieveTimeout);

        // Set the serial number of the device
        [OperationContract]
        void SetSerialNumber(int panelId, int serialNumber);

        // Set the ip address of the device
        [OperationContract]
        void SetIPAddress(int panelId, int itemId, byte[] ipAddress, byte[] subnetMask, byte[] gatewayAddress, bool dhcpEnabled);

        // Send panel control messages
        [OperationContract]
        void ControlCommand(int panelId, ControlCommands command, byte data);

        // These should stay as is, for the flow of the control exe to work.

        // Add a virtual panel, must be called before panelConnected
        [OperationContract]
        void AddVirtualPanel(PanelInformation panel);

        // Remove a virtual panel
        [OperationContract]
        void RemoveVirtualPanel(int deviceId);

        // Set the state of the virtual panel
        [OperationContract]
        void SetVirtualPanelStatus(PanelStatus status);

        // Say the information changed
        [OperationContract]
        void VirtualPanelInformationChanged(PanelInformation panel);

        // Say something is refreshed
        [OperationContract]
        void VirtualPanelRefresh(UsbPanelItem panel);

        // Windriver Status
        string WindriverStatus { [OperationContract] get; }

        // Allows a remote connection to the service
        [OperationContract]
        void ConnectRemoteProxy(string remoteHostAddress);

        // Stops a remote connection to the service
        [OperationContract]
        void DisconnectRemoteProxy();

    }

    #endregion

    #region IHubEvents Interface

    /// <summary>
    /// Callbacks are one-way, so the service does not wait for handlers.
    /// </summary>
    [ServiceContract]
    public interface IHubEvents
    {
        // Panel Connected to the Service
        [OperationContract(IsOneWay = true)]
        void PanelConnected(PanelInformation panel);

        // Panel has disconnected from the service
        [OperationContract(IsOneWay = true)]
        void PanelDisconnected(PanelInformation panel);

        // Information on a panel has been refreshed
        [OperationContract(IsOneWay = true)]
        void PanelRefresh(UsbPanelItem panel);

        // A status has chaged on a panel that we should reflect to the GUI
        [OperationContract(IsOneWay = true)]
        void PanelStatus(PanelStatus status);

        // Data that we should display on a gui like IP Address, Windriver Status....
        [OperationContract(IsOneWay = true)]
        void InformationChanged(PanelInformation panel);

        // Control response from a device
        [OperationContract(IsOneWay = true)]
        void ControlResponse(PanelItemValue status);

    }

    #endregion
}
