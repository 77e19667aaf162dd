/*
 * Carries the glitch-detection settings for MIDI timecode as a serializable contract: an on/off
 * flag, a tolerance and a timeout.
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
        public AcwTimeSpan GlitchTolerance{ get; set; }

        [DataMember]
        public AcwTimeSpan GlitchTimeout { get; set; }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
