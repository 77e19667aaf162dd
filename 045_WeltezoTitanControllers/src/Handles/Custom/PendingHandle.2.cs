using System;
using System.Xml;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// Stands in at a group, page and index position for a handle not yet assigned. It holds no
    /// legend, notes, colour or state.
    /// </summary>
    public class PendingHandle	:	Handle
    {
        #region Static class fields
        public const string XmlNodeName = "pendingHandle";
        #endregion

        #region Constructors

        public PendingHandle( string group, int page, int index )
            : base(group, page, index)
        {
        }

        public PendingHandle(HandleGroup group, int index)
            : base(group, index)
        {
        }

        /// <summary>
        /// Creates a pending handle at the position of the Handle that is provided.
        /// </summary>
        public PendingHandle(Handle source) : base( source.Group, source.Page, source.Index )
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the name of this Handle.
        /// </summary>
        public override string HandleName {
            get {
                return "Pending";
            }
        }

        /// <summary>
        /// Builds the group and index string for this Handle.
        /// </summary>
        protected override string BuildHandlePath()
        {
            // The path ignores group, page and index, so every pending handle gets the same path,
            // "Handle.Pending". HandlePath is stored as well as returned.
            HandlePath = "Handle." + HandleName;
            return HandlePath;
        }

        /// <summary>
        /// Gets the current description to show
        /// </summary>
        public override string Description
        {
            get
            {
                return "Pending Handle";
            }
        }

        public override string GetDescription(bool shortLegend)
        {
            // shortLegend makes no difference; both forms return "Pending Handle".
            return Description;
        }

        public override string Legend
        {
            get
            {
                return string.Empty;
            }

            // Assigned values are discarded, so Legend still reads empty after a set.
            set
            {
                // Do nothing.
            }
        }
    
        /// <summary>
        /// Gets the full descrption including page and group information.
        /// </summary>
        /// <returns>A string with the full description for this handle</returns>
        public override string GetNotesDescription()
        {
            // Always empty, since Notes never holds a value.
            return Notes;
        }

        /// <summary>
        /// This is the note for the user.
        /// </summary>
        public override string Notes
        {
            get
            {
                return string.Empty;
            }

            // Assigned notes are discarded, so Notes always reads empty.
            set
            {
                // Do nothing.
            }
        }
        #endregion

        #region Public Methods

        public override AcwColour GetHaloColour(HandleHaloView haloView)
        {
            // Returns the same empty colour for every halo view.
            return AcwColour.Empty;
        }

        /// <summary>
        /// Gets an information object, which can be registered to receive updates when the on state changes.
        /// </summary>
        public override StateInfo Info {
            get {
                // Callers get null here, not a StateInfo, so anything reading Info must handle
                // null.
                return null;
            }
        }
        /// <summary>
        /// Registers a client to receive asynchornous information.
        /// </summary>
        /// <param name="client"></param>
        public override void RegisterInfoClient(object client)
        {
            // Do Nothing
        }

        /// <summary>
        /// DeRegisters a client to receive asynchornous information.
        /// </summary>
        /// <param name="client"></param>
        public override void DeRegisterInfoClient(object client)
        {
            // Do nothing
        }
        /// <summary>
        /// Writes this handle to the given writer as XML
        /// </summary>
        /// <param name="writer">
        /// The XmlWriter to write the XML
        /// </param>
        public override void Save(XmlWriter writer)
        {
            // Deliberately no persitence
        }
        #endregion

        #region Types

        /// <summary>
        /// Reports a node name even though Save writes nothing for this handle.
        /// </summary>
        public override string VirtualXmlNodeName { 
            get {
                return XmlNodeName;
            }
        }
        #endregion
    }
}
