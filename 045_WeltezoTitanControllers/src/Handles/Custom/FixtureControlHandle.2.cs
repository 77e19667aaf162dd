using System;

using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Handle to a specific fixture and control
    /// </summary>
    public class FixtureControlHandle : Handle
    {
        /// <summary>
        /// A private field containing the name of this handle type.
        /// </summary>
        private const string handleName = "FixtureControl";

        /// <summary>
        /// The ID of the fixture this handle refers to.
        /// </summary>
        protected int fixtureId;
        /// <summary>
        /// The ID of the control this handle refers to.
        /// </summary>
        protected int controlId;

        /// <summary>
        /// Protected constructor used by derived handles.
        /// </summary>
        protected FixtureControlHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureControlHandle"/> class.
        /// </summary>
        /// <param name="fixtureId">The ID of the fixture this handle refers to.</param>
        /// <param name="controlId">The ID of the control this handle refers to.</param>
        public FixtureControlHandle(int fixtureId, int controlId)
        {
            // The IDs are stored as given with no range check; the handle only names a fixture and
            // control and does not confirm they exist.
            this.fixtureId = fixtureId;
            this.controlId = controlId;

            // Every handle built through this constructor starts in the "Unassigned" group. The
            // protected constructor leaves Group to the derived handle.
            Group = "Unassigned";
        }

        public FixtureControlHandle(FixtureControlHandle handle) : base(handle)
        {
            this.fixtureId = handle.FixtureId;
            this.controlId = handle.ControlId;
        }

        public FixtureControlHandle(Weltezo.Acw.Titan.Handles.AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        /// <summary>
        /// Gets the ID of the fixture this handle refers to.
        /// </summary>
        /// <value>The fixture ID.</value>
        public int FixtureId { get { return fixtureId; } }
        /// <summary>
        /// Gets the ID of the control this handle refers to.
        /// </summary>
        /// <value>The control ID.</value>
        public int ControlId { get { return controlId; } }

        /// <summary>
        /// Returns the Fixture State Information associated with this handle.
        /// </summary>
        /// <value>The fixture state information.</value>
        public IControlStateInfo Info { get { return base.Info as IControlStateInfo; } }

        /// <summary>
        /// Gets the value of the the handle name as parsed by Titan.
        /// </summary>
        /// <value>The name of the handle.</value>
        public override string HandleName { get { return FixtureControlHandle.handleName; } }

        /// <summary>
        /// Builds this Handle's path, appending the handle name to the existing path provided by its base Handle class.
        /// </summary>
        /// <returns>The path to this control.</returns>
        protected override string BuildHandlePath()
        {
            // The path nests. Each level appends its own name to the path from its base, so a
            // derived handle's path ends in the names of the whole chain.
            return string.Format("{0}.{1}", base.BuildHandlePath(), FixtureControlHandle.handleName);
        }

        /// <summary>
        /// Creates a friendly string representation of this FixtureControlHandle instance.
        /// </summary>
        /// <returns>A System.String containing a friendly description of this FixtureControlHandle instance.</returns>
        public override string ToString()
        {
            // This uses the private name "FixtureControl" even in derived handles, so a
            // CueControlHandle also prints as FixtureControl.
            return string.Format("{0} Fixture:{1} Control:{2}", FixtureControlHandle.handleName, FixtureId, ControlId);
        }
    }
}
