namespace Weltezo.Acw.Titan.Clients
{
	using System;
    using System.ServiceModel;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan.Handles;

    /// <summary>
	/// Event args for when a handle has been released (same for a delete).
	/// </summary>
    public class HandleReleasedEventArgs : EventArgs
    {
        /// <summary>
        /// The released handle object
        /// </summary>
        /// <remarks>
        /// This object may have been modified, if the releasing client elected not to commit their changes;
        ///  clients using handles for read-only purposes should be aware of this semantic, and note that in this
        ///  scenario the handle update events have also been generated (ie; they are not additional to one another).
        /// </remarks>
        private AcwHandle handle;
        /// <summary>
        /// The released handle object
        /// </summary>
        /// <remarks>
        /// This object may have been modified, if the releasing client elected not to commit their changes;
        ///  clients using handles for read-only purposes should be aware of this semantic, and note that in this
        ///  scenario the handle update events have also been generated (ie; they are not additional to one another).
        /// </remarks>
        public virtual AcwHandle Handle
        {
            // The same instance is returned that was stored, with no copy made, so a handler that
            // changes it changes the object every other subscriber sees.
            get
            {
                return this.handle;
            }
            set
            {
                this.handle = value;
            }
        }
        
        /// <summary>
        /// The string section, obtained from Show.htm, that provides useful UI info about the handle object
        /// </summary>
        private string showSection;
        /// <summary>
        /// The string section, obtained from Show.htm, that provides useful UI info about the handle object
        /// </summary>
        public virtual string ShowSection
        {
            // May be null if the sender never set it; UI code should allow for that.
            get
            {
                return this.showSection;
            }
            set
            {
                this.showSection = value;
            }
        }
        
        /// <summary>
        /// Client Id of the client that originally took the handle
        ///  (Or most recent, if it's been reserved multiple times).
        /// </summary>
        private AcwClientId clientId;
        /// <summary>
        /// Client Id of the client that originally took the handle
        ///  (Or most recent, if it's been reserved multiple times).
        /// </summary>
        public virtual AcwClientId ClientId
        {
            // When the handle was reserved more than once, this holds the most recent reserver, so
            // it cannot be used to find the first owner.
            get
            {
                return this.clientId;
            }
            set
            {
                this.clientId = value;
            }
        }
        
        /// <summary>
        /// Flag, set and consumed internally by the servers via Handle Managers, to determine whether the
        ///  released object had had its Delete() method invoked.
        /// </summary>
        private bool deleted;
        /// <summary>
        /// Flag, set and consumed internally by the servers via Handle Managers, to determine whether the
        ///  released object had had its Delete() method invoked.
        /// </summary>
        public virtual bool Deleted
        {
            // Read this before acting on Handle: true means the released object was deleted, so it
            // should be dropped rather than refreshed. Per the field comment, the servers set and
            // read it through Handle Managers, so clients should treat it as read-only.
            get
            {
                return this.deleted;
            }
            set
            {
                this.deleted = value;
            }
        }
    }
}
