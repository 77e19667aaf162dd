using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Represents the different types of SetList track changes.
    /// </summary>
    public enum SetListTrackChangeType
    {
        /// <summary>
        /// Members take the implicit values 0, 1 and 2 in declaration order, so inserting or
        /// reordering members changes what existing numbers mean.
        /// </summary>
        Notes,
        Goto,
        MacroId
    }

    /// <summary>
    /// Represends the different update types of the SetList.
    /// </summary>
    public enum SetListUpdatePropertyType
    {
        Track,
        Objects
    }

    /// <summary>
    /// Class that holds information about a SetList update.
    /// </summary>
    public class SetListTrackUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other types here, this class carries no data contract attributes. Id is the
        /// track's id, not the set list's.
        /// </summary>
        public SetListTrackUpdatedEventArgs (int id, SetListTrackChangeType changeType, SetListUpdatePropertyType propertyType)
        {
            this.Id = id;
            this.ChangeType = changeType;
            this.PropertyType = propertyType;
        }

        /// <summary>
        /// The Track ID of the updated track.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Th type of change in the track.
        /// </summary>
        public SetListTrackChangeType ChangeType
        {
            get;
            set;
        }

        /// <summary>
        /// The type of update in the track.
        /// </summary>
        /// <remarks>Can be either 'track' or 'objects'.</remarks>
        public SetListUpdatePropertyType PropertyType
        {
            get;
            set;
        }
    }
}
