namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Runtime.Serialization;
    using Weltezo.General.ExceptionHandling;

    /// <summary>
    /// The ObvolinPanelRestartException class is thrown when a panel is restarted - this is used in the context of a controller
    /// not existing any more because the panel has been restarted (which would, in normal 
    /// code have terminated the lifetime of the controller).
    /// </summary>
    public class ObvolinPanelRestartException : ObvolinException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinPanelRestartException"/> class.
        /// </summary>
        public ObvolinPanelRestartException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinPanelRestartException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public ObvolinPanelRestartException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinPanelRestartException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The exception being wrapped.</param>
        public ObvolinPanelRestartException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvolinPanelRestartException"/> class.
        /// </summary>
        /// <param name="info">Info on the serialized object.</param>
        /// <param name="context">Context in the serialized object.</param>
        protected ObvolinPanelRestartException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
