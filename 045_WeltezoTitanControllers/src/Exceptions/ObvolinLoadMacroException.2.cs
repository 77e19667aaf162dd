/*
 * Defines an exception that can carry a macro file name along with a message and an inner
 * exception.
 */
using System;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Exceptions
{
    class ObvolinLoadMacroException : ObvolinException
    {
        /// <summary>
        /// Starts as an empty string, so the two shorter constructors leave the file name empty
        /// rather than null.
        /// </summary>
        private string macroFilename=string.Empty;
        
        public ObvolinLoadMacroException()
            : base()
        {
        }

        public ObvolinLoadMacroException(string message)
            : base(message)
        {
        }

        public ObvolinLoadMacroException(string message, string filename, System.Exception innerException)
            : base(message, innerException)
        {
            MacroFilename = filename;
        }

        public string MacroFilename
        {
            get { return macroFilename; }
            set { macroFilename = value; }
        }
    }
}
