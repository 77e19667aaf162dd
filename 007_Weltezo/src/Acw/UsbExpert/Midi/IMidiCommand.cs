/*
 * Read-only COM view of a MIDI command: panel, item, channel, MidiCommands value and data bytes.
 */
using System.Runtime.InteropServices;


namespace Weltezo.Acw.UsbExpert.Midi
{
    [ComVisible(true)]
    [Guid("7AA41945-3ED5-48E8-B8C1-3F4B0FDF1BDF")]
    public interface IMidiCommand
    {
        int PanelId { get; }
        int ItemId { get; }
        byte Channel { get; }
        MidiCommands Command { get; }
        byte[] Data { get; }
    }
}
