/*
 * Reports the live state of one cue within a playback, as event data keyed by the cue id. The
 * two-argument constructor sets the key once from CueId, and later changes to CueId do not update
 * it.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class LivePlayBackCueInformation : AcwEventData
    {
        /// <summary>
        /// Sets explicit defaults but never assigns Key, unlike the other constructor.
        /// </summary>
        public LivePlayBackCueInformation()
        {
            PlaybackId = 0;
            CueId = 0;
            State = LivePlaybackStates.Stopped;
            CueProgress = 0f;
            LinkProgress = 0f;
            LiveCueMoveInDarkDelayDuration = new TimeSpan(0);
            LiveCueMoveInDarkFadeDuration = new TimeSpan(0);
        }

        /// <summary>
        /// Leaves State, progress and durations at their type defaults.
        /// </summary>
        public LivePlayBackCueInformation(int playbackId, int cueId)
        {
            CueId = cueId;
            PlaybackId = playbackId;

            Key = this.BuildKey();
        }

        /// <summary>
        /// Uses only CueId: cue 12 gives "12" whatever the playback, so cues with the same id in
        /// different playbacks share a key.
        /// </summary>
        public override object BuildKey()
        {
            return CueId.ToString();
        }

        [DataMember()]
        public int PlaybackId { get; set; }

        [DataMember()]
        public int CueId { get; set; }

        [DataMember()]
        public LivePlaybackStates State { get; set; }

        [DataMember()]
        public double CueProgress { get; set; }

        [DataMember()]
        public TimeSpan FadeDuration { get; set; }

        [DataMember()]
        public TimeSpan FadePosition { get; set; }

        [DataMember()]
        public double LinkProgress { get; set; }

        [DataMember()]
        public TimeSpan LiveCueMoveInDarkFadeDuration { get; set; }

        [DataMember()]
        public TimeSpan LiveCueMoveInDarkDelayDuration { get; set; }
    }
}
