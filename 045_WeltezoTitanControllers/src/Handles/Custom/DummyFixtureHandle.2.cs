namespace Weltezo.Titan.Controllers.Handles.Custom
{
    using System.Xml;

    /// <summary>
    /// A handle that represents a fixture that is not loaded in the store
    /// </summary>
    internal class DummyFixtureHandle : FixtureHandle
    {
        /// <summary>
        /// The name of the handle type
        /// </summary>
        private const string handleName = "Dummy";

        /// <summary>
        /// The xml node name
        /// </summary>
        public new const string XmlNodeName = "dummyFixtureHandle";

        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureHandle"/> class.
        /// </summary>
        /// <remarks>
        /// This is a protected constructor used to prevent the default constructor from being called.
        /// </remarks>
        protected DummyFixtureHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyFixtureHandle" /> class.
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="node">The node</param>
        public DummyFixtureHandle(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DummyFixtureHandle" /> class.
        /// </summary>
        /// <param name="fixtureId">The titan id</param>
        public DummyFixtureHandle(int fixtureId) : base("Unassigned", 0, 0, fixtureId)
        {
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
            // Adds "Dummy" to the fixture path, so dummy handles never share a path with real
            // fixture handles.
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
                // Sealed so that subclasses cannot change the XML node this handle is saved under.
                return XmlNodeName;
            }
        }
    }
}
