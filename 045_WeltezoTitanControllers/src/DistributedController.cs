/*
 * Adds GetActionProvider to Controller, returning its Provider to satisfy
 * IDistributedMenuProperties.
 */
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers
{
    public abstract class DistributedController : Controller, IDistributedMenuProperties
    {
        public ActionProvider GetActionProvider()
        {
            return Provider;
        }
    }
}
