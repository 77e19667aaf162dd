/*
 * Data contract tying a cue id to a shape id, its shape type and tracking mode, and a map from int
 * keys to lists of control ids; a new instance starts with both ids zero and an empty map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContractAttribute()]
    public class CueShapeInformation : IExtensibleDataObject
    {
        public CueShapeInformation ()
        {
        }

        [DataMemberAttribute()]
        public int CueId
        {
            get => this.cueId;
            set => this.cueId = value;
        }

        private int cueId = 0;

        [DataMemberAttribute()]
        public int ShapeId
        {
            get => this.shapeId;
            set => this.shapeId = value;
        }

        private int shapeId = 0;

        [DataMemberAttribute()]
        public AcwShapeType ShapeType { get; set; }

        [DataMemberAttribute()]
        public AcwCueShapeTracking TrackingType { get; set; }

        /// <summary>
        /// Key: ShapeType, Value: List of Control IDs of that Shape Type.
        /// </summary>
        /// <remarks>It may be possible for this list to be empty.</remarks>
        [DataMemberAttribute()]
        public Dictionary<int, List<int>> ShapeFixturesControls
        {
            get => this.shapeFixturesControls;
            set => this.shapeFixturesControls = value;
        }

        /// <summary>
        /// Only instances built with new start with this empty map; the setter and deserialization
        /// replace it outright with whatever value they are given.
        /// </summary>
        private Dictionary<int, List<int>> shapeFixturesControls = new Dictionary<int, List<int>>();
        #region IExtensibleDataObject

        /// <summary>
        /// Holds unmatched members of incoming data so they round-trip on reserialization.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
