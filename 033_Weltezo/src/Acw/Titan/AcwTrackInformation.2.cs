using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;


namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Setlist track information
    /// </summary>
    [DataContract]
    public class AcwTrackInformation : AcwTitanEntityInformation, IExtensibleDataObject
    {
        #region Public Properties

        /// <value>
        /// The track's setlist id
        /// </value>
        [DataMember]
        public int SetListId { get; set; }

        /// <value>
        /// The track id
        /// </value>
        public int TrackId
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <value>
        /// The name for the track
        /// </value>
        public string TrackName
        {
            get { return Legend; }
            set { Legend = value; }
        }

        /// <value>
        /// The id for the track's workspace
        /// </value>
        [DataMember]
        public int WorkspaceId { get; set; }

        /// <value>
        /// The workspace page the track is recorded on
        /// </value>
        [DataMember]
        public int Page { get; set; }

        /// <value>
        /// Notes stored on the track
        /// </value>
        [DataMember]
        public List<string> Notes { get; set; }

        /// <value>
        /// The numbers of the macros to run on the track
        /// </value>
        [DataMember]
        public List<int> MacroIds { get; set; }

        /// <value>
        /// Whether the track is parked
        /// </value>
        [DataMember]
        public bool Parked { get; set; }
        #endregion
    }
}
