/*
 * Lets any panel manager start the Web API when it is enabled. It opens the REST service, gives it
 * the handle, icon, playback and fixture controllers, and then registers it with the panel
 * manager.
 */
using Weltezo.General.ExceptionHandling;

using Weltezo.Titan.Controllers;

using System;
using System.Diagnostics;


namespace Weltezo.WebAPI
{

    public static class PanelManagerExtensions
    {
        public static void StartWebAPIService(this PanelManagerBase panelManager)
        {
            try
            {
                if (WebAPIRestService.Enabled)
                {
                    var webApiHttp = new WebAPIRestService(panelManager.MenuSystem);
                    webApiHttp.Open();

                    webApiHttp.RegisterAndInitaliseControllers(
                        panelManager.Handles,
                        panelManager.GetController<IconController>(),
                        panelManager.GetController<PlaybackController>(),
                        panelManager.GetController<FixtureController>());

                    // Registered only after opening and setup succeed, so a failed start leaves no
                    // service registered.
                    panelManager.UseController<WebAPIRestService>(webApiHttp);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as critical and not rethrown, so the panel keeps running
                // without the Web API.
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }
    }
}
