namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates that the requested DMX range to unpark is already in use in the show.
    /// </summary>
    public class ObvolinUnparkAddressInUseException : Weltezo.Menus.ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ObvolinUnparkAddressInUseException() 
        { }
    }
}
