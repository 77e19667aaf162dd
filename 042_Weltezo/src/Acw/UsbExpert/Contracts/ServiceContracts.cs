/*
 * Declares the WCF contracts through which clients command USB panels and their audio, boot, DMX
 * and RDM, EDID, LED, MIDI, fader, screen and UPS hardware, and the contracts that carry
 * notifications back. Most areas pair a command interface with a matching Events interface, such
 * as IDmx with IDmxEvents, though LEDs, EDID and screens have none here. Operations marked
 * IsOneWay return as soon as the message is sent, so the caller gets no result and no service-side
 * exception. The rest block until the service replies or faults.
 */
using Weltezo.Acw.UsbExpert.Audio;
using Weltezo.Acw.UsbExpert.Boot;
using Weltezo.Acw.UsbExpert.Dmx;
using Weltezo.Acw.UsbExpert.Edid;
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Acw.UsbExpert.Ups;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts {

    /// <summary>
    /// Both operations are two-way, so the caller waits for the service to finish handling the
    /// request and receives any failure as a fault.
    /// </summary>
    [ServiceContract]
    internal interface IAcwSubscription {
        [OperationContract]
        void Subscribe();
        [OperationContract]
        void UnSubscribe();
    }

    [ServiceContract]
    internal interface IAudio {
        /// <summary>
        /// Every IAudio operation is one-way, so an unknown panelId or band raises nothing at the
        /// caller, and success is never confirmed.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartLevels(int panelId, float sampleRate);
        [OperationContract(IsOneWay = true)]
        void StopLevels(int panelId);
        /// <summary>
        /// A trigger is identified by panelId plus a byte band (0 to 255); RemoveTrigger takes the
        /// same pair that CreateTrigger was given.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CreateTrigger(int panelId, byte band, bool autoGain, float level, float sampleRate);
        [OperationContract(IsOneWay = true)]
        void RemoveTrigger(int panelId, byte band);
        /// <summary>
        /// SetGain passes autoGain and a fixed gain together, the same pairing that CreateTrigger
        /// makes with autoGain and level.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetGain(int panelId, bool autoGain, float gain);
    }

    /// <summary>
    /// Both notifications carry lists of AudioLevel, so a trigger event reuses the level type
    /// rather than having its own.
    /// </summary>
    [ServiceContract]
    internal interface IAudioEvents {
        [OperationContract(IsOneWay = true)]
        void NewAudioLevel(List<AudioLevel> levels);
        [OperationContract(IsOneWay = true)]
        void NewAudioTrigger(List<AudioLevel> triggers);
    }

    /// <summary>
    /// All three operations are two-way, so an erase or programming failure reaches the caller as a
    /// fault. They address hardware by deviceId, as EnterBootMode and ExitBootMode on IHub do,
    /// rather than by panelId.
    /// </summary>
    [ServiceContract]
    internal interface IBoot {
        [OperationContract]
        void EraseSoftware(int deviceId);
        /// <summary>
        /// The whole image travels in one ProgramInformation message, and the call does not return
        /// until the service operation has returned.
        /// </summary>
        [OperationContract]
        void ProgramSoftware(ProgramInformation software);
        [OperationContract]
        void AssignPanelIndex(int deviceId, int index);
    }

    [ServiceContract]
    internal interface IBootEvents {
        /// <summary>
        /// Progress and completion are reported with the same ProgramSoftwareProgress type through
        /// two separate one-way operations.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ProgramSoftwareProgress(Weltezo.Acw.UsbExpert.Boot.ProgramSoftwareProgress progress);
        [OperationContract(IsOneWay = true)]
        void ProgramSoftwareComplete(Weltezo.Acw.UsbExpert.Boot.ProgramSoftwareProgress progress);
    }

    /// <summary>
    /// The fixed Guid gives this interface a stable COM identity, so changing it breaks COM clients
    /// built against it. Unlike IAudio, every operation here is two-way and blocks until the
    /// service replies.
    /// </summary>
    [Guid("8A7AACB7-46AE-41FE-B087-A06BA07B48FB")]
    [ComVisible(true)]
    [ServiceContract]
    internal interface IDmx {
        /// <summary>
        /// Only the getter is a service operation, which WCF names get_DmxPorts; each read is a
        /// call to the service.
        /// </summary>
        List<DmxPortInformation> DmxPorts {
            [OperationContract]
            get;
        }
        [OperationContract]
        DmxPortInformation GetDmxPort(int panelId, int portId);
        [OperationContract]
        void SendDmx(int panelId, int portId, int startAddress, byte[] dmxData);
        /// <summary>
        /// MergeDmx tags its data with a streamId and a priority, which SendDmx lacks;
        /// MergeDmxChannelPriority takes a streamId but no start address.
        /// </summary>
        [OperationContract]
        void MergeDmx(int panelId, int portId, Guid streamId, int startAddress, byte[] dmxData, int priority);
        [OperationContract]
        void MergeDmxChannelPriority(int panelId, int portId, Guid streamId, byte[] dmxData);
        /// <summary>
        /// One call covers several ports of the same panel with a single TimeSpan frame timestamp;
        /// portIds is an IEnumerable, which WCF serializes as a collection.
        /// </summary>
        [OperationContract]
        void PulseDmx(int panelId, IEnumerable<int> portIds, Guid streamId, TimeSpan frameTimeStamp);
        /// <summary>
        /// frameCount is a byte (0 to 255), while frameSize and listenTime are shorts, so values
        /// above 32767 cannot be sent.
        /// </summary>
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
        /// <summary>
        /// The 16-bit manufacturerId and the 32-bit deviceId match the two parts of a 48-bit RDM
        /// unique id.
        /// </summary>
        [OperationContract]
        void StartRdmDiscovery(int panelId, int portId, ushort manufacturerId, uint deviceId, byte endpointId, bool fullDiscovery);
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
    /// InterfaceIsIUnknown exposes this interface to COM as vtable-only, so COM clients cannot
    /// reach it through IDispatch late binding. All four notifications are one-way.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDmxEvents {
        [OperationContract(IsOneWay = true)]
        void NewDmxInput(DmxData data);
        [OperationContract(IsOneWay = true)]
        void NewDmxOutput(DmxData data);
        [OperationContract(IsOneWay = true)]
        void NewRdmData(DmxData data);
        [OperationContract(IsOneWay = true)]
        void NewRdmDeviceFound(List<RdmDeviceValue> devices);
    }

    [ServiceContract]
    internal interface IEdid {
        /// <summary>
        /// FaultContract lets UploadEdid send an EdidUploadFailedException detail to clients as a
        /// typed fault; no other IEdid operation declares one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(EdidUploadFailedException))]
        void UploadEdid(int panelId, int edidId, byte[] edidData);
        /// <summary>
        /// The internal and external downloads share a signature, and each returns raw EDID bytes
        /// for one panelId and edidId.
        /// </summary>
        [OperationContract]
        byte[] DownloadInternalEdid(int panelId, int edidId);
        [OperationContract]
        byte[] DownloadExternalEdid(int panelId, int edidId);
        [OperationContract]
        IEnumerable<EDIDOutputInformation> GetOutputInformation(int panelId);
    }

    [ServiceContract]
    internal interface IHub {
        /// <summary>
        /// Status and WindriverStatus are properties whose getters alone are operations, so each
        /// read is a round trip to the service.
        /// </summary>
        HubStatus Status {
            [OperationContract]
            get;
        }
        [OperationContract]
        PanelInformation GetPanel(int panelId);
        [OperationContract]
        List<PanelInformation> GetPanels();
        [OperationContract]
        List<PanelInformation> GetPanelsByRole(PanelRoles role);
        /// <summary>
        /// RefreshPanel, ResetPanel and SuspendPanel are one-way, so the caller is not told whether
        /// the panel exists or whether the action took effect.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RefreshPanel(UsbPanelItem panel);
        [OperationContract(IsOneWay = true)]
        void ResetPanel(int panelId);
        [OperationContract(IsOneWay = true)]
        void SuspendPanel(int panelId);
        /// <summary>
        /// Obsolete only produces a compile-time warning; the operation stays on the contract and
        /// existing clients can still call it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [Obsolete("Please use EnterBootMode() and ExitBootMode() instead.")]
        void BootMode(int panelId, bool enableBoot);
        /// <summary>
        /// EnterBootMode and ExitBootMode address a deviceId, not the panelId that BootMode took.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void EnterBootMode(int deviceId);
        [OperationContract(IsOneWay = true)]
        void ExitBootMode(int deviceId);
        /// <summary>
        /// SendEcho is two-way yet returns nothing, so a normal return only shows that the service
        /// handled it. SendRaw blocks until it returns the reply bytes, and recieveTimeout is
        /// passed through to the service.
        /// </summary>
        [OperationContract]
        void SendEcho(int panelId, int command, byte[] data);
        [OperationContract]
        byte[] SendRaw(int panelId, byte[] data, int recieveTimeout);
        [OperationContract]
        void SetSerialNumber(int panelId, int serialNumber);
        [OperationContract]
        void SetIPAddress(int panelId, int itemId, byte[] ipAddress, byte[] subnetMask, byte[] gatewayAddress, bool dhcpEnabled);
        [OperationContract]
        void ControlCommand(int panelId, ControlCommands command, byte data);
        /// <summary>
        /// Virtual panels are added with a full PanelInformation but removed by deviceId. Their
        /// status, information and refresh changes each go through a separate two-way call.
        /// </summary>
        [OperationContract]
        void AddVirtualPanel(PanelInformation panel);
        [OperationContract]
        void RemoveVirtualPanel(int deviceId);
        [OperationContract]
        void SetVirtualPanelStatus(PanelStatus status);
        [OperationContract]
        void VirtualPanelInformationChanged(PanelInformation panel);
        [OperationContract]
        void VirtualPanelRefresh(UsbPanelItem panel);
        string WindriverStatus {
            [OperationContract]
            get;
        }
        [OperationContract]
        void ConnectRemoteProxy(string remoteHostAddress);
        [OperationContract]
        void DisconnectRemoteProxy();
    }

    /// <summary>
    /// All six notifications are one-way, so the sender does not wait for receivers to process
    /// connections, status or control responses.
    /// </summary>
    [ServiceContract]
    internal interface IHubEvents {
        [OperationContract(IsOneWay = true)]
        void PanelConnected(PanelInformation panel);
        [OperationContract(IsOneWay = true)]
        void PanelDisconnected(PanelInformation panel);
        [OperationContract(IsOneWay = true)]
        void PanelRefresh(UsbPanelItem panel);
        [OperationContract(IsOneWay = true)]
        void PanelStatus(Weltezo.Acw.UsbExpert.PanelStatus status);
        [OperationContract(IsOneWay = true)]
        void InformationChanged(PanelInformation panel);
        [OperationContract(IsOneWay = true)]
        void ControlResponse(PanelItemValue status);
    }

    [ServiceContract]
    internal interface ILeds {
        /// <summary>
        /// The three LED operations are one-way, and each one carries many values as a single list
        /// per message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LedLevel(List<LedValue> values);
        [OperationContract(IsOneWay = true)]
        void LedOnOff(List<LedValue> values);
        [OperationContract(IsOneWay = true)]
        void LedColour(List<Weltezo.Acw.UsbExpert.LedColour> values);
    }

    [Guid("75DB2180-5002-4C3B-A1A4-9D3F445647BD")]
    [ComVisible(true)]
    [ServiceContract]
    internal interface IMidi {
        /// <summary>
        /// The obsolete SendMidiData and SendMidiCommand stay on the contract beside
        /// SendMidiDatMessage and SendMidiCommandMessage, which take a single MidiData or
        /// MidiCommand object instead of loose arguments.
        /// </summary>
        [Obsolete("Use SendMidiData with MidiData object instead.")]
        [OperationContract(IsOneWay = true)]
        void SendMidiData(int panelId, int portId, byte[] data);
        [OperationContract(IsOneWay = true)]
        void SendMidiDatMessage(MidiData data);
        [Obsolete("Use SendMidiCommandMessage instead.")]
        [OperationContract(IsOneWay = true)]
        void SendMidiCommand(int panelId, int portId, byte channel, MidiCommands command, byte data1, byte data2);
        [OperationContract(IsOneWay = true)]
        void SendMidiCommandMessage(MidiCommand command);
        /// <summary>
        /// Sets the port's PortDirections, where Disabled is 0, together with a timeSlot, in one
        /// one-way message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OpenMidiPort(int panelId, int portId, PortDirections direction, int timeSlot);
        /// <summary>
        /// The timecode calls are one-way and keyed by panelId and portId. Start, stop and loop
        /// points are set through their own operations, apart from StartTimecode and StopTimecode.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartTimecode(int panelId, int portId);
        [OperationContract(IsOneWay = true)]
        void StopTimecode(int panelId, int portId);
        [OperationContract(IsOneWay = true)]
        void SetTimecode(int panelId, int portId, MidiTime time);
        [OperationContract(IsOneWay = true)]
        void SetStartTimecode(int panelId, int portId, MidiTime startTime);
        [OperationContract(IsOneWay = true)]
        void SetStopTimecode(int panelId, int portId, MidiTime stopTime);
        [OperationContract(IsOneWay = true)]
        void SetLoopTimecode(int panelId, int portId, bool loop);
        [OperationContract(IsOneWay = true)]
        void SetTimecodeFrameRate(int panelId, int portId, int frameRate);
    }

    /// <summary>
    /// Like IDmxEvents, this interface is IUnknown-only for COM. NewMidiTimecode and
    /// NewGeneratorTimecode both carry MidiTimeInformation, so only the operation name separates
    /// the two sources.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMidiEvents {
        [OperationContract(IsOneWay = true)]
        void NewMidiData(MidiData data);
        [OperationContract(IsOneWay = true)]
        void NewMidiCommand(MidiCommand command);
        [OperationContract(IsOneWay = true)]
        void NewMidiTimecode(MidiTimeInformation timecode);
        [OperationContract(IsOneWay = true)]
        void NewGeneratorTimecode(MidiTimeInformation timecode);
    }

    /// <summary>
    /// Both fader operations are two-way, so callers wait until the service returns. CalibrateFader
    /// pairs a CalibrationMode with a list of fader values.
    /// </summary>
    [ServiceContract]
    [Guid("3B391081-FB6B-47EE-862C-E9B5D6B4B58C")]
    [ComVisible(true)]
    internal interface IPanels {
        [OperationContract]
        void MoveFader(List<FaderValue> faderLevels);
        [OperationContract]
        void CalibrateFader(CalibrationMode mode, List<FaderValue> faderLevels);
    }

    /// <summary>
    /// MovingFader is the only two-way operation here, so its caller waits for the receiver to
    /// return, unlike the one-way key, fader, wheel and roller notifications.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPanelsEvents {
        [OperationContract(IsOneWay = true)]
        void KeyPress(List<KeyValue> values);
        [OperationContract(IsOneWay = true)]
        void FaderMoved(List<FaderValue> values);
        [OperationContract(IsOneWay = true)]
        void WheelMoved(List<WheelValue> values);
        [OperationContract(IsOneWay = true)]
        void WheelVelocity(List<WheelVelocityValue> values);
        [OperationContract(IsOneWay = true)]
        void RollerMoved(List<RollerValue> values);
        [OperationContract]
        void MovingFader(List<FaderValue> faderLevels);
    }

    [ServiceContract]
    internal interface IScreens {
        /// <summary>
        /// Screen drawing and settings are one-way; only TouchOperation is two-way and waits for
        /// the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DrawScreen(ScreenImage image);
        [OperationContract(IsOneWay = true)]
        void LayerVisibility(PanelItemValue visibility);
        [OperationContract(IsOneWay = true)]
        void Brightness(PanelItemLevel level);
        [OperationContract(IsOneWay = true)]
        void Contrast(PanelItemLevel level);
        [OperationContract(IsOneWay = true)]
        void Strobe(ScreenStrobe level);
        [OperationContract(IsOneWay = true)]
        void LampIntensity(PanelItemLevel level);
        [OperationContract(IsOneWay = true)]
        void LampColour(Weltezo.Acw.UsbExpert.LedColour level);
        /// <summary>
        /// RequestProperties is one-way and returns nothing, so properties cannot come back from
        /// it. NewProperties, on this same interface, takes a list of ScreenProperties.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestProperties(UsbPanelItem panelId);
        [OperationContract(IsOneWay = true)]
        void NewProperties(List<ScreenProperties> properties);
        [OperationContract]
        void TouchOperation(List<TouchValue> touchOperations);
    }

    [ServiceContract]
    internal interface IUps {
        /// <summary>
        /// BatteryInformation is two-way and returns the reading directly; its panelId parameter is
        /// a UsbPanelItem, not an int.
        /// </summary>
        [OperationContract]
        UpsBatteryInformation BatteryInformation(UsbPanelItem panelId);
    }

    /// <summary>
    /// Battery changes arrive one-way, separate from the on-demand BatteryInformation query.
    /// </summary>
    [ServiceContract]
    internal interface IUpsEvents {
        [OperationContract(IsOneWay = true)]
        void BatteryStatusChanged(UpsBatteryInformation status);
    }
}
