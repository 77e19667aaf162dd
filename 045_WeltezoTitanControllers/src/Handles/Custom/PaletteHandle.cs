/*
 * Represents a palette as a titan item handle whose TitanId is the palette id. Its default assign
 * group is chosen from the attribute groups recorded in the palette's state info. The id is
 * written to and read from a paletteId XML attribute alongside the base attributes.
 */
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PaletteHandle : TitanItemHandle<PaletteHandle, PaletteStateInfo>
    {
        private const string handleName = "Palette";
        public new const string XmlNodeName = "paletteHandle";

        public int PaletteId
        {
            get
            {
                return TitanId;
            }
        }

        protected PaletteHandle()
        {
        }


        public PaletteHandle(string group, int page, int index, int paletteId)
            : base(@group, page, index, paletteId)
        {

        }

        public PaletteHandle(HandleGroup group, int index, int paletteId) : base(group, index, paletteId)
        {
        }

        /// <summary>
        /// Only the palette's TitanId is kept; the Palette object itself is not stored.
        /// </summary>
        public PaletteHandle(HandleGroup group, int index, Palette palette) : base(group, index, palette.TitanId)
        {
        }

        public PaletteHandle(HandleController controller, XmlNode node) : base(controller, node)
        {
        }

        public PaletteHandle(PaletteHandle handle) : base(handle)
        {
        }

        public PaletteHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string DefaultAssignGroup => GetDefaultAssignGroup();

        /// <summary>
        /// Returns an empty string when no info is attached. Otherwise the first matching flag
        /// wins, checked in the order Position, Colour, Effect. A palette holding both Colour and
        /// Effect goes to "Colours", and one with none of the three goes to "Beams".
        /// </summary>
        private string GetDefaultAssignGroup()
        {
            if (Info == null)
                return string.Empty;

            var paletteInfo = Info.PaletteInfo;

            if (paletteInfo.AttributeGroups.HasFlag(AcwRecordMask.Position))
            {
                return "Positions";
            }
            else if (paletteInfo.AttributeGroups.HasFlag(AcwRecordMask.Colour))
            {
                return "Colours";
            }
            else if (paletteInfo.AttributeGroups.HasFlag(AcwRecordMask.Effect))
            {
                return "Effects";
            }
            else
            {
                return "Beams";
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
            // Here the paletteId attribute is written before the base attributes, while
            // LoadAttributes reads it after them.
            writer.WriteAttributeString("paletteId", TitanId.ToString());
            base.SaveAttributes(writer);
        }

        /// <summary>
        /// A present paletteId overrides whatever TitanId the base load set. int.Parse throws
        /// FormatException if the value is not an integer, and a missing attribute leaves TitanId
        /// alone.
        /// </summary>
        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);

            var idNode = node.SelectSingleNode("@paletteId");
            if (idNode != null)
            {
                TitanId = int.Parse(idNode.Value);
            }
        }
    }
}
