/*
 * Declares a menu error exception that takes no message and adds no members.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class ObvolinCueHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinCueHandleInUseException()
            : base() { }
    }
}
