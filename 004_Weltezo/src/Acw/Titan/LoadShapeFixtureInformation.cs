using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Place holder for a shapes data as taken from the fixture show file format
	/// </summary>
	[DataContract()]
	public class LoadShapeFixtureInformation
	{
		/// <summary>
		/// DataContract deserialization does not run this constructor, so collections left unset
		/// here arrive as null anyway.
		/// </summary>
		public LoadShapeFixtureInformation()
		{
			
		}

		/// <summary>
		/// List of ids of fixtures the shape finds to be relevant
		/// </summary>
		[DataMember()]
		public IEnumerable<int> FixtureIds { get; set; }

		/// <summary>
		/// Playback ids that are associated with this shape
		/// </summary>
		[DataMember()]
		public AcwPlaybackIdPair PlaybackIds { get; set; }

		/// <summary>
		/// Type of playback that this shape holds
		/// </summary>
		[DataMember()]
		public AcwPlaybackType PlaybackType { get; set; }

		/// <summary>
		/// Control information that the shape has
		/// </summary>
		[DataMember()]
		public IDictionary<int, LoadShapeFixtureControlInformation> ControlInformation { get; set; }

		/// <summary>
		/// Id of the shape
		/// </summary>
		[DataMember()]
		public int ShapeId { get; set; }

		/// <summary>
		/// To type of shape this instance is.
		/// </summary>
		[DataMember()]
		public AcwShapeType ShapeType { get; set; }

		/// <summary>
		/// Properties with changed values.
		/// </summary>
		[DataMember()]
		public AcwShapeTaggedProperty TaggedProperties { get; set; }

		/// <summary>
		/// ID pair of the current Shape Pattern Palette.
		/// </summary>
		[DataMember()]
		public AcwPaletteIdPair PatternPalette { get; set; }
	}
}
