namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates that the requested handle to patch is already in use for a fixture.
    /// </summary>
    public class ObvolinPatchHandleInUseForFixtureException : Weltezo.Menus.ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ObvolinPatchHandleInUseForFixtureException(string message)
            : base(message)
        { }
    }
}
