using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes.Events
{
	/// <summary>
	/// An object representing the data within a Shape changed event
	/// </summary>
	[DataContract]
	public class ShapeChangedData : AcwEventData
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public ShapeChangedData() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="programmerIds">The programmer this change affects</param>
		/// <param title="playbackType">The playback this change affects</param>
		public ShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType)
		{
			// This is the same key BuildKey returns. The overload leaves PropertyId at its
			// default.
			Key = new ShapeChangedEventKey(shapeId, changeType);
			ShapeId = shapeId;
			ChangeType = changeType;
			ProgrammerIds = programmerIds;
			PlaybackType = playbackType;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="programmerIds">The programmer this change affects</param>
		/// <param title="propertyId"></param>
		public ShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwProgrammerIdPair programmerIds, ShapeProperties propertyId)
		{
			// PlaybackType is left at its default by this overload.
			Key = new ShapeChangedEventKey(shapeId, changeType);
			ShapeId = shapeId;
			ChangeType = changeType;
			ProgrammerIds = programmerIds;
			PropertyId = propertyId;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="programmerIds"></param>
		/// <param title="propertyId"></param>
		/// <param title="size"></param>
		/// <param title="speed"></param>
		/// <param title="phase"></param>
		/// <param title="phaseOffset"></param>
		/// <param title="cycles"></param>
		/// <param title="propertiesInProgrammer"></param>
		/// <param title="reversed"></param>
		/// <param title="beatsPerCycle"></param>
		/// <param title="playbackType"></param>
		public ShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwProgrammerIdPair programmerIds, ShapeProperties propertyId,
			float size, float speed, float phase, float phaseOffset,
			double cycles, AcwShapeTaggedProperty propertiesInProgrammer, bool reversed,
			AcwBeatCount beatsPerCycle, AcwPlaybackType playbackType)
		{
			ShapeId = shapeId;
			ChangeType = changeType;
			ProgrammerIds = programmerIds;
			PropertyId = propertyId;
			Size = size;
			Speed = speed;
			Phase = phase;
			PhaseOffset = phaseOffset;
			Cycles = cycles;
			PropertiesInProgrammer = propertiesInProgrammer;
			Reversed = reversed;
			BeatsPerCycle = beatsPerCycle;
			PlaybackType = playbackType;
			// Built last, after every field it reads is set. Moving it earlier would key on
			// default values.
			Key = BuildKey();
		}

		/// <summary>
		/// Builds the key that is used to filter duplicate events being processed
		/// </summary>
		/// <returns>An object that implements the GetHashCode and Equals methods.</returns>
		public override Object BuildKey()
		{
			// Only shape id and change type make up the key. Changes that differ in programmer,
			// property, playback type, size or any other value count as duplicates of one another.
			return new ShapeChangedEventKey(shapeId, changeType);
		}

		/// <summary>
		/// Key is built in the constructors, so setting ShapeId or ChangeType afterwards leaves it
		/// unchanged.
		/// </summary>
		private int shapeId;
		/// <summary>
		/// Gets or sets the shapeId
		/// </summary>
		[DataMember]
		public int ShapeId { get { return shapeId; } set { shapeId = value; } }

		/// <summary>
		/// This field initializer, like those for programmerIds and beatsPerCycle, does not run on
		/// deserialization. A message lacking the member leaves the type's default instead.
		/// </summary>
		private AcwShapeChangeType changeType = AcwShapeChangeType.NoChange;
		/// <summary>
		/// Gets or sets the changeType
		/// </summary>
		[DataMember]
		public AcwShapeChangeType ChangeType { get { return changeType; } set { changeType = value; } }

		private AcwProgrammerIdPair programmerIds = AcwProgrammerIdPair.Empty;
		/// <summary>
		/// Gets or sets the programmer ids.
		/// </summary>
		[DataMember]
		public AcwProgrammerIdPair ProgrammerIds { get { return programmerIds; } set { programmerIds = value; } }

		/// <summary>
		/// Gets or sets the propertyId
		/// </summary>
		[DataMember]
		public ShapeProperties PropertyId { get; set; }

		/// <summary>
		/// Gets or sets the size
		/// </summary>
		[DataMember]
		public float Size { get; set; }

		/// <summary>
		/// Gets or sets the speed
		/// </summary>
		[DataMember]
		public float Speed { get; set; }

		/// <summary>
		/// Gets or sets the phase
		/// </summary>
		[DataMember]
		public float Phase { get; set; }

		/// <summary>
		/// Gets or sets the phaseOffset
		/// </summary>
		[DataMember]
		public float PhaseOffset { get; set; }

		/// <summary>
		/// Gets or sets the cycles
		/// </summary>
		[DataMember]
		public double Cycles { get; set; }

		/// <summary>
		/// Gets or sets the PropertiesInProgrammer
		/// </summary>
		[DataMember]
		public AcwShapeTaggedProperty PropertiesInProgrammer { get; set; }

		/// <summary>
		/// Gets or sets the Reversed
		/// </summary>
		[DataMember]
		public bool Reversed { get; set; }

		/// <summary>
		/// Gets or sets the playback type for this change
		/// </summary>
		[DataMember]
		public AcwPlaybackType PlaybackType { get;set;}

		private AcwBeatCount beatsPerCycle = AcwBeatCount.OneToOne;
		/// <summary>
		/// Gets or sets the Beats Per Cycle
		/// </summary>
		[DataMember]
		public AcwBeatCount BeatsPerCycle 
		{ 
			get { return beatsPerCycle; } 
			set { beatsPerCycle = value; } 
		}

		/// <summary>
		/// No constructor sets Groups or NonGroupFixtures, so both stay null unless assigned.
		/// </summary>
		private IEnumerable<int> groups;
		/// <summary>
		/// Gets or sets the groups that need updated.
		/// </summary>
		[DataMember]
		public IEnumerable<int> Groups
		{
			get { return groups; }
			set { groups = value; }
		}

		private IEnumerable<int> nonGroupFixtures;
		/// <summary>
		/// Gets or sets the fixtures that need updated that aren't already part of a group.
		/// </summary>
		[DataMember]
		public IEnumerable<int> NonGroupFixtures
		{
			get { return nonGroupFixtures; }
			set { nonGroupFixtures = value; }
		}

		/// <summary>
		/// The phase master or zero if there is not phase master.
		/// </summary>
		private int phaseMaster;
		[DataMember]
		public int PhaseMaster
		{
			get { return phaseMaster;}
			set { phaseMaster = value; }
		}
	}
}
