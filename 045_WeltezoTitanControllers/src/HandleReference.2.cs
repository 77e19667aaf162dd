/*
 * Represents a handle position by group, page and index, without any live state of its own.
 * Claiming it throws, its Info is always null, registering info clients does nothing and saving
 * throws, so it cannot be owned or persisted. The constructor that takes a controller works out
 * the page again when the source's group name differs from its group.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Xml;

    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Info;

    /// <summary>
    /// Wrapper for the handle that does not represent 
    ///  anything and can return a clone of instead
    /// </summary>
    public class HandleReference : Handle
	{
        #region XML Serialisation
        public const string XmlNodeName = "handleReference";
        #endregion

        #region Constructors (5)

        public HandleReference()
        { }
        public HandleReference(string group, int page, int index)
            : base(group, page, index)
        {
        }

        public HandleReference(HandleGroup group, int index)
            : base(group, index)
        {
        }


        public HandleReference(Handle source) : base(source.Group, source.Page, source.Index) 
        { 
        }

        /// <summary>
        /// Passes the group name rather than the group. When the two differ, the page is looked up
        /// again within the named group, so the page follows that group's numbering, and a
        /// controller argument is required.
        /// </summary>
        public HandleReference(Handle source, HandleController controller) : base(source.GroupName, source.Page, source.Index) 
        { 
            if (source.GroupName == source.Group)
            {
                return;
            }
            
            if (controller == null)
            {
                throw new ArgumentNullException("controller", "Handle controller must be specified to retrieve the handle reference of an interlaced group.");
            }

            HandleGroup group = source.Controller.Group(source.GroupName);
            this.Page = group.GetHandlePageIndex(source);
        }

        #endregion Constructors

        #region Properties (2)
        /// <summary>
        /// Setting false passes through; setting true raises InvalidOperationException.
        /// </summary>
        public override bool Claimed
        {
            get
            {
                return base.Claimed;
            }
            internal set
            {
                base.Claimed = value;

                if (value)
                {
                    throw new System.InvalidOperationException("You cannot claim a HandleReference"); 
                }
            }
        }

        /// <summary>
        /// A reference holds no state information, so callers always get null.
        /// </summary>
        public override StateInfo Info
        {
            get { return null; }
        }
        #endregion

        #region Methods (3)

        public override void RegisterInfoClient(object client)
        {
        }

        public override void DeRegisterInfoClient(object client)
        {
        }

        /// <summary>
        /// Writing a reference to XML is refused.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            throw new System.InvalidOperationException("You cannot save a HandleReference");
        }
        #endregion

        #region Serialisation and Operators (2)

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        /// <summary>
        /// Changes the operand in place: a reference at index 3 becomes index 4, and the same
        /// object is returned, so other holders of it see the change. Page and group are left as
        /// they are.
        /// </summary>
        public static HandleReference operator++(HandleReference targetHandle)
        {
            targetHandle.Index += 1;
            return targetHandle;
        }
        #endregion Serialisation and Operators
    }
}
