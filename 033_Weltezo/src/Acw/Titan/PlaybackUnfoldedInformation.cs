using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A cue unfolded onto its own handle: the playback and cue it came from.
    /// </summary>
    [DataContract]
    public class PlaybackUnfoldedInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int SourcePlaybackId { get; set; }

        [DataMember]
        public int SourceCueId { get; set; }

        [DataMember]
        public float CueNumber { get; set; }

        [DataMember]
        public string CueName { get; set; }

        [DataMember]
        public int IconId { get; set; }

        [DataMember]
        public bool Blind { get; set; }

        [DataMember]
        public bool ABLoaded { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
