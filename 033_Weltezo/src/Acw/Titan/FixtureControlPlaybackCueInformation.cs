/*
 * Carries the fixture, control, playback, cue and palette ids for one entry, plus a list of cue
 * ids, as a serializable data contract. The copy constructor duplicates these from another
 * instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class FixtureControlPlaybackCueInformation : IExtensibleDataObject
    {
        public FixtureControlPlaybackCueInformation()
        {}

        /// <summary>
        /// The list is not copied: both instances hold the same CueListCueIds object, so edits
        /// through either show in both. A null source throws.
        /// </summary>
        public FixtureControlPlaybackCueInformation(FixtureControlPlaybackCueInformation source)
        {
            this.FixtureId = source.FixtureId;
            this.ControlId = source.ControlId;
            this.PlaybackId = source.PlaybackId;
            this.CueId = source.CueId;
            this.PaletteId = source.PaletteId;
            this.CueListCueIds = source.CueListCueIds;
        }

        #region Data members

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

        /// <summary>
        /// Null unless assigned; neither constructor creates a list of its own.
        /// </summary>
        [DataMember]
        public List<int> CueListCueIds { get; set; }

        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
