/*
 * Defines the event payload for a change to one fixture inside a shape, along with the key that
 * identifies such an event. Each constructor that takes a shape, fixture and change type builds a
 * ShapeFixtureChangedEventKey from them and stores it in the inherited Key. Two payloads for the
 * same shape, fixture and change type therefore carry equal keys. Both types are data contracts,
 * so only their marked members go through the serializer.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using System.Runtime.Serialization;
    using System;
    using Weltezo.Acw.Events;
    using Weltezo.General.Utilities;

    /// <summary>
    /// Contains fixture changed event type
    /// </summary>
    [DataContract]
    public sealed class ShapeFixtureChangedEventKey : IExtensibleDataObject
    {
        /// <summary>
        /// The hash is computed once in the constructor and serialized with the other fields, so a
        /// deserialized key returns the stored value instead of recomputing it.
        /// </summary>
        [DataMember]
        private readonly int hashcode;
        [DataMember]
        private readonly int shapeId;
        [DataMember]
        private readonly int fixtureId;
        [DataMember]
        private readonly AcwShapeFixtureChangeType changeType;

        public ShapeFixtureChangedEventKey(int shapeId, int fixtureId, AcwShapeFixtureChangeType changeType)
        {
            this.shapeId = shapeId;
            this.fixtureId = fixtureId;
            this.changeType = changeType;
            // Example: shapeId 5, fixtureId 3 and a change type with value 2 give 5 ^ (6 << 16) =
            // 393221. Keys that Equals treats as equal always hash alike, because the value
            // depends only on the fields it compares.
            this.hashcode = shapeId ^ (((int)changeType * fixtureId) << 16);
        }

        public int ShapeId
        {
            get { return this.shapeId; }
        }

        public int FixtureId
        {
            get { return this.fixtureId; }
        }

        public AcwShapeFixtureChangeType ChangeType
        {
            get { return this.changeType; }
        }

        /// <summary>
        /// Two keys are equal when shape id, fixture id and change type all match. Any other object
        /// is passed to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ShapeFixtureChangedEventKey)
            {
                ShapeFixtureChangedEventKey key = (ShapeFixtureChangedEventKey)obj;
                return key.ShapeId == this.shapeId && key.FixtureId == this.fixtureId && (key.ChangeType == this.changeType);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return hashcode;
        }
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }

    [DataContract]
    public class ShapeFixtureData: AcwEventData
    {

        private int shapeId;
        /// <summary>
        /// Stays NoChange until a constructor or the setter supplies a real change type.
        /// </summary>
        private AcwShapeFixtureChangeType changeType = AcwShapeFixtureChangeType.NoChange;
        private FixtureLocation fixture = new FixtureLocation(0);
        private float speed;
        private float size;
        private float fixturePhase;
        private float phaseOffset;
        private bool reversed;
        private AcwShapeTaggedProperty propertiesInProgrammer;
        private bool off;
        private AcwPlaybackType playbackType = AcwPlaybackType.PlaybackTypeCue;

        /// <summary>
        /// Leaves Key unassigned and the fields at their initial values, so the serializer or the
        /// caller must fill the properties afterwards.
        /// </summary>
        public ShapeFixtureData() { }


        public ShapeFixtureData(AcwShapeFixtureChangeType changeType, int shapeId, FixtureLocation fixture)
        {
            // The key is built only once, from these arguments. Later calls to the ShapeId,
            // Fixture or ChangeType setters do not update it.
            this.Key = new ShapeFixtureChangedEventKey(shapeId,fixture.Id,changeType);
            this.changeType = changeType;
            this.shapeId = shapeId;
            this.fixture = fixture;
        }

        /// <summary>
        /// Works like the three-argument constructor, and also takes the motion values, the
        /// programmer tag, the off flag and the playback type.
        /// </summary>
        public ShapeFixtureData(AcwShapeFixtureChangeType changeType,
        int shapeId,
        FixtureLocation fixture,
        float speed,
        float size,
        float fixturePhase,
        float phaseOffset,
        bool reversed,
        AcwShapeTaggedProperty propertiesInProgrammer,
        bool off,
        AcwPlaybackType playbackType)
        {
            this.Key = new ShapeFixtureChangedEventKey(shapeId, fixture.Id, changeType);

            this.changeType = changeType;
            this.shapeId = shapeId;
            this.fixture = fixture;
            this.speed = speed;
            this.size = size;
            this.fixturePhase = fixturePhase;
            this.phaseOffset = phaseOffset;
            this.reversed = reversed;
            this.propertiesInProgrammer = propertiesInProgrammer;
            this.off = off;
            this.playbackType = playbackType;
        }

        [DataMember]
        public AcwShapeFixtureChangeType ChangeType
        {
            get { return this.changeType; }
            set { this.changeType = value; }
        }

        [DataMember]
        public int ShapeId
        {
            get { return this.shapeId; }
            set { this.shapeId = value; }
        }

        [DataMember]
        public FixtureLocation Fixture
        {
            get { return this.fixture; }
            set { this.fixture = value; }
        }

        [DataMember]
        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        [DataMember]
        public float Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        [DataMember]
        public float FixturePhase
        {
            get { return this.fixturePhase; }
            set { this.fixturePhase = value; }
        }

        [DataMember]
        public float PhaseOffset
        {
            get { return this.phaseOffset; }
            set { this.phaseOffset = value; }
        }

        [DataMember]
        public bool Reversed
        {
            get { return this.reversed; }
            set { this.reversed = value; }
        }

        [DataMember]
        public AcwShapeTaggedProperty PropertiesInProgrammer
        {
            get { return this.propertiesInProgrammer; }
            set { this.propertiesInProgrammer = value; }
        }

        [DataMember]
        public bool Off
        {
            get { return this.off; }
            set { this.off = value; }
        }

        /// <summary>
        /// Keeps PlaybackTypeCue when built by the parameterless or the three-argument constructor,
        /// since neither of them sets it.
        /// </summary>
        [DataMember]
        public AcwPlaybackType PlaybackType
        {
            get { return this.playbackType; }
            set { this.playbackType = value; }
        }
    }
}
