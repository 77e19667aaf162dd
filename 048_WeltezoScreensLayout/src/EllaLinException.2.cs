namespace Weltezo.Screens.Layout
{
    using System;
    using System.Runtime.Serialization;
    using Weltezo.General.ExceptionHandling;

    /// <summary>
    /// Obvolin screen exception.
    /// </summary>
    internal class EllaLinException : ObvolinException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Layout.EllaLinException"/> class.
        /// </summary>
        public EllaLinException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Layout.EllaLinException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public EllaLinException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Layout.EllaLinException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public EllaLinException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Layout.EllaLinException"/> class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected EllaLinException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
