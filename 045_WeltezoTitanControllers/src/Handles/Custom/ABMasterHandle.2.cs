using Weltezo.Titan.Controllers;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A master handle with its own node name "abMasterHandle" and path segment, so its key profile
    /// and saved XML are kept apart from plain masters.
    /// </summary>
    public class ABMasterHandle : MasterHandle
    {
        #region Constructors
        /// <summary>
        /// Default Constructor for a Master handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        public ABMasterHandle(string group, int page, int index, AcwMaster type, int titanId)
            : base(group, page, index, type, titanId)
        {
        }

        /// <summary>
        /// Default Constructor for a Master handle
        /// </summary>
        /// <param name="group"></param>
        /// <param name="index"></param>
        public ABMasterHandle(string group, int page, int index, int titanId)
            : base(group, page, index, titanId)
        {
        }

        /// <summary>
        /// Default protected constructor
        /// </summary>
        protected ABMasterHandle() : base() { }

        /// <summary>
        /// Creates a new instance of the Master class
        /// </summary>
        /// <param name="node"></param>
        /// <param name="controller"></param>
        public ABMasterHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        #endregion
        private const string handleName = "ABMaster";
        /// <summary>
        /// Hides MasterHandle.XmlNodeName; the override of VirtualXmlNodeName below is what makes
        /// save and load use it.
        /// </summary>
        public new const string XmlNodeName = "abMasterHandle";
        public override string HandleName
        {
            get
            {
                return handleName;
            }
        }
        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }
        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }


    }
}
