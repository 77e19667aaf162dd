/*
 * Supplies the media engine's show and undo SQLite file paths, both inside the temp directory from
 * Fido's factory settings.
 */
using Weltezo.Titan;
using Weltezo.Titan.Managers;

namespace Weltezo.TitanMedia.Managers
{
	class MediaEngineDatabase : DfeDatabase
	{
		public MediaEngineDatabase() : base()
		{
		}

		public override string GetShowDbPath()
		{
			return System.IO.Path.Combine(Fido.FactorySettings.TitanTempDirectory, "MediaEngineShowData.sqlite");
		}
		protected override string GetUndoDbPath()
		{
			return System.IO.Path.Combine(Fido.FactorySettings.TitanTempDirectory, "MediaEngineUndoData.sqlite");
		}
	}
}
