/*
 * Builds an action from its saved XML element and is registered under a type id.
 */
namespace Weltezo.Menus.Triggers
{
    using System.Xml.XPath;
public interface ITriggerActionFactory
    {
        ITriggerAction CreateInstance(XPathNavigator node);
    }
}
