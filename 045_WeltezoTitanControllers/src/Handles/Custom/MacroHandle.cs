/*
 * Represents a macro as a titan item handle that defaults to the "Macros" group and saves its id
 * as a titanId XML attribute. Loading accepts either that numeric attribute or a string macroId
 * attribute, which it reads into the obsolete MacroId property. Loading fails when neither
 * attribute can be used.
 */
using System;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class MacroHandle : TitanItemHandle<MacroHandle, MacroStateInfo>
    {
        private const string defaultAssignGroup = "Macros";
        private const string handleName = "Macro";
        public new const string XmlNodeName = "macroHandle";

        /// <summary>
        /// Starts empty; LoadAttributes fills it only when no usable titanId attribute exists.
        /// </summary>
        private string macroId = string.Empty;

        protected MacroHandle()
        {
        }

        public MacroHandle(string group, int page, int index, int titanId) : base(group, page, index, titanId)
        {
        }

        public MacroHandle(HandleGroup group, int index, int titanId) : base(group, index, titanId)
        {
        }

        public MacroHandle(HandleController handleController, XmlNode node) : base(handleController, node)
        {
        }

        public MacroHandle(MacroHandle handle) : base(handle)
        {
        }

        public MacroHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        [Obsolete]
        public string MacroId
        {
            get { return macroId; }
            set { macroId = value; }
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

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        protected override void SaveAttributes(System.Xml.XmlWriter writer)
        {
            base.SaveAttributes(writer);
            // LoadAttributes reads this attribute back first, before it tries the macroId
            // fallback.
            writer.WriteAttributeString("titanId", TitanId.ToString());
        }

        /// <summary>
        /// The base attributes load first. A titanId that parses as an int then wins: titanId="12"
        /// sets TitanId to 12 and returns. A missing or unparseable titanId falls through to
        /// macroId, so titanId="x" with macroId="M1" sets MacroId to "M1". If neither is usable,
        /// the load throws ObvolinLoadShowException.
        /// </summary>
        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);

            int paletteId;

            var idNode = node.SelectSingleNode(@"@titanId");
            if (idNode != null)
            {
                if (int.TryParse(idNode.Value, out paletteId))
                {
                    TitanId = paletteId;
                    return;
                }
            }

            idNode = node.SelectSingleNode("@macroId");
            if (idNode != null)
            {
                MacroId = idNode.Value;
                return;
            }

            throw new ObvolinLoadShowException($@"Tried to load a macro handle with no id");
        }
    }
}
