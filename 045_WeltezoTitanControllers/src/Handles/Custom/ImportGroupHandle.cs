/*
 * Adds a source show id to a group handle for import, giving it the ImportGroup handle name and a
 * path ending ".Group.ImportGroup". VirtualXmlNodeName stays the inherited groupHandle value.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportGroupHandle : GroupHandle, IImportHandle
	{
		private const string handleName = "ImportGroup";

		public new const string XmlNodeName = "importGroupHandle";

		public override string HandleName => "ImportGroup";

		public AcwShowId ShowId { get; set; }

		protected ImportGroupHandle()
		{
		}

		public ImportGroupHandle(string group, int page, int index, int groupId, AcwShowId showId)
			: base(group, page, index, groupId)
		{
			ShowId = showId;
		}

		public ImportGroupHandle(ImportGroupHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		/// <summary>
		/// When built from an AcwHandle, ShowId is left at its default value.
		/// </summary>
		public ImportGroupHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportGroup"}";
		}
	}
}
