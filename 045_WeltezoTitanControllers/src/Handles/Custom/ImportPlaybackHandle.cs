/*
 * Adds a source show id to a playback handle for import, with import versions of the handle name,
 * virtual XML node name and path segment. The copy constructor carries ShowId across; the
 * AcwHandle constructor leaves it at its default.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportPlaybackHandle : PlaybackHandle, IImportHandle
	{
		private const string handleName = "ImportPlayback";

		public const string XmlNodeName = "importPlaybackHandle";

		public AcwShowId ShowId { get; set; }

		public override string HandleName => "ImportPlayback";

		public override string VirtualXmlNodeName => "importPlaybackHandle";

		protected ImportPlaybackHandle()
		{
		}

		public ImportPlaybackHandle(string group, int page, int index, int cueId, AcwShowId showId)
			: base(group, page, index, cueId)
		{
			ShowId = showId;
		}

		public ImportPlaybackHandle(ImportPlaybackHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		public ImportPlaybackHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportPlayback"}";
		}

		/// <summary>
		/// Keeps matching handles of the import type, but each one carries AcwShowId.Empty rather
		/// than this handle's ShowId.
		/// </summary>
		public override PlaybackHandle NewMatchingPlaybackHandle(string group, int page, int index, int cueId)
		{
			return new ImportPlaybackHandle(group, page, index, cueId, AcwShowId.Empty);
		}
	}
}
