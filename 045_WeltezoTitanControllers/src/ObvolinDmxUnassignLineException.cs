namespace Weltezo.Titan.Controllers
{
    using Weltezo.Menus;

    /// <summary>
    /// Represents an error that occurs when a line cannot be unassigned
    /// </summary>
    public class ObvolinDmxUnassignLineException : ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinDmxUnassignLineException"/> class.
        /// </summary>
        /// <param name="message">The message</param>
        public ObvolinDmxUnassignLineException(string message) : base(message)
        {
        }
    }
}
