namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates that the requested DMX range to patch is already in use in the show
    /// </summary>
    public class ObvolinRePatchAddressInUseException : Weltezo.Menus.ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ObvolinRePatchAddressInUseException() 
        { }
    }
}
