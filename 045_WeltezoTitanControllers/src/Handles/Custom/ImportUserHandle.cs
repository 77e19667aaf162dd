/*
 * Adds a source show id to a user handle for import, with the ImportUser handle name and an
 * ImportUser segment appended to the base path. The copy constructor carries ShowId across; the
 * AcwHandle constructor leaves it at its default value.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportUserHandle : UserHandle, IImportHandle
	{
		private const string handleName = "ImportUser";

		public const string XmlNodeName = "importUserHandle";

		public override string HandleName => "ImportUser";

		public AcwShowId ShowId { get; set; }

		protected ImportUserHandle()
		{
		}

		public ImportUserHandle(string group, int page, int index, int userId, AcwShowId showId)
			: base(group, page, index, userId)
		{
			ShowId = showId;
		}

		public ImportUserHandle(ImportUserHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		public ImportUserHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportUser"}";
		}
	}
}
