/*
 * Adds a source show id to a key profile handle for import, with the ImportKeyprofile handle name
 * and an ImportKeyprofile segment appended to the base path.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportKeyProfileHandle : KeyProfileHandle, IImportHandle
	{
		private const string handleName = "ImportKeyprofile";

		public const string XmlNodeName = "importKeyprofileHandle";

		public override string HandleName => "ImportKeyprofile";

		public AcwShowId ShowId { get; set; }

		protected ImportKeyProfileHandle()
		{
		}

		/// <summary>
		/// The base constructor takes the profile id first, so the arguments are reordered when
		/// passed on.
		/// </summary>
		public ImportKeyProfileHandle(string group, int page, int index, int profileId, AcwShowId showId)
			: base(profileId, group, page, index)
		{
			ShowId = showId;
		}

		public ImportKeyProfileHandle(ImportKeyProfileHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		public ImportKeyProfileHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportKeyprofile"}";
		}
	}
}
