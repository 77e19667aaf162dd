/*
 * Handle that refers to a library macro by a string id rather than an integer. New handles default
 * to the "Macros" assign group, and the path gains ".MacroLibrary". The macro id round-trips
 * through XML as the "macroId" attribute. Base attributes are written and read before it in both
 * directions.
 */
using System.Xml;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class MacroLibraryHandle : Controllers.Handles.Handle
    {
        private const string defaultAssignGroup = "Macros";
        private const string handleName = "MacroLibrary";
        public const string XmlNodeName = "macroLibraryHandle";
        /// <summary>
        /// Set only by the constructors or by LoadAttributes. There is no public setter.
        /// </summary>
        private string macroId;

        protected MacroLibraryHandle()
        {
        }

        public MacroLibraryHandle(string group, int page, int index, string macroId)
            : base(group, page, index)
        {
            this.macroId = macroId;
        }

        public MacroLibraryHandle(HandleGroup group, int index, string macroId)
            : base(group, index)
        {
            this.macroId = macroId;
        }

        /// <summary>
        /// The macro id comes from the XML node through LoadAttributes.
        /// </summary>
        public MacroLibraryHandle(HandleController handleController, XmlNode node)
            : base(handleController, node)
        {
        }

        public string MacroId
        {
            get { return macroId; }
        }

        public override string DefaultAssignGroup
        {
            get { return defaultAssignGroup; }
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public new MacroStateInfo Info
        {
            get
            {
                return base.Info as MacroStateInfo;
            }
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
            writer.WriteAttributeString("macroId", MacroId.ToString());
        }

        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);

            XmlNode n = node.SelectSingleNode("@macroId");
            // When the node has no macroId attribute, the previous value is kept rather than
            // cleared.
            if (n != null)
            {
                macroId = n.Value;
            }
        }
    }
}
