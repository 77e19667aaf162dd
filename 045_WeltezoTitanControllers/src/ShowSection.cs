using System.ServiceModel;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Implementaion of ShowClient that exposes the ability to save a show over the ShowSection endpoint
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ShowSection: ShowClient
    {
        public ShowSection() : base()
        {
        }

        public ShowSection(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint) : base(binding, endpoint)
        {
        }

        /// <summary>
        /// Shared by every instance; registering again replaces the previous handler, and
        /// registering null removes it.
        /// </summary>
        private static SaveShowSectionHandler saveCallback = null;

        public static void RegisterSectionSaveHandler(SaveShowSectionHandler callback)
        {
            saveCallback = callback;
        }

        /// <summary>
        /// Callbacks can arrive concurrently on WCF threads instead of the UI thread, so a
        /// registered handler has to do its own marshalling. Returns null when no handler is
        /// registered.
        /// </summary>
        public override SectionClientData SaveShowSection()
        {
            if (saveCallback != null)
            {
                return saveCallback();
            }

            return null;
        }

        private static CaptureSaveHandler saveCaptureCallback = null;

        public static void RegisterSectionCaptureSaveHandler(CaptureSaveHandler callback)
        {
            saveCaptureCallback = callback;
        }

        /// <summary>
        /// Reports false when no capture handler is registered.
        /// </summary>
        public override bool SaveCaptureShow()
        {
            return saveCaptureCallback != null && saveCaptureCallback();
        }

        /// <summary>
        /// The overall timeout for displaying a splash screen when sendShowToTitan is called
        /// </summary>
        public static int SendShowToTitanTimeout = 120000;
    }
}
