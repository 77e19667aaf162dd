/*
 * Declares the DMX service contract and its callback contract, both also exposed to COM. IDmx
 * covers sending and merging DMX data, port timing and merge settings, port identification, and
 * RDM discovery and traffic, all addressed by panel id and port id. None of its operations is
 * one-way, so each call waits for the service's reply. IDmxEvents delivers received and sent DMX
 * frames, RDM data and discovered RDM devices as one-way callbacks that the service does not wait
 * on.
 */
using Weltezo.Acw.UsbExpert.Dmx;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    /// <summary>
    /// Fixed GUIDs give COM clients a stable interface id; changing one breaks clients built
    /// against it.
    /// </summary>
    [Guid("8A7AACB7-46AE-41FE-B087-A06BA07B48FB")]
    [ComVisible(true)]
    [ServiceContract]
    public interface IDmx
    {
        /// <summary>
        /// Putting OperationContract on the getter exposes the property to WCF clients as an
        /// operation.
        /// </summary>
        List<DmxPortInformation> DmxPorts { [OperationContract] get; }

        [OperationContract]
        DmxPortInformation GetDmxPort(int panelId, int portId);

        [OperationContract]
        void SendDmx(int panelId, int portId, int startAddress, byte[] dmxData);

        [OperationContract]
        void MergeDmx(int panelId, int portId, Guid streamId, int startAddress, byte[] dmxData, int priority);

        [OperationContract]
        void MergeDmxChannelPriority(int panelId, int portId, Guid streamId, byte[] dmxData);

        /// <summary>
        /// Unlike the other calls, this one addresses several ports of one panel in a single
        /// message.
        /// </summary>
        [OperationContract]
        void PulseDmx(int panelId, IEnumerable<int> portIds, Guid streamId, TimeSpan frameTimeStamp);

        [OperationContract]
        void SetPortStateTx(int panelId, int portId, byte frameCount, short frameSize, short listenTime);

        [OperationContract]
        void SetPortTxOnPulse(int panelId, int portId, float autoSendTimeout);

        [OperationContract]
        void SetBreakLength(int panelId, int portId, short value);

        [OperationContract]
        void SetMarkAfterBreakLength(int panelId, int portId, short value);

        [OperationContract]
        void SetExtraStopBit(int panelId, int portId, short value);

        [OperationContract]
        void SetMergeMethod(int panelId, int portId, DmxMergeMethod type);

        [OperationContract]
        void IdentifyPort(int panelId, int portId, bool identifyOn);

        [OperationContract]
        void EnableRdm(int panelId, int portId, bool enabled);

        [OperationContract]
        void StartRdmDiscovery(int panelId, int portId, ushort manufacturerId,
                               uint deviceId, byte endpointId, bool fullDiscovery);

        [OperationContract]
        void SendRdm(int panelId, int portId, byte[] data);

        [OperationContract]
        void SetRdmBreak(int panelId, int portId, short value);

        [OperationContract]
        void SetRdmTimeout(int panelId, int portId, short value);

        [OperationContract]
        void SetRdmMaxResponseWindow(int panelId, int portId, short value);
    }

    /// <summary>
    /// IUnknown-only interfaces give COM clients no IDispatch, so late-bound script callers cannot
    /// use them.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDmxEvents
    {
        [OperationContract(IsOneWay = true)]
        void NewDmxInput(DmxData data);

        [OperationContract(IsOneWay = true)]
        void NewDmxOutput(DmxData data);

        [OperationContract(IsOneWay = true)]
        void NewRdmData(DmxData data);

        [OperationContract(IsOneWay = true)]
        void NewRdmDeviceFound(List<RdmDeviceValue> devices);
    }
}
