/*
 * MIDI service contract, exposed to COM, together with its callback contract. All commands are
 * one-way, so callers never wait and never see service errors. Raw data and commands can each be
 * sent two ways: the obsolete overloads take panel and port ids as separate arguments, while
 * SendMidiDatMessage and SendMidiCommandMessage take a MidiData or MidiCommand object. Port
 * opening and the timecode calls address a port by panel id and port id. IMidiEvents returns
 * received data, commands and two kinds of timecode as one-way callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Midi;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    [Guid("75DB2180-5002-4C3B-A1A4-9D3F445647BD")]
    [ComVisible(true)]
    [ServiceContract]
    public interface IMidi
    {
        /// <summary>
        /// Obsolete only raises a compile-time warning; the operation stays on the contract for
        /// existing callers.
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

        [OperationContract(IsOneWay = true)]
        void OpenMidiPort(int panelId, int portId, PortDirections direction, int timeSlot);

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
    /// IUnknown-only, so COM clients get no late-bound IDispatch access to these callbacks.
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMidiEvents
    {
        [OperationContract(IsOneWay = true)]
        void NewMidiData(MidiData data);

        [OperationContract(IsOneWay = true)]
        void NewMidiCommand(MidiCommand command);

        [OperationContract(IsOneWay = true)]
        void NewMidiTimecode(MidiTimeInformation timecode);

        [OperationContract(IsOneWay = true)]
        void NewGeneratorTimecode(MidiTimeInformation timecode);
    }
}
