using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Place holder for a shape controls data as taken from the fixture show file format
	/// </summary>
	[DataContract()]
	public class LoadShapeFixtureControlInformation
	{
		public LoadShapeFixtureControlInformation()
		{
		}

		/// <summary>
		/// Used by the copy constructor below, so all three fields are set together.
		/// </summary>
		public LoadShapeFixtureControlInformation(int controlId, string pattern, int phase)
		{
			ControlId = controlId;
			Pattern = pattern;
			Phase = phase;
		}

		/// <summary>
		/// Copies each field value; a null source throws on the first access.
		/// </summary>
		public LoadShapeFixtureControlInformation(LoadShapeFixtureControlInformation source)
			: this(source.ControlId, source.Pattern, source.Phase)
		{ }

		[DataMember()]
		public int ControlId { get; set; }

		[DataMember()]
		public string Pattern { get; set; }

		[DataMember()]
		public int Phase { get; set; }
	}
}
