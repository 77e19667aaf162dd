/*
 * Event data for a change to one fixture in a playback cue, keyed by a PlaybackCueFixtureKey
 * object. The key keeps its hash code in a field that its constructor and each id setter refresh.
 * Equality compares all three ids, so two keys for the same playback, cue and fixture match.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackCueFixtureEventData : AcwEventData
    {
        #region Construction

        public PlaybackCueFixtureEventData(int playbackId, int cueId, int fixtureId)
        {
            Key = new PlaybackCueFixtureKey(playbackId, cueId, fixtureId);
            PlaybackId = playbackId;
            CueId = cueId;
            FixtureId = fixtureId;
        }

        #endregion

        #region Properties

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public int FixtureId { get; set; }

        /// <summary>
        /// Not set by the constructor; stays at its default until assigned.
        /// </summary>
        [DataMember]
        public FixtureLocation Order { get; set; }

        #endregion
    }

    [DataContract]
    class PlaybackCueFixtureKey: IExtensibleDataObject
    {
        #region Construction

        public PlaybackCueFixtureKey(int playbackId, int cueId, int fixtureId)
        {
            this.playbackId = playbackId;
            this.cueId = cueId;
            this.fixtureId = fixtureId;
            // The hash is computed here as well as in the setters, because the constructor writes
            // the fields directly.
            GenerateHashCode();
        }

        #endregion

        #region Properties

        [DataMember]
        private int playbackId;

        public int PlaybackId
        {
            get { return playbackId; }
            set
            {
                playbackId = value;
                GenerateHashCode();
            }
        }

        [DataMember]
        private int cueId;

        public int CueId
        {
            get { return cueId; }
            set
            {
                cueId = value;
                GenerateHashCode();
            }
        }


        [DataMember]
        private int fixtureId;

        public int FixtureId
        {
            get { return fixtureId; }
            set
            {
                fixtureId = value;
                GenerateHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is PlaybackCueFixtureKey)
            {
                var cueFixObj = (PlaybackCueFixtureKey)obj;
                return cueFixObj.PlaybackId == this.playbackId && cueFixObj.CueId == this.cueId && cueFixObj.FixtureId == this.fixtureId;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Serialized along with the ids, since deserialization writes the fields without running
        /// the constructor or the setters.
        /// </summary>
        [DataMember]
        private int hashcode;

        protected void GenerateHashCode()
        {
            // Shifts bind tighter than XOR, so this is playbackId ^ (cueId << 10) ^ (fixtureId <<
            // 20). For example, playback 1, cue 2, fixture 3 gives 1 + 2048 + 3145728 = 3147777.
            hashcode = playbackId ^ cueId << 10 ^ fixtureId << 20;
        }
        public override int GetHashCode()
        {
            return hashcode;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
