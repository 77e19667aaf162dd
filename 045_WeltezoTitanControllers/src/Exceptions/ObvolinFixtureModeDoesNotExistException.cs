using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Thrown when we try to patch an unknown fixture type.
    /// </summary>
    public class ObvolinFixtureModeDoesNotExistException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance to the specified exception message.
        /// </summary>
        /// <param name="message">The message.</param>
        public ObvolinFixtureModeDoesNotExistException(string message)
            : base(message)
        {
        }
    }
}
