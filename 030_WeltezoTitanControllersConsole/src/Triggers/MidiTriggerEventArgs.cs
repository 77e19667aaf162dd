/*
 * Adds the MIDI command that produced a trigger to the event arguments, alongside its raw level.
 */
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class MidiTriggerEventArgs : TriggerEventArgs
    {
        public MidiCommand RawData { get; set; }
    }
}
