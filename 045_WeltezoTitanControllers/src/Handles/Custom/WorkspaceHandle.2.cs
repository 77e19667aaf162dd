/*
 * Handle that names a workspace by an integer Id, which is also exposed as TitanId. Its path adds
 * ".Workspace" to the base handle path, so a base path "X" becomes "X.Workspace". In XML the Id is
 * written as an "id" attribute after the base attributes. On load, a missing or non-integer id
 * throws; for example, id="12" gives Id 12 and id="abc" throws.
 */
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;


namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Workspace reference
    /// </summary>
	public class WorkspaceHandle : Handle, ITitanItemHandle, ITitanItemHandle<int>
	{
		protected WorkspaceHandle()
			: base ()
		{
		}

        /// <summary>
        /// Group, page and index go to the base handle; the id is kept here.
        /// </summary>
        public WorkspaceHandle(string group, int page, int index, int id)
            : base(group, page, index)
        {
            this.Id = id;
        }

        public WorkspaceHandle(HandleController handleController, XmlNode node)
            : base (handleController, node)
        {
        }

        #region Properties
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; set; }
        #endregion

        private const string handleName = "Workspace";
        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }
        /// <summary>
        /// Gets the default assign group for virtual handles
        /// </summary>
        public override string DefaultAssignGroup
        {
            get
            {
                return "Workspaces";
            }
        }
        /// <summary>
        /// Used as the virtual XML node name returned below.
        /// </summary>
        public const string XmlNodeName = "workspaceHandle";
        /// <summary>
        /// Gets the name of the xml node for this type if the handle is virtual
        /// </summary>
        /// <value>The name of the virtual XML node.</value>
        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        #region Xml Persistence
        protected override void SaveAttributes(XmlWriter writer)
        {
            base.SaveAttributes(writer);
            writer.WriteAttributeString("id", this.Id.ToString());
        }

        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);
            int id;
            // The attribute is read through the XPath "@id" on the loaded node.
            XmlNode idNode = node.SelectSingleNode("@id");
            if ((idNode != null) && int.TryParse(idNode.Value, out id))
            {
                this.Id = id;
            }
            else
            {
                throw new General.ExceptionHandling.ObvolinLoadShowException("Tried to load a workspace handle with no id");
            }
        }
        #endregion

        #region ITitanItemHandle Members

        public int TitanId
        {
            get { return this.Id; }
        }

        #endregion
    }
}
