/*
 * Represents a macro library entry. Unlike MacroHandle, it derives straight from Handle and is
 * identified by a string macroId rather than a numeric titan id. The id passes through the
 * positional and copy constructors, is written to and read from the macroId XML attribute, and
 * state info is exposed as MacroStateInfo.
 */
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class MacroLibraryHandle : Handle
    {
        private const string defaultAssignGroup = "Macros";
        private const string handleName = "MacroLibrary";
        public const string XmlNodeName = "macroLibraryHandle";

        protected MacroLibraryHandle()
        {
        }

        public MacroLibraryHandle(string group, int page, int index, string macroId) : base(group, page, index)
        {
            this.macroId = macroId;
        }

        public MacroLibraryHandle(HandleGroup group, int index, string macroId)
            : base(group, index)
        {
            this.macroId = macroId;
        }

        public MacroLibraryHandle(MacroLibraryHandle handle) : base(handle)
        {
            this.macroId = handle.macroId;
        }

        /// <summary>
        /// Neither this constructor nor the XML one sets macroId directly, so it stays null unless
        /// LoadAttributes assigns it.
        /// </summary>
        public MacroLibraryHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }


        public MacroLibraryHandle(HandleController handleController, XmlNode node) : base(handleController, node)
        {
        }

        private string macroId;

        public string MacroId
        {
            get
            {
                return macroId;
            }
        }

        public override string DefaultAssignGroup
        {
            get
            {
                return defaultAssignGroup;
            }
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        /// <summary>
        /// Null when info is absent or is not a MacroStateInfo.
        /// </summary>
        public new MacroStateInfo Info
        {
            get
            {
                return base.Info as MacroStateInfo;
            }
        }


        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        /// <summary>
        /// MacroId must be non-null when saving, because ToString is called on it.
        /// </summary>
        protected override void SaveAttributes(System.Xml.XmlWriter writer)
        {
            base.SaveAttributes(writer);

            writer.WriteAttributeString("macroId", MacroId.ToString());
        }

        /// <summary>
        /// When the macroId attribute is absent, the current macroId is left as it was rather than
        /// cleared.
        /// </summary>
        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);

            var idNode = node.SelectSingleNode("@macroId");
            if (idNode != null)
            {
                macroId = idNode.Value;
            }
        }
    }
}
