using System;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// This represents a Titan ABMaster handle
    /// </summary>
    public class ABMasterHandle : MasterHandle
    {
        #region Fields
        /// <summary>
        /// The default handle name for all instances of ABMasterHandle.
        /// </summary>
        private const string handleName = "ABMaster";
        /// <summary>
        /// The Xml node name of xml nodes that will be created from this class.
        /// </summary>
        public const string XmlNodeName = "abMasterHandle";
        #endregion // Fields

        #region Constructors
        public ABMasterHandle(string group, int page, int index, Branolia.Titan.BranoliaMaster type, int titanId)
            : base(group, page, index, type, titanId)
        {
        }

        public ABMasterHandle(string group, int page, int index, int titanId)
            : base(group, page, index, titanId)
        {
        }

        /// <summary>
        /// Parameterless construction is open only to subclasses.
        /// </summary>
        protected ABMasterHandle() { }

        public ABMasterHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }


        /// <summary>
        /// The cast selects the MasterHandle copy constructor.
        /// </summary>
        public ABMasterHandle(ABMasterHandle handle) : base((MasterHandle)handle)
        {
        }


        public ABMasterHandle(Branolia.Titan.Handles.BranoliaHandle handle, HandleController controller)
            : base(handle, controller)
        {
        }


        #endregion

        #region Properties

        /// <summary>
        /// The same name is used as the path suffix in BuildHandlePath.
        /// </summary>
        public override string HandleName
        {
            get { return handleName; }
        }
        #endregion // Properties

        protected override string BuildHandlePath()
        {
            // Appends the handle name to the inherited path, e.g. "<base path>.ABMaster".
            return String.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }
        public override string VirtualXmlNodeName
        {
            // Every instance reports the constant node name "abMasterHandle".
            get { return XmlNodeName; }
        }
    }
}
