/*
 * XML persistence contract: a node name, a save to XmlWriter and a load from XmlNode.
 */
using System.Xml;

namespace Weltezo.Titan.Controllers
{
    public interface ISaveable
    {
        string XmlNodeName { get; }

        void Save(XmlWriter writer);

        void Load(XmlNode node);
    }
}
