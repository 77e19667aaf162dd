namespace Weltezo.Titan.Controllers.Info
{
    using Weltezo.Acw.Titan;

    /// <summary>
    /// State info for the fixture type mode.
    /// </summary>
    /// <remarks>
    /// Identified by fixture model mode id.
    /// </remarks>
    public class FixtureModelModeStateInfo: StateInfo
    {
        /// <summary>
        /// Stays null until the first successful fetch.
        /// </summary>
        private AcwFixtureModelModeInformation info;
        /// <summary>
        /// The fixture type information. This can be null if it's not been retrieved from the server.
        /// </summary>
        public AcwFixtureModelModeInformation Info
        {
            get { return info; }
            set { info = value; }
        }
    }
}
