using System.Linq;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// An object which can be configured to be used as part of a distributed menu configuration
    /// </summary>
    public interface IDistributedMenuProperties
    {
        /// <summary>
        /// The xml node name that this object will be load from/save to.
        /// </summary>
        /// <value>
        /// The name of the XML node.
        /// </value>
        string XmlNodeName { get; }

        /// <summary>
        /// Gets the action provider containing the menu actions.
        /// </summary>
        /// <returns></returns>
        ActionProvider GetActionProvider();
    }
}
