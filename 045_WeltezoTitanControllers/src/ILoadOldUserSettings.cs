/*
 * Extends the distributed menu contract with saving to XML and loading from an old-format XML
 * node.
 */
using System.Xml;

namespace Weltezo.Titan.Controllers
{
    public interface ILoadOldUserSettings : IDistributedMenuProperties
    {
        void SaveUserSettings(XmlWriter writer);

        void LoadOldUserSettings(XmlNode node);
    }
}
