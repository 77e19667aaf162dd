/*
 * A Workspace that, after the base load, reads the group, page and index attributes of a handle
 * element under its XML node. Group and index are applied only when both are present, and page
 * only together with them. int.Parse throws FormatException on non-numeric text, and absent
 * attributes leave the properties unchanged.
 */
using System;
using System.Xml.XPath;

namespace Weltezo.Screens.Layout.Stack
{
    public class FactoryWorkspace : Workspace
    {
        public String HandleGroup { get; set; }
        public int HandlePage { get; set; }
        public int HandleIndex { get; set; }

        public override void Load(XPathNavigator node, Weltezo.Menus.Providers.ActionProvider provider)
        {
            base.Load(node, provider);
            XPathNavigator groupNode = node.SelectSingleNode("handle/@group");
            XPathNavigator pageNode = node.SelectSingleNode("handle/@page");
            XPathNavigator indexNode = node.SelectSingleNode("handle/@index");

            if ((groupNode != null) && (indexNode != null))
            {
                HandleGroup = groupNode.Value;
                HandleIndex = int.Parse(indexNode.Value);
                if (pageNode != null)
                {
                    HandlePage = int.Parse(pageNode.Value);
                }
            }

        }
    }
}
