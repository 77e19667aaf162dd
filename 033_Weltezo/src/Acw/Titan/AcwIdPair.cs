using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A 'playback.cue' pair of database ids. The text form is "playback.cue", the form the derived
    /// pairs' TryParse reads; both ids 0 is the empty pair.
    /// </summary>
    [DataContract]
    public abstract class AcwIdPair : IExtensibleDataObject
    {
        [DataMember]
        protected int playbackId;

        [DataMember]
        protected int cueId;

        protected AcwIdPair()
        {
        }

        protected AcwIdPair(int playbackId, int cueId)
        {
            this.playbackId = playbackId;
            this.cueId = cueId;
        }

        public int PlaybackId
        {
            get { return playbackId; }
        }

        public int CueId
        {
            get { return cueId; }
        }

        public bool IsEmpty
        {
            get { return playbackId == 0 && cueId == 0; }
        }

        /// <summary>
        /// Takes both ids of the other pair.
        /// </summary>
        protected void Copy(AcwIdPair otherPair)
        {
            playbackId = otherPair.playbackId;
            cueId = otherPair.cueId;
        }

        public override string ToString()
        {
            return PlaybackId.ToString() + "." + CueId.ToString();
        }

        /// <summary>
        /// The playback is shifted into the upper half, so 1.2 and 2.1 hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return (playbackId << 16) ^ cueId;
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
