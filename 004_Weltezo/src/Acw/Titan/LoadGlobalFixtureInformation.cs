/*
 * Carries fixture show data and the show file version for a global load or an import. The private
 * constructor leaves the two factory methods as the only way to build one, and each sets Import to
 * match the maps it supplies.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	[DataContract()]
	public class LoadGlobalFixtureInformation
	{
		private LoadGlobalFixtureInformation(string fixtureData, Dictionary<int, int> cues, bool import, int fileVersion, Dictionary<int, int> shapesToLoad)
		{
			FixtureData = fixtureData;
			Cues = cues;
			Import = import;
			ShowFileVersion = fileVersion;
			ShapesToLoad = shapesToLoad;
		}

		public static LoadGlobalFixtureInformation CreateLoadInfo(string fixtureData, int fileVersion)
		{
			return new LoadGlobalFixtureInformation(fixtureData, null, false, fileVersion, null);
		}

		public static LoadGlobalFixtureInformation CreateImportInfo(string fixtureData, Dictionary<int, int> cues, int fileVersion, Dictionary<int, int> shapesToLoad)
		{
			return new LoadGlobalFixtureInformation(fixtureData, cues, true, fileVersion, shapesToLoad);
		}

		[DataMember]
		public string FixtureData { get; set; }
		[DataMember]
		public Dictionary<int, int> Cues { get; set; }
		[DataMember]
		public bool Import { get; set; }
		[DataMember]
		public int ShowFileVersion { get; set; }
		/// <summary>
		/// Has no DataMember, so the data contract serializer drops it, and a deserialized copy
		/// holds null here.
		/// </summary>
		public Dictionary<int, int> ShapesToLoad { get; set; }
	}
}
