using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Integer members default to 0 and Parked to false when a payload omits them.
    /// </summary>
    [DataContractAttribute()]
    public class AcwTrackInformation : AcwTitanEntityInformation, IExtensibleDataObject
    {
        /// <summary>
        /// Notes and MacroIds are not created here. They stay null until assigned or deserialized,
        /// so check them before adding items.
        /// </summary>
        public AcwTrackInformation() : base()
        {
        }

        /// <summary>
        /// The Id of the corresponding SetList containing this track.
        /// </summary>
        [DataMemberAttribute()]
        public int SetListId { get; set; }

        /// <summary>
        /// The entity's global/unique Id.
        /// </summary>
        public int TrackId
        {
            // TrackId and TrackName are aliases for the inherited Id and Legend, not separate data
            // members.
            get => Id;
            set => Id = value;
        }

        /// <summary>
        /// The name of the track entity as displayed in the GUI.
        /// </summary>
        public string TrackName
        {
            get => Legend;
            set => Legend = value;
        }

        /// <summary>
        /// The optional Workspace Id that this track represents.
        /// </summary>
        [DataMemberAttribute()]
        public int WorkspaceId { get; set; }

        /// <summary>
        /// The Page in the SetList that this track is located on.
        /// </summary>
        [DataMemberAttribute()]
        public int Page { get; set; }

        /// <summary>
        /// The list of notes flagged on this track.
        /// </summary>
        [DataMemberAttribute()]
        public List<string> Notes { get; set; }

        /// <summary>
        /// The list of macro Ids held by this track.
        /// </summary>
        [DataMemberAttribute()]
        public List<int> MacroIds { get; set; }

        /// <summary>
        /// Determines whether or not this track is "parked".
        /// </summary>
        [DataMemberAttribute()]
        public bool Parked { get; set; }
    }
}
