using System;

using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates an error with loading a macro file.
    /// </summary>
    internal class ObvolinLoadMacroException : ObvolinException
    {
        /// <summary>
        /// The name of the macro file.
        /// </summary>
        private string macroFilename = String.Empty;

        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ObvolinLoadMacroException()
        {}

        /// <summary>
        /// Initialises a new instance to the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public ObvolinLoadMacroException( string message )
            : base(message)
        {}

        /// <summary>
        /// Initialises a new instance with the specified message, macro filename and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="filename">The filename of the macro.</param>
        /// <param name="innerException">The inner exception.</param>
        public ObvolinLoadMacroException(string message, string filename, Exception innerException)
            : base(message, innerException)
        {
            // This goes through the property setter, so a null filename is stored as null and
            // replaces the String.Empty default.
            this.MacroFilename = filename;
        }

        /// <summary>
        /// Gets/sets the name of the macro file causing the issue.
        /// </summary>
        /// <value>The name of the macro file causing the issue.</value>
        public string MacroFilename
        {
            // This is String.Empty, not null, when the instance came from a constructor that takes
            // no filename.
            get { return this.macroFilename;  }
            set { macroFilename = value; }
        }
    }
}
