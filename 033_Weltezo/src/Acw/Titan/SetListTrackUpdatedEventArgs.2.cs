using System;

namespace Weltezo.Acw.Titan
{
    public class SetListTrackUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetListTrackUpdatedEventArgs"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="changeType">Type of the change.</param>
        /// <param name="propertyType">Type of the property.</param>
        public SetListTrackUpdatedEventArgs(int id, SetListTrackChangeType changeType, SetListUpdatePropertyType propertyType)
        {
            Id = id;
            ChangeType = changeType;
            PropertyType = propertyType;
        }

        /// <value>
        /// The id for the track whose info was changed
        /// </value>
        public int Id { get; set; }

        /// <value>
        /// The type of change for the track
        /// </value>
        public SetListTrackChangeType ChangeType { get; set; }

        /// <value>
        /// The property type of change for the track
        /// </value>
        public SetListUpdatePropertyType PropertyType { get; set; }
    }
}
