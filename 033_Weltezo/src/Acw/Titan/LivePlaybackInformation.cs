/*
 * Reports the live state of a playback on an output stream as event data: its level and crossfade
 * and who set them, live and next cues, fade timing, and the active cues. Its Key is a tuple of Id
 * and Stream. The constructor builds it, and the Id and Stream setters rebuild it, so it stays in
 * step with both. GetKey lets other code build the same key from an id and stream without an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class LivePlaybackInformation : AcwEventData
    {
        public LivePlaybackInformation(int id, AcwOutputStream stream)
        {
            Id = id;
            Stream = stream;

            Key = this.BuildKey();
        }

        public override object BuildKey()
        {
            return GetKey(Id, Stream);
        }

        /// <summary>
        /// Tuple compares by value, so two keys made from the same id and stream are equal and hash
        /// alike even though they are separate objects.
        /// </summary>
        public static object GetKey(int id, AcwOutputStream stream)
        {
            return new Tuple<int, AcwOutputStream>(id, stream);
        }

        private int id;
        [DataMember()]
        public int Id
        {
            get { return id; }
            // Rebuilding here keeps Key matching Id. In the constructor this first runs while
            // Stream still holds its default, and the later rebuilds replace that key.
            set
            {
                id = value;

                Key = this.BuildKey();
            }
        }
        [DataMember()]
        public float Level { get; set; }

        private AcwClientId levelSetByClientId;
        [DataMember()]
        public AcwClientId LevelSetByClientId
        {
            get { return levelSetByClientId; }
            set
            {
                levelSetByClientId = value;
            }
        }

        [DataMember()]
        public AcwClientId ManualCrossfadeSetByClientId { get; set; }

        [DataMember()]
        public float ManualCrossfadeLevel { get; set; }

        private LivePlaybackStates state;
        [DataMember()]
        public LivePlaybackStates State
        {
            get { return state; }
            set { state = value; }
        }

        [DataMember()]
        public LiveCueState MultipleCuesLiveCueState { get; set; }

        [DataMember()]
        public bool PreviouslyCapturedForManualCrossfade { get; set; }

        private int liveCue;
        [DataMember()]
        public int LiveCue
        {
            get { return liveCue; }
            set { this.liveCue = value; }
        }

        private int nextCue;
        [DataMember()]
        public int NextCue
        {
            get { return nextCue; }
            set
            {
                this.nextCue = value;
            }
        }

        private float cueProgress;
        [DataMember()]
        public float CueProgress
        {
            get
            {
                return cueProgress;
            }
            set
            {
                this.cueProgress = value;
            }
        }

        TimeSpan fadeDuration;
        [DataMember()]
        public TimeSpan FadeDuration
        {
            get { return fadeDuration; }
            set
            {
                this.fadeDuration = value;
            }
        }

        private TimeSpan fadePosition;
        [DataMember()]
        public TimeSpan FadePosition
        {
            get
            {
                return fadePosition;
            }
            set
            {
                this.fadePosition = value;
            }
        }

        /// <summary>
        /// Null until assigned; no collection is created here.
        /// </summary>
        private IEnumerable<int> activeCues;
        [DataMember()]
        public IEnumerable<int> ActiveCues
        {
            get { return activeCues; }
            set { activeCues = value; }
        }

        /// <summary>
        /// Per-cue details for the active cues, each keyed by its own cue id; null until assigned.
        /// </summary>
        private List<LivePlayBackCueInformation> activeCuesInfo;
        [DataMember()]
        public List<LivePlayBackCueInformation> ActiveCuesInfo
        {
            get { return activeCuesInfo; }
            set
            {
                activeCuesInfo = value;
            }
        }

        /// <summary>
        /// Like Id, assigning Stream rebuilds Key, so the same playback on another stream gets a
        /// different key.
        /// </summary>
        [DataMember()]
        public AcwOutputStream Stream
        {
            get { return stream; }
            set
            {
                stream = value;

                Key = this.BuildKey();
            }
        }

        AcwOutputStream stream;
        [DataMember()]
        public AcwClientId LastLoadedBy { get; set; }
    }
}
