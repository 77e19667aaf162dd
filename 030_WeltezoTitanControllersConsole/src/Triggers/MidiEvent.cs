/*
 * Wraps a MIDI command as a trigger stimulus; the command's channel is the stimulus index, there
 * is no group, and MidiStimulusAdaptor.GetKeys derives the keys from the command bytes.
 */
using System.Collections.Generic;
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class MidiEvent : Stimulus
    {
        public override string ClassName { get { return "Midi"; } }
        public MidiCommand Command { get; set; }

        public override string Group
        {
            get { return PanelItem.NoGroupValue; }
        }

        public override int Index
        {
            get { return Command.Channel; }
        }

        public override IEnumerable<string> Keys
        {
            get { return MidiStimulusAdaptor.GetKeys(Command); }
        }
    }
}
