/*
 * Describes a macro linked to a playback cue, as passed with the FirePlaybackCueMacros event, plus
 * a master-client flag.
 */
using System;
using System.Runtime.Serialization;

using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackCueMacroLinkEventData : AcwEventData
    {

        public PlaybackCueMacroLinkEventData(int playbackId, int cueId, string macroId, bool masterClient)
        {
            PlaybackId = playbackId;
            CueId = cueId;
            MacroId = macroId;
            MasterClient = masterClient;
            this.Key = this.BuildKey();
        }

        public override object BuildKey()
        {
            // Environment.TickCount is part of the key, so two events for the same playback, cue
            // and macro built at different ticks get different keys and are kept apart.
            return new Tuple<int, int, string, int>(PlaybackId, CueId, MacroId, Environment.TickCount);
        }

        [DataMember]
        public bool MasterClient { get; set; }
        [DataMember]
        public int PlaybackId { get; set; }
        [DataMember]
        public int CueId { get; set; }
        [DataMember]
        public string MacroId { get; set; }

    }
}
