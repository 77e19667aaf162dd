using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom {
	/// <summary>
	/// Handle for a workspace placed on an assignable panel. Its Titan id identifies the workspace
	/// and is saved as the "id" attribute.
	/// </summary>
	public class WorkspaceHandle : TitanItemHandle<WorkspaceHandle, WorkspaceStateInfo> {
		private const string handleName = "Workspace";

		/// <summary>
		/// Internal use only for serialization
		/// </summary>
		protected WorkspaceHandle() {}

		public WorkspaceHandle(string group, int page, int index, int id) : base(group, page, index, id) {
		}

		public WorkspaceHandle(HandleController handleController, XmlNode node) : base(handleController, node) {
		}

		public WorkspaceHandle(WorkspaceHandle handle) : base(handle) {
		}

		public WorkspaceHandle(global::Weltezo.Acw.Titan.Handles.AcwHandle handle, HandleController controller) : base(handle, controller) {
		}

		public int Id {
			get {
				return TitanId;
			}
		}

		public override string HandleName {
			get {
				return handleName;
			}
		}

		/// <summary>
		/// The path is the base path followed by ".Workspace".
		/// </summary>
		protected override string BuildHandlePath() {
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		public override string DefaultAssignGroup {
			get {
				return "Workspaces";
			}
		}

		public override string VirtualXmlNodeName {
			get {
				return XmlNodeName;
			}
		}

		/// <summary>
		/// XmlNodeName
		/// </summary>
		public const string XmlNodeName = "workspaceHandle";

		/// <summary>
		/// Saves the titan specific attributes.
		/// </summary>
		/// <param name="writer">provides the XMLWriter.</param>
		protected override void SaveAttributes(XmlWriter writer) {
			base.SaveAttributes(writer);
			writer.WriteAttributeString("id", TitanId.ToString());
		}

		/// <summary>
		/// Loads the titan specific attributes.
		/// </summary>
		/// <param name="node">provides the XmlNode to load data from.</param>
		protected override void LoadAttributes(XmlNode node) {
			base.LoadAttributes(node);

			int attrId;
			XmlNode idAttr = node.SelectSingleNode("@id");
			// An id that is missing or not an integer stops the load with ObvolinLoadShowException
			// instead of keeping a default id. Base attributes are already loaded by this point.
			if(idAttr != null && int.TryParse(idAttr.Value, out attrId)) {
				TitanId = attrId;
			}
			else {
				throw new ObvolinLoadShowException("Tried to load a workspace handle with no id");
			}
		}
	}
}
