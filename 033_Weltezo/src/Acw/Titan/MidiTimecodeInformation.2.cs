/*
 * Data contract for MIDI timecode glitch detection settings: an on/off flag, plus tolerance and
 * timeout as AcwTimeSpan values.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class MidiTimecodeInformation : IExtensibleDataObject
    {
        [DataMember]
		public bool GlitchDetectionEnabled { get; set; }

        [DataMember]
        public AcwTimeSpan GlitchTolerance { get; set; }

        [DataMember]
        public AcwTimeSpan GlitchTimeout { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
