using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Option
{
    /// <summary>
    /// This interface defines the communications path endpoints to the application and the
    /// service callback functions that are used to send information back to the service.
    /// </summary>
    [Guid("87ED572D-7EAA-4A9F-8DED-724F3CA0FC51")]
    [ServiceContract(Name = "IOptionEvents")]
    [ComVisible(true)]
    public interface IOptionEventsContract
    {
        /// <summary>
        /// One-way call, so the service is not held up by the application and no reply or fault
        /// comes back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OptionChanged(List<OptionData> data);
    }

    /// <summary>
    /// This interface defines the communications path endpoints to the service and the
    /// application functions that are used to send information from the application to the 
    /// service functions.
    /// </summary>
    [Guid("450DED56-AB2F-4AC1-9166-94E4D198067F")]
    [ComVisible(true)]
    [ServiceContract(Name = "IOptions")]
    public interface IOptionsContract
    {
        /// <summary>
        /// Sets a system option parameter for a bumpmap controller or panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="role">The panel role.</param>
        /// <param name="optionId">The panel option.</param>
        /// <param name="value">The value to be set.</param>
        [OperationContract]
        void SetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId, string value);

        /// <summary>
        /// Gets a system option parameter for a bumpmap controller or panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="role">The panel role.</param>
        /// <param name="optionId">The panel option.</param>
        /// <returns>The value of the option; otherwise null.</returns>
        [OperationContract]
        string GetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId);
    }

    /// <summary>
    /// This enumeration defines the module options that can be defined or selected.
    /// </summary>
    [ComVisible(true)]
    [Guid("FAE481D3-E1F3-42CA-BDB3-B7F517738C3D")]
    public enum PanelOptions : byte
    {
        /// <summary>
        /// Sets whether the ethernet channel is active or not.
        /// </summary>
        EthernetStatus = 0x00,

        /// <summary>
        /// The name of the Usb Expert device.
        /// </summary>
        DeviceName,

        /// <summary>
        /// Sets the name of the animation node.
        /// </summary>
        AiOutputName,

        /// <summary>
        /// Sets the name of the AI project.
        /// </summary>
        AiProjectName,

        /// <summary>
        /// Sets the output state.
        /// </summary>
        AiOutputState,

        /// <summary>
        /// Sets the status of animations.
        /// </summary>
        AiApplicationStatus,

        /// <summary>
        /// Sets the indicator colour.
        /// </summary>
        AiIndicatorColour,

        /// <summary>
        /// Applies the ethernet ip address to the module.
        /// </summary>
        ApplyEthernetAddress,

        /// <summary>
        /// Start or stop the debugging UI.
        /// </summary>
        AiDebugStartus,

        /// <summary>
        /// The OEM mac address.
        /// </summary>
        OemMacAddress,

        /// <summary>
        /// Implicit values continue from OemMacAddress, giving this member 0x0A.
        /// </summary>
        WeltezoMacAddress,

        /// <summary>
        /// Implicit value 0x0B; the enum is a byte, so members stop at 0xFF.
        /// </summary>
        SetOemMacAddress,

        /// <summary>
        /// Implicit value 0x0C. New options go after this member, because inserting one earlier
        /// renumbers every later option that callers pass as a byte.
        /// </summary>
        SetWeltezoMacAddress,
    }

}
