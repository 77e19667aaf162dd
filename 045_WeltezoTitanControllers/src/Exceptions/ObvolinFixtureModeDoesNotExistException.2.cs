/*
 * An exception in the menu error hierarchy that passes its message unchanged to its base class.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Exceptions
{
    public class ObvolinFixtureModeDoesNotExistException : ObvolinMenuErrorBaseException
    {
        public ObvolinFixtureModeDoesNotExistException(string message): base(message)
        {
            
        }
    }
}
