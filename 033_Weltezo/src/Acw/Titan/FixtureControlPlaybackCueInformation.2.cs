/*
 * Serializable record tying a fixture and control to a playback, cue and palette, plus a list of
 * cue ids, with a copy constructor for duplicating one record.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureControlPlaybackCueInformation : IExtensibleDataObject
    {
        public FixtureControlPlaybackCueInformation() { }

        /// <summary>
        /// Copies every id field by value, but CueListCueIds is copied as a reference, so both
        /// instances share one list and a null source list stays null.
        /// </summary>
        public FixtureControlPlaybackCueInformation(FixtureControlPlaybackCueInformation source)
        {
            FixtureId = source.FixtureId;
            ControlId = source.ControlId;
            PlaybackId = source.PlaybackId;
            CueId = source.CueId;
            PaletteId = source.PaletteId;
            CueListCueIds = source.CueListCueIds;
        }

        [DataMember]
        public int FixtureId { get; set; }
        
        [DataMember]
        public int ControlId { get; set; }
        
        [DataMember]
        public int PlaybackId { get; set; }
        
        [DataMember]
        public int CueId { get; set; }
        
        [DataMember]
        public int PaletteId { get; set; }
        
        [DataMember]
        public List<int> CueListCueIds { get; set; }
        
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
