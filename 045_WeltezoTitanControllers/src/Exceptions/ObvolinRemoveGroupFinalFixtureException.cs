namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates that we are trying to remove thelast fixture from a group 
    /// </summary>
    public class ObvolinRemoveGroupFinalFixtureException : Weltezo.Menus.ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ObvolinRemoveGroupFinalFixtureException()
        { }
    }
}
