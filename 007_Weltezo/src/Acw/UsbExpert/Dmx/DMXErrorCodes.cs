/*
 * DMX error codes stored as ushort, each with an explicit value, so reordering the members keeps
 * every number. The Description text can be read through reflection, for example with
 * TypeDescriptor or GetCustomAttribute, to show a readable message for a code.
 */
using System.ComponentModel;
namespace Weltezo.Acw.UsbExpert.Dmx
{
    public enum DMXErrorCodes : ushort
    {
        [Description("DMX Frame TX Timestamp")]
        FrameTxTimestamp = 0,
        [Description("DMX-Sync Packet Dropped (received before last sync processed)")]
        SyncPacketDropped = 1,
        [Description("DMX-Sync NAK (DMX-Sync but not recognized format)")]
        SyncNAK = 2,
        [Description("DMX-Sync Disabled (DMX-Sync received when mechanism disabled)")]
        SyncDisabled = 3,
        [Description("DMX-Sync Bad Timecode")]
        SyncBadTimecode = 4,
        [Description("DMX Frame Data Overrun(frame received before last sync processed)")]
        FrameOverrun = 5,
        [Description("DMX USB Rx stalled, completed frame pending its timecode for DMX Tx")]
        USBRxStall = 6
    }
}
