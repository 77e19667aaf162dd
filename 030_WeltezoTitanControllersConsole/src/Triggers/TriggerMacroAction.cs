/*
 * A trigger action that runs a stored macro, saves it with an optional description element, and
 * loads both back from an XPath node. TriggerHandleAction extends it to add a target handle.
 */
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Macros;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class TriggerMacroAction : ITriggerAction
    {
        public const string TypeIdString = "MacroAction";
        /// <summary>
        /// Raw description text; null or empty makes Description fall back to the first macro
        /// script.
        /// </summary>
        protected string description;

        public Macro ActionMacro { get; set; }

        #region ITriggerAction Members

        public virtual void Run(params ActionParameter[] actionVariables)
        {
            ActionMacro.Run(1, MacroSection.Sequence, actionVariables);
        }

        public virtual string TypeId
        {
            get { return TypeIdString; }
        }

        public virtual void Save(XmlWriter writer)
        {
            ActionMacro?.SaveXml(writer);

            // An empty description writes no element, so after a reload the script fallback still
            // applies.
            if (!string.IsNullOrEmpty(description))
            {
                writer.WriteStartElement("description");
                writer.WriteAttributeString("value", description);
                writer.WriteEndElement();
            }
        }

        #endregion

        public void Load(XPathNavigator node)
        {
            // Copies the node's subtree into an XmlDocument because Macro.LoadXml takes an
            // XmlNode; its first child is the saved macro element.
            XmlDocument document = new XmlDocument();
            document.Load(node.ReadSubtree());

            Macro macro = new Macro();
            macro.LoadXml(document.FirstChild, MenuLanguage.Empty);
            ActionMacro = macro;

            XPathNavigator descriptionNode = node.SelectSingleNode("description/@value");
            if (descriptionNode != null)
            {
                Description = descriptionNode.Value;
            }
        }

        public virtual string Description
        {
            get {
                if (!string.IsNullOrEmpty(description))
                {
                    return description;
                }
                // With no description, the first macro step's script is shown; ActionMacro must be
                // set and have at least one step, or First throws.
                return ActionMacro.Steps.First().Script;
            }
            set { description = value; }
        }
    }
}
