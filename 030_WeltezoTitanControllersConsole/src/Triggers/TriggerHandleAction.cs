/*
 * A macro trigger action tied to one handle. When run, it passes the handle to the macro as an
 * extra parameter named targetHandle. It saves and reloads that link by handle type and console
 * id, and its description adds the handle's own description to the stored text.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus;
using Weltezo.Menus.Macros;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class TriggerHandleAction : TriggerMacroAction
    {
        public const string TypeIdString = "HandleAction";

        public Handle TargetHandle { get; set; }

        public override void Run(params ActionParameter[] actionVariables)
        {
            List<ActionParameter> parameters = new List<ActionParameter>(actionVariables);
            // Copying into a new list leaves the caller's array unchanged; targetHandle is added
            // after the caller's parameters.
            parameters.Add(new ActionParameter("targetHandle", TargetHandle));
            
            ActionMacro.Run(1, MacroSection.Sequence, parameters.ToArray());
        }

        public override string TypeId
        {
            get { return TypeIdString; }
        }

        /// <summary>
        /// Writes the target as Load reads it back: its handle type and console id.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            base.Save(writer);

            // Handles that are not ITitanItemHandle write no target element, so after a reload
            // they have no target.
            if (TargetHandle is ITitanItemHandle target)
            {
                writer.WriteStartElement("targetHandle");
                writer.WriteAttributeString("handleType", TargetHandle.VirtualXmlNodeName);
                writer.WriteAttributeString("id", target.TitanId.ToString());
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads the macro and description first, then resolves the target; without a controller,
        /// either attribute, or a numeric id, TargetHandle is left as it was.
        /// </summary>
        public void Load(XPathNavigator node, HandleController handles)
        {
            Load(node);

            XPathNavigator targetNode = node.SelectSingleNode("targetHandle/@handleType");
            XPathNavigator idNode = node.SelectSingleNode("targetHandle/@id");

            int targetHandleIndex;
            if (handles != null && targetNode != null && idNode != null && int.TryParse(idNode.Value, out targetHandleIndex))
            {
                TargetHandle = handles.GetHandleFromId(targetNode.Value, targetHandleIndex);
            }
        }

        public override string Description
        {
            // Reads the stored field rather than the base fallback to the macro script, so with no
            // stored text the result is a space followed by the handle description.
            get => $"{description} {(TargetHandle != null ? TargetHandle.GetDescription(false) : string.Empty)}";
            set => base.Description = value;
        }
    }
}
