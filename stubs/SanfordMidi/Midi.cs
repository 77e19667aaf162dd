// Stand-in for the Sanford.Multimedia.Midi toolkit, which is not served here. Written from the callers in
// 032 (MidiUSBDevice, MidiUSBManager): MIDI messages as bytes, and input and output ports by index.
// The ports are a plain stand-in for the machine's MIDI ports: one virtual loopback cable named
// "Loopback MIDI", whose output delivers each message sent to it to its recording input.
using System;

namespace Sanford.Multimedia.Midi
{
    public interface IMidiMessage
    {
        byte[] GetBytes();
    }

    public enum ChannelCommand
    {
        ProgramChange = 0xC0,
        ChannelPressure = 0xD0,
    }

    /// <summary>A channel voice message: status (command and channel) and one or two data bytes.</summary>
    public class ChannelMessage : IMidiMessage
    {
        private readonly byte[] bytes;

        public ChannelMessage(ChannelCommand command, int channel, int data1, int data2)
        {
            var status = (byte)((int)command | (channel & 0x0F));
            bytes = command == ChannelCommand.ProgramChange || command == ChannelCommand.ChannelPressure
                ? new[] { status, (byte)data1 }
                : new[] { status, (byte)data1, (byte)data2 };
        }

        public byte[] GetBytes() { return (byte[])bytes.Clone(); }
    }

    /// <summary>The system common status bytes (0xF1-0xF6), cast from the status byte.</summary>
    public enum SysCommonType
    {
    }

    public class SysCommonMessage : IMidiMessage
    {
        private readonly byte[] bytes;

        public SysCommonMessage(SysCommonType type, int data1) { bytes = new[] { (byte)type, (byte)data1 }; }

        public SysCommonMessage(SysCommonType type, int data1, int data2) { bytes = new[] { (byte)type, (byte)data1, (byte)data2 }; }

        public byte[] GetBytes() { return (byte[])bytes.Clone(); }
    }

    public class SysExMessage : IMidiMessage
    {
        private readonly byte[] bytes;

        public SysExMessage(byte[] message) { bytes = (byte[])message.Clone(); }

        public byte[] GetBytes() { return (byte[])bytes.Clone(); }
    }

    public struct MidiInCaps
    {
        public string name;
    }

    public struct MidiOutCaps
    {
        public string name;
        public ushort technology;
    }

    public class InputDeviceException : Exception
    {
        public InputDeviceException(string message) : base(message) { }
    }

    public class OutputDeviceException : Exception
    {
        public OutputDeviceException(string message) : base(message) { }
    }

    /// <summary>The stand-in's MIDI ports: the same names for input and output.</summary>
    static class Ports
    {
        internal const ushort MidiPort = 1;
        internal static readonly string[] Names = { "Loopback MIDI" };
        internal static readonly InputDevice[] Recording = new InputDevice[Names.Length];
    }

    public class InputDevice : IDisposable
    {
        private readonly int index;

        public InputDevice(int deviceIndex, bool postToContext, bool postToQueue)
        {
            if (deviceIndex < 0 || deviceIndex >= DeviceCount)
                throw new InputDeviceException("No MIDI input " + deviceIndex);
            index = deviceIndex;
        }

        public static int DeviceCount => Ports.Names.Length;

        public static MidiInCaps GetDeviceCapabilities(int deviceIndex) { return new MidiInCaps { name = Ports.Names[deviceIndex] }; }

        public event Action<IMidiMessage> MessageReceived;

        public void StartRecording()
        {
            lock (Ports.Recording)
            {
                if (Ports.Recording[index] != null && Ports.Recording[index] != this)
                    throw new InputDeviceException("MIDI input " + index + " is in use");
                Ports.Recording[index] = this;
            }
        }

        internal void Receive(IMidiMessage message) { MessageReceived?.Invoke(message); }

        public void Dispose()
        {
            lock (Ports.Recording)
            {
                if (Ports.Recording[index] == this)
                    Ports.Recording[index] = null;
            }
        }
    }

    public class OutputDevice : IDisposable
    {
        private readonly int index;
        private bool disposed;

        public OutputDevice(int deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= DeviceCount)
                throw new OutputDeviceException("No MIDI output " + deviceIndex);
            index = deviceIndex;
        }

        public static int DeviceCount => Ports.Names.Length;

        public static MidiOutCaps GetDeviceCapabilities(int deviceIndex) { return new MidiOutCaps { name = Ports.Names[deviceIndex], technology = Ports.MidiPort }; }

        /// <summary>The loopback hands the message to the input of the same port while it records.</summary>
        public void Send(IMidiMessage message)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(OutputDevice));
            InputDevice input;
            lock (Ports.Recording)
                input = Ports.Recording[index];
            input?.Receive(message);
        }

        public void Dispose() { disposed = true; }
    }
}
