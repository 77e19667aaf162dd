/*
 * Declares an exception type with no members of its own; each constructor passes its arguments
 * unchanged to the menu error base exception.
 */
using Weltezo.Menus;
using System;
using System.Runtime.Serialization;

namespace Weltezo.Titan.Controllers
{
    class ObvolinTrackWorkspaceInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinTrackWorkspaceInUseException() { }

        public ObvolinTrackWorkspaceInUseException(string message) : base( message) { }

        public ObvolinTrackWorkspaceInUseException(string message, Exception innerException) : base( message,innerException) { }

        /// <summary>
        /// Rebuilds an instance from serialized data; being protected, it is reached through
        /// serialization or subclasses, not called directly.
        /// </summary>
        protected ObvolinTrackWorkspaceInUseException(SerializationInfo info, StreamingContext context) : base( info, context) { }
    }
}
