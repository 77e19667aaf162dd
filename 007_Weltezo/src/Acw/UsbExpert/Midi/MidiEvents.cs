using System;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Midi
{
    /// <summary>
    /// The enumeration defines the MIDI event types. A MIDI event is 4 bytes long with the 
    /// first byte is the status field. This allows a unit to send a 32 bit message in one operation.
    /// </summary>
    [ComVisible(true)]
    [Guid("86700DF1-012A-443C-985A-D69967DBE467")]
    public enum MidiCommands : int
    {
        /// <summary>
        /// The values are the high nibble of a MIDI status byte; for example, status 0x93 is NoteOn
        /// (0x09) on channel 3.
        /// </summary>
        Empty = 0x00,
        // A note off message.
        NoteOff = 0x08,
        // A note is switched on.
        NoteOn = 0x09,
        // A pressure message.
        Aftertouch = 0x0A,
        // A MIDI controller message.
        Continuous = 0x0B,

        /// <summary>
        /// Nibble 0x0C, a program change, which carries one data byte.
        /// </summary>
        PatchChange = 0x0C,

        /// <summary>
        /// Nibble 0x0D, a pressure value for the whole channel, which carries one data byte.
        /// </summary>
        ChannelPressure = 0x0D,

        /// <summary>
        /// A pitchbend message used to define adjusting the pitch of the output frequency e.g. variable tempo.
        /// </summary>
        PitchBend = 0x0E,

        /// <summary>
        /// A bulk data message e.g. timecode, sysex messages e.g. patch dumps, etc.
        /// </summary>
        SystemMessage = 0x0F,

        /// <summary>
        /// A pressure reading of a held note that is none of the MIDI nibbles; its level is the
        /// second data byte, as for the other note commands.
        /// </summary>
        NoteAfterTouch = 0x10,

        /// <summary>
        /// A system exclusive message, whole status byte 0xF0; Data holds the bytes after it.
        /// </summary>
        SystemExclusive = 0xF0,
    }

    /// <summary>
    /// This enumeration defines the MIDI system message sub types.
    /// </summary>
    [ComVisible(true)]
    [Guid("2AF8044A-CA24-43E6-AE96-61BF2CBB87BC")]
    public enum MidiSystemMessages
    {
        /// <summary>
        /// A full frame gives the whole time position in one message.
        /// </summary>
        TimecodeFullFrame = 0x00,

        /// <summary>
        /// Each quarter frame carries one nibble of the time, so eight of them are needed for a
        /// full position.
        /// </summary>
        TimecodeQuarterFrame = 0x01,
    }

    /// <summary>
    /// This enumeration defines the timecode quarter frame types.
    /// </summary>
    [ComVisible(true)]
    [Guid("C8A6E91A-7E02-44D9-B4C6-8857D43C2FE9")]
    public enum MidiQuarterFrameTypes
    {
        /// <summary>
        /// -1 is outside the 0-7 piece range, marking a full set of pieces received in descending
        /// order.
        /// </summary>
        ReverseComplete  = -1,
        /// <summary>
        /// Values 0 to 7 are the piece number in a quarter frame message, sent from frame low up to
        /// hours high.
        /// </summary>
        FrameLow         = 0x00,
        FrameHigh        = 0x01,
        SecondsLow       = 0x02,
        SecondsHigh      = 0x03,
        MinutesLow       = 0x04,
        MinutesHigh      = 0x05,
        HoursLow         = 0x06,
        HoursHigh        = 0x07,
        /// <summary>
        /// 8 is one past the last piece number, marking a full set of pieces received in ascending
        /// order.
        /// </summary>
        ForwardsComplete = 0x08,

    }

    /// <summary>
    /// This interface defines a MIDI timecode message.
    /// </summary>
    [ComVisible(true)]
    [Guid("F85A9709-BDC4-4AEE-B77B-26FC33F08708")]
    public interface IMidiTimeInformation
    {
        /// <summary>
        /// Gets the target panel id.
        /// </summary>
        int PanelId { get; }

        /// <summary>
        /// Gets the target item id.
        /// </summary>
        int ItemId { get; }

        /// <summary>
        /// Gets the timecode information.
        /// </summary>
        IMidiTime Timecode { get; }
    }
}
