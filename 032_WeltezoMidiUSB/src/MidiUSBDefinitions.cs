/*
 * Holds numeric constants for MIDI port technology kinds and MIDI capability flags; the manager
 * compares an output port's technology value with MOD_MIDIPORT to decide which output names count
 * as devices.
 */
namespace Weltezo.MidiUSB
{
    public static class MidiUSBDefinitions
    {
		public const ushort MOD_MIDIPORT	=1;
		public const ushort MOD_SYNTH	=2;
		public const ushort MOD_SQSYNTH		=3;
		public const ushort MOD_FMSYNTH		=4;
		public const ushort MOD_MAPPER		=5;
		public const ushort MOD_WAVETABLE	=6;
		public const ushort MOD_SWSYNTH		=7;

		public const uint MIDICAPS_VOLUME	=0x0001;	/* supports volume control */
		public const uint MIDICAPS_LRVOLUME	=0x0002;	/* separate left-right volume control */
		public const uint MIDICAPS_CACHE		=0x0004;
		public const uint MIDICAPS_STREAM	=0x0008;	/* driver supports midiStreamOut directly */
    }
}
