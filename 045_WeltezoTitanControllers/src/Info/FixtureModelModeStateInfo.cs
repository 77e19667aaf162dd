using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Fixture model/mode state
    /// </summary>
    public class FixtureModelModeStateInfo : StateInfo
    {
        /// <summary>
        /// The fixture model/mode information.
        /// </summary>
        private AcwFixtureModelModeInformation info;

        /// <summary>
        /// Stores the fixture model/mode information for this state.
        /// </summary>
        /// <value>The fixture model/mode information.</value>
        public AcwFixtureModelModeInformation Info
        {
            get { return info; }
            // This is a plain setter with no Updated. FixtureStateInfo listens to this state's
            // Updated, so replacing Info here does not reach fixture listeners.
            set { info = value; }
        }
    }
}
