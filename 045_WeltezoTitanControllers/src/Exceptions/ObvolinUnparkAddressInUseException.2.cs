namespace Weltezo.Titan.Controllers.Exceptions
{
    using Weltezo.Menus;

    /// <summary>
    /// Represents an error that occurs when the address was already in use
    /// </summary>
    public class ObvolinUnparkAddressInUseException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinUnparkAddressInUseException"/> class.
        /// </summary>
        public ObvolinUnparkAddressInUseException()
        {
        }
    }
}
