using System.Linq;

using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A group handle imported from another show, which records the show it came from.
    /// </summary>
    public class ImportGroupHandle: GroupHandle, IImportHandle
    {
        #region Private Members
        /// <summary>
        /// The name of the handle type
        /// </summary>
        private const string handleName = "ImportGroup";

        /// <summary>
        /// The xml node name
        /// </summary>
        public new const string XmlNodeName = "importGroupHandle";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportGroupHandle"/> class.
        /// </summary>
        /// <remarks>
        /// This is a protected constructor used to prevent the default constructor from being called.
        /// </remarks>
        protected ImportGroupHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportGroupHandle"/> class.
        /// </summary>
        /// <param name="group">The group associated with the memory</param>
        /// <param name="page">The page the memory appears on</param>
        /// <param name="index">The relative position of the current memory<see cref="int" /></param>
        /// <param name="groupId">The titan id of the memory</param>
        /// <param name="showId">The show identifier.</param>
        public ImportGroupHandle(string group, int page, int index, int groupId, AcwShowId showId)
            : base(group, page, index, groupId)
        {
            // Records the source show. The group id is the Titan id in that show.
            ShowId = showId;
        }
        #endregion

        #region GroupHandle Properties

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
            // Adds "ImportGroup" after the base group path ending in ".Group", e.g.
            // "<path>.Group.ImportGroup".
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        #endregion

        /// <summary>
        /// Gets or sets the show identifier.
        /// </summary>
        /// <value>The show identifier.</value>
        public AcwShowId ShowId { get; set; }
    }
}
