/*
 * Read-only COM view of a timecode as hours, minutes, seconds and frames, plus frame rate and
 * drop-frame flag.
 */
using System;
using System.Runtime.InteropServices;


namespace Weltezo.Acw.UsbExpert.Midi
{
    [Guid("DD88FECA-EDD4-42AB-9900-80729F8A84BD")]
    [ComVisible(true)]
    public interface IMidiTime
    {
        int Frames { get; }
        int Seconds { get; }
        int Minutes { get; }
        int Hours { get; }
        int FrameRate { get; }
        bool DropFrame { get; }
    }

}
