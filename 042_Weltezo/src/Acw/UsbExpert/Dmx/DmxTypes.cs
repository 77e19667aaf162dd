/*
 * Defines DMX error codes, merge methods and the COM-visible interfaces through which DMX data is
 * read.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Dmx {

    /// <summary>
    /// Backed by ushort, so codes range from 0 to 65535. Each Description holds display text
    /// readable through reflection or TypeDescriptor, and editing it leaves the numeric code
    /// unchanged.
    /// </summary>
    internal enum DMXErrorCodes : ushort {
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
        USBRxStall = 6,
    }

    /// <summary>
    /// Explicit values keep the numbers fixed across the SetMergeMethod service call; None is 0, so
    /// it is the default of an unset field.
    /// </summary>
    internal enum DmxMergeMethod {
        None = 0,
        Arbitration = 1,
        LatestTakesPrecedence = 2,
        HighestTakesPrecedence = 3,
    }

    [ComVisible(true)]
    [Guid("B31CCF78-F916-4FED-8DAF-CD728A95812B")]
    internal interface IDmxData {
        int StartAddress {
            get;
        }
        int EndAddress {
            get;
        }
        byte[] Data {
            get;
        }
    }

    [Guid("98598D5E-D8EA-4D93-8318-6533452B9031")]
    [ComVisible(true)]
    internal interface IDmxReader {
        IDmxData ReadDmx();
    }
}
