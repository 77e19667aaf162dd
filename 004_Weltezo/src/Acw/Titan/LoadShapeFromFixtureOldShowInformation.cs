using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Place holder for a shape data as taken pre-existing shapes from show files
    /// </summary>
    [DataContract()]
    public class LoadShapeFromFixtureOldShowInformation
    {
        /// <summary>
        /// Values as read from older show files; nothing here checks their range.
        /// </summary>
        [DataMember()]
        public float Size { get; set; }

        [DataMember()]
        public float Speed { get; set; }

        [DataMember()]
        public float Phase { get; set; }

        [DataMember()]
        public float PhaseOffset { get; set; }

        /// <summary>
        /// Nullable so a file with no reversed setting can be told apart from one that says false.
        /// </summary>
        [DataMember()]
        public bool? Reversed { get; set; }

        [DataMember()]
        public AcwShapeType ShapeType { get; set; }
    }
}
