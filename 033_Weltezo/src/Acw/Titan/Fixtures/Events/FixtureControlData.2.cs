using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Agents;
using Weltezo.Acw.Events;
using Weltezo.Acw.Events.Filters;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// Data for the FixtureEvents.FixtureControlChanged event.
    /// </summary>
    [DataContract]
    public class FixtureControlData : AcwEventData
    {
        private int fixtureId;
        private int controlId;
        private ControlValue[] levels;
        private AcwPlaybackIdPair playback = AcwPlaybackIdPair.Empty;

        /// <summary>
        ///     Default constructor for serialization.
        /// </summary>
        public FixtureControlData()
        {
            // Fills every slot so SetData and readers of Levels never meet a null entry on a
            // freshly built instance.
            this.levels = new ControlValue[3];

            for (int i = 0; i < 3; ++i)
            {
                this.levels[i] = new ControlValue();
            }

            // Starts as NotSet so an unfilled event does not look like one with a chosen tracking
            // mode.
            this.TrackingMode = AcwTrackingType.NotSet;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="fixtureId"></param>
        /// <param name="controlId"></param>
        /// <param name="levels"></param>
        /// <param name="playback"></param>
        /// <param name="trackingMode"></param>
        /// <param name="cueFadeDirection"></param>
        public FixtureControlData(int eventType, int fixtureId, int controlId, ControlValue[] levels, AcwPlaybackIdPair playback,
                AcwTrackingType trackingMode, AcwFadeDirection cueFadeDirection)
        {
            // Sized from the caller's array so Array.Copy in SetData fits exactly; a null levels
            // argument throws here.
            this.levels = new ControlValue[levels.Length];
            this.SetData(eventType, fixtureId, controlId, levels, playback, trackingMode, cueFadeDirection, 0);
        }

        /// <summary>
        /// Set the data.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="fixtureId"></param>
        /// <param name="controlId"></param>
        /// <param name="levels"></param>
        /// <param name="playback"></param>
        /// <param name="trackingMode"></param>
        /// <param name="cueFadeDirection"></param>
        /// <param name="priority"></param>
        public void SetData(int eventType, int fixtureId, int controlId, ControlValue[] levels, AcwPlaybackIdPair playback,
                AcwTrackingType trackingMode, AcwFadeDirection cueFadeDirection, int priority)
        {
            // Key pairs fixture and control, which FixtureEventFilter reads to match by fixture
            // id.
            Key = new FixtureControlEventKey(fixtureId, controlId);
            FixtureId = fixtureId;
            ControlId = controlId;
            // Copies element references only; if the incoming array is longer than this.levels,
            // Array.Copy throws.
            Array.Copy(levels, this.levels, levels.Length);
            // Value is taken from the live level's scaled value; when the live slot is null, Value
            // keeps whatever it held before.
            if( this.Levels[(int)AcwLevelIndex.Live] != null )
                Value = this.Levels[(int)AcwLevelIndex.Live].RangeValue.ScaledValue;
            Playback = playback;
            // Priority comes from the argument; the constructor always passes 0.
            PlaybackPriority = priority;
            EventType = eventType;
            TrackingMode = trackingMode;
            CueFadeDirection = cueFadeDirection;
        }

        /// <summary>
        /// Gets or sets the fixture id.
        /// </summary>
        [DataMember]
        public int FixtureId
        {
            get { return this.fixtureId; }
            set { this.fixtureId = value; }
        }

        /// <summary>
        /// Gets or sets the control id.
        /// </summary>
        [DataMember]
        public int ControlId
        {
            get { return this.controlId; }
            set { this.controlId = value; }
        }

        /// <summary>
        /// Gets or sets the control level.
        /// </summary>
        [DataMember]
        public ControlValue[] Levels
        {
            get { return this.levels; }
            set { this.levels = value; }
        }

        /// <summary>
        /// Gets or sets the current playback info.
        /// </summary>
        [DataMember]
        public AcwPlaybackIdPair Playback
        {
            get { return this.playback; }
            set { this.playback = value; }
        }

        /// <summary>
        /// Gets or sets the playback priority.
        /// </summary>
        [DataMember]
        public int PlaybackPriority { get; set; }

        /// <summary>
        /// Gets or sets the event type.
        /// </summary>
        [DataMember]
        public int EventType { get; set; }

        /// <summary>
        /// Gets or sets the tracking mode.
        /// </summary>
        [DataMember]
        public AcwTrackingType TrackingMode { get; set; }

        /// <summary>
        /// Gets or sets the cue fade direction.
        /// </summary>
        [DataMember]
        public AcwFadeDirection CueFadeDirection { get; set; }
    } // public class FixtureControlData : AcwEventData
} // namespace Weltezo.Acw.Titan.Fixtures.Events
