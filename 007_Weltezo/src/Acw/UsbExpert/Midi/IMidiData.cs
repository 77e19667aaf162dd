/*
 * Read-only COM view of raw MIDI bytes with their panel and item ids.
 */
using System.Runtime.InteropServices;


namespace Weltezo.Acw.UsbExpert.Midi
{
    [ComVisible(true)]
    [Guid("4004C718-BA3B-4159-98D1-ED832930A815")]
    public interface IMidiData
    {
        int PanelId { get; }
        int ItemId { get; }
        byte[] Data { get; }
    }
}
