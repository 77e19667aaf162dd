/*
 * Defines the payload for a change to a whole shape, along with the key that identifies that
 * event. Each non-empty constructor builds a ShapeChangedEventKey from the shape id and change
 * type and stores it in the inherited Key. It then assigns the remaining values through the public
 * properties. Unlike the fixture key, this key holds no fixture, so all changes of one type to one
 * shape share a key.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using System.Runtime.Serialization;
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Events;
    using Weltezo.General.Utilities;

    /// <summary>
    /// Contains shape changed event type
    /// </summary>
    [DataContract]
    public sealed class ShapeChangedEventKey : IExtensibleDataObject
    {
        /// <summary>
        /// The hash is stored and serialized with the other fields, so a deserialized key returns
        /// it as received.
        /// </summary>
        [DataMember]
        private readonly int hashcode;
        [DataMember]
        private readonly int shapeId;
        [DataMember]
        private readonly AcwShapeChangeType changeType;

        public ShapeChangedEventKey(int shapeId, AcwShapeChangeType changeType)
        {
            this.shapeId = shapeId;
            this.changeType = changeType;
            // Example: shapeId 7 and a change type with value 1 give 7 ^ (1 << 16) = 65543. Equal
            // keys hash alike, because the value uses only the fields that Equals compares.
            this.hashcode = shapeId ^ (((int)changeType) << 16);
                
        }

        public int ShapeId
        {
            get { return this.shapeId; }
        }

        public AcwShapeChangeType ChangeType
        {
            get { return this.changeType; }
        }

        /// <summary>
        /// Equality requires both the shape id and the change type to match. Any other object is
        /// passed to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ShapeChangedEventKey)
            {
                ShapeChangedEventKey key = (ShapeChangedEventKey)obj;
                return (key.ShapeId == this.shapeId) && (key.ChangeType == this.changeType);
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
    public class ShapeChangedData: AcwEventData
    {

        private int shapeId;
        private AcwShapeChangeType changeType = AcwShapeChangeType.NoChange;
        /// <summary>
        /// Stays an empty pair until a constructor or the setter supplies programmer ids.
        /// </summary>
        private AcwProgrammerIdPair programmerIds = AcwProgrammerIdPair.Empty;
        private AcwBeatCount beatsPerCycle=AcwBeatCount.OneToOne;
        /// <summary>
        /// Both collections start null and no constructor sets them, so readers must allow for null
        /// until the setters are used.
        /// </summary>
        private IEnumerable<int> groups ;
        private IEnumerable<int> nonGroupFixtures ;


        /// <summary>
        /// Used by the serializer and by callers that set properties one by one; it leaves Key
        /// unassigned.
        /// </summary>
        public ShapeChangedData() { }

        /// <summary>
        /// Sets the playback type but not PropertyId, which keeps its default.
        /// </summary>
        public ShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType)        {
            // The key is fixed at this point. Later calls to the ShapeId or ChangeType setters do
            // not refresh it.
            this.Key = new ShapeChangedEventKey(shapeId, changeType);
            this.ShapeId = shapeId;
            this.ChangeType = changeType;
            this.ProgrammerIds = programmerIds;
            this.PlaybackType = playbackType;
        }

        /// <summary>
        /// Sets PropertyId but not PlaybackType, which keeps its default.
        /// </summary>
        public ShapeChangedData(AcwShapeChangeType changeType, 
                                int shapeId, 
                                AcwProgrammerIdPair programmerIds,
                                ShapeProperties propertyId)        
        {
            this.Key = new ShapeChangedEventKey(shapeId, changeType);
            this.ShapeId = shapeId;
            this.ChangeType = changeType;
            this.ProgrammerIds = programmerIds;
            this.PropertyId = propertyId;
        }

        /// <summary>
        /// The full form, where beatsPerCycle replaces the OneToOne default and all motion values
        /// and the programmer tag are taken as given.
        /// </summary>
        public ShapeChangedData(AcwShapeChangeType changeType,
                                int shapeId,
                                AcwProgrammerIdPair programmerIds,
                                ShapeProperties propertyId,
                                float size,
                                float speed,
                                float phase,
                                float phaseOffset,
                                AcwShapeTaggedProperty propertiesInProgrammer,
                                bool reversed,
                                AcwBeatCount beatsPerCycle,
                                AcwPlaybackType playbackType)
        {
            this.Key = new ShapeChangedEventKey(shapeId, changeType);
            this.ShapeId = shapeId;
            this.ChangeType = changeType;
            this.ProgrammerIds = programmerIds;
            this.PropertyId = propertyId;
            this.Size = size;
            this.Speed = speed;
            this.Phase = phase;
            this.PhaseOffset = phaseOffset;
            this.PropertiesInProgrammer = propertiesInProgrammer;
            this.Reversed = reversed;
            this.BeatsPerCycle = beatsPerCycle;
            this.PlaybackType = playbackType;
        }

        [DataMember]
        public int ShapeId
        {
            get { return this.shapeId; }
            set { this.shapeId = value; }
        }

        [DataMember]
        public AcwShapeChangeType ChangeType
        {
            get { return this.changeType; }
            set { this.changeType = value; }
        }

        [DataMember]
        public AcwProgrammerIdPair ProgrammerIds
        {
            get { return this.programmerIds; }
            set { this.programmerIds = value; }
        }

        /// <summary>
        /// These auto-properties hold their type's default unless a constructor or the caller sets
        /// them.
        /// </summary>
        [DataMember]
        public ShapeProperties PropertyId { get; set; }
        [DataMember]
        public float Size { get; set; }
        [DataMember]
        public float Speed { get; set; }
        [DataMember]
        public float Phase { get; set; }
        [DataMember]
        public float PhaseOffset { get; set; }
        [DataMember]
        public AcwShapeTaggedProperty PropertiesInProgrammer { get; set; }
        [DataMember]
        public bool Reversed { get; set; }
        [DataMember]
        public AcwPlaybackType PlaybackType { get; set; }

        [DataMember]
        public AcwBeatCount BeatsPerCycle
        {
            get { return this.beatsPerCycle; }
            set { this.beatsPerCycle = value; }
        }

        [DataMember]
        public IEnumerable<int> Groups
        {
            get { return this.groups; }
            set { this.groups = value; }
        }

        [DataMember]
        public IEnumerable<int> NonGroupFixtures
        {
            get { return this.nonGroupFixtures; }
            set { this.nonGroupFixtures = value; }
        }


    }
}
