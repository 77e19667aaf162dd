using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Handle of a specific fixture control in a cue
    /// </summary>
    public class CueControlHandle : FixtureControlHandle
    {
        /// <summary>
        /// A private field containing the name of this handle type.
        /// </summary>
        private const string handleName = "CueFixtureControl";

        /// <summary>
        /// The ID of the cue this handle refers to.
        /// </summary>        
        protected int cueId;

        /// <summary>
        /// Protected constructor used by derived handles.
        /// </summary>
        protected CueControlHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CueControlHandle"/> class.
        /// </summary>
        /// <param name="cueId">The ID of the cue this handle refers to.</param>
        /// <param name="fixtureId">The ID of the fixture this handle refers to.</param>
        /// <param name="controlId">The ID of the control this handle refers to.</param>
        public CueControlHandle(int cueId, int fixtureId, int controlId)
            : base(fixtureId, controlId)
        {
            // The fixture, control and "Unassigned" group are set by the base constructor before
            // this runs.
            this.cueId = cueId;
        }

        /// <summary>
        /// Gets the ID of the cue this handle refers to.
        /// </summary>
        /// <value>The cue ID.</value>
        public int CueId { get { return cueId; } }

        /// <summary>
        /// Gets the value of the the handle name as parsed by Titan.
        /// </summary>
        /// <value>The name of the handle.</value>
        public override string HandleName { get { return CueControlHandle.handleName; } }

        /// <summary>
        /// Builds this Handle's path, appending the handle name to the existing path provided by its base Handle class.
        /// </summary>
        /// <returns>The path to this control.</returns>
        protected override string BuildHandlePath()
        {
            // This appends "CueFixtureControl" after the base's "FixtureControl", so the path
            // carries both names in that order.
            return string.Format("{0}.{1}", base.BuildHandlePath(), CueControlHandle.handleName);
        }
    }
}
