using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A fixture personality in the library, with how often and when it was last patched.
    /// </summary>
    [DataContract]
    public class AcwFixturePersonalityInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Mode { get; set; }

        [DataMember]
        public int PatchCount { get; set; }

        [DataMember]
        public DateTime LastPatchDate { get; set; }

        [DataMember]
        public int ChannelCount { get; set; }

        /// <summary>Whether the personality is left out of the patch lists.</summary>
        [DataMember]
        public bool Hidden { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
