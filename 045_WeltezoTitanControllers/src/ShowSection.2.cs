/*
 * Client callback endpoint that answers save requests by passing them to handlers set through
 * static registration methods. The handlers sit in static fields, so one registration serves every
 * instance and a later registration replaces the earlier one.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Calls may arrive concurrently and are not marshalled to a synchronization context, so
    /// registered handlers can run on any thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class ShowSection : ShowClient
	{
        public ShowSection()
        { }

        public ShowSection(Binding binding, EndpointAddress endpoint) : base(binding, endpoint)
        {

        }

        private static SaveShowSectionHandler saveCallback = null;

        public static void RegisterSectionSaveHandler(SaveShowSectionHandler callback)
        {
            saveCallback = callback;
        }

        /// <summary>
        /// Performs the registered save callback.
        /// </summary>
        public override SectionClientData SaveShowSection()
        {
            if (saveCallback != null) return saveCallback();
            // With no handler registered, the request yields null (or false for a capture save)
            // rather than failing.
            return null;
        }

        private static CaptureSaveHandler saveCaptureCallback = null;

        public static void RegisterSectionCaptureSaveHandler(CaptureSaveHandler callback)
        {
            saveCaptureCallback = callback;
        }

        public override bool SaveCaptureShow()
        {
            if (saveCaptureCallback != null) return saveCaptureCallback();
            return false;
        }

        public static int SendShowToTitanTimeout = 2 * 60 * 1000;  // 2 minutes, in milliseconds
    }
}
