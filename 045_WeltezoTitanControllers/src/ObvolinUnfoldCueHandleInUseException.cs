/*
 * Declares a parameterless menu error exception that adds no members to its base.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class ObvolinUnfoldCueHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinUnfoldCueHandleInUseException()
            : base() { }
    }
}
