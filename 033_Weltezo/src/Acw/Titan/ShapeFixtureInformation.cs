/*
 * Serializable per-fixture snapshot of a shape's settings, filled either property by property or
 * from a ShapeFixtureData through Copy, which the second constructor calls.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class ShapeFixtureInformation : IExtensibleDataObject
    {
        private int shapeId;
        private int fixtureId;
        private float size;
        private float speed;
        private int spread;
        private float phase;
        private float phaseOffset;
        private int fixtureOrderNumber;
        private bool reversed;
        private AcwShapeTaggedProperty propertiesInProgrammer;
        private bool off;
        private ExtensionDataObject extensionDataField;

        /// <summary>
        /// Leaves every value at its default, for callers that set the properties directly.
        /// </summary>
        public ShapeFixtureInformation()
        {
        }

        public ShapeFixtureInformation( ShapeFixtureData data )
        {
            Copy( data );
        }

        /// <summary>
        /// Overwrites the fields from data, but Spread is not taken from it and keeps its current
        /// value (zero on a new object). data.Fixture is read several times, so it must be set.
        /// </summary>
        public void Copy( ShapeFixtureData data )
        {
            shapeId = data.ShapeId;
            fixtureId = data.Fixture.Id;
            size = data.Size;
            speed = data.Speed;
            phase = data.FixturePhase;
            phaseOffset = data.PhaseOffset;
            reversed = data.Reversed;
            propertiesInProgrammer = data.PropertiesInProgrammer;
            GroupId = data.Fixture.GroupId;
            off = data.Off;
            // A negative X position leaves FixtureOrderNumber unchanged. Otherwise the int cast
            // drops any fractional part.
            if( data.Fixture.XPosition >= 0 )
            {
                FixtureOrderNumber = ( int )data.Fixture.XPosition;
            }
        }

        [DataMember]
        public int ShapeId
        {
            get { return shapeId; }
            set { shapeId = value; }
        }

        [DataMember]
        public int FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; }
        }

        [DataMember]
        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        [DataMember]
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        [DataMember]
        public int Spread
        {
            get { return spread; }
            set { spread = value; }
        }

        [DataMember]
        public float Phase
        {
            get { return phase; }
            set { phase = value; }
        }

        [DataMember]
        public float PhaseOffset
        {
            get { return phaseOffset; }
            set { phaseOffset = value; }
        }

        [DataMember]
        public int FixtureOrderNumber
        {
            get { return fixtureOrderNumber; }
            set { fixtureOrderNumber = value; }
        }

        [DataMember]
        public bool Reversed
        {
            get { return reversed; }
            set { reversed = value; }
        }

        [DataMember]
        public AcwShapeTaggedProperty PropertiesInProgrammer
        {
            get { return propertiesInProgrammer; }
            set { propertiesInProgrammer = value; }
        }

        [DataMember]
        public bool Off
        {
            get { return off; }
            set { off = value; }
        }

        /// <summary>
        /// Not a data member, so the group id set by Copy is not carried through data-contract
        /// serialization.
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Holds members unknown to this contract so they survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
    }
}
