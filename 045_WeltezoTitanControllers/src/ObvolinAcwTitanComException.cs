/*
 * Internal exception type with no state of its own; each constructor forwards its message, inner
 * exception or serialization data unchanged to ObvolinException.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
    internal class ObvolinAcwTitanComException : ObvolinException
    {
        public ObvolinAcwTitanComException()
        { }

        public ObvolinAcwTitanComException(string message)
            : base(message)
        { }

        public ObvolinAcwTitanComException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor, used when the exception is rebuilt from SerializationInfo.
        /// </summary>
        protected ObvolinAcwTitanComException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
