/*
 * Event data for firing the macro linked to a playback cue, keyed by a string built from the ids.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackCueMacroLinkEventData : AcwEventData
    {
        /// <summary>
        /// The key takes the form playbackId:cueId:macroId:tick, so repeated firings of the same
        /// link get distinct keys once Environment.TickCount has moved on.
        /// </summary>
        public PlaybackCueMacroLinkEventData(int playbackId, int cueId, string macroId)
            : base(string.Format("{0}:{1}:{2}:{3}", playbackId, cueId, macroId, Environment.TickCount), 0)
        {
            PlaybackId = playbackId;
            CueId = cueId;
            MacroId = macroId;
        }

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public string MacroId { get; set; }
    }
}
