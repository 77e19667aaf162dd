/*
 * Options are read and written as strings, addressed by panel, item, role and PanelOptions id, and
 * changes are reported through a one-way list notification.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Option {

    [ServiceContract]
    [Guid("87ED572D-7EAA-4A9F-8DED-724F3CA0FC51")]
    [ComVisible(true)]
    internal interface IOptionEvents {
        [OperationContract(IsOneWay = true)]
        void OptionChanged(List<OptionData> data);
    }

    [Guid("450DED56-AB2F-4AC1-9166-94E4D198067F")]
    [ComVisible(true)]
    [ServiceContract]
    internal interface IOptions {
        [OperationContract]
        void SetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId, string value);
        /// <summary>
        /// GetOption returns a string, so any typed option value has to be parsed by the caller.
        /// </summary>
        [OperationContract]
        string GetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId);
    }

    [Guid("FAE481D3-E1F3-42CA-BDB3-B7F517738C3D")]
    [ComVisible(true)]
    internal enum PanelOptions : byte {
        /// <summary>
        /// Backed by byte, so ids fit 0 to 255. Setter ids such as SetOemMacAddress have their own
        /// values, separate from the matching read ids.
        /// </summary>
        EthernetStatus = 0,
        DeviceName = 1,
        AiOutputName = 2,
        AiProjectName = 3,
        AiOutputState = 4,
        AiApplicationStatus = 5,
        AiIndicatorColour = 6,
        ApplyEthernetAddress = 7,
        AiDebugStartus = 8,
        OemMacAddress = 9,
        WeltezoMacAddress = 10,
        SetOemMacAddress = 11,
        SetWeltezoMacAddress = 12,
    }
}
