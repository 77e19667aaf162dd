/*
 * Event data carrying attribute timing for one control on one fixture, along with the playback and
 * cue the times came from. The key holds only the fixture and control, so packets for the same
 * control from different playbacks or cues have equal keys.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureControlTimes : AcwEventData
    {
        private int fixtureId ;
        private int controlId ;
        private int playbackId ;
        private int cueId;
        /// <summary>
        /// This default instance keeps Times non-null after the parameterless constructor, which
        /// also leaves Key unset.
        /// </summary>
        private AttributeTimes times = new AttributeTimes();

        public FixtureControlTimes() { }

        public FixtureControlTimes(int fixtureId, int controlId, AttributeTimes times, int playbackId, int cueId)
        {
            FixtureId = fixtureId;
            ControlId = controlId;
            Times = times;
            PlaybackId = playbackId;
            CueId = cueId;
            // Built last, after FixtureId and ControlId are assigned; building it earlier would
            // key on zeros.
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return new FixtureControlEventKey( this.FixtureId, this.ControlId );
        }

        [DataMember]
        public int FixtureId
        {
            get { return this.fixtureId; }
            set { this.fixtureId = value; }
        }

        [DataMember]
        public int ControlId { get { return controlId; } set { controlId = value; } }

        [DataMember]
        public AttributeTimes Times { get { return times; } set { times = value; } }

        [DataMember]
        public int PlaybackId { get { return playbackId; } set { playbackId = value; } }

        [DataMember]
        public int CueId { get { return cueId; } set { cueId = value; } }
    }
}
