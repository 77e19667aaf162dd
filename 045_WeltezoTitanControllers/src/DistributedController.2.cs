/*
 * Exposes a controller's inherited action Provider through the distributed menu properties
 * interface.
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

        protected DistributedController()
        {
        }
    }
}
