/*
 * An immutable struct that groups the programmer id pairs a context works with: live, blind, key
 * frame, AB and find fixture, plus a playback id pair for presets. Every setter is private, so the
 * six-argument constructor is the only code here that assigns the pairs. The default struct value
 * leaves all of them at their own defaults.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public struct ContextProgrammerCollection : IExtensibleDataObject
	{
        ExtensionDataObject extensionDataField;

        [DataMember]
        public AcwProgrammerIdPair LiveProgrammer { get; private set; }

        [DataMember]
        public AcwProgrammerIdPair BlindProgrammer { get; private set; }

        [DataMember]
        public AcwPlaybackIdPair Presets { get; private set; }

        [DataMember]
        public AcwProgrammerIdPair KeyFrameProgrammer { get; private set; }

        [DataMember]
        public AcwProgrammerIdPair ABProgrammer { get; private set; }

        [DataMember]
        public AcwProgrammerIdPair FindFixtureProgrammer { get; private set; }

        /// <summary>
        /// Chaining to this() first zero-initializes every field, including extensionDataField and
        /// the auto-property backing fields. That lets the property setters be called on a fully
        /// assigned struct.
        /// </summary>
        public ContextProgrammerCollection(AcwProgrammerIdPair liveProgrammer, AcwProgrammerIdPair blindProgrammer, AcwPlaybackIdPair presets, AcwProgrammerIdPair keyFrameProgrammer, AcwProgrammerIdPair abProgrammer, AcwProgrammerIdPair findFixtureProgrammer) : this()
		{
			LiveProgrammer = liveProgrammer;
			BlindProgrammer = blindProgrammer;
			Presets = presets;
			KeyFrameProgrammer = keyFrameProgrammer;
			ABProgrammer = abProgrammer;
			FindFixtureProgrammer = findFixtureProgrammer;
		}


        /// <summary>
        /// Holds members this contract does not declare, so they survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }
    }
}
