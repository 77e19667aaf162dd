using System;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// An event script: a <see cref="MenuAction"/> that runs when its <see cref="MenuAction.EventTrigger"/>
    /// fires. In XML the trigger is the <c>type</c> attribute (a <see cref="MenuEventTypes"/> name).
    /// </summary>
    public class MenuEvent : MenuAction
    {
        public MenuEvent()
        { }

        public MenuEvent(MenuLibrary library)
            : base(library)
        { }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            // The trigger is read first, because MenuAction reads propertyId and eventId by it.
            var typeNode = node.SelectSingleNode("@type");
            if (typeNode != null)
            {
                EventTrigger = (MenuEventTypes)Enum.Parse(typeof(MenuEventTypes), typeNode.Value);
            }
            base.LoadXml(node, language);
        }

        public override void SaveXml(XmlWriter writer)
        {
            writer.WriteAttributeString("type", EventTrigger.ToString());
            base.SaveXml(writer);
        }
    }
}
