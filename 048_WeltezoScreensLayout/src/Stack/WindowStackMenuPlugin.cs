/*
 * Creates window stacks from menu XML: each node at the fixed stacks path becomes a WindowStack
 * with optional MinDepth and MaxDepth limits. The stack is registered with the MenuManager and
 * also stored in SharedWindowStack.SharedStacks, which WindowStack.UpdateCurrentMenu scans for
 * other stacks holding a window. OnRegister must run before LoadXmlDocument, because RegisterStack
 * uses the stored MenuManager. The remaining IMenuPlugin members return fixed values and add
 * nothing.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Screens.Layout.Stack
{
    public class WindowStackMenuPlugin : IMenuPlugin
    {
        const string StackDefinitionPath = "/weltezo.menus/windowStacks/stack";

        protected MenuManager MenuManager;

        // IMenuPlugin Members
        public bool CanPushMenu(MenuStack stack, string menuId) { return true; }

        /// <summary>
        /// Supplies no schema, and the two loaders below add no extensions.
        /// </summary>
        public XmlSchema GetSchema() { return null; }

        public IMenuExtension LoadActionXml(ActionEventsBase action, XmlNode node, MenuLanguage language) { return null; }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language) { return null; }



        public void OnRegister(MenuManager menuManager) { MenuManager = menuManager; }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
            XmlNodeList stackList = xmlDoc.SelectNodes(StackDefinitionPath);
            foreach (XmlNode stackNode in stackList)
            {
                ProcessStackNode(stackNode);
            }
        }

        protected void ProcessStackNode(XmlNode stackNode)
        {
            int? maxDepth = null, minDepth = null;
            XmlAttribute minDepthN = stackNode.Attributes["MinDepth"], maxDepthN = stackNode.Attributes["MaxDepth"];
            // int.Parse throws FormatException when MinDepth or MaxDepth is not an integer; a
            // missing attribute leaves the base limits.
            if (minDepthN != null) minDepth = int.Parse(minDepthN.Value);
            if (maxDepthN != null) maxDepth = int.Parse(maxDepthN.Value);

            // The id attribute is required; without it the Value access throws
            // NullReferenceException.
            string id = stackNode.Attributes["id"].Value;
            RegisterStack(id, minDepth, maxDepth);
        }

        protected void RegisterStack(string id, int? minDepth = null, int? maxDepth = null)
        {
            WindowStack stack = new WindowStack(id, MenuManager);

            if (minDepth != null)
                stack.MinimumStackLevel = (int)minDepth;

            if (maxDepth != null)
                stack.MaximumStackLevel = (int)maxDepth;

            MenuManager.RegisterStack(stack);
            // Dictionary.Add throws on a duplicate id, after the stack has already been registered
            // with the manager.
            Stacks.Add(id, stack);
        }

        /// <summary>
        /// Backed by one static dictionary, so all plugin instances and all WindowStacks share it;
        /// assigning it replaces it for all.
        /// </summary>
        protected static Dictionary<string, WindowStack> Stacks
        {
		    get { return SharedWindowStack.SharedStacks; }
		    set { SharedWindowStack.SharedStacks = value; }
        }
    }
}
