using System.Xml;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A handle that represents a attribute group
    /// </summary>
    public class GroupHandle : Handle, ILevelMatchHandle, ITitanItemHandle<int>
    {
        #region Private Members
        /// <summary>
        /// theGroup The name of the group that will be used to assign this memory too
        /// </summary>
        private const string defaultAssignGroup = "Groups";

        /// <summary>
        /// The name of the handle type
        /// </summary>
        private const string handleName = "Group";

        /// <summary>
        /// The xml node name
        /// </summary>
        public new const string XmlNodeName = "groupHandle";
        #endregion

        #region Private Members

        /// <summary>
        /// The old Group ID in fixed positions by user id.
        /// </summary>
        protected int fixtureGroupUserId;

        /// <summary>
        /// Should be true where the old Id is saved - false otherwise
        /// </summary>
        private bool loadedFromOldFile;

        /// <summary>
        /// Whether the handle has been matched to the fixture list
        /// </summary>
        protected bool isMatched;


        #region OldFileFormatUserId property
        /// <summary>
        /// Gets or sets the old file format user id.
        /// </summary>
        /// <value>The old file format user id.</value>
        public int OldFileFormatUserId
        {
            get { return this.fixtureGroupUserId; }
            set { this.fixtureGroupUserId = value; }
        }
        #endregion // OldFileFormatUserId property

        #region LoadedFromOldFile property
        /// <summary>
        /// Gets or sets the loaded from old file.
        /// </summary>
        /// <value>The loaded from old file.</value>
        public bool LoadedFromOldFile
        {
            get { return this.loadedFromOldFile; }
            set { this.loadedFromOldFile = value; }
        }
        #endregion // LoadedFromOldFile property

        #region GroupId property
        /// <summary>
        /// -1 until a Titan group id is known, either from a constructor or from the groupTitanId
        /// attribute.
        /// </summary>
        public int GroupId
        {
            get { return this.groupId; }
            set { this.groupId = value; }
        }

        /// <summary>
        /// The actual titan Group id if the Group has been loaded
        /// </summary>
        protected int groupId = -1;
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupHandle"/> class.
        /// </summary>
        /// <remarks>
        /// This is a protected constructor used to prevent the default constructor from being called.
        /// </remarks>
        protected GroupHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupHandle"/> class.
        /// </summary>
        /// <param name="group">The group associated with the memory</param>
        /// <param name="page">The page the memory appears on</param>
        /// <param name="index">The relative position of the current memory<see cref="int"/></param>
        public GroupHandle(string group, int page, int index, int groupId)
            : base(group, page, index)
        {
            this.groupId = groupId;
        }

        public GroupHandle(HandleGroup group, int index, int groupId)
            : base(group, index)
        {
            this.groupId = groupId;
        }

        /// <summary>
        /// Ids are filled in by LoadAttributes through the base constructor. GroupId stays -1 if
        /// the node has no groupTitanId.
        /// </summary>
        public GroupHandle(HandleController handleController, XmlNode node)
            : base(handleController, node)
        {
        }
        #endregion

        public new GroupStateInfo Info
        {
            // Null if the base info is not a GroupStateInfo.
            get { return base.Info as GroupStateInfo; }
        }

        #region GroupHandle Properties

        /// <summary>
        /// Gets a value indicating the default grouping to use when assigning this memory
        /// </summary>
        /// <value>The default assign group.</value>
        public override string DefaultAssignGroup
        {
            get
            {
                return defaultAssignGroup;
            }
        }

        /// <summary>
        /// Gets the name associated with the handle type
        /// </summary>
        /// <value>The name associated with the handle</value>
        public override string HandleName
        {
            get
            {
                return handleName;
            }
        }

        /// <summary>
        /// Builds the handle path.
        /// </summary>
        /// <returns>The path for the current handle</returns>
        protected override string BuildHandlePath()
        {
            // Adds "Group" to the base path. Subclasses add their own suffix after this one.
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        /// <summary>
        /// Gets the name of the virtual XML node.
        /// </summary>
        /// <value>The name of the virtual XML node.</value>
        public sealed override string VirtualXmlNodeName
        {
            get
            {
                // Sealed, so ImportGroupHandle is also saved under groupHandle.
                return XmlNodeName;
            }
        }
        #endregion

        #region Xml Load/Store methods

        /// <summary>
        /// Saves the attributes.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void SaveAttributes(XmlWriter writer)
        {
            // Only the Titan id is written. The old groupId user id is read but never saved, so a
            // file saved again loses it.
            writer.WriteAttributeString("groupTitanId", this.groupId.ToString());
            base.SaveAttributes(writer);
        }

        /// <summary>
        /// Loads the attributes.
        /// </summary>
        /// <param name="node">The node.</param>
        protected override void LoadAttributes(XmlNode node)
        {
            base.LoadAttributes(node);

            // Old Group ID
            XmlNode groupNode = node.SelectSingleNode("@groupId");
            // An old file stores a user id under groupId. Reading it sets LoadedFromOldFile so the
            // id can be mapped later. int.Parse throws on text that is not a number.
            if (groupNode != null)
            {
                this.fixtureGroupUserId = int.Parse(groupNode.Value);
                this.LoadedFromOldFile = true;
            }

            // When both attributes are present, groupTitanId sets the Titan id and groupId sets
            // only the old user id.
            groupNode = node.SelectSingleNode("@groupTitanId");
            if (groupNode != null)
            {
                this.groupId = int.Parse(groupNode.Value);
            }
        }
        #endregion

        #region ILevelMatchHandle Members

        /// <summary>
        /// Gets whether the handle has been matched to the fixture list
        /// </summary>
        public bool IsMatched
        {
            get
            {
                return this.isMatched;
            }
            set
            {
                this.isMatched = value;
            }
        }

        /// <summary>
        /// Leaving the page resets the handle matching process
        /// </summary>
        internal override void LeavingCurrentPage()
        {
            // The match is cleared before the base method runs, so returning to the page starts
            // matching again.
            this.IsMatched = false;
            base.LeavingCurrentPage();
        }
        #endregion

        #region ITitanItemHandle<int> Members

        public int TitanId
        {
            get
            {
                // The Titan id is the group id, -1 while the group is not loaded.
                return this.GroupId;
            }
        }

        #endregion
    }
}
