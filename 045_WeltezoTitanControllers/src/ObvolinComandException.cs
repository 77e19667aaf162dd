using System;
using System.Runtime.Serialization;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Base for command errors; ObvolinCommandParseException derives from it, so catching this also
    /// catches parse errors.
    /// </summary>
    internal class ObvolinComandException : ObvolinException
    {
        public ObvolinComandException()
        { }

        public ObvolinComandException(string message)
            : base(message)
        { }

        public ObvolinComandException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected ObvolinComandException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
