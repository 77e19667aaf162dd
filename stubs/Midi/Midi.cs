// Stand-in for the MIDI message library that 030's MidiShowControlController uses (not served here).
// Written from that caller: a System Exclusive message built from its bytes, and MIDI Show Control
// (MSC, a Universal Real Time SysEx: F0 7F <device> 02 <format> <command> <data> F7) decoded into its
// device id, command, cue number and cue list.
using System;
using System.Collections.Generic;
using System.Text;
using Midi.MidiShowControl;

namespace Midi
{
    /// <summary>A MIDI message.</summary>
    public class MidiMessage
    {
    }
}

namespace Midi.Encoder
{
    public static class MidiMessageBuilder
    {
        private const byte SystemExclusive = 0xF0;
        private const byte EndOfExclusive = 0xF7;
        private const byte UniversalRealTime = 0x7F;
        private const byte ShowControlSubId = 0x02;

        /// <summary>
        /// Builds the System Exclusive message whose body (the bytes after the F0 status) starts at
        /// offset in data. It ends at F7 or at the end of data. MSC messages come back as MscMessage,
        /// other SysEx as a plain MidiMessage. False when data holds no SysEx there.
        /// </summary>
        public static bool TryBuildSystemExclusive(byte[] data, int offset, out MidiMessage message)
        {
            message = null;
            if (data == null || offset < 1 || offset > data.Length || data[offset - 1] != SystemExclusive)
            {
                return false;
            }

            int end = Array.IndexOf(data, EndOfExclusive, offset);
            if (end < 0)
            {
                end = data.Length;
            }
            var body = new byte[end - offset];
            Array.Copy(data, offset, body, 0, body.Length);
            foreach (byte b in body)
            {
                if (b > 0x7F)
                {
                    return false;
                }
            }

            if (body.Length >= 5 && body[0] == UniversalRealTime && body[2] == ShowControlSubId)
            {
                message = new MscMessage(body[1], (MscCommand)body[4], Fields(body, 5));
            }
            else
            {
                message = new MidiMessage();
            }
            return true;
        }

        /// <summary>The ASCII fields after the command, each ended by a 00 byte: cue number, list, path.</summary>
        private static List<string> Fields(byte[] body, int start)
        {
            var fields = new List<string>();
            int fieldStart = start;
            for (int i = start; i <= body.Length; i++)
            {
                if (i == body.Length || body[i] == 0)
                {
                    if (i > fieldStart || i < body.Length)
                    {
                        fields.Add(Encoding.ASCII.GetString(body, fieldStart, i - fieldStart));
                    }
                    fieldStart = i + 1;
                }
            }
            return fields;
        }
    }
}

namespace Midi.MidiShowControl
{
    /// <summary>The MSC command numbers (the byte after the command format).</summary>
    public enum MscCommand : byte
    {
        Go = 0x01,
        Stop = 0x02,
        Resume = 0x03,
        Load = 0x05,
        AllOff = 0x08,
        Reset = 0x0A,
        GoOff = 0x0B,
    }

    public class MscMessage : MidiMessage
    {
        public MscMessage(int deviceId, MscCommand command, IList<string> fields)
        {
            DeviceId = deviceId;
            ShowControlCommand = command;
            CueNumber = fields.Count > 0 ? fields[0] : string.Empty;
            CueList = fields.Count > 1 ? fields[1] : string.Empty;
        }

        /// <summary>0-111 a device, 112-126 a group, 127 all-call.</summary>
        public int DeviceId { get; private set; }

        public MscCommand ShowControlCommand { get; private set; }

        /// <summary>The cue number as sent ("1.5"), empty when absent.</summary>
        public string CueNumber { get; private set; }

        /// <summary>The cue list as sent, empty when absent.</summary>
        public string CueList { get; private set; }
    }
}
