/*
 * Session browser view model whose filter accepts any session when no local device id is known,
 * otherwise only sessions whose server id differs from it.
 */
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Screens.Touch.Controls.Session
{
    public class ConnectionLostScreenViewModel : SessionBrowserBaseViewModel
    {
        protected override bool IsInFilters(string localDeviceId, ISessionInfo info)
        {
            return localDeviceId == null || (info.ServerInfo != null && info.ServerInfo.Id != localDeviceId);
        }
    }
}
