namespace Weltezo.Acw.Titan.Handles
{
    /// <summary>
    /// Event data for a single handle within a show section.
    /// </summary>
    public class AcwHandleEventArgs : AcwShowSectionEventArgs
    {
        public AcwHandleEventArgs(AcwHandle handle, string showSection, AcwClientId clientId)
            : base(showSection, clientId)
        {
            AcwHandle = handle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandleEventArgs"/> class.
        /// </summary>
        public AcwHandleEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the handle.
        /// </summary>
        /// <value>The handle.</value>
        public AcwHandle AcwHandle { get; set; }
    }

    /// <summary>
    /// Event data for moving a handle between locations. When IsSwap is set, the destination handle
    /// is meant to go to the source location.
    /// </summary>
    public class AcwHandleMoveEventArgs : AcwShowSectionEventArgs
    {
        public AcwHandleMoveEventArgs(AcwHandleLocation source, AcwHandleLocation destination, bool isSwap, string showSection, AcwClientId clientId)
            : base(showSection, clientId)
        {
            this.SourceLocation = source;
            this.DestinationLocation = destination;
            this.IsSwap = isSwap;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwHandleMoveEventArgs"/> class.
        /// </summary>
        public AcwHandleMoveEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the source location.
        /// </summary>
        /// <value>The source location.</value>
        public AcwHandleLocation SourceLocation { get; set; }

        /// <summary>
        /// Gets or sets the destination location.
        /// </summary>
        /// <value>The destination location.</value>
        public AcwHandleLocation DestinationLocation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is swap.
        /// </summary>
        /// <value><c>true</c> if this instance is swap; otherwise, <c>false</c>.</value>
        public bool IsSwap { get; set; }
    }
}
