using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes.Events
{
	/// <summary>
	/// An object representing the data within a Shape changed event
	/// </summary>
	[DataContract]
	public class ShapeFixtureData : AcwEventData
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public ShapeFixtureData() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="fixture"></param>
		public ShapeFixtureData(AcwShapeFixtureChangeType changeType, int shapeId, AcwFixtureLocation fixture)
		{
			this.changeType = changeType;
			this.shapeId = shapeId;
			this.fixture = fixture;
			// Built after the fields so the key reads the values just assigned.
			Key = BuildKey();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="fixture"></param>
		/// <param title="speed"></param>
		/// <param title="size"></param>
		/// <param title="fixturePhase"></param>
		/// <param title="phaseOffset"></param>
		/// <param title="reversed"></param>
		/// <param title="propertiesInProgrammer"></param>
		/// <param title="off"></param>
		public ShapeFixtureData(AcwShapeFixtureChangeType changeType, int shapeId, AcwFixtureLocation fixture, float speed, float size, float fixturePhase, float phaseOffset,
			bool reversed, AcwShapeTaggedProperty propertiesInProgrammer, bool off)
		{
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
			// Built last for the same reason. Moving it above the assignments would key on default
			// values.
			Key = BuildKey();
		}

		/// <summary>
		/// Builds the key that is used to filter duplicate events being processed
		/// </summary>
		/// <returns>An object that implements the GetHashCode and Equals methods.</returns>
		public override Object BuildKey()
		{
			// The key covers shape, fixture id and change type only. Speed, size, phase, offset,
			// Reversed, PropertiesInProgrammer and Off do not tell events apart. Fixture must be
			// set when this runs, since its Id is read.
			return new ShapeFixtureChangedEventKey(ShapeId, Fixture.Id, ChangeType);
		}

		/// <summary>
		/// Key is built in the constructors, so later changes to ChangeType, ShapeId or Fixture do
		/// not update it. Field initializers here do not run on deserialization.
		/// </summary>
		private AcwShapeFixtureChangeType changeType = AcwShapeFixtureChangeType.NoChange;
		/// <summary>
		/// Gets or sets the changeType
		/// </summary>
		[DataMember]
		public AcwShapeFixtureChangeType ChangeType { get { return changeType; } set { changeType = value; } }

		private int shapeId;
		/// <summary>
		/// Gets or sets the shapeId
		/// </summary>
		[DataMember]
		public int ShapeId { get { return shapeId; } set { shapeId = value; } }

		/// <summary>
		/// Defaults to a location built from 0, whose Id BuildKey reads.
		/// </summary>
		private AcwFixtureLocation fixture = new AcwFixtureLocation(0);
		/// <summary>
		/// Gets or sets the Fixture
		/// </summary>
		[DataMember]
		public AcwFixtureLocation Fixture { get { return fixture; } set { fixture = value; } }

		private float speed;
		/// <summary>
		/// Gets or sets the speed
		/// </summary>
		[DataMember]
		public float Speed { get { return speed; } set { speed = value; } }

		private float size;
		/// <summary>
		/// Gets or sets the size
		/// </summary>
		[DataMember]
		public float Size { get { return size; } set { size = value; } }

		private float fixturePhase;
		/// <summary>
		/// Gets or sets the FixturePhase
		/// </summary>
		[DataMember]
		public float FixturePhase { get { return fixturePhase; } set { fixturePhase = value; } }

		private float phaseOffset;
		/// <summary>
		/// Gets or sets the PhaseOffset
		/// </summary>
		[DataMember]
		public float PhaseOffset { get { return phaseOffset; } set { phaseOffset = value; } }

		private bool reversed;
		/// <summary>
		/// Gets or sets the Reversed
		/// </summary>
		[DataMember]
		public bool Reversed { get { return reversed; } set { reversed = value; } }

		private AcwShapeTaggedProperty propertiesInProgrammer;
		/// <summary>
		/// Gets or sets the PropertiesInProgrammer
		/// </summary>
		[DataMember]
		public AcwShapeTaggedProperty PropertiesInProgrammer { get { return propertiesInProgrammer; } set { propertiesInProgrammer = value; } }

		private bool off;
		/// <summary>
		/// Gets or sets the Off
		/// </summary>
		[DataMember]
		public bool Off { get { return off; } set { off = value; } }
	}
}
