/*
 * Event arguments for a handle moving from a source location to a destination, with a flag for
 * swaps; the show section and client id go to the base class.
 */
namespace Weltezo.Branolia.Titan.Handles
{
    public class BranoliaHandleMoveEventArgs : BranoliaShowSectionEventArgs
    {
        public BranoliaHandleMoveEventArgs(BranoliaHandleLocation source, BranoliaHandleLocation destination, bool isSwap, string showSection, BranoliaClientId clientId)
            : base(showSection, clientId)
        {
            this.SourceLocation = source;
            this.DestinationLocation = destination;
            this.IsSwap = isSwap;
        }

        /// <summary>
        /// Leaves both locations and IsSwap at their defaults until set.
        /// </summary>
        public BranoliaHandleMoveEventArgs()
        { }

        public BranoliaHandleLocation SourceLocation { get; set; }

        public BranoliaHandleLocation DestinationLocation { get; set; }

        public bool IsSwap { get; set; }
    }
}
