/*
 * Shared console enums plus the delegate for icon export events, covering report phases, export
 * formats, MIDI commands, peripheral and wing states, and request kinds.
 */
using System.ComponentModel;

namespace Weltezo.Titan.Controllers.Console
{
    public enum BasicPhases
    {
        /// <summary>
        /// The description texts number the steps out of four, one step for each member.
        /// </summary>
        [Description("1 of 4: Starting")]
        Starting,
        [Description("2 of 4: Preparing Report")]
        Preparing,
        [Description("3 of 4: Generating Report")]
        Generating,
        [Description("4 of 4: Finished Report")]
        Finished
    }

    public delegate void ExportIconHandler(object sender, IconExportEvent e);

    public enum ExportType
    {
        PDF,
        CSV,
        XML,
        HTML
    }

    public enum PanelMidiCommands
    {
        /// <summary>
        /// Values 8 to 15 match the high nibble of a MIDI channel status byte, from note off at 0x8
        /// to system at 0xF. Note, Empty and NoteAfterTouch lie outside that scheme.
        /// </summary>
        Note = -1,
        Empty = 0,
        NoteOff = 8,
        NoteOn = 9,
        Aftertouch = 10,
        Continuous = 11,
        PatchChange = 12,
        ChannelPressure = 13,
        PitchBend = 14,
        SystemMessage = 15,
        NoteAfterTouch = 16,
        // System messages by their whole MIDI status byte, as MidiCommands.SystemExclusive (0xF0).
        TimeCodeQuarterFrame = 0xF1,
        Start = 0xFA,
        Continue = 0xFB,
        Stop = 0xFC
    }

    public enum PeripheralAttached
    {
        Connected,
        Disconnected,
        Auto,
        DumbScreen
    }

    public enum RequestInfo
    {
        Fixtures,
        PlaybackMemories,
        PlaybackChases,
        PlaybackCueLists,
        Palettes,
        Groups
    }

    public enum WingEnabled
    {
        True,
        False,
        Dumb
    }
}
