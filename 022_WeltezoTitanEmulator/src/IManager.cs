/*
 * Declares members for resetting, loading from an XPath navigator, and naming an XML node.
 */
using System.Xml.XPath;

namespace Weltezo.TitanEmulator
{
    interface IManager
    {
        void Reset();
        void Load(XPathNavigator node);
        string XmlNodeName { get; }
    }
}
