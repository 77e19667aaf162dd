/*
 * Turns MIDI commands into trigger data and trigger keys. GetData packs the command and its level
 * from GetRawLevel into MidiTriggerEventArgs. GetKeys yields key strings from most to least
 * specific, so a key naming a whole message and keys naming only its first bytes all appear, and
 * note commands also appear under a shared Note header. Arm and Disarm open and close the port
 * named by the key through the static midiController, doing nothing while it is null, and
 * GetDefaultRanges gives the level span for each command type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class MidiStimulusAdaptor : ITriggerStimulusAdaptor
    {
        public const string TypeIdString = "MidiStimulusAdaptor";

        /// <summary>
        ///   The panel MIDI controller
        /// </summary>
        public static PanelItemDecoder midiController;

        public const string MidiKey = "MIDI: ";

        #region ITriggerStimulusAdaptor Members

        public string TypeId
        {
            get { return TypeIdString; }
        }

        public TriggerEventArgs GetData(Stimulus stimulus)
        {
            // The stimulus must be a MidiEvent; any other type makes this cast throw.
            MidiEvent evt = (MidiEvent) stimulus;

            return new MidiTriggerEventArgs
                   {
                       RawData = evt.Command,
                       RawLevel = GetRawLevel(evt.Command)
                   };
        }

        public void Arm(string key, ITriggerAction action)
        {
            if (midiController != null)
            {
                midiController.OpenMidiPort(key);
            }
        }

        public void Disarm(string key)
        {
            if (midiController != null)
            {
                midiController.CloseMidiPort(key);
            }
        }

        #endregion

        /// <summary>
        ///   Gets the trigger value for a MIDI command (the value which can be both educated and checked against threahold levels).
        /// </summary>
        /// <param name="midiCommand"> The MIDI command. </param>
        /// <returns> </returns>
        public static int GetValue(MidiCommand midiCommand)
        {
            // Always the first data byte, whatever the command; GetRawLevel uses this byte as the
            // level only for channel pressure and unlisted commands.
            return midiCommand.Data1;
        }


        /// <summary>
        ///   Gets the raw level for a MIDI command.
        /// </summary>
        /// <param name="midiCommand"> The MIDI command. </param>
        /// <returns> </returns>
        public static int GetRawLevel(MidiCommand midiCommand)
        {
            // Picks which data byte carries the level for each command type, so the result lines
            // up with the bounds from GetDefaultRanges.
            switch (midiCommand.Command)
            {
                //   Note on/off, Note Touch and Note afterTouch
                //   and control change, whose value follows the controller number.
                case MidiCommands.NoteOff:
                case MidiCommands.NoteOn:
                case MidiCommands.Aftertouch:
                case MidiCommands.NoteAfterTouch:
                case MidiCommands.Continuous:
                    // The second data byte is the level here, for example a note-on with data
                    // bytes 3C 64 gives 0x64, which is 100.
                    return midiCommand.Data2;

                //   Channel aftertouch....
                case MidiCommands.ChannelPressure:
                    return midiCommand.Data1;

                //   Pitch is a 14 bit 'centre' value
                case MidiCommands.PitchBend:
                    // A pitch-bend message with fewer than two data bytes gives level 0.
                    if (midiCommand.Data.Length < 2)
                    {
                        return 0;
                    }
                    // Data[0] holds the low 7 bits and Data[1] the high 7 bits; bytes 00 40 give
                    // 0x40 << 7 = 8192, the middle of the 0 to 0x3FFF range.
                    return (midiCommand.Data[1] << 7) | (midiCommand.Data[0]);

                default:
                    return midiCommand.Data1;
            }
        }

        internal static IEnumerable<string> GetKeys(MidiCommand Command)
        {
            // Starts with the command and channel header, followed by each data byte as two
            // uppercase hex digits.
            List<string> byteStrings = new List<string>();

            byteStrings.Add(GetKeyHeader(Command.Command, Command.Channel));
            byteStrings.AddRange(Command.Data.Select(i => i.ToString("X2")));

            // Each pass yields the joined list and then drops its last item, so a header with two
            // data bytes gives three keys, longest first: "<header> 3C 64", "<header> 3C", then
            // "<header>".
            for (int count = byteStrings.Count; count > 0; count--)
            {
                yield return string.Join(" ", byteStrings.ToArray());
                byteStrings.RemoveAt(byteStrings.Count - 1);
            }

            // Note-on, note-off and aftertouch commands also yield the same series under the
            // shared Note header, so one Note key can match all three.
            if (Command.Command == MidiCommands.NoteOn ||
                Command.Command == MidiCommands.NoteOff ||
                Command.Command == MidiCommands.Aftertouch)
            {
                // For note-off, Data2 is set to 0 before the Note keys are built from
                // Command.Data.
                if (Command.Command == MidiCommands.NoteOff)
                {
                    Command.Data2 = 0;
                }

                byteStrings.Clear();
                byteStrings.Add(GetKeyHeader(PanelMidiCommands.Note, Command.Channel));
                byteStrings.AddRange(Command.Data.Select(i => i.ToString("X2")));

                for (int count = byteStrings.Count; count > 0; count--)
                {
                    yield return string.Join(" ", byteStrings.ToArray());
                    byteStrings.RemoveAt(byteStrings.Count - 1);
                }
            }
        }

        private static string GetKeyHeader(MidiCommands command, int channel)
        {
            // Reuses the command's numeric value as a panel command, so both enums share one
            // formatter.
            return GetKeyHeader((PanelMidiCommands) command, channel);
        }

        private static string GetKeyHeader(PanelMidiCommands command, int channel)
        {
            if (command == PanelMidiCommands.Note)
            {
                // The Note pseudo-command prints the word Note, on which the X1 format has no
                // effect, followed by the channel in hex; channel 1 gives "MIDI: Note1".
                return string.Format("{0}{1:X1}{2:X1}", MidiKey, "Note", channel);
            }
            // Command and channel are each printed as at least one hex digit, for example command
            // value 11 and channel 2 give "MIDI: B2".
            return string.Format("{0}{1:X1}{2:X1}", MidiKey, (int) command, channel);
        }

        /// <summary>
        /// Only note and control change commands add the value byte (the note or controller
        /// number). For example, channel 1 and value 60 give "&lt;Note header&gt; 3C", while other
        /// commands produce the header alone.
        /// </summary>
        internal string GetKey(PanelMidiCommands command, int channel, int value)
        {
            // Unlike GetKeys, this builds a single key with at most one data byte.
            List<string> byteStrings = new List<string>();

            byteStrings.Add(GetKeyHeader(command, channel));
            if (command == PanelMidiCommands.Note
                || command == PanelMidiCommands.NoteOn
                || command == PanelMidiCommands.NoteOff
                || command == PanelMidiCommands.Aftertouch
                || command == PanelMidiCommands.NoteAfterTouch
                || command == PanelMidiCommands.Continuous)
            {
                // Values above 255 print more than two hex digits.
                byteStrings.Add(value.ToString("X2"));
            }

            return string.Join(" ", byteStrings.ToArray());
        }

        /// <summary>
        /// Gives the lowest and highest raw level each command can produce, matching which byte
        /// GetRawLevel reads.
        /// </summary>
        internal static void GetDefaultRanges(MidiCommands midiCommand, out int min, out int max)
        {
            switch (midiCommand)
            {
                //   Note on/off, Note Touch and Note afterTouch
                case MidiCommands.NoteOff:
                case MidiCommands.NoteOn:
                case MidiCommands.Aftertouch:
                case MidiCommands.NoteAfterTouch:
                    // Note commands span the 7-bit range 0 to 127.
                    min = 0;
                    max = 0x7f; //   Velocity.
                    break;

                //   Control change.
                //   and aftertouch....
                case MidiCommands.Continuous:
                case MidiCommands.ChannelPressure:
                    min = 0;
                    max = 0x7f; //   Data.
                    break;

                //   Pitch is a 14 bit 'centre' value
                case MidiCommands.PitchBend:
                    // 0x3FFF is 16383, the top of the 14-bit value GetRawLevel assembles from two
                    // bytes.
                    min = 0;
                    max = 0x3fff;
                    break;

                default:
                    // Any other command gets -1 for both bounds.
                    min = -1;
                    max = -1;
                    break;
            }
        }

        #region Serialisation

        public void Save(XmlWriter writer)
        {
        }

        public void Load(XPathNavigator node)
        {
        }
        #endregion
    }
}
