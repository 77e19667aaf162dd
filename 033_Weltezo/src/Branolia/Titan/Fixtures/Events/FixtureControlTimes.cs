/*
 * Event payload that carries attribute times together with fixture, control, playback and cue ids.
 * The full constructor sets the base event Key to a FixtureControlEventKey built from the fixture
 * and control ids. The parameterless constructor leaves Key to the base.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureControlTimes : BranoliaEventData
    {
        private Int32 fixtureId;
        private Int32 controlId;
        /// <summary>
        /// This initializer runs only on construction with new. DataContractSerializer skips it, so
        /// after deserialization Times holds whatever the stream supplied.
        /// </summary>
        private AttributeTimes times = new AttributeTimes();
        private Int32 playbackId;
        private Int32 cueId;

        public FixtureControlTimes() : base()
        { }

        public FixtureControlTimes(
            Int32 fixtureId,
            Int32 controlId,
            AttributeTimes times,
            Int32 playbackId,
            Int32 cueId
            )
            : base()
        {
            // Key is built once from the constructor arguments. Setting FixtureId or ControlId
            // later does not update it.
            this.Key = new FixtureControlEventKey(fixtureId, controlId);
            this.FixtureId = fixtureId;
            this.ControlId = controlId;
            // The passed times object is stored as given and replaces the initial instance, even
            // when null.
            this.Times = times;
            this.PlaybackId = playbackId;
            this.CueId = cueId;
        }

        [DataMember]
        public Int32 FixtureId
        {
            get { return this.fixtureId; }
            set { this.fixtureId = value; }
        }

        [DataMember]
        public Int32 ControlId
        {
            get { return this.controlId; }
            set { this.controlId = value; }
        }

        [DataMember]
        public AttributeTimes Times
        {
            get { return this.times; }
            set { this.times = value; }
        }

        [DataMember]
        public Int32 PlaybackId
        {
            get { return this.playbackId; }
            set { this.playbackId = value; }
        }
        [DataMember]
        public Int32 CueId
        {
            get { return this.cueId; }
            set { this.cueId = value; }
        }
    }
}
