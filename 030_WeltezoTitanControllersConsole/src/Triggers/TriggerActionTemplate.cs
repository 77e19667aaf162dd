/*
 * Holds one action template read from XML: its id, caption, trigger type, and the macro scripts
 * for when the trigger fires and when it turns off. TriggerFactory loads these from handleActions
 * sections and builds handle action triggers from them.
 */
using System;
using System.Xml;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class TriggerActionTemplate
    {
        public TriggerActionTemplate()
        {
        }

        public TriggerActionTemplate(XmlNode node)
        {
            Load(node);
        }

        #region Properties

        public string Id { get; set; }

        public TriggerTypes Type { get; set; }

        public string MacroScript { get; set; }

        public string OffMacroScript { get; set; }

        private string caption;

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        #endregion

        /// <summary>
        /// A missing attribute or element leaves its property unset, except Caption, which falls
        /// back to Id.
        /// </summary>
        private void Load(XmlNode node)
        {
            XmlNode attr;
            
            attr = node.SelectSingleNode("@id");
            if (attr != null) { this.Id = attr.Value; }

            attr = node.SelectSingleNode("@caption");
            if (attr != null) { this.Caption = attr.Value; } else { this.Caption = this.Id; }

            attr = node.SelectSingleNode("@type");
            // A type name that is not a TriggerTypes member is skipped, leaving Type at its enum
            // default instead of throwing.
            if (attr != null && Enum.IsDefined(typeof(TriggerTypes), attr.Value))
            {
                this.Type = (TriggerTypes)Enum.Parse(typeof(TriggerTypes), attr.Value);
            }
            // Reads only the first text node under macro.
            attr = node.SelectSingleNode("macro/text()");
            if (attr != null) { this.MacroScript = attr.Value; }

            // offMacro is optional and used for the off action of binary triggers.
            attr = node.SelectSingleNode("offMacro/text()");
            if (attr != null) { this.OffMacroScript = attr.Value; }
        }
    }

}
