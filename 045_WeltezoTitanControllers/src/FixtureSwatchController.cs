namespace Weltezo.Titan.Controllers
{
    using System.ServiceModel;
    using System.Diagnostics;
    using Weltezo.Acw.Titan;
    using General.ExceptionHandling;
    using Titan.Controllers.Handles;
    using Titan.Controllers.Info;

    /// <summary>
    /// Caches fixture swatch bitmaps keyed by swatch id and refreshes an entry whenever the parent
    /// FixtureController reports that the swatch changed.
    /// </summary>
    public class FixtureSwatchController : InfoController<int>
    {
        private FixtureController parent;

        /// <summary>
        /// Creates a new InfoController for fixture swatches
        /// </summary>
        public FixtureSwatchController(FixtureController parent)
            : base(true)
        {
            this.parent = parent;
            parent.SwatchChanged += new System.EventHandler<Titan.Controllers.Handles.EventArgs<int>>(parent_SwatchChanged);

            // Updates always run asynchronously so swatch fetches never run on the caller's
            // thread.
            this.ForceAsyncUpdate = true;

            this.RegisterInterfaces();
            this.RefreshProperties();
        }

        private void parent_SwatchChanged(object sender, Titan.Controllers.Handles.EventArgs<int> e)
        {
            this.UpdateInfoItemAsync(e.Data);
        }

        /// <summary>
        /// Registers the operation interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Nothing required
        }

        /// <summary>
        /// Attempts to locate the properties for this controller from the list of available properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // Nothing to do
        }

        /// <summary>
        /// Fetches info for the swatch specified.  If the info has been previously retrieved the cached
        /// instance is returned. If the info is null or invalid the value will be refreshed.
        /// </summary>
        /// <param name="id">Swatch id to retreive info for</param>
        /// <returns>State for the swatch provided</returns>
        public Titan.Controllers.Info.SwatchStateInfo GetInfo(int id)
        {
            SwatchStateInfo info = this.GetInfoItem(id) as SwatchStateInfo;

            // Triggers a refresh when nothing is cached, or when a positive id has no bitmap data
            // yet; ids of zero or below are never refetched once cached. The info that was cached,
            // possibly null, is returned at once without waiting.
            if (info == null || info.SwatchId > 0 && (info.Swatch == null || info.Swatch.Data == null))
            {
                this.UpdateInfoItemAsync(id);
            }

            return info;
        }

        /// <summary>
        /// Creates a new info item for this controller
        /// </summary>
        protected override Titan.Controllers.Info.StateInfo CreateInfoItem()
        {
            return new SwatchStateInfo();
        }

        /// <summary>
        /// Initialises a new Info item for this controller
        /// </summary>
        /// <param name="id">Key to use to initialise a new Info item</param>
        /// <param name="info">New Info item for this controller to be initialised</param>
        protected override void InitialiseInfoItem(int id, Titan.Controllers.Info.StateInfo info)
        {
            SwatchStateInfo stateInfo = info as SwatchStateInfo;
            stateInfo.SwatchId = id;

        }

        protected override void UpdateInfoItemMarshalled(int id, Titan.Controllers.Info.StateInfo info)
        {
            // Guard against Core being restarted by subscribers outside our control
            if (parent.TitanFixtures != null)
            {
                try
                {
                    SwatchStateInfo swatch = info as SwatchStateInfo;
                    Weltezo.Acw.Titan.AcwBitmap fixtureSwatch = parent.TitanFixtures.GetFixtureSwatch(id);

                    // A null result still replaces the old bitmap, and GetInfo will then request
                    // it again.
                    swatch.Swatch = fixtureSwatch;
                    info.OnUpdated();
                }

                catch (FaultException<TitanNotFoundException> notfoundEx)
                {
                    ExceptionManager.LogException(notfoundEx, TraceEventType.Information);
                    InfoItemDeleted(id);
                }

                catch (CommunicationException commEx)
                {
                    ExceptionManager.LogException(commEx, TraceEventType.Warning);
                }

                // Sometimes the comms can be closed concurrently with the call,
                // from a different thread for whatever reason.
                catch (System.ObjectDisposedException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                }
            }
        }

        public override string XmlNodeName
        {
            get { return "fixtureSwatchController"; }
        }
    }
}
