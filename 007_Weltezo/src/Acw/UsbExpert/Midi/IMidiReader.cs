/*
 * COM reader for MIDI data, MIDI commands and the timecode of a given panel port.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Midi
{
    [Guid("71AB5E83-DA45-40A7-BF90-D5772050AA22")]
    [ComVisible(true)]
    public interface IMidiReader
    {
        IMidiData ReadMidiData();

        IMidiCommand ReadMidiCommand();

        IMidiTimeInformation ReadTimecode(int panelId, int portId);
    }
}
