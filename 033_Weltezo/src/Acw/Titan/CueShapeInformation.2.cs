/*
 * A serializable data contract that pairs a cue id with a shape id and carries a map from int keys
 * to lists of ints. ExtensionData keeps members that the contract does not know across a
 * serialization round trip.
 */
namespace Weltezo.Acw.Titan
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using Weltezo.Acw.Events;
    using Weltezo.General.Utilities;

    [DataContract]
    public class CueShapeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Starts as an empty dictionary so entries can be added without a null check, but the
        /// public setter can replace it with any value, including null.
        /// </summary>
        private Dictionary<int, List<int>> shapeFixturesControls = new Dictionary<int,List<int>>();
        private int cueId;
        private int shapeId;

        [DataMember]
        public int CueId
        {
            get { return cueId; }
            set { cueId = value; }
        }

        [DataMember]
        public int ShapeId
        {
            get { return shapeId; }
            set { shapeId = value; }
        }


        [DataMember]
        public Dictionary<int, List<int>> ShapeFixturesControls
        {
            get { return shapeFixturesControls; }
            set { shapeFixturesControls = value; }
        }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }

}
