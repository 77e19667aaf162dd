/*
 * Declares COM-visible MIDI shapes: read-only interfaces for data, commands and timecode, a reader
 * that returns them, and enums for command kinds, quarter-frame pieces and system messages.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Midi {

    [ComVisible(true)]
    [Guid("7AA41945-3ED5-48E8-B8C1-3F4B0FDF1BDF")]
    internal interface IMidiCommand {
        int PanelId {
            get;
        }
        int ItemId {
            get;
        }
        byte Channel {
            get;
        }
        MidiCommands Command {
            get;
        }
        byte[] Data {
            get;
        }
    }

    [ComVisible(true)]
    [Guid("4004C718-BA3B-4159-98D1-ED832930A815")]
    internal interface IMidiData {
        int PanelId {
            get;
        }
        int ItemId {
            get;
        }
        byte[] Data {
            get;
        }
    }

    [Guid("71AB5E83-DA45-40A7-BF90-D5772050AA22")]
    [ComVisible(true)]
    internal interface IMidiReader {
        /// <summary>
        /// ReadMidiData and ReadMidiCommand take no arguments, while ReadTimecode needs a panelId
        /// and a portId to pick one port's timecode.
        /// </summary>
        IMidiData ReadMidiData();
        IMidiCommand ReadMidiCommand();
        IMidiTimeInformation ReadTimecode(int panelId, int portId);
    }

    [Guid("DD88FECA-EDD4-42AB-9900-80729F8A84BD")]
    [ComVisible(true)]
    internal interface IMidiTime {
        /// <summary>
        /// Time is held as separate hours, minutes, seconds and frames values, plus FrameRate and
        /// DropFrame, not as one frame count.
        /// </summary>
        int Frames {
            get;
        }
        int Seconds {
            get;
        }
        int Minutes {
            get;
        }
        int Hours {
            get;
        }
        int FrameRate {
            get;
        }
        bool DropFrame {
            get;
        }
    }

    [ComVisible(true)]
    [Guid("F85A9709-BDC4-4AEE-B77B-26FC33F08708")]
    internal interface IMidiTimeInformation {
        int PanelId {
            get;
        }
        int ItemId {
            get;
        }
        IMidiTime Timecode {
            get;
        }
    }

    [Guid("86700DF1-012A-443C-985A-D69967DBE467")]
    [ComVisible(true)]
    internal enum MidiCommands {
        /// <summary>
        /// Values 8 to 15 match the high nibble of a MIDI status byte; for example, NoteOn 9 is the
        /// 9 in status bytes 0x90 to 0x9F. Empty, at 0, lies outside that range.
        /// </summary>
        Empty = 0,
        NoteOff = 8,
        NoteOn = 9,
        Aftertouch = 10,
        Continuous = 11,
        PatchChange = 12,
        ChannelPressure = 13,
        PitchBend = 14,
        SystemMessage = 15,
    }

    [Guid("C8A6E91A-7E02-44D9-B4C6-8857D43C2FE9")]
    [ComVisible(true)]
    internal enum MidiQuarterFrameTypes {
        /// <summary>
        /// Pieces 0 to 7 follow the MIDI timecode quarter-frame order, from frame low nibble to
        /// hours high nibble; ReverseComplete -1 and ForwardsComplete 8 sit one step beyond each
        /// end.
        /// </summary>
        ReverseComplete = -1,
        FrameLow = 0,
        FrameHigh = 1,
        SecondsLow = 2,
        SecondsHigh = 3,
        MinutesLow = 4,
        MinutesHigh = 5,
        HoursLow = 6,
        HoursHigh = 7,
        ForwardsComplete = 8,
    }

    [Guid("2AF8044A-CA24-43E6-AE96-61BF2CBB87BC")]
    [ComVisible(true)]
    internal enum MidiSystemMessages {
        TimecodeFullFrame = 0,
        TimecodeQuarterFrame = 1,
    }
}
