/*
 * Adds a source show id to a palette handle for import, overriding the handle name and virtual XML
 * node name with import versions and appending an ImportPalette segment to the base path. The copy
 * constructor carries ShowId across; the AcwHandle constructor leaves it at its default.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportPaletteHandle : PaletteHandle, IImportHandle
	{
		private const string handleName = "ImportPalette";

		public const string XmlNodeName = "importPaletteHandle";

		public override string HandleName => "ImportPalette";

		public override string VirtualXmlNodeName => "importPaletteHandle";

		public AcwShowId ShowId { get; set; }

		protected ImportPaletteHandle()
		{
		}

		public ImportPaletteHandle(string group, int page, int index, int paletteId, AcwShowId showId)
			: base(group, page, index, paletteId)
		{
			ShowId = showId;
		}

		public ImportPaletteHandle(ImportPaletteHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		public ImportPaletteHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportPalette"}";
		}
	}
}
