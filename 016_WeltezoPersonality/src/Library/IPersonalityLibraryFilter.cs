/*
 * Declares what a personality library filter offers: building an index from files, keeping that
 * index in a cache, and looking up fixtures, modes and thumbnails in it.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Personality.Library
{
	public interface IPersonalityLibraryFilter
	{
		/// <summary>
		/// StartIndex returns an untyped context object, which IndexFile and EndIndex take as their
		/// first argument.
		/// </summary>
		object StartIndex();
		void IndexFile(object context, string path, string tag);
		void EndIndex(object context);

		void SaveCache();
		void LoadCache();
		void ClearCache();

		IEnumerable<PersonalityLibraryIndex> GetAllFixtures();
		PersonalityLibraryIndex GetFixture(string manufacturer, string model);
		IEnumerable<PersonalityLibraryIndex> FindFixture(string query);
		IEnumerable<PersonalityLibraryIndex> FindFixture(string manufacturer, string model);
		IEnumerable<PersonalityLibraryIndex> FindFixture(Guid atlaBaseModelId);
		IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode(Guid atlaBaseModelId, Guid atlaBaseModeId);
		IEnumerable<PersonalityLibraryIndex.Mode> FindFixtureMode(string manufacturer, string model, int channelCount);
		IEnumerable<PersonalityLibraryIndex> GetRdmFixtures(int manufacturerId, int modelId);
		Swatch GetThumbnail(string resourceId);
	}
}
