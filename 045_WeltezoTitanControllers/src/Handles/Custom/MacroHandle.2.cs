/*
 * Handle for a macro, addressed by an integer TitanId or, when loaded from a node without one, a
 * string MacroId. Its path and default assign group are fixed to "Macro" and "Macros". Saving
 * writes only titanId. Loading prefers a parsable titanId, falls back to macroId, and throws a
 * load-show exception if neither is present.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class MacroHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		protected MacroHandle() : base() { }
		public MacroHandle(string group, int page, int index, int titanId) : base(group, page, index) { TitanId = titanId; }
		public MacroHandle(HandleGroup group, int index, int titanId) : base(group, index) { TitanId = titanId; }
		public MacroHandle(HandleController handleController, XmlNode node) : base(handleController, node) {  }
		public int TitanId { get; set; }

		private string macroId = string.Empty;
		public string MacroId { get { return macroId; } set { macroId = value; } }

		private const string defaultAssignGroup = "Macros";
		public override string DefaultAssignGroup { get { return defaultAssignGroup; } }
		private const string handleName = "Macro";
		public override string HandleName { get { return handleName; } }

		protected override string BuildHandlePath()
		{
			// Appends ".Macro" to the base handle path.
			return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
		}

		public MacroStateInfo Info
		{
			get { return base.Info as MacroStateInfo; }
		}

		public const string XmlNodeName = "macroHandle";
		public override string VirtualXmlNodeName { get { return XmlNodeName; } }
		protected override void SaveAttributes(XmlWriter writer)
		{
			base.SaveAttributes(writer);
			// Only TitanId is written; MacroId is not saved.
			writer.WriteAttributeString("titanId", TitanId.ToString());
		}

		protected override void LoadAttributes(XmlNode node)
		{
			base.LoadAttributes(node);
			
			int titanId;
			XmlNode titanNode = node.SelectSingleNode("@titanId");

			// Prevent a load error if the attribute does not exist
			if (titanNode != null && int.TryParse(titanNode.Value, out titanId))
			{
				TitanId = titanId;
			}
			else
			{
				titanNode = node.SelectSingleNode("@macroId");
				if (titanNode != null) { MacroId = titanNode.Value; }
				else 
				{
					throw new Weltezo.Titan.Companion.ObvolinLoadShowException("Tried to load a macro handle with no id");
				}
			}
		}
	}
}
