/*
 * Event payload describing the live state of one cue on a playback: its ids, play state, cue and
 * link progress, fade timing and move-in-dark timings, all serialized as a data contract.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class LivePlayBackCueInformation : AcwEventData
    {
        public LivePlayBackCueInformation()
        {
            PlaybackId = 0;
            CueId = 0;
            State = LivePlaybackStates.Stopped;
            CueProgress = 0;
            LinkProgress = 0;
            LiveCueMoveInDarkDelayDuration = new TimeSpan();
            LiveCueMoveInDarkFadeDuration = new TimeSpan();
        }

        /// <summary>
        /// Sets the event Key to the cue id as a string, not the playback id. It leaves State,
        /// progress and timings unassigned, while the parameterless constructor sets those but
        /// never sets Key.
        /// </summary>
        public LivePlayBackCueInformation(int playbackId, int cueId)
        {
            this.Key = cueId.ToString();
            CueId = cueId;
            PlaybackId = playbackId;
        }

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public LivePlaybackStates State { get; set; }

        [DataMember]
        public double CueProgress { get; set; }

        [DataMember]
        public TimeSpan FadeDuration { get; set; }

        [DataMember]
        public TimeSpan FadePosition { get; set; }

        [DataMember]
        public double LinkProgress { get; set; }

        [DataMember]
        public TimeSpan LiveCueMoveInDarkFadeDuration { get; set; }

        [DataMember]
        public TimeSpan LiveCueMoveInDarkDelayDuration { get; set; }
    }
}
