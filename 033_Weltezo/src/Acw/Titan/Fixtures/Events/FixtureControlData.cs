/*
 * Event data for one control on one fixture: its levels, the playback that set them, playback
 * priority, event type, tracking mode and fade direction. The full constructor and SetData fill
 * every field and then rebuild Key from the fixture and control ids, so SetData can reuse one
 * instance for a new update. Value mirrors the scaled value of the first level.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureControlData : AcwEventData
    {
        private int fixtureId;
        private int controlId;
        private ControlValue[] levels;
        private AcwPlaybackIdPair playback = AcwPlaybackIdPair.Empty;

        public FixtureControlData()
        {
            // Fills three ControlValue objects, so a default-constructed packet has no null level
            // entries.
            levels = new ControlValue[3];
            for ( int i = 0; i < 3; i++ ) {
                levels[i] = new ControlValue();
            }
            TrackingMode = AcwTrackingType.NotSet;
        }
        /// <summary>
        /// Constructor to create an FixtureControlData.
        /// </summary>
        public FixtureControlData( int eventType, int fixtureId, int controlId, ControlValue[] levels, AcwPlaybackIdPair playback, AcwTrackingType trackingMode, AcwFadeDirection cueFadeDirection)
        {
            // The array is sized to the incoming levels; SetData copies into it, so any later
            // levels array must be no longer than this.
            this.levels = new ControlValue[levels.Length];
            // The constructor always passes priority 0; only direct SetData callers supply their
            // own priority.
            SetData( eventType, fixtureId, controlId, levels, playback, trackingMode, cueFadeDirection, 0 );
        }

        public void SetData( int eventType, int fixtureId, int controlId, ControlValue[] levels, AcwPlaybackIdPair playback, AcwTrackingType trackingMode, AcwFadeDirection cueFadeDirection, int priority )
        {

            FixtureId = fixtureId;
            ControlId = controlId;
            // Copies element references into the existing array, so the caller's ControlValue
            // objects are shared. Input longer than the array makes Array.Copy throw
            // ArgumentException.
            Array.Copy( levels, this.levels, levels.Length );
            // Value changes only when the first level is non-null; otherwise the earlier Value is
            // kept.
            if ( Levels[0] != null ) {
                Value = Levels[0].RangeValue.ScaledValue;
            }
            Playback = playback;
            PlaybackPriority = priority;
            EventType = eventType;
            TrackingMode = trackingMode;
            CueFadeDirection = cueFadeDirection;
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return new FixtureControlEventKey( this.fixtureId, this.controlId );
        }

        [DataMember]
        public int FixtureId { get { return fixtureId; } set { fixtureId = value; } }

        [DataMember]
        public int ControlId { get { return controlId; } set { controlId = value; } }

        [DataMember]
        public ControlValue[] Levels { get { return this.levels; } set { this.levels = value; } }

        [DataMember]
        public AcwPlaybackIdPair Playback { get { return playback; } set { playback = value; } }

        [DataMember]
        public int PlaybackPriority { get; set; }

        /// <summary>
        /// Event Type.  eg ADD, Live, Programmer, Delta, Mixer Scene
        /// </summary>
        [DataMember]
        public int EventType { get; set; }

        [DataMember]
        public AcwTrackingType TrackingMode { get; set; }

        [DataMember]
        public AcwFadeDirection CueFadeDirection { get; set; }
    }
}
