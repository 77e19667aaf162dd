/*
 * Creates a plain macro action from saved XML by loading its macro and description from the given
 * node; no handle is involved.
 */
using System.Xml.XPath;
using Weltezo.Menus.Triggers;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class TriggerMacroActionFactory : ITriggerActionFactory
    {
        #region ITriggerActionFactory Members

        public ITriggerAction CreateInstance(XPathNavigator node)
        {
            TriggerMacroAction action = new TriggerMacroAction();
            action.Load(node);

            return action;
        }

        #endregion
    }
}
