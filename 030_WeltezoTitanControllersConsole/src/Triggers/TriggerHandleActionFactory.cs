/*
 * Recreates handle actions from saved XML, resolving each target through the Handles controller,
 * which must be set first or loaded actions have no target.
 */
using System;
using System.Xml.XPath;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class TriggerHandleActionFactory : ITriggerActionFactory
    {
        public HandleController Handles { get; set; }

        public ITriggerAction CreateInstance(XPathNavigator node)
        {
            TriggerHandleAction action = new TriggerHandleAction();
            action.Load(node, this.Handles);

            return action;
        }
    }
}
