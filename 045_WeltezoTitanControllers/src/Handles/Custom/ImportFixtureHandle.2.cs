namespace Weltezo.Titan.Controllers.Handles.Custom
{
    using System;
    using System.Collections.Generic;

    using Weltezo.Acw.Titan.Show;

    /// <summary>
    /// A handle that represents a fixture that was imported from another console
    /// </summary>
    public class ImportFixtureHandle : FixtureHandle, IImportHandle
    {
        #region Private Members
        /// <summary>
        /// The name of the handle type
        /// </summary>
        private const string handleName = "ImportFixture";

        /// <summary>
        /// The xml node name
        /// </summary>
        public new const string XmlNodeName = "importFixtureHandle";

        /// <summary>
        /// Changed only through IsMapped. Nothing here raises ImportMappingChanged, so callers must
        /// call RaiseImportMappingChanged themselves.
        /// </summary>
        private bool isMapped;
        /// <summary>
        /// Null until it is assigned. The getter hands out the same list, not a copy.
        /// </summary>
        private List<int> mappedUserNumbers; 
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureHandle"/> class.
        /// </summary>
        /// <remarks>
        /// This is a protected constructor used to prevent the default constructor from being called.
        /// </remarks>
        protected ImportFixtureHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportFixtureHandle"/> class.
        /// </summary>
        /// <param name="group">The group associated with the memory</param>
        /// <param name="page">The page the memory appears on</param>
        /// <param name="index">The relative position of the current memory<see cref="int" /></param>
        /// <param name="fixtureId">The titan id of the memory</param>
        /// <param name="showId">The show identifier.</param>
        public ImportFixtureHandle(string group, int page, int index, int fixtureId, AcwShowId showId)
            : base(group, page, index, fixtureId)
        {
            // Records which show the fixture came from, so imported handles can be told apart by
            // source.
            ShowId = showId;
        }
        #endregion

        #region FixtureHandle Properties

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
            // Adds "ImportFixture" after the fixture path, keeping import handle paths apart from
            // plain fixture handles.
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
                // Sealed here, so every import fixture handle is saved under importFixtureHandle.
                return XmlNodeName;
            }
        }
        #endregion

        #region IImportHandle Members
        /// <summary>
        /// Gets the show identifier.
        /// </summary>
        /// <value>The show identifier.</value>
        public AcwShowId ShowId { get; set; }

        #endregion
        #region Import Mapping
        public event EventHandler ImportMappingChanged;

        public void RaiseImportMappingChanged()
        {
            if (this.ImportMappingChanged != null)
            {
                // Raised with null event args, so handlers must not rely on the args.
                this.ImportMappingChanged(this, null);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the handle is mapped
        /// </summary>
        public bool IsMapped
        {
            get
            {
                return this.isMapped;
            }
            set
            {
                if (this.isMapped != value)
                {
                    this.isMapped = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the mapped user numbers.
        /// </summary>
        public List<int> MappedUserNumbers
        {
            get
            {
                return mappedUserNumbers;
            }
            set
            {
                mappedUserNumbers = value;
            }
        }
        #endregion
    }
}
